/*
 * Shows a small always-on-top dialog with a message and a code. Callers set Message and Code
 * before the form loads. The Load handler then copies them into value labels beside captions from
 * GlobalMessages, and the OK button closes the dialog with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrimeVia
{
    public class frmQuickTransactionResponse : Form
    {
        private IContainer components;
        private Label lblMessage;
        private Label lblCode;
        private Button button1;
        private Label txtMessage;
        private Label txtCode;

        public frmQuickTransactionResponse()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Read only once, in the Load handler, so changes made after the form is shown are not
        /// displayed.
        /// </summary>
        public string Message { get; set; }
        public string Code { get; set; }

        private void frmQuickTransactionResponse_Load(object sender, EventArgs e)
        {
            // These runtime texts replace the placeholder title and captions that
            // InitializeComponent sets.
            this.Text = WindowTitles.Response;
            lblMessage.Text = GlobalMessages.Message;
            lblCode.Text = GlobalMessages.Code;
            txtMessage.Text = Message;
            txtCode.Text = Code;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblMessage = new Label();
            this.lblCode = new Label();
            this.button1 = new Button();
            this.txtMessage = new Label();
            this.txtCode = new Label();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Location = new Point(12, 24);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(53, 13);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "Message:";
            // 
            // lblCode
            // 
            this.lblCode.AutoSize = true;
            this.lblCode.Location = new Point(12, 52);
            this.lblCode.Name = "lblCode";
            this.lblCode.Size = new Size(35, 13);
            this.lblCode.TabIndex = 1;
            this.lblCode.Text = "Code:";
            // 
            // button1
            // 
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Location = new Point(91, 86);
            this.button1.Name = "button1";
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "OK";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // txtMessage
            // 
            this.txtMessage.AutoSize = true;
            this.txtMessage.Location = new Point(88, 24);
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.Size = new Size(35, 13);
            this.txtMessage.TabIndex = 3;
            this.txtMessage.Text = "label3";
            // 
            // txtCode
            // 
            this.txtCode.AutoSize = true;
            this.txtCode.Location = new Point(88, 52);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new Size(35, 13);
            this.txtCode.TabIndex = 4;
            this.txtCode.Text = "label4";
            // 
            // frmQuickTransactionResponse
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(256, 121);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.txtMessage);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.lblCode);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "frmQuickTransactionResponse";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Fenrerix Connect Desktop";
            this.TopMost = true;
            this.Load += new EventHandler(this.frmQuickTransactionResponse_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
