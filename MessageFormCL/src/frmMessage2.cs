using System.Drawing;
using System.Windows.Forms;

namespace MessageFormCL
{
    /// <summary>
    /// A modal dialog showing one message with an OK button, kept above other windows.
    /// </summary>
    public class frmMessage2 : Form
    {
        private readonly Label _lblMessage = new Label();

        /// <summary>
        /// An empty message dialog.
        /// </summary>
        public frmMessage2()
        {
            Text = "Fenrerix Connect Desktop";
            ClientSize = new Size(360, 130);
            Font = new Font("Verdana", 8.25F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            _lblMessage.SetBounds(12, 12, 336, 76);
            Button btnOK = new Button { Text = "OK", DialogResult = DialogResult.OK };
            btnOK.SetBounds(273, 95, 75, 23);
            Controls.Add(_lblMessage);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
        }

        /// <summary>
        /// The message shown.
        /// </summary>
        public string Message
        {
            get { return _lblMessage.Text; }
            set { _lblMessage.Text = value; }
        }
    }
}
