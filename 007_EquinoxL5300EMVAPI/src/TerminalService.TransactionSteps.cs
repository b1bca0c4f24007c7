/*
 * Drives one card transaction on the terminal and exchanges tag values with it through FPEHelper
 * commands on the shared `_fpe` handle. ProcessTransaction has the cardholder confirm the amount,
 * writes the transaction tags, and waits for the card read. AnalyzePRETRANSTerminalReponse then
 * records `_lastTransactionPaymentMethod` and throws if the read was rejected.
 * CompleteTerminalTransaction must run after that, because it reads the recorded payment method to
 * report the outcome back to the kernel, collect a signature and end the transaction. Delayed
 * actions share one timer, `_delayedRunTimer`, together with `_timedMethodToExecute`, so only the
 * most recently scheduled action is pending.
 */
using FPEINTERFACELib;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Configuration;
using System.Text;
using TORDALOR.CardPresent.Terminals;
using System.Linq;
using EquinoxL5300EMV.API.Models;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Terminals.Logging;
using System.Timers;


namespace EquinoxL5300EMV.API
{
    public partial class TerminalService : IFullTerminal
    {
        #region Properties
        /// <summary>
        /// Builds one text block: the function name in a banner, FPEHelper's last error log, a
        /// separator, its last transaction log, then a closing banner. For example, "Sale" yields a
        /// first line reading "++++++++++++++++ Sale ERROR LOG BEGINS ...", and every part ends
        /// with CRLF.
        /// </summary>
        private string CreateFPEHelperLog(string sFunctionName)
        {
            string sSignTranErrorLog = $"++++++++++++++++ {sFunctionName} ERROR LOG BEGINS ++++++++++++++++++++++++++++\r\n";
            sSignTranErrorLog += FPEHelper.LastTransactionErrorLog + "\r\n";
            sSignTranErrorLog += "++++++++++++++++ EMV LOG FOR THE ERROR ABOVE ++++++++++++++++++++++++++++\r\n";
            sSignTranErrorLog += FPEHelper.LastTransactionLog + "\r\n";
            sSignTranErrorLog += $"++++++++++++++++ {sFunctionName} END OF ERROR LOG ++++++++++++++++++++++++++++\r\n";
            return sSignTranErrorLog;
        }
        #endregion


