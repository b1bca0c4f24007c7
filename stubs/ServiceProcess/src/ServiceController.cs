// Stand-in for Windows' service control manager as System.ServiceProcess.ServiceController shows
// it: Mono's ServiceController throws NotImplementedException on Linux, and the Windows services a
// module checks for do not exist here. The services taken as installed and running are named in
// the environment variable STANDIN_RUNNING_SERVICES (';'-separated). Written from the callers.
using System;
using System.Linq;

namespace System.ServiceProcess
{
    /// <summary>
    /// The state of a Windows service.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    /// <summary>
    /// A Windows service, looked up by name.
    /// </summary>
    public class ServiceController
    {
        private readonly string _serviceName;

        /// <summary>Names the service on this machine.</summary>
        public ServiceController(string name)
        {
            _serviceName = name;
        }

        /// <summary>
        /// Running for a service named in STANDIN_RUNNING_SERVICES; any other service is not
        /// installed, and reading its status throws InvalidOperationException as on Windows.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                string running = Environment.GetEnvironmentVariable("STANDIN_RUNNING_SERVICES") ?? "";
                if (running.Split(';').Any(s => s.Trim().Equals(_serviceName, StringComparison.OrdinalIgnoreCase)))
                {
                    return ServiceControllerStatus.Running;
                }
                throw new InvalidOperationException("Service " + _serviceName + " was not found on computer '.'.");
            }
        }
    }
}
