/*
 * Removes an installed SDK by downloading its MSI package over HTTP, running a silent msiexec
 * uninstall against that package, and then deleting the downloaded file. The parameterless
 * Uninstall drives the whole sequence. It first reads Installed, which looks for two COM class
 * registrations under HKLM. Only if either exists does it build a path under the local application
 * data folder, create that folder, and then download, uninstall and delete in that order. Each
 * step writes a progress line through the IEventLog passed to the constructor.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.Net;
using System.Diagnostics;
using CommonCL;
using System.IO;

namespace UninstallSED1
{
    public class ModuleSDK
    {
        IEventLog Logger;
        public ModuleSDK(IEventLog l)
        {
            this.Logger = l;
        }
        /// <summary>
        /// Blocks until the download completes; WebClient errors are not caught here, so the
        /// calling sequence stops before msiexec is started.
        /// </summary>
        public void DownloadMSI(string uri, string file)
        {
            using (WebClient wc = new WebClient())
            {
                this.Logger.WriteEntry("Downloading MSI");

                wc.DownloadFile(uri, file);
            }
        }
        public int Uninstall(string msi)
        {
            this.Logger.WriteEntry("Starting uninstall. Checking if the SDK is installed");
            using (var myProcess = new System.Diagnostics.Process())
            {                
                myProcess.StartInfo.FileName = "msiexec";
                // Quoting keeps a path with spaces intact; for a package at C:\X Y\setup.msi the
                // arguments become /x "C:\X Y\setup.msi" /qn, where /x removes the product and /qn
                // shows no UI.
                myProcess.StartInfo.Arguments = string.Concat("/x \"", msi, "\" /qn");
                myProcess.Start();
                this.Logger.WriteEntry("Started msiexec to uninstall the sdk");
                myProcess.WaitForExit();
                this.Logger.WriteEntry("Uninstall finished. MSIExec exit code is " + myProcess.ExitCode);
                //0 and 3010 exit codes means that the uninstall was ok
                return myProcess.ExitCode;                
            }
        }
        public void DeleteMSI(string msi)
        {
            this.Logger.WriteEntry("Deleting SDK msi");
            File.Delete(msi);
        }
        public void Uninstall()
        {
            this.Logger.WriteEntry("SDK uninstall called");
            if (this.Installed)
            {
                string msi = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Sage Payment Solutions"), "CytaNix Desktop","setup.msi");
                // The download needs the target directory to exist; CreateDirectory does nothing
                // when it is already there.
                Directory.CreateDirectory(Path.GetDirectoryName(msi));
                DownloadMSI("https://downloads.vendor.example/install/payment%20module%20sdk/setup.msi", msi);
                Uninstall(msi);
                // Runs only after msiexec has exited, because Uninstall(string) waits for the
                // process before returning.
                DeleteMSI(msi);
            }            
        }
        public bool Installed
        {
            get
            {
                var tokempath = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Classes\\CLSID\\{89BB4535-5A89-43A0-89C5-19A4697E5C5C}", "", null);
                var sdkPath = Registry.GetValue("HKEY_LOCAL_MACHINE\\Software\\Classes\\CLSID\\{41A449A9-EFA9-45E5-A6BD-9896A8194CD0}", "", null);                
                // Either registration alone counts as installed; false is returned only when both
                // default values are missing.
                if (tokempath == null && sdkPath == null)
                {
                    this.Logger.WriteEntry("SDK is not installed. The keys are not in the registry. Exiting the uninstall process.");
                    return false;
                }
                return true;
            }
        }
    }

}