        /// <summary>
        /// Reports the host outcome to the terminal in a fixed order: the EQ11 and 8A tag values,
        /// then the CompleteEmv kernel step, then the signature wait, then endtrans. It returns
        /// every response gathered from the CompleteEmv and signature calls. For example, Rejected
        /// with TransactionDeclined sends "01" and "3035", while Accepted sends "00" and "3030".
        /// </summary>
        public List<Dictionary<string, string>> CompleteTerminalTransaction(ProcessedTransactionStatus transStatus, StatusCodes.EMVStatus emvPRETranStatus)
        {
            List<Dictionary<string, string>> retList = new List<Dictionary<string, string>>();

            string acceptedFailedStatus = "";
            string statusDescription = "";

            // A refund is always reported as accepted, whatever transStatus and emvPRETranStatus
            // hold.
            if (_lastTransactionType == TransactionCode.Refund)
            {
                acceptedFailedStatus = "00"; //Online Auth Approved
                statusDescription = "3030";
            }
            else
            {
                if (transStatus == ProcessedTransactionStatus.Accepted)
                {
                    acceptedFailedStatus = "00"; //Online Auth Approved
                    statusDescription = "3030";
                }
                else if (transStatus == ProcessedTransactionStatus.Rejected && emvPRETranStatus == StatusCodes.EMVStatus.OnlineAuthorizationRequiredBadData)
                {
                    acceptedFailedStatus = "01"; //Online Auth Declined
                    statusDescription = "5A33";
                }
                else if (transStatus == ProcessedTransactionStatus.Rejected && emvPRETranStatus == StatusCodes.EMVStatus.TransactionDeclined)
                {
                    acceptedFailedStatus = "01"; //Online Auth Declined
                    statusDescription = "3035";
                }
                else
                {
                    acceptedFailedStatus = "01"; //Online Auth Declined
                    statusDescription = "3035";
                }
            }


            //EQ11: 00 – Accept      01 – Failed
            string setEQ11 = "v\\SV\\VNgc:" + "Emv.Tag.EQ11" + "\\VV" + acceptedFailedStatus;
            // Both tag writes wait with a limit of 10 before the kernel is told to continue, so
            // the kernel sees the outcome values when it runs CompleteEmv.
            FPEHelper.ExecuteAndWaitForResponse(ref _fpe, setEQ11, 10, true);


            //TSYS Requires Sending Emv.Tag.8A
            string authorizationResponseCode = "v\\SV\\VNgc:" + "Emv.Tag.8A" + "\\VV" + statusDescription;
            FPEHelper.ExecuteAndWaitForResponse(ref _fpe, authorizationResponseCode, 10, true);


            //Notify the EMV Kernel
            NameValueCollection vcNV = new NameValueCollection();
            // vcNV holds the name/value pairs passed with the CompleteEmv command. Contact cards
            // always carry Emv.Status 81; only the Emv.Step value below varies with the outcome.
            if (_lastTransactionPaymentMethod == PaymentMethod.EMVContact)
            {
                vcNV.Add("Emv.Status", "81");    //MANDATORY ONLY FOR EMV CONTACT
            }


            // When the transaction errored or the pre-transaction status is UnknownError, the
            // kernel step is skipped entirely, and only the signature check and endtrans run.
            if (transStatus != ProcessedTransactionStatus.Error && emvPRETranStatus != StatusCodes.EMVStatus.UnknownError)
            {
                switch (_lastTransactionPaymentMethod)
                {
                    case PaymentMethod.EMVContact:
                        if (transStatus == ProcessedTransactionStatus.Rejected)
                        {
                            //USER CANCELLED DURING EMV CONTACT TRANSACTION ON THE INSERT/SWIPE SCREEN
                            if (emvPRETranStatus == StatusCodes.EMVStatus.UserCanceled)
                                vcNV.Add("Emv.Step", "CompleteEmv");

                            //CARD REMOVED DURING EMV CONTACT TRANSACTION ON ONLINE AUTH LOOP
                            else if (emvPRETranStatus == StatusCodes.EMVStatus.CardRemoved)
                                vcNV.Add("Emv.Step", "");
                            else    //BADDATA CASE FOR REJECTED CARD WHERE EMV FLOW IS ABORTED AND REMOVE CARD IS SENT
                                vcNV.Add("Emv.Step", "RemoveCard");
                        }
                        else //ACCEPTED CASE
                            vcNV.Add("Emv.Step", "RemoveCard");

                        // The command itself is always CompleteEmv for contact cards; the outcome
                        // changes only the Emv.Step value in vcNV (CompleteEmv, empty or
                        // RemoveCard).
                        retList.AddRange(FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Step" + "\\VVCompleteEmv", vcNV, 0, true));
                        break;
                    // Contactless always passes CompleteEmv, whether the transaction was accepted
                    // or rejected.
                    case PaymentMethod.EMVContactless:
                        vcNV.Add("Emv.Step", "CompleteEmv");
                        retList.AddRange(FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Step" + "\\VVCompleteEmv", vcNV, 0, true));
                        break;
                    // MSD, and MSDContactless (which has no case), send nothing to the kernel.
                    case PaymentMethod.MSD:
                        break;
                }
            }


            //Evaluate signature
            //NO NEED TO setEMVStep at this point, OR EVALUATE Emv.Step, OR WaitForCardToBeRemoved, WHEN WE RESPOND TO TERMINAL ABOUT THE Tag52 RECEIVED AN END TRANSACTION WILL AUTOMATICALLY BE INITIATED
            string sigBoxVariable = FPEHelper.ExecuteAndWaitForOneString(ref _fpe, "v\\GV\\VN" + "varSignatureBoxShown");
            // Only the exact string "1" starts the signature wait; any other value, including an
            // empty one, goes straight to endtrans.
            if (sigBoxVariable == "1")
            {
                SetStatus(TerminalStatusCode.WaitingForInput, DeviceMessages.WaitingforInput);
                // Sends an empty command with a single "sig" entry and no wait limit. Its
                // responses are appended to the list returned to the caller.
                retList.AddRange(FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "", new NameValueCollection() { { "sig", "" } }, 0, true));
            }

            #region EndTransPart
            // endtrans is sent with Execute rather than a wait call. The default form is then
            // scheduled 3 seconds later, so this method returns without waiting for either.
            FPEHelper.Execute(ref _fpe, "v\\SV\\VNgc:endtrans\\VV1");
            DelayedLoadDefaultForm();
            #endregion

            return retList;
        }

        /// <summary>
        /// Confirms the amount, writes the transaction tags, then waits for an insert, swipe or
        /// tap. sTerminalAmount is in cents: it is divided by 100 for display and written unchanged
        /// to 9F02. For example, "1250" shows "$12.50", and "50" shows "$.50" because of the "#.00"
        /// format. It returns the raw card-read responses after they pass analysis.
        /// </summary>
        private List<Dictionary<string, string>> ProcessTransaction(string sTerminalAmount, TransactionCode transactionType)
        {
            string lastFunctionInvoked = "";
            List<Dictionary<string, string>> readCardResponseList = new List<Dictionary<string, string>>();

            try
            {
                FPEHelper.enTerminalDialogButtons res = FPEHelper.enTerminalDialogButtons.Unknown;

                #region Operator is asked to request and wait for confirmation from the cardholder for the Amount
                // With no auxiliary data, the amount prompt is shown. A transaction type other
                // than the three below leaves the prompt empty, but the dialog still appears.
                // Auxiliary data of any type other than TerminalRetryData shows no dialog, so res
                // stays Unknown and the exception below is thrown.
                if (_lastTransactionAuxiliaryData == null)
                {
                    string prompt = "";
                    if (transactionType == TransactionCode.Sale)
                    {
                        prompt = "You will be charged this amount. Continue?";
                    }
                    else if (transactionType == TransactionCode.Refund)
                    {
                        prompt = "You will be credited this amount. Continue?";
                    }
                    else if (transactionType == TransactionCode.Authorization_Only)
                    {
                        prompt = "Process authorization for this amount?";
                    }

                    this.SetStatus(TerminalStatusCode.WaitingForInput, DeviceMessages.WaitingforInput);
                    // SetStatus brackets the dialog: WaitingForInput while the cardholder decides,
                    // then Busy again.
                    res = TerminalFormHelper.ShowYesNoDialog(ref _fpe, prompt, "$" + string.Format("{0:#.00}", (Convert.ToDecimal(sTerminalAmount) / 100)));
                    this.SetStatus(TerminalStatusCode.Busy, DeviceMessages.Processing);
                }
                else if (_lastTransactionAuxiliaryData.GetType() == typeof(TerminalRetryData))
                {
                    TerminalRetryData auxData = (TerminalRetryData)_lastTransactionAuxiliaryData;

                    this.SetStatus(TerminalStatusCode.WaitingForInput, DeviceMessages.WaitingforInput);
                    res = TerminalFormHelper.ShowYesNoDialog(ref _fpe, auxData.TerminalCaption, auxData.TerminalMessage);
                    this.SetStatus(TerminalStatusCode.Busy, DeviceMessages.Processing);
                }
                #endregion
                #region Analyze cardholder's amount confirmation response
                if (res == FPEHelper.enTerminalDialogButtons.NO)
                {
                    TerminalFormHelper.ShowMessage(ref _fpe, DeviceMessages.Canceltrans);
                    // TaskCanceledException lets callers tell a cardholder's refusal apart from
                    // the general Exception thrown for an Unknown result.
                    throw new TaskCanceledException("Customer did not confirm the amount");
                }
                else if (res == FPEHelper.enTerminalDialogButtons.Unknown)
                {
                    throw new Exception("Amount confirmation status came back unknown");
                }
                else
                    TerminalFormHelper.ShowMessage(ref _fpe, DeviceMessages.Processing);
                #endregion


                // Tag 9C is written before the amount tags. Sale and authorization share "00",
                // refunds use "20", and any other transaction type leaves 9C unwritten.
                if (transactionType == TransactionCode.Sale || transactionType == TransactionCode.Authorization_Only)
                {
                    lastFunctionInvoked = "SET_SALE/SET_AUTH";
                    //SET_SALE = 0x00
                    //IT HAS TO BE HERE OTHERWISE No EMV Tags Will be sent
                    FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Tag.9C" + "\\VV" + "00", 10);
                }
                else if (transactionType == TransactionCode.Refund)
                {
                    lastFunctionInvoked = "SET_REFUND";
                    //SET_REFUND = 0x20
                    FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Tag.9C" + "\\VV" + "20", 10);

                    //EQ15: Force Online = 01  Set it back to 00 once the EMV Transaction has ended
                    FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Tag.EQ15" + "\\VV" + "01", 10);
                }

                //SET_CASHBACK = 0.00
                lastFunctionInvoked = "SET_CASHBACK";
                // Cashback (9F03) and floor limit (9F1B) are zero, written as 12 digits. The
                // floor-limit write uses a wait of 3 instead of 10.
                FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Tag.9F03" + "\\VV" + "000000000000", 10);

                //SET_FLOOR_LIMIT = 0.00
                lastFunctionInvoked = "SET_FLOOR_LIMIT";
                List<Dictionary<string, string>> setFloorLimitTagResponseList = FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Tag.9F1B" + "\\VV" + "000000000000", 3, true); ;

                //SET_PRICE = Amount
                lastFunctionInvoked = "SET_PRICE";
                // The amount goes to 9F02 exactly as received, so the caller owns its digit count
                // and padding.
                FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Tag.9F02" + "\\VV" + sTerminalAmount, 10);


                //The Reader interface options supported are Insert, Swipe and Contactless
                lastFunctionInvoked = "INSERT/CONTACT/SWIPE_CARD";
                this.SetStatus(TerminalStatusCode.WaitingForInput, DeviceMessages.WaitingforInput);

                // The card-read wait has a limit of 0. Emv.Step is added twice, and
                // NameValueCollection keeps both values, CLEMV and RemoveCard, under the one key.
                readCardResponseList.AddRange(FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\FNEMV_INSERTCARD",
                    new NameValueCollection() { { "pinstatus", "" }, { "Emv.Step", "CLEMV" }, { "Emv.Step", "RemoveCard" }, { "Track2Data", "" }, { "Emv.Status", "81" } }, 0));

                this.SetStatus(TerminalStatusCode.Busy, DeviceMessages.Processing);
                lastFunctionInvoked = "AnalyzePRETRANSTerminalReponse";
                // This call throws on any rejection, so the list is returned only for accepted
                // reads. It also sets `_lastTransactionPaymentMethod`, which
                // CompleteTerminalTransaction, AddTSYSTags and SetIssuerScript depend on.
                AnalyzePRETRANSTerminalReponse(readCardResponseList);
            }
            catch (Exception ex)
            {
                // The log records the last step name that was reached, so the step that failed is
                // the one after it.
                this._logService.LogError("An error has occurred during Sale transaction. LastKnownGoodStep=" + lastFunctionInvoked);
                throw ex;
            }

            return readCardResponseList;
        }

