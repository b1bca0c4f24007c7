/*
 * Displays one data extension plugin as a row with its name and buttons to install or remove it,
 * enable or disable it, and open its options. It drives the plugin's lifecycle against a
 * CytaNixPublisher. The caller fills the public properties before the control loads, and a null
 * DataExtensionSetting means the plugin is not installed. Install downloads the package through a
 * PluginInstaller behind a progress dialog and raises Installed. Remove clears the plugin from the
 * cloud and the publisher and raises OnRemovingPlugin. Enabling goes through Configure, which
 * starts a data provider if the publisher has none, lets it configure itself, and raises
 * Configured on success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;
using CommonCL;
using PublisherCL;
using CommonCtrl;

namespace SettingsCtrlCL
{
    public partial class ctrlPlugin : UserControl
    {
        /// <summary>
        /// Provider for this plugin. It is either taken from the publisher or created and started
        /// by ConfigureDoWork, and it is null after a failed start.
        /// </summary>
        private CytaNixDataProvider _dataProvider;
        private CommonCtrl.frmProgress m_frmProgress;
        /// <summary>
        /// The installer and its progress dialog live in fields because the progress and completion
        /// handlers run after btnInstall_Click has set them up.
        /// </summary>
        private PluginInstaller m_installer;

        public event EventHandler Installed;
        public DataExtensionSetting DataExtensionSetting {
            get;
            set;
        }
        public PluginLibraryCtrl.DataExtensionInformation DataExtensionInformation {
            get;
            set;
        }
        public CytaNixPublisher Publishing {
            get;
            set;
        }
        public string ExtensionPath {
            get;
            set;
        }
        /// <summary>
        /// This auto-property hides the control's own Enabled. Setting it tracks the plugin's state
        /// without greying out the control.
        /// </summary>
        public bool Enabled {
            get;
            set;
        }
        /// <summary>
        /// Plugin settings string. It is refreshed from the settings file after a successful
        /// configure and passed to PluginFactoryConfiguration on removal.
        /// </summary>
        public string Settings {
            get;
            set;
        }
        public CommonCL.Settings CytaNixSettings {
            get;
            set;
        }
        public IEventLog Log {
            get;
            set;
        }

        public event EventHandler Configured;

        public ctrlPlugin()
        {
            InitializeComponent();
        }

        private void ctrlPlugin_Load(object sender, EventArgs e)
        {
            this.lblName.Text = this.DataExtensionInformation.Name;
            this.btnMore.Text = Buttons.More;

            // An existing setting means the plugin is installed, so the install button becomes a
            // remove button. btnInstall_Click tells the two cases apart by comparing this caption.
            if (this.DataExtensionSetting != null) {
                this.btnInstall.Text = Buttons.Remove;
                this.btnToggle.Text = this.Enabled ? Buttons.Disable : Buttons.Enable;
                this.btnOptions.Enabled = this.Enabled;
                this.btnOptions.Text = Buttons.Options;
                // With publishing turned off, the plugin can still be removed but cannot be
                // toggled or configured.
                if (CytaNixSettings.AllowPublishing == false) {
                    this.btnOptions.Enabled = false;
                    this.btnToggle.Enabled = false;
                }
            } else {
                this.btnInstall.Text = Buttons.Install;
                this.btnToggle.Visible = false;
                this.btnOptions.Visible = false;
            }
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            this.Configure();
        }

        private void btnToggle_Click(object sender, EventArgs e)
        {
            // The button stays disabled until UpdateStatus runs, which every branch below reaches,
            // so a second click cannot start a second configure.
            this.btnToggle.Enabled = false;
            if (this.Enabled == false) {
                if (this.Configure() == 0) {
                    this.DataExtensionSetting.Enabled = true;
                    this.UpdateStatus(true);
                } else {
                    this.UpdateStatus(false);
                }
            } else {
                // Disabling drops the provider from the publisher and notifies listeners. The
                // setting object is kept so the plugin can be enabled again.
                this.Publishing.Remove(this.DataExtensionSetting.Id);
                DataExtensionSetting.Enabled = false;
                this.UpdateStatus(false);
                if (this.Configured != null) {
                    this.OnConfigured(new EventArgs());
                }
            }
        }

        private delegate void EnablePluginMethod();
        /// <summary>
        /// Same enable path as the toggle button, but callable from other threads: the call is
        /// first marshalled onto the UI thread with Invoke.
        /// </summary>
        public void EnablePlugin()
        {
            if (this.InvokeRequired == true) {
                EnablePluginMethod method = new EnablePluginMethod(EnablePlugin);
                this.Invoke(method);
            } else {
                this.btnToggle.Enabled = false;
                if (this.Configure() == 0) {
                    this.DataExtensionSetting.Enabled = true;
                    this.UpdateStatus(true);
                } else {
                    this.UpdateStatus(false);
                }
            }
        }

        private delegate void UpdateStatusMethod(bool enabled);
        /// <summary>
        /// Marshals to the UI thread when needed. It then syncs Enabled, the toggle caption and the
        /// options button, and re-enables the toggle.
        /// </summary>
        public void UpdateStatus(bool enabled)
        {
            if (this.InvokeRequired == true) {
                UpdateStatusMethod method = new UpdateStatusMethod(UpdateStatus);
                this.Invoke(method, new object[] { enabled });
            } else {
                this.Enabled = enabled;
                this.btnToggle.Text = Enabled ? Buttons.Disable : Buttons.Enable;
                this.btnOptions.Enabled = Enabled;
                this.btnToggle.Enabled = true;
            }
        }

        /// <summary>
        /// Updates the toggle caption from Enabled before repainting.
        /// </summary>
        public override void Refresh()
        {
            this.btnToggle.Text = Enabled ? Buttons.Disable : Buttons.Enable;
            base.Refresh();
        }

        /// <summary>
        /// Returns the provider's configure result. 0 means success, and 1 changes nothing here.
        /// Any other value shows an error, including the initial 2 left when no provider could be
        /// started or its Configure threw. Callers treat every nonzero result as not enabled.
        /// </summary>
        private int Configure()
        {
            int configuredResult = 2;

            // Blocks the UI thread until GlobalVariables._evtRegistered is signalled.
            GlobalVariables._evtRegistered.WaitOne();

            this.Cursor = Cursors.WaitCursor;
            // The setting is written to UserDataPath as "<Id>.SETTINGS", so Id "abc" gives
            // "abc.SETTINGS". The file is read back after a result of 0, so its contents at that
            // point replace DataExtensionSetting.
            string settingsFile = Path.Combine(GlobalVariables._settings.UserDataPath,
                string.Format("{0}.SETTINGS", DataExtensionSetting.Id));
            File.WriteAllText(settingsFile, Serializer<DataExtensionSetting>.ToString(DataExtensionSetting));

            this._dataProvider = this.Publishing.GetDataProvider(DataExtensionSetting.Id);
            bool isNewProvider = false;
            // When the publisher has no provider, ConfigureDoWork creates and starts one behind a
            // modal progress dialog. It leaves _dataProvider null if starting fails.
            if (this._dataProvider == null) {
                isNewProvider = true;
                frmProgress frm = new frmProgress(ConfigureDoWork);
                frm.ShowDialog();
            }

            if (this._dataProvider != null) {
                Log.WriteEntry(string.Format("Configuring data extension, {0}", this.DataExtensionSetting.Id));
                try {
                    configuredResult = this._dataProvider.Configure();

                    Log.WriteEntry(string.Format("Configured data extension, {0}, {1}", this.DataExtensionSetting.Id,
                        configuredResult));
                } catch(Exception exc) {
                    // A throwing Configure removes the provider from publishing and leaves
                    // configuredResult at 2, so the default branch below reports the failure.
                    Log.WriteEntry(string.Format("Configuring data extension failed removing from publishing, {0}, {1}", this.DataExtensionSetting.Id, exc.Message));
                    this.Publishing.Remove(this.DataExtensionSetting.Id);

                    Log.WriteEntry(string.Format("Removed data extension, {0}", this.DataExtensionSetting.Id));
                }

                switch (configuredResult) {
                    case 0:
                        if (File.Exists(settingsFile)) {
                            this.DataExtensionSetting = Serializer<DataExtensionSetting>.FromString(File.ReadAllText(settingsFile));
                            this.Settings = this.DataExtensionSetting.Settings;

                            // A freshly started provider joins the publisher only after a result
                            // of 0. On any other result it is never added.
                            if (isNewProvider == true) {
                                Log.WriteEntry(string.Format("Adding newly configured data extension to publishing, {0}", this.DataExtensionSetting.Id));
                                this.Publishing.Add(this._dataProvider);
                            }

                            this.OnConfigured(new EventArgs());
                        }
                        break;

                    case 1:
                        break;

                    default:
                        MessageBox.Show("Unable to configure plugin.");
                        break;
                }
            } else {
                MessageBox.Show("Unable to start plugin.");
            }

            this.Cursor = Cursors.Default;

            return configuredResult;
        }

        private void OnConfigured(EventArgs e)
        {
            if (Configured != null) {
                this.Configured(this, e);
            }
        }

        /// <summary>
        /// Opens the plugin's detail page with the shell's default handler, passing the extension
        /// Id as a query value.
        /// </summary>
        private void btnMore_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(string.Format("https://www.plugins.example/install/frmDataExtensionDetail.aspx?ID={0}", 
                this.DataExtensionInformation.Id));
        }

        private void btnInstall_Click(object sender, EventArgs e)
        {
            // The caption set in ctrlPlugin_Load decides between installing and removing.
            if (this.btnInstall.Text == Buttons.Install) {
                this.Cursor = Cursors.WaitCursor;
                // Publishing is stopped before the download. The install runs asynchronously while
                // the modal progress dialog blocks until the completion handler closes it.
                this.Publishing.Stop();

                this.m_frmProgress = new CommonCtrl.frmProgress();
                this.m_installer = new PluginInstaller();
                // The package path under LibraryUrl uses the Id twice, so Id "X" gives "data
                // extensions/X/X.xml.gz".
                this.m_installer.DownloadURL = string.Format(PluginLibraryCtrl.LibraryUrl + "data extensions/{0}/{0}.xml.gz",
                    this.DataExtensionInformation.Id);
                this.m_installer.InstallPath = this.ExtensionPath;
                this.m_installer.Id = this.DataExtensionInformation.Id;

                this.m_installer.InstallProgressChanged += new PluginInstaller.InstallProgressChangedHandler(m_installer_InstallProgressChanged);
                this.m_installer.InstallCompleted += new PluginInstaller.InstallCompletedHandler(m_installer_InstallCompleted);
                this.m_installer.InstallAsync();
                m_frmProgress.ShowDialog();
            } else { 
                bool hasRoutes = false;
                try {
                    this.Log.WriteEntry(string.Format("Checking if Plugin has connections"));

                    this.Cursor = Cursors.WaitCursor;
                    PluginFactoryConfiguration config = new PluginFactoryConfiguration();
                    config.Settings = this.Settings;
                    config.AccessToken = this.CytaNixSettings.AccessToken;
                    config.DataProviderIdentifier = this.DataExtensionSetting.Id;
                    config.Identifier = this.CytaNixSettings.ModuleID;
                    config.Path = Path.Combine(this.ExtensionPath, config.DataProviderIdentifier);
                    config.GetMessages();

                    this.Cursor = Cursors.Default;
                    hasRoutes = config.HasRoutes();

                    this.Log.WriteEntry(string.Format("Plugin connections: {0}", hasRoutes));
                } catch (Exception exc) {
                    this.Log.WriteEntry(string.Format("Unable to verify Plugin connections, <{0}>", exc.Message));
                    // If the connection check throws, connections are assumed to exist, so the
                    // user is still asked to confirm.
                    hasRoutes = true;
                }

                if (hasRoutes == true) {
                    if (MessageBox.Show("Connections may be using this plugin.  Are you sure you want to remove it?", "Fenrerix Connect Desktop", MessageBoxButtons.YesNo) == DialogResult.No) {
                        return;
                    }
                }

                // A cloud removal failure is only logged. The plugin is still removed from the
                // publisher, and OnRemovingPlugin is still raised.
                try {
                    this.Log.WriteEntry(string.Format("Removing Plugin from cloud"));
                    CytaNixPublisher.RemoveDataProviderFromCloud(this.CytaNixSettings.ModuleID,
                        this.CytaNixSettings.AccessToken,
                        this.DataExtensionSetting.Id);
                } catch (Exception exc) {
                    this.Log.WriteEntry(string.Format("Unable to remove data provider from cloud, <{0}>", exc.Message));
                }

                this.Publishing.Remove(this.DataExtensionSetting.Id);
                this.RemovingPlugin();
            }
        }

        /// <summary>
        /// Restores the cursor and closes the progress dialog, which ends the ShowDialog call in
        /// btnInstall_Click. It then raises Installed, or shows the installer's error message.
        /// </summary>
        private void m_installer_InstallCompleted(object sender, PluginInstaller.InstallCompletedEventArgs e)
        {
            this.Cursor = Cursors.Default;
            this.m_frmProgress.Close();

            if (e.Error == null) {
                this.OnInstalled(new EventArgs());
            } else {
                MessageBox.Show(e.Error.Message, "Fenrerix Connect Desktop");
            }
        }

        /// <summary>
        /// Forwards installer progress to the dialog: the maximum, the current value and the status
        /// text.
        /// </summary>
        private void m_installer_InstallProgressChanged(PluginInstaller.InstallProgressChangedEventArgs e)
        {
            this.m_frmProgress.SetProgressMaximum(e.Maximum);
            this.m_frmProgress.SetProgessValue(e.ProgressPercentage);
            this.m_frmProgress.SetStatusText(e.Status);
        }

        protected virtual void OnInstalled(EventArgs e)
        {
            if (this.Installed != null) {
                this.Installed(this, e);
            }
        }

        public class RemovingPluginEventArgs : EventArgs
        {
            private string m_id;

            public RemovingPluginEventArgs(string id)
            {
                this.m_id = id;
            }

            public string Id
            {
                get
                {
                    return this.m_id;
                }
            }
        }

        public delegate void RemovingPluginHandler(object sender, RemovingPluginEventArgs a);
        /// <summary>
        /// Backing delegate for OnRemovingPlugin. The public event only adds handlers to it and
        /// removes them from it.
        /// </summary>
        private event RemovingPluginHandler RemovingPluginEvent;
        public event RemovingPluginHandler OnRemovingPlugin
        {
            add
            {
                this.RemovingPluginEvent += value;
            }
            remove
            {
                this.RemovingPluginEvent -= value;
            }
        }

        /// <summary>
        /// Raises OnRemovingPlugin with this plugin's Id, copying the delegate into a local before
        /// the null check.
        /// </summary>
        protected virtual void RemovingPlugin()
        {
            RemovingPluginHandler handler = this.RemovingPluginEvent;
            if (handler != null) {
                handler(this, new RemovingPluginEventArgs(this.DataExtensionSetting.Id));
            }
        }

        /// <summary>
        /// Work method handed to frmProgress by Configure. It builds a provider from the setting
        /// and the application settings, starts it, and reports 0, 50 and 100 percent. A start
        /// failure is logged and _dataProvider is reset to null, which Configure reports as "Unable
        /// to start plugin."
        /// </summary>
        public void ConfigureDoWork(frmProgress frm)
        {
            frm.SetProgressMaximum(100);
            frm.SetProgessValue(0);
            frm.SetStatusText("Initializing plugin...");
            Thread.Sleep(500);

            this._dataProvider = new CytaNixDataProvider();
            this._dataProvider.DataExtensionSetting = this.DataExtensionSetting;
            this._dataProvider.AccessToken = this.CytaNixSettings.AccessToken;
            this._dataProvider.ModuleId = this.CytaNixSettings.ModuleID;
            this._dataProvider.Tracing = this.CytaNixSettings.Trace;
            this._dataProvider.EventLog = this.Log;
            try {
                frm.SetProgessValue(50);
                frm.SetStatusText("Starting plugin...");

                Log.WriteEntry(string.Format("Starting data extension, {0}", this.DataExtensionSetting.Id));
                this._dataProvider.Start();
                Log.WriteEntry(string.Format("Started data extension, {0}", this.DataExtensionSetting.Id));

                frm.SetProgessValue(100);
                frm.SetStatusText("Plugin started");
            } catch (Exception exc) {
                Log.WriteEntry(string.Format("Starting data extension failed, {0}, {1}", this.DataExtensionSetting.Id, exc.Message));
                this._dataProvider = null;

                frm.SetProgessValue(100);
                frm.SetStatusText("Plugin failed to start");
            }

            Thread.Sleep(500);

        }

    }
}
