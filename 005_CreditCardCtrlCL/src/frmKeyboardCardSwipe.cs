/*
 * Collects card-reader output that arrives as keyboard input in a small text box, then closes
 * itself with the result. Load shows the swipe instructions and starts a one-second timer that
 * keeps pulling activation and focus back to the box. Shown sends one synthetic click to the
 * form's corner to bring it forward. A line break in the text closes the form with OK, and the
 * caller then reads KeyboardData. An exception closes it with Abort.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonCL;
using System.Runtime.InteropServices;

namespace CreditCardCtrlCL
{
    public partial class frmKeyboardCardSwipe : frmCardSwipe
    {
        [DllImport("user32.dll")]
        static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, IntPtr dwExtraInfo);
        /// <summary>
        /// Flags for mouse_event; SendClick sends a press then a release to make one left click.
        /// </summary>
        private const uint MOUSEEVENTF_LEFTDOWN = 0x02; //2
        private const uint MOUSEEVENTF_LEFTUP = 0x04; //4

        private bool _shown; 
        private IEventLog _eventLog;

        public frmKeyboardCardSwipe()
        {
            InitializeComponent();
        }

       /// <summary>
       /// Assign this before showing the form, because the error path in the text handler writes to
       /// it.
       /// </summary>
       public IEventLog EventLog 
        {
            set {
                _eventLog = value; 
            }
        }
       
       public string KeyboardData
        {
            get
            {
                return txtKeyboardData.Text.Trim();
            }
            set
            {
                txtKeyboardData.Text = value;
            }
        }

        //SendClick does a mouse input to stop focus on the textbox and having the enter-trigger
        //just one time, as the textbox was triggering multiple times. 
        public static void SendClick(Point location)
        {
            // With dx and dy zero, mouse_event clicks where the pointer already is, so the cursor
            // is moved there first.
            Cursor.Position = location;
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, IntPtr.Zero);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, IntPtr.Zero);
        }

        private void frmKeyboardCardSwipe_Load_1(object sender, EventArgs e)
        {
            Instructions = CardRead.SwipeInstructions;
            timer1.Start();
        }

        private void txtKeyboardData_TextChanged_1(object sender, EventArgs e)
        {
            try
            {
                // The box is multiline and accepts Return, so the reader's closing Enter shows up
                // as a line break. KeyboardData's Trim then strips it from the swipe text.
                if (txtKeyboardData.Text.Contains(Environment.NewLine))
                {
                    KeyboardData = txtKeyboardData.Text;
                    DialogResult = DialogResult.OK;
                    this.Close();                    
                }
            }
            catch(Exception ex)
            {
                _eventLog.WriteEntry("Error decrypting the data " + ex.ToString());                
                this.Tag = "Exception occured while swiping" + ex.ToString();
                DialogResult = DialogResult.Abort;
                this.Close();
            }
        }

        private void timer1_Tick_1(object sender, EventArgs e)
        {
            this.Activate();
            txtKeyboardData.Focus();
        }

        private void frmKeyboardCardSwipe_Shown_1(object sender, EventArgs e)
        {
            TopLevel = true;
            TopMost = true;
            Activate();
            Focus();
            // Activate and Focus do not make sure that the form will be on the top. Then:
            if (_shown == false)
            {
                _shown = true;
                var cur = Cursor.Position;
                SendClick(new Point(this.Left + 2, this.Top + 2));
                Cursor.Position = cur;
            }
            this.txtKeyboardData.Focus();
        }        
    }
}