        #region Asynchronous Responses from the Terminal |PRE-TRANSACTION|
        /// <summary>
        /// Picks the payment method from the first Emv.Step match, checked in order: StartEmv,
        /// CLEMV, CLMSD, otherwise MSD. It then decides rejection either from a Cancel button
        /// response or from the Emv.Status values. It throws on rejection, on a non-numeric status
        /// and on an empty list, so returning normally means the read was accepted.
        /// </summary>
        private void AnalyzePRETRANSTerminalReponse(List<Dictionary<string, string>> allTerminalResponsesList)
        {
            if (allTerminalResponsesList.Count > 0)
            {
                #region Extract Payment Method Value
                if (FPEHelper.SearchListOfDictionaries(allTerminalResponsesList, new Dictionary<string, string>() { { "Emv.Step", "StartEmv" } }).Count > 0)
                {
                    _lastTransactionPaymentMethod = PaymentMethod.EMVContact;
                }
                else if (FPEHelper.SearchListOfDictionaries(allTerminalResponsesList, new Dictionary<string, string>() { { "Emv.Step", "CLEMV" } }).Count > 0)
                {
                    _lastTransactionPaymentMethod = PaymentMethod.EMVContactless;
                }
                else if (FPEHelper.SearchListOfDictionaries(allTerminalResponsesList, new Dictionary<string, string>() { { "Emv.Step", "CLMSD" } }).Count > 0)
                {
                    _lastTransactionPaymentMethod = PaymentMethod.MSDContactless;
                }
                else
                {
                    _lastTransactionPaymentMethod = PaymentMethod.MSD;
                }
                #endregion

                #region Extract Payment Status To figure out why the Pre-Transaction Failed

                int statInt = -1;
                bool isRejected = false;
                StatusCodes.EMVStatus emvStat = StatusCodes.EMVStatus._Unknown;
                // A Cancel button press anywhere in the list overrides every Emv.Status value and
                // rejects as UserCanceled.
                if (FPEHelper.SearchListOfDictionaries(allTerminalResponsesList, new Dictionary<string, string>() { { "buttonPressed", "Cancel" } }).Count > 0)
                {
                    emvStat = StatusCodes.EMVStatus.UserCanceled;
                    isRejected = true;
                }
                else
                {
                    // Each response carrying Emv.Status resets isRejected, so the last status in
                    // the list decides. For example, OnlineAuthorizationRequired followed by an
                    // unlisted code ends up rejected.
                    foreach (var response in allTerminalResponsesList)
                    {
                        if (response.ContainsKey("Emv.Status"))
                        {
                            statInt = -1;
                            if (int.TryParse(response["Emv.Status"], out statInt))
                            {
                                // The integer cast succeeds for any value, including codes with no
                                // named member. Those fail isKnownStatus, and Enum.GetName returns
                                // null for them, which leaves the name empty in the message.
                                emvStat = (StatusCodes.EMVStatus)statInt;
                                isRejected = false;

                                bool isKnownStatus = emvStat == StatusCodes.EMVStatus.TransactionApproved ||
                                                     emvStat == StatusCodes.EMVStatus.TransactionDeclined ||
                                                     emvStat == StatusCodes.EMVStatus.CardApplicationBlocked ||
                                                     emvStat == StatusCodes.EMVStatus.CardBlocked ||
                                                     emvStat == StatusCodes.EMVStatus.Success ||
                                                     emvStat == StatusCodes.EMVStatus.UserCanceled ||
                                                     emvStat == StatusCodes.EMVStatus.OnlineAuthorizationRequired ||
                                                     emvStat == StatusCodes.EMVStatus.FallbackRequired ||
                                                     emvStat == StatusCodes.EMVStatus.NonEmvCard ||
                                                     emvStat == StatusCodes.EMVStatus.NoCandidateNoFallback;

                                // CardRemoved is not in the known list, so it is rejected here
                                // rather than in the branch below. TransactionDeclined, Approved
                                // and the other listed statuses leave isRejected false.
                                if (!isKnownStatus)
                                {
                                    isRejected = true;
                                }
                                //Ignore Fallback request for the DLL and force an MSD transaction
                                else if (emvStat == StatusCodes.EMVStatus.FallbackRequired ||
                                         emvStat == StatusCodes.EMVStatus.NonEmvCard)
                                {
                                    // Fallback and non-EMV cards switch the recorded method to
                                    // MSD, replacing the method chosen from Emv.Step.
                                    _lastTransactionPaymentMethod = PaymentMethod.MSD;
                                    isRejected = false;
                                }
                                else if (emvStat == StatusCodes.EMVStatus.UserCanceled ||
                                         emvStat == StatusCodes.EMVStatus.CardRemoved)
                                {
                                    isRejected = true;
                                }
                            }
                            else
                            {
                                throw new FormatException("Unknown Emv.Status '" + response["Emv.Status"] + "'");
                            }
                        }
                    }
                }

                if (isRejected)
                {
                    string rejMsg = $"Terminal rejected/failed the transaction with Emv.Status code '{(int)emvStat}' - {Enum.GetName(typeof(StatusCodes.EMVStatus), emvStat)}";
                    // Cancel, card removal and decline surface as TaskCanceledException; every
                    // other rejection is a plain Exception.
                    if (emvStat == StatusCodes.EMVStatus.UserCanceled ||
                        emvStat == StatusCodes.EMVStatus.CardRemoved ||
                        emvStat == StatusCodes.EMVStatus.TransactionDeclined)
                        throw new TaskCanceledException(rejMsg);
                    else
                        throw new Exception(rejMsg);
                }

                #endregion
            }
            else
            {
                throw new FormatException("AllTerminalResponsesList.Count is 0");
            }
        }
        #endregion
        

