using System;
using System.ServiceModel;

namespace RemoteObjectCL
{
    /// <summary>
    /// The program side of a local duplex link: a channel to the contract of a host, with an object
    /// that answers the host's callbacks.
    /// </summary>
    public class WcfClient<TContract, TCallback>
    {
        private readonly TCallback _callback;
        private readonly TimeSpan _timeout;
        private DuplexChannelFactory<TContract> _factory;

        /// <summary>
        /// A client of the host at `net.tcp://{host}:{port}/{serviceName}/{endpointName}`; calls may
        /// take <paramref name="timeoutMilliseconds"/>.
        /// </summary>
        public WcfClient(string host, string serviceName, string endpointName, TCallback callback, int timeoutMilliseconds)
        {
            Host = host;
            ServiceName = serviceName;
            EndpointName = endpointName;
            _callback = callback;
            _timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
        }

        /// <summary>
        /// The host name of the service.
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
        /// The remote object once open; a WCF channel, so also an IClientChannel.
        /// </summary>
        public TContract Object { get; private set; }

        /// <summary>
        /// Connects to the service listening on <paramref name="port"/>.
        /// </summary>
        public TContract Open(int port)
        {
            _factory = new DuplexChannelFactory<TContract>(new InstanceContext(_callback), LocalLink.CreateBinding(_timeout), LocalLink.CreateAddress(Host, port, ServiceName, EndpointName));
            Object = _factory.CreateChannel();
            ((IClientChannel)Object).Open();
            return Object;
        }

        /// <summary>
        /// Drops the link at once (a graceful close of a duplex session does not return under Mono).
        /// </summary>
        public void Abort()
        {
            if (Object != null)
            {
                ((IClientChannel)Object).Abort();
            }
            if (_factory != null)
            {
                _factory.Abort();
            }
        }
    }
}
