using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace RemoteObjectCL
{
    /// <summary>
    /// What both ends of a local link agree on: a net.tcp binding without security (the named-pipe
    /// binding has no duplex channel under Mono), the address
    /// `net.tcp://{host}:{port}/{serviceName}/{endpointName}`, and the file `{serviceName}.port`
    /// through which the host tells the port it listens on.
    /// </summary>
    internal static class LocalLink
    {
        /// <summary>
        /// The binding; calls and an idle link may take <paramref name="timeout"/>.
        /// </summary>
        public static Binding CreateBinding(TimeSpan timeout)
        {
            return new NetTcpBinding(SecurityMode.None)
            {
                SendTimeout = timeout,
                ReceiveTimeout = timeout,
                MaxReceivedMessageSize = int.MaxValue
            };
        }

        /// <summary>
        /// The endpoint address of a service on a port.
        /// </summary>
        public static EndpointAddress CreateAddress(string host, int port, string serviceName, string endpointName)
        {
            return new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}/{3}", host, port, serviceName, endpointName));
        }

        /// <summary>
        /// The port file of a service in a folder.
        /// </summary>
        public static string PortFile(string directory, string serviceName)
        {
            return Path.Combine(directory, serviceName + ".port");
        }
    }
}