        #region Asynchronous Responses from the Terminal |POST-TRANSACTION|
        /// <summary>
        /// Returns the Emv.Status parsed from the dictionary. An empty dictionary, a missing key or
        /// a non-numeric value gives `_Unknown`. The switch has only empty cases, so it has no
        /// effect on the result.
        /// </summary>
        private StatusCodes.EMVStatus AnalyzePOSTTRANSTerminalReponse(Dictionary<string, string> postTranTerminalResponseDict)
        {
            StatusCodes.EMVStatus finalStat = StatusCodes.EMVStatus._Unknown;
            if (postTranTerminalResponseDict.Count > 0)
            {
                int statInt = -1;
                if (postTranTerminalResponseDict.ContainsKey("Emv.Status") && int.TryParse(postTranTerminalResponseDict["Emv.Status"], out statInt))
                {
                    finalStat = (StatusCodes.EMVStatus)statInt;
                }

                #region Most of this is information captured during POST-TRANSACTION STATE
                switch (_lastTransactionPaymentMethod)
                {
                    case PaymentMethod.EMVContact:
                        break;
                    case PaymentMethod.EMVContactless:
                        break;
                    case PaymentMethod.MSD:
                        break;
                    case PaymentMethod.Unknown:
                        break;
                }
                #endregion
            }
            return finalStat;
        }
        #endregion

