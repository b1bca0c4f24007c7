/*
 * Sends every log call through Write: each overload formats its message, and Write drops it by
 * level or missing directory, then appends one timestamped line under a lock.
 */
using System;
using System.IO;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// The service's log, handed to the terminal module too: one "CardPresent_yyyyMMdd.log" a day
    /// in the log directory, lines up to the configured level (None writes nothing).
    /// </summary>
    internal class FileLogService : ILogService
    {
        private readonly string _directory;
        private readonly LogLevel _level;
        /// <summary>
        /// Shared by all calls on this instance so concurrent transactions append whole lines one
        /// at a time; another instance has its own lock.
        /// </summary>
        private readonly object _lock = new object();

        public FileLogService(string directory, LogLevel level)
        {
            _directory = directory;
            _level = level;
        }

        public void LogDebug(string message)
        {
            Write(LogLevel.Debug, message);
        }

        public void LogDebug(string format, params object[] args)
        {
            Write(LogLevel.Debug, Format(format, args));
        }

        public void LogInfo(string message)
        {
            Write(LogLevel.Info, message);
        }

        public void LogInfo(string format, params object[] args)
        {
            Write(LogLevel.Info, Format(format, args));
        }

        public void LogError(string message)
        {
            Write(LogLevel.Error, message);
        }

        public void LogError(string format, params object[] args)
        {
            Write(LogLevel.Error, Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            // With no arguments the text is returned as is, so a message holding braces such as
            // "{x}" never reaches string.Format.
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        private void Write(LogLevel level, string message)
        {
            // A line passes only when its level is not above the configured one in enum order; a
            // null or empty directory, as in the service's default before Initialize, writes
            // nothing.
            if (level > _level || string.IsNullOrEmpty(_directory))
            {
                return;
            }
            lock (_lock)
            {
                // A log that cannot be written must not stop a payment.
                try
                {
                    // Created on each write, so logging resumes if the folder is removed
                    // meanwhile.
                    Directory.CreateDirectory(_directory);
                    // The file name uses the local date at the moment of writing.
                    string file = Path.Combine(_directory, "CardPresent_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                    File.AppendAllText(file, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }
    }
}
