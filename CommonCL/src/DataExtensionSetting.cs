using System;

namespace CommonCL
{
    /// <summary>
    /// One installed data extension (plug-in) as the module keeps it: the `{Id}.SETTINGS` file in the
    /// user data folder and an entry of the serialized DataExtensionSetting[] the publisher starts from.
    /// </summary>
    [Serializable]
    public class DataExtensionSetting
    {
        /// <summary>
        /// The extension's identifier, also the name of its folder and settings file.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// True when the extension publishes.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// The plug-in's own settings text, handed to its Initialize and Configure.
        /// </summary>
        public string Settings { get; set; }

        /// <summary>
        /// The plug-in assembly relative to the user data folder, beginning with a separator
        /// (for example `\DataExtensions\{Id}\Plugin.dll`), since it is appended to the folder.
        /// </summary>
        public string Path { get; set; }
    }
}
