namespace EMVCreditCardCtrlCL
{
    partial class EMVDevicesCtrl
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
            this.grbAvailableDevices = new System.Windows.Forms.GroupBox();
            this.clbDevices = new System.Windows.Forms.CheckedListBox();
            this.cbAutoStartSwipe = new System.Windows.Forms.CheckBox();
            this.chkAutoPrintEMVReceipt = new System.Windows.Forms.CheckBox();
            this.grbAvailableDevices.SuspendLayout();
            this.SuspendLayout();
            // 
            // grbAvailableDevices
            // 
            this.grbAvailableDevices.Controls.Add(this.clbDevices);
            this.grbAvailableDevices.Location = new System.Drawing.Point(3, 5);
            this.grbAvailableDevices.Name = "grbAvailableDevices";
            this.grbAvailableDevices.Size = new System.Drawing.Size(568, 199);
            this.grbAvailableDevices.TabIndex = 0;
            this.grbAvailableDevices.TabStop = false;
            this.grbAvailableDevices.Text = "Available Devices";
            // 
            // clbDevices
            // 
            this.clbDevices.FormattingEnabled = true;
            this.clbDevices.Location = new System.Drawing.Point(3, 16);
            this.clbDevices.Name = "clbDevices";
            this.clbDevices.Size = new System.Drawing.Size(562, 169);
            this.clbDevices.TabIndex = 0;
            this.clbDevices.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.clbDevices_ItemCheck);
            this.clbDevices.SelectedIndexChanged += new System.EventHandler(this.clbDevices_SelectedIndexChanged);
            // 
            // cbAutoStartSwipe
            // 
            this.cbAutoStartSwipe.AutoSize = true;
            this.cbAutoStartSwipe.Location = new System.Drawing.Point(7, 211);
            this.cbAutoStartSwipe.Name = "cbAutoStartSwipe";
            this.cbAutoStartSwipe.Size = new System.Drawing.Size(165, 17);
            this.cbAutoStartSwipe.TabIndex = 1;
            this.cbAutoStartSwipe.Text = "Automatically start card swipe";
            this.cbAutoStartSwipe.UseVisualStyleBackColor = true;
            // 
            // chkAutoPrintEMVReceipt
            // 
            this.chkAutoPrintEMVReceipt.AutoSize = true;
            this.chkAutoPrintEMVReceipt.Location = new System.Drawing.Point(7, 230);
            this.chkAutoPrintEMVReceipt.Name = "chkAutoPrintEMVReceipt";
            this.chkAutoPrintEMVReceipt.Size = new System.Drawing.Size(172, 17);
            this.chkAutoPrintEMVReceipt.TabIndex = 2;
            this.chkAutoPrintEMVReceipt.Text = "Automatically print EMV receipt";
            this.chkAutoPrintEMVReceipt.UseVisualStyleBackColor = true;
            this.chkAutoPrintEMVReceipt.CheckedChanged += new System.EventHandler(this.chkAutoPrintEMVReceipt_CheckedChanged);
            // 
            // EMVDevicesCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkAutoPrintEMVReceipt);
            this.Controls.Add(this.cbAutoStartSwipe);
            this.Controls.Add(this.grbAvailableDevices);
            this.Name = "EMVDevicesCtrl";
            this.Size = new System.Drawing.Size(575, 349);
            this.Load += new System.EventHandler(this.EMVDevicesCtrl_Load);
            this.grbAvailableDevices.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox grbAvailableDevices;
        private System.Windows.Forms.CheckedListBox clbDevices;
        private System.Windows.Forms.CheckBox cbAutoStartSwipe;
        private System.Windows.Forms.CheckBox chkAutoPrintEMVReceipt;
    }
}
