/*
 * Shows a progress dialog with instructions supplied by the caller and a Cancel link; clicking the
 * link raises CancelClicked and then closes the form with DialogResult.Cancel.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VirtualCheckCtrlCL
{
    public partial class frmCheckScan : Form
    {
        public delegate void CancelEventHandler(object sender, EventArgs e);
        public event CancelEventHandler CancelClicked = null;

        public frmCheckScan()
        {
            InitializeComponent();
        }


        public string Instructions
        {
            get
            {
                return this.lblInstructions.Text;
            }
            set
            {
                this.lblInstructions.Text = value;
            }
        }


        private void lblCancel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OnCancel(e);
        }


        /// <summary>
        /// Subscribers are notified while the form is still open, and DialogResult is set before
        /// Close so a caller of ShowDialog receives Cancel.
        /// </summary>
        protected virtual void OnCancel(EventArgs e)
        {
            if (CancelClicked != null)
            {
                CancelClicked(this, e);
            }

            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
