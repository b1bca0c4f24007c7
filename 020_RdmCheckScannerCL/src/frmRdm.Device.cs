using System;
using RDMCOLib;

namespace RdmCheckScannerCL
{
    public partial class frmRdm
    {
        /// <summary>
        /// The scanner's logical device name.
        /// </summary>
        private const string ScannerDeviceName = "CheckScanner";

        private const int OPOS_SUCCESS = 0;

        /// <summary>
        /// Opens, claims and enables the scanner with data events on, the steps frmRdm_FormClosing
        /// undoes; a scanner that cannot be opened or claimed ends the dialog with Abort, which
        /// CaptureData reports as a device error.
        /// </summary>
        private void frmRdm_Load(object sender, EventArgs e)
        {
            _rdm = new RDMOPOSClass();
            _rdm.DataEvent += _rdm_DataEvent;
            if (_rdm.Open(ScannerDeviceName) != OPOS_SUCCESS || _rdm.ClaimDevice(1000) != OPOS_SUCCESS)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.Abort;
                return;
            }
            _rdm.DeviceEnabled = true;
            _rdm.DataEventEnabled = true;
        }
    }
}
