namespace CreditCardCtrlCL
{
    partial class VaultCtrl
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

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ddlYear = new System.Windows.Forms.ComboBox();
            this.ddlMonth = new System.Windows.Forms.ComboBox();
            this.lblExpirationDate = new System.Windows.Forms.Label();
            this.errorProvider1 = new System.Windows.Forms.ErrorProvider(this.components);
            this.llblEdit = new System.Windows.Forms.LinkLabel();
            this.btnUseCardReader = new System.Windows.Forms.Button();
            this.ffCardNumber = new CommonCtrl.FormFieldCtrl();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // ddlYear
            // 
            this.ddlYear.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlYear.FormattingEnabled = true;
            this.ddlYear.Location = new System.Drawing.Point(281, 31);
            this.ddlYear.Name = "ddlYear";
            this.ddlYear.Size = new System.Drawing.Size(45, 28);
            this.ddlYear.TabIndex = 6;
            // 
            // ddlMonth
            // 
            this.ddlMonth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.ddlMonth.FormattingEnabled = true;
            this.ddlMonth.Location = new System.Drawing.Point(230, 31);
            this.ddlMonth.Name = "ddlMonth";
            this.ddlMonth.Size = new System.Drawing.Size(45, 28);
            this.ddlMonth.TabIndex = 4;
            // 
            // lblExpirationDate
            // 
            this.lblExpirationDate.AutoSize = true;
            this.lblExpirationDate.Location = new System.Drawing.Point(7, 34);
            this.lblExpirationDate.Name = "lblExpirationDate";
            this.lblExpirationDate.Size = new System.Drawing.Size(140, 20);
            this.lblExpirationDate.TabIndex = 5;
            this.lblExpirationDate.Text = "Expiration date";
            // 
            // errorProvider1
            // 
            this.errorProvider1.ContainerControl = this;
            // 
            // llblEdit
            // 
            this.llblEdit.AutoSize = true;
            this.llblEdit.LinkColor = System.Drawing.Color.Black;
            this.llblEdit.Location = new System.Drawing.Point(360, 39);
            this.llblEdit.Name = "llblEdit";
            this.llblEdit.Size = new System.Drawing.Size(43, 20);
            this.llblEdit.TabIndex = 7;
            this.llblEdit.TabStop = true;
            this.llblEdit.Text = "Edit";
            this.llblEdit.Visible = false;
            this.llblEdit.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llblEdit_LinkClicked);
            // 
            // btnUseCardReader
            // 
            this.btnUseCardReader.Location = new System.Drawing.Point(329, 75);
            this.btnUseCardReader.Name = "btnUseCardReader";
            this.btnUseCardReader.Size = new System.Drawing.Size(118, 25);
            this.btnUseCardReader.TabIndex = 0;
            this.btnUseCardReader.Text = "Use Card Reader";
            this.btnUseCardReader.UseVisualStyleBackColor = true;
            this.btnUseCardReader.Visible = false;
            this.btnUseCardReader.Click += new System.EventHandler(this.btnUseCardReader_Click);
            // 
            // ffCardNumber
            // 
            this.ffCardNumber.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ffCardNumber.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ffCardNumber.Label = "Card number";
            this.ffCardNumber.Location = new System.Drawing.Point(5, 4);
            this.ffCardNumber.MaxLength = 19;
            this.ffCardNumber.Name = "ffCardNumber";
            this.ffCardNumber.RegularExpression = "[0-9\\-\\s]{13,25}";
            this.ffCardNumber.Required = false;
            this.ffCardNumber.Size = new System.Drawing.Size(472, 27);
            this.ffCardNumber.SplitDistance = 50F;
            this.ffCardNumber.SplitSizeType = System.Windows.Forms.SizeType.Percent;
            this.ffCardNumber.TabIndex = 0;
            this.ffCardNumber.TextWhenDisabledAndEmpty = null;
            this.ffCardNumber.ValidationErrorMessage = null;
            this.ffCardNumber.Value = null;
            // 
            // VaultCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.btnUseCardReader);
            this.Controls.Add(this.llblEdit);
            this.Controls.Add(this.ddlYear);
            this.Controls.Add(this.ddlMonth);
            this.Controls.Add(this.lblExpirationDate);
            this.Controls.Add(this.ffCardNumber);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "VaultCtrl";
            this.Size = new System.Drawing.Size(480, 231);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private CommonCtrl.FormFieldCtrl ffCardNumber;
        private System.Windows.Forms.ComboBox ddlYear;
        private System.Windows.Forms.ComboBox ddlMonth;
        private System.Windows.Forms.Label lblExpirationDate;
        private System.Windows.Forms.ErrorProvider errorProvider1;
        private System.Windows.Forms.LinkLabel llblEdit;
        private System.Windows.Forms.Button btnUseCardReader;
    }
}
