/*
 * A small modal prompt asking whether to cancel the terminal transaction. The Yes and No buttons
 * carry their DialogResult, so when the form is shown with ShowDialog, clicking either one closes
 * it and returns that answer.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EMVCreditCardCtrlCL
{
    /// <summary>
    /// Asks whether the terminal transaction under way is to be cancelled: Yes or No.
    /// </summary>
    public class YesNoDialogBox : Form
    {
        public YesNoDialogBox()
        {
            Label question = new Label() { Text = Messages.CancelTransaction, Location = new Point(12, 12), Size = new Size(260, 40) };
            Button yes = new Button() { Text = Messages.Yes, DialogResult = DialogResult.Yes, Location = new Point(116, 60) };
            Button no = new Button() { Text = Messages.No, DialogResult = DialogResult.No, Location = new Point(197, 60) };
            this.Controls.AddRange(new Control[] { question, yes, no });
            // Escape, and Enter while no other button has focus, both answer No.
            this.AcceptButton = no;
            this.CancelButton = no;
            this.ClientSize = new Size(284, 95);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.TopMost = true;
            this.Text = Messages.TerminalStatus;
        }
    }
}
