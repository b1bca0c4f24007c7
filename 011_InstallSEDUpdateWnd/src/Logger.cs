/*
 * Appends timestamped lines to a per-user log file. The path is built on first use and cached in a
 * static field. Each Write opens the file in append mode and closes it again, so no handle is held
 * between calls.
 */
using System;
using System.IO;

namespace InstallSEDUpdateWnd
{
    /// <summary>
    /// Class to create log message
    /// </summary>
    public static class Logger
    {
        static string _sedLogFilePath = "";

        /// <summary>
        /// Gets the SED log file path.
        /// </summary>
        /// <value>The SED log file path.</value>
        static string SEDLogFilePath
        {
            get
            {
                // The empty string marks the path as not yet built. It resolves under
                // LocalApplicationData, in a vendor folder and then a product subfolder.
                if (_sedLogFilePath == "")
                {
                    _sedLogFilePath = Path.Combine(
                                        Path.Combine(
                                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                            "Sage Payment Solutions"),
                                            "CytaNix Desktop",
                                            "CytaNix.log");
                }
                return _sedLogFilePath;
            }
        }

        /// <summary>
        /// Writes a message to the log file.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ShortMessage">The short message.</param>
        public static void Write(string message, string ShortMessage = "")
        {
            // StreamWriter creates a missing file but not a missing folder, so Write throws when
            // the folder does not exist.
            using (StreamWriter writer = new StreamWriter(SEDLogFilePath, true))
            {
                writer.WriteLine(string.Format("[{0}] - InstallSEDUpdate {1}", DateTime.Now.ToString(), message));
            }
        }
    }
}