        /// <summary>
        /// Reads EMVL2LibVersion, which must have exactly four underscore-separated parts, and
        /// turns the third part into uppercase hex character codes. For example, "A_B_1.2_C" gives
        /// "1.2", then 31, 2e, 32, so the result is "312E32". If the key is missing, "" is
        /// returned.
        /// </summary>
        public string KernelVersionInHEX()
        {
            string ret = "";

            List<Dictionary<string, string>> readValRes = FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\GV\\VNEMVL2LibVersion");
            Dictionary<string, string> readValResDict = FPEHelper.FlattenTerminalResponse(readValRes);

            if (readValResDict.ContainsKey("EMVL2LibVersion"))
            {
                ret = readValResDict["EMVL2LibVersion"] ?? "";

                string[] verArr = ret.Split('_');
                if (verArr.Length == 4)
                {
                    // The "x" format does not pad, so a character whose code is below 0x10 adds a
                    // single hex digit.
                    char[] verArrChar = verArr[2].ToCharArray();

                    StringBuilder vcSB = new StringBuilder();
                    foreach (var ch in verArrChar)
                    {
                        vcSB.Append(((short)ch).ToString("x"));
                    }
                    ret = vcSB.ToString().ToUpper();
                }
                else
                {
                    // A null or differently shaped version string throws here, so callers only
                    // ever receive the converted value or "".
                    throw new ArgumentException("Unexpected kernel version format for '" + ret + "'");
                }
            }

            return ret;
        }






