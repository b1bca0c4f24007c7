/*
 * Shows one ctrlPlugin row for each extension in the manifest, which is loaded lazily from
 * ExtensionPath and kept in memory. Row edits, removals and updates all change that one DataSet
 * and reach disk through Save. ExtensionPath, Settings, Publishing and Log must be set before the
 * control loads, because OnLoad builds the rows from them and Remove and Update use them directly.
 * The four events are raised before and after a removal or an update.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using CommonCL;
using PublisherCL;

namespace SettingsCtrlCL
{
    /// <summary>
    /// The installed data extensions (the manifest in the extension folder), one row each to
    /// enable, configure or remove, and a check of the library for newer versions.
    /// </summary>
    public class PluginsCtrl : UserControl, ISettings
    {
        private readonly Panel _rows = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        private readonly Button btnUpdates = new Button { Dock = DockStyle.Bottom, Text = Buttons.CheckForPluginUpdates };
        /// <summary>
        /// Null until PluginManifest is first read and reused after that, so a later change to
        /// ExtensionPath does not reload it.
        /// </summary>
        private DataSet _manifest;

        public event EventHandler OnRemovingPlugin;
        public event EventHandler OnRemovingPluginComplete;
        public event EventHandler OnUpdatingPlugin;
        public event EventHandler OnUpdatingPluginComplete;

        public PluginsCtrl()
        {
            Controls.Add(_rows);
            // The fill panel is added before the bottom button, so the button is docked first and
            // the panel fills only the space above it.
            Controls.Add(btnUpdates);
            btnUpdates.Click += btnUpdates_Click;
        }

        public string ExtensionPath { get; set; }
        public Settings Settings { get; set; }
        public IEventLog Log { get; set; }
        public CytaNixPublisher Publishing { get; set; }

        /// <summary>
        /// The manifest of the installed extensions as edited here.
        /// </summary>
        public DataSet PluginManifest
        {
            get { return _manifest ?? (_manifest = PluginManifestFile.Load(ExtensionPath)); }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (DataRow row in PluginManifest.Tables["DataExtension"].Rows)
            {
                AddRow(row);
            }
        }

        private void AddRow(DataRow row)
        {
            // Id is cast directly, so a missing Id throws. Name, Version and Settings become null
            // on DBNull, and Enabled falls back to false.
            ctrlPlugin plugin = new ctrlPlugin
            {
                Name = (string)row["Id"],
                DataExtensionInformation = new PluginLibraryCtrl.DataExtensionInformation { Id = (string)row["Id"], Name = row["Name"] as string, Version = row["Version"] as string },
                DataExtensionSetting = PluginManifestFile.ToSetting(row),
                Enabled = row["Enabled"] as bool? ?? false,
                Settings = row["Settings"] as string,
                Publishing = Publishing,
                ExtensionPath = ExtensionPath,
                CytaNixSettings = Settings,
                Log = Log
            };
            // Copies the row's configured state back into the in-memory manifest row, storing a
            // null Settings as an empty string; nothing reaches disk until Save.
            plugin.Configured += (sender, e) =>
            {
                row["Enabled"] = plugin.DataExtensionSetting.Enabled;
                row["Settings"] = plugin.DataExtensionSetting.Settings ?? string.Empty;
            };
            plugin.OnRemovingPlugin += (sender, e) => Remove(plugin, e.Id);
            plugin.Dock = DockStyle.Top;
            _rows.Controls.Add(plugin);
            // Each new top-docked row is moved to index 0 and so is docked last, below the earlier
            // rows. Adding A then B leaves B at 0 and A at 1, so A shows above B and the rows keep
            // manifest order.
            _rows.Controls.SetChildIndex(plugin, 0);
        }

        /// <summary>
        /// Enables (configures) the extension <paramref name="id"/>, just installed.
        /// </summary>
        public void EnablePlugin(string id)
        {
            // Rows are named by extension Id, so this finds the row by Id; an unknown id does
            // nothing.
            ctrlPlugin plugin = _rows.Controls.OfType<ctrlPlugin>().FirstOrDefault(p => p.Name == id);
            if (plugin != null)
            {
                plugin.EnablePlugin();
            }
        }

        /// <summary>
        /// Writes the manifest.
        /// </summary>
        public void Save()
        {
            PluginManifestFile.Save(PluginManifest, ExtensionPath);
        }

        private void Remove(ctrlPlugin plugin, string id)
        {
            // The manifest is changed and saved before the row is dropped. If that step throws,
            // the row stays and the complete event is not raised.
            OnRemovingPlugin?.Invoke(this, EventArgs.Empty);
            PluginManifestFile.Remove(PluginManifest, ExtensionPath, id);
            Save();
            _rows.Controls.Remove(plugin);
            Log.WriteEntry(string.Format("Removed data extension, {0}", id));
            MessageBox.Show(this, GlobalMessages.PluginRemoved, "Fenrerix Connect Desktop");
            OnRemovingPluginComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Offers each installed extension the library has in another version; an accepted update
        /// is installed over the old one while its publishing is stopped.
        /// </summary>
        private void btnUpdates_Click(object sender, EventArgs e)
        {
            bool any = false;
            try
            {
                foreach (PluginLibraryCtrl.DataExtensionInformation information in PluginLibraryCtrl.Catalogue())
                {
                    DataRow row = PluginManifestFile.Find(PluginManifest, information.Id);
                    // Only installed extensions count, and any version string that differs, higher
                    // or lower, is offered as an update.
                    if (row == null || information.Version == row["Version"] as string)
                    {
                        continue;
                    }
                    // Set even when the user declines, so the up-to-date message appears only when
                    // no installed extension differs.
                    any = true;
                    if (MessageBox.Show(this, information.Name + ": " + GlobalMessages.PluginNewVersion, "Fenrerix Connect Desktop", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        Update(information, row);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error in the catalogue or in an update ends the loop, so later extensions are
                // not offered and the up-to-date message is skipped.
                Log.WriteEntry("Checking for plug-in updates: " + ex.Message);
                MessageBox.Show(this, ex.Message, "Fenrerix Connect Desktop");
                return;
            }
            if (!any)
            {
                MessageBox.Show(this, GlobalMessages.PluginsUpToDate, "Fenrerix Connect Desktop");
            }
        }

        private void Update(PluginLibraryCtrl.DataExtensionInformation information, DataRow row)
        {
            OnUpdatingPlugin?.Invoke(this, EventArgs.Empty);
            // Publishing for this extension is stopped before its files are replaced.
            Publishing.Remove(information.Id);
            CommonCtrl.frmProgress progress = new CommonCtrl.frmProgress();
            PluginInstaller installer = new PluginInstaller
            {
                DownloadURL = string.Format(PluginLibraryCtrl.LibraryUrl + "data extensions/{0}/{0}.xml.gz", information.Id),
                InstallPath = ExtensionPath,
                Id = information.Id
            };
            Exception error = null;
            // Both handlers are attached before InstallAsync starts, so no progress or completion
            // event is missed.
            installer.InstallProgressChanged += p =>
            {
                progress.SetProgressMaximum(p.Maximum);
                progress.SetProgessValue(p.ProgressPercentage);
                progress.SetStatusText(p.Status);
            };
            installer.InstallCompleted += (s, c) =>
            {
                error = c.Error;
                progress.Close();
            };
            installer.InstallAsync();
            // ShowDialog blocks until InstallCompleted closes the progress form; by then error
            // holds that completion's result.
            progress.ShowDialog(this);
            // A failed install leaves the old version in the row, so the same update is offered
            // again on the next check.
            if (error == null)
            {
                row["Version"] = information.Version;
                Save();
            }
            MessageBox.Show(this, error == null ? GlobalMessages.PluginUpdated : error.Message, "Fenrerix Connect Desktop");
            // Raised after success and failure alike.
            OnUpdatingPluginComplete?.Invoke(this, EventArgs.Empty);
        }
    }
}
