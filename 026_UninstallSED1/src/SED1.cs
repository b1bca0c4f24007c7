/*
 * Detects, closes and uninstalls a per-user application. SED1 finds the application's uninstall
 * command by scanning the current user's Uninstall registry entries for a matching display name
 * and publisher, caches that command, and derives Installed from it. Running enumerates top-level
 * windows looking for a window property named after the user's domain and account, and
 * CloseAndContinue sends SC_CLOSE to the handle it records. UninstallSED1 launches the uninstall
 * command while Window.ClickOK polls for the maintenance dialog and presses its OK button, so the
 * uninstall completes without user input. Win32 declares the user32 and kernel32 imports these
 * steps rely on.
 */
using CommonCL;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace UninstallSED1
{
    public class SED1
    {
        public IEventLog Logger;
        /// <summary>
        /// Null means the registry has not been scanned yet; an empty string from a failed lookup
        /// is cached, so that scan is not repeated.
        /// </summary>
        string _uninstallString;
        private string UninstallString
        {
            get
            {
                if (this._uninstallString == null)
                {
                    this._uninstallString = this.GetUninstallString();
                }
                return this._uninstallString;
            }
        }        
        IntPtr _hwnd = IntPtr.Zero;
        

        public SED1(IEventLog logger)
        {
            this.Logger = logger;
        }

        public bool Installed
        {
            get
            {
                // Reading UninstallString here triggers the registry scan on first use.
                this.Logger.WriteEntry("Uninstall String is : " + this.UninstallString);
                return string.IsNullOrEmpty(this.UninstallString) ? false : true;
            }
        }

        public bool Uninstall
        {
            get
            {
                // The prompt is disposed once the modal dialog closes; any result other than Yes
                // counts as a refusal.
                using (Prompt p = new Prompt(global::UninstallSED1.Resources.UninstallSED1.UninstallPrompt))
                {
                    return p.ShowDialog() == DialogResult.Yes ? true : false;
                }                
            }
        }

        public bool Running
        {
            get
            {
                // Reset before enumerating so a value stored by an earlier call cannot report a
                // window that has since closed; WindowEnumProc sets it on a match.
                _hwnd = IntPtr.Zero;
                Win32.EnumWindows(WindowEnumProc, 0);
                return _hwnd != IntPtr.Zero;
            }
        }
        public bool CloseAndContinue
        {
            get
            {
                if (Running == false)
                {
                    return true;
                }
                
                // _hwnd holds the value GetProp returned for the matching window, and that value
                // is the target of the close request; the property always returns true.
                Win32.SendMessage(_hwnd, Win32.WM_SYSCOMMAND,
                    Win32.SC_CLOSE, 0);
                return true;
            }
        }

        private string GetUninstallString()
        {            
            // Only HKCU is searched, so only per-user installations are found.
            var uninstallKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall");
            if (uninstallKey == null)
            {
                this.Logger.WriteEntry("Could not retrieve Uninstall subkey from registry");
                return "";
            }

            var allSubKeys = uninstallKey.GetSubKeyNames();
            this.Logger.WriteEntry("Obtained uninstall subkeys");
            string uninstallString = string.Empty;

            foreach (string subKey in allSubKeys)
            {
                var appKey = uninstallKey.OpenSubKey(subKey);
                if (appKey != null)
                {                    
                    // A missing value comes back as null, which simply fails the comparison below.
                    string dpName = (string)appKey.GetValue("DisplayName");
                    string dpPublisher = (string)appKey.GetValue("Publisher");
                    //if it find the key, it gets the uninstall string
                    if (dpName == "CytaNix" && dpPublisher == "Sage Payment Solutions")
                    {
                        this.Logger.WriteEntry("Found SED1 uninstall string");
                        uninstallString = (string)appKey.GetValue("UninstallString");
                        this.CleanUpKey(appKey);
                        break;                        
                    }

                    this.CleanUpKey(appKey);
                }
            }
            this.CleanUpKey(uninstallKey);
            if (string.IsNullOrEmpty(uninstallString))
            {
                this.Logger.WriteEntry("There is no SED1 uninstall string in the registry");
            }
            return uninstallString;
        }

        private int WindowEnumProc(IntPtr hWnd, int lParam)
        {            
            // Domain and user name are concatenated with no separator between them.
            string atomText = "TORDALOR-Exchange-" + Environment.UserDomainName + Environment.UserName;
            var stb = new StringBuilder(255);
            //TORDALOR-Exchange-{DomainName}{UserName}

            IntPtr handle = Win32.GetProp(hWnd, atomText);

            // Returning 0 stops EnumWindows at the first window carrying the property; returning 1
            // continues to the next window.
            if (handle.ToInt32() != 0)
            {
                _hwnd = handle;
                return 0;
            }
            return 1;
        }
        public void UninstallSED1()
        {
            try
            {
                this.Logger.WriteEntry("Uninstall SED1 started");
                // The command is split at ".exe". For C:\Tools\remove.exe /u app, FileName becomes
                // C:\Tools\remove and Arguments becomes /u app, because the +5 skips ".exe" and
                // the following space.
                var indexOfPv = UninstallString.IndexOf(".exe");
                Process myProcess = new Process();
                myProcess.StartInfo.FileName = UninstallString.Substring(0, indexOfPv);
                myProcess.StartInfo.Arguments = UninstallString.Substring(indexOfPv + 5);
                myProcess.Start();
                // The dialog is located and confirmed while the uninstaller is still running;
                // WaitForExit afterwards blocks until that process ends.
                Window.ClickOK();
                myProcess.WaitForExit();
                int exitCode = myProcess.ExitCode;
                this.Logger.WriteEntry("Exit Code = " + exitCode);
            }
            catch (Exception e)
            {
                // If ClickOK found the maintenance dialog before the failure, it is closed here
                // before the exception propagates.
                Window.CloseClickOnceWindow();
                throw e;
            }
            this.Logger.WriteEntry("Uninstall SED1 complete");
        }

        /// <summary>
        /// Exceptions from closing are swallowed, so releasing a key never interrupts the registry
        /// scan.
        /// </summary>
        private void CleanUpKey(RegistryKey appKey)
        {
            try
            {
                appKey.Close();
                appKey.Dispose();
                appKey = null;
            }
            catch { }
            
        }
    }     

    /// <summary>
    /// WM_SYSCOMMAND with SC_CLOSE asks a window to close, as if chosen from its system menu.
    /// </summary>
    public static class Win32
    {
        public static int WM_SYSCOMMAND = 0x0112;
        public static int SC_CLOSE = 0xF060;

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam,
            StringBuilder lParam);

        [DllImport("kernel32.dll")]
        public static extern int SetLastError(int code);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool EnumChildWindows(
            IntPtr hwndParent, WindowEnumProc callback, string lParam);

        /// <summary>
        /// Calls the callback for each top-level window until the callback returns 0.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int EnumWindows(EnumWindowsProc callback, int lParam);

        [DllImport("user32")]
        public static extern IntPtr GetProp(IntPtr hwnd, string lpString);

        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        // delegate to pass to EnumChildWindows and EnumWindows
        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto)]
        public delegate bool WindowEnumProc(IntPtr hwnd, string lparam);
        public delegate int EnumWindowsProc(IntPtr hwnd, int lParam);
    }
    public static class Window
    {
        private struct Win32Error
        {
            public int Code;
            public string Message;
        }

        /// <summary>
        /// Holds the error captured by GetWin32Error; ClickOK includes its message in the
        /// exceptions it throws.
        /// </summary>
        private static Window.Win32Error err;

        /// <summary>
        /// Static state shared across calls: _control receives the child handle matched by
        /// EnumerateControls, and clickOnceWindowHandle is reused by CloseClickOnceWindow.
        /// </summary>
        static IntPtr _control = IntPtr.Zero;
        static IntPtr clickOnceWindowHandle = IntPtr.Zero;
        static IntPtr okButton = IntPtr.Zero;

        public static void CloseClickOnceWindow()
        {
            int WM_CLOSE = 0x0010;
            if (clickOnceWindowHandle != IntPtr.Zero)
            {
                Win32.SendMessage(clickOnceWindowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public static void ClickOK()
        {
            clickOnceWindowHandle = IntPtr.Zero;
            int limit = 0;
            // Polls up to 60 times at 500 ms intervals, about 30 seconds, trying three localized
            // titles each round. If none appears, the method returns without clicking anything and
            // without throwing.
            while (limit < 60 && clickOnceWindowHandle == IntPtr.Zero)
            {
                Thread.Sleep(500);
                clickOnceWindowHandle = Win32.FindWindow(null, "CytaNix Maintenance");
                if (clickOnceWindowHandle == IntPtr.Zero)
                
                    clickOnceWindowHandle = Win32.FindWindow(null, "Maintenance de CytaNix");
                
                if (clickOnceWindowHandle == IntPtr.Zero)
                
                    clickOnceWindowHandle = Win32.FindWindow(null, "Mantenimiento de CytaNix");
                limit++;
            }
            if (clickOnceWindowHandle != IntPtr.Zero)
            {
                int BM_CLICK = 0x00F5;
                // Matches the first child whose text contains "&OK"; the ampersand is part of the
                // caption text being compared.
                GetControl(clickOnceWindowHandle, "&OK");
                if (_control == IntPtr.Zero)
                {
                    throw new Exception("Error locating OK button on Click Once Uninstall Window : " + err.Message);
                }
                okButton = _control;
                _control = IntPtr.Zero;
                // Clearing the last error first means any nonzero code read afterwards comes from
                // the BM_CLICK send.
                ClearWin32Error();
                Win32.SendMessage(okButton, BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                err = GetWin32Error();
                if (err.Code != 0)
                {
                    throw new Exception("Error clicking OK button on Click Once Uninstall Window : " + err.Message);
                }
            }
        }

        static bool EnumerateControls(IntPtr hWnd, string text)
        {
            int WM_GETTEXT = 0x000D;
            StringBuilder WindowText = new StringBuilder(100);

            // WM_GETTEXT copies at most Capacity characters, including the terminator, so longer
            // captions are truncated to 99 characters.
            Win32.SendMessage(hWnd, WM_GETTEXT, WindowText.Capacity, WindowText);
            if (WindowText.ToString().Contains(text))
            {
                _control = hWnd;
                // Returning false stops EnumChildWindows once a match is stored.
                return false;
            }
            return true;

        }

        static void GetControl(IntPtr hwndParent, string ControlText)
        {
            Win32.WindowEnumProc myCallBack = new Win32.WindowEnumProc(EnumerateControls);
            Win32.EnumChildWindows(hwndParent, myCallBack, ControlText);
        }

        static void ClearWin32Error()
        {
            Win32.SetLastError(0);
        }

        static Win32Error GetWin32Error()
        {
            // Reads the code saved by the most recent P/Invoke declared with SetLastError = true,
            // such as the SendMessage overload used for BM_CLICK.
            int dwError = Marshal.GetLastWin32Error();
            var win32ex = new Win32Exception(dwError);
            Win32Error info;
            info.Code = dwError;
            info.Message = win32ex.ToString();

            return info;
        }

    }
    
}
