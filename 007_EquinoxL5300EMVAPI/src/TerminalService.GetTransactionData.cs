/*
 * Turns a sale, pre-authorization or credit request into card data read from the terminal, and
 * reports the outcome through a task that is already settled by the time it is returned.
 * GetTransactionDataAsync runs synchronously: it checks terminal readiness, calls
 * ProcessTransaction, possibly more than once on a retry, and flattens the terminal's replies into
 * one key/value list. That list then drives everything else: the decline check, the MSD, fallback
 * or EMV branches, and the tag, track and PIN data copied into the result. The last transaction
 * type, auxiliary data and payment method are shared through instance fields that
 * ProcessTransaction and the later branches read. Every exception goes to one handler, which maps
 * its exact type to a result, a cancellation or a fault, then logs and closes the transaction on
 * the terminal.
 */
using EquinoxL5300EMV.API.Models;
using Microsoft.CSharp.RuntimeBinder;
using TORDALOR.CardPresent.Terminals;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EquinoxL5300EMV.API
{
    public partial class TerminalService : TORDALOR.CardPresent.Terminals.IFullTerminal
    {
        #region Transaction

        /// <summary>
        /// Nothing here is awaited, so the whole exchange, including any 5-second sleep and user
        /// prompts on the terminal, runs on the caller's thread. The returned task is normally
        /// already completed.
        /// </summary>
        public Task<TORDALOR.CardPresent.Terminals.ITransactionDataResponse> GetTransactionDataAsync(decimal totalAmount, decimal? tipAmount, TORDALOR.CardPresent.Terminals.TransactionCode transactionType, object auxiliaryData = null)
        {
            // The type and auxiliary data are kept in fields because the retry check and the
            // decline check below read the fields, not the parameters.
            _lastTransactionType = transactionType;
            _lastTransactionAuxiliaryData = auxiliaryData;
            // Reset so an earlier swipe's Credit/Debit choice can't carry into this transaction;
            // it is set again only when an MSD swipe shows the selection dialog.
            _lastMSDTransactionType = FPEHelper.enTerminalCreditDebitButtons.Unknown;
            var transactionEMVStatus = StatusCodes.EMVStatus._Unknown;
            var response = new TaskCompletionSource<TORDALOR.CardPresent.Terminals.ITransactionDataResponse>();
            // Declared dynamic because it holds either a TerminalResponse (decline path) or a
            // TransactionData (approval path), and both are filled through the same property names
            // that are resolved at run time. The catch block hands back whatever it holds at that
            // moment.
            dynamic transactionDataToReturn = null;
            // Cleared first so the breadcrumbs written to the error log on failure describe only
            // this call.
            FPEHelper.fpe_ReceivedData_LastTransactionBreadCrumbs.Clear();
            // The delayed-run timer is stopped before the terminal is used, so it can't start
            // other work during the transaction.
            if (_delayedRunTimer != null)
            {
                _delayedRunTimer.Stop();
            }
            try
            {
                try
                {
                    // These three checks throw TaskCanceledException, not a general error, so the
                    // handler below cancels the task instead of faulting it. For NotInitialized
                    // the handler skips the terminal screens and only calls TrySetCanceled.
                    if (_terminalStatus.StatusCode == TORDALOR.CardPresent.Terminals.TerminalStatusCode.NotInitialized)
                    {
                        SetStatus(TerminalStatusCode.Error, DeviceMessages.NotConnected);
                        throw new TaskCanceledException("Terminal is not connected");
                    }
                    else if (_terminalStatus.StatusCode != TORDALOR.CardPresent.Terminals.TerminalStatusCode.Ready)
                    {
                        SetStatus(TerminalStatusCode.Error, DeviceMessages.NotReady + "(" + _terminalStatus.StatusCode + ")");
                        throw new TaskCanceledException("Terminal is not ready. (" + _terminalStatus.StatusCode + ")");
                    }
                    else if (_fpe == null)
                    {
                        SetStatus(TerminalStatusCode.Error, DeviceMessages.Notinitalized);
                        throw new TaskCanceledException("FPE is not initialized");
                    }

                    // Sent before the amount check, so the terminal gets this command even for a
                    // zero or negative amount that is then rejected.
                    FPEHelper.ExecuteAndWaitForResponse(ref _fpe, "v\\SV\\VNgc:begintrans\\VV1", 10);
                    _logService.LogDebug("========================================================================================================");
                    _logService.LogDebug("................... BEFORE_TRAN started ................... ");
                    //This clears some values and sets others before a transactions
                    FPEHelper.LastTransactionLog = ""; //This static property can be used to log FPE traffic
                    FPEHelper.LastTransactionErrorLog = ""; //This static property can be used to log the FPE traffic in case of an error/exception
                    // Nulled so that a failure before the flattening below can't leave the
                    // previous transaction's replies in the shared list.
                    _all_PRETRANS_TerminalResponsesFlatList = null;
                    SetStatus(TerminalStatusCode.InUse, DeviceMessages.StartTrans);
                    if (totalAmount <= 0)
                    {
                        // This ArgumentException is not one of the special-cased types, so it ends
                        // in the frmError form and a faulted task.
                        throw new ArgumentException("Amount is not set");
                    }
                    if (_terminalInfo == null)
                    {
                        // Fetched once and cached; the serial number copied into the result later
                        // reads from it.
                        GetTerminalInfo();
                    }
                    //If we already have this info in memory, no need to retrieve it again
                    var all_PROTRAN_TerminalResponses = new List<Dictionary<string, string>>();
                    // The terminal amount is left-padded to 12 digits. For example, if the
                    // conversion yields "1250", the string sent is "000000001250". The same padded
                    // string is converted back for the result amount.
                    var amtTotalAmount = FPEHelper.DecimalToTerminalAmount(totalAmount).PadLeft(12, '0');
                    // Nothing in this method sets the payment method after this reset, so the MSD,
                    // EMV and fallback branches below depend on it being updated while
                    // ProcessTransaction runs.
                    _lastTransactionPaymentMethod = PaymentMethod.Unknown;

                    TerminalRetryData retryData = null;
                    bool retryTransaction;
                    do
                    {
                        // Cleared on each pass; only the OnlineAuthorizationRequired retry case
                        // below sets it again to repeat ProcessTransaction.
                        retryTransaction = false;

                        #region Transaction Command Selection

                        // Only Payment, PreAuthorization and Credit are handled; any other code
                        // throws NotSupportedException, which ends in a faulted task.
                        switch (transactionType)
                        {
                            case TransactionCode.Payment:
                            case TransactionCode.PreAuthorization:
                            case TransactionCode.Credit:
                                {
                                    all_PROTRAN_TerminalResponses = ProcessTransaction(amtTotalAmount, transactionType);
                                    break;
                                }
                            default:
                                {
                                    throw new NotSupportedException("Transaction type " + Enum.GetName(typeof(TransactionCode), transactionType) + " (" + (int)transactionType + ") not supported");
                                }
                        }

                        #endregion

                        // Each pass replaces the shared flat list, so after a retry only the last
                        // attempt's replies remain.
                        _all_PRETRANS_TerminalResponsesFlatList = FPEHelper.FlattenTerminalResponse(all_PROTRAN_TerminalResponses);

                        #region Handling Transaction Status

                        // When "Emv.Status" is missing, the status stays _Unknown without
                        // throwing. Only a present key that maps to _Unknown stops the
                        // transaction.
                        var transStatusInt = -1;
                        if (_all_PRETRANS_TerminalResponsesFlatList.ContainsKey("Emv.Status"))
                        {
                            // TryParse writes 0 to transStatusInt when the text is not a number,
                            // so a garbled status becomes enum value 0 before the _Unknown check.
                            int.TryParse(_all_PRETRANS_TerminalResponsesFlatList["Emv.Status"], out transStatusInt);
                            transactionEMVStatus = (StatusCodes.EMVStatus)transStatusInt;
                            if (transactionEMVStatus == StatusCodes.EMVStatus._Unknown)
                            {
                                throw new ArgumentException("Unknown transaction status, cannot continue");
                            }
                        }

                        if (_all_PRETRANS_TerminalResponsesFlatList.ContainsKey("ServiceCode"))
                        {
                            // The check is on the service code's first character: "201" or "601"
                            // keeps the EMV status, while "101" turns the transaction into
                            // NonEmvCard handling.
                            if (!(_all_PRETRANS_TerminalResponsesFlatList["ServiceCode"].StartsWith("2") || _all_PRETRANS_TerminalResponsesFlatList["ServiceCode"].StartsWith("6")))
                            {
                                transactionEMVStatus = StatusCodes.EMVStatus.NonEmvCard;
                            }
                        }

                        //Magstripe card had been swiped
                        if (_lastTransactionPaymentMethod == PaymentMethod.MSD)
                        {
                            //Keep in magstripe mode and show a Credit/Debit selection screen if needed
                            SetStatus(TerminalStatusCode.WaitingForUser, DeviceMessages.WaitingforInput);
                            // The selected button is kept in a field; only DEBIT leads to the PIN
                            // prompt, and any other result continues as a plain swipe.
                            _lastMSDTransactionType = TerminalFormHelper.ShowCreditDebitDialog(ref _fpe);
                            SetStatus(TerminalStatusCode.InUse, DeviceMessages.Processing);
                            if (_lastMSDTransactionType == FPEHelper.enTerminalCreditDebitButtons.DEBIT)
                            {
                                //Prompt the user to enter a PIN
                                SetStatus(TerminalStatusCode.WaitingForUser, DeviceMessages.WaitingforInput);
                                // The form's response is not inspected. The PIN values are then
                                // read from terminal variables and added to the flat list, where
                                // the pinblock check near the end finds them.
                                var x = FPEHelper.LoadFormAndWaitForResponse(ref _fpe, "EMV_PIN_Entry", new NameValueCollection { { "varButtonEnter", "" } });
                                SetStatus(TerminalStatusCode.InUse, DeviceMessages.Processing);
                                _all_PRETRANS_TerminalResponsesFlatList.Add("ksn", FPEHelper.GetTagOrVar(ref _fpe, "ksn"));
                                _all_PRETRANS_TerminalResponsesFlatList.Add("pinblock", FPEHelper.GetTagOrVar(ref _fpe, "pinblock"));
                                _all_PRETRANS_TerminalResponsesFlatList.Add("encryptedpin", FPEHelper.GetTagOrVar(ref _fpe, "encryptedpin"));
                            }
                        }

                        // Retries happen only for a non-contact-chip card whose auxiliary data is
                        // exactly a TerminalRetryData, since the check compares types and not
                        // subclasses. The RetryCount increment changes the caller's own object.
                        if (transactionEMVStatus == StatusCodes.EMVStatus.OnlineAuthorizationRequired)
                        {
                            //Check to see if this was an online transaction for a previously offline approved transaction
                            if (_lastTransactionAuxiliaryData != null && _lastTransactionAuxiliaryData.GetType() == typeof(TerminalRetryData))
                            {
                                if (_lastTransactionPaymentMethod != PaymentMethod.EMVContact)
                                {
                                    retryData = (TerminalRetryData)_lastTransactionAuxiliaryData;
                                    if (retryData != null)
                                    {
                                        // For example, with RetryMaxCount 2 the counts go 0→1 and
                                        // 1→2, repeating ProcessTransaction twice. On the third
                                        // result the status becomes TransactionDeclinedBadData,
                                        // which the decline block treats as declined unless this
                                        // is a Credit.
                                        if (retryData.RetryCount < retryData.RetryMaxCount)
                                        {
                                            retryData.RetryCount++;
                                            retryTransaction = true;
                                        }
                                        else transactionEMVStatus = StatusCodes.EMVStatus.TransactionDeclinedBadData;
                                    }
                                }
                            }
                        }

                        #endregion
                    }
                    while (retryTransaction);

                    // The EQ07 value is only logged here.
                    var tag_EQ07_TerminalState = FPEHelper.ExecuteAndWaitForOneString(ref _fpe, "v\\GV\\VNEMV.Tag.EQ07", 10);
                    _logService.LogDebug("EQ07 automation tag for this transaction is set to " + tag_EQ07_TerminalState);
                    // Both wait-form variables are blanked before branching; only the contact-chip
                    // case sets the second message again.
                    FPEHelper.SetTagOrVar(ref _fpe, "varWaitForm2ndMessage", "");
                    FPEHelper.SetTagOrVar(ref _fpe, "varAuthReasonMsg", "");

                    #region Declined or canceled transaction scenario and report back 

                    // Credit transactions never take this path, so a declined-looking status on a
                    // credit falls through to the approval processing.
                    if ((_lastTransactionType != TransactionCode.Credit) && (transactionEMVStatus == StatusCodes.EMVStatus.TransactionDeclined
                        || transactionEMVStatus == StatusCodes.EMVStatus.TransactionDeclinedBadData
                        || transactionEMVStatus == StatusCodes.EMVStatus.CardBlocked
                        || transactionEMVStatus == StatusCodes.EMVStatus.CardApplicationBlocked
                        || transactionEMVStatus == StatusCodes.EMVStatus.NoCandidateNoFallback
                        )
                        ) //Actually declined, A-OK
                    {
                        _logService.LogDebug("Transaction was canceled or declined with the following status: " + Enum.GetName(typeof(StatusCodes.EMVStatus), transactionEMVStatus));
                        transactionDataToReturn = new TerminalResponse();

                        if (transactionEMVStatus == StatusCodes.EMVStatus.TransactionDeclined)
                        {
                            // Only a plain TransactionDeclined waits 5 seconds, and it blocks the
                            // calling thread.
                            Thread.Sleep(5000);
                        }

                        // The configured list is comma-separated and each entry gets the
                        // "Emv.Tag." prefix. For example, "9F27,95" becomes "Emv.Tag.9F27" and
                        // "Emv.Tag.95". The flat list is then replaced by just these tags read
                        // from the terminal.
                        var tempStringArray = ConfigHelper.ReadAppSetting("TAGS_TO_BE_RETRIEVED_ON_TERMINAL_DECLINE").Split(',');
                        _logService.LogDebug("Loaded " + tempStringArray.Length + " tags from the 'TAGS_TO_BE_RETRIEVED_ON_TERMINAL_DECLINE' config key");
                        tempStringArray = Array.ConvertAll(tempStringArray, x => "Emv.Tag." + x);
                        _all_PRETRANS_TerminalResponsesFlatList = FPEHelper.GetTagsOrVars(ref _fpe, tempStringArray, true);

                        //If Light Auth is a thing, check tag EQ05 for data
                        if (_all_PRETRANS_TerminalResponsesFlatList.ContainsKey("EQ05") && _all_PRETRANS_TerminalResponsesFlatList["EQ05"].Length == 30)
                        {
                            _logService.LogDebug("EQ05 was found");
                            transactionDataToReturn.TacDenial = _all_PRETRANS_TerminalResponsesFlatList["EQ05"].Substring(0, 4);
                            transactionDataToReturn.TacOnline = _all_PRETRANS_TerminalResponsesFlatList["EQ05"].Substring(5, 4);
                            transactionDataToReturn.TacDefault = _all_PRETRANS_TerminalResponsesFlatList["EQ05"].Substring(10, 4);
                        }

                        var tempDictionary = FPEHelper.PrepareTagsForGateway(_all_PRETRANS_TerminalResponsesFlatList);
                        // TagData is emptied before the gateway-prepared tags are copied in, so
                        // the decline response carries only the configured tags.
                        transactionDataToReturn.TagData.Clear();
                        tempDictionary.ToList().ForEach(x => { transactionDataToReturn.TagData.Add(x.Key, x.Value); });
                        _logService.LogDebug("transactionDataToReturn.TagData contains " + transactionDataToReturn.TagData.Count + " records");

                        transactionDataToReturn.Status = TransactionStatus.Declined;
                        _logService.LogDebug("transactionDataToReturn.Status is set to Declined");
                        SetStatus(TerminalStatusCode.InUse, DeviceMessages.Canceltrans);
                        // The throw sends the decline to the handler, which completes the task
                        // with this TerminalResponse as a normal result rather than a fault. It
                        // also closes the transaction on the terminal as Rejected for
                        // TransactionDeclined, and as Error for the other decline statuses.
                        throw new TerminalDeclinedException();
                    }

                    #endregion

                    #region Processing Transaction Data Response

                    transactionDataToReturn = new TransactionData();
                    transactionDataToReturn.Amount = FPEHelper.TerminalAmountToDecimal(amtTotalAmount);
                    transactionDataToReturn.KernelVersion = KernelVersionInHEX();
                    transactionDataToReturn.SerialNumber = _terminalInfo.SerialNumber;

                    // There is no case for MSDContactless or Unknown, so EntryMode keeps its
                    // default for those unless the fallback branch sets it.
                    switch (_lastTransactionPaymentMethod)
                    {
                        case PaymentMethod.EMVContact:
                            {
                                transactionDataToReturn.EntryMode = EntryMode.Chip;
                                FPEHelper.SetTagOrVar(ref _fpe, "varWaitForm2ndMessage", "Do NOT remove card");
                                break;
                            }
                        case PaymentMethod.EMVContactless:
                            {
                                transactionDataToReturn.EntryMode = EntryMode.Contactless;
                                break;
                            }
                        case PaymentMethod.MSD:
                            {
                                transactionDataToReturn.EntryMode = EntryMode.MagStripe;
                                break;
                            }
                    }

                    if (_all_PRETRANS_TerminalResponsesFlatList.ContainsKey("Emv.Tag.95"))
                    {
                        // Tag 95 is stored through the shared TVR object and is not copied into
                        // the result here.
                        TVR.SetTVR(_all_PRETRANS_TerminalResponsesFlatList["Emv.Tag.95"]);
                    }

                    // A non-Credit transaction the terminal approved on its own is turned into a
                    // general exception, so it ends as a faulted task with the error form shown.
                    if (transactionType != TransactionCode.Credit && transactionEMVStatus == StatusCodes.EMVStatus.TransactionApproved)
                    {
                        throw new Exception("Transaction was approved OFFLINE by the terminal which is not supported. Verify the terminal's configuration.");
                    }

                    if ((_lastTransactionPaymentMethod != PaymentMethod.MSD && _lastTransactionPaymentMethod != PaymentMethod.MSDContactless) //Add processing message to all transactions except MSD or Contactless MSD (so we don't interfere with the ew screens)
                        || _lastTransactionPaymentMethod == PaymentMethod.EMVContactless
                        ) //Add processing message for all EMV contactless transactions                
                    {
                        // In effect the processing message is shown for every payment method
                        // except MSD and MSDContactless.
                        TerminalFormHelper.ShowMessage(ref _fpe, DeviceMessages.ProcessingTrans);
                    }

                    //Handling MSD and fallback scenarios here
                    if (_lastTransactionPaymentMethod == PaymentMethod.MSD || _lastTransactionPaymentMethod == PaymentMethod.MSDContactless)
                    {
                        // A swipe that reports FallbackRequired skips this block and is handled by
                        // the fallback branch below.
                        if (transactionEMVStatus != StatusCodes.EMVStatus.FallbackRequired)
                        {
                            switch (_lastTransactionPaymentMethod)
                            {
                                case PaymentMethod.MSD:
                                    {
                                        _logService.LogDebug("Regular MagStripe transaction");
                                        transactionDataToReturn.IsContactlessMagStripe = false;
                                        break;
                                    }
                                case PaymentMethod.MSDContactless:
                                    {
                                        _logService.LogDebug("Contactless MagStripe transaction");
                                        transactionDataToReturn.IsContactlessMagStripe = true;
                                        break;
                                    }
                            }

                            // For MSD results the tag data is limited to 9F06 and 9F6E. The track
                            // text comes straight from the flat list's Track2Data, with no
                            // reformatting.
                            var tags992m = FPEHelper.GetTagsOrVars(ref _fpe, new string[] { "Emv.Tag.9F06", "Emv.Tag.9F6E" }, true);

                            transactionDataToReturn.TagData = tags992m;
                            transactionDataToReturn.TrackData = _all_PRETRANS_TerminalResponsesFlatList["Track2Data"];
                            transactionDataToReturn.Fallback = null;

                            // Forcing NonEmvCard keeps this swipe out of both the fallback branch
                            // and the EMV branch below.
                            transactionEMVStatus = StatusCodes.EMVStatus.NonEmvCard;
                        }
                    }

                    if (transactionEMVStatus == StatusCodes.EMVStatus.FallbackRequired)
                    {
                        _logService.LogDebug("Fallback required");
                        // The fallback result also carries only 9F06; an empty lookup is logged
                        // and still used.
                        var tags9F06 = FPEHelper.GetTagsOrVars(ref _fpe, new string[] { "Emv.Tag.9F06" }, true);
                        if (tags9F06.Count == 0)
                        {
                            _logService.LogDebug("9F06 did not exist.");
                        }

                        transactionDataToReturn.TagData = tags9F06;
                        transactionDataToReturn.TrackData = _all_PRETRANS_TerminalResponsesFlatList["Track2Data"];

                        // A non-empty ATR means the card answered but reading failed (BadRead). A
                        // missing or empty ATR gives NoIC.
                        if (_all_PRETRANS_TerminalResponsesFlatList.ContainsKey("SmartCardATR") && _all_PRETRANS_TerminalResponsesFlatList["SmartCardATR"] != "")
                        {
                            transactionDataToReturn.Fallback = FallbackReason.BadRead;
                        }
                        else transactionDataToReturn.Fallback = FallbackReason.NoIC;
                        transactionDataToReturn.EntryMode = EntryMode.FallbackToMagStripe;
                    }
                    else if (transactionEMVStatus != StatusCodes.EMVStatus.NonEmvCard)
                    {
                        // Non-Credit transactions pass the flat list to the tag-adding helper.
                        // Credit transactions instead make sure Emv.Tag.9F39 exists and, when it
                        // is blank, set it to "05" for contact chip or "07" for contactless; other
                        // methods leave it blank.
                        if (_lastTransactionType != TransactionCode.Credit)
                        {
                            AddTSYSTags(_all_PRETRANS_TerminalResponsesFlatList);
                        }
                        else
                        {
                            if (!_all_PRETRANS_TerminalResponsesFlatList.ContainsKey("Emv.Tag.9F39"))
                            {
                                _all_PRETRANS_TerminalResponsesFlatList.Add("Emv.Tag.9F39", "");
                            }
                            if (_all_PRETRANS_TerminalResponsesFlatList["Emv.Tag.9F39"] == "")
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

                        // The approved EMV result hands over the whole flat list as tag data,
                        // including any PIN entries added earlier.
                        transactionDataToReturn.TagData = _all_PRETRANS_TerminalResponsesFlatList;
                        if (transactionDataToReturn.TagData.ContainsKey("Emv.Tag.57"))
                        {
                            // Tag 57 is turned into '='-separated track text. For example,
                            // "4111111111111111D2512101F" becomes "4111111111111111=2512101", and
                            // any "VV" is removed first.
                            string frendlyTrackData = transactionDataToReturn.TagData["Emv.Tag.57"].Replace("VV", "").Replace("D", "=").Replace("D", "=").Replace("F", "");
                            transactionDataToReturn.TrackData = frendlyTrackData;
                        }
                        else
                        {
                            // Without tag 57 an EMV result has no track data, so it ends in the
                            // error path.
                            throw new Exception("Track data is missing");
                        }
                    }

                    if (transactionDataToReturn.TagData != null)
                    {
                        // Every branch that set TagData gets the same gateway preparation before
                        // the result is returned.
                        transactionDataToReturn.TagData = FPEHelper.PrepareTagsForGateway(transactionDataToReturn.TagData);
                    }

                    // The card number is the track text up to the first '='. For example,
                    // "4111111111111111=2512101" gives "4111111111111111", and CardType is then
                    // "4". An empty card number leaves CardType unset.
                    transactionDataToReturn.CardNumber = transactionDataToReturn.TrackData.Split(new char[] { '=' })[0];
                    if (transactionDataToReturn.CardNumber != "")
                    {
                        transactionDataToReturn.CardType = transactionDataToReturn.CardNumber[0].ToString();
                    }

                    if (_all_PRETRANS_TerminalResponsesFlatList.ContainsKey("pinblock"))
                    {
                        // The same PIN block goes to DebitPIN for a swiped debit and to
                        // EncryptedEmvPIN for every other payment method.
                        if (_lastTransactionPaymentMethod == PaymentMethod.MSD)
                        {
                            transactionDataToReturn.DebitPIN = FPEHelper.GetPinBlockFromEmvTag(ref _all_PRETRANS_TerminalResponsesFlatList);
                        }
                        else
                        {
                            transactionDataToReturn.EncryptedEmvPIN = FPEHelper.GetPinBlockFromEmvTag(ref _all_PRETRANS_TerminalResponsesFlatList);
                        }
                    }

                    _logService.LogDebug("deviceTaskCompletion.SetResult was set to an object of type " + transactionDataToReturn.GetType().FullName);
                    SetStatus(TerminalStatusCode.WaitingForTransactionResponse, DeviceMessages.RequestSent);
                    // Only the approval path reaches SetResult; the handler uses the Try methods,
                    // so it can't throw on a task that is already completed.
                    response.SetResult(transactionDataToReturn);

                    #endregion
                }
                catch (Exception ex)
                {
                    try
                    {
                        if (transactionDataToReturn != null)
                        {
                            _logService.LogDebug("EXCEPTION:");
                            _logService.LogDebug("Exception type is " + ex.GetType().FullName);
                            _logService.LogDebug("deviceTaskCompletion.SetResult was set to an object of type " + transactionDataToReturn.GetType().FullName);
                        }

                        // Exception types are compared exactly, so a subclass of
                        // TaskCanceledException or TimeoutException lands in the generic error
                        // branch. When the terminal object is missing or not initialized, no
                        // screen is shown and the task is only canceled or faulted.
                        if (_fpe != null && _terminalStatus.StatusCode != TerminalStatusCode.NotInitialized)
                        {
                            if (ex.GetType() == typeof(TerminalDeclinedException))
                            {
                                SetStatus(TerminalStatusCode.TransactionComplete, DeviceMessages.TerminalDecline);
                                // The decline result is returned as a successful task value, with
                                // status TransactionComplete.
                                response.TrySetResult(transactionDataToReturn);
                            }
                            else if (ex.GetType() == typeof(TaskCanceledException))
                            {
                                TerminalFormHelper.ShowMessage(ref _fpe, DeviceMessages.TransCancel, iMinimumSecondsShown: 2);
                                response.TrySetCanceled();
                                SetStatus(TerminalStatusCode.Inactive, DeviceMessages.TransCancel);
                            }
                            else if (ex.GetType() == typeof(TimeoutException))
                            {
                                TerminalFormHelper.ShowMessage(ref _fpe, DeviceMessages.Inactivity, iMinimumSecondsShown: 2);
                                response.TrySetCanceled();
                                SetStatus(TerminalStatusCode.Inactive, DeviceMessages.Inactivity);
                            }
                            else
                            {
                                FPEHelper.LoadForm(ref _fpe, "frmError");
                                response.TrySetException(ex);
                                SetStatus(TerminalStatusCode.Error, DeviceMessages.Error);
                            }
                        }
                        else if (ex.GetType() == typeof(TaskCanceledException) || ex.GetType() == typeof(TimeoutException))
                        {
                            response.TrySetCanceled();
                        }
                        else
                        {
                            response.TrySetException(ex);
                        }
                    }
                    catch (Exception newException)
                    {
                        // If handling the exception itself fails, the task is faulted with a new
                        // exception that wraps the original one as its inner exception.
                        var newMessage = "An exception has occured in the catch block 1 - " + newException.Message;
                        response.TrySetException(new Exception(newMessage, ex));
                        SetStatus(TerminalStatusCode.Error, DeviceMessages.FailCancel + " (1)");
                    }

                    // This second block runs for every caught exception, declines included: it
                    // writes the full error log and breadcrumbs, then closes the transaction on
                    // the terminal.
                    try
                    {
                        if (_logService != null)
                        {
                            _logService.LogError(ex.ToString());
                            _logService.LogError(CreateFPEHelperLog("BEFORE_TRAN"));
                            _logService.LogError("\n<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< LAST TRANSACTION COMMAND BREADCRUMBS >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>\n");
                            _logService.LogError(LogHelper.GetLastTransactionBreadCrumbs());
                            _logService.LogError("\n<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< END OF LAST TRANSACTION COMMAND BREADCRUMBS >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>\n");
                            _logService.LogError("........ end of last command parser breadcrumbs .....");
                        }

                        if (_fpe != null && _terminalStatus.StatusCode != TerminalStatusCode.NotInitialized)
                        {
                            if (transactionEMVStatus == StatusCodes.EMVStatus.OnlineAuthorizationRequiredBadData)
                            {
                                // Only these two statuses close as Rejected. Every other status,
                                // including CardBlocked and TransactionDeclinedBadData, closes as
                                // Error with UnknownError.
                                CompleteTerminalTransaction(ProcessedTransactionStatus.Rejected, StatusCodes.EMVStatus.OnlineAuthorizationRequiredBadData);
                            }
                            else if (transactionEMVStatus == StatusCodes.EMVStatus.TransactionDeclined)
                            {
                                CompleteTerminalTransaction(ProcessedTransactionStatus.Rejected, StatusCodes.EMVStatus.TransactionDeclined);
                            }
                            else
                            {
                                CompleteTerminalTransaction(ProcessedTransactionStatus.Error, StatusCodes.EMVStatus.UnknownError);
                            }
                        }
                    }
                    catch (Exception newException)
                    {
                        // A failure while logging or closing can still fault the task here, but
                        // only if neither the earlier handling nor SetResult has already completed
                        // it.
                        var newMessage = "An exception has occured in the catch block 2 - " + newException.Message;
                        response.TrySetException(new Exception(newMessage, ex));
                        SetStatus(TerminalStatusCode.Error, DeviceMessages.FailCancel + " (2)");
                    }
                    // Setting the field straight back to Ready lets the next call pass the
                    // readiness check at the top, whatever SetStatus set above. The successful
                    // path never reaches this line.
                    _terminalStatus.StatusCode = TerminalStatusCode.Ready;
                }
            }
            finally
            {
                if (_logService != null)
                {
                    // Logged on every exit, success or failure, to close the BEFORE_TRAN section
                    // opened earlier.
                    _logService.LogDebug("................... BEFORE_TRAN completed ................... ");
                }
            }
            // The task returned here has already been given its result, cancellation or exception.
            return response.Task;
        }

        #endregion
    }
}
