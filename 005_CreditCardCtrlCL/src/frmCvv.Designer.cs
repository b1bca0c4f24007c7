namespace CreditCardCtrlCL
{
    partial class frmCvv
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ffCvv = new CommonCtrl.FormFieldCtrl();
            this.btnSubmit = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ffCvv
            // 
            this.ffCvv.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ffCvv.Label = "CVV";
            this.ffCvv.Location = new System.Drawing.Point(12, 12);
            this.ffCvv.MaxLength = 32767;
            this.ffCvv.Name = "ffCvv";
            this.ffCvv.RegularExpression = null;
            this.ffCvv.Required = false;
            this.ffCvv.Size = new System.Drawing.Size(260, 27);
            this.ffCvv.SplitDistance = 50F;
            this.ffCvv.SplitSizeType = System.Windows.Forms.SizeType.Percent;
            this.ffCvv.TabIndex = 0;
            this.ffCvv.ValidationErrorMessage = null;
            this.ffCvv.Value = null;
            // 
            // btnSubmit
            // 
            this.btnSubmit.BackgroundImage = global::CreditCardCtrlCL.FieldNames.button;            
            this.btnSubmit.ForeColor = System.Drawing.Color.White;
            this.btnSubmit.Location = new System.Drawing.Point(116, 45);
            this.btnSubmit.Name = "btnSubmit";
            this.btnSubmit.Size = new System.Drawing.Size(75, 23);
            this.btnSubmit.TabIndex = 1;
            this.btnSubmit.Text = "Submit";
            this.btnSubmit.UseVisualStyleBackColor = true;
            this.btnSubmit.Click += new System.EventHandler(this.btnSubmit_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(197, 45);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Ignore";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // frmCvv
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(284, 79);
            this.ControlBox = false;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnSubmit);
            this.Controls.Add(this.ffCvv);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "frmCvv";
            this.Text = "frmCvv";
            this.TopMost = true;
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnSubmit;
        private System.Windows.Forms.Button btnCancel;
        private CommonCtrl.FormFieldCtrl ffCvv;

    }
}
