/*
 * Runs a check-capture step: CaptureData shows an frmRdm dialog modally. When the dialog closes
 * with OK, it keeps the form's account and routing numbers for the AccountNumber and RoutingNumber
 * properties, but only if both pass IsNumerical. Otherwise it reports a failure through Message.
 * BeforeCaptureData and AfterCaptureData return 0 and change nothing, so calling them around
 * CaptureData has no effect.
 */
using System;
using VirtualCheckCtrlCL;

namespace RdmCheckScannerCL
{
    /// <summary>
    /// RDM check scanner driver
    /// </summary>
    public class RdmCheckScanner : IVirtualCheckDevice
    {
        /// <summary>
        /// Only the failure paths of CaptureData write this, so after a successful call it still
        /// holds the text of any earlier failure.
        /// </summary>
        private string _message;
        private string _data;
        private string _accountNumber;
        private string _routingNumber;
        private bool _logging;
        private string _expdate;
        private string _logdata;

        public RdmCheckScanner()
        {
        }

        #region Interface Members

        public string DeviceID
        {
            get { return "3"; }
        }

        public string DeviceName
        {
            get { return GlobalMessages.DeviceName; }
        }

        public string Data
        {
            get { return _data; }
        }

        public string AccountNumber
        {
            get { return _accountNumber; }
        }

        public string RoutingNumber
        {
            get { return _routingNumber; }
        }

        public bool EnableLogging
        {
            set {  _logging = value; }
        }

        public string LogData
        {
            get { return _logdata; }
        }

        public string Message
        {
            get { return _message; }
        }

        public int BeforeCaptureData(string args)
        {
            // Opportunity to modify data before doing any real work with scanner
            return 0;
        }

        public int AfterCaptureData(ref string args)
        {
            // Opportunity to modify data after the scanner's work is done
            return 0;
        }

        /// <summary>
        /// Starts at 1 and lets the dialog result decide; e.g. OK with routing 021000021 and
        /// account 12345 gives 0, while account 12-34 fails IsNumerical, sets InvalidScan and gives
        /// 2.
        /// </summary>
        public int CaptureData(string args)
        {
            // Return values:
            // 0 - success, continue with image processing
            // 1 - cancelled
            // 2 - failed, stop with image processing
            int returnValue = 1;
            // The using block disposes the form after the dialog has returned and its numbers have
            // been copied.
            using (frmRdm frm = new frmRdm())
            {
                try
                {
                    switch (frm.ShowDialog())
                    {
                        case System.Windows.Forms.DialogResult.OK:
                            _accountNumber = frm.AccountNumber;
                            _routingNumber = frm.RoutingNumber;
                            if (this.IsNumerical(_routingNumber) && this.IsNumerical(_accountNumber))
                                returnValue = 0;
                            else
                            {
                                _message = GlobalMessages.InvalidScan;
                                returnValue = 2;
                            }
                            break;
                        case System.Windows.Forms.DialogResult.Cancel:
                            returnValue = 1;
                            break;
                        // Any dialog result other than OK or Cancel counts as a device failure.
                        default:
                            _message = GlobalMessages.DeviceError;
                            returnValue = 2;
                            break;
                    }
                }
                catch (Exception)
                {
                    // An exception while showing the dialog or reading the form is also reported
                    // as a device failure instead of reaching the caller.
                    _message = GlobalMessages.DeviceError;
                    returnValue = 2;
                }
            }
            return returnValue;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Null fails, but an empty string passes because the loop never runs; Char.IsNumber also
        /// accepts Unicode numeric characters other than 0 to 9.
        /// </summary>
        private bool IsNumerical(string s)
        {
            if (s == null)
                return false;
            
            foreach (char c in s)
                if (!Char.IsNumber(c))
                    return false;

            return true;
        }

        #endregion
    }
 }
