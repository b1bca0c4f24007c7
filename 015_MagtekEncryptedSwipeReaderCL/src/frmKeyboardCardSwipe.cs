/*
 * Modal swipe-capture dialog for card readers that type into the focused window like a keyboard. A
 * tiny multiline text box, set in the designer to accept Enter, collects the keystrokes. The first
 * line break closes the form with OK so that KeyboardData can be read. On first showing, the form
 * sends a synthesized mouse click to itself to take focus. A one-second timer then keeps
 * reactivating the form and refocusing the box so that typed card data does not go to another
 * window.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MagtekEncryptedSwipeReaderCL
{
    public partial class frmKeyboardCardSwipe : CreditCardCtrlCL.frmCardSwipe
    {
        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, System.IntPtr dwExtraInfo);

        private const uint MOUSEEVENTF_LEFTDOWN = 0x02;
        private const uint MOUSEEVENTF_LEFTUP = 0x04;

        bool _shown = false;

        public frmKeyboardCardSwipe()
        {
            InitializeComponent();
        }

        public string KeyboardData
        {
            get
            {
                return this.txtKeyboardData.Text;
            }
        }

        /// <summary>
        /// Environment.NewLine is "\r\n" on Windows, so the form closes only once the full pair
        /// that Enter inserts is in the text.
        /// </summary>
        private void txtKeyboardData_TextChanged(object sender, EventArgs e)
        {
            if (txtKeyboardData.Text.Contains(System.Environment.NewLine))
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        }

        private void frmKeyboardCardSwipe_Shown(object sender, EventArgs e)
        {
            this.TopLevel = true;
            this.TopMost = true;
            this.Activate();
            this.Focus();
            if (!_shown)
            {
                _shown = true;
                Point originalCursor = Cursor.Position;
                Point location = new Point(this.Left + 1, this.Top + 1);
                SendClick(location);

                // restore the location of the cursor before the click event
                Cursor.Position = originalCursor;
            }
            txtKeyboardData.Focus();
        }

        private void frmKeyboardCardSwipe_Load(object sender, EventArgs e)
        {
            string culture = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            this.Instructions = GlobalMessages.SwipInstructions;
            timer1.Start();
        }

        /// <summary>
        /// mouse_event is called with no move flag and zero offsets, so the click lands at the
        /// current cursor position; that is why the cursor must be moved first.
        /// </summary>
        public static void SendClick(Point location)
        {
            // move the cursor to the desired location
            Cursor.Position = location;

            // perform the click
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, new System.IntPtr());
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, new System.IntPtr());
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            this.Activate();
            txtKeyboardData.Focus();
        }
    }
}
