using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Xml.Linq;
using CommonCL;
using PublisherCL;

namespace SettingsCtrlCL
{
    /// <summary>
    /// The plug-in library: the data extensions the library's catalogue offers
    /// (`{LibraryUrl}data extensions/catalog.xml`, `&lt;DataExtensions&gt;&lt;DataExtension Id Name
    /// Version/&gt;...`), one row each to install or remove. An installed extension is recorded
    /// in the manifest and reported through <see cref="PluginInstalled"/> with its Id as sender.
    /// </summary>
    public class PluginLibraryCtrl : UserControl
    {
        /// <summary>
        /// A data extension of the library.
        /// </summary>
        public class DataExtensionInformation
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Version { get; set; }
        }

        private readonly Panel _rows = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

        /// <summary>
        /// Raised after an install; the sender is the extension's Id.
        /// </summary>
        public event EventHandler PluginInstalled;

        public PluginLibraryCtrl()
        {
            Controls.Add(_rows);
        }

        private static string _libraryUrl;

        /// <summary>
        /// The library's address; by default the `PluginLibraryUrl` entry of the program's
        /// appSettings, else the vendor's site. A relative address is taken from the program folder.
        /// </summary>
        public static string LibraryUrl
        {
            get { return new Uri(new Uri(AppDomain.CurrentDomain.BaseDirectory), _libraryUrl ?? ConfigurationManager.AppSettings["PluginLibraryUrl"] ?? "https://www.plugins.example/install/").AbsoluteUri; }
            set { _libraryUrl = value; }
        }

        public string ExtensionPath { get; set; }
        public IEventLog Log { get; set; }
        public Settings Settings { get; set; }
        public CytaNixPublisher Publishing { get; set; }

        /// <summary>
        /// The extensions of the library's catalogue.
        /// </summary>
        public static DataExtensionInformation[] Catalogue()
        {
            using (WebClient client = new WebClient())
            {
                return XDocument.Parse(client.DownloadString(LibraryUrl + "data extensions/catalog.xml")).Root.Elements("DataExtension")
                    .Select(x => new DataExtensionInformation { Id = (string)x.Attribute("Id"), Name = (string)x.Attribute("Name"), Version = (string)x.Attribute("Version") })
                    .ToArray();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DataSet manifest = PluginManifestFile.Load(ExtensionPath);
            try
            {
                foreach (DataExtensionInformation information in Catalogue())
                {
                    DataRow row = PluginManifestFile.Find(manifest, information.Id);
                    ctrlPlugin plugin = new ctrlPlugin
                    {
                        DataExtensionInformation = information,
                        DataExtensionSetting = row == null ? null : PluginManifestFile.ToSetting(row),
                        Enabled = row != null && (row["Enabled"] as bool? ?? false),
                        Settings = row == null ? null : row["Settings"] as string,
                        Publishing = Publishing,
                        ExtensionPath = ExtensionPath,
                        CytaNixSettings = Settings,
                        Log = Log
                    };
                    plugin.Installed += (sender, args) => Installed(information);
                    plugin.OnRemovingPlugin += (sender, args) => Removed(args.Id);
                    plugin.Dock = DockStyle.Top;
                    _rows.Controls.Add(plugin);
                    _rows.Controls.SetChildIndex(plugin, 0);
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("Reading the plug-in library: " + ex.Message);
                _rows.Controls.Add(new Label { Text = ex.Message, AutoSize = true });
            }
        }

        private void Installed(DataExtensionInformation information)
        {
            DataSet manifest = PluginManifestFile.Load(ExtensionPath);
            PluginManifestFile.Add(manifest, ExtensionPath, Settings.UserDataPath, information.Id, information.Name, information.Version);
            PluginManifestFile.Save(manifest, ExtensionPath);
            Log.WriteEntry(string.Format("Installed data extension, {0}", information.Id));
            PluginInstalled?.Invoke(information.Id, EventArgs.Empty);
        }

        private void Removed(string id)
        {
            DataSet manifest = PluginManifestFile.Load(ExtensionPath);
            PluginManifestFile.Remove(manifest, ExtensionPath, id);
            PluginManifestFile.Save(manifest, ExtensionPath);
            MessageBox.Show(this, GlobalMessages.PluginRemoved, "Fenrerix Connect Desktop");
        }
    }
}
