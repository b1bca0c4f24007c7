using System;
using System.Diagnostics;
using System.IO;

namespace CommonCL
{
    /// <summary>
    /// A log file in a given directory, named after the process and the day
    /// (`Name_yyyyMMdd.log`). Entries are written only while tracing is on.
    /// </summary>
    public class EventLog : IEventLog
    {
        private static readonly object _lock = new object();
        private readonly string _directory;

        /// <summary>
        /// Logs into <paramref name="directory"/> (created on the first entry) when
        /// <paramref name="tracing"/> is true.
        /// </summary>
        public EventLog(string directory, bool tracing)
        {
            _directory = directory;
            Tracing = tracing;
        }

        /// <summary>
        /// True while entries are written.
        /// </summary>
        public bool Tracing { get; set; }

        /// <summary>
        /// The file the entries of today go to.
        /// </summary>
        public string FileName
        {
            get
            {
                string name = Process.GetCurrentProcess().ProcessName + "_" + DateTime.Today.ToString("yyyyMMdd") + ".log";
                return Path.Combine(_directory, name);
            }
        }

        /// <summary>
        /// Appends a time-stamped line to the log file when tracing is on.
        /// </summary>
        public void WriteEntry(string entry)
        {
            if (!Tracing)
            {
                return;
            }
            lock (_lock)
            {
                Directory.CreateDirectory(_directory);
                File.AppendAllText(FileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + entry + Environment.NewLine);
            }
        }
    }
}
