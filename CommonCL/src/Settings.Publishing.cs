using System;
using System.IO;

namespace CommonCL
{
    /// <summary>
    /// The settings of the data-extension publisher: the module's publisher registration and the
    /// folders its extensions live in.
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// The access token the publisher service issued at sign-in; empty before.
        /// </summary>
        public string AccessToken { get; set; }

        /// <summary>
        /// The module's identifier as a publisher.
        /// </summary>
        public string ModuleID { get; set; }

        /// <summary>
        /// True when data extensions may be enabled and configured.
        /// </summary>
        public bool AllowPublishing { get; set; }

        /// <summary>
        /// The folder of the `{Id}.SETTINGS` files: the one the publisher (019) and its helper
        /// program (022) use, under the local application data folder.
        /// </summary>
        public string UserDataPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AllaZo", "CytaNix Desktop");

        /// <summary>
        /// The folder plug-ins are installed into, one sub-folder per extension Id.
        /// </summary>
        public string DataExtensionPath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AllaZo", "CytaNix Desktop", "DataExtensions");
    }
}
