/*
 * Deletes application log files older than one month on a background timer, which is started only
 * when the logging level is not None.
 */
using System;
using System.IO;
using System.Threading;
using CommonCL;

namespace BrimeVia
{
    static public class DeleteFilesTimer
    {
        private static Timer deleteFiles;

        private static void DeleteFiles(object state)
        {
            try
            {
                foreach (string file in Directory.EnumerateFiles(GlobalVariables._settings.LogDirectory, "*.log"))
                {
                    // Creation time is compared, not last-write time, so a log still being
                    // appended to is deleted once it was created over a month ago.
                    if (File.GetCreationTime(file) < DateTime.Now.AddMonths(-1))
                    {
                        File.Delete(file);
                    }
                }
            }

            catch { }
        }

        public static void Start()
        {
            if (GlobalVariables._settings.LogLevel != TORDALOR.CardPresent.Logging.LogLevel.None.ToString())
            {
                deleteFiles = new Timer(DeleteFiles, null, 0, 864000000); // Every 10 days
            }
        }
    }
}
