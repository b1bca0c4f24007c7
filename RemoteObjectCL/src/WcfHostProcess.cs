using System;
using System.IO;

namespace RemoteObjectCL
{
    /// <summary>
    /// The helper-process side of a local link: opens the host and tells the starting program the
    /// port through the file `{serviceName}.port` in the data folder both share.
    /// </summary>
    public class WcfHostProcess<TImpl, TContract> where TImpl : class, TContract
    {
        private readonly WcfHost<TImpl, TContract> _host;
        private readonly string _dataDirectory;

        /// <summary>
        /// The reason a host stopped.
        /// </summary>
        public class HostStoppingEventArgs : EventArgs
        {
            /// <summary>
            /// The state the service ended in, for example "Faulted".
            /// </summary>
            public string Reason { get; set; }
        }

        /// <summary>
        /// A helper-process host of <paramref name="host"/> publishing its port in
        /// <paramref name="dataDirectory"/>.
        /// </summary>
        public WcfHostProcess(WcfHost<TImpl, TContract> host, string dataDirectory)
        {
            _host = host;
            _dataDirectory = dataDirectory;
        }

        /// <summary>
        /// Raised when the service has stopped (closed or faulted); the helper then ends.
        /// </summary>
        public event EventHandler<HostStoppingEventArgs> OnHostStopping;

        /// <summary>
        /// Opens the host, then writes the port file (whole, by a rename) for the starting program.
        /// </summary>
        public void Start()
        {
            _host.Stopped += (s, state) => OnHostStopping?.Invoke(this, new HostStoppingEventArgs { Reason = state.ToString() });
            _host.Open();

            Directory.CreateDirectory(_dataDirectory);
            string portFile = LocalLink.PortFile(_dataDirectory, _host.ServiceName);
            File.WriteAllText(portFile + ".tmp", _host.Port.ToString());
            File.Move(portFile + ".tmp", portFile);
        }
    }
}
