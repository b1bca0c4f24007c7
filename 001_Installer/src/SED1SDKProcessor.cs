/*
 * Downloads the SDK installer package into the application's base directory and installs it
 * silently and elevated with msiexec. Completion is reported asynchronously. The Exited handler
 * deletes the package and calls onComplete with 0 for success-like codes or with the installer's
 * own code otherwise. It reports -1 if the download left no file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using CommonCL;

namespace Installer
{
    public class SED1SDKProcessor
    {
        public IEventLog Logger;
        private string msiFile;

        public SED1SDKProcessor(IEventLog logger)
        {
            Logger = logger;
            msiFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.msi");
        }

        public void Install(Action<int> onComplete)
        {
            try
            {
                Logger.WriteEntry("SED1 SDK install called");

                // The download runs synchronously before the install starts; if it fails, the
                // exception propagates and onComplete is never called.
                DownloadMSI("https://www.vendorportal.example/install/payment%20module%20sdk/setup.msi", msiFile);
                Install(msiFile, onComplete);
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void DownloadMSI(string uri, string file)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    Logger.WriteEntry("Downloading MSI");
                    client.DownloadFile(uri, file);

                    Logger.WriteEntry("SED1 SDK MSI downloaded at : " + msiFile);
                }
                catch (WebException webex)
                {
                    string responseText = "";
                    if (webex.Response != null)
                    {
                        Stream stream = webex.Response.GetResponseStream();
                        StreamReader reader = new StreamReader(stream);
                        responseText = reader.ReadToEnd();
                    }

                    // As in Downloader, the server's response body, the status and the exception
                    // text are joined into one message.
                    throw new Exception(responseText + " " + webex.Status.ToString() + " " + webex.ToString());
                }
            }
        }

        private void Install(string msiFile, Action<int> onComplete)
        {
            Logger.WriteEntry("Starting SDK install.");
            if(!File.Exists(msiFile))
            {
                Logger.WriteEntry("SED1 SDK File was not downloaded");
                onComplete.Invoke(-1);
                return;
            }

            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "msiexec";
                // /qn shows no UI, /norestart suppresses reboots and /l*v writes a verbose log.
                // The log path is relative, so it lands in the process's working directory.
                process.StartInfo.Arguments = "/i \"" + msiFile + "\" /qn /norestart /l*v \"SED1Sunset_modulesdk.log\"";
                process.StartInfo.Verb = "runas";
                Logger.WriteEntry("msiexec args: " + process.StartInfo.Arguments);
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler((object sender, EventArgs e) => 
                {
                    Process p = (Process)sender;
                    int code = p.ExitCode;
                    // 3010 means success with a reboot needed and 1638 means another version is
                    // already installed; both count as success and become 0.
                    if (code == 1638 || code == 3010)
                    {
                        DeleteMSI(msiFile);
                        onComplete.Invoke(0);
                    }
                    else
                    {
                        DeleteMSI(msiFile);
                        onComplete.Invoke(code);
                    }
                });
                process.Start();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Called in both branches, so the package is removed whatever the install outcome.
        /// </summary>
        private void DeleteMSI(string msiFile)
        {
            if (File.Exists(msiFile))
            {
                Logger.WriteEntry("Deleting SDK msi");
                File.Delete(msiFile);
            }
        }
    }
}