        #region Support methods

        /// <summary>
        /// Gets a value indicating whether this instance is semi integrated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is semi integrated; otherwise, <c>false</c>.
        /// </value>
        public bool IsSemiIntegrated
        {
            get
            {
                // Always false.
                return false;
            }
        }

        /// <summary>
        /// Allows forcing a terminal reset for 'hung' terminals
        /// </summary>
        public void Reset()
        {
            // Nothing happens when the handle is null. Otherwise `_resetCallback` runs after
            // FPEHelper.Reset, so it must be set by then.
            if (_fpe != null)
            {
                this._logService.LogDebug("Reset called");
                FPEHelper.Reset(ref _fpe);

                _resetCallback.Invoke();
            }
        }

        /// <summary>
        /// Pings the EMV terminal and makes sure its EQ07 tag holds the configured default value
        /// </summary>
        /// <returns></returns>
        public bool PingTerminal()
        {
            string ignore = "";
            // The error text is discarded; every failure still reaches the caller as an exception.
            return PingTerminal(out ignore);
        }
        /// <summary>
        /// Reads EQ07 and rewrites it only when it differs from DEFAULT_EQ07_TAG_VALUE, so each
        /// ping also restores that setting. Every failure is rethrown after sErrorMsg is set, so a
        /// normal return always carries true.
        /// </summary>
        public bool PingTerminal(out string sErrorMsg)
        {
            bool success = false;
            sErrorMsg = "";
            try
            {
                this._logService.LogDebug("Pinging terminal ... ");
                string defEq7Val = ConfigHelper.ReadAppSetting("DEFAULT_EQ07_TAG_VALUE");
                // The length check runs before any terminal call, so a bad setting fails without
                // touching the device.
                if (defEq7Val.Length > 4)
                {
                    throw new ArgumentException("DEFAULT_EQ07_TAG_VALUE configuration parameter cannot be longer than 4 characters");
                }
                string currEq7Val = FPEHelper.ExecuteAndWaitForOneString(ref _fpe, "v\\GV\\VN" + "EMV.Tag.EQ07", 10);
                if (currEq7Val != defEq7Val)
                {
                    FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "EMV.Tag.EQ07" + "\\VV" + defEq7Val, 10);
                }
                this._logService.LogDebug("Pinged OK");
                success = true;
            }
            catch (TimeoutException tex)
            {
                sErrorMsg = "Terminal is not responding";
                this._logService.LogError(tex.ToString());
                // Only a timeout moves the terminal status to Error; other exceptions leave the
                // status unchanged.
                this.SetStatus(TerminalStatusCode.Error, DeviceMessages.TerminalNotResponding);
                throw;
            }
            catch (Exception ex)
            {
                sErrorMsg = ex.ToString();
                this._logService.LogError(ex.ToString());
                throw;
            }

