/*
 * Modal dialog that captures the keystrokes of a keyboard-emulating card reader in a hidden-size
 * multiline text box. When the text contains a newline, the form closes with OK, and the caller
 * reads the trimmed KeyboardData. A one-second timer keeps reactivating the form and refocusing
 * the box. On first show, the form also sends a synthetic click near its top-left corner, so that
 * the typed input lands in this window. If reading fails, the form closes with Abort and puts the
 * error text in Tag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CommonCL;
using CreditCardCtrlCL;
using System.Runtime.InteropServices;

namespace NonEMVSwipeDeviceBaseClass
{
	public class frmKeyboardCardSwipe : frmCardSwipe
	{
		/// <summary>
		/// Owns timer1, so disposing the form also disposes the timer.
		/// </summary>
		private IContainer components = null;

		private TextBox txtKeyboardData;

		private PictureBox pictureBox2;

		private Timer timer1;

		private const uint MOUSEEVENTF_LEFTDOWN = 2u;

		private const uint MOUSEEVENTF_LEFTUP = 4u;

		private bool _shown;

		private IEventLog _eventLog;

		public IEventLog EventLog
		{
			set
			{
				_eventLog = value;
			}
		}

		public string MerchantID
		{
			get;
			set;
		}

		/// <summary>
		/// The getter trims, which removes the newline that ended the swipe; the setter stores the
		/// raw text.
		/// </summary>
		public string KeyboardData
		{
			get
			{
				return txtKeyboardData.Text.Trim();
			}
			set
			{
				txtKeyboardData.Text = value;
			}
		}

		[DllImport("user32.dll", EntryPoint = "mouse_event")]
		private static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, IntPtr dwExtraInfo);

		public frmKeyboardCardSwipe()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Moves the cursor to the point, then sends left-down and left-up, which is a click at
		/// that point.
		/// </summary>
		public static void SendClick(Point location)
		{
			System.Windows.Forms.Cursor.Position = location;
			mouse_event(2u, 0u, 0u, 0u, System.IntPtr.Zero);
			mouse_event(4u, 0u, 0u, 0u, System.IntPtr.Zero);
		}

		private void frmKeyboardCardSwipe_Load_1(object sender, EventArgs e)
		{
			base.Instructions = CardRead.SwipeInstructions;
			// Ticks every 1000 ms for the life of the form, pulling focus back to the text box.
			timer1.Start();
		}

		private void txtKeyboardData_TextChanged_1(object sender, EventArgs e)
		{
			try
			{
				// AcceptsReturn lets Enter into the box, so a newline marks the end of a swipe;
				// partial input keeps the form open.
				if (txtKeyboardData.Text.Contains(Environment.NewLine))
				{
					KeyboardData = txtKeyboardData.Text;
					base.DialogResult = DialogResult.OK;
					Close();
				}
			}
			catch (Exception exc)
			{
				_eventLog.WriteEntry("Error reading the data " + exc.ToString());
				base.Tag = "Exception occured while reading from card reader" + exc.ToString();
				base.DialogResult = DialogResult.Abort;
				Close();
			}
		}

		private void timer1_Tick_1(object sender, EventArgs e)
		{
			Activate();
			txtKeyboardData.Focus();
		}

		private void frmKeyboardCardSwipe_Shown_1(object sender, EventArgs e)
		{
			TopLevel = true;
			TopMost = true;
			Activate();
			Focus();
			// _shown limits the synthetic click to the first Shown event, and the user's cursor
			// position is restored afterwards.
			if (!_shown)
			{
				_shown = true;
				Point cursor = System.Windows.Forms.Cursor.Position;
				SendClick(new Point(base.Left + 2, base.Top + 2));
				System.Windows.Forms.Cursor.Position = cursor;
			}
			txtKeyboardData.Focus();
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
			components = new System.ComponentModel.Container();
			txtKeyboardData = new System.Windows.Forms.TextBox();
			pictureBox2 = new System.Windows.Forms.PictureBox();
			timer1 = new System.Windows.Forms.Timer(components);
			((System.ComponentModel.ISupportInitialize)pictureBox2).BeginInit();
			SuspendLayout();
			txtKeyboardData.AcceptsReturn = true;
			txtKeyboardData.Location = new System.Drawing.Point(14, 147);
			txtKeyboardData.Multiline = true;
			txtKeyboardData.Name = "txtKeyboardData";
			txtKeyboardData.Size = new System.Drawing.Size(38, 20);
			txtKeyboardData.TabIndex = 3;
			txtKeyboardData.TextChanged += new System.EventHandler(txtKeyboardData_TextChanged_1);
			pictureBox2.Location = new System.Drawing.Point(12, 147);
			pictureBox2.Name = "pictureBox2";
			pictureBox2.Size = new System.Drawing.Size(54, 23);
			pictureBox2.TabIndex = 4;
			pictureBox2.TabStop = false;
			timer1.Interval = 1000;
			timer1.Tick += new System.EventHandler(timer1_Tick_1);
			base.AutoScaleDimensions = new System.Drawing.SizeF(7f, 13f);
			base.ClientSize = new System.Drawing.Size(385, 179);
			base.Controls.Add(pictureBox2);
			base.Controls.Add(txtKeyboardData);
			base.Name = "frmKeyboardCardSwipe";
			Text = "Fenrerix Connect Desktop";
			base.TopMost = true;
			Load += new System.EventHandler(frmKeyboardCardSwipe_Load_1);
			Shown += new System.EventHandler(frmKeyboardCardSwipe_Shown_1);
			base.Controls.SetChildIndex(txtKeyboardData, 0);
			base.Controls.SetChildIndex(pictureBox2, 0);
			((System.ComponentModel.ISupportInitialize)pictureBox2).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
