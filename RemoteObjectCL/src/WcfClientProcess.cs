using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace RemoteObjectCL
{
    /// <summary>
    /// Starts a helper program that hosts a contract (a WcfHostProcess) and links to it.
    /// </summary>
    public class WcfClientProcess<TContract, TCallback>
    {
        private readonly WcfClient<TContract, TCallback> _client;
        private readonly string _fileName;
        private readonly string _arguments;
        private readonly string _workingDirectory;
        private Process _process;

        /// <summary>
        /// Handles the end of the helper program.
        /// </summary>
        public delegate void HostExitedHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised when the helper program has ended, whatever ended it; the link is dropped first.
        /// </summary>
        public event HostExitedHandler OnExited;

        /// <summary>
        /// A helper program <paramref name="fileName"/> run with <paramref name="arguments"/> in
        /// <paramref name="workingDirectory"/>, the folder where its host writes the port file.
        /// </summary>
        public WcfClientProcess(WcfClient<TContract, TCallback> client, string fileName, string arguments, string workingDirectory)
        {
            _client = client;
            _fileName = fileName;
            _arguments = arguments;
            _workingDirectory = workingDirectory;
        }

        /// <summary>
        /// The helper's remote object once started.
        /// </summary>
        public TContract Object
        {
            get { return _client.Object; }
        }

        /// <summary>
        /// Starts the program (a bare file name is looked for beside the running program first, as
        /// Windows does) and waits up to <paramref name="timeoutMilliseconds"/> for its host; throws
        /// when the program ends first or the time runs out.
        /// </summary>
        public void Start(int timeoutMilliseconds)
        {
            string fileName = _fileName;
            string beside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _fileName);
            if (!Path.IsPathRooted(fileName) && File.Exists(beside))
            {
                fileName = beside;
            }

            string portFile = LocalLink.PortFile(_workingDirectory, _client.ServiceName);
            _process = new Process
            {
                StartInfo = new ProcessStartInfo(fileName, _arguments) { UseShellExecute = false, WorkingDirectory = _workingDirectory },
                EnableRaisingEvents = true
            };
            _process.Exited += (s, e) =>
            {
                // A call still waiting on the link would otherwise wait out its whole timeout.
                _client.Abort();
                OnExited?.Invoke(this, EventArgs.Empty);
            };
            _process.Start();

            Stopwatch waited = Stopwatch.StartNew();
            while (!File.Exists(portFile))
            {
                if (_process.HasExited)
                {
                    throw new InvalidOperationException(string.Format("{0} ended before its host started, exit code {1}", _fileName, _process.ExitCode));
                }
                if (waited.ElapsedMilliseconds > timeoutMilliseconds)
                {
                    Stop();
                    throw new TimeoutException(string.Format("{0} did not start its host in {1} ms", _fileName, timeoutMilliseconds));
                }
                Thread.Sleep(100);
            }

            int port = int.Parse(File.ReadAllText(portFile));
            File.Delete(portFile);
            _client.Open(port);
        }

        /// <summary>
        /// Drops the link and ends the helper program.
        /// </summary>
        public void Stop()
        {
            _client.Abort();
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit(10000);
            }
        }
    }
}