            return success;
        }

        /// <summary>
        /// Terminal System Information retrieved most probably at startup
        /// </summary>
        public TerminalInfo TerminalInformation
        {
            get
            {
                // Returns the stored `_terminalInfo` as is; this getter fetches nothing from the
                // terminal.
                return _terminalInfo;
            }
        }



        /// <summary>
        /// Records LoadDefaultForm as the action for the shared timer and starts it 3000 ms out.
        /// Setting Interval on a running System.Timers.Timer restarts the count, so this replaces
        /// any earlier pending action.
        /// </summary>
        private void DelayedLoadDefaultForm()
        {
            _timedMethodToExecute = TimedMethod.LoadDefaultForm;
            _delayedRunTimer.Interval = 3000;
            _delayedRunTimer.Start();
        }
        /// <summary>
        /// Uses the same field and timer with a 100 ms delay, so it competes with
        /// DelayedLoadDefaultForm, and whichever runs later wins.
        /// </summary>
        private void DelayedPingTerminal()
        {
            _timedMethodToExecute = TimedMethod.PingTerminalOnConnect;
            _delayedRunTimer.Interval = 100;
            _delayedRunTimer.Start();
        }




        /// <summary>
        /// Fills in every tag listed in the comma-separated TAGS_REQUIRED_BY_TSYS setting that the
        /// card read did not return, fetching each one from the terminal. Entries are trimmed, so
        /// "9F39, 9F33" yields the keys "Emv.Tag.9F39" and "Emv.Tag.9F33". The dictionary is
        /// changed in place.
        /// </summary>
        private void AddTSYSTags(Dictionary<string, string> _all_PRETRANS_TerminalResponsesFlatList)
        {
            string[] reuquiredTsysTagsArr = ConfigHelper.ReadAppSetting("TAGS_REQUIRED_BY_TSYS").Split(',');
            foreach (string reqTag in reuquiredTsysTagsArr)
            {
                string key = "Emv.Tag." + reqTag.Trim();
                if (!_all_PRETRANS_TerminalResponsesFlatList.Keys.Contains(key))
                {
                    List<Dictionary<string, string>> getValRes = FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\GV\\VN" + key, 10, true);
                    Dictionary<string, string> getValResDict = FPEHelper.FlattenTerminalResponse(getValRes);
                    // If the terminal's reply lacks the requested key, this indexer throws
                    // KeyNotFoundException.
                    _all_PRETRANS_TerminalResponsesFlatList.Add(key, getValResDict[key]);
                }
            }

            // 9F39 is overwritten only for contact ("05") and contactless ("07"); other payment
            // methods keep the value the terminal returned.
            if (_all_PRETRANS_TerminalResponsesFlatList.ContainsKey("Emv.Tag.9F39"))
            {
                if (_lastTransactionPaymentMethod == PaymentMethod.EMVContact)
                {
                    _all_PRETRANS_TerminalResponsesFlatList["Emv.Tag.9F39"] = "05";
                }
                else if (_lastTransactionPaymentMethod == PaymentMethod.EMVContactless)
                {
                    _all_PRETRANS_TerminalResponsesFlatList["Emv.Tag.9F39"] = "07";
                }
            }
        }

