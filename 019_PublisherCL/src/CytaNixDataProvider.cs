/*
 * Runs one data extension in a separate helper process and talks to it over a WCF channel named by
 * a fresh GUID, passing the caller's Configure and StartPublishing calls on to the remote
 * provider. Start launches the process, registers this object as the callback container, starts a
 * one-minute trace timer and returns the remote Initialize result. Stop shuts the remote side down
 * and stops the process. A mutex shared by the timer callback and Stop keeps a tick and shutdown
 * from overlapping. When the host wrapper reports that the process has exited, the exit is raised
 * again through OnExited with this object as sender.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.Transactions;
using System.ServiceModel;
using CommonCL;
using RemoteObjectCL;
using System.ServiceModel.Dispatcher;

namespace PublisherCL
{
    /// <summary>
    /// Callbacks on this object may run concurrently on pool threads instead of being marshalled to
    /// a synchronization context, so any member they touch must tolerate parallel calls.
    /// </summary>
    [Serializable]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false
    )]
    public class CytaNixDataProvider : MarshalByRefObject, IDataProviderContainer
    {
        private const int STARTUP_TIMEOUT = 10000; // milliseconds

        private IDataProvider _dataProvider;
        private WcfClientProcess<IDataProvider, CytaNixDataProvider> _hostClient;
        private string _portName;

        private Timer _ping;
        private Mutex _busy;

        public string ModuleId { get; set; }
        public string AccessToken { get; set; }
        public bool Tracing { get; set; }

        public DataExtensionSetting DataExtensionSetting { get; set; }
        public Settings Settings { get; set; }
        public IEventLog EventLog { get; set; }

        public int Start()
        {
            // Each Start gets a new GUID, so each instance has its own endpoint name and several
            // extensions can run side by side. The same value goes on the helper's command line so
            // both ends agree on it.
            _portName = Guid.NewGuid().ToString();

            _hostClient = new WcfClientProcess<IDataProvider, CytaNixDataProvider>(
                new WcfClient<IDataProvider, CytaNixDataProvider>("localhost", _portName, _portName, this, (int)TimeSpan.FromDays(1).TotalMilliseconds),
                "FentaNix.exe",
                string.Format("{0} {1} {2} {3} {4}", ModuleId, AccessToken, DataExtensionSetting.Id, _portName, Tracing),
                UserDataDirectory);

            // Subscribed before Start so that an exit during startup is still forwarded to
            // OnExited.
            _hostClient.OnExited += new WcfClientProcess<IDataProvider, CytaNixDataProvider>.HostExitedHandler(_hostClient_OnExited);

            _hostClient.Start(STARTUP_TIMEOUT);

            _dataProvider = _hostClient.Object;
            // RegisterContainer runs through the proxy before Initialize. Initialize's value
            // becomes the Start result, which the publisher treats as success only when it is 0.
            _dataProvider.RegisterContainer();

            _busy = new Mutex();
            // The first tick comes after 60 s, then every 60 s.
            _ping = new Timer(new TimerCallback(TimerElapsed), null, 60000, 60000);

            return _dataProvider.Initialize();
        }

        /// <summary>
        /// Rebuilds the per-user data folder path on each read and creates the folder if it is
        /// missing. The path is handed to the host process wrapper.
        /// </summary>
        private string UserDataDirectory
        {
            get
            {
                string path = System.IO.Path.Combine(
                        System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AllaZo"),
                        "CytaNix Desktop");

                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                return path;
            }
        }

        public delegate void HostExitedHandler(object sender, EventArgs e);
        /// <summary>
        /// The backing delegate is excluded from serialization, so subscribers are not carried
        /// along if the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event HostExitedHandler OnExited;

        private void _hostClient_OnExited(object sender, EventArgs e)
        {
            if (OnExited != null)
            {
                OnExited(this, e);
            }
        }

        public int Configure()
        {
            return _dataProvider.Configure();
        }

        public int StartPublishing()
        {
            return _dataProvider.StartPublishing();
        }

        /// <summary>
        /// Taking the mutex first lets a timer tick running on another thread finish before
        /// shutdown begins. A Shutdown failure is logged, and the process is still stopped
        /// afterwards.
        /// </summary>
        public void Stop()
        {
            if (_busy != null)
            {
                _busy.WaitOne();
            }

            if (_ping != null)
            {
                // The empty using block only disposes the timer, so no further ticks are
                // scheduled.
                using (_ping)
                {
                }
            }

            if (_dataProvider != null)
            {
                try
                {
                    _dataProvider.Shutdown();
                }
                catch (Exception x)
                {
                    EventLog.WriteEntry(x.ToString());
                }
            }

            // Cleared even when Shutdown threw, so the old proxy is not used again.
            _dataProvider = null;

            try
            {
                _hostClient.Stop();
            }
            catch (Exception x)
            {
                EventLog.WriteEntry(x.ToString());
            }
        }

        public void Ping()
        {
            Trace.WriteLine(string.Format("{0}:Ping", DataExtensionSetting.Id));
        }

        public void TimerElapsed(object state)
        {
            // Waits only 1 ms. If Stop or another tick holds the mutex, this tick is skipped
            // rather than queued.
            if (_busy.WaitOne(1))
            {
                try
                {
                    // Reading ProcessId is a call to the helper. A failure there is traced, not
                    // thrown, so the timer keeps running.
                    Trace.WriteLine(string.Format("{0}:{1}", DataExtensionSetting.Id, _dataProvider.ProcessId));
                }
                catch (Exception x)
                {
                    Trace.WriteLine(string.Format("{0}:{1}", DataExtensionSetting.Id, x));
                }

                _busy.ReleaseMutex();
            }
        }
    }
}
