/*
 * Modal capture form used by RdmCheckScanner, which drives the RDM device through the RDMOPOSClass
 * object _rdm and exposes the scanned numbers as properties. A data event with status 0 copies the
 * account and transit numbers, clears the device queues and closes the form with OK. Cancel in the
 * base form only clears the queues. Closing the form disables and releases the device and ignores
 * any exception, so the close goes ahead.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RDMCOLib;

namespace RdmCheckScannerCL
{
    public partial class frmRdm : VirtualCheckCtrlCL.frmCheckScan
    {
        private System.ComponentModel.IContainer components;

        // rdm device
        private RDMOPOSClass _rdm;

        public string AccountNumber { get; set; }
        public string RoutingNumber { get; set; }
        public string Micr { get; set; }
        public string FrontImage { get; set; }
        public string BackImage { get; set; }

        /// <summary>
        /// Disposes components only on an explicit Dispose, not from a finalizer, and only when it
        /// exists.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmRdm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.ClientSize = new System.Drawing.Size(381, 177);
            this.Name = "frmRdm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmRdm_FormClosing);
            this.Load += new System.EventHandler(this.frmRdm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public frmRdm()
        {
            InitializeComponent();
            Instructions = GlobalMessages.ScanInstructions;
            this.CancelClicked += new VirtualCheckCtrlCL.frmCheckScan.CancelEventHandler(frmRdm_CancelClicked);
        }

        /// <summary>
        /// Turns off data events and then the device before releasing and closing it; any exception
        /// here is swallowed so the form still closes.
        /// </summary>
        private void frmRdm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                _rdm.DataEventEnabled = false;
                _rdm.DeviceEnabled = false;
                _rdm.ReleaseDevice();
                _rdm.Close();
                _rdm.ReleaseDevice();
                _rdm = null;
                this.Dispose();
            }
            catch (Exception)
            {
            }
        }

        //
        // RDMOPOS control events
        //
        #region comlib events

        private void _rdm_DataEvent(int Status)
        {
            // Only status 0 is handled; any other status leaves the form open and waiting.
            switch (Status)
            {
                case 0: // Success
                    AccountNumber = _rdm.AccountNumber;
                    RoutingNumber = _rdm.TransitNumber;
                    _rdm.ClearInput();
                    _rdm.ClearOutput();
                    // RdmCheckScanner.CaptureData reads this OK result to decide whether to take
                    // the numbers.
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                    break;
            }
        }

        #endregion
        #region form events

        private void frmRdm_CancelClicked(object sender, EventArgs e)
        {
            try
            {
                _rdm.ClearInput();
                _rdm.ClearOutput();
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
