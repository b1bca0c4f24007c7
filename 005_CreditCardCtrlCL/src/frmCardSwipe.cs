using System;
using System.Windows.Forms;

namespace CreditCardCtrlCL
{
    /// <summary>
    /// The base swipe dialog of the card devices: instructions beside a picture and a Cancel
    /// link (the twin of the check scan dialog). Device forms derive from it.
    /// </summary>
    public partial class frmCardSwipe : Form
    {
        /// <summary>
        /// Raised by the Cancel link before the dialog closes with Cancel.
        /// </summary>
        public event EventHandler CancelClicked = null;

        public frmCardSwipe()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The instructions shown.
        /// </summary>
        public string Instructions
        {
            get { return lblInstructions.Text; }
            set { lblInstructions.Text = value; }
        }

        /// <summary>
        /// True hides the Cancel link (the device ends the swipe itself).
        /// </summary>
        public bool HideCancelLink
        {
            get { return !lblCancel.Visible; }
            set { lblCancel.Visible = !value; }
        }

        /// <summary>
        /// Sets the instructions from any thread.
        /// </summary>
        public void SetInstructions(string instructions)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<string>(SetInstructions), instructions);
                return;
            }
            Instructions = instructions;
        }

        private void lblCancel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OnCancel(e);
        }

        /// <summary>
        /// Handlers run before DialogResult is set and the form closes.
        /// </summary>
        protected virtual void OnCancel(EventArgs e)
        {
            CancelClicked?.Invoke(this, e);
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
