using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Diagnostics;
using System.ServiceModel;
using System.ComponentModel;
using System.Security.Policy;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ServiceModel.Configuration;
using FentaNix.PublisherService;
using PublisherCL;
using PublisherCL.PublisherService;
using RemoteObjectCL;
using System.Net.NetworkInformation;
using static FentaNix.frmMain;
using CommonCL;

namespace FentaNix
{
    public static class MyExtensions
    {
        /// <summary>
        /// Runs the action on the control's UI thread; Invoke blocks the caller until it finishes.
        /// </summary>
        public static void InvokeIfRequired<T>(this T c, Action<T> action)
                where T : Control
        {
            if (c.InvokeRequired)
            {
                c.Invoke(new Action(() => action(c)));
            }
            else
            {
                action(c);
            }
        }
    }
    /// <summary>
    /// This is the class that will start the main data provider host process
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// Number of required arguments that is expected for our program
        /// </summary>
        private const int NUMBER_OF_REQUIRED_ARGUMENTS = 5;

        /// <summary>
        /// The listening interval for this service
        /// </summary>
        private const int TIMER_INTERVAL = 10000;

        /// <summary>
        /// The wcf remoting process host class
        /// </summary>
        private WcfHostProcess<DataProviderHost, IDataProvider> _hostProcess;

        /// <summary>
        /// Private stripe to hold reference to all of our container loaded into our separate AppDomain 
        /// </summary>
        private List<IDataProviderContainer> _containers;

        /// <summary>
        /// Our wcf ipc endpoint
        /// </summary>
        private DataProviderHost _dataProviderHost;

        /// <summary>
        /// A private timer class to request change request
        /// </summary>
        private System.Threading.Timer _timer;

        /// <summary>
        /// Private mutex to prevent thread collisions
        /// </summary>
        private Mutex _busy;

        /// <summary>
        /// Remoted data extension factory interface from the client  domain
        /// </summary>
        private DataExtensionFactoryProxy _dataExtensionFactoryProxy;

        /// <summary>
        /// Private AppDomain to load our client code into
        /// </summary>
        private AppDomain _appDomain;

        /// <summary>
        /// Flag to determing if our data provider extension object has been initialized
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Constructor
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Property to get the path to our data extension directory
        /// </summary>
        private string UserDataDirectory
        {
            get
            {
                // All settings, logs and plugin files live under the per-user local application
                // data folder, the one the publisher (PublisherCL) starts this program in.
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AllaZo"), "CytaNix Desktop");
            }
        }

        /// <summary>
        /// Interface method to configure data extension
        /// </summary>
        /// <returns></returns>
        public int Configure()
        {
            this.InvokeIfRequired((c) =>
            {
                WriteEntry("Configuring data extension");

                WriteEntry("Waiting for pending processing");

                // Holds the mutex while configuring so the polling timer does not use the plugin
                // at the same time.
                _busy.WaitOne();

                try
                {
                    // Brings the hidden form forward so plugin configuration UI can appear in
                    // front.
                    c.Activate();

                    // Read saved settings
                    ReadSettings();

                    // Configuration modle
                    WriteEntry("Requesting Fabrikam Hub Portal data");

                    var pluginConfiguration = new PublisherCL.PluginFactoryConfiguration
                    {
                        Settings = DataExtensionSetting.Settings,
                        AccessToken = Token,
                        DataProviderIdentifier = DataExtensionSetting.Id,
                        Identifier = ModuleId,
                        Path = Path.Combine(Path.Combine(UserDataDirectory, "DataExtensions"), DataExtensionSetting.Id),
                        Log = EventLog
                    };

                    // Fetches portal data into the configuration before it is handed to the
                    // plugin.
                    pluginConfiguration.GetMessages();

                    WriteEntry("Requested Fabrikam Hub Portal data");

                    c.Result = _dataExtensionFactoryProxy.Configure(pluginConfiguration);

                    // 0 means saved, 1 means canceled; any other value is treated as a failure and
                    // reported as 3.
                    switch (c.Result)
                    {
                        case 0:
                            c.WriteEntry("User saved configuration");

                            c.DataExtensionSetting.Enabled = true;
                            // Takes the settings as the plugin left them in the configuration
                            // object.
                            c.DataExtensionSetting.Settings = pluginConfiguration.Settings;

                            // remember our configuration
                            WriteSettings();

                            break;

                        case 1:
                            // User canceled configuration
                            c.WriteEntry("User canceled configuration");
                            break;

                        default:
                            throw new Exception(string.Format("Data Extension failure result, {0}", c.Result));
                    }
                }
                catch(Exception exception)
                {
                    c.WriteEntry(string.Format ("Configuring data extension failed, {0}", exception.Message));
                    // 3 tells the caller configuration failed, whatever the plugin returned.
                    c.Result = 3;
                }

                // Reached after success or failure, since the catch handles every exception.
                _busy.ReleaseMutex();
 
                c.WriteEntry("Configured data extension");
            });

            return Result;
        }
        
