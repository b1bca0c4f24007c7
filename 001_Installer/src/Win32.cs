/*
 * Declares the user32 and kernel32 entry points the installer uses to find windows, read their
 * properties and text, and send them messages. It also declares the callback delegates those
 * enumerations need.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Installer
{
    public static class Win32
    {
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// With SetLastError set, this overload saves the call's error code so Window can read it
        /// through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The StringBuilder overload serves WM_GETTEXT: wParam is the buffer size and the text is
        /// written into lParam.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, StringBuilder lParam);

        [DllImport("kernel32.dll")]
        public static extern Int32 SetLastError(Int32 code);

        /// <summary>
        /// The string lParam is passed on to each callback, which is how Window hands over the
        /// caption it is looking for.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Boolean EnumChildWindows(IntPtr hwndParent, WindowEnumProc callback, string lParam);

        [DllImport("user32.dll")]
        public static extern Int32 EnumWindows(EnumWindowsProc callback, Int32 lParam);

        [DllImport("user32")]
        public static extern IntPtr GetProp(IntPtr hwnd, string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern Int32 SendMessage(IntPtr hWnd, Int32 Msg, Int32 wParam, Int32 lParam);

        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto)]
        public delegate bool WindowEnumProc(IntPtr hwnd, string lparam);

        /// <summary>
        /// Returning nonzero continues the enumeration and zero stops it.
        /// </summary>
        public delegate Int32 EnumWindowsProc(IntPtr hwnd, Int32 lParam);
    
        /// <summary>
        /// Standard message and command values for a system close request.
        /// </summary>
        public static int WM_SYSCOMMAND = 0x112;
        public static int SC_CLOSE = 0xF060;
    }
}
