using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;

namespace EquinoxL5300EMV.API {
    public static partial class FPEHelper {

        /// <summary>
        /// Serializes fpe_ReceivedData with the waiting command, so a reply that met the stop
        /// condition is in the list before the command returns it.
        /// </summary>
        private static readonly object _receivedDataLock = new object();

        /// <summary>
        /// Sends one command and collects every terminal reply (one dictionary each) until a reply
        /// meets a stop condition in fpe_ReceivedData: a tag of tagNameValueDictToReturnOn with its
        /// value ("" any value, "*" any non-empty value), or a Cancel button. With no stop
        /// conditions they are taken from the command (the variable it sets or gets). An empty
        /// command sends nothing and only waits; bNoWait sends and returns at once. A timeout of 0
        /// waits without limit; otherwise TimeoutException is thrown, carrying the last reply that
        /// could not be parsed (e.g. a terminal error when bIgnoreTerminalError is false).
        /// One command runs at a time.
        /// </summary>
        public static List<Dictionary<String, String>> ExecuteTerminalCommand(ref FPEINTERFACELib.CoFPESO fpe, String sCommand, NameValueCollection tagNameValueDictToReturnOn, bool bNoWait, Int32 iTimeoutInSec, bool bIgnoreTerminalError) {
            lock (_objLock) {
                if (sCommand != "") {
                    FPEHelper._sLastCommand = sCommand;
                }
                FPEHelper._bIgnoreTerminalError = bIgnoreTerminalError;
                // The EMV status and card read failure seen in replies belong to one command.
                FPEHelper._lastEMVStatus = StatusCodes.EMVStatus._Unknown;
                FPEHelper._bCardReadFailureDetected = false;
                FPEHelper._lastFPEException = null;
                FPEHelper._bTagNameToReturnOnFound = false;
                FPEHelper._lastCommandALLResponsesList = new List<Dictionary<String, String>>();
                if ((tagNameValueDictToReturnOn == null || tagNameValueDictToReturnOn.Count == 0) && sCommand != "" && !bNoWait) {
                    tagNameValueDictToReturnOn = GetTagNameAndValueToReturnOnFromCommand(sCommand);
                }
                FPEHelper._tagNameValueDictToReturnOn = tagNameValueDictToReturnOn;

                FPEINTERFACELib.CoFPESO terminal = fpe;
                Action<String> receivedData = sData => { lock (_receivedDataLock) { fpe_ReceivedData(sData); } };
                terminal.ReceivedData += receivedData;
                try {
                    if (sCommand != "") {
                        FPEHelper.LastTransactionLog += "COMMAND: " + LogHelper.FormatTransactionLogData(sCommand) + "\r\n\r\n";
                        if (OnTerminalCommand != null) OnTerminalCommand(sCommand);
                        terminal.SendData(sCommand, 1, 1, 1);
                    }
                    DateTime deadline = DateTime.Now.AddSeconds(iTimeoutInSec);
                    while (!bNoWait && !FPEHelper._bTagNameToReturnOnFound) {
                        if (iTimeoutInSec > 0 && DateTime.Now >= deadline) {
                            throw CastExceptionTo<TimeoutException>("The terminal did not answer '" + sCommand + "' within " + iTimeoutInSec + " s", FPEHelper._lastFPEException);
                        }
                        Thread.Sleep(10);
                    }
                    lock (_receivedDataLock) {
                        return new List<Dictionary<String, String>>(FPEHelper._lastCommandALLResponsesList);
                    }
                }
                finally {
                    terminal.ReceivedData -= receivedData;
                }
            }
        }
    }
}
