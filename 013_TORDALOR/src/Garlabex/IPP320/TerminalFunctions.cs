/*
 * Drives a card terminal through RBA_SDK messages to capture card data for a sale, auth or refund,
 * and to pass the host's answer back to the card. ConnectAsync initializes the SDK, routes every
 * device message to MessageHandler and opens the serial link. GetTransactionDataAsync resets
 * per-transaction state and blocks on the amount form and the card-prompt form; MessageHandler
 * turns their replies into completions of tcsForm and tcsFormResult. Card data reaches the caller
 * through tcsTerm. ProcessGatewayResponseAsync then returns tcsGateway, completed by the swipe or
 * refund approval paths or by the final EMV message. _cardData, CurrentPan, transResponder and the
 * shared fallback flag carry state between these callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Terminals;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Threading;
using TORDALOR.CardPresent.Terminals.Logging;
using RBA_SDK;
using TORDALOR.ipp320.Controller;

namespace TORDALOR.Garlabex.IPP320
{
    /// <summary>
    /// Exported through MEF as an ITerminal under the name in TerminalAttribute. One instance
    /// serves one device connection. Successive transactions reuse its fields, and InitTransData
    /// resets only some of them at each start.
    /// </summary>
    [Export(typeof(ITerminal))]
    [TerminalAttribute("TORDALOR.Ingenico.IPP320.AdvancedSecurity")]
    public class TerminalFunctions : IFullTerminal, ITerminal, IDisposable
    {
        public bool IsSemiIntegrated
        {

            get
            {
                return false;
            }
        }

        /// <summary>
        /// EMV tags read by CollectAuthData from the tag-3 message, keyed by the upper-case hex tag
        /// number. GetEntryMode may append default tags before the list is copied into
        /// _cardData.TagData.
        /// </summary>
        private List<KeyValuePair<string, string>> listOfTagsPre = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Tags read by ProcessMessage33_05 from the tag-5 message. The list is cleared at the
        /// start of each read and copied into transResponder.TransactionTags when the result is
        /// final.
        /// </summary>
        private List<KeyValuePair<string, string>> listOfTagsPost = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Delivers the captured card data to the caller of GetTransactionDataAsync, which creates
        /// a fresh source each time. The swipe, manual, contactless magstripe, PIN and EMV tag
        /// paths each complete it. Those using SetResult rather than TrySetResult throw
        /// InvalidOperationException if it is already complete.
        /// </summary>
        private TaskCompletionSource<ITransactionDataResponse> tcsTerm;
        /// <summary>
        /// Completed by ProcessFormEntry with the pressed button's id. ShowAmtForm and
        /// ShowPaymentTypeForm each replace it before sending their form.
        /// </summary>
        private TaskCompletionSource<string> tcsForm;
        /// <summary>
        /// Created up front so that a TrySetResult from a device callback before the first gateway
        /// response finds an object. ProcessGatewayResponseAsync replaces it and returns its task.
        /// </summary>
        private TaskCompletionSource<TransactionAcknowledgment> tcsGateway = new TaskCompletionSource<TransactionAcknowledgment>();
        /// <summary>
        /// Created by ProcessPaymentType and completed by Process23Response with the card-prompt
        /// result letter. Later TrySetResult calls on an already completed source return false and
        /// change nothing.
        /// </summary>
        private TaskCompletionSource<string> tcsFormResult;
        /// <summary>
        /// Serializes SetStatus so the code and message of termStatus are written, and reported, as
        /// a pair.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Button id from the most recent form reply. OnDemandTransaction reads "C" as confirm on
        /// the amount form and as credit on the payment-type form, and "B" as cancel and as debit.
        /// </summary>
        private string userSelectedOnAmtForm = "";
        private AutoResetEvent formEvent = new AutoResetEvent(false);
        public delegate void StatusChangedEventHandler(TORDALOR.CardPresent.Terminals.TerminalStatusCode statusCode, string message);
        /// <summary>
        /// Status callback given to ConnectAsync. It takes no arguments, so listeners read the
        /// Status property to learn the new code and message.
        /// </summary>
        private Action termStatusChange;
        /// <summary>
        /// Changed in place by SetStatus; the Status property hands out this same object.
        /// </summary>
        private TerminalStatus termStatus = new TerminalStatus();
        /// <summary>
        /// Card number as read: lower-case hex from EMV tags 5A or 57, or the part of track 2
        /// before '=' after a swipe. It feeds the PIN entry request, and the card number and card
        /// type in CollectAuthData.
        /// </summary>
        private string CurrentPan;
        /// <summary>
        /// Raw track data from the last card-prompt reply. ProcessSwipe takes the PAN from track 2
        /// and the track data from track 3.
        /// </summary>
        private string SwipeTrack2;
        private string SwipeTrack3;
        /// <summary>
        /// Three-digit service code cut from track 2 by Process23Response. GetVarResponse also
        /// writes the data-store value here.
        /// </summary>
        private string ServiceCode;
        /// <summary>
        /// Entry method picked by Process23Response, which OnDemandTransaction and
        /// ProcessGatewayResponseAsync branch on. InitTransData does not reset it, so until the
        /// card prompt it still holds the previous transaction's value.
        /// </summary>
        private EntryMode CardSource;
        /// <summary>
        /// Card data handed back through tcsTerm. InitTransData replaces it with a new object at
        /// each transaction start.
        /// </summary>
        private CardData _cardData;
        /// <summary>
        /// Shared fallback state. FallbackNeeded is cleared at transaction start. It is set by
        /// GetCardStatus on status "P", by ProcessMessage33_05 on "CNSUP" and by HandleCDIV on the
        /// third "CDIV".
        /// </summary>
        private Fallback fallBack = Fallback.InstanceCreation();
        private string cardStat;
        private TORDALOR.ipp320.Controller.DeviceFormManager FormManager = TORDALOR.ipp320.Controller.DeviceFormManager.InstanceCreation();
        /// <summary>
        /// Holds the transaction type (1 for sale and auth, 3 for refund) and the amount text. Its
        /// STEP methods are called as the card prompt completes and as tags arrive.
        /// </summary>
        private Payments paymentFuncs = Payments.InstanceCreation();
        /// <summary>
        /// Collects the result returned through tcsGateway. InitTransData swaps in a new Responder
        /// per transaction, dropping any PinRetryFail from the previous one.
        /// </summary>
        private Responder transResponder = Responder.InstanceCreation();
        /// <summary>
        /// Holds "CDIV" after that chip error. While it does, GetCardStatus re-prompts for insert
        /// or swipe when the card is pulled, and Process23Response restarts the EMV transaction on
        /// reinsertion.
        /// </summary>
        private string CardErrorMessage = "";
        /// <summary>
        /// Counts "CDIV" errors in the current transaction; HandleCDIV switches to fallback when
        /// the count reaches 3.
        /// </summary>
        private int CardRetryCounter = 0;
        /// <summary>
        /// Set when a card whose service code begins with 2 or 6 is swiped with no fallback pending
        /// and the customer is asked to insert it.
        /// </summary>
        private bool ChipCardSwipe;

        /// <summary>
        /// Snapshot of the status fields read right after the 33.01 message in ProcessMessage33_01;
        /// ProcessMessage33_05 compares its AppSelected to "-".
        /// </summary>
        private EMVStatus CurrentTransStatus;
        private struct EMVStatus { public string CardStatus; public string EmvStarted; public string EmvComplete; public string LangSelected; public string AppSelected; public string AppConfirmed; };

        
        /// <summary>
        /// Records the status and notifies the listener. Callback failures are logged and never
        /// reach the caller, which is often MessageHandler running on an SDK callback.
        /// </summary>
        private void SetStatus(TerminalStatusCode statusCode, string message)
        {
            lock (_lock)
            {
               
                    try
                    {
                        termStatus.StatusCode = statusCode;
                        termStatus.Message = message;

                        // The callback runs while the lock is held. A nested SetStatus from the
                        // same thread re-enters the monitor, while one from another thread waits
                        // until the callback returns.
                        if (termStatusChange != null)
                            termStatusChange();

                    }
                    catch (Exception ex)
                    {
                        Device.LogInfo("Error in Set Status");
                        if (!String.IsNullOrEmpty(ex.Message))
                        {
                            Device.LogError(ex.Message);
                        }

                        Device.LogError("Exception on statusCode " + statusCode + " and message " + message);

                    }
            }
        }

        /// <summary>
        /// Prepares the SDK before Connect, in this order: initialize, switch message processing to
        /// async mode, set the communication timeouts, then register MessageHandler for every
        /// device reply.
        /// </summary>
        private void InitalizeSDK()
        {
            ERROR_ID ret;

            ret = RBA_API.Initialize();
            //Comutication to Async Mode
            ret = RBA_API.SetProcessMessageAsyncMode();
            SETTINGS_COMM_TIMEOUTS comm_timeout;
            comm_timeout.ConnectTimeout = 5000;
            comm_timeout.SendTimeout = 5000;
            comm_timeout.ReceiveTimeout = 5000;
            RBA_API.SetCommTimeouts(comm_timeout);
            // ret now holds the SetProcessMessageAsyncMode result, because the Initialize result
            // was overwritten.
            if (ret == ERROR_ID.SUCCESS)
            {
                Device.LogInfo("SDK Initalized");
            }
            // Form replies, card events, PIN results and EMV tags all arrive through this
            // delegate; without it none of the form waits in OnDemandTransaction could finish.
            RBA_API.pinpadHandler = new PinPadMessageHandler(MessageHandler);
            RBA_API.SetDefaultLogLevel(LOG_LEVEL.MID);
        }

        /// <summary>
        /// Resets per-transaction state. CurrentPan, the swipe tracks, CardSource and the fallback
        /// flag are not touched here; GetTransactionDataAsync clears the flag separately.
        /// </summary>
        private void InitTransData()
        {
            ServiceCode = "";
            ChipCardSwipe = false;
            // A new Responder discards the status, PIN retry flag and tags of the previous
            // transaction.
            transResponder = new Responder();
            paymentFuncs.TransactionAmount = "";
            _cardData = new CardData();
            _cardData.IsFallback = false;
            _cardData.IsDebit = false;
            _cardData.IsContactlessMagStripe = false;
            CardRetryCounter = 0;
            CardErrorMessage = "";
        }

        //put sdk online
        private void BringSDKOnLine()
        {
            // Sends the start message with zeroed transaction number and type. Any exception is
            // swallowed, so a failure shows only as a missing log line.
            try
            {
                ERROR_ID ret;
                ret = RBA_API.SetParam(PARAMETER_ID.P_TRANSDATA_TRAN_NUMBER, "0000");
                ret = RBA_API.SetParam(PARAMETER_ID.P_TRANSDATA_TRAN_TYPE, "0000");
                ret = RBA_API.ProcessMessage(MESSAGE_ID.M_00_START);
                Device.LogInfo("SDK online",0);
            }
            catch (Exception ex)
            {
            }
        }
        //put sdk offline
        private void BringSDKOffLine()
        {
            // OffLine SDK
            ERROR_ID ret;
            // Sends the done message. It ends the device flow on the approval, decline, cancel and
            // error paths, and also begins each transaction so earlier device state is not carried
            // over.
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_00_DONE);
        }

        /// <summary>
        /// Runs the card capture synchronously on the calling thread. It blocks inside
        /// OnDemandTransaction on the device forms and returns tcsTerm's task only afterwards,
        /// often already complete. The PIN and EMV paths complete it later from MessageHandler.
        /// </summary>
        public Task<ITransactionDataResponse> GetTransactionDataAsync(decimal totalAmount, decimal? tipAmount, TransactionCode transactionCode, object auxiliaryData = null)
        {
            // listOfTagsPre is cleared here and again by CollectAuthData, so tags from an earlier
            // card are not carried into this one.
            listOfTagsPre.Clear();
            InitTransData();
            fallBack.FallbackNeeded = false;
            BringSDKOffLine();
            //Init the TaskCompletionSoruce

            tcsTerm = new TaskCompletionSource<ITransactionDataResponse>();
            SetStatus(TerminalStatusCode.StartTransaction, Messages.StartTransaction);

            // The amount is kept as the decimal's text, so 1250 becomes "1250"; later code divides
            // it by 100, giving an _cardData.Amount of 12.50. Any code other than these three
            // starts no prompt and leaves the returned task pending.
            switch (transactionCode)
            {
                case TransactionCode.Sale:
                    {
                        paymentFuncs.TransactionType = 1;
                        paymentFuncs.TransactionAmount = totalAmount.ToString();
                        OnDemandTransaction("Sale");
                        break;
                    }
                case TransactionCode.Refund:
                    {
                        paymentFuncs.TransactionType = 3;
                        paymentFuncs.TransactionAmount = totalAmount.ToString();
                        OnDemandTransaction("Refund");
                        break;
                    }
                case TransactionCode.Auth:
                    {
                        // Auth uses type 1 like a sale, so its gateway response follows the sale
                        // path in ProcessGatewayResponseAsync.
                        paymentFuncs.TransactionType = 1;
                        paymentFuncs.TransactionAmount = totalAmount.ToString();
                        OnDemandTransaction("Auth.");
                        break;
                    }
            }

            return tcsTerm.Task;
        }

        /// <summary>
        /// Connects synchronously and returns an already completed task. Settings are read as
        /// strings and converted; a missing or non-numeric value throws from Convert and is
        /// rethrown to the caller.
        /// </summary>
        Task ITerminal.ConnectAsync(Action statusChangedCallback, Action resetCallback, ISettings terminalSettings, ILogService logService)
        {
            // Stored first so the status changes made during connection already reach the
            // listener.
            termStatusChange = statusChangedCallback;

            try
            {
                Device.Log = logService;
                Device.LogInfo("Trying to being the terminal online");
                //initializa sdk, defines parameters
                InitalizeSDK();
                //Init serial communications to the terminal

                SETTINGS_COMMUNICATION settings1;
                settings1 = new SETTINGS_COMMUNICATION();
                // Interface id 1 is passed together with the rs232_config fields, which are filled
                // below from the settings keys ComPort, BaudRate, DataBits, Parity, StopBits and
                // FlowControl.
                settings1.interface_id = 1;
                settings1.rs232_config.ComPort = terminalSettings.Get("ComPort");
                settings1.rs232_config.BaudRate = (uint)Convert.ToInt32(terminalSettings.Get("BaudRate"));
                settings1.rs232_config.DataBits = Convert.ToUInt32(terminalSettings.Get("DataBits"));
                settings1.rs232_config.Parity = (uint)Convert.ToInt32(terminalSettings.Get("Parity")); 
                settings1.rs232_config.StopBits = Convert.ToUInt32(terminalSettings.Get("StopBits")); 
                settings1.rs232_config.FlowControl = (uint)Convert.ToInt32(terminalSettings.Get("FlowControl"));

                ERROR_ID ret = RBA_API.Connect(settings1);

                if (ret == ERROR_ID.SUCCESS)
                {
                    SetStatus(TerminalStatusCode.Online, Messages.TerminalOnline);
                }
                else
                {
                    SetStatus(TerminalStatusCode.Offline, Messages.TerminalOffline);
                }

                // The offline form is shown whether or not Connect succeeded.
                ShowOfflineForm();
                //get serial number and kernel version
                Device.GetUnitData();
            }
            catch (Exception)
            {
                // Rethrows with the original stack trace; any status already set stays as it is.
                throw;
            }
            return Task.FromResult(0);
        }

        void ITerminal.Reset()
        {
            Reset();
        }

        void ITerminal.Disconnect()
        {
            // This interface Disconnect only ends the device session with the done message. The
            // public Disconnect below is the one that closes the SDK link.
            BringSDKOffLine();
        }

        TerminalStatus ITerminal.Status
        {
            get
            {
                return termStatus;
            }
        }

        public void Disconnect()
        {
            try
            {
                // Closes the SDK connection. Any exception is swallowed and the result code is not
                // checked.
                ERROR_ID ret = RBA_API.Disconnect();
            }
            catch (Exception ex)
            {
            }
        }

        internal void Reset()
        {
            // Clears the user button mask and sends the system message; OnDemandTransaction calls
            // this when the customer cancels the amount form.
            ERROR_ID ret;
            ret = RBA_API.SetParam(PARAMETER_ID.P_USER_BUTTON_MASK, "0");
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_10_SYSTEM);
        }

        internal void ResetOnDemand(string resetType)
        {
            // Reset OnDemand
            ERROR_ID ret;
            // Sends an on-demand reset of the given type; OnDemandTransaction passes "6" after a
            // credit swipe.
            ret = RBA_API.SetParam(PARAMETER_ID.P_SCHEDULE_RESET_TYPE, resetType);
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_25_RESET_ONDEMAND);
            Device.LogInfo("Doing a soft reset now");
        }

        internal void OnDemandTransaction(string Mode)
        {
            // Runs the prompts of one transaction in order: the amount form, the card prompt, then
            // either the payment-type form for a swipe or the EMV start for a chip. Each Wait
            // blocks until MessageHandler completes the matching source, so if SDK callbacks were
            // delivered on this thread the waits could not finish.
            SetStatus(TerminalStatusCode.Awaitreply, Messages.ConfirmAmount);
            // Returns only after ProcessFormEntry has stored the pressed button in
            // userSelectedOnAmtForm.
            ShowAmtForm(Mode).Wait();

            string ret = "";
            // ShowAmtForm set CurrentMode to Mode before returning its task, so this compares
            // against this call's Mode unless something changed it during the wait.
            if (userSelectedOnAmtForm == "C" && TORDALOR.ipp320.Controller.DeviceFormManager.InstanceCreation().CurrentMode == Mode)
            {
                paymentFuncs.Payment_STEP1();
                SetStatus(TerminalStatusCode.Awaitreply, Messages.CardAction);
                // Blocks until Process23Response reports how the card was presented. By then
                // CardSource is set, and the manual-entry and contactless magstripe paths have
                // already completed tcsTerm.
                ProcessPaymentType("MS", "Insert or Swipe Card").Wait();
                
            }
            // This is not an else of the check above. After a confirm, userSelectedOnAmtForm still
            // holds "C", so control falls through to the CardSource branches.
            if (userSelectedOnAmtForm == "B")
            {
                Reset();
                BringSDKOffLine();
                SetStatus(TerminalStatusCode.Cancelled, Messages.CustomerCancel);
                System.Threading.Thread.Sleep(300);
                SetStatus(TerminalStatusCode.Online, "");
            }
            else if (CardSource == EntryMode.Swipe)
            {
                // The payment-type form reuses userSelectedOnAmtForm. Here "B" means debit, whose
                // result arrives later through the PIN reply, and "C" means credit, which
                // completes at once.
                ShowPaymentTypeForm().Wait();
                if (userSelectedOnAmtForm == "B")
                {
                    // ProcessSwipe sets CurrentPan from track 2, which ProcessPinEntry needs for
                    // the PIN request.
                    ProcessSwipe();
                    _cardData.IsDebit = true;
                    ProcessPinEntry();
                }
                else if (userSelectedOnAmtForm == "C")
                {
                    ProcessSwipe();
                    ResetOnDemand("6"); //should go after every transaction.
                    DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                    // SetResult throws if tcsTerm was already completed by an earlier path in this
                    // transaction.
                    tcsTerm.SetResult(_cardData);
                }
            }
            else if (CardSource == EntryMode.Chip)
            {
               // A contactless magstripe read was already finished inside Process23Response.
               // Otherwise the EMV transaction is started and 33.01 sent, after which tags arrive
               // through the tag-2, tag-3 and tag-5 handlers.
               if(_cardData.IsContactlessMagStripe == false)
                {
                    EMVTransInitiation(paymentFuncs.TransactionAmount);
                    ProcessMessage33_01("");
                }
                
            }

           else if (CardSource == EntryMode.Contactless || CardSource == EntryMode.ManualEntry)
            {

            }
        }

        internal void ProcessPinEntry()
        {
            // Asks the device for a PIN. The reply comes back as the PIN operation message, which
            // ProcessPinEntryResponse handles by completing tcsTerm.
            ERROR_ID ret;
            string t1 = "";
            t1 = "D";
            ret = RBA_API.SetParam(PARAMETER_ID.P_PIN_NUM_BLOCK, "0");
            ret = RBA_API.SetParam(PARAMETER_ID.P_PIN_ENTRY_MODE, t1);
            ret = RBA_API.SetParam(PARAMETER_ID.P_PINENTRY_MIN_DIGITS, "14");
            // Semicolons are removed because CurrentPan from a swipe keeps the track's leading
            // ';', so ";123456" becomes "123456". CurrentPan must be set or Replace throws.
            ret = RBA_API.SetParam(PARAMETER_ID.P_PINENTRY_PAN, CurrentPan.Replace(";", ""));
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_31_PIN_OPERATION);
        }

        internal void ProcessFormEntry()
        {
            // Handles a form button press: reads the button id and completes tcsForm, which
            // releases the Wait in OnDemandTransaction.
            string FormResponse = RBA_API.GetParam(PARAMETER_ID.P_FORM_RESPONSE_ID);
            string UserButton = RBA_API.GetParam(PARAMETER_ID.P_USER_CHOICE_BUTTON_ID);
            string option = RBA_API.GetParam(PARAMETER_ID.P_FORM_ID);

            int v2Len = RBA_API.GetParamLen(PARAMETER_ID.P_USER_CHOICE_BUTTON_LIST_COUNT);
            string Button = "";
            string buttonText = "";
            // Reads the button-list parameters while the list-count length stays above zero; the
            // loop ends only when that length reaches zero or below.
            while (v2Len > 0)
            {
                Button = RBA_API.GetParam(PARAMETER_ID.P_USER_CHOICE_BUTTON_LIST_TYPE);
                buttonText = RBA_API.GetParam(PARAMETER_ID.P_USER_CHOICE_BUTTON_LIST_COUNT);
                v2Len = RBA_API.GetParamLen(PARAMETER_ID.P_USER_CHOICE_BUTTON_LIST_COUNT);
            }

            // The field is written before SetResult because the waiting code reads it as soon as
            // the task completes. SetResult throws if this tcsForm was already completed.
            userSelectedOnAmtForm = UserButton;
            tcsForm.SetResult(UserButton);
        }

        internal void Process33_02()
        {
            // Handles the EMV tag-2 message: reads every tag and keeps the PAN in CurrentPan. A
            // sale then advances with Payment_STEP2. A refund builds _cardData from these tags and
            // completes tcsTerm without waiting for a later tag message.
            List<KeyValuePair<string, string>> listOfTags = new List<KeyValuePair<string, string>>();
            string Status1 = RBA_API.GetParam(PARAMETER_ID.P_STATUS);
            // Cleared so a 57 tag can fill it when no 5A arrives.
            CurrentPan = "";
            byte[] result_r = new byte[1];
            if (Status1 == "E")
            {
                Device.LogError("ERROR RECEIVED");
            }

            Device.LogInfo("Start of track 2 data");
            while (true)
            {
                int v2Len = RBA_API.GetTagParamLen(MESSAGE_ID.M_33_EMV_TAG_2);
                if (v2Len <= 0) { break; }

                // GetTagParam returns the tag number and its value. The number is formatted as
                // upper-case hex, so 0x5A gives "5A" and 0x9F39 gives "9F39"; the value becomes
                // lower-case hex.
                int result = RBA_API.GetTagParam(MESSAGE_ID.M_33_EMV_TAG_2, out result_r);

                // Tags 5A and 57 both hold the PAN. Tag 5A takes precedence; tag 57 sets
                // CurrentPan only when no PAN has been read yet.
                if (result.ToString("X") == "5A" || result.ToString("X") == "57")
                {
                    if (result.ToString("X") == "5A" || string.IsNullOrEmpty(CurrentPan))
                    {
                        CurrentPan = ByteArrayToString(result_r);
                    }
                    // The mask list is replaced rather than extended, so it holds only the latest
                    // PAN.
                    Misc.StringsToMaskBeforeLogging =  new List<string>();
                    Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
                    Device.LogInfo("Card number received", 0);
                }
                else
                {
                    Device.LogInfo("Tag Number: " + result.ToString("X") + "Tag Value: " + ByteArrayToString(result_r));
                }
                listOfTags.Add(new KeyValuePair<string, string>(result.ToString("X"), ByteArrayToString(result_r)));
            }
            Device.LogInfo("End of track 2 data");
            if (paymentFuncs.TransactionType == 1)
            {
                paymentFuncs.Payment_STEP2();
            }
            else if (paymentFuncs.TransactionType == 3)
            {
                paymentFuncs.Refund_STEP2();
                // FirstOrDefault on a missing key yields a default pair whose Key is null, which
                // the check below detects.
                KeyValuePair<string, string> tagData = listOfTags.FirstOrDefault(x => x.Key == "57");

                if (tagData.Key != null)
                {
                    // Tag 57 holds track 2 in hex. The separator nibble becomes '=', and TrimEnd
                    // strips the whole trailing run of the 'f' pad, so "1234d2512f" becomes
                    // "1234=2512".
                    _cardData.TrackData = tagData.Value.Replace("d", "=");
                    if (_cardData.TrackData.EndsWith("f"))
                    {
                        Device.LogInfo("The track data end with a F");
                        _cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[_cardData.TrackData.Length - 1]);
                    }
                }

                // A key missing from Device.deviceData gives a null value rather than an error.
                _cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
                _cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
                // The stored amount text is read as cents, so "1250" gives 12.50.
                _cardData.Amount = (Convert.ToDecimal(paymentFuncs.TransactionAmount) / 100);
                // ToDictionary throws ArgumentException if the same tag number was read twice.
                _cardData.TagData = listOfTags.ToDictionary(x => x.Key, y => y.Value);
                // ChangeTags rewrites tag 50 in this dictionary in place.
                ChangeTags(_cardData.TagData);

                tcsTerm.TrySetResult(_cardData);
                SetStatus(TerminalStatusCode.Online, "");


            }
        }

        private string ByteArrayToString(byte[] data)
        {
            // Turns bytes into lower-case hex, two digits each: {0x5A, 0x0F} gives "5a0f", and an
            // empty array gives an empty string.
            var hex = new StringBuilder(data.Length * 2);
            foreach (byte b in data) hex.AppendFormat("{0:x2}", b);
            return hex.ToString();
        }

        internal void GetCardStatus()
        {
            // Handles the card status message. Error code "02" or "99" with status "I" or "R"
            // marks insertion or removal. On removal it re-prompts for a swipe when fallback is
            // pending, or for insert or swipe after a "CDIV" error.
            string ErrCode = RBA_API.GetParam(PARAMETER_ID.P_ERROR_CODE);
            string Status = RBA_API.GetParam(PARAMETER_ID.P_CARD_STATUS);
            if ((ErrCode == "02" || ErrCode == "99") && Status == "I")
            {
                cardStat = "CardInserted";
            }
            else if ((ErrCode == "02" || ErrCode == "99") && Status == "R")
            {
                cardStat = "CardRemoved";
                if (Fallback.InstanceCreation().FallbackNeeded)
                {
                    Device.LogInfo("Into fallback so it's time to swipe.");
                    // Only the swipe prompt is offered once fallback is flagged; Process23Response
                    // handles the reply.
                    Process23FormRequest("M", "Please swipe card");

                }else
                    if(CardErrorMessage == "CDIV")
                {
                    Process23FormRequest("MS", "Insert or Swipe Card");
                    //need to prompt for a swipe at this point.
                }

            }
            else if (Status == "P")
            {
                // Status "P" sets the fallback flag whatever the error code is.
                cardStat = "ChipError";
                fallBack.FallbackNeeded = true; //to get here we have 3 errors.
            }
        }

        internal void MessageHandler(MESSAGE_ID msgID)
        {
            // Dispatches every message the SDK reports once InitalizeSDK has registered this
            // handler. Cases that only break are received and ignored. The form, card status, PIN,
            // tag-2, tag-3 and tag-5 cases move a transaction forward.
            switch (msgID)
            {
                case MESSAGE_ID.M_00_START:
                    break;
                case MESSAGE_ID.M_07_FW_INFO:
                    Device.ProcessUnitData();
                    break;
                case MESSAGE_ID.M_09_LED_STATUS:
                    GetCardStatus();
                    break;
                case MESSAGE_ID.M_RESTART_IND:
                    break;
                case MESSAGE_ID.M_04_SET_PAYMENT_TYPE:
                    break;
                case MESSAGE_ID.M_10_SYSTEM:
                    break;
                case MESSAGE_ID.M_23_END_FORM_ON_DEMAND:
                    break;
                case MESSAGE_ID.M_14_GET_PARAMS_TYPES:
                    break;
                case MESSAGE_ID.M_25_RESET_ONDEMAND:
                    break;                  
                case MESSAGE_ID.M_19_FILE_MANAGEMENT:
                    // The bool result of ProcessMessageM_19 is discarded here.
                    ProcessMessageM_19();
                    break;
                case MESSAGE_ID.M_23_FORMS_ON_DEMAND_REQ:
                    //start form processing.
                    Process23Response();
                    break;
                case MESSAGE_ID.M_24_START_FORM_ON_DEMAND:
                    ProcessFormEntry();
                    break; //form button pressed
                case MESSAGE_ID.M_31_PIN_OPERATION:
                    ProcessPinEntryResponse();
                    break;
                case MESSAGE_ID.M_33_TRANSDATA:
                    break;
                case MESSAGE_ID.M_33_START_PROCESSING_TRANSACTION_DATA:
                    break;
                case MESSAGE_ID.M_33_EMV_TAG_2:
                    Process33_02();
                    break; //track 2 - yeah!
                case MESSAGE_ID.M_33_EMV_TAG_3:
                    // The tag-3 message carries the data for host authorization. CollectAuthData
                    // completes tcsTerm with it, or tcsGateway on a PIN retry.
                    CollectAuthData(msgID);
                    break;
                case MESSAGE_ID.M_33_EMV_TAG_4:
                    break;
                case MESSAGE_ID.M_33_EMV_TAG_5:
                    ProcessMessage33_05();
                    break;
                case MESSAGE_ID.M_33_END_EMV_PROCESSING:
                    break;
                case MESSAGE_ID.M_33_CONFIRMATION_CODE_VERIFIED:
                    break;
                case MESSAGE_ID.M_29_DB_READ:
                    GetVarResponse();
                    break;
                case MESSAGE_ID.M_EMV_PARAMS:
                    break;
                case MESSAGE_ID.M_50_TELIUM_REBOOT:
                    Device.LogInfo("Into case m50");
                    break;
            }

        }

        private void GetVarResponse()
        {
            ERROR_ID ret;
            // Handles a data-store read reply; the value overwrites the ServiceCode field cut from
            // track 2.
            string command_type = RBA_API.GetParam(PARAMETER_ID.P_DATASTORE_TYPE);
            ServiceCode = RBA_API.GetParam(PARAMETER_ID.P_DATASTORE_VALUE);
        }

        private void ProcessPinEntryResponse()
        {
            ERROR_ID ret;
            // Handles the PIN reply for a debit swipe: encrypts the PIN block through Device,
            // marks the card as debit and completes tcsTerm. SetResult throws if tcsTerm was
            // already completed.
            string Message = RBA_API.GetParam(PARAMETER_ID.P_STATUS_COMMENTS);
            string Pin = RBA_API.GetParam(PARAMETER_ID.P_PIN_BLOCK);
  
            _cardData.DebitPIN = Device.GetEncryptedDebitPIN(Pin);
            Device.LogInfo("Debit pin generated");
            _cardData.IsDebit = true;
            tcsTerm.SetResult(_cardData);
            DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
            
        }

        internal void CollectAuthData(MESSAGE_ID sMsgID)
        {
            // Handles the EMV tag-3 message. It rebuilds listOfTagsPre, decides the entry mode,
            // extracts the PIN block, track 2 and card number into _cardData, and completes
            // tcsTerm. When the last host reply asked for a PIN retry, it completes tcsGateway
            // instead and returns early.
            listOfTagsPre.Clear();
            string Status1 = RBA_API.GetParam(PARAMETER_ID.P_TRANSDATA_STATUS);
            byte[] result_r = new byte[1];
            if (Status1 == "E") Device.LogError(" ERROR RECEIVED");
            Device.LogInfo("Tags being sent to TSYS");
            while (true)
            {
                int v2Len = RBA_API.GetTagParamLen(sMsgID);
                if (v2Len <= 0) { break; }
                int result = RBA_API.GetTagParam(sMsgID, out result_r);
                listOfTagsPre.Add(new KeyValuePair<string, string>(result.ToString("X"), ByteArrayToString(result_r)));
                // Tag 5A replaces CurrentPan whenever it appears, while 57 fills it only while it
                // is empty, so 5A wins whatever the order.
                if (result.ToString("X") == "5A" || result.ToString("X") == "57")
                {
                    if (result.ToString("X") == "5A" || string.IsNullOrEmpty(CurrentPan))
                    {
                        CurrentPan = ByteArrayToString(result_r);
                    }
                    Misc.StringsToMaskBeforeLogging = new List<string>();
                    Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
                    Device.LogInfo("Card number received", 0);
                }
               else
                {
                    Device.LogInfo("Tag Number: " + result.ToString("X") + "Tag Value: " + ByteArrayToString(result_r));
                }
            }
            Device.LogInfo("End of Tags being sent to TSYS");

            // GetEntryMode may add tags to listOfTagsPre, so it must run before the list is copied
            // into TagData.
            _cardData.EntryMode = GetEntryMode();

            _cardData.TagData = listOfTagsPre.ToDictionary(x => x.Key, y => y.Value);

            string PinBlock = "";
            // Tag 99 is handled as the PIN block.
            if (_cardData.TagData.ContainsKey("99"))
            {
                _cardData.TagData.TryGetValue("99", out PinBlock);
                if (PinBlock.Length > 0)
                {

                    _cardData.EncryptedEmvPIN = Device.GetEncryptedPIN(PinBlock);
                    Device.LogInfo("Pin block formatted after stripping FFFF");
                }

                // SendAuthorizationReponse sets PinRetryFail on response code 55. This second
                // tag-3 message then answers the pending gateway task instead of producing new
                // card data, and tcsTerm is left alone.
                if (transResponder.PinRetryFail.HasValue)
                {
                    transResponder.PinRetry = Device.GetEncryptedPIN(PinBlock);
                    ProcessPinRetry(PinBlock);
                    return;
                }
                else
                {
                    Device.LogInfo("Raw pin block received");
                }
            }

            KeyValuePair<string, string> tagData = listOfTagsPre.FirstOrDefault(x => x.Key == "57");

            if (tagData.Key != null)
            {
                // Same conversion as in Process33_02: 'd' becomes '=' and the trailing run of 'f'
                // is removed.
                _cardData.TrackData = tagData.Value.Replace("d", "=");
                if (_cardData.TrackData.EndsWith("f"))
                {
                    Device.LogInfo("The track data end with a F");
                    _cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[_cardData.TrackData.Length - 1]);
                }
            }

            Misc.StringsToMaskBeforeLogging = new List<string>();
            Misc.StringsToMaskBeforeLogging.Add(_cardData.TrackData);
            Device.LogInfo("Track data received", 0);

            // Records whether this card data comes from a fallback attempt.
            _cardData.IsFallback = fallBack.FallbackNeeded;

            if (_cardData.TrackData.EndsWith("f"))
            {
                _cardData.TrackData = _cardData.TrackData.Remove(_cardData.TrackData.Length - 1, 1);
                _cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[_cardData.TrackData.Length - 1]);
            }

            if (CurrentPan.EndsWith("f"))
            {
                Misc.StringsToMaskBeforeLogging = new List<string>();
                Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
                Device.LogInfo("Card number ends with a F", 0);
                string temp = CurrentPan.TrimEnd(CurrentPan[CurrentPan.Length - 1]);
                _cardData.CardNumber = temp;
            } 
                // The card number is CurrentPan with any trailing run of 'f' removed by the check
                // below, so "123456f" gives "123456".
                _cardData.CardNumber = CurrentPan;
                if (_cardData.CardNumber.EndsWith("f"))
            {
                _cardData.CardNumber = _cardData.CardNumber.TrimEnd(_cardData.CardNumber[_cardData.CardNumber.Length - 1]);

            }

            // The card type is the first character of CurrentPan, for example "4" for "4123...".
            // An empty CurrentPan makes First throw.
            _cardData.CardType = CurrentPan.ToArray().First().ToString();
            _cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
            _cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
            _cardData.Amount = (Convert.ToDecimal(paymentFuncs.TransactionAmount) / 100);

            ChangeTags(_cardData.TagData);
            // TrySetResult leaves an already completed tcsTerm unchanged.
            tcsTerm.TrySetResult(_cardData);
        }

        private EntryMode GetEntryMode()
        {
            // Derives the entry mode from tag 9F39 and adds default tags when they are absent. A
            // 9F39 of "05" means chip and "07" contactless; any other value stays chip. A read
            // with no 9F39 counts as contactless.
            EntryMode _cardSource = EntryMode.Chip;

            var firstTag = listOfTagsPre.FirstOrDefault(x => x.Key == "50");

            if (listOfTagsPre.Exists(x => x.Key == "9F39"))
            {
                KeyValuePair<string, string> tagData = listOfTagsPre.FirstOrDefault(x => x.Key == "9F39");
                if (tagData.Value == "05")
                {
                    _cardSource = EntryMode.Chip;
                    Device.LogInfo("Entry mode is chip");
                }
                else if (tagData.Value == "07")
                {
                    _cardSource = EntryMode.Contactless;
                    Device.LogInfo("Entry mode is CLS");
                }
            }

            else
            {
                _cardSource = EntryMode.Contactless;
                // The missing tag is added as "07" so the forwarded tags match the contactless
                // decision. 9F06 is copied from 84 when absent; if 84 is also missing, the added
                // value is null.
                listOfTagsPre.Add(new KeyValuePair<string, string>("9F39", "07"));
                var appEff = listOfTagsPre.FirstOrDefault(x => x.Key == "84");
                if (!(listOfTagsPre.Exists(X => X.Key == "9F06")))
                {
                    listOfTagsPre.Add(new KeyValuePair<string, string>("9F06", appEff.Value));
                }
                Device.LogInfo("Entry mode is CLS");
            }

            // Defaults are added only when the tag is absent, so values sent by the card are never
            // replaced.
            if (!(listOfTagsPre.Exists(x => x.Key == "9F40")))
            {
                Device.LogInfo("Tag 9F40 is missing.    Adding it.");
                listOfTagsPre.Add(new KeyValuePair<string, string>("9F40", "40 00 F0 90 01"));
            }

            if (!(listOfTagsPre.Exists(x => x.Key == "9F33")))
            {
                Device.LogInfo("Tag 9F40 is missing.    Adding it.");
                listOfTagsPre.Add(new KeyValuePair<string, string>("9F33", "E0 F8 C8"));
            }

            return _cardSource;
        }

        private void ProcessPinRetry(string Pin)
        {
           // Completes the pending gateway task with the responder's current result; TrySetResult
           // returns false if the task was already completed.
           bool ret = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
        }

        private void BeepOnDemand()
        {
            // Sends a notification with fixed tone and duration parameters; the call results are
            // not checked.
            RBA_API.SetParam(PARAMETER_ID.P_BEEP_TONE, "3");
            RBA_API.SetParam(PARAMETER_ID.P_BEEP_DURATION, "2");
            RBA_API.ProcessMessage(MESSAGE_ID.M_51_NOTIFICATION);
        }

        Task<TransactionAcknowledgment> IFullTerminal.ProcessGatewayResponseAsync(IGatewayResponse response)
        {
            // Sends the host's answer to the card and returns a new gateway task. Chip sales
            // finish in ProcessMessage33_05, at once on response code 75, or through a PIN retry.
            // The swipe, fallback, manual, contactless magstripe and refund paths complete the
            // task before returning. Replacing the source keeps a completion meant for an earlier
            // response from satisfying this one.
            tcsGateway = new TaskCompletionSource<TransactionAcknowledgment>();
            Device.LogInfo("In the function ProcessGatewayResponseAsync");
            Device.LogInfo("Value of response.status:" + response.Status.ToString());
            
            // A host error on a chip card sends a 33.04 carrying only tag 4100 and ends the
            // session. The returned task is not completed here and waits for a later completion
            // from a handler.
            if (response.Status == TransactionStatus.Error && _cardData.EntryMode == EntryMode.Chip)
            {
                ERROR_ID retCode;
                retCode = RBA_API.SetParam(PARAMETER_ID.P_33_04_STATUS, "00");
                retCode = RBA_API.SetParam(PARAMETER_ID.P_33_04_RESULT_DATA, "0");
                retCode = RBA_API.SetParam(PARAMETER_ID.P_33_04_INHIBIT_CTLS_DISPLAY, "0");
                retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 4100, "0");
                retCode = RBA_API.ProcessMessage(MESSAGE_ID.M_33_EMV_TAG_4);
                SetStatus(TerminalStatusCode.Error, Messages.ErrorOccured);
                BringSDKOffLine();
                SetStatus(TerminalStatusCode.Online, "");
                return tcsGateway.Task;
            }
            // A host error on a swipe, or any manual-entry result, shows the status, beeps and
            // ends the session. Execution then continues into the type-specific handling below.
            if ((response.Status == TransactionStatus.Error && _cardData.EntryMode == EntryMode.Swipe) || _cardData.EntryMode == EntryMode.ManualEntry)
            {
                TransactionStatus stat = response.Status;
                TORDALOR.ipp320.Controller.DeviceFormManager.InstanceCreation().CreateProcessingForm(stat.ToString());
                BeepOnDemand();
                System.Threading.Thread.Sleep(2000);
                BringSDKOffLine();
            }

            // Type 1 covers both sale and auth.
            if (paymentFuncs.TransactionType == 1)
            {
                try
                {
                    //if we didn't get a fallabck
                    if (fallBack.FallbackNeeded == false)
                    {
                        //if this is a chip card/contactless.
                        if (CardSource == EntryMode.Contactless || CardSource == EntryMode.Chip)
                        {
                            //This keeps us from updating the console with a successful transaction when it's actually an empv/tap signture request.
                            if (_cardData.IsContactlessMagStripe == false)
                            {
                                // ManageD1011 adds D1011 and 8A to the host's tag set before
                                // SendAuthorizationReponse reads them. With no tags, nothing is
                                // sent to the card.
                                if (response.EmvTags != null)
                                {
                                    ManageD1011(response.EmvTags, response.Status);
                                    SendAuthorizationReponse(response.EmvTags, response.Status);
                                }
                            }
                            else
                            {
                                ProcessSwipeApproval(response);
                            }
                        }
                        else //we're in the process of doing a fallback
                        {
                            ProcessSwipeApproval(response);
                        }
                    }
                    else //we got a fallabck, or we're doing a swipe.
                    {
                        ProcessSwipeApproval(response);
                    }

                    // D1011 is present when ManageD1011 added it or the host sent it; "00" or "05"
                    // ends the session here after the beep.
                    string TransResponse = "";
                    if (response.EmvTags != null)
                    {
                        if (response.EmvTags.ContainsKey("D1011"))
                        {
                            response.EmvTags.TryGetValue("D1011", out TransResponse);
                        }
                    }
                    BeepOnDemand();
                    System.Threading.Thread.Sleep(1000);
                    if (TransResponse == "00" || TransResponse == "05")
                    {
                        BringSDKOffLine();
                    }
                    TransactionStatus x = response.Status;
                }catch(Exception e)
                {
                    // Exceptions are logged and swallowed, so the returned task can stay pending.
                    Device.LogInfo("Type of exception raised in ProcessGatewayResponseAsync:" + e.GetType());
                }
            }
            else if (paymentFuncs.TransactionType == 3)
            {
                // Refunds take one path whatever the entry method.
                ProcesRefundApproval(response);
            }

            return tcsGateway.Task;
        }//ProcessGatewayResponseAsync

        //for swipes / fallback this handles the response
        private void ProcessSwipeApproval(IGatewayResponse response)
        {
            // Shows the host status, beeps, and sets Approved or Declined for the listener; other
            // statuses skip that step. It then waits 2 seconds, ends the session and only then
            // completes the gateway task.
            transResponder.TransStatus = response.Status;
            TransactionStatus stat = response.Status;
            DeviceFormManager.InstanceCreation().CreateProcessingForm(stat.ToString());
            BeepOnDemand();
            if (response.Status == TransactionStatus.Approved)
            {
                SetStatus(TerminalStatusCode.Approved, Messages.Approved);
            }
            else if (response.Status == TransactionStatus.Declined)
            {
                SetStatus(TerminalStatusCode.Declined, Messages.Decline);
            }
            System.Threading.Thread.Sleep(2000);
            BringSDKOffLine();
            SetStatus(TerminalStatusCode.Online, "");
            tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
        }

        //Handles the processing of refunds card / csl / fallabck / swipe only differe is the end result.
        private void ProcesRefundApproval(IGatewayResponse response)
        {
            // Shows the status and waits 5 seconds. Unlike the swipe path, it completes the
            // gateway task before ending the device session and sets no listener status.
            transResponder.TransStatus = response.Status;
            TransactionStatus stat = response.Status;
            DeviceFormManager.InstanceCreation().CreateProcessingForm(stat.ToString());
            BeepOnDemand();
            System.Threading.Thread.Sleep(5000);
            tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
            BringSDKOffLine();
            
        }

        internal void ManageD1011(Dictionary<string, string> EmvTags, TransactionStatus stat)
        {
            // Adds D1011 from the host's RCDE tag, trimmed, so " 00" becomes "00". When the host
            // sent no 8A, it adds 8A as "00" for approved or "05" otherwise. It changes the
            // caller's dictionary, and Add throws if D1011 is already present.
            string ResponseCode = "";
            bool TryGetRCDE = EmvTags.TryGetValue("RCDE", out ResponseCode);
            string d8A = "05";
            if (EmvTags != null)
            {

                if (TryGetRCDE)
                {
                    EmvTags.Add("D1011", ResponseCode.Trim());
                }

                if (!EmvTags.ContainsKey("8A"))
                {
                    if (stat == TransactionStatus.Approved)
                    {
                        EmvTags.Add("8A", "00");
                    }
                    else
                    {
                        EmvTags.Add("8A", "05");
                    }
                }
            }
        }

        private void SendAuthorizationReponse(Dictionary<string, string> emvTags, TransactionStatus stat)
        {
           
            // Builds and sends the 33.04 reply that gives the card the host decision. Issuer
            // script tags 71 and 72 and tag 91 are added when present, then 8A, and D1011 only for
            // response codes 00, 01, 05, 10 and 55. Code 55 marks a PIN retry handled by the next
            // tag-3 message, and code 75 completes the gateway task at once. Other outcomes are
            // completed later in ProcessMessage33_05.
            IssuerScripts scripts = IssuerScripts.InstanceCreation();
            Device.LogInfo("Entering SendAuth response");

            ERROR_ID retCode;
            retCode = RBA_API.SetParam(PARAMETER_ID.P_33_04_STATUS, "00");
            retCode = RBA_API.SetParam(PARAMETER_ID.P_33_04_RESULT_DATA, "0");
            retCode = RBA_API.SetParam(PARAMETER_ID.P_33_04_INHIBIT_CTLS_DISPLAY, "0");

           
            string data91 = "";
            string result_str = "";
            string responseCode = "";
            string data8A = "";

            SetStatus(TerminalStatusCode.StartTransaction, Messages.Processing);
            // GetIssuerScripts fills Script71 and Script72 from the host tags before their lengths
            // are checked.
            scripts.GetIssuerScripts(emvTags);
            emvTags.TryGetValue("91", out data91);
            emvTags.TryGetValue("D1011", out responseCode);
            emvTags.TryGetValue("8A", out data8A);

            if (!fallBack.FallbackNeeded)
            {
                if (stat == TransactionStatus.Approved)
                {
                    Device.LogInfo("Value of tag 91 from TSYS is:" + data91);
                    if (scripts.Script71.Length > 0)
                    {
                        // The tag numbers are passed as decimals: 113, 114, 145 and 138 are hex
                        // 71, 72, 91 and 8A, and 4113 below is hex 1011.
                        retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 113, Device.StringToByteArray(scripts.Script71));
                    }

                    if (scripts.Script72.Length > 0)
                    {
                        retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 114, Device.StringToByteArray(scripts.Script72));
                    }

                    if (!String.IsNullOrEmpty(data91))
                    {
                        retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 145, Device.StringToByteArray(data91));
                    }

                    Device.LogInfo("Setting tag 8A to 00");
                    // ProcessMessage33_05 later branches on the TransStatus set here.
                    transResponder.TransStatus = TransactionStatus.Approved;
                    SetStatus(TerminalStatusCode.Approved, Messages.Approved);
                }
                else
                {
                    transResponder.TransStatus = TransactionStatus.Declined;
                    if (scripts.Script71.Length > 0)
                    {
                        retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 113, Device.StringToByteArray(scripts.Script71));
                    }

                    if (scripts.Script72.Length > 0)
                    {
                        retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 114, Device.StringToByteArray(scripts.Script72));
                    }

                    if (!String.IsNullOrEmpty(data91))
                    {
                        retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 145, Device.StringToByteArray(data91));
                    }

                    if (responseCode == "55")
                    {
                        // With PinRetryFail set, the card's next tag-3 message completes
                        // tcsGateway through ProcessPinRetry instead of completing tcsTerm.
                        transResponder.PinRetryFail = true;
                        SetStatus(TerminalStatusCode.Awaitreply, Messages.BadPin);
                    }
                    else
                    {
                        SetStatus(TerminalStatusCode.Declined, Messages.CardDecline);
                    }
                }

                // 8A is sent after both branches. ManageD1011 makes sure it exists when the tags
                // came through ProcessGatewayResponseAsync.
                retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 138, data8A);

                if (responseCode == "00" || responseCode == "01" || responseCode == "05" || responseCode == "10" || responseCode == "55")
                {
                    retCode = RBA_API.AddTagParam(MESSAGE_ID.M_33_EMV_TAG_4, 4113, responseCode);
                }

                retCode = RBA_API.ProcessMessage(MESSAGE_ID.M_33_EMV_TAG_4);

                // Code 75 gets its own completion here because the card flow is ended right away
                // with the done message.
                if (responseCode == "75")
                {
                    FormManager.CreateProcessingForm("Pin Retry Exceeded");
                    System.Threading.Thread.Sleep(1000);
                    BeepOnDemand();
                    transResponder.RejectionMessage = "Pin retry exceeded";
                    transResponder.TransStatus = TransactionStatus.Declined;
                    bool ret = tcsGateway.TrySetResult(TransactionAcknowledgment.CreateAcceptanceResponse(emvTags));
                    BringSDKOffLine();
                }
                Device.LogInfo("After 33_04 the SDK returned success");
                
            }

        }

        private static byte[] GetBytes(string str)
        {
            // Copies the string's UTF-16 code units byte for byte, two per character; on a
            // little-endian machine "AB" gives 41 00 42 00.
            var bytes = new byte[str.Length * sizeof(char)];
            Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Releases nothing; the SDK link stays open until Disconnect is called.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        private void CancelTransaction()
        {
            //add cancel 33_09 with C
            SetEMVData_33_09("", "C");
        }
        internal Task<string> ShowAmtForm(string Mode)
        {
            // Shows the amount confirmation form and returns a task completed with the pressed
            // button id. The first group, widget and item are set and the rest added, two triples
            // per button: one with item "S" and one with its label.
            tcsForm = new TaskCompletionSource<string>();

            ERROR_ID ret;
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_ID, TORDALOR.ipp320.Controller.DeviceFormManager.InstanceCreation().Forms["Payment"]);
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_LIST_GROUP, "T");
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "SPROMPT6");
            // The text reads, for example, "Confirm Sale: $1250" for an amount of "1250".
            // Convert.ToDecimal parses with the current culture, the same one used when the amount
            // was stored with ToString.
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "Confirm " + Mode + ": $" + Convert.ToDecimal(Payments.InstanceCreation().TransactionAmount));
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_GROUP, "B");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "btnc");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "S");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_GROUP, "B");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "btnc");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "Yes");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_GROUP, "B");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "btnb");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "S");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_GROUP, "B");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "btnb");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "Cancel");
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_24_START_FORM_ON_DEMAND);
            //store mode in our singleton class for future use
            TORDALOR.ipp320.Controller.DeviceFormManager.InstanceCreation().CurrentMode = Mode;
            return tcsForm.Task;
        }

        internal Task<string> ShowPaymentTypeForm()
        {
            // Shows the Credit and Debit choice, built the same way as the amount form;
            // ProcessFormEntry completes the returned task.
            tcsForm = new TaskCompletionSource<string>();
            ERROR_ID ret;

            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_ID, TORDALOR.ipp320.Controller.DeviceFormManager.InstanceCreation().Forms["Payment"]);
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_LIST_GROUP, "T");
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "SPROMPT6");
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "Select Payment Type");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_GROUP, "B");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "btnc");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "S");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_GROUP, "B");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "btnc");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "Credit");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_GROUP, "B");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "btnb");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "S");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_GROUP, "B");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_WIDGET, "btnb");
            ret = RBA_API.AddParam(PARAMETER_ID.P_FORM_LIST_CHOICEITEM, "Debit");
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_24_START_FORM_ON_DEMAND);
            //store form in singleton
            FormManager.CurrentForm = TORDALOR.ipp320.Controller.DeviceFormManager.InstanceCreation().Forms["Payment"];
            return tcsForm.Task;
        }

        internal void ShowOfflineForm()
        {
            // Shows the offline form and records it as current; a missing "Offline" entry in Forms
            // throws KeyNotFoundException.
            ERROR_ID ret;
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_ID, "OffLine.K3Z");
            FormManager.CurrentForm = TORDALOR.ipp320.Controller.DeviceFormManager.InstanceCreation().Forms["Offline"];
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_24_START_FORM_ON_DEMAND);

        }

        internal void ProcessSwipe()
        {
            // Fills _cardData from the last swipe: the amount in cents divided by 100, track 3 as
            // the track data, and CurrentPan as the part of track 2 before the first '='. For
            // ";123456=2512101", CurrentPan becomes ";123456". A track 2 with no '=' is taken
            // whole, and a null track 2 throws.
            _cardData.Amount = (Convert.ToDecimal(paymentFuncs.TransactionAmount)) / 100;
            _cardData.TrackData = SwipeTrack3; 
            string[] t2 = SwipeTrack2.Split(new string[] { "="}, StringSplitOptions.None);
            CurrentPan = t2[0];
            _cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
            _cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
            Device.LogInfo("Amount = " + _cardData.Amount.ToString());
            Device.LogInfo("Fallback = " + _cardData.IsFallback.ToString());
        }

        private void SetEMVData_33_09(string sData, string sCommand)
        {
            ERROR_ID ret;

            // Sends a 33.09 message with fixed reply fields and the given command type;
            // CancelTransaction passes "C".
            ret = RBA_API.SetParam(PARAMETER_ID.P_REPLY_VALID, "00");
            ret = RBA_API.SetParam(PARAMETER_ID.P_REPLY_LEN, "0");
            ret = RBA_API.SetParam(PARAMETER_ID.P_REPLY_VALUE, "0");
            ret = RBA_API.SetParam(PARAMETER_ID.P_CMD_TYPE, sCommand);
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_33_MESSAGE_AFTER_IDLE);

        }

        internal void ProcessMessage33_05()
        {
            // Handles the tag-5 message that ends an EMV transaction. It reads every tag, applies
            // the device's error text from tag 1010 and the confirmation byte from tag 1003, and
            // unless fallback was flagged, settles transResponder's status and completes
            // tcsGateway. When fallback is flagged, the gateway task is not completed here and the
            // status is not returned to Online.
            Device.LogInfo("In the function ProcessMessage33_05");
            // True when the 33.01 snapshot's application-selected field was "-"; passed on to
            // HandleCDIV.
            Boolean AppSelected = CurrentTransStatus.AppSelected == "-";
            char X1 = '\0';
            listOfTagsPost.Clear();
            string Status1 = RBA_API.GetParam(PARAMETER_ID.P_EMV_STATUS);
            byte[] result_r = new byte[1];
            if (Status1 == "E") Device.LogError("ERROR Processing Message 33.05");

            while (true)
            {
                int v2Len = RBA_API.GetTagParamLen(MESSAGE_ID.M_33_EMV_TAG_5);
                if (v2Len <= 0) { break; }
                int result = RBA_API.GetTagParam(MESSAGE_ID.M_33_EMV_TAG_5, out result_r);
                listOfTagsPost.Add(new KeyValuePair<string, string>(result.ToString("X"), ByteArrayToString(result_r)));
                if (result.ToString("X") == "1003")
                {
                    X1 = ProcessConfirmationResponse(result_r);
                }

                if (result.ToString("X") == "5A" || result.ToString("X") == "57")
                {
                    // Unlike the other tag loops, every 5A or 57 replaces CurrentPan, so the last
                    // one read wins.
                    CurrentPan = ByteArrayToString(result_r);
                    Misc.StringsToMaskBeforeLogging = new List<string>();
                    Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
                    Device.LogInfo("Card number received", 0);
                }
                else
                {
                    Device.LogInfo("Tag Number: " + result.ToString("X") + "Tag Value: " + ByteArrayToString(result_r));
                }
            }

            // Duplicate tag numbers make ToDictionary throw.
            var listOfValues = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);

            // Tag 1010 carries error text in hex, and each known text is tested on its own.
            if(listOfValues.ContainsKey("1010"))
            {
                string ErrorMessageHex = listOfValues["1010"];
                if (Device.ConvertToAscii(ErrorMessageHex) == "CNSUP")
                {
                    Device.LogInfo("Into card not supported.  setting fallback flag");
                    // A card the chip reader cannot handle switches the transaction to fallback,
                    // which also skips the completion block below.
                    fallBack.FallbackNeeded = true;
                    fallBack.ReasonforFallBack = FallbackReason.ChipError;
                }

                if (Device.ConvertToAscii(ErrorMessageHex) == "CDIV")
                {
                    CardRetryCounter++;
                    CardErrorMessage = "CDIV";
                    // CardErrorMessage stays "CDIV", so GetCardStatus re-prompts on removal and
                    // Process23Response restarts EMV on reinsertion, until HandleCDIV reaches its
                    // limit.
                    HandleCDIV(AppSelected);
                }

                if (Device.ConvertToAscii(ErrorMessageHex) == "CRPRE")
                {
                    // A card pulled early becomes a cancellation, completed below through the
                    // Cancelled case unless fallback was also flagged.
                    transResponder.ErrorCode = ErrorCode.ChipError;
                    transResponder.EmvCode = EmvRejectionCode.CardRemoved;
                    transResponder.TransStatus = TransactionStatus.Cancelled;
                    transResponder.RejectionMessage = "Card removed prematurely";
                    SetStatus(TerminalStatusCode.Cancelled, Messages.CardRemoved);
                    BringSDKOffLine();
                }

                if (Device.ConvertToAscii(ErrorMessageHex) == "CAN")
                {
                    transResponder.EmvCode = EmvRejectionCode.CustomerCancel;
                    transResponder.TransStatus = TransactionStatus.Cancelled;
                    transResponder.RejectionMessage = "Transaction Cancelled By Customer";
                    SetStatus(TerminalStatusCode.Cancelled, Messages.CustomerCancel);
                    BringSDKOffLine();
                }
                
            }//end of checking for error codes
            if (!fallBack.FallbackNeeded)
            {
                // A host approval is turned into a decline when the card's 9F27 is "00".
                if(transResponder.TransStatus == TransactionStatus.Approved)
                {
                    if (listOfTagsPost.Exists(x => x.Key == "9F27"))
                    {
                        if (listOfTagsPost.FirstOrDefault(x => x.Key == "9F27").Value == "00")
                        {
                            transResponder.TransStatus = TransactionStatus.Declined;
                            transResponder.EmvCode = EmvRejectionCode.CardDeclined;
                            transResponder.RejectionMessage = "Card declined the transaction";
                        }
                    }
                }

                // A 'D' confirmation byte from tag 1003 also forces a decline and ends the
                // session.
                if (X1 == 'D')
                {
                    transResponder.TransStatus = TransactionStatus.Declined;
                    BringSDKOffLine();
                }

                // Approved, Cancelled and Declined each store the tags, convert tag 50, clear all
                // SDK parameters and complete tcsGateway. Declined also overwrites the rejection
                // message with "Declined". Error and any other status leave the task pending.
                switch (transResponder.TransStatus)
                {
                    case TransactionStatus.Approved:
                        transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);
                        ChangeTags(transResponder.TransactionTags);
                        RBA_SDK.RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.P_CLEAR_ALL);
                        bool ret = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
                        break;
                    case TransactionStatus.Cancelled:
                        transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);
                        ChangeTags(transResponder.TransactionTags);
                        RBA_SDK.RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.P_CLEAR_ALL);
                        bool ret2 = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
                        break;
                    case TransactionStatus.Declined:
                        transResponder.RejectionMessage = "Declined";
                        transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);
                        ChangeTags(transResponder.TransactionTags);
                        RBA_SDK.RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.P_CLEAR_ALL);
                        bool ret3 = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
                        
                        break;
                    case TransactionStatus.Error:
                        break;
                }//end of transaction status check
                Device.LogInfo("Out of function ProcessMessage33_05");
                // The listener goes back to Online only on the non-fallback path.
                SetStatus(TerminalStatusCode.Online, "");
            }

        }//ProcessMessage33_05

        //Handles when we get a cdiv or communications error from the scanner.   Swipe is the fallback,
        private void HandleCDIV(bool AppSelected)
        {
            // The check is for exactly 3. The third "CDIV" clears the message, so the next removal
            // prompts for a swipe through the fallback branch of GetCardStatus instead of insert
            // or swipe. The counter returns to zero only in InitTransData.
            if (CardRetryCounter == 3)
            {
                CardErrorMessage = "";
                fallBack.FallbackNeeded = true;
                fallBack.ReasonforFallBack = FallbackReason.EmvLimitExceeded;
            }
        }


        internal void ProcessMessage70()
        {
            // Replaces the prompt text on the SPROMPT6 widget with "Processing...".
            ERROR_ID ret;
            ret = RBA_API.SetParam(PARAMETER_ID.P_LIST_WIDGET, "SPROMPT6");
            ret = RBA_API.SetParam(PARAMETER_ID.P_TEXT, "Processing...");
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_70_UPDATE_LIST_AND_TEXT);
        }

        internal char ProcessConfirmationResponse(byte[] tagData)
        {
            // Reads the first byte as a character, so 0x44 gives 'D'; an empty array throws
            // IndexOutOfRangeException.
            return Convert.ToChar(tagData[0]);
        }

        private void ChangeTags(Dictionary<string, string> tags)
        {
            // Rewrites tag 50 from hex to text through Device.ConvertToAscii, in the dictionary
            // given, and logs 9F06 and 84. Callers pass the same dictionary they hand on, so
            // consumers see the converted value.
            if (tags.ContainsKey("50"))
                {
                    Device.LogInfo("Value of Tag 50 in HEX: " + tags["50"].ToString());
                    String tag50 = Device.ConvertToAscii(tags["50"].ToString());
                    Device.LogInfo("Value of Tag 50 in Ascii: " + tag50);
                    tags["50"] = tag50;
                }
                if (tags.ContainsKey("9F06"))
                {
                    Device.LogInfo("Value of Tag 9F06 is: " + tags["9F06"].ToString());
                }

                if (tags.ContainsKey("84"))
                {
                    Device.LogInfo("Value of Tag 84 is: " + tags["84"].ToString());
                }
            
        }

        internal bool ProcessMessageM_19()
        {
            // Handles a file-management message by requesting a data-store read and testing the
            // value read back. It returns true when the entry type is "2" and the value starts
            // with '2' or '6', and false otherwise, including for an empty value.
            ERROR_ID retCode;

            string request_type = RBA_API.GetParam(PARAMETER_ID.P_FILE_COMMAND_CMD);
            string fileName = RBA_API.GetParam(PARAMETER_ID.P_FILE_NAME);

            retCode = RBA_API.SetParam(PARAMETER_ID.P_DATASTORE_ID, "000394"); //data store service code is 000394
            retCode = RBA_API.ProcessMessage(MESSAGE_ID.M_29_DB_READ);
            string temp = RBA_API.GetParam(PARAMETER_ID.P_FILE_STATUS);
            string fileData = RBA_API.GetParam(PARAMETER_ID.P_FILE_DATA);
            // This local hides the ServiceCode field, which stays unchanged.
            string ServiceCode = "";

            if (RBA_API.GetParam(PARAMETER_ID.P_DATASTORE_TYPE) == ("2"))
                ServiceCode = RBA_API.GetParam(PARAMETER_ID.P_DATASTORE_VALUE); //string data store
            if (ServiceCode != "" && (ServiceCode[0] == '2' || ServiceCode[0] == '6'))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void GetServiceCode()
        {
            // Requests the same data-store entry; the value goes to a local that hides the field,
            // so nothing is kept.
            string ServiceCode = "";

            ERROR_ID retCode;

            retCode = RBA_API.SetParam(PARAMETER_ID.P_DATASTORE_ID, "000394"); //data store service code is 000394
            retCode = RBA_API.ProcessMessage(MESSAGE_ID.M_29_DB_READ);
            string return_type = RBA_API.GetParam(PARAMETER_ID.P_DATASTORE_TYPE);
            ServiceCode = RBA_API.GetParam(PARAMETER_ID.P_DATASTORE_VALUE);
        }

        private string GetServiceCode(string Track2)
        {
            // Cuts the service code from track 2 text: after '=' come four expiry digits, then
            // three service-code digits, so ";123456=2512101" gives "101". An empty track sets an
            // error status and returns an empty string. A track without '=', or with a short
            // second part, throws.
            string serviceCode = "";
            if(String.IsNullOrEmpty(Track2))
            {
                serviceCode = "";
                SetStatus(TerminalStatusCode.Error, Messages.CardSwipeFail);
            }
            else
            {
                string[] splitTracks = Track2.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                
                serviceCode = splitTracks[1].Substring(4, 3);
            }
            
            return serviceCode;
        }

        private string GetEMVTagData(string CmdType, string TagName)
        {
            // Asks the device for one EMV parameter and returns the hex of the last tag value
            // read. If the request fails or no tag comes back, the initial one-byte array is
            // converted instead, giving "00".
            ERROR_ID sRetCode;
            byte[] result_r = new byte[1];
            sRetCode = RBA_API.SetParam(PARAMETER_ID.P_33_10_STATUS, "00");
            sRetCode = RBA_API.SetParam(PARAMETER_ID.P_33_10_RESULT_DATA, "0");
            sRetCode = RBA_API.SetParam(PARAMETER_ID.P_33_10_INHIBIT_CTLS_DISPLAY, "0");
            sRetCode = RBA_API.SetParam(PARAMETER_ID.P_EMV_CMD, CmdType);
            sRetCode = RBA_API.SetParam(PARAMETER_ID.P_TAG_NBR, TagName);
            sRetCode = RBA_API.ProcessMessage(MESSAGE_ID.M_EMV_PARAMS);

            if (sRetCode == ERROR_ID.SUCCESS)
            {
                while (true)
                {
                    int v2Len = RBA_API.GetTagParamLen(MESSAGE_ID.M_EMV_PARAMS);
                    if (v2Len <= 0) { break; }
                    int result = RBA_API.GetTagParam(MESSAGE_ID.M_EMV_PARAMS, out result_r);
                }
            }

            return ByteArrayToString(result_r);
        }

        internal void EMVTransInitiation(string Amt, string Suspend = "", string Update = "")
        {
            // Sends 33.00 to start an EMV transaction with the given suspend and update values;
            // OnDemandTransaction follows it with ProcessMessage33_01.
            ERROR_ID ret;
            // Initialize an EMV Transaction.
            ret = RBA_API.SetParam(PARAMETER_ID.P_33_00_STATUS, "00");
            ret = RBA_API.SetParam(PARAMETER_ID.P_33_00_RESULT_DATA, "0");
            ret = RBA_API.SetParam(PARAMETER_ID.P_33_00_INHIBIT_CTLS_DISPLAY, "0");
            ret = RBA_API.SetParam(PARAMETER_ID.P_TRANSDATA_SUSPEND, Suspend);
            ret = RBA_API.SetParam(PARAMETER_ID.P_TRANSDATA_UPDATE, Update);
            ret = RBA_API.SetParam(PARAMETER_ID.P_TRANSDATA_AMT, "5000");
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_33_TRANSDATA);

        }

        internal void Process23FormRequest(string Readers, string Prompt)
        {
            // Form
            ERROR_ID ret;
            // Select foms
            ret = RBA_API.SetParam(PARAMETER_ID.P_23_FORM_NAME, "COD.K3Z");
            // Requests the card-prompt form with the given reader set and prompt. Callers pair
            // "MS" with "Insert or Swipe Card", "M" with "Please swipe card" and "CS" with "Insert
            // card". The reply reaches Process23Response.
            ret = RBA_API.SetParam(PARAMETER_ID.P_FORM_MSG_PROMPTS, Prompt);
            ret = RBA_API.SetParam(PARAMETER_ID.P_DEVICE_CONTROL_3, Readers);
            ret = RBA_API.ProcessMessage(MESSAGE_ID.M_23_FORMS_ON_DEMAND_REQ);
        }

        private Task<string> ProcessPaymentType(string Readers, string Message)
        {
            // Replaces tcsFormResult before sending the request, so the reply completes this wait
            // and not an earlier one.
            tcsFormResult = new TaskCompletionSource<string>();
            Process23FormRequest(Readers, Message);
            return tcsFormResult.Task;
        }

        internal void Process23Response()
        {
            // Handles the card-prompt reply. The result letter sets the entry mode: "E" and "C"
            // contactless, "S" chip, "H" manual entry, "M" swipe. Manual entry, contactless
            // magstripe and swipes during fallback complete tcsTerm here. The trailing
            // TrySetResult completes tcsFormResult for any branch that has not.
            bool ret;

            //this is the card status
            string resultData = RBA_API.GetParam(PARAMETER_ID.P_DEVICE_CONTROL_1);
            SwipeTrack2 = RBA_API.GetParam(PARAMETER_ID.P_SWIPE_TRACK_2);
            SwipeTrack3 = RBA_API.GetParam(PARAMETER_ID.P_SWIPE_TRACK_3);
            string formName = RBA_API.GetParam(PARAMETER_ID.P_23_FORM_NAME);
            string status = RBA_API.GetParam(PARAMETER_ID.P_RESULT_DATA);


            //This is what we get on a naughty smart card.
            if (status == "E")
            {
                // Only the entry mode is recorded; tcsTerm is not completed in this branch.
                CardSource = EntryMode.Contactless;
                _cardData.EntryMode = EntryMode.Contactless;
                ret = tcsFormResult.TrySetResult(status);
            }
            else if (status == "C")
            {
                
                CardSource = EntryMode.Contactless;
                _cardData.IsContactlessMagStripe = true;
                Device.LogInfo("This is a contactless magstripe");
                // The card is handled as a swipe: ProcessSwipe reads its tracks, and tcsTerm is
                // completed at once.
                ProcessSwipe();
                ProcessMessage70();
                DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                Device.LogInfo("Processing this transactionns as a swipe");
                tcsTerm.TrySetResult(_cardData);
                ret = tcsFormResult.TrySetResult(status);
            }
            else if (status == "S")
            {
                CardSource = EntryMode.Chip;
                _cardData.EntryMode = EntryMode.Chip;

                //this is memorializing that we're trying with a chip card before doing a fallback.
                if (CardErrorMessage == "CDIV")
                {
                    // After a "CDIV", the reinsertion prompt came from GetCardStatus rather than
                    // OnDemandTransaction, so the EMV transaction is restarted here.
                    EMVTransInitiation(paymentFuncs.TransactionAmount);
                }
                ret = tcsFormResult.TrySetResult(status);
            }
            else if (status == "H")
            {
                CardSource = EntryMode.ManualEntry;
                _cardData.EntryMode = EntryMode.ManualEntry;
                ProcessSwipe();
                DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                Device.LogInfo("Processing this transactionns as a swipe even though this is a manual entry");
                transResponder.TransactionTags = new Dictionary<string, string>();
                tcsTerm.TrySetResult(_cardData);
                ret = tcsFormResult.TrySetResult(status);
            }
            else if (status == "M")
            {
                SetStatus(TerminalStatusCode.StartTransaction, Messages.CardSwipeSuccess);
                CardSource = EntryMode.Swipe;
                transResponder.Swipe = true;
                _cardData.EntryMode = EntryMode.Swipe;

                        // GetServiceCode returns "" for an empty track, and then none of the
                        // prefix checks below match.
                        ServiceCode = GetServiceCode(SwipeTrack2);
                        if (fallBack.FallbackNeeded)
                        {

                            // During fallback, a service code starting with 2 or 6 marks the card
                            // data as fallback with the stored reason, and one starting with 1 is
                            // sent as a plain swipe. Any other service code leaves tcsTerm
                            // uncompleted.
                            if (ServiceCode.StartsWith("2") || ServiceCode.StartsWith("6"))
                            {
                                _cardData.EntryMode = EntryMode.Fallback;
                                fallBack.ReasonforFallBack = fallBack.ReasonforFallBack;
                                _cardData.Fallback = fallBack.ReasonforFallBack;
                                _cardData.IsFallback = true;
                                Device.LogInfo("Fallback is needed going to process swipe");
                                ProcessSwipe();
                                ProcessMessage70();

                                DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                                transResponder.TransactionTags = new Dictionary<string, string>();
                                tcsTerm.TrySetResult(_cardData);
                                ret = tcsFormResult.TrySetResult(status);

                            }else if (ServiceCode.StartsWith("1"))
                            {
                                _cardData.IsFallback = false;
                                Device.LogInfo("Even though we got a message of CNSUP we are still going to do a swipe but no fallabcks");
                                ProcessSwipe();
                                DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                                transResponder.TransactionTags = new Dictionary<string, string>();
                                tcsTerm.TrySetResult(_cardData);
                                ret = tcsFormResult.TrySetResult(status);
                            }
                        }
                        else
                        {
                            // Without fallback, a card whose service code starts with 2 or 6 is
                            // sent back for insertion. The return skips the trailing completion,
                            // so OnDemandTransaction keeps waiting for the next prompt reply.
                            if (ServiceCode.StartsWith("2") || ServiceCode.StartsWith("6"))
                            {
                                FormManager.CreateProcessingForm("Chip card detected");
                                System.Threading.Thread.Sleep(1000);
                                BeepOnDemand();
                                ChipCardSwipe = true;
                                Process23FormRequest("CS", "Insert card");
                                return;
                            }
                            else if (ServiceCode.StartsWith("1"))
                            {
                                // A plain swipe leaves tcsTerm for OnDemandTransaction, which next
                                // shows the payment-type form.
                                _cardData.EntryMode = EntryMode.Swipe;
                                _cardData.IsFallback = false;
                            }
                               
                        }
                
            }//end of form status "M"

            // Reached by every branch except the chip-card re-prompt; TrySetResult does nothing
            // when a branch already completed the source.
            SetStatus(TerminalStatusCode.ProcessingOnline, Messages.RequestSent); //initiating swipe
            ret = tcsFormResult.TrySetResult(status);
        }//end of function


        private void ProcessMessage33_01(string SuspendStep)
        {
            // Sends 33.01 to start EMV processing and snapshots the device's EMV status fields
            // into CurrentTransStatus.
            CurrentTransStatus = new EMVStatus();
            ERROR_ID retCode;
            // All parameters are cleared first so values set for earlier messages are not sent
            // with this one.
            retCode = RBA_API.ResetParam(PARAMETER_ID.P_CLEAR_ALL);
            retCode = RBA_API.SetParam(PARAMETER_ID.P_33_01_STATUS, "00");
            retCode = RBA_API.SetParam(PARAMETER_ID.P_33_01_RESULT_DATA, "0");
            retCode = RBA_API.SetParam(PARAMETER_ID.P_33_01_INHIBIT_CTLS_DISPLAY, "0");
            //we have to do this because sometimes the suspend value gets stuck.
            if (SuspendStep != String.Empty) retCode = RBA_API.SetParam(PARAMETER_ID.P_STATUS_READ_MASK, SuspendStep);
            retCode = RBA_API.ProcessMessage(MESSAGE_ID.M_33_START_PROCESSING_TRANSACTION_DATA);
            CurrentTransStatus.CardStatus = RBA_API.GetParam(PARAMETER_ID.P_EMV_CARD_STATUS);
            CurrentTransStatus.EmvStarted = RBA_API.GetParam(PARAMETER_ID.P_EMV_STARTED);
            CurrentTransStatus.EmvComplete = RBA_API.GetParam(PARAMETER_ID.P_EMV_COMPLETE);
            CurrentTransStatus.LangSelected = RBA_API.GetParam(PARAMETER_ID.P_LANG_SELECTED);
            CurrentTransStatus.AppSelected = RBA_API.GetParam(PARAMETER_ID.P_APP_SELECTED);
            CurrentTransStatus.AppConfirmed = RBA_API.GetParam(PARAMETER_ID.P_APP_CONFIRMED);
        }
    }//EoC
}//EoNS
