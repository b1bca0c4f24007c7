using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CommonCL;
using CommonCtrl;
using CreditCardCtrlCL;
using NorvaRen.Client;
using NorvaRen.VAN;
using SettingsCtrlCL;
using VirtualCheckCtrlCL;

namespace BrimeVia
{
    /// <summary>
    /// The module's main window: loads the settings, starts the log and the log clean-up, shows
    /// the welcome screen, loads the device plug-ins named in the settings, and runs client
    /// requests in payment windows; its menu offers quick transactions, tracing and exit.
    /// </summary>
    public class frmMain : Form
    {
        /// <summary>
        /// The card device plug-in in use, or null.
        /// </summary>
        public static ICreditCardDevice _creditCardDevice;

        /// <summary>
        /// The check device plug-in in use, or null.
        /// </summary>
        public static IVirtualCheckDevice _virtualCheckDevice;

        /// <summary>
        /// The country and subdivision lists of the billing steps.
        /// </summary>
        public static Iso3166 _iso3166;

        private readonly CommonCL.EventLog _eventLog;
        private HttpServiceCL.HttpService _httpService;
        private PublisherCL.CytaNixPublisher _publishing = new PublisherCL.CytaNixPublisher();

        /// <summary>
        /// One client request and its result: the response document (or a ModuleResult text),
        /// the result code, and the event set once both are in.
        /// </summary>
        public class MessageState
        {
            public class MessageData
            {
                public string _request;
                public string _response;
            }

            public MessageData Message = new MessageData();
            public int ReturnValue;
            public ManualResetEvent Complete = new ManualResetEvent(false);
        }

        public frmMain()
        {
            string settingsFile = new Installer.SED2(new CommonCL.EventLog(null, false)).UserConfigFile;
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            GlobalVariables._settings = CommonCL.Settings.Load(settingsFile);
            if (string.IsNullOrEmpty(GlobalVariables._settings.LogDirectory))
            {
                GlobalVariables._settings.LogDirectory = Path.Combine(Path.GetDirectoryName(settingsFile), "Logs");
            }
            _eventLog = new CommonCL.EventLog(GlobalVariables._settings.LogDirectory, GlobalVariables._settings.Trace);
            DeleteFilesTimer.Start();
            GlobalVariables._module = new VanRequest_v1.CytaNixModuleType()
            {
                AssetName = Assembly.GetExecutingAssembly().GetName().Name,
                VersionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                Username = Environment.UserName,
                ComputerName = Environment.MachineName
            };
            Task.Run(() => Register());
            _iso3166 = Iso3166.CreateInstance();
            LoadDevices();
            StartEMVService();
            _publishing.EventLog = _eventLog;
            StartPublishing();
            StartHttpService();

            this.Text = "Fenrerix Connect Desktop";
            this.ClientSize = new System.Drawing.Size(520, 120);
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem quick = new ToolStripMenuItem(MenuItems.QuickTransaction);
            quick.DropDownItems.Add(MenuItems.Sale, null, (s, e) => QuickTransaction(PAYMENT_OPERATIONS.SALE));
            quick.DropDownItems.Add(MenuItems.Credit, null, (s, e) => QuickTransaction(PAYMENT_OPERATIONS.CREDIT));
            quick.DropDownItems.Add(MenuItems.Force, null, (s, e) => QuickTransaction(PAYMENT_OPERATIONS.FORCE));
            ToolStripMenuItem tracing = new ToolStripMenuItem(MenuItems.Tracing);
            tracing.DropDownItems.Add(MenuItems.On, null, (s, e) => SetTracing(true));
            tracing.DropDownItems.Add(MenuItems.Off, null, (s, e) => SetTracing(false));
            tracing.DropDownItems.Add(MenuItems.TracingView, null, (s, e) => ViewLog());
            menu.Items.Add(quick);
            menu.Items.Add(MenuItems.Settings, null, (s, e) => ShowSettings(false));
            menu.Items.Add(MenuItems.Plugins, null, (s, e) => ShowSettings(true));
            menu.Items.Add(tracing);
            menu.Items.Add(MenuItems.Exit, null, (s, e) => this.Close());
            this.MainMenuStrip = menu;
            this.Controls.Add(menu);
            _eventLog.WriteEntry("Started " + GlobalVariables._module.AssetName + " " + GlobalVariables._module.VersionNumber);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (!GlobalVariables._settings.DoNotDisplayFenrerixWelcomeScreen)
            {
                using (FenrerixWelcomeScreen welcome = new FenrerixWelcomeScreen())
                {
                    welcome.ShowDialog(this);
                }
                GlobalVariables._settings.Save();
            }
        }

