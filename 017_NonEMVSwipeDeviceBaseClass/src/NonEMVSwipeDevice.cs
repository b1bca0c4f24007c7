/*
 * Collects swiped card data through a modal keyboard-input dialog instead of talking to reader
 * hardware. CaptureData opens frmKeyboardCardSwipe with the merchant ID and event log and turns
 * the dialog result into a return code: 0 for success, 1 for cancel or abort, 2 for an invalid
 * read. A successful read stores the trimmed text in EncryptedCardData and in the CAPIFactory
 * transaction data, then passes the result to the virtual SwipeDeviceCheck so subclasses can
 * reject it. EventLog must be set before CaptureData, because every path, including the exception
 * handler, writes to it.
 */
using System;
using CreditCardCtrlCL;
using System.Windows.Forms;
using CommonCL;
using CAPIFactoryProject;

namespace NonEMVSwipeDeviceBaseClass
{
    public class NonEMVSwipeDevice : ICreditCardDevice, IP2PEDevice
    {
        private string _message;
        private string _cardnumber;
        private string _expdate;
        private string _name;
        private IEventLog _eventLog;

        public string StreetNumber { get; set; }
        public string Zipcode { get; set; }
        public string CardholderName { get { return _name; } }
        public string MerchantID { get; set; }
        public string EncryptedCardData { get; set; }
        public string CardNumber { get { return _cardnumber; } }
        public string Data { get; set; }
        public virtual string DeviceID { get; private set; }
        /// <summary>
        /// Virtual so each subclass can report its own name instead of the base class name.
        /// </summary>
        public virtual string DeviceName
        {
            get
            {
                return "NonEMVSwipeDeviceBaseClass";
            }
        }

        public IEventLog EventLog
        {
            set { _eventLog = value; }
        }
        public string ExpirationDate { get { return _expdate; } }
        public string Message { get { return _message; } set { _message = value; } }
        public string TerminalDLLPath { get; set; }

        /// <summary>
        /// This device has no terminal response object, so callers always get null.
        /// </summary>
        public object TerminalResponse
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Hook around capture that does nothing and reports success with 0, as does
        /// BeforeCaptureData.
        /// </summary>
        public int AfterCaptureData(ref string args)
        {
            return 0;
        }

        public int BeforeCaptureData(string args)
        {
            return 0;
        }

        /// <summary>
        /// Cancellation is not supported here; a read can only be ended from the dialog itself.
        /// </summary>
        public int Cancel()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Example: a swipe that types "ABC" plus Enter gives KeyboardData "ABC", sets ret to 0 and
        /// then runs SwipeDeviceCheck; an empty box, an unexpected dialog result or an exception
        /// gives 2 through InvalidSwipe.
        /// </summary>
        public int CaptureData(string args)
        {
            int ret = 1;
            try
            {
                _eventLog.WriteEntry("Getting card data");
                using (frmKeyboardCardSwipe form = new frmKeyboardCardSwipe())
                {
                    form.MerchantID = MerchantID;
                    form.EventLog = _eventLog;
                    switch (form.ShowDialog())
                    {
                        case DialogResult.OK:
                            // KeyboardData trims the text box content; an empty string is
                            // rejected here as well.
                            if (string.IsNullOrEmpty(form.KeyboardData))
                            {                                
                                ret = InvalidSwipe("Data returned is null");
                                break;
                            }

                            ret = 0;
                            EncryptedCardData = form.KeyboardData;
                            // Also written to the shared CAPIFactory transaction data, so later
                            // transaction steps read the same value.
                            CAPIFactory.CAPIInstance.transactionData.EncryptedData = form.KeyboardData;
                            _eventLog.WriteEntry("Decrypted card data");
                            break;
                        case DialogResult.Cancel:
                            _eventLog.WriteEntry("User cancelled card read");
                            ret = 1;
                            break;
                        // The form closes with Abort when its text-changed handler throws.
                        case DialogResult.Abort:
                            _eventLog.WriteEntry("Exception occred in the swipe");
                            ret = 1;
                            break;
                        default:
                            ret = InvalidSwipe("The card read returned neither OK or cancel");
                            break;
                    }

                }

                // Only successful reads go through the subclass check, and it may replace the
                // return code.
                if (ret == 0)
                {
                    ret = SwipeDeviceCheck(ret);
                }

            }
            catch (Exception e)
            {
                // Logs only whether card data is present, never the data itself.
                _eventLog.WriteEntry("Encrypted data is :" + (string.IsNullOrEmpty(EncryptedCardData) ? "empty" : "present"));
                _eventLog.WriteEntry(e.ToString());
                ret = InvalidSwipe("There was an exception while capturing card data");
            }

            return ret;
        }

        /// <summary>
        /// Sets the user-facing Message to the invalid-swipe text and returns 2, the code
        /// CaptureData uses for a bad read.
        /// </summary>
        private int InvalidSwipe(string Information)
        {
            _message = CardRead.InvalidSwipe;
            _eventLog.WriteEntry("Invalid swipe. " + Information);
            return 2;
        }

        public int Connect()
        {
            return 0;
        }

        public int Disconnect()
        {
            return 0;
        }

        public int TerminalCapture(string reqXml, out string respXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing and reports success with an empty response.
        /// </summary>
        public int TerminalOperation(string reqXml, out string respXml)
        {           
            respXml = "";
            return 0;
        }

        public int TerminalVoid(string reqXml, out string respXml)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The default returns the code unchanged; an override can fail a read by returning a
        /// non-zero code.
        /// </summary>
        public virtual int SwipeDeviceCheck(int ret)
        {
            return ret;
        }

        /// <summary>
        /// Delegates to the virtual method so subclasses decide; the base version accepts any
        /// input, including null or empty.
        /// </summary>
        public bool IsDataValidForVault(string EncryptedCardData)
        {
            return IsDataValidForVaultChild(EncryptedCardData);
        }
        public virtual bool IsDataValidForVaultChild(string EncryptedCardData)
        {
            return true;
        }
    }
}
