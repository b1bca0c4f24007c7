/*
 * Shows the keyboard-emulator swipe dialog centred over the calling form, waits for it to close,
 * and maps its DialogResult to a status code: 0 when text was captured, 1 on cancel or abort, 2 on
 * an empty read, an unexpected result or an exception. Captured text is stored both in
 * EncryptedSwipeData and in CAPIFactory.CAPIInstance.transactionData.EncryptedData.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using CommonCL;
using CAPIFactoryProject;


namespace KeyBoardEmulatorDeviceCL
{
    public class DataReader
    {
        public DataReader(IEventLog Log)
        {
            EventLog = Log;
        }
        public IEventLog EventLog { get; set; } 
        public string EncryptedSwipeData { get; set; } = null;

        public int CaptureData(string Instructions, System.Drawing.Point CallingFormLocation, System.Drawing.Size CallingFormSize)
        {
            // Starts at 1, but every switch branch and the catch block overwrite it before it is
            // returned.
            int retValue = 1;

            try
            {
                EventLog.WriteEntry("Getting card data");
                using (frmKeyboardCardSwipe frm = new frmKeyboardCardSwipe(Instructions, EventLog))
                {
                    frm.StartPosition = FormStartPosition.Manual;
                    // Centres the dialog on the caller. For example, a caller at X=100 that is 800
                    // wide and a dialog 400 wide give X = 100 + (800 - 400) / 2 = 300. A dialog
                    // larger than the caller gets a negative offset and sits left of or above it.
                    frm.Location = new Point
                    {
                        X = CallingFormLocation.X + (CallingFormSize.Width - frm.Width) / 2,
                        Y = CallingFormLocation.Y + (CallingFormSize.Height - frm.Height) / 2
                    };

                    // ShowDialog blocks until the form closes itself; the form sets OK on its own
                    // once the typed input stops growing.
                    switch (frm.ShowDialog())
                    {
                        case DialogResult.OK:
                        {
                            // KeyboardData trims the text box contents; an empty swipe is
                            // rejected here as well.
                            if (string.IsNullOrEmpty(frm.KeyboardData))
                            {
                                retValue = InvalidCardRead("Data returned from card read is null");
                            }
                            else
                            {
                                retValue = 0;
                                this.EncryptedSwipeData = frm.KeyboardData;
                                // Both destinations receive the same trimmed text from the
                                // dialog's text box.
                                CAPIFactory.CAPIInstance.transactionData.EncryptedData = frm.KeyboardData;
                                EventLog.WriteEntry("Decrypted card data");
                            }

                            break;
                        }
                        case DialogResult.Cancel:
                        {
                            EventLog.WriteEntry("User canceled card read");
                            retValue = 1;
                            break;
                        }
                        case DialogResult.Abort:
                        {
                            EventLog.WriteEntry("Exception occred in card read");
                            retValue = 1;
                            break;
                        }
                        default:
                        {
                            retValue = InvalidCardRead("The keyboard read returned neither read or cancel or abort");
                            break;
                        }
                    }
                } // using
            }
            catch (Exception ex)
            {
                // The full exception is logged first, so an exception produces two log entries:
                // this one and the generic invalid-read message.
                EventLog.WriteEntry(ex.ToString());
                retValue = InvalidCardRead("There was an exception during the card read");
            }

            return retValue;
        }

        /// <summary>
        /// Logs the reason with an "Invalid card read." prefix and always returns status 2.
        /// </summary>
        private int InvalidCardRead(string Information)
        {
            EventLog.WriteEntry("Invalid card read. " + Information);

            return 2;
        }
    }
}
