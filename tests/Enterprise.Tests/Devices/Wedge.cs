using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Enterprise.Tests.Devices
{
    /// <summary>
    /// A keyboard-wedge reader is a keyboard: a swipe is its track text typed, as key presses on the
    /// X display the tests run on (XTest), into the window under the pointer, ended by Enter.
    /// </summary>
    static class Wedge
    {
        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")]
        static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")]
        static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libX11.so.6")]
        static extern IntPtr XKeycodeToKeysym(IntPtr display, byte keycode, int index);
        [DllImport("libXtst.so.6")]
        static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, IntPtr delay);

        const int XK_Return = 0xff0d;
        const int XK_Shift_L = 0xffe1;

        /// <summary>
        /// Once a form of type TForm shows (the swipe dialogs are modal: this runs on the dialog's
        /// own message loop), puts the pointer on it and types <paramref name="swipe"/> and Enter.
        /// </summary>
        public static void SwipeWhenShown<TForm>(string swipe) where TForm : Form
        {
            Timer timer = new Timer { Interval = 300 };
            DateTime? seen = null;
            timer.Tick += (s, e) =>
            {
                TForm form = Application.OpenForms.OfType<TForm>().FirstOrDefault(f => f.Visible);
                if (form == null)
                {
                    return;
                }
                // The dialogs take the input focus with a click of their own before it is sure
                // they are mapped, and take it back every second: typing starts after that.
                seen = seen ?? DateTime.Now;
                if (DateTime.Now - seen.Value < TimeSpan.FromSeconds(1.5))
                {
                    return;
                }
                timer.Dispose();
                Cursor.Position = new Point(form.Left + form.Width / 2, form.Top + form.Height / 2);
                Type(swipe);
            };
            timer.Start();
        }

        static void Type(string text)
        {
            IntPtr display = XOpenDisplay(IntPtr.Zero);
            foreach (int keysym in text.Select(c => (int)c).Concat(new[] { XK_Return }))
            {
                byte keycode = XKeysymToKeycode(display, (IntPtr)keysym);
                bool shift = XKeycodeToKeysym(display, keycode, 0) != (IntPtr)keysym;
                byte shiftKey = XKeysymToKeycode(display, (IntPtr)XK_Shift_L);
                if (shift)
                {
                    XTestFakeKeyEvent(display, shiftKey, true, IntPtr.Zero);
                }
                XTestFakeKeyEvent(display, keycode, true, IntPtr.Zero);
                XTestFakeKeyEvent(display, keycode, false, IntPtr.Zero);
                if (shift)
                {
                    XTestFakeKeyEvent(display, shiftKey, false, IntPtr.Zero);
                }
            }
            XCloseDisplay(display);
        }
    }
}
