/*
 * Automates the maintenance dialog shown by the older application's uninstaller.
 * GetClickOnceWindowHandle waits for the dialog by its English, French or Spanish title, ClickRB
 * clicks the remove option chosen by the UI culture, and ClickOK confirms. All methods share
 * static fields, so GetClickOnceWindowHandle must run before either click method.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Installer
{
    public static class Window
    {
        private struct Win32Error
        {
            public int Code;
            public string Message;
        }
        /// <summary>
        /// Holds the error captured after the last click; ClickOK puts its message into its
        /// exception text.
        /// </summary>
        private static Win32Error err;

        /// <summary>
        /// Set by EnumerateControls when a child window's text matches; each click method clears it
        /// after taking the handle, so the next search starts from zero.
        /// </summary>
        static IntPtr _control = IntPtr.Zero;
        static IntPtr clickOnceWindowHandle = IntPtr.Zero;

        public static void CloseClickOnceWindow()
        {
            //Windows message, we want to wm_close(16)
            int msg = (int)16;
            
            if (Window.clickOnceWindowHandle != IntPtr.Zero)
            {
                Win32.SendMessage(Window.clickOnceWindowHandle, msg, IntPtr.Zero, IntPtr.Zero);
            }
        }
        public static void GetClickOnceWindowHandle()
        {
            Window.clickOnceWindowHandle = IntPtr.Zero;
            //wait for up to 30 seconds.  The window might take a while to appear
            for (int waitcount = 0; waitcount < 60 && Window.clickOnceWindowHandle == IntPtr.Zero; waitcount++)
            {
                Thread.Sleep(500);
                // Each round tries the English, French and Spanish titles; FindWindow needs an
                // exact title match.
                Window.clickOnceWindowHandle = Win32.FindWindow(null, "CytaNix Maintenance");

                if(Window.clickOnceWindowHandle == IntPtr.Zero)
                {
                    Window.clickOnceWindowHandle = Win32.FindWindow(null, "Maintenance de CytaNix");
                }
                if(Window.clickOnceWindowHandle == IntPtr.Zero)
                {
                    Window.clickOnceWindowHandle = Win32.FindWindow(null, "Mantenimiento de CytaNix");
                }
            }
        }

        public static void ClickOK()
        {
            if (Window.clickOnceWindowHandle != IntPtr.Zero)
            {
                //get a windows message for BM_CLICK
                int clickMsg = 0x00F5;
                //we need to find the child window "OK" button in the parent ClickOnce exe window by looping through all its controls
                GetControl(clickOnceWindowHandle, "&OK");
                // The search text &OK is the raw caption, where & marks the keyboard shortcut. If
                // no child matches, _control stays zero and ClickOK throws with whatever message
                // err holds.
                if (_control == IntPtr.Zero)
                {
                    throw new Exception("Error locating OK button on Click Once Uninstall Window : " + err.Message);
                }
                //send one click to the OK button
                IntPtr buttonHandle = _control;
                _control = IntPtr.Zero;
                // Clearing the error first makes the code read afterwards belong to this
                // SendMessage alone.
                ClearWin32Error();
                Win32.SendMessage(buttonHandle, clickMsg, IntPtr.Zero, IntPtr.Zero);
                err = GetWin32Error();
                if (err.Code != 0)
                {
                    throw new Exception("Error clicking OK button on Click Once Uninstall Window : " + err.Message);
                }
            }
        }
        private static bool EnumerateControls(IntPtr hWnd, string text)
        {
            //get a windows message for WM_GETTEXT
            Int32 message = 0x000D;
            // The caption is read into a 100-character buffer, so longer captions are truncated
            // before matching.
            StringBuilder windowText = new StringBuilder(100);
            Win32.SendMessage(hWnd, message, windowText.Capacity, windowText);
            // Contains matches substrings, so the first child whose caption includes the text
            // wins; returning false stops EnumChildWindows there.
            if (windowText.ToString().Contains(text))
            {
                _control = hWnd;
                return false;
            }

            return true;
        }
        private static void GetControl(IntPtr hwndParent, string ControlText)
        {
            Win32.WindowEnumProc cewp = new Win32.WindowEnumProc(EnumerateControls);
            Win32.EnumChildWindows(hwndParent, cewp, ControlText);
        }
        private static void ClearWin32Error()
        {
            Win32.SetLastError(0);
        }
        private static Win32Error GetWin32Error()
        {
            Win32Error w32;
            int code = Marshal.GetLastWin32Error();
            // Win32Exception turns the numeric code into the system's message text.
            Win32Exception win32Exception = new Win32Exception(code);

            w32.Code = code;
            w32.Message = win32Exception.ToString();

            return w32;
        }

        /// <summary>
        /// Unlike ClickOK, failures here return false instead of throwing.
        /// </summary>
        internal static bool ClickRB()
        {
            if (Window.clickOnceWindowHandle != IntPtr.Zero)
            {
                //get a windows message for BM_CLICK
                int clickMsg = 0x00F5;

                //Based on our target culture , focus the second button accordingly

                if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "en-US")
                {
                    GetControl(clickOnceWindowHandle, "Remove");
                }
                else if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "fr-CA")
                {
                    GetControl(clickOnceWindowHandle, "Supprimer");
                }
                else if (System.Threading.Thread.CurrentThread.CurrentUICulture.Name == "es-PR")
                {
                    GetControl(clickOnceWindowHandle, "Quitar");
                }

                // For a UI culture other than en-US, fr-CA or es-PR no search runs, so _control
                // stays zero and the method returns false, and the uninstall then skips ClickOK.
                if (_control == IntPtr.Zero)
                {
                    return false;
                }
                //send one click to the Remove button
                IntPtr buttonHandle = _control;
                _control = IntPtr.Zero;
                ClearWin32Error();
                Win32.SendMessage(buttonHandle, clickMsg, IntPtr.Zero, IntPtr.Zero);
                err = GetWin32Error();
                if (err.Code != 0)
                {
                    return false;
                }

                return true;
            }

            return false;
        }
    }
}
