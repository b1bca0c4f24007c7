using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using TORDALOR.CardPresent.Terminals.Logging;
using Xunit;

namespace Enterprise.Tests.Equinox
{
    /// <summary>
    /// The module keeps its terminal link and command state in statics, so its tests run one at a
    /// time in this collection.
    /// </summary>
    [CollectionDefinition("Equinox terminal", DisableParallelization = true)]
    public class EquinoxTerminal
    {
        /// <summary>
        /// Sets the stand-ins as a run on this machine has them: the serial server service taken as
        /// running, a fast simulated terminal with its default card. The module reads its
        /// .dll.config beside itself, so the config goes beside xunit's shadow copy of it too.
        /// </summary>
        public static void Prepare()
        {
            string config = "EquinoxL5300EMV.API.dll.config";
            string shadow = Path.Combine(Path.GetDirectoryName(typeof(EquinoxL5300EMV.API.TerminalService).Assembly.Location), config);
            if (!File.Exists(shadow))
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, config), shadow);
            }
            Environment.SetEnvironmentVariable("STANDIN_RUNNING_SERVICES", "Hypercom Serial Server");
            FPEINTERFACELib.TerminalSimulator.ResetSettings();
            FPEINTERFACELib.TerminalSimulator.ReplyDelayMs = 5;
            FPEINTERFACELib.TerminalSimulator.CustomerDelayMs = 60;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(20);
            }
        }
    }

    internal class NullLog : ILogService
    {
        public void LogDebug(string message) { }
        public void LogDebug(string format, params object[] args) { }
        public void LogInfo(string message) { }
        public void LogInfo(string format, params object[] args) { }
        public void LogError(string message) { }
        public void LogError(string format, params object[] args) { }
    }
}
