using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CommonCtrl
{
    /// <summary>
    /// A small dialog with a progress bar and a status line. Given work, it runs it in the
    /// background once shown and closes when it ends; otherwise its owner closes it. The Set
    /// methods may be called from any thread.
    /// </summary>
    public class frmProgress : Form
    {
        /// <summary>
        /// Work run under the dialog; it reports through the dialog's Set methods.
        /// </summary>
        public delegate void DoWorkHandler(frmProgress form);

        private readonly DoWorkHandler _doWork;
        private readonly ProgressBar _progressBar = new ProgressBar();
        private readonly Label _lblStatus = new Label();

        /// <summary>
        /// A dialog its owner updates and closes.
        /// </summary>
        public frmProgress()
        {
            Text = "Fenrerix Connect Desktop";
            ClientSize = new Size(360, 70);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            _lblStatus.SetBounds(12, 8, 336, 18);
            _progressBar.SetBounds(12, 32, 336, 22);
            Controls.Add(_lblStatus);
            Controls.Add(_progressBar);
        }

        /// <summary>
        /// A dialog that runs <paramref name="doWork"/> once shown and closes when it ends.
        /// </summary>
        public frmProgress(DoWorkHandler doWork) : this()
        {
            _doWork = doWork;
        }

        public void SetProgressMaximum(int maximum)
        {
            OnUiThread(() => _progressBar.Maximum = maximum);
        }

        public void SetProgessValue(int value)
        {
            OnUiThread(() => _progressBar.Value = Math.Min(value, _progressBar.Maximum));
        }

        public void SetStatusText(string text)
        {
            OnUiThread(() => _lblStatus.Text = text);
        }

        /// <summary>
        /// Starts the work, if any, and closes the dialog when it has ended.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_doWork != null)
            {
                Task.Run(() => _doWork(this)).ContinueWith(t => OnUiThread(Close));
            }
        }

        private void OnUiThread(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
