using System;
using System.Drawing;
using System.Windows.Forms;
using CommonCtrl;
using NorvaRen.Client;

namespace BrimeVia
{
    /// <summary>
    /// Asks whether an approved card payment whose address (AVS) or card code (CVV) check failed
    /// is to be voided or kept; closing the window keeps it. The choice is handed to the
    /// controller, which returns the payment window's answer.
    /// </summary>
    public class frmAvsCvvVoid : Form
    {
        private Label lblMessage;
        private Button btnVoid;
        private Button btnKeep;

        public frmAvsCvvVoid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The payment window whose answer is pending.
        /// </summary>
        public ICytaNixView Wizard { get; set; }

        public ICytaNixController Controller { get; set; }

        /// <summary>
        /// The approved payment whose check failed.
        /// </summary>
        public Response_v1.PaymentResponseType AvsCvvFailure { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            lblMessage.Text = string.Format(
                "The payment of {0:F2} was approved, but a check failed.\nAVS result: {1}\nCVV result: {2}\n\nVoid the payment?",
                AvsCvvFailure.TransactionResponse.Amount, AvsCvvFailure.TransactionResponse.AVSResult, AvsCvvFailure.TransactionResponse.CVVResult);
            base.OnLoad(e);
        }

        /// <summary>
        /// Leaves the failed payment in the window's void list (Void) or clears the list, then lets
        /// the controller finish.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Wizard.AvsCvvVoidPayments = this.DialogResult == DialogResult.Yes ? new[] { AvsCvvFailure } : null;
            Controller.SubmitRequest();
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.btnVoid = new Button();
            this.btnKeep = new Button();
            this.SuspendLayout();
            this.lblMessage.Location = new Point(12, 12);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(320, 90);
            this.btnVoid.DialogResult = DialogResult.Yes;
            this.btnVoid.Location = new Point(176, 110);
            this.btnVoid.Name = "btnVoid";
            this.btnVoid.Size = new Size(75, 23);
            this.btnVoid.Text = "Void";
            this.btnKeep.DialogResult = DialogResult.No;
            this.btnKeep.Location = new Point(257, 110);
            this.btnKeep.Name = "btnKeep";
            this.btnKeep.Size = new Size(75, 23);
            this.btnKeep.Text = "Keep";
            this.AcceptButton = this.btnVoid;
            this.ClientSize = new Size(344, 145);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.btnVoid);
            this.Controls.Add(this.btnKeep);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAvsCvvVoid";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "AVS / CVV";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