        /// <summary>
        /// Interface method to initialize our data extension component
        /// </summary>
        /// <returns></returns>
        public int Initialize()
        {
            this.InvokeIfRequired((c) =>
            {
                try
                {
                    WriteEntry("Initializing data extension");

                    c.Result = _dataExtensionFactoryProxy.Initialize(DataExtensionSetting.Settings);
                    
                    // Only a result of 0 marks the plugin as initialized, which decides whether
                    // closing calls Shutdown.
                    _initialized = Result == 0;

                    WriteEntry(string.Format("Initialized data extension, {0}", c.Result));
                }
                catch(Exception exception)
                {
                    WriteEntry(string.Format("Failed initializing data extension, {0}", exception));
                    // 3 tells the caller initialization failed.
                    c.Result = 3;
                }

            });            

            return Result;
        }

        /// <summary>
        /// Interface method to start data provider
        /// </summary>
        /// <returns></returns>
        public int StartPublishing()
        {
            this.InvokeIfRequired((c) =>
            {
                // Waits for any poll in progress before creating the polling timer.
                c._busy.WaitOne();

                WriteEntry("Starting listening service");

                // Polls immediately and then every TIMER_INTERVAL, 10000 ms.
                _timer = new System.Threading.Timer(TimerElapsed, null, 0, TIMER_INTERVAL);

                c.Result = 0;

                WriteEntry("Started listening service");

                _busy.ReleaseMutex();
            });            

            return Result;
        }

        /// <summary>
        /// Interface method to shut down our data extension component
        /// </summary>
        /// <returns></returns>
        public int Shutdown()
        {
            this.InvokeIfRequired((c) =>
            {
                WriteEntry("Shtuting down data extension");

                WriteEntry("Waiting for pending processing");

                // Waits for any poll in progress so the plugin is not shut down while handling
                // messages.
                c._busy.WaitOne();

                WriteEntry("Stopping listening service");

                // Disposing the timer stops further polls before the plugin is shut down.
                using (_timer)
                    _timer = null;

                try
                {
                    Result = _dataExtensionFactoryProxy.Shutdown();

                    // Cleared so closing the form does not shut the plugin down a second time.
                    _initialized = false;
                }
                finally
                {
                    _busy.ReleaseMutex();
                }

                WriteEntry(string.Format("Shut down data extension, {0}", Result));
            });

            return Result;
        }

        /// <summary>
        /// Interface method to write a log entry
        /// </summary>
        /// <param name="entry"></param>
        public void WriteEntry(string entry)
        {
            // Each entry is prefixed with the data extension id, for example "ext1:Reading
            // settings".
            EventLog.WriteEntry(string.Format("{0}:{1}", DataExtensionId, entry));
        }
        
        /// <summary>
        /// Load our data extension object further extension of boiler plate meta code 
        /// </summary>
        private void LoadDataExtension()
        {
            WriteEntry ("Loading data extension");

            ReadSettings();

            // Plain concatenation, not Path.Combine, so the saved path is expected to begin with a
            // separator.
            string binary = string.Format("{0}{1}", UserDataDirectory, DataExtensionSetting.Path);

            WriteEntry(binary);

            if (!File.Exists(binary))
                throw new Exception("Unable to locate data Extension file");
            
            var loadInformation = new AppDomainSetup
            {

                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,

                // Set the path to the assemblies to load
                PrivateBinPath = Path.GetDirectoryName(binary),
            };
            
            // The plugin domain is given full trust.
            var permissionSet = new System.Security.PermissionSet(System.Security.Permissions.PermissionState.Unrestricted);

            // Create a new application domain to load our container into
            _appDomain = AppDomain.CreateDomain(Guid.NewGuid().ToString(), null, loadInformation, permissionSet);

            // Load our container into our new domain
            _dataExtensionFactoryProxy = DataExtensionFactoryProxy.CreateNotSigned(_appDomain, binary);

            var version = FileVersionInfo.GetVersionInfo(binary);

            WriteEntry(string.Format("Loaded data extension, {0}", version.FileVersion));
        }

