namespace BrimeVia
{
    partial class FenrerixWelcomeScreen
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FenrerixWelcomeScreen));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblFenrerixMessage1 = new System.Windows.Forms.Label();
            this.cbDoNotDisplayAgain = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.lblFenrerixMessage3 = new System.Windows.Forms.Label();
            this.lblFenrerixMessage2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(457, 154);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // lblFenrerixMessage1
            // 
            this.lblFenrerixMessage1.AutoSize = true;
            this.lblFenrerixMessage1.Font = new System.Drawing.Font("Arial Narrow", 13F, System.Drawing.FontStyle.Bold);
            this.lblFenrerixMessage1.ForeColor = System.Drawing.Color.FromArgb(0, 180, 0);
            this.lblFenrerixMessage1.Location = new System.Drawing.Point(112, 183);
            this.lblFenrerixMessage1.Name = "lblFenrerixMessage1";
            this.lblFenrerixMessage1.Size = new System.Drawing.Size(179, 22);
            this.lblFenrerixMessage1.TabIndex = 1;
            this.lblFenrerixMessage1.Text = "CytaNix Desktop";
            // 
            // cbDoNotDisplayAgain
            // 
            this.cbDoNotDisplayAgain.AutoSize = true;
            this.cbDoNotDisplayAgain.Location = new System.Drawing.Point(11, 249);
            this.cbDoNotDisplayAgain.Name = "cbDoNotDisplayAgain";
            this.cbDoNotDisplayAgain.Size = new System.Drawing.Size(122, 17);
            this.cbDoNotDisplayAgain.TabIndex = 2;
            this.cbDoNotDisplayAgain.Text = "Do not display again";
            this.cbDoNotDisplayAgain.UseVisualStyleBackColor = true;
            this.cbDoNotDisplayAgain.CheckedChanged += new System.EventHandler(this.cbDoNotDisplayAgain_CheckedChanged);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(403, 245);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // lblFenrerixMessage3
            // 
            this.lblFenrerixMessage3.AutoSize = true;
            this.lblFenrerixMessage3.Font = new System.Drawing.Font("Century Gothic", 15F, System.Drawing.FontStyle.Bold);
            this.lblFenrerixMessage3.ForeColor = System.Drawing.Color.FromArgb(0, 169, 254);
            this.lblFenrerixMessage3.Location = new System.Drawing.Point(109, 206);
            this.lblFenrerixMessage3.Name = "lblFenrerixMessage3";
            this.lblFenrerixMessage3.Size = new System.Drawing.Size(242, 23);
            this.lblFenrerixMessage3.TabIndex = 4;
            this.lblFenrerixMessage3.Text = "Fenrerix Connect Desktop!";
            // 
            // lblFenrerixMessage2
            // 
            this.lblFenrerixMessage2.AutoSize = true;
            this.lblFenrerixMessage2.Font = new System.Drawing.Font("Calibri", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFenrerixMessage2.Location = new System.Drawing.Point(286, 183);
            this.lblFenrerixMessage2.Name = "lblFenrerixMessage2";
            this.lblFenrerixMessage2.Size = new System.Drawing.Size(61, 23);
            this.lblFenrerixMessage2.TabIndex = 5;
            this.lblFenrerixMessage2.Text = "is now";
            // 
            // FenrerixWelcomeScreen
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(483, 287);
            this.Controls.Add(this.lblFenrerixMessage2);
            this.Controls.Add(this.lblFenrerixMessage3);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cbDoNotDisplayAgain);
            this.Controls.Add(this.lblFenrerixMessage1);
            this.Controls.Add(this.pictureBox1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FenrerixWelcomeScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fenrerix Connect Desktop";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label lblFenrerixMessage1;
        private System.Windows.Forms.CheckBox cbDoNotDisplayAgain;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label lblFenrerixMessage3;
        private System.Windows.Forms.Label lblFenrerixMessage2;
    }
}