        /// <summary>
        /// Registers the module with the gateway; the features its answer grants go to
        /// GlobalVariables._moduleFeatures (none when it refuses or cannot be reached).
        /// </summary>
        private void Register()
        {
            try
            {
                VanRequest_v1 request = new VanRequest_v1();
                request.CytaNixRegistration = new VanRequest_v1.CytaNixRegistrationType() { CytaNixModule = GlobalVariables._module };
                VanResponse_v1 response = Van.ProcessRequest(request);
                if (response.CytaNixRegistrationRespose == null || response.CytaNixRegistrationRespose.RegistrationResponseCode != 0)
                {
                    _eventLog.WriteEntry(GlobalMessages.RegistrationFailure);
                    return;
                }
                GlobalVariables._moduleFeatures = response.CytaNixRegistrationRespose.CytaNixModuleFeeatures ?? new VanResponse_v1.CytaNixModuleFeeatureType[0];
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry(GlobalMessages.RegistrationFailure + " " + ex.Message);
            }
        }

        /// <summary>
        /// The settings dialog over the module's settings, features and publishing; for the
        /// plug-ins it opens at the data extensions (the installed plug-ins once signed in). OK
        /// saves, and a change that needs it restarts the module.
        /// </summary>
        private void ShowSettings(bool plugins)
        {
            using (frmSettings form = new frmSettings { Settings = GlobalVariables._settings, CytaNixModule = GlobalVariables._module, ModuleFeatures = GlobalVariables._moduleFeatures, Log = _eventLog, Publishing = _publishing })
            {
                if (plugins)
                {
                    form.Shown += (s, e) =>
                    {
                        TreeNode[] nodes = form.Controls.OfType<TreeView>().SelectMany(t => t.Nodes.Cast<TreeNode>().SelectMany(n => n.Nodes.Cast<TreeNode>().Concat(new[] { n }))).ToArray();
                        TreeNode node = nodes.FirstOrDefault(n => Equals(n.Tag, frmSettings.TreeNodes.MYPLUGINS)) ?? nodes.FirstOrDefault(n => Equals(n.Tag, frmSettings.TreeNodes.DATA_EXTENSIONS));
                        if (node != null)
                        {
                            node.TreeView.SelectedNode = node;
                        }
                    };
                }
                if (form.ShowDialog(this) == DialogResult.OK && form.Restart)
                {
                    Application.Restart();
                }
            }
        }

