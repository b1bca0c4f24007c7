/*
 * Small topmost CVV prompt: Submit closes with OK only if the field validates, Ignore closes with
 * Cancel, and Cvv returns the entered value.
 */
using System;
using System.Windows.Forms;

namespace CreditCardCtrlCL
{
    public partial class frmCvv : Form
    {
        public frmCvv()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, EventArgs e)
        {
            if (!ffCvv.IsValid())
                return;

            this.DialogResult = DialogResult.OK;
        }

        public string Cvv
        {
            get { return ffCvv.Value; }
        }
    }
}