        /// <summary>
        /// Converts tags 71, 72 and 91 from the gateway response into one EQ12 value, in that
        /// order, and writes it to the terminal. Tag 91 is then also written on its own. It returns
        /// true whenever the response and its tag set exist, even if nothing was written, and the
        /// ref argument is never reassigned.
        /// </summary>
        private bool SetIssuerScript(ref IGatewayResponse tsysResponse)
        {
            bool ret = false;
            if (tsysResponse != null && tsysResponse.EmvTags != null)
            {
                string issuerScript = "";
                string[] issuerScriptTagsArr = null;

                //Tags For Contact
                issuerScriptTagsArr = new string[] { "71", "72", "91" };

                bool hasTag71Or72 = false;
                bool hasTag91 = false;
                bool dontSetTag91 = false;
                foreach (string tag in issuerScriptTagsArr)
                {
                    // Tags that are missing or have an empty value are skipped, so an all-empty
                    // response leaves issuerScript "" and nothing is written.
                    if (tsysResponse.EmvTags.ContainsKey(tag) && tsysResponse.EmvTags[tag] != "")
                    {
                        issuerScript += FPEHelper.IssuerScriptTOEQ12Format(tag, tsysResponse.EmvTags[tag]);
                        if (tag == "71" || tag == "72")
                            hasTag71Or72 = true;
                        if (tag == "91")
                            hasTag91 = true;
                    }
                }
                //Don't send Tag-91 only
                if (_lastTransactionPaymentMethod == PaymentMethod.EMVContactless &&        //This is only for contactless card cases
                    !hasTag71Or72 &&
                    hasTag91)
                {
                    dontSetTag91 = true;
                    this._logService.LogDebug("DontSetTag91AsTag71And72Missing flag is True");
                }

                if (issuerScript != "" && !dontSetTag91)
                {
                    this._logService.LogDebug("Setting EQ12");
                    //Set the EQ12 Tag for successful scripts - EMV
                    FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Tag.EQ12" + "\\VV" + issuerScript);

                    if (hasTag91)
                    {
                        //WE NEED TO MAKE SURE WE SEND Emv.Tag.91 (This is normally sent with STEP2/COMPLETEMV, but for CT (EMV), TRANS ENDS ON STEP1
                        this._logService.LogDebug("Setting Tag91");
                        FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:" + "Emv.Tag.91" + "\\VV" + tsysResponse.EmvTags["91"]);
                    }
                }
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// GateWay Ping
        /// </summary>
        private bool PingGateway()
        {
            try
            {
                // Returns true if the status address can be opened for reading. Any exception,
                // such as no network or an HTTP error, yields false.
                using (var client = new System.Net.WebClient())
                using (client.OpenRead("http://www.gateway.example/status"))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion





        #region Hidden Members
        /// <summary>
        /// Because a static property can only return a static field, `_fpe` is shared by every
        /// TerminalService instance.
        /// </summary>
        public static CoFPESO FPE { get { return _fpe; } }
        #endregion

    }
}
