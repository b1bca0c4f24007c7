namespace VirtualCheckCtrlCL
{
    partial class VaultCtrl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.ddlAccountType = new CommonCtrl.DropDownFieldCtrl();
            this.ffAccountNumber = new CommonCtrl.FormFieldCtrl();
            this.ffRoutingNumber = new CommonCtrl.FormFieldCtrl();
            this.llblEdit = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // ddlAccountType
            // 
            this.ddlAccountType.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ddlAccountType.Items = null;
            this.ddlAccountType.Label = "Account Type";
            this.ddlAccountType.Location = new System.Drawing.Point(3, 69);
            this.ddlAccountType.Name = "ddlAccountType";
            this.ddlAccountType.Size = new System.Drawing.Size(406, 27);
            this.ddlAccountType.SplitDistance = 175F;
            this.ddlAccountType.SplitSizeType = System.Windows.Forms.SizeType.Absolute;
            this.ddlAccountType.TabIndex = 5;
            this.ddlAccountType.ValidationErrorMessage = null;
            this.ddlAccountType.Value = null;
            // 
            // ffAccountNumber
            // 
            this.ffAccountNumber.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ffAccountNumber.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ffAccountNumber.Label = "Account Number";
            this.ffAccountNumber.Location = new System.Drawing.Point(3, 36);
            this.ffAccountNumber.MaxLength = 17;
            this.ffAccountNumber.Name = "ffAccountNumber";
            this.ffAccountNumber.RegularExpression = "[0-9]{1,17}";
            this.ffAccountNumber.Required = true;
            this.ffAccountNumber.Size = new System.Drawing.Size(474, 27);
            this.ffAccountNumber.SplitDistance = 175F;
            this.ffAccountNumber.SplitSizeType = System.Windows.Forms.SizeType.Absolute;
            this.ffAccountNumber.TabIndex = 4;
            this.ffAccountNumber.ValidationErrorMessage = null;
            this.ffAccountNumber.Value = null;
            // 
            // ffRoutingNumber
            // 
            this.ffRoutingNumber.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ffRoutingNumber.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ffRoutingNumber.Label = "Routing Number";
            this.ffRoutingNumber.Location = new System.Drawing.Point(3, 3);
            this.ffRoutingNumber.MaxLength = 9;
            this.ffRoutingNumber.Name = "ffRoutingNumber";
            this.ffRoutingNumber.RegularExpression = "[0-9]{9,9}";
            this.ffRoutingNumber.Required = true;
            this.ffRoutingNumber.Size = new System.Drawing.Size(474, 27);
            this.ffRoutingNumber.SplitDistance = 175F;
            this.ffRoutingNumber.SplitSizeType = System.Windows.Forms.SizeType.Absolute;
            this.ffRoutingNumber.TabIndex = 3;
            this.ffRoutingNumber.ValidationErrorMessage = null;
            this.ffRoutingNumber.Value = null;
            // 
            // llblEdit
            // 
            this.llblEdit.AutoSize = true;
            this.llblEdit.LinkColor = System.Drawing.Color.Black;
            this.llblEdit.Location = new System.Drawing.Point(395, 76);
            this.llblEdit.Name = "llblEdit";
            this.llblEdit.Size = new System.Drawing.Size(28, 13);
            this.llblEdit.TabIndex = 8;
            this.llblEdit.TabStop = true;
            this.llblEdit.Text = "Edit";
            this.llblEdit.Visible = false;
            this.llblEdit.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblEdit_LinkClicked);
            // 
            // VaultCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.llblEdit);
            this.Controls.Add(this.ddlAccountType);
            this.Controls.Add(this.ffAccountNumber);
            this.Controls.Add(this.ffRoutingNumber);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "VaultCtrl";
            this.Size = new System.Drawing.Size(480, 231);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CommonCtrl.DropDownFieldCtrl ddlAccountType;
        private CommonCtrl.FormFieldCtrl ffAccountNumber;
        private CommonCtrl.FormFieldCtrl ffRoutingNumber;
        private System.Windows.Forms.LinkLabel llblEdit;
    }
}
