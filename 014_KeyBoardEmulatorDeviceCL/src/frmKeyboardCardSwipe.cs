/*
 * Collects a card swipe that a keyboard-emulating reader types into a text box, and closes itself
 * with OK once the input stops growing. On Load it starts a one-second timer that keeps
 * re-activating the form and focusing the box, and it starts a background task. That task polls
 * the text length every GlobalVariables.KeyboardEmulatorWaitTime milliseconds. When two
 * consecutive polls see the same nonzero length, the poll cancels the shared token and closes the
 * form; DataReader then reads KeyboardData. On the first Shown it sends a synthetic click near the
 * form's corner to take focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CreditCardCtrlCL;
using CommonCL;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Xml.Serialization;

using IDTechDecryptionService;

namespace KeyBoardEmulatorDeviceCL
{
    public partial class frmKeyboardCardSwipe : CreditCardCtrlCL.frmCardSwipe
    {
        public frmKeyboardCardSwipe(string Instructions, IEventLog Log)
        {
            InitializeComponent();
            this.instructions = Instructions;
            this.EventLog = Log;

            // The polling task and CheckTextLength share this source: the worker watches its token
            // and CheckTextLength cancels it.
            tokenSource = new CancellationTokenSource();

        }

        public IDTechDecryptionService.CardData cardData { get; set; }

        public IEventLog EventLog { get; set; }

        public string KeyboardData
        {
            get
            {
                // Trim removes surrounding whitespace, including line breaks typed into the
                // multiline box, which accepts Return.
                string retValue = this.txtKeyboardData.Text.Trim();               
                return retValue;
            }
            set
            {
                this.txtKeyboardData.Text = value;
            }
        }

//Handle emulator invalid data.

        [DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern void mouse_event(uint dwFlags, uint dx, uint dy,
           uint dwData, IntPtr dwExtraInfo);

        private bool _shown = false;
        private const uint MOUSEEVENTF_LEFTDOWN = 0x02;
        private const uint MOUSEEVENTF_LEFTUP = 0x04;

        /// <summary>
        /// Moves the real system cursor, then sends a press and a release with zero relative
        /// movement, so the click lands at that point.
        /// </summary>
        public static void SendClick(Point location)
        {
            System.Windows.Forms.Cursor.Position = location;
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, IntPtr.Zero);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, IntPtr.Zero);
        }


        private string instructions = "";

        private CancellationTokenSource tokenSource;
        private Task TaskCheckCardDataLength;

        /// <summary>
        /// The -1 sentinel means the first poll can never match, because TextLength is never
        /// negative.
        /// </summary>
        private int CardDataLength = -1;

        /// <summary>
        /// Runs on the worker thread and re-enters itself on the UI thread via Invoke. Example:
        /// polls that see 40, then 76, then 76 characters finish on the third poll. An empty box
        /// never finishes, because a length of 0 is excluded.
        /// </summary>
        private void CheckTextLength()
        {
            if (this.txtKeyboardData.InvokeRequired)
            {
                CheckTextLengthDelegate CheckLengthDelegate = new CheckTextLengthDelegate(CheckTextLength);
                this.Invoke(CheckLengthDelegate);
            }
            else
            {
                if ((this.CardDataLength == this.txtKeyboardData.TextLength) && (this.txtKeyboardData.TextLength != 0))
                {
                    this.EventLog.WriteEntry("Calling token cancel");
                    // Invoke is synchronous, so when control returns to the worker loop, the next
                    // ThrowIfCancellationRequested ends the task.
                    tokenSource.Cancel(); 
                    this.KeyboardData = this.txtKeyboardData.Text;

                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
                else
                {
                    this.CardDataLength = this.txtKeyboardData.Text.Length;
                }
            }
        }

        private delegate void CheckTextLengthDelegate();

        /// <summary>
        /// The loop spin-waits on a Stopwatch instead of sleeping, which occupies a thread-pool
        /// thread between polls. The second continuation is attached to the first continuation, not
        /// to the worker. It therefore runs when the OnlyOnFaulted continuation is cancelled, which
        /// happens whenever the worker ends without faulting.
        /// </summary>
        private void CheckTextLengthTask()
        {
            var token = tokenSource.Token; 
            TaskCheckCardDataLength = Task.Run(() =>
            {
                EventLog.WriteEntry("Starting Checking text length");
                EventLog.WriteEntry("Keyboard Emulator Data Read wait interval is : " + GlobalVariables.KeyboardEmulatorWaitTime);
                var  swatch = new Stopwatch();
                swatch.Start();
                while (true)
                {
                    token.ThrowIfCancellationRequested();
                    while (swatch.ElapsedMilliseconds < GlobalVariables.KeyboardEmulatorWaitTime) { };
                    swatch.Restart();                   
                    CheckTextLength();
                }
            }, token).ContinueWith(t =>
            {
                AggregateException ex = t.Exception.Flatten();

                EventLog.WriteEntry(ex.ToString());
                return;
            }, TaskContinuationOptions.OnlyOnFaulted).ContinueWith(t =>
            {
                EventLog.WriteEntry("Checking card data length canceled");
                return;
            } , TaskContinuationOptions.OnlyOnCanceled);
        }
        private void frmKeyboardCardSwipe_Load_1(object sender, EventArgs e)
        {
            // Copies the constructor's text onto the base form's Instructions, then starts the
            // focus timer and the length polling.
            this.Instructions = this.instructions;
            timer1.Start();
            CheckTextLengthTask();
        }

        private void timer1_Tick_1(object sender, EventArgs e)
        {
            // Pulls focus back every 1000 ms so that keystrokes from the reader land in the text
            // box.
            this.Activate();
            this.txtKeyboardData.Focus();
        }

//Handle emulator invalid data.

        private void frmKeyboardCardSwipe_Shown_1(object sender, EventArgs e)
        {
            TopLevel = true;
            TopMost = true;
            this.Activate();
            Focus();
            // The flag limits the synthetic click to the first Shown, and the cursor is put back
            // where it was.
            if (!_shown)
            {
                // Save cursor
                var loc = System.Windows.Forms.Cursor.Position;
                _shown = true;
                // Left and Top are screen coordinates for this top-level form, so the click hits 2
                // pixels inside its top-left corner.
                SendClick(
                    new System.Drawing.Point(this.Left + 2, this.Top + 2));
                // Restore cursor
                System.Windows.Forms.Cursor.Position = loc;
            }


            this.txtKeyboardData.Focus();
        }



    }
}
