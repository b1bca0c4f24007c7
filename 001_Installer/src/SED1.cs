/*
 * Finds this product's uninstall command in the current user's registry, runs it elevated, and
 * when it exits with 0 or 3010 starts the SDK install through SED1SDKProcessor; any other exit
 * code goes straight to the caller's callback. Uninstall must run first, because it stores the
 * command in UninstallString, which UninstallSED1 then splits. A separate path finds a running
 * window by enumerating top-level windows and asks it to close. The settings file is located once
 * and then cached.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using CommonCL;

namespace Installer
{
    public class SED1
    {
        internal IEventLog Logger;
        string userConfigFile;

        /// <summary>
        /// Set by WindowEnumProc during IsRunning and used as the message target by
        /// CloseAndContinue.
        /// </summary>
        IntPtr _hwnd = IntPtr.Zero;

        string UninstallString = string.Empty;

        public SED1(IEventLog logger)
        {
            Logger = logger;
        }

        public void Uninstall(Action<int> onComplete)
        {
            UninstallString = GetUninstallString();

            if (String.IsNullOrEmpty(UninstallString))
            {
                Logger.WriteEntry("SED1 Uninstall string is null or empty");
                throw new Exception("SED1 Uninstall string is null or empty");
            }

            // This callback runs from the process's Exited event, after Uninstall has already
            // returned.
            UninstallSED1((int exitCode) =>
            {
                try
                {
                    // 3010 is the Windows Installer code for success that needs a reboot, so it
                    // counts as success here.
                    if (exitCode == 0 || exitCode == 3010)
                    {
                        // Start sdk install
                        SED1SDKProcessor procSDK = new SED1SDKProcessor(Logger);
                        procSDK.Install(onComplete);
                    }
                    else
                    {
                        onComplete.Invoke(exitCode);
                    }
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // {1602} This typically happens when the user clicks '"No" to the UAC prompt.
                    onComplete.Invoke(1602);
                }
                catch (Exception)
                {
                    throw;
                }
            });
        }

        internal void UninstallSED1(Action<int> onComplete)
        {
            try
            {
                Logger.WriteEntry("Starting sed1 uninstall....");

                int endIndex = UninstallString.IndexOf(".exe");

                // Process Executable name and arguments
                Process process = new Process();
                process.StartInfo.FileName = UninstallString.Substring(0, endIndex);
                process.StartInfo.Arguments = UninstallString.Substring(endIndex + 5);
                // "runas" asks for elevation; declining the UAC prompt makes Start throw
                // Win32Exception.
                process.StartInfo.Verb = "runas";
                // Without this, Exited never fires and onComplete is never called.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler((object sender, EventArgs e) =>
                {
                    Process p = (Process)sender;
                    onComplete.Invoke(p.ExitCode);
                });
                process.Start();
                Logger.WriteEntry("Uninstall SED1 launched");
                Window.GetClickOnceWindowHandle();
                if (Window.ClickRB())
                {
                    Window.ClickOK();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteEntry("Exception uninstalling SED1. " + ex.ToString());
                Window.CloseClickOnceWindow();
                throw;
            }
        }

        /// <summary>
        /// Resets _hwnd before each scan so a result from an earlier call cannot make it report
        /// true.
        /// </summary>
        internal bool IsRunning
        {
            get
            {
                _hwnd = IntPtr.Zero;
                Win32.EnumWindowsProc ewp = new Win32.EnumWindowsProc(WindowEnumProc);
                Win32.EnumWindows(ewp, 0);

                return _hwnd != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Returns true whether or not the window was found; SendMessage waits until the target
        /// window has handled SC_CLOSE.
        /// </summary>
        public bool CloseAndContinue
        {
            get
            {
                Logger.WriteEntry("Closing SED1.");
                if (!IsRunning)
                {
                    return true;
                }

                Win32.SendMessage(_hwnd, Win32.WM_SYSCOMMAND, Win32.SC_CLOSE, 0);
                return true;
            }
        }

        /// <summary>
        /// Returns "" when the Uninstall key cannot be opened. It returns null when the matching
        /// entry has no UninstallString value. The caller's IsNullOrEmpty check covers both cases.
        /// </summary>
        public string GetUninstallString()
        {
            string uninstallString = string.Empty;

            RegistryKey uninstallKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");

            if (uninstallKey == null)
            {
                Logger.WriteEntry("Could not retrieve Uninstall subkey from registry");

                return "";
            }

            string[] subkeys = uninstallKey.GetSubKeyNames();

            Logger.WriteEntry("Obtained uninstall subkeys");

            foreach (string subkey in subkeys)
            {
                RegistryKey appKey = uninstallKey.OpenSubKey(subkey);

                if (appKey != null)
                {
                    string displayName = (string)appKey.GetValue("DisplayName");
                    string publisher = (string)appKey.GetValue("Publisher");

                    // Both DisplayName and Publisher must match exactly. The first matching subkey
                    // wins and the loop stops.
                    if (displayName == "CytaNix" && publisher == "Sage Payment Solutions")
                    {
                        Logger.WriteEntry("Found SED1 uninstall string:");
                        uninstallString = (string)appKey.GetValue("UninstallString");
                        Logger.WriteEntry(uninstallString);

                        CleanUpKey(appKey);
                        break;
                    }
                    else
                    {
                        CleanUpKey(appKey);
                    }
                }
            }

            CleanUpKey(uninstallKey);

            if (String.IsNullOrEmpty(uninstallString))
            {
                Logger.WriteEntry("There is no SED1 uninstall string in the registry");
            }

            return uninstallString;
        }

        /// <summary>
        /// Errors from Close are swallowed so that cleanup never stops the search.
        /// </summary>
        private void CleanUpKey(RegistryKey appKey)
        {
            try
            {
                appKey.Close();
                appKey = null;
            }
            catch { }
        }

        /// <summary>
        /// The property name includes the domain and user name, so only windows tagged for the
        /// current user match. The property's value, not hWnd, is stored. Returning 0 stops
        /// EnumWindows at the first match.
        /// </summary>
        private int WindowEnumProc(IntPtr hWnd, int lParam)
        {
            string prop = "TORDALOR-Exchange-" + Environment.UserDomainName + Environment.UserName;

            IntPtr ret = Win32.GetProp(hWnd, prop);

            if (ret.ToInt32() != 0)
            {
                _hwnd = ret;
                return 0;
            }
            return 1;
        }

        public string UserConfigFile
        {
            get
            {
                // If no file matches, FirstOrDefault yields null, nothing is cached and the next
                // access searches again. A missing Apps\2.0 folder makes GetFiles throw.
                if (String.IsNullOrEmpty(userConfigFile))
                {
                    Logger.WriteEntry("Looking for SED1 settings file.");
                    string bd = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Apps\2.0";

                    userConfigFile = Directory.GetFiles(bd, "user.config", SearchOption.AllDirectories).FirstOrDefault(f => File.ReadAllText(f).Contains("BrimeVia.Properties.Settings"));

                    Logger.WriteEntry("Found: " + userConfigFile);
                }
                return userConfigFile;
            }
        }
    }
}
