/*
 * Runs a settings dialog in which the left tree picks which settings page fills the right-hand
 * panel. Load builds the tree from the active module features and the access token, selects the
 * credit card node (which builds that page through AfterSelect), and takes a snapshot of the
 * current device settings. Each page control is created the first time its node is selected, then
 * kept in a field and re-added on later visits, so edits survive switching nodes. OK saves every
 * page that was created, saves Settings, and sets Restart when device choices differ from the
 * snapshot. Events from the plugin page are passed on through this form's own public events.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Diagnostics;
using CommonCtrl;
using CommonCL;
using System.Windows.Forms;

namespace SettingsCtrlCL
{
    public partial class frmSettings : Form
    {
        /// <summary>
        /// Each value is stored as a tree node's Tag by CreateTreeNode and read back in
        /// treeView1_AfterSelect to choose which page to show.
        /// </summary>
        public enum TreeNodes
        {
            HARDWARE,
            CREDITCARD_DEVICES,
            CHECK_DEVICES,
            DATA_EXTENSIONS,
            REGISTER,
            MYPLUGINS,
            GETPLUGINS,
            QUICK_TRANSACTION,
            GATEWAY_ACCOUNTS,
            EMV_DEVICES
        }

        /// <summary>
        /// Page controls stay null until their node is first selected (_plugins can also be created
        /// by a plugin install). btnOk_Click saves only the ones that are not null.
        /// </summary>
        private CreditCardCtrlCL.CreditCardDevicesCtrl _creditCardDevices;
        private VirtualCheckCtrlCL.VirtualCheckDevicesCtrl _virtualCheckDevices;
        private EMVCreditCardCtrlCL.EMVDevicesCtrl _emvDevices;
        private RegisterCtrl _register;
        private PluginsCtrl _plugins;
        private ctrlGatewayAccounts _accounts;
        private PluginLibraryCtrl _pluginLibrary;
        private ctrlHttpService _httpService;
        /// <summary>
        /// Snapshot of the device settings taken in Load. btnOk_Click compares these against the
        /// saved Settings to decide whether to set Restart.
        /// </summary>
        private string _creditCardDevicePath;
        private string _checkDevicePath;
        private bool _autoStartSwipe;
        private bool _autoStartCheckScan;
        /// <summary>
        /// Kept in a field so _register_OnRegisterationComplete can add plugin nodes under it after
        /// registration.
        /// </summary>
        private TreeNode _dataExtensions;

        public frmSettings()
        {
            InitializeComponent();
            this.Text = WindowTitles.Settings;
        }

        /// <summary>
        /// Set to true only in btnOk_Click, when a device setting changed. The caller reads it
        /// after the dialog closes.
        /// </summary>
        public bool Restart { get; set; }
        /// <summary>
        /// Load, the pages and the OK handler all read this, so it must be assigned before the form
        /// is shown.
        /// </summary>
        public CommonCL.Settings Settings { get; set; }
        public NorvaRen.VAN.VanRequest_v1.CytaNixModuleType CytaNixModule { get; set; }
        public NorvaRen.VAN.VanResponse_v1.CytaNixModuleFeeatureType[] ModuleFeatures { get; set; }
        public CommonCL.IEventLog Log { get; set; }
        public System.Data.DataSet PluginManifest { get; set; }
        public PublisherCL.CytaNixPublisher Publishing { get; set; }
        /// <summary>
        /// Counts active features with the given ID. For example, entries {ID 1, inactive} and {ID
        /// 1, active} give a count of 1, so this is true. IDs 4 and 5 below work the same way for
        /// data exchange and quick transaction.
        /// </summary>
        public bool HasVirtualCheck { get => ModuleFeatures.Where(p => p.FeatureID == 1 && p.Active).ToArray().Length > 0; }
        public bool HasDataExchange { get => ModuleFeatures.Where(p => p.FeatureID == 4 && p.Active).ToArray().Length > 0; }
        public bool HasQuickTransaction { get => ModuleFeatures.Where(p => p.FeatureID == 5 && p.Active).ToArray().Length > 0; }

        private event System.EventHandler UpdatingPluginHandler;

        /// <summary>
        /// These accessors forward to the private event, so outside code can only subscribe or
        /// unsubscribe. Only this class can raise it.
        /// </summary>
        public event System.EventHandler OnUpdatingPlugin
        {
            add
            {
                UpdatingPluginHandler += value;
            }

            remove
            {
                UpdatingPluginHandler -= value;
            }
        }

        protected virtual void UpdatingPlugin()
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot lead to invoking null. The three raise methods below use the
            // same pattern.
            EventHandler updatingPluginHandler = UpdatingPluginHandler;
            updatingPluginHandler?.Invoke(this, new System.EventArgs());
        }

        private event System.EventHandler UpdatingPluginCompleteHandler;

        public event System.EventHandler OnUpdatingPluginComplete
        {
            add
            {
                UpdatingPluginCompleteHandler += value;
            }

            remove
            {
                UpdatingPluginCompleteHandler -= value;
            }
        }

        protected virtual void UpdatingPluginComplete()
        {
            EventHandler updatingPluginCompleteHandler = UpdatingPluginCompleteHandler;
            updatingPluginCompleteHandler?.Invoke(this, new System.EventArgs());
        }

        private event System.EventHandler RemovingPluginHandler;

        public event System.EventHandler OnRemovingPlugin
        {
            add
            {
                RemovingPluginHandler += value;
            }

            remove
            {
                RemovingPluginHandler -= value;
            }
        }

        protected virtual void RemovingPlugin()
        {
            EventHandler removingPluginHandler = RemovingPluginHandler;
            removingPluginHandler?.Invoke(this, new System.EventArgs());
        }

        private event System.EventHandler RemovingPluginCompleteHandler;

        public event System.EventHandler OnRemovingPluginComplete
        {
            add
            {
                RemovingPluginCompleteHandler += value;
            }

            remove
            {
                RemovingPluginCompleteHandler -= value;
            }
        }

        protected virtual void RemovingPluginComplete()
        {
            EventHandler removingPluginCompleteHandler = RemovingPluginCompleteHandler;
            removingPluginCompleteHandler?.Invoke(this, new System.EventArgs());
        }

        /// <summary>
        /// Holds the terminal module name read in Load. btnOk_Click compares it with
        /// Settings.TerminalModuleName when deciding on a restart.
        /// </summary>
        public string _emvDeviceName { get; set; }
        private void frmSettings_Load(object sender, EventArgs e)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Icon = new System.Drawing.Icon(assembly.GetManifestResourceStream("SettingsCtrlCL.images.PCD64x64.ico"));

            btnOk.Text = Buttons.OK;
            btnCancel.Text = Buttons.Cancel;

            // Top-level node. Selecting it shows the same page as credit card devices.
            TreeNode hardwareNode = CreateTreeNode(TreeViewItems.Hardware, TreeNodes.HARDWARE);
            treeView1.Nodes.Add(hardwareNode);

            TreeNode creditCardDevices = CreateTreeNode(TreeViewItems.CreditCardDevices, TreeNodes.CREDITCARD_DEVICES);
            hardwareNode.Nodes.Add(creditCardDevices);

            TreeNode emvDevices = CreateTreeNode(TreeViewItems.EMVDevices, TreeNodes.EMV_DEVICES);
            hardwareNode.Nodes.Add(emvDevices);


            // The check device node is added only when feature 1 is active. Without that node, the
            // check page can never be created.
            if (HasVirtualCheck)
            {
                TreeNode checkDeviceNode = CreateTreeNode(TreeViewItems.CheckDevices, TreeNodes.CHECK_DEVICES);
                hardwareNode.Nodes.Add(checkDeviceNode);
            }

            // Setting SelectedNode fires AfterSelect right away. That builds the credit card page
            // before the remaining nodes exist, so Settings must already be set.
            treeView1.SelectedNode = creditCardDevices;

            _dataExtensions = CreateTreeNode(TreeViewItems.DataExtensions, TreeNodes.DATA_EXTENSIONS);
            treeView1.Nodes.Add(_dataExtensions);

            TreeNode registerNode = CreateTreeNode(TreeViewItems.Register, TreeNodes.REGISTER);
            _dataExtensions.Nodes.Add(registerNode);

            // Without a non-empty access token the plugin nodes are left out here.
            // _register_OnRegisterationComplete adds them once registration succeeds.
            if (Settings.AccessToken != null && Settings.AccessToken.Length > 0)
            {
                TreeNode getExtensionsNode = CreateTreeNode(TreeViewItems.GetPlugins, TreeNodes.GETPLUGINS);
                _dataExtensions.Nodes.Add(getExtensionsNode);

                TreeNode pluginsNode = CreateTreeNode(TreeViewItems.PlugIns, TreeNodes.MYPLUGINS);
                _dataExtensions.Nodes.Add(pluginsNode);
            }


            // Quick transaction and its gateway accounts child appear only when feature 5 is
            // active.
            if (HasQuickTransaction)
            {
                TreeNode myAppsNode = CreateTreeNode(TreeViewItems.QuickTransaction, TreeNodes.QUICK_TRANSACTION);
                treeView1.Nodes.Add(myAppsNode);

                var accountsNode = CreateTreeNode(TreeViewItems.GatewayAccounts, TreeNodes.GATEWAY_ACCOUNTS);
                myAppsNode.Nodes.Add(accountsNode);
            }


            _creditCardDevicePath = Settings.CreditCardDeviceAssemblyPath;
            _checkDevicePath = Settings.CheckDeviceAssemblyPath;
            _emvDeviceName = Settings.TerminalModuleName;
            // A null auto-start value becomes false, which matches how the restart test in
            // btnOk_Click treats null.
            _autoStartSwipe = Settings.AutomaticallyStartCreditCardDevice ?? false;
            _autoStartCheckScan = Settings.AutomaticallyStartCheckDevice ?? false;
            // Sets the same RGB (108, 194, 74) divider colour that InitializeComponent applies.
            panel3.BackColor = System.Drawing.Color.FromArgb((int)(((byte)(108)))
                , ((int)(((byte)(194)))), ((int)(((byte)(74)))));
        }

        /// <summary>
        /// Name is set equal to the text so TreeNodeCollection.Find, which matches on Name, can
        /// locate a node by its display text.
        /// </summary>
        private TreeNode CreateTreeNode(string text, object tag)
        {
            TreeNode retval = new TreeNode();
            retval.Text = text;
            retval.Tag = tag;
            retval.Name = text;

            return retval;
        }

        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // The cast holds because every node is built by CreateTreeNode with a TreeNodes tag.
            switch ((TreeNodes)e.Node.Tag)
            {
                // Both the Hardware parent and its credit card child show the credit card page.
                case TreeNodes.HARDWARE:
                case TreeNodes.CREDITCARD_DEVICES:
                    // Controls.Clear only detaches the old page without disposing it, so the
                    // cached field can be added back later.
                    pnlSettings.Controls.Clear();
                    if (_creditCardDevices == null)
                    {
                        _creditCardDevices = new CreditCardCtrlCL.CreditCardDevicesCtrl();
                        _creditCardDevices.Dock = DockStyle.Fill;

                        // The page is pointed at the application's base directory plus
                        // Devices\CreditCard. For example, a base of C:\App\ gives
                        // C:\App\Devices\CreditCard.
                        _creditCardDevices.DevicePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Devices", "CreditCard");
                        _creditCardDevices.Settings = Settings;


                    }
                    pnlSettings.Controls.Add(_creditCardDevices);
                    break;
                case TreeNodes.EMV_DEVICES:
                    pnlSettings.Controls.Clear();
                    if(_emvDevices == null)
                    {
                        _emvDevices = new EMVCreditCardCtrlCL.EMVDevicesCtrl();
                        _emvDevices.Dock = DockStyle.Fill;
                        // The handler is attached inside the null check, so it is added once
                        // however many times the node is selected.
                        _emvDevices.DeviceSelected += _emvDevices_DeviceSelected;
                    }
                    pnlSettings.Controls.Add(_emvDevices);
                    break;

                case TreeNodes.CHECK_DEVICES:
                    pnlSettings.Controls.Clear();
                    if (_virtualCheckDevices == null)
                    {
                        _virtualCheckDevices = new VirtualCheckCtrlCL.VirtualCheckDevicesCtrl();
                        _virtualCheckDevices.Dock = DockStyle.Fill;

                        _virtualCheckDevices.DevicePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Devices", "Check");
                        _virtualCheckDevices.Settings = Settings;
                    }
                    pnlSettings.Controls.Add(_virtualCheckDevices);
                    break;

                // Selecting the Data Extensions parent shows the register page.
                case TreeNodes.DATA_EXTENSIONS:
                case TreeNodes.REGISTER:
                    pnlSettings.Controls.Clear();
                    if (_register == null)
                    {
                        _register = new RegisterCtrl();
                        _register.Dock = DockStyle.Fill;
                        _register.Settings = Settings;
                        _register.Publishing = Publishing;
                        _register.CytaNixModule = CytaNixModule;
                        _register.EventLog = Log;
                        _register.OnRegisterationComplete += _register_OnRegisterationComplete;
                    }
                    pnlSettings.Controls.Add(_register);
                    break;

                case TreeNodes.MYPLUGINS:
                    pnlSettings.Controls.Clear();
                    if (_plugins == null)
                    {
                        _plugins = new PluginsCtrl();
                        _plugins.Dock = DockStyle.Fill;
                        _plugins.OnRemovingPlugin += _plugins_OnRemovingPlugin;
                        _plugins.OnRemovingPluginComplete += _plugins_OnRemovingPluginComplete;
                        _plugins.OnUpdatingPlugin += _plugins_OnUpdatingPlugin;
                        _plugins.OnUpdatingPluginComplete += _plugins_OnUpdatingPluginComplete;
                        _plugins.ExtensionPath = Settings.DataExtensionPath;
                        _plugins.Settings = Settings;
                        _plugins.Log = Log;
                        _plugins.Publishing = Publishing;
                    }
                    pnlSettings.Controls.Add(_plugins);
                    break;
                case TreeNodes.GETPLUGINS:
                    pnlSettings.Controls.Clear();

                    // Opening the plugin library disposes the My Plugins page. The next MYPLUGINS
                    // selection, or a plugin install, builds a new one, and OK skips saving it
                    // until then.
                    if (_plugins != null)
                    {
                        _plugins.Dispose();
                        _plugins = null;
                    }

                    if (_pluginLibrary == null)
                    {
                        _pluginLibrary = new PluginLibraryCtrl();
                        _pluginLibrary.Dock = DockStyle.Fill;
                        _pluginLibrary.ExtensionPath = Settings.DataExtensionPath;
                        _pluginLibrary.Log = Log;
                        _pluginLibrary.Settings = Settings;
                        _pluginLibrary.Publishing = Publishing;

                        _pluginLibrary.PluginInstalled += _pluginLibrary_PluginInstalled;
                    }
                    pnlSettings.Controls.Add(_pluginLibrary);
                    break;

                // The Quick Transaction parent and its accounts child share one page.
                case TreeNodes.QUICK_TRANSACTION:
                case TreeNodes.GATEWAY_ACCOUNTS:
                    pnlSettings.Controls.Clear();
                    if (_accounts == null)
                    {
                        _accounts = new ctrlGatewayAccounts();
                        _accounts.Dock = DockStyle.Fill;
                        _accounts.Settings = Settings;
                    }
                    pnlSettings.Controls.Add(_accounts);
                    break;
            }

        }

        /// <summary>
        /// Picks a device-specific settings window based on Settings.TerminalModuleName. The
        /// comparison ignores case, and a null name throws inside the try, which ends in the
        /// catch's log entry.
        /// </summary>
        private void _emvDevices_DeviceSelected(object sender, EventArgs e)
        {
            try
            {
                Form frmSettings = null;
                if (Settings.TerminalModuleName.Equals(GlobalVariables.PAXS300Name, StringComparison.OrdinalIgnoreCase))
                {
                    // Only this branch sets a form, so only it reaches the ShowDialog path and
                    // logs Settings.DeviceSettings afterwards.
                    frmSettings = new frmDeviceSettings();
                }
                else if (Settings.TerminalModuleName.Equals("TORDALOR.Equinox.5300.EMV", StringComparison.OrdinalIgnoreCase))
                {
                    // This branch opens its own window and leaves frmSettings null, so "No EMV
                    // device settings UI" is still logged after it.
                    ShowEquinoxEMVDllConfigForm();
                }

                if (frmSettings != null)
                {
                    frmSettings.StartPosition = FormStartPosition.CenterParent;
                    // ShowDialog blocks until the window closes, and the form is disposed right
                    // after.
                    frmSettings.ShowDialog();
                    frmSettings.Dispose();

                    Log.WriteEntry(string.Format("EMV device settings : {0}", Settings.DeviceSettings));
                }
                else
                {
                    Log.WriteEntry("No EMV device settings UI");
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry(string.Format("Error using EMV device settings window : {0}", ex.ToString()));
            }
        }
        /// <summary>
        /// Opens the external configuration form only when the COM class is registered. Otherwise
        /// nothing is shown and CLSID_Found logs the miss.
        /// </summary>
        private void ShowEquinoxEMVDllConfigForm()
        {
            if (CLSID_Found())
            {
                Log.WriteEntry("Found L5300 CLSIDs");
                EquinoxL5300EMV.API.frmSettings.ShowForm();
            }
        }
        /// <summary>
        /// Returns true as soon as one registry path for the class ID exists. A failure or a
        /// complete miss logs and returns false.
        /// </summary>
        private bool CLSID_Found()
        {
            try
            {
                // On a 64-bit OS the Wow6432Node paths are checked, which is where 32-bit COM
                // registrations appear. HKEY_CLASSES_ROOT is tried first, then
                // HKLM\SOFTWARE\Classes.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"Wow6432Node\CLSID\{97D4B07E-6A78-11D5-95B0-0008C7E92339}") != null)
                    {
                        return true;
                    }
                    else if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Wow6432Node\CLSID\{97D4B07E-6A78-11D5-95B0-0008C7E92339}") != null)
                    {
                        return true;
                    }
                }
                else
                {
                    // On a 32-bit OS the same two hives are checked without the Wow6432Node
                    // segment.
                    if (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"CLSID\{97D4B07E-6A78-11D5-95B0-0008C7E92339}") != null)
                    {
                        return true;
                    }
                    else if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\CLSID\{97D4B07E-6A78-11D5-95B0-0008C7E92339}") != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteEntry("Exception looking for L5300 CLSIDs" + ex.ToString());
                return false;
            }

            Log.WriteEntry("Unable to find L5300 CLSIDs");
            return false;
        }

        /// <summary>
        /// Handles a finished install from the library page. It rebuilds the My Plugins page with
        /// the same wiring as in AfterSelect, switches to that node, and enables the installed
        /// plugin.
        /// </summary>
        private void _pluginLibrary_PluginInstalled(object sender, EventArgs e)
        {
            //show plugins
            if (_plugins == null)
            {
                _plugins = new PluginsCtrl();
                _plugins.Dock = DockStyle.Fill;
                _plugins.OnRemovingPlugin += _plugins_OnRemovingPlugin;
                _plugins.OnRemovingPluginComplete += _plugins_OnRemovingPluginComplete;
                _plugins.OnUpdatingPlugin += _plugins_OnUpdatingPlugin;
                _plugins.OnUpdatingPluginComplete += _plugins_OnUpdatingPluginComplete;
                _plugins.ExtensionPath = Settings.DataExtensionPath;
                _plugins.Settings = Settings;
                _plugins.Log = Log;
                _plugins.Publishing = Publishing;
            }

            // Find searches all levels by Name, which CreateTreeNode sets to the text. Selecting
            // the node fires AfterSelect, which sees _plugins is not null and adds it to the
            // panel.
            this.treeView1.SelectedNode = (treeView1.Nodes.Find(TreeViewItems.PlugIns, true)[0]);
            // The sender is used as the plugin's name, so the library page has to raise
            // PluginInstalled with a string sender.
            _plugins.EnablePlugin((string)sender);
        }

        private void _plugins_OnUpdatingPluginComplete(object sender, System.EventArgs e)
        {
            UpdatingPluginComplete();
        }

        private void _plugins_OnUpdatingPlugin(object sender, System.EventArgs e)
        {
            UpdatingPlugin();
        }



        private void _plugins_OnRemovingPluginComplete(object sender, System.EventArgs e)
        {
            // Settings is saved before the completion event is passed on, so listeners see the
            // state after removal.
            Settings.Save();
            RemovingPluginComplete();
        }

        private void _plugins_OnRemovingPlugin(object sender, System.EventArgs e)
        {
            RemovingPlugin();
        }
        /// <summary>
        /// After registration, refreshes ModuleFeatures from the global copy and adds the plugin
        /// nodes. HasChildTreeNode stops duplicates when Load already added them because a token
        /// existed.
        /// </summary>
        private void _register_OnRegisterationComplete(object sender, EventArgs e)
        {
            ModuleFeatures = GlobalVariables._moduleFeatures;

            //show extensions
            if (!HasChildTreeNode(_dataExtensions, TreeViewItems.GetPlugins))
            {
                TreeNode getExtensionsNode = CreateTreeNode(TreeViewItems.GetPlugins, TreeNodes.GETPLUGINS);
                _dataExtensions.Nodes.Add(getExtensionsNode);
            }

            if (!HasChildTreeNode(_dataExtensions, TreeViewItems.PlugIns))
            {
                TreeNode pluginsNode = CreateTreeNode(TreeViewItems.PlugIns, TreeNodes.MYPLUGINS);
                _dataExtensions.Nodes.Add(pluginsNode);
            }
        }

        /// <summary>
        /// Compares Text for direct children only, without searching deeper.
        /// </summary>
        private bool HasChildTreeNode(TreeNode tn, string text)
        {
            foreach (TreeNode node in tn.Nodes)
            {
                if (node.Text == text)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Saves the pages in order, refuses to close when both a swipe device and an EMV terminal
        /// are configured, then saves Settings and decides on a restart.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {

            if (_creditCardDevices != null)
            {
                _creditCardDevices.Save();
            }

            if (_emvDevices != null)
            {
                _emvDevices.Save();
            }

            // This check runs after both device pages have saved. If both settings are non-empty,
            // it shows the message and returns before DialogResult is set, so the dialog stays
            // open.
            if (!string.IsNullOrEmpty(GlobalVariables._settings.CreditCardDeviceAssemblyPath) && !string.IsNullOrEmpty(GlobalVariables._settings.TerminalModuleName))
            {
                MessageBox.Show(GlobalMessages.EMVorNonEMV);
                return;
            }


            if (_virtualCheckDevices != null)
            {
                _virtualCheckDevices.Save();
            }

            if (_plugins != null)
            {
                // The plugin manifest is copied out before saving, so the caller can read
                // PluginManifest after the dialog closes.
                PluginManifest = _plugins.PluginManifest;
                _plugins.Save();
            }

            if (_accounts != null)
            {
                _accounts.Save();
            }

            if (_register != null)
            {
                _register.Save();
            }


            // Reset to false first, then take the value only from the panel for the active device
            // type. If the EMV panel was never opened, a terminal keeps the value read in Load.
            Settings.AutomaticallyStartCreditCardDevice = false;
            if (!string.IsNullOrEmpty(GlobalVariables._settings.CreditCardDeviceAssemblyPath) && _creditCardDevices != null)
            {
                Settings.AutomaticallyStartCreditCardDevice = _creditCardDevices.IsAutoSelectChecked;
            }
            else if (!string.IsNullOrEmpty(GlobalVariables._settings.TerminalModuleName))
            {
                Settings.AutomaticallyStartCreditCardDevice = _emvDevices != null ? _emvDevices.IsAutoSelectChecked : _autoStartSwipe;
            }
            // Saves the auto-start value chosen above together with everything the pages changed
            // in Settings.
            Settings.Save();

            // Restart is requested when any device choice differs from the snapshot taken in Load,
            // or when DeviceSettingsUpdated is true. A null device setting is compared as the empty
            // name the device pages save, and a null auto-start setting as false, matching the snapshot.
            if ((Settings.CheckDeviceAssemblyPath ?? "") != (_checkDevicePath ?? "") || (Settings.CreditCardDeviceAssemblyPath ?? "") != (_creditCardDevicePath ?? "") || (Settings.TerminalModuleName ?? "") != (_emvDeviceName ?? "") || (Settings.AutomaticallyStartCheckDevice ?? false) != _autoStartCheckScan || Settings.AutomaticallyStartCreditCardDevice != _autoStartSwipe || Settings.DeviceSettingsUpdated==true)
            {
                // Only sets the flag. Acting on Restart is left to whoever opened the dialog.
                MessageBox.Show(GlobalMessages.SettingsRestartRequired, "Fenrerix Connect Desktop", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Restart = true;
            }

            // Setting DialogResult on a modal form is what ShowDialog returns to the caller.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// The designer gives this button DialogResult.Cancel, so the dialog still closes with
        /// Cancel. Plugin changes are saved and the manifest copied out even then.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            if (_plugins != null)
            {
                PluginManifest = _plugins.PluginManifest;
                _plugins.Save();
            }
        }

        private void pbHelp_Click(object sender, EventArgs e)
        {
            try
            {
                // Opens the settings help address through the shell. Any launch failure is
                // swallowed so the dialog stays usable.
                System.Diagnostics.Process.Start(WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.Settings));
            }
            catch (Exception)
            {
                //unhandled
            }
        }
        /// <summary>
        /// A hand cursor over the help icon shows that it can be clicked, and MouseLeave puts the
        /// default cursor back.
        /// </summary>
        private void pbHelp_MouseEnter(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }
        private void pbHelp_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }
    }
}
