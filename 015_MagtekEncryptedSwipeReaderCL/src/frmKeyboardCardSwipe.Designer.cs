namespace MagtekEncryptedSwipeReaderCL
{
    partial class frmKeyboardCardSwipe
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
            this.components = new System.ComponentModel.Container();
            this.txtKeyboardData = new System.Windows.Forms.TextBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // txtKeyboardData
            // 
            this.txtKeyboardData.AcceptsReturn = true;
            this.txtKeyboardData.Location = new System.Drawing.Point(13, 149);
            this.txtKeyboardData.Multiline = true;
            this.txtKeyboardData.Name = "txtKeyboardData";
            this.txtKeyboardData.Size = new System.Drawing.Size(19, 20);
            this.txtKeyboardData.TabIndex = 3;
            this.txtKeyboardData.TextChanged += new System.EventHandler(this.txtKeyboardData_TextChanged);
            // 
            // pictureBox2
            // 
            this.pictureBox2.Location = new System.Drawing.Point(12, 149);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(54, 21);
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // frmKeyboardCardSwipe
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.ClientSize = new System.Drawing.Size(385, 179);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.txtKeyboardData);
            this.Name = "frmKeyboardCardSwipe";
            this.Load += new System.EventHandler(this.frmKeyboardCardSwipe_Load);
            this.Shown += new System.EventHandler(this.frmKeyboardCardSwipe_Shown);
            this.Controls.SetChildIndex(this.txtKeyboardData, 0);
            this.Controls.SetChildIndex(this.pictureBox2, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox txtKeyboardData;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Timer timer1;
    }
}