        /// <summary>
        /// Unload our data extension object
        /// </summary>
        private void UnloadDataExtension ()
        {
            WriteEntry("Unloading data extension");

            AppDomain.Unload(_appDomain);

            WriteEntry("Unloaded data extension");
        }

        /// <summary>
        /// Read our saved settins from file
        /// </summary>
        private void ReadSettings ()
        {
            WriteEntry ("Reading settings");

            // The settings file is named after the extension id, for example "ext1.SETTINGS".
            string path = Path.Combine(UserDataDirectory, string.Format ("{0}.SETTINGS", DataExtensionId));

            // When no file exists, the current DataExtensionSetting is kept unchanged.
            if (File.Exists(path))
            {
                DataExtensionSetting = Serializer<DataExtensionSetting>.FromString(File.ReadAllText(path));

                WriteEntry ("Read settings");
            }
        }

        /// <summary>
        /// Write our settings to file
        /// </summary>
        private void WriteSettings ()
        {
            WriteEntry("Writing settings");

            File.WriteAllText(Path.Combine(UserDataDirectory, string.Format("{0}.SETTINGS", DataExtensionId)), Serializer<DataExtensionSetting>.ToString(DataExtensionSetting));

            WriteEntry("Wrote settings");
        }

        /// <summary>
        /// Property to module identifier
        /// </summary>
        public string ModuleId { get; set; }

        /// <summary>
        /// Property to access token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Property to data provider identifier
        /// </summary>
        public string DataExtensionId { get; set; }

        /// <summary>
        /// Property to data provider setting object
        /// </summary>
        public DataExtensionSetting DataExtensionSetting { get; set; }

        /// <summary>
        /// Flag to indicate if trace logging is enabled
        /// </summary>
        public bool Tracing { get; set; }

        /// <summary>
        /// Property to event logger object
        /// </summary>
        public CommonCL.EventLog EventLog { get; set; }

        /// <summary>
        /// Property to access last result
        /// </summary>
        public int Result { get; set; }

        /// <summary>
        /// Called when our dialog is loading
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Keeps this helper process out of sight.
            ShowInTaskbar = false;
            WindowState = FormWindowState.Minimized;
            this.Hide();

            string[] commandLineArguments = Environment.GetCommandLineArgs();

