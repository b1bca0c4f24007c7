using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonCtrl
{
    /// <summary>
    /// A dark overlay laid over the payment form while a terminal works: two lines of status
    /// text, an OK and a Cancel button. <see cref="StartTimer"/> raises <see cref="TimeOut"/> once
    /// the wait has run out.
    /// </summary>
    public class frmShadow : Form
    {
        /// <summary>
        /// How long <see cref="StartTimer"/> waits before <see cref="TimeOut"/>: a minute.
        /// </summary>
        private const int TimeOutMilliseconds = 60000;

        private readonly Timer _timer = new Timer();

        /// <summary>
        /// Raised by the Cancel button.
        /// </summary>
        public event EventHandler CancelClicked;

        /// <summary>
        /// Raised once when the wait started by <see cref="StartTimer"/> has run out.
        /// </summary>
        public event EventHandler TimeOut;

        /// <summary>
        /// An overlay with empty texts and hidden buttons.
        /// </summary>
        public frmShadow()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.Black;
            Opacity = 0.8;
            Label1 = NewLabel(new Font("Verdana", 14F, FontStyle.Bold));
            Label2 = NewLabel(new Font("Verdana", 10F));
            ButtonOK = new Button { Text = "OK", BackColor = SystemColors.Control, Visible = false };
            ButtonCancel = new Button { Text = FieldNames.Cancel, BackColor = SystemColors.Control, Visible = false };
            ButtonCancel.Click += (s, e) => CancelClicked?.Invoke(this, e);
            Controls.Add(ButtonOK);
            Controls.Add(ButtonCancel);
            _timer.Interval = TimeOutMilliseconds;
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                TimeOut?.Invoke(this, e);
            };
        }

        /// <summary>
        /// The upper, larger line of text.
        /// </summary>
        public Label Label1 { get; }

        /// <summary>
        /// The lower line of text.
        /// </summary>
        public Label Label2 { get; }

        public Button ButtonOK { get; }

        public Button ButtonCancel { get; }

        /// <summary>
        /// Centres the Cancel button under the texts.
        /// </summary>
        public void PositionCancelButton()
        {
            ButtonCancel.Location = new Point((ClientSize.Width - ButtonCancel.Width) / 2, ClientSize.Height * 2 / 3);
        }

        /// <summary>
        /// Starts (again) the wait that ends in <see cref="TimeOut"/>.
        /// </summary>
        public void StartTimer()
        {
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Lays out the texts and the OK button over the new size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (ButtonCancel == null)
            {
                return;
            }
            Label1.SetBounds(0, ClientSize.Height / 3 - 40, ClientSize.Width, 40);
            Label2.SetBounds(0, ClientSize.Height / 3, ClientSize.Width, 60);
            ButtonOK.Location = new Point((ClientSize.Width - ButtonOK.Width) / 2, ClientSize.Height * 2 / 3);
            PositionCancelButton();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private Label NewLabel(Font font)
        {
            Label label = new Label { Font = font, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleCenter };
            Controls.Add(label);
            return label;
        }
    }
}
