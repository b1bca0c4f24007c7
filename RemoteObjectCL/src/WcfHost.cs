using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;

namespace RemoteObjectCL
{
    /// <summary>
    /// Serves one object (a singleton service instance) through its contract on a free local port.
    /// </summary>
    public class WcfHost<TImpl, TContract> where TImpl : class, TContract
    {
        private readonly TImpl _instance;
        private ServiceHost _serviceHost;

        /// <summary>
        /// A host of <paramref name="instance"/> at `net.tcp://{host}:{port}/{serviceName}/{endpointName}`.
        /// </summary>
        public WcfHost(TImpl instance, string host, string serviceName, string endpointName)
        {
            _instance = instance;
            Host = host;
            ServiceName = serviceName;
            EndpointName = endpointName;
        }

        /// <summary>
        /// The host name the service listens on.
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// The first part of the service path; it also names the port file.
        /// </summary>
        public string ServiceName { get; }

        /// <summary>
        /// The second part of the service path.
        /// </summary>
        public string EndpointName { get; }

        /// <summary>
        /// The port listened on once open.
        /// </summary>
        public int Port { get; private set; }

        /// <summary>
        /// Raised when the service closes or faults, with the state it ended in.
        /// </summary>
        public event EventHandler<CommunicationState> Stopped;

        /// <summary>
        /// Takes a free port and starts listening. An idle link never times out on this side.
        /// </summary>
        public void Open()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _serviceHost = new ServiceHost(_instance);
            _serviceHost.AddServiceEndpoint(typeof(TContract), LocalLink.CreateBinding(TimeSpan.MaxValue), LocalLink.CreateAddress(Host, Port, ServiceName, EndpointName).Uri);
            _serviceHost.Closed += (s, e) => Stopped?.Invoke(this, CommunicationState.Closed);
            _serviceHost.Faulted += (s, e) => Stopped?.Invoke(this, CommunicationState.Faulted);
            _serviceHost.Open();
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Close()
        {
            if (_serviceHost != null)
            {
                _serviceHost.Abort();
            }
        }
    }
}