            // Argument 0 is the program path, so 5 required arguments give a length of 6; any
            // other count closes the form at once.
            if (commandLineArguments.Length != (NUMBER_OF_REQUIRED_ARGUMENTS + 1))
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.Close();
                return;
            }

            foreach (var item in commandLineArguments)
                textBox1.AppendText(item + "\r\n");

            ModuleId = commandLineArguments[1];
            Token = commandLineArguments[2];
            DataExtensionId = commandLineArguments[3];
            var remotingEndPointIdentifier = commandLineArguments[4];
            // Throws FormatException unless the text is "True" or "False", ignoring case.
            Tracing = Convert.ToBoolean(commandLineArguments[5]);

            _containers = new List<IDataProviderContainer>();
            EventLog = new CommonCL.EventLog (UserDataDirectory, Tracing);
            _dataProviderHost = new DataProviderHost(this);
            // Created unowned so the first WaitOne takes it; it guards the plugin between UI calls
            // and polling.
            _busy = new Mutex(false);

            WriteEntry("Loading host");

            try
            {
                // Load our data provider extension
                LoadDataExtension();

                // The endpoint identifier is passed for both endpoint names the host takes.
                _hostProcess = new WcfHostProcess<DataProviderHost, IDataProvider>(new WcfHost<DataProviderHost, IDataProvider>(_dataProviderHost, "localhost", remotingEndPointIdentifier, remotingEndPointIdentifier), UserDataDirectory);
                _hostProcess.OnHostStopping += _hostProcess_OnHostStopping;

                // Starts the WCF host off the UI thread so loading is not blocked.
                backgroundWorker1.RunWorkerAsync();
            }
            catch(Exception exception)
            {
                WriteEntry(string.Format ("Failing loading host, {0}", exception.ToString()));

                DialogResult = DialogResult.Cancel;

                Close();

                return;
            }
        }

        /// <summary>
        /// Private event to capture the the stopping of our remoted services
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _hostProcess_OnHostStopping(object sender, WcfHostProcess<DataProviderHost, IDataProvider>.HostStoppingEventArgs e)
        {
            WriteEntry(string.Format ("Data extension server stopped, {0}", e.Reason));

            DialogResult = DialogResult.Cancel;

            Close();
        }

        /// <summary>
        /// Called on closing of our dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Shuts down the plugin before its domain is unloaded, since the proxy calls into that
            // domain.
            if (_dataExtensionFactoryProxy != null)
            {
                // Shutdown our component
                if (_initialized)
                {
                    try
                    {
                        Shutdown();
                    }
                    catch (Exception exception)
                    {
                        WriteEntry(string.Format("Shutting down data extension failed, {0}", exception.Message));
                    }
                }

                // Release our proxy
                using (_dataExtensionFactoryProxy)
                    _dataExtensionFactoryProxy = null;
            }

            // Release our container
            if (_appDomain != null)
            {
                // Unloading the domain frees the plugin assemblies loaded into it.
                UnloadDataExtension();

                _appDomain = null;
            }

            if (_busy != null)
                using (_busy)
                {
                    _busy = null;
                }

        }

        /// <summary>
        /// Private event to capture the the stopping of our remoted services
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _hostProcess_OnHostStopping(object sender, EventArgs e)
        {
            WriteEntry ("Data extension server stopped");

            DialogResult = DialogResult.Cancel;

            Close();
        }

        /// <summary>
        /// Call this method to start our WCF service on a background thread
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            WriteEntry ("Starting data extension server");
            
            try
            {
                // Start our WCF endpoint
                _hostProcess.Start();
            }
            catch (Exception exception)
            {
                // A failed start is logged and the form is closed.
                WriteEntry (string .Format ("Starting data extension server failed, {0}", exception.Message));

                this.InvokeIfRequired((c) =>
                {
                    c.DialogResult = DialogResult.Cancel;
                    c.Close();
                });
            }
        }

        /// <summary>
        /// This method is called by our listening timer event to process the message queue
        /// </summary>
        public void TimerElapsed(object state)
        {
            // A 1 ms wait skips this poll when configuration, shutdown or the last poll still
            // holds the mutex.
            if (_busy.WaitOne(1))
            {
                PublisherServiceClient client = null;
                bool completed = false;
                try
                {
                    client = new PublisherServiceClient();

                    WriteEntry(string.Format("Requesting subscriber messages"));

                    // Our get subscription model
                    var request = new PublisherGetSubscriptionsRequestModel()
                    {
                        Authentication = new PublisherAuthenticationModel()
                        {
                            Token = Token,
                            Identifier = ModuleId,
                            Key = "<publisher-key>",
                        },
                        DataProvider = new DataProviderModel()
                        {
                            Identifier = DataExtensionSetting.Id
                        }
                    };

                    // Get the remote subscriber's messages
                    var response = client.GetSubscriptions(request);

                    // The client is closed before the response is handled, so later failures must
                    // not abort it.
                    client.Close();

                    // Marks that the client is closed, so the catch does not abort it.
                    completed = true;

                    // Process the response
                    if (response.Response.StatusCode == 200)
                    {
                        // Check if we have any messages
                        if (response.Messages != null && response.Messages.Count() > 0)
                        {
                            WriteEntry(string.Format("Processing {0} subscriber message(s)", response.Messages.Count()));

                            // Queue our work items
                            foreach (var message in response.Messages)
                            {
                                // Each message becomes a work item that calls the plugin through
                                // the domain proxy.
                                DataProviderWorkItem.DoWork(new DataProviderWorkItem()
                                {
                                    Complete = new ManualResetEvent(false),
                                    Message = message,
                                    Identifier = ModuleId,
                                    AccessToken = Token,
                                    ExtensionFactory = _dataExtensionFactoryProxy,
                                    EventLog = EventLog
                                });
                            }
                        }
                    }
                    else WriteEntry(string.Format ("Error when requesting subscriber messages, {0}", response.Response.Message));
                }
                catch(Exception exception)
                {
                    WriteEntry(string.Format ("Exception when requesting subscriber messages, {0}", exception.Message));

                    // Abort is needed for a client that failed before Close completed.
                    if (client != null && !completed)
                        client.Abort();
                }

                // Reached on success and failure alike, since the catch handles every exception.
                _busy.ReleaseMutex();
            }
        }
    }
}
