using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.ServiceModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.Windows.Forms.VisualStyles;
using static System.Net.Mime.MediaTypeNames;

namespace FentaNix
{
    /// <summary>
    /// One instance serves every caller, and calls may run concurrently, so shared state here is
    /// guarded by _busy and a lock on _containers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple)]

    /// <summary>
    /// This is the class that will be exposed to the IPC WCF communication pipe. The object instance that will be available is 
    /// an instance of this class
    /// </summary>
    public class DataProviderHost : PublisherCL.IDataProvider
    {
        /// <summary>
        /// Reference to our main form class
        /// </summary>
        frmMain _main;

        /// <summary>
        /// Timer to monitor the health of our connected containers
        /// </summary>
        System.Threading.Timer _timer;

        /// <summary>
        /// Used to syncronize access between threads
        /// </summary>
        ManualResetEvent _busy;

        /// <summary>
        /// Containers that have been loaded by this service
        /// </summary>
        List<PublisherCL.IDataProviderContainer> _containers;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="main">Pointer to our form metacode</param>
        public DataProviderHost(frmMain main)
        {
            _main = main;

            _containers = new List<PublisherCL.IDataProviderContainer>();

            // Starts signalled so the first health check and Shutdown can proceed; a check takes
            // it with a 1 ms wait and sets it again when done.
            _busy = new ManualResetEvent(true);

            // Health checks begin immediately and repeat every 5000 ms on a thread pool thread.
            _timer = new System.Threading.Timer(TimerElapsed, null, 0, 5000);
        }

        /// <summary>
        /// Call the data container so that our data provider will be configured 
        /// </summary>
        /// <returns></returns>
        public int Configure()
        {
            // Forwards to the form, which marshals onto the UI thread and returns the form's last
            // Result.
            return _main.Configure();
        }

        /// <summary>
        /// Call the data container to initialize our data provider logic
        /// </summary>
        /// <returns></returns>
        public int Initialize()
        {
            return _main.Initialize();
        }

        /// <summary>
        /// Call  the data container so that the data provider will start publishing
        /// </summary>
        /// <returns></returns>
        public int StartPublishing()
        {
            return _main.StartPublishing();
        }

        /// <summary>
        /// Property to get the process identifier for our data provider
        /// </summary>
        public int ProcessId
        {
            get
            {
                // Reports this host's own process id to the caller.
                return Process.GetCurrentProcess().Id;
            }
        }

        /// <summary>
        /// Inserts the newly connected the data container ipc endpoint to to our stack
        /// </summary>
        public void RegisterContainer()
        {
            lock (_containers)
            {
                // Must be called from inside a WCF operation, because the callback channel comes
                // from the current operation context.
                _containers.Add(System.ServiceModel.OperationContext.Current.GetCallbackChannel<PublisherCL.IDataProviderContainer>());
            }
        }

        /// <summary>
        /// Call the data container to shut down
        /// </summary>
        /// <returns></returns>
        public int Shutdown()
        {
            // Waits for any health check in progress, so the timer is not disposed while it is
            // pinging.
            lock (_busy)
            {
                _busy.WaitOne();
                _busy.Reset();
            }

            // Disposing through using stops further callbacks; the field is cleared so the timer
            // is not touched again.
            using (_timer)
                _timer = null;

            lock (_containers)
            {
                // Cleared so no later health check pings containers that are going away.
                _containers.Clear();
            }

            _busy.Set();

            return _main.Shutdown();
        }

        /// <summary>
        /// Called to check to connected containers are still alive
        /// </summary>
        /// <param name="state"></param>
        public void TimerElapsed(object state)
        {
            int attempts = 3;
            
            // A 1 ms wait skips this tick when a previous check or Shutdown holds the event,
            // rather than letting ticks pile up.
            bool taken = false;
            lock (_busy)
            {
                if (_busy.WaitOne(1))
                {
                    _busy.Reset();
                    taken = true;
                }
            }

            if (taken)
            {
                lock (_containers)
                {
                    foreach(var container in _containers)
                    {
                        // Each container gets up to 3 pings, with 1000 ms between failures, so a
                        // dead container holds the lock for about 2 seconds before the form is
                        // closed.
                        for (int i = 0; i < attempts; i++)
                        {
                            try
                            {
                                container.Ping();
                            }
                            catch (Exception exception)
                            {
                                _main.WriteEntry(string.Format("SED Conatiner failed to respond to attempt {0}, {1}", i, exception));

                                // Only the last failed attempt closes the form.
                                if (i == (attempts - 1))
                                {
                                    _main.BeginInvoke(new MethodInvoker(() =>
                                    {
                                        _main.DialogResult = DialogResult.Cancel;
                                        _main.Close();
                                    }));
                                }
                                else System.Threading.Thread.Sleep(1000);
                            }
                        }
                    }
                    
                }

                // Lets the next tick or Shutdown proceed.
                _busy.Set();
            }
        }
    }
}
