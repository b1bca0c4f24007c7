using System;
using System.Windows.Forms;

namespace BrimeVia
{
    /// <summary>
    /// The base of the payment windows: closes the window after a stretch without keyboard or
    /// mouse-button input (the PA-DSS inactivity timeout).
    /// </summary>
    public class frmWizardBase : Form, IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_LBUTTONDOWN = 0x0201;
        private const int WM_RBUTTONDOWN = 0x0204;

        private readonly Timer _paDssTimer = new Timer();
        private long _paDssTimeoutInterval = 15 * 60 * 1000;

        public frmWizardBase()
        {
            _paDssTimer.Tick += (sender, e) =>
            {
                _paDssTimer.Stop();
                OnPaDssTimeout(EventArgs.Empty);
            };
        }

        /// <summary>
        /// Milliseconds of inactivity before the window closes (15 minutes unless set); setting
        /// it restarts the count.
        /// </summary>
        public long PaDssTimeoutInterval
        {
            get { return _paDssTimeoutInterval; }
            set
            {
                _paDssTimeoutInterval = value;
                RestartPaDssTimer();
            }
        }

        /// <summary>
        /// Runs when the inactivity time is up: closes the window.
        /// </summary>
        protected virtual void OnPaDssTimeout(EventArgs e)
        {
            this.Close();
        }

        protected override void OnShown(EventArgs e)
        {
            Application.AddMessageFilter(this);
            RestartPaDssTimer();
            base.OnShown(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _paDssTimer.Stop();
            Application.RemoveMessageFilter(this);
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Any key press or mouse click in the program restarts the count; no message is held back.
        /// </summary>
        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN || m.Msg == WM_LBUTTONDOWN || m.Msg == WM_RBUTTONDOWN)
            {
                RestartPaDssTimer();
            }
            return false;
        }

        private void RestartPaDssTimer()
        {
            _paDssTimer.Stop();
            if (this.Visible && _paDssTimeoutInterval > 0)
            {
                _paDssTimer.Interval = (int)Math.Min(_paDssTimeoutInterval, int.MaxValue);
                _paDssTimer.Start();
            }
        }
    }
}