        /// <summary>
        /// The plug-ins named by the settings; one that fails to load is logged and left out.
        /// </summary>
        private void LoadDevices()
        {
            try
            {
                if (!string.IsNullOrEmpty(GlobalVariables._settings.CreditCardDeviceAssemblyPath))
                {
                    ICreditCardDevice device = new DeviceLoader<ICreditCardDevice>(GlobalVariables._settings.CreditCardDeviceAssemblyPath).CreateObject();
                    if (device != null)
                    {
                        UseCardDevice(device);
                    }
                }
                if (!string.IsNullOrEmpty(GlobalVariables._settings.CheckDeviceAssemblyPath))
                {
                    _virtualCheckDevice = new DeviceLoader<IVirtualCheckDevice>(GlobalVariables._settings.CheckDeviceAssemblyPath).CreateObject();
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Loading devices: " + ex.Message);
            }
        }

        /// <summary>
        /// Makes the plug-in the card device in use: the kinds it states (its DeviceType, none
        /// without one) become GlobalVariables.DeviceType, which the card steps read, and it is
        /// connected.
        /// </summary>
        private void UseCardDevice(ICreditCardDevice device)
        {
            device.EventLog = _eventLog;
            _creditCardDevice = device;
            GlobalVariables.DeviceType = (device.GetType().GetProperty("DeviceType")?.GetValue(device) as GlobalVariables.enumDeviceType?) ?? 0;
            ConnectCardDevice();
        }

        /// <summary>
        /// A terminal plug-in is told its host and connected; a failure is logged and leaves the
        /// check device to load.
        /// </summary>
        private void ConnectCardDevice()
        {
            try
            {
                _creditCardDevice.GetType().GetMethod("useQAHost")?.Invoke(_creditCardDevice, new object[] { GlobalVariables._settings.UseMonerisQAHost });
                if (_creditCardDevice.Connect() != 0)
                {
                    _eventLog.WriteEntry("Connecting the card device: " + _creditCardDevice.DeviceName + " did not connect");
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Connecting the card device: " + ex.Message);
            }
        }

        /// <summary>
        /// When the settings name an EMV terminal module, the card-present service composes it
        /// (from the Terminals folder beside the program) and becomes GlobalVariables.cardPresentEMVService.
        /// The terminal's own settings (its serial line) are the appSettings named "Terminal.key".
        /// </summary>
        private void StartEMVService()
        {
            if (!GlobalVariables.IsEMV)
            {
                return;
            }
            CAPIFactoryProject.CAPIFactory.SetSEDLog(_eventLog);
            TORDALOR.CardPresent.API.ApiDictionary credentials = new TORDALOR.CardPresent.API.ApiDictionary();
            credentials.Add("ClientID", GlobalVariables.ClientID);
            credentials.Add("ClientKey", GlobalVariables.ClientKey);
            credentials.Add("MerchantID", GlobalVariables.MerchantID);
            credentials.Add("MerchantKey", GlobalVariables.MerchantKey);
            TORDALOR.CardPresent.API.ApiDictionary settings = new TORDALOR.CardPresent.API.ApiDictionary();
            settings.Add("TerminalModule", GlobalVariables._settings.TerminalModuleName);
            settings.Add("LogDirectory", GlobalVariables._settings.LogDirectory);
            TORDALOR.CardPresent.API.ApiDictionary terminal = new TORDALOR.CardPresent.API.ApiDictionary();
            foreach (string key in ConfigurationManager.AppSettings.AllKeys.Where(k => k.StartsWith("Terminal.")))
            {
                terminal.Add(key.Substring("Terminal.".Length), ConfigurationManager.AppSettings[key]);
            }
            CAPIFactoryProject.CAPIFactory.CAPIInstance.Initialize(credentials, settings, terminal);
        }

        /// <summary>
        /// Hands the publisher the module, its access token and the installed extensions, and
        /// starts publishing when the settings allow it.
        /// </summary>
        private void StartPublishing()
        {
            _publishing.ModuleId = GlobalVariables._settings.ModuleID;
            _publishing.AccessToken = GlobalVariables._settings.AccessToken;
            _publishing.Tracing = GlobalVariables._settings.Trace;
            try
            {
                _publishing.DataExtensionSettings = SettingsCtrlCL.PluginManifestFile.DataExtensions(GlobalVariables._settings.DataExtensionPath);
                if (GlobalVariables._settings.AllowPublishing)
                {
                    _publishing.Start(false);
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Starting publishing: " + ex.Message);
            }
        }

        /// <summary>
        /// Makes the card plug-in with the given DeviceID (among the plug-ins of Devices/CreditCard,
        /// as the settings list them) the device in use, unless it already is; without a match the
        /// device stays as it was.
        /// </summary>
        public void LoadCardSwipeDeviceById(string deviceId)
        {
            if (_creditCardDevice != null && _creditCardDevice.DeviceID == deviceId)
            {
                return;
            }
            foreach (string file in Directory.GetDirectories(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices", "CreditCard")).SelectMany(d => Directory.GetFiles(d, "*.dll")))
            {
                try
                {
                    ICreditCardDevice device = new DeviceLoader<ICreditCardDevice>(file).CreateObject();
                    if (device != null && device.DeviceID == deviceId)
                    {
                        UseCardDevice(device);
                        return;
                    }
                }
                catch (Exception)
                {
                    // not a device plug-in
                }
            }
            _eventLog.WriteEntry("No card device with ID " + deviceId);
        }

        /// <summary>
        /// Serves other programs' requests over HTTPS on the settings' port when HTTP messaging is on.
        /// </summary>
        private void StartHttpService()
        {
            if (!GlobalVariables._settings.AllowHttp)
            {
                return;
            }
            try
            {
                _httpService = new HttpServiceCL.HttpService();
                _httpService.OnMessageReceived += (sender, message) =>
                {
                    MessageState ms = (MessageState)this.Invoke(new Func<MessageState>(() => ProcessRequest(message.Request)));
                    ms.Complete.WaitOne();
                    message.Response = ms.Message._response;
                };
                _httpService.Start(GlobalVariables._settings.HttpPort);
                FormClosed += (sender, e) => _httpService.Dispose();
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("HTTP messaging: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens a payment window for the client's request document; the result arrives in the
        /// returned state. Runs on the window's thread.
        /// </summary>
        public MessageState ProcessRequest(string request)
        {
            MessageState ms = new MessageState();
            ms.Message._request = request;
            frmWizardView view = new frmWizardView();
            view.frmMain = this;
            view._ms = ms;
            view._eventLog = _eventLog;
            CytaNixController controller = new CytaNixController(view, _eventLog);
            view._controller = controller;
            controller.ProcessRequest(request);
            return ms;
        }

        /// <summary>
        /// A payment of the given operation for the default gateway account (else the first),
        /// entered in the payment window; its answer is shown in the quick-transaction response
        /// window. With an EMV terminal the card-present codes are sent (11 sale, 15 force, 17
        /// refund), the only ones SEDCAPI processes.
        /// </summary>
        private void QuickTransaction(PAYMENT_OPERATIONS operation)
        {
            GatewayAccountSetting[] accounts = string.IsNullOrEmpty(GlobalVariables._settings.GatewayAccounts)
                ? new GatewayAccountSetting[0]
                : Serializer<GatewayAccountSetting[]>.FromString(GlobalVariables._settings.GatewayAccounts);
            GatewayAccountSetting account = accounts.FirstOrDefault(a => a.IsDefault) ?? accounts.FirstOrDefault() ?? new GatewayAccountSetting();
            Request_v1 request = new Request_v1();
            // The module itself is the application asking, so that the gateway answers its profile.
            request.Application.ApplicationID = GlobalVariables._module.AssetName;
            Request_v1.PaymentType payment = new Request_v1.PaymentType();
            payment.Merchant.MerchantID = account.GatewayID;
            payment.Merchant.MerchantKey = account.GatewayKey;
            payment.TransactionBase.TransactionID = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            payment.TransactionBase.TransactionType = ((int)operation + (GlobalVariables.IsEMV ? 10 : 0)).ToString("D2");
            request.Payments = new[] { payment };
            MessageState ms = ProcessRequest(request.ToXml());
            ThreadPool.RegisterWaitForSingleObject(ms.Complete, (state, timedOut) => this.BeginInvoke(new MethodInvoker(() => ShowQuickResponse(ms))), null, Timeout.Infinite, true);
        }

        private void ShowQuickResponse(MessageState ms)
        {
            frmQuickTransactionResponse form = new frmQuickTransactionResponse();
            form.Message = ms.Message._response;
            form.Code = ms.ReturnValue.ToString();
            if (ms.ReturnValue == 0)
            {
                Response_v1 response = Response_v1.FromXml(ms.Message._response);
                if (response.PaymentResponses != null && response.PaymentResponses.Length > 0)
                {
                    form.Message = response.PaymentResponses[0].Response.ResponseMessage;
                    form.Code = response.PaymentResponses[0].Response.ResponseCode;
                }
            }
            form.Controls["button1"].Click += (s, e) => form.Close();
            form.Show(this);
        }

        /// <summary>
        /// Turns the log on or off and keeps the choice in the settings.
        /// </summary>
        private void SetTracing(bool on)
        {
            _eventLog.WriteEntry("Tracing " + (on ? "on" : "off"));
            GlobalVariables._settings.Trace = on;
            _eventLog.Tracing = on;
            GlobalVariables._settings.Save();
        }

        /// <summary>
        /// Opens today's log file with the program the system keeps for it.
        /// </summary>
        private void ViewLog()
        {
            try
            {
                Process.Start(_eventLog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, _eventLog.FileName + ": " + ex.Message, this.Text);
            }
        }
    }
}
