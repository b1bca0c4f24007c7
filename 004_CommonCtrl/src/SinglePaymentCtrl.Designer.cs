namespace CommonCtrl
{
	partial class SinglePaymentCtrl
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if ( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.panel1 = new System.Windows.Forms.Panel();
			this.flowLayoutPanelRight = new System.Windows.Forms.FlowLayoutPanel();
			this.ffSubtotal = new CommonCtrl.FormFieldCtrl();
			this.ffTax = new CommonCtrl.FormFieldCtrl();
			this.ffShipping = new CommonCtrl.FormFieldCtrl();
			this.ffGrandTotal = new CommonCtrl.FormFieldCtrl();
			this.flowLayoutPanelLeft = new System.Windows.Forms.FlowLayoutPanel();
			this.ffReference1 = new CommonCtrl.FormFieldCtrl();
			this.panel1.SuspendLayout();
			this.flowLayoutPanelRight.SuspendLayout();
			this.flowLayoutPanelLeft.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.Honeydew;
			this.panel1.Controls.Add(this.flowLayoutPanelRight);
			this.panel1.Location = new System.Drawing.Point(302, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(178, 231);
			this.panel1.TabIndex = 2;
			// 
			// flowLayoutPanelRight
			// 
			this.flowLayoutPanelRight.Controls.Add(this.ffSubtotal);
			this.flowLayoutPanelRight.Controls.Add(this.ffTax);
			this.flowLayoutPanelRight.Controls.Add(this.ffShipping);
			this.flowLayoutPanelRight.Controls.Add(this.ffGrandTotal);
			this.flowLayoutPanelRight.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanelRight.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanelRight.Name = "flowLayoutPanelRight";
			this.flowLayoutPanelRight.Size = new System.Drawing.Size(178, 231);
			this.flowLayoutPanelRight.TabIndex = 0;
			// 
			// ffSubtotal
			// 
			this.ffSubtotal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.ffSubtotal.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ffSubtotal.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ffSubtotal.Label = "Subtotal";
			this.ffSubtotal.Location = new System.Drawing.Point(3, 3);
			this.ffSubtotal.MaxLength = 32767;
			this.ffSubtotal.Name = "ffSubtotal";
			this.ffSubtotal.RegularExpression = null;
			this.ffSubtotal.Required = false;
			this.ffSubtotal.Size = new System.Drawing.Size(172, 27);
			this.ffSubtotal.SplitDistance = 50F;
			this.ffSubtotal.SplitSizeType = System.Windows.Forms.SizeType.Percent;
			this.ffSubtotal.TabIndex = 0;
			this.ffSubtotal.ValidationErrorMessage = null;
			this.ffSubtotal.Value = null;
			// 
			// ffTax
			// 
			this.ffTax.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.ffTax.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ffTax.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ffTax.Label = "Tax";
			this.ffTax.Location = new System.Drawing.Point(3, 36);
			this.ffTax.MaxLength = 32767;
			this.ffTax.Name = "ffTax";
			this.ffTax.RegularExpression = null;
			this.ffTax.Required = false;
			this.ffTax.Size = new System.Drawing.Size(172, 27);
			this.ffTax.SplitDistance = 50F;
			this.ffTax.SplitSizeType = System.Windows.Forms.SizeType.Percent;
			this.ffTax.TabIndex = 1;
			this.ffTax.ValidationErrorMessage = null;
			this.ffTax.Value = null;
			// 
			// ffShipping
			// 
			this.ffShipping.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.ffShipping.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ffShipping.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ffShipping.Label = "Shipping";
			this.ffShipping.Location = new System.Drawing.Point(3, 69);
			this.ffShipping.MaxLength = 32767;
			this.ffShipping.Name = "ffShipping";
			this.ffShipping.RegularExpression = null;
			this.ffShipping.Required = false;
			this.ffShipping.Size = new System.Drawing.Size(172, 27);
			this.ffShipping.SplitDistance = 50F;
			this.ffShipping.SplitSizeType = System.Windows.Forms.SizeType.Percent;
			this.ffShipping.TabIndex = 2;
			this.ffShipping.ValidationErrorMessage = null;
			this.ffShipping.Value = null;
			// 
			// ffGrandTotal
			// 
			this.ffGrandTotal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.ffGrandTotal.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ffGrandTotal.Enabled = false;
			this.ffGrandTotal.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ffGrandTotal.Label = "Total";
			this.ffGrandTotal.Location = new System.Drawing.Point(3, 102);
			this.ffGrandTotal.MaxLength = 32767;
			this.ffGrandTotal.Name = "ffGrandTotal";
			this.ffGrandTotal.RegularExpression = null;
			this.ffGrandTotal.Required = false;
			this.ffGrandTotal.Size = new System.Drawing.Size(172, 27);
			this.ffGrandTotal.SplitDistance = 50F;
			this.ffGrandTotal.SplitSizeType = System.Windows.Forms.SizeType.Percent;
			this.ffGrandTotal.TabIndex = 3;
			this.ffGrandTotal.ValidationErrorMessage = null;
			this.ffGrandTotal.Value = null;
			// 
			// flowLayoutPanelLeft
			// 
			this.flowLayoutPanelLeft.Controls.Add(this.ffReference1);
			this.flowLayoutPanelLeft.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanelLeft.Name = "flowLayoutPanelLeft";
			this.flowLayoutPanelLeft.Size = new System.Drawing.Size(299, 231);
			this.flowLayoutPanelLeft.TabIndex = 0;
			// 
			// ffReference1
			// 
			this.ffReference1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.ffReference1.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.ffReference1.Label = "Reference 1";
			this.ffReference1.Location = new System.Drawing.Point(3, 3);
			this.ffReference1.MaxLength = 32767;
			this.ffReference1.Name = "ffReference1";
			this.ffReference1.RegularExpression = null;
			this.ffReference1.Required = false;
			this.ffReference1.Size = new System.Drawing.Size(293, 27);
			this.ffReference1.SplitDistance = 40F;
			this.ffReference1.SplitSizeType = System.Windows.Forms.SizeType.Percent;
			this.ffReference1.TabIndex = 0;
			this.ffReference1.ValidationErrorMessage = null;
			this.ffReference1.Value = null;
			// 
			// SinglePaymentCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.flowLayoutPanelLeft);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "SinglePaymentCtrl";
			this.Size = new System.Drawing.Size(480, 231);
			this.panel1.ResumeLayout(false);
			this.flowLayoutPanelRight.ResumeLayout(false);
			this.flowLayoutPanelLeft.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelRight;
		private FormFieldCtrl ffSubtotal;
		private FormFieldCtrl ffTax;
		private FormFieldCtrl ffShipping;
		private FormFieldCtrl ffGrandTotal;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelLeft;
		private FormFieldCtrl ffReference1;
	}
}
