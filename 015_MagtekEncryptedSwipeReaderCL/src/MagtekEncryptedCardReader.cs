/*
 * Adapts a keyboard-style card swipe to the CreditCardCtrlCL.ICreditCardDevice contract.
 * CaptureData opens frmKeyboardCardSwipe modally and takes the text it captured. It parses that
 * text with CreditCardCtrlCL.TrackData.TryParse and stores the name, card number and expiry in
 * fields that the read-only properties return afterwards, or sets Message on failure. The connect,
 * disconnect, cancel and before/after hooks report Success without doing any work. The terminal
 * methods return 0 with either the request echoed or an empty response, so callers should read the
 * card properties only after CaptureData returns Success.
 */
using System;
using CommonCL;

namespace MagtekEncryptedSwipeReaderCL
{
    public class MagtekEncryptedCardReader : CreditCardCtrlCL.ICreditCardDevice
    {
        string _message;
        string _data;
        string _cardnumber;
        bool _logging = false;
        string _expdate;
        string _logdata;
        string _name;
        /// <summary>
        /// Only ever assigned, through the write-only EventLog property.
        /// </summary>
        IEventLog _eventLog;
        
        public MagtekEncryptedCardReader()
        {
        }

        /// <summary>
        /// Returns the request unchanged as the response along with 0, without touching any device;
        /// TerminalCapture behaves the same way.
        /// </summary>
        public int TerminalVoid(string reqXml, out string respXml)
        {
            respXml = reqXml;
            return 0;
        }

        public int TerminalCapture(string reqXml, out string respXml)
        {
            respXml = reqXml;
            return 0;
        }

        public string DeviceID
        {
            get { return "0"; }
        }

        public string DeviceName
        {
            get { return GlobalMessages.DeviceName; }
        }

        public string Data
        {
            get { return _data; }
        }

        public string CardNumber
        {
            get { return _cardnumber; }
        }

        public string ExpirationDate
        {
            get { return _expdate; }
        }

        public string CardholderName
        {
            get { return _name; }
        }

        public string Message
        {
            get { return _message; }
        }

        public int BeforeCaptureData(string args)
        {
            return (int)CreditCardCtrlCL.eCreditCardResponse.Success;
        }

        public int AfterCaptureData(ref string args)
        {
            return (int)CreditCardCtrlCL.eCreditCardResponse.Success;
        }

        /// <summary>
        /// Returns an eCreditCardResponse value cast to int. It is Success when the form closes
        /// with OK and the text parses, and UserCanceled on Cancel. It is Failed when the text is
        /// null or unparsable, or when the dialog ends with any result other than OK or Cancel.
        /// Values from an earlier capture are not cleared when a later one fails, and Message is
        /// not reset on success.
        /// </summary>
        public int CaptureData(String args)
        {
            int rc = (int)CreditCardCtrlCL.eCreditCardResponse.UserCanceled;

            using (frmKeyboardCardSwipe cs = new frmKeyboardCardSwipe())
            {
                var dr = cs.ShowDialog();

                switch (dr)
                {
                    case System.Windows.Forms.DialogResult.OK:
                        // Read inside the using block while the form still exists; the text still
                        // holds the line break that closed the form.
                        _data = cs.KeyboardData;
                        if (_data == null)
                        {
                            _message = GlobalMessages.InvalidSwipe;
                            rc = (int)CreditCardCtrlCL.eCreditCardResponse.Failed;
                            break;
                        }

                        CreditCardCtrlCL.TrackData tdata;
                        if (CreditCardCtrlCL.TrackData.TryParse(_data, out tdata))
                        {
                            _name = tdata.Name;
                            _cardnumber = tdata.CardNumber;
                            _expdate = tdata.ExpirationDate;
                            rc = (int)CreditCardCtrlCL.eCreditCardResponse.Success;
                        }
                        else
                        {
                            _message = GlobalMessages.InvalidSwipe;
                            rc = (int)CreditCardCtrlCL.eCreditCardResponse.Failed;
                        }
                        break;
                    case System.Windows.Forms.DialogResult.Cancel:
                        rc = (int)CreditCardCtrlCL.eCreditCardResponse.UserCanceled;
                        break;
                    default:
                        rc = (int)CreditCardCtrlCL.eCreditCardResponse.Failed;
                        break;
                }
            }
            return rc;
        }


        /// <summary>
        /// Splits raw swipe text into name, card number and four-digit expiry, and s must not be
        /// null. It tries a segment starting at "%B" first, then one starting at ';', each ending
        /// before '?'. For "%B1234^AB^2512?" the segment is "%B1234^AB^2512", the number is "1234"
        /// (after "%B" up to the first '^'), the name is "AB", and exp "2512" is reordered to
        /// "1225". Fewer than four characters after the expiry separator make Substring throw.
        /// </summary>
        bool TryParseTrackData(string s, out string name, out string cardnumber, out string exp)
        {
            int start;
            int end;
            if ((start = s.IndexOf("%B")) > -1)
            {
                // track 1 data follows
                if ((end = s.IndexOf('?', start + 1)) > -1)
                {
                    s = s.Substring(start, end - start);
                    if ((start = s.IndexOf('^', start)) > -1)
                    {
                        cardnumber = s.Substring(2, start - 2);
                        if ((end = s.IndexOf('^', start + 1)) > -1)
                        {
                            name = s.Substring(start + 1, end - (start + 1));
                            exp = s.Substring(end + 1, 4);
                            exp = exp.Substring(2, 2) + exp.Substring(0, 2);
                            return true;
                        }
                    }
                }
            }
            if ((start = s.IndexOf(';')) > -1)
            {
                // track 2 data follows
                if ((end = s.IndexOf('?', start + 1)) > -1)
                {
                    s = s.Substring(start, end - start);
                    if ((start = s.IndexOf('=')) > -1)
                    {
                        // This segment has no name field, so a fixed label is returned instead;
                        // for ";1234=2512?" the number is "1234" and exp becomes "1225".
                        name = "TRACK 2";
                        cardnumber = s.Substring(1, start - 1);
                        exp = s.Substring(start + 1, 4);
                        exp = exp.Substring(2, 2) + exp.Substring(0, 2);
                        return true;
                    }
                }
            }
            // Neither segment matched, so all outputs are null and callers must check the return
            // value.
            name = null;
            cardnumber = null;
            exp = null;
            return false;
        }

        public int Cancel()
        {
            return (int)CreditCardCtrlCL.eCreditCardResponse.Success;
        }

        public int Connect()
        {
            return (int)CreditCardCtrlCL.eCreditCardResponse.Success;
        }

        public int Disconnect()
        {
            return (int)CreditCardCtrlCL.eCreditCardResponse.Success;
        }

        public IEventLog EventLog
        {
            set
            {
                this._eventLog = value;
            }
        }

        public int TerminalOperation(string reqXml, out string respXml)
        {
            respXml = "";
            return 0;
        }

        public Object TerminalResponse
        {
            get { return null; }
        }

        public string TerminalDLLPath { get; set; }
    }
}
