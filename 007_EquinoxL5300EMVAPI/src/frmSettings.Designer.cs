namespace EquinoxL5300EMV.API
{
    partial class frmSettings
    {
        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSettings));
            this.label1 = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.gbSettings = new System.Windows.Forms.GroupBox();
            this.txtKernelVer = new System.Windows.Forms.TextBox();
            this.txtFormsVer = new System.Windows.Forms.TextBox();
            this.txtFPEVer = new System.Windows.Forms.TextBox();
            this.txtOSVer = new System.Windows.Forms.TextBox();
            this.txtConnStatus = new System.Windows.Forms.TextBox();
            this.btnCopyALL = new System.Windows.Forms.Button();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.pbKernelVer = new System.Windows.Forms.PictureBox();
            this.label6 = new System.Windows.Forms.Label();
            this.gbErrDetails = new System.Windows.Forms.GroupBox();
            this.txtDetails = new System.Windows.Forms.TextBox();
            this.pbFPEVer = new System.Windows.Forms.PictureBox();
            this.pbFormsVer = new System.Windows.Forms.PictureBox();
            this.pbOSV = new System.Windows.Forms.PictureBox();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.pbConn = new System.Windows.Forms.PictureBox();
            this.label2 = new System.Windows.Forms.Label();
            this.delayedTimer = new System.Windows.Forms.Timer(this.components);
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.gbSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbKernelVer)).BeginInit();
            this.gbErrDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbFPEVer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFormsVer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbOSV)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbConn)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.label1.Name = "label1";
            this.toolTip.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.toolTip.SetToolTip(this.btnOk, resources.GetString("btnOk.ToolTip"));
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // gbSettings
            // 
            resources.ApplyResources(this.gbSettings, "gbSettings");
            this.gbSettings.Controls.Add(this.txtKernelVer);
            this.gbSettings.Controls.Add(this.txtFormsVer);
            this.gbSettings.Controls.Add(this.txtFPEVer);
            this.gbSettings.Controls.Add(this.txtOSVer);
            this.gbSettings.Controls.Add(this.txtConnStatus);
            this.gbSettings.Controls.Add(this.btnCopyALL);
            this.gbSettings.Controls.Add(this.pbKernelVer);
            this.gbSettings.Controls.Add(this.label6);
            this.gbSettings.Controls.Add(this.gbErrDetails);
            this.gbSettings.Controls.Add(this.pbFPEVer);
            this.gbSettings.Controls.Add(this.pbFormsVer);
            this.gbSettings.Controls.Add(this.pbOSV);
            this.gbSettings.Controls.Add(this.label5);
            this.gbSettings.Controls.Add(this.label4);
            this.gbSettings.Controls.Add(this.label3);
            this.gbSettings.Controls.Add(this.pbConn);
            this.gbSettings.Controls.Add(this.label2);
            this.gbSettings.Name = "gbSettings";
            this.gbSettings.TabStop = false;
            this.toolTip.SetToolTip(this.gbSettings, resources.GetString("gbSettings.ToolTip"));
            // 
            // txtKernelVer
            // 
            resources.ApplyResources(this.txtKernelVer, "txtKernelVer");
            this.txtKernelVer.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtKernelVer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtKernelVer.Name = "txtKernelVer";
            this.txtKernelVer.ReadOnly = true;
            this.txtKernelVer.TabStop = false;
            this.toolTip.SetToolTip(this.txtKernelVer, resources.GetString("txtKernelVer.ToolTip"));
            // 
            // txtFormsVer
            // 
            resources.ApplyResources(this.txtFormsVer, "txtFormsVer");
            this.txtFormsVer.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtFormsVer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtFormsVer.Name = "txtFormsVer";
            this.txtFormsVer.ReadOnly = true;
            this.txtFormsVer.TabStop = false;
            this.toolTip.SetToolTip(this.txtFormsVer, resources.GetString("txtFormsVer.ToolTip"));
            // 
            // txtFPEVer
            // 
            resources.ApplyResources(this.txtFPEVer, "txtFPEVer");
            this.txtFPEVer.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtFPEVer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtFPEVer.Name = "txtFPEVer";
            this.txtFPEVer.ReadOnly = true;
            this.txtFPEVer.TabStop = false;
            this.toolTip.SetToolTip(this.txtFPEVer, resources.GetString("txtFPEVer.ToolTip"));
            // 
            // txtOSVer
            // 
            resources.ApplyResources(this.txtOSVer, "txtOSVer");
            this.txtOSVer.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtOSVer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtOSVer.Name = "txtOSVer";
            this.txtOSVer.ReadOnly = true;
            this.txtOSVer.TabStop = false;
            this.toolTip.SetToolTip(this.txtOSVer, resources.GetString("txtOSVer.ToolTip"));
            // 
            // txtConnStatus
            // 
            resources.ApplyResources(this.txtConnStatus, "txtConnStatus");
            this.txtConnStatus.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtConnStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtConnStatus.Name = "txtConnStatus";
            this.txtConnStatus.ReadOnly = true;
            this.txtConnStatus.TabStop = false;
            this.toolTip.SetToolTip(this.txtConnStatus, resources.GetString("txtConnStatus.ToolTip"));
            // 
            // btnCopyALL
            // 
            resources.ApplyResources(this.btnCopyALL, "btnCopyALL");
            this.btnCopyALL.FlatAppearance.BorderSize = 0;
            this.btnCopyALL.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Lime;
            this.btnCopyALL.FlatAppearance.MouseOverBackColor = System.Drawing.Color.White;
            this.btnCopyALL.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnCopyALL.ImageList = this.imageList;
            this.btnCopyALL.Name = "btnCopyALL";
            this.btnCopyALL.TabStop = false;
            this.toolTip.SetToolTip(this.btnCopyALL, resources.GetString("btnCopyALL.ToolTip"));
            this.btnCopyALL.UseVisualStyleBackColor = true;
            this.btnCopyALL.Click += new System.EventHandler(this.btnCopyALL_Click);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "Verified.png");
            this.imageList.Images.SetKeyName(1, "warning.gif");
            this.imageList.Images.SetKeyName(2, "copy16x16.png");
            this.imageList.Images.SetKeyName(3, "na.png");
            // 
            // pbKernelVer
            // 
            resources.ApplyResources(this.pbKernelVer, "pbKernelVer");
            this.pbKernelVer.Image = global::EquinoxL5300EMV.API.Properties.Resources.wait_thumb;
            this.pbKernelVer.Name = "pbKernelVer";
            this.pbKernelVer.TabStop = false;
            this.toolTip.SetToolTip(this.pbKernelVer, resources.GetString("pbKernelVer.ToolTip"));
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.toolTip.SetToolTip(this.label6, resources.GetString("label6.ToolTip"));
            // 
            // gbErrDetails
            // 
            resources.ApplyResources(this.gbErrDetails, "gbErrDetails");
            this.gbErrDetails.Controls.Add(this.txtDetails);
            this.gbErrDetails.Name = "gbErrDetails";
            this.gbErrDetails.TabStop = false;
            this.toolTip.SetToolTip(this.gbErrDetails, resources.GetString("gbErrDetails.ToolTip"));
            // 
            // txtDetails
            // 
            resources.ApplyResources(this.txtDetails, "txtDetails");
            this.txtDetails.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.txtDetails.Name = "txtDetails";
            this.txtDetails.ReadOnly = true;
            this.toolTip.SetToolTip(this.txtDetails, resources.GetString("txtDetails.ToolTip"));
            // 
            // pbFPEVer
            // 
            resources.ApplyResources(this.pbFPEVer, "pbFPEVer");
            this.pbFPEVer.Image = global::EquinoxL5300EMV.API.Properties.Resources.wait_thumb;
            this.pbFPEVer.Name = "pbFPEVer";
            this.pbFPEVer.TabStop = false;
            this.toolTip.SetToolTip(this.pbFPEVer, resources.GetString("pbFPEVer.ToolTip"));
            // 
            // pbFormsVer
            // 
            resources.ApplyResources(this.pbFormsVer, "pbFormsVer");
            this.pbFormsVer.Image = global::EquinoxL5300EMV.API.Properties.Resources.wait_thumb;
            this.pbFormsVer.Name = "pbFormsVer";
            this.pbFormsVer.TabStop = false;
            this.toolTip.SetToolTip(this.pbFormsVer, resources.GetString("pbFormsVer.ToolTip"));
            // 
            // pbOSV
            // 
            resources.ApplyResources(this.pbOSV, "pbOSV");
            this.pbOSV.Image = global::EquinoxL5300EMV.API.Properties.Resources.wait_thumb;
            this.pbOSV.Name = "pbOSV";
            this.pbOSV.TabStop = false;
            this.toolTip.SetToolTip(this.pbOSV, resources.GetString("pbOSV.ToolTip"));
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            this.toolTip.SetToolTip(this.label5, resources.GetString("label5.ToolTip"));
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.toolTip.SetToolTip(this.label4, resources.GetString("label4.ToolTip"));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.toolTip.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
            // 
            // pbConn
            // 
            resources.ApplyResources(this.pbConn, "pbConn");
            this.pbConn.Image = global::EquinoxL5300EMV.API.Properties.Resources.wait_thumb;
            this.pbConn.Name = "pbConn";
            this.pbConn.TabStop = false;
            this.toolTip.SetToolTip(this.pbConn, resources.GetString("pbConn.ToolTip"));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.toolTip.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
            // 
            // delayedTimer
            // 
            this.delayedTimer.Tick += new System.EventHandler(this.timerTerminalConnect_Tick);
            // 
            // toolTip
            // 
            this.toolTip.BackColor = System.Drawing.Color.FromArgb(128, 255, 128);
            this.toolTip.OwnerDraw = true;
            this.toolTip.Draw += new System.Windows.Forms.DrawToolTipEventHandler(this.toolTip_Draw);
            // 
            // frmSettings
            // 
            this.AcceptButton = this.btnOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ControlBox = false;
            this.Controls.Add(this.gbSettings);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "frmSettings";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmSettings_FormClosing);
            this.Load += new System.EventHandler(this.frmSettings_Load);
            this.gbSettings.ResumeLayout(false);
            this.gbSettings.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbKernelVer)).EndInit();
            this.gbErrDetails.ResumeLayout(false);
            this.gbErrDetails.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbFPEVer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbFormsVer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbOSV)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbConn)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.GroupBox gbSettings;
        private System.Windows.Forms.PictureBox pbConn;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.PictureBox pbFPEVer;
        private System.Windows.Forms.PictureBox pbFormsVer;
        private System.Windows.Forms.PictureBox pbOSV;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox gbErrDetails;
        private System.Windows.Forms.TextBox txtDetails;
        private System.Windows.Forms.Timer delayedTimer;
        private System.Windows.Forms.PictureBox pbKernelVer;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnCopyALL;
        private System.Windows.Forms.TextBox txtConnStatus;
        private System.Windows.Forms.TextBox txtKernelVer;
        private System.Windows.Forms.TextBox txtFormsVer;
        private System.Windows.Forms.TextBox txtFPEVer;
        private System.Windows.Forms.TextBox txtOSVer;
        private System.Windows.Forms.ToolTip toolTip;
    }
}
