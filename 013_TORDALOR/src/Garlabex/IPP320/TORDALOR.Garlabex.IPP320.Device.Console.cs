using System;

namespace TORDALOR.Garlabex.IPP320
{
    public static partial class Device
    {
        /// <summary>
        /// Logs the text masked, as LogInfo(string, params object[]) does; with showConsoleWriteLine
        /// the masked text goes to the console as well. The P2PE terminal passes false for the lines
        /// that carry card data.
        /// </summary>
        public static void LogInfo(string sTextToLog, bool showConsoleWriteLine)
        {
            LogInfo(sTextToLog, new object[0]);
            if (showConsoleWriteLine)
            {
                Console.WriteLine(Sanitize(sTextToLog));
            }
        }
    }
}
