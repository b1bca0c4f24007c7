/*
 * Drives a card terminal through RBA_SDK in asynchronous mode: requests go out through
 * RBA_API.SetParam and ProcessMessage, and each reply arrives at MessageHandler, which dispatches
 * it by message ID. GetTransactionDataAsync waits on terminal forms whose task sources the reply
 * handlers complete. It then reads a swipe, keyed or contactless magstripe entry directly, or
 * starts an EMV chip sequence whose 33.02 and 33.03 replies fill _cardData and complete tcsTerm.
 * ProcessGatewayResponseAsync finishes a swipe at once, or sends 33.04 so that the 33.05 reply
 * completes tcsGateway. InitTransData resets the per-transaction fields, which both the caller's
 * thread and the reply handlers write.
 */
using RBA_SDK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.Garlabex.IPP320;
using TORDALOR.ipp320.Controller;
using System.Text;
using System.Text.RegularExpressions;
using System.Configuration;
using System.IO;
using System.ComponentModel.Composition;
using TORDALOR.CardPresent.Terminals.Logging;
using System.Threading;

namespace TORDALOR.Garlabex.IPP320P2PE
{
    /// <summary>
    /// Exported through MEF as an ITerminal, so a composition container can discover this class and
    /// create it.
    /// </summary>
    [Export(typeof(ITerminal))]
    [Terminal("TORDALOR.Garlabex.IPP320P2PE")]
    public class TerminalFunctions : IFullTerminal, ITerminal2
    {
        /// <summary>
        /// Signature for status notifications; the status changes themselves go through SetStatus
        /// and the parameterless termStatusChange callback.
        /// </summary>
        public delegate void StatusChangedEventHandler(TerminalStatusCode statusCode, string message);
        /// <summary>
        /// Stored in paymentFuncs.TransactionType and compared in Process33_02,
        /// ProcessGatewayResponseAsync and its helpers to choose the purchase or refund path;
        /// PreAuth also uses this value.
        /// </summary>
        private const int PurchaseTransactionType = 1;
        private const int RefundTransactionType = 3;
        /// <summary>
        /// Tags read from the 33.03 reply by CollectAuthData. GetEntryMode may append defaults
        /// before the list becomes _cardData.TagData, so keys must stay unique or ToDictionary
        /// throws.
        /// </summary>
        private List<KeyValuePair<string, string>> listOfTagsPre = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Tags read from the 33.05 reply. The list is rebuilt on every call to ProcessMessage33_05
        /// and copied into transResponder.TransactionTags.
        /// </summary>
        private List<KeyValuePair<string, string>> listOfTagsPost = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Signalled by GetVarResponse when a variable requested by RequestPinEntry arrives; it is
        /// created and disposed inside each RequestPinEntry call.
        /// </summary>
        private ManualResetEvent _manualResetEvent;
        /// <summary>
        /// Milliseconds that RequestPinEntry waits for that variable. 0 means not loaded yet, and
        /// GetMRETimeout replaces 0 with 5000.
        /// </summary>
        private int _manualResetEventTimeout;
        /// <summary>
        /// Lowercase hex of tag 5A (or of 57 when no 5A has been seen) for chip reads, or the text
        /// before the first '=' of a swipe track.
        /// </summary>
        private string CurrentPan;
        /// <summary>
        /// Raw track text from the P341 parameter of the latest card-prompt reply, including any
        /// 0x1C field separators.
        /// </summary>
        private string SwipeTrack2;
        /// <summary>
        /// Service code parsed from the swipe track, or the value of an M29 reply that
        /// RequestPinEntry did not ask for.
        /// </summary>
        private string ServiceCode;
        /// <summary>
        /// Completed with _cardData once card data is ready. Its task is what
        /// GetTransactionDataAsync returns, and a new one is created for each transaction.
        /// </summary>
        TaskCompletionSource<ITransactionDataResponse> tcsTerm;
        /// <summary>
        /// Completed by ProcessFormEntry with the button value of the amount form or the
        /// payment-type form; ShowAmtForm and ShowPaymentTypeForm each replace it.
        /// </summary>
        TaskCompletionSource<string> tcsForm;
        /// <summary>
        /// Completed by Process23Response with the reader code the customer used on the card
        /// prompt; ProcessPaymentType replaces it.
        /// </summary>
        TaskCompletionSource<string> tcsFormResult;
        /// <summary>
        /// Completed with the transaction response for the host. It is recreated at the start of
        /// each ProcessGatewayResponseAsync, and several paths call TrySetResult, so only the first
        /// result counts.
        /// </summary>
        TaskCompletionSource<TransactionAcknowledgment> tcsGateway = new TaskCompletionSource<TransactionAcknowledgment>();
        /// <summary>
        /// Host callback stored by ConnectAsync and invoked by SetStatus after termStatus changes.
        /// </summary>
        Action termStatusChange;

        /// <summary>
        /// Serializes SetStatus so that StatusCode and Message are always updated as a pair.
        /// </summary>
        object _lock = new object();
        object _lockForDebitPIN = new object();
        /// <summary>
        /// Button value of the most recent form reply. On the amount form "C" means confirm and "B"
        /// means cancel; on the payment-type form "C" means credit and "B" means debit.
        /// </summary>
        string userSelectedOnAmtForm = "";
     
        AutoResetEvent formEvent = new AutoResetEvent(false);

        /// <summary>
        /// Exposed through ITerminal.Status; SetStatus is the only writer in this class.
        /// </summary>
        TerminalStatus termStatus = new TerminalStatus();
        /// <summary>
        /// How the card was read. Process23Response sets it, and OnDemandTransaction and
        /// ProcessGatewayResponseAsync branch on it. InitTransData does not reset it, so it keeps
        /// the previous transaction's value until a new card-prompt reply arrives.
        /// </summary>
        private EntryMode CardSource;
        /// <summary>
        /// Shared fallback state. FallbackNeeded is cleared at each transaction start and set by a
        /// chip error status, a CNSUP result or the third CDIV result.
        /// </summary>
        Fallback fallBack = Fallback.InstanceCreation();
        /// <summary>
        /// Card data being built for the host; InitTransData replaces it and tcsTerm returns it.
        /// </summary>
        CardData _cardData; 
        Payments paymentFuncs = Payments.InstanceCreation();
        /// <summary>
        /// Response object handed to the gateway through tcsGateway; InitTransData replaces it with
        /// a new Responder for every transaction.
        /// </summary>
        Responder transResponder = Responder.InstanceCreation();
        DeviceFormManager FormManager = DeviceFormManager.InstanceCreation();
        /// <summary>
        /// When true, GetVarResponse treats the next M29 reply as the value RequestPinEntry asked
        /// for and signals _manualResetEvent. When false, the value goes to ServiceCode.
        /// </summary>
        bool GetValueReceivedFromTerminal = false;
        string ValueReceivedFromTerminal = "";
        /// <summary>
        /// ProcessMessage33_05 sets this to "CDIV" so that later card prompts offer insert or swipe
        /// again and restart the chip read. CardRetryCounter counts those results, and HandleCDIV
        /// forces fallback at the third one.
        /// </summary>
        string CardErrorMessage = "";
        int CardRetryCounter = 0;
        /// <summary>
        /// Last card state that GetCardStatus derived from the M09 reply.
        /// </summary>
        private string cardStat;
        /// <summary>
        /// Set when a swipe is refused because its service code starts with '2' or '6', and the
        /// customer is asked to insert the card instead.
        /// </summary>
        bool ChipCardSwipe = false;
        /// <summary>
        /// Snapshot of the 33.01 status parameters; ProcessMessage33_05 reads AppSelected from it.
        /// </summary>
        private EMVStatus CurrentTransStatus;

        #region Function block
        /// <summary>
        /// Updates termStatus and notifies the host while holding _lock, so calls from the caller's
        /// thread and from reply handlers cannot interleave the two fields. An exception from the
        /// callback or from logging is logged and swallowed, so a failing host callback does not
        /// abort the terminal flow that reported the status.
        /// </summary>
        private void SetStatus(TerminalStatusCode statusCode, string message)
        {
            lock (_lock)
            {
                try
                {
                    Device.LogInfo("Setting terminal status : " + statusCode.ToString() + message);
                    termStatus.StatusCode = statusCode;
                    termStatus.Message = message;
                    termStatusChange?.Invoke();
                }
                catch (Exception exception)
                {
                    Device.LogInfo("Error in Set Status");
                    if (!string.IsNullOrEmpty(exception.Message))
                    {
                        Device.LogError(exception.Message);
                    }
                    Device.LogError("Exception on statusCode " + statusCode.ToString() + " and message " + message);
                }
            }
        }

        private void InitalizeSDK()
        {

            // Initializes the SDK, switches ProcessMessage to asynchronous mode so replies arrive
            // through pinpadHandler, and sets 5000 ms connect, send and receive timeouts.
            RBA_SDK.ERROR_ID eID = RBA_API.Initialize();
            eID = RBA_API.SetProcessMessageAsyncMode();
            //This needs to be set AFTER the inialization of the SDK, otherwise it just gets overwritten
            SETTINGS_COMM_TIMEOUTS settings;
            settings.ConnectTimeout = 5000;
            settings.SendTimeout = 5000;
            settings.ReceiveTimeout = 5000;
            RBA_API.SetCommTimeouts(settings);
            // This check sees the SetProcessMessageAsyncMode result, which replaced the Initialize
            // result in eID.
            if (eID == RBA_SDK.ERROR_ID.ERR_NONE)
            {
                Device.LogInfo("SDK Initalized");
            }
            // Every asynchronous reply is delivered to MessageHandler through this delegate.
            RBA_API.pinpadHandler = new PinPadMessageHandler(MessageHandler);
            RBA_API.SetDefaultLogLevel(LOG_LEVEL.ALL);
        }

        /// <summary>
        /// Resets per-transaction state before a new card read: clears the service code and the
        /// chip-swipe flag, creates a new Responder and CardData, empties the amount and zeroes the
        /// CDIV retry state. CardSource, CurrentPan and the fallback flag are left alone;
        /// GetTransactionDataAsync clears FallbackNeeded itself.
        /// </summary>
        private void InitTransData()
        {
            ServiceCode = "";
            ChipCardSwipe = false;
            transResponder = new Responder();
            paymentFuncs.TransactionAmount = "";
            _cardData = new CardData();
            _cardData.IsFallback = false;
            _cardData.IsDebit = false;
            _cardData.IsContactlessMagStripe = false;
            CardRetryCounter = 0;
            CardErrorMessage = "";
        }

        /// <summary>
        /// Appends one line to RBA.log in Device.AssemblyDirectory and creates the file on first
        /// use. Locking on the instance stops lines from concurrent callers of this instance from
        /// interleaving.
        /// </summary>
        private void traceLogger(string line)
        {
            lock (this)
            {
                if (!File.Exists(Device.AssemblyDirectory + "\\RBA.log"))
                {
                    using (StreamWriter w = File.CreateText(Device.AssemblyDirectory + "\\RBA.log"))
                    {
                        w.WriteLine(line);
                        w.Close();
                    }
                }
                else
                {
                    using (StreamWriter w = File.AppendText(Device.AssemblyDirectory + "\\RBA.log"))
                    {
                        w.WriteLine(line);
                        w.Close();
                    }
                }
            }
        }

        //This is important! Bring the SDK online before all requests. 
        //Wait at least 3 seconds before sending another command to the terminal.
        //Terminal will NOT accept commands if it has not received an M01 request ID
        // To bring the SDK back offline after a transaction, send a 01.00 message with no parameters
        //Wait 3 more seconds afterwards.
        private ERROR_ID BringSDKOnLine()
        {
            // Starts as ERR_GENERIC so that an exception thrown before the first SetParam returns
            // a failure code rather than success.
            ERROR_ID eID = ERROR_ID.ERR_GENERIC;
            try
            {
                // Both request parameters must be set before M01 is sent. Each step runs only if
                // the previous one returned ERR_NONE, so the caller gets the first failing error
                // code, or the M01 send result.
                eID = RBA_API.SetParam(PARAMETER_ID.P01_REQ_APPID, "0000");
                if (eID != ERROR_ID.ERR_NONE)
                {
                    Device.LogError("Could not set P01_REQ_APPID");
                    Device.LogError(eID.ToString());
                }
                else
                {
                    eID = RBA_API.SetParam(PARAMETER_ID.P01_REQ_PARAMID, "0000");
                    if (eID != ERROR_ID.ERR_NONE)
                    {
                        Device.LogError("Could not set P01_REQ_PARAMID");
                        Device.LogError(eID.ToString());
                    }
                    else
                    {
                        eID = RBA_API.ProcessMessage(MESSAGE_ID.M01_ONLINE);
                        if (eID != RBA_SDK.ERROR_ID.ERR_NONE)
                        {
                            Device.LogError("Could not start processig of M01_ONLINE");
                            Device.LogError(eID.ToString());
                        }
                        else
                        {
                            Device.LogInfo("SDK online", showConsoleWriteLine: false);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Device.LogError("There was an exception bringing SDK online");
                Device.LogError(ex.ToString());
            }
            return eID;
        }

        #region Build Server Changes

        /// <summary>
        /// Sends M00 to take the terminal offline. The result is not checked, so this is called
        /// freely at the end of transactions, on cancel and before a new transaction starts.
        /// </summary>
        private void BringSDKOffLine()
        {
            ERROR_ID eID = RBA_API.ProcessMessage(MESSAGE_ID.M00_OFFLINE);
        }

        #endregion

        #region Interface Methods
        /// <summary>
        /// Starts a transaction and returns the task for its card data. The whole on-screen flow in
        /// OnDemandTransaction runs on the calling thread before the task is returned. The task
        /// completes when a reply handler or the credit path sets tcsTerm. Transaction codes other
        /// than Purchase, Return and PreAuth match no case, so the task is returned without any
        /// terminal interaction.
        /// </summary>
        public Task<ITransactionDataResponse> GetTransactionDataAsync(decimal totalAmount, decimal? tipAmount, TransactionCode transactionCode, object auxiliaryData = null)
        {
            listOfTagsPre.Clear();
            InitTransData();
            fallBack.FallbackNeeded = false;
            //The SDK is brought offline after every transaction. 
            //If I have fallen back to a MSR the 1st time term it will 
            //not accept the command  because the SDK is still offline
            BringSDKOffLine();
            tcsTerm = new TaskCompletionSource<ITransactionDataResponse>();
            SetStatus(TerminalStatusCode.Transacting, Messages.StartTransaction);
            switch (transactionCode)
            {
                case TransactionCode.Purchase:
                    paymentFuncs.TransactionType = PurchaseTransactionType;
                    // The decimal is stored as text. ShowAmtForm converts it back for display, and
                    // the card-data paths divide it by 100.
                    paymentFuncs.TransactionAmount = totalAmount.ToString();
                    OnDemandTransaction("Sale");
                    break;
                case TransactionCode.Return:
                    paymentFuncs.TransactionType = RefundTransactionType;
                    paymentFuncs.TransactionAmount = totalAmount.ToString();
                    OnDemandTransaction("Refund");
                    break;
                case TransactionCode.PreAuth:
                    paymentFuncs.TransactionType = PurchaseTransactionType;
                    paymentFuncs.TransactionAmount = totalAmount.ToString();
                    OnDemandTransaction("Auth.");
                    break;
            }
            return tcsTerm.Task;
        }

        /// <summary>
        /// Stores the status callback and log service, initializes the SDK and opens the RS-232
        /// link described by the ComPort, BaudRate, DataBits, Parity, StopBits and FlowControl
        /// settings. A non-numeric setting makes Convert throw a FormatException, which the catch
        /// rethrows to the caller. The returned task is already complete.
        /// </summary>
        Task ITerminal.ConnectAsync(Action statusChangedCallback, Action resetCallback, ISettings terminalSettings, ILogService logService)
        {

            termStatusChange = statusChangedCallback;
            try
            {
                Device.Log = logService;
                Device.LogInfo("Trying to being the terminal online");
                InitalizeSDK();

                SETTINGS_COMMUNICATION settings_communication;
                settings_communication = new SETTINGS_COMMUNICATION();
                settings_communication.interface_id = 1;

                settings_communication.rs232_config.ComPort = terminalSettings.Get("ComPort");
                settings_communication.rs232_config.BaudRate = (uint)Convert.ToInt32(terminalSettings.Get("BaudRate"));
                settings_communication.rs232_config.DataBits = Convert.ToUInt32(terminalSettings.Get("DataBits"));
                settings_communication.rs232_config.Parity = (uint)Convert.ToInt32(terminalSettings.Get("Parity"));
                settings_communication.rs232_config.StopBits = Convert.ToUInt32(terminalSettings.Get("StopBits"));
                settings_communication.rs232_config.FlowControl = (uint)Convert.ToInt32(terminalSettings.Get("FlowControl"));


                ERROR_ID eID = RBA_API.Connect(settings_communication);

                if (eID == ERROR_ID.ERR_NONE) 
                { 
                    SetStatus(TerminalStatusCode.ReadyForTransaction, Messages.TerminalOnline); 
                }
                else 
                { 
                    SetStatus(TerminalStatusCode.Unknown, Messages.TerminalOffline); 
                }
                // The offline form and the unit-data request are sent even when Connect failed.
                // Unit data comes back as M07 and is handled by Device.ProcessUnitData.
                ShowOfflineForm();
                Device.GetUnitData();
            }
            catch (Exception)
            {
                throw;
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Closes the SDK connection and ignores any failure. Calls made through the ITerminal
        /// interface reach the explicit ITerminal.Disconnect instead, which only sends M00 and
        /// keeps the connection.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                ERROR_ID ID = RBA_API.Disconnect();
            }
            catch (Exception)
            {
                //We dont even care if this errors out
                //We want to get out of this contrl function no matter where they land
            }
        }

        /// <summary>
        /// Sets P74_BLINK to "0" and sends M10 soft reset, ignoring both error codes. The
        /// customer-cancel paths call this before going offline.
        /// </summary>
        internal void Reset()
        {
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P74_BLINK, "0");
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M10_SOFTRESET);
        }

        /// <summary>
        /// Sends M15 with the given reset type; the credit swipe path passes "6" after reading the
        /// track.
        /// </summary>
        internal void ResetOnDemand(string resetType)
        {
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P89_RESETTYPE, resetType);
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M15_ONDEMAND);
            Device.LogInfo("Doing a soft reset now");
        }


        /// <summary>
        /// Runs the customer-facing part of a transaction on the caller's thread: confirm the
        /// amount, prompt for a card, then branch on how the card was read. Each Wait blocks until
        /// a reply handler completes the form's task source, so this method relies on
        /// MessageHandler being called on a thread other than this one.
        /// </summary>
        internal void OnDemandTransaction(string Mode)
        {
            SetStatus(TerminalStatusCode.WaitingForInput, Messages.ConfirmAmount);
            ShowAmtForm(Mode).Wait();
            string result = "";
            // The card prompt is shown only when the customer pressed "C" and the mode recorded by
            // ShowAmtForm matches Mode. A reply that belongs to another mode therefore does not
            // start a card read.
            if (userSelectedOnAmtForm == "C" && DeviceFormManager.InstanceCreation().CurrentMode == Mode)
            {
                paymentFuncs.Payment_STEP1();
                
                SetStatus(TerminalStatusCode.WaitingForInput, Messages.CardAction);
                // Shows the insert-or-swipe prompt with readers "MS" and waits for
                // Process23Response to report the reader used; that reply also sets CardSource.
                ProcessPaymentType("MS", "Insert or Swipe Card").Wait();
            }

            // userSelectedOnAmtForm still holds the amount-form answer here. A "B" cancels before
            // any card data exists and returns the terminal to ready.
            if (userSelectedOnAmtForm == "B")//Cancel
            {
                Reset();
                BringSDKOffLine();
                SetStatus(TerminalStatusCode.Cancelled, Messages.CustomerCancel);
                System.Threading.Thread.Sleep(300);
                SetStatus(TerminalStatusCode.ReadyForTransaction, "");
            }
            else if (CardSource == EntryMode.Swipe)
            {

                // A swipe continues with the credit-or-debit choice, and that answer overwrites
                // userSelectedOnAmtForm.
                SetStatus(TerminalStatusCode.Transacting, Messages.CardSwipeSuccess);
                ShowPaymentTypeForm().Wait();
                if (userSelectedOnAmtForm == "B")//Pay by Debit
                {
                    // Debit reads the swipe and then RequestPinEntry asks for a PIN. tcsTerm is
                    // completed later, by ProcessPinEntryResponse.
                    SetStatus(TerminalStatusCode.PinEntry, "Processing Debit");
                    ProcessSwipe();
                    _cardData.IsDebit = true;
                    RequestPinEntry();
                }
                else if (userSelectedOnAmtForm == "C")//Pay by Credit
                {
                    // Credit completes tcsTerm directly with the swipe data, without a PIN step.
                    ProcessSwipe();
                    ResetOnDemand("6");
                    DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                    SetStatus(TerminalStatusCode.Transacting, Messages.RequestSent);
                    tcsTerm.SetResult(_cardData);
                }
                else if (userSelectedOnAmtForm == "\x1B")//Cancel
                {
                    // An escape character as the button value is treated as a cancel, like "B" on
                    // the amount form.
                    Reset();
                    BringSDKOffLine();
                    SetStatus(TerminalStatusCode.Cancelled, Messages.CustomerCancel);
                    System.Threading.Thread.Sleep(300);
                    SetStatus(TerminalStatusCode.ReadyForTransaction, "");
                }
                else
                {
                    //Just refresh the screen until we have a button selected.
                }
            }
            else if (CardSource == EntryMode.Chip) //We are inserting a card
            {
                // Starts the EMV sequence (33.00, then 33.01) unless the read was flagged as a
                // contactless magstripe; the 33.02 and 33.03 replies then supply the tags.
                if (!_cardData.IsContactlessMagStripe)
                {
                    EMVTransInitiation(paymentFuncs.TransactionAmount);
                    ProcessMessage33_01("");
                }

            }
            else if (CardSource == EntryMode.Contactless || CardSource == EntryMode.Keyed)
            {
                //This is a fallback and there is no card required. We dont do a chip read
                //But we must come into the main else to go further. :(
                //if we do a process(33_01) we will be asking for another card and they already pressed choose payment type
            }

        }
        //Method get variables from the device
        internal void GetVariableValueFromTerminal(string VariableID)
        {
            // Sets the variable number and sends M29. The value comes back asynchronously to
            // GetVarResponse, so this method only logs send failures.
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P184_VARIABLENUMBER, VariableID);
            if (eID == ERROR_ID.ERR_NONE)
            {
                eID = RBA_API.ProcessMessage(MESSAGE_ID.M29_GETVAR);
                if (eID != ERROR_ID.ERR_NONE)
                {
                    Device.LogError("Error sending message to get variable : " + VariableID);
                    Device.LogError("RBA Error code is : " + eID.ToString());
                }
            }
            else
            {
                Device.LogError("Unable to set parameter to get value from terminal : " + VariableID);
                Device.LogError("RBA Error code is : " + eID.ToString());
            }
        }

        internal void GetMRETimeout()
        {
            // Loads MRETimeoutInMS from the config file of this assembly, not of the host
            // executable. A missing, unparseable or zero value, or any exception while reading,
            // results in 5000 ms. A negative value is kept: WaitOne treats -1 as an infinite wait
            // and throws on other negatives, and RequestPinEntry's catch logs that exception.
            try
            {
                int timeout;
                Configuration config = ConfigurationManager.OpenExeConfiguration(GetType().Assembly.Location);
                AppSettingsSection appSettings = (AppSettingsSection)config.GetSection("appSettings");
                if (appSettings.Settings != null && appSettings.Settings["MRETimeoutInMS"] != null)
                {
                    string configuredTimeout = appSettings.Settings["MRETimeoutInMS"].Value;
                    if (int.TryParse(configuredTimeout, out timeout)) _manualResetEventTimeout = timeout;
                }
                if (_manualResetEventTimeout == 0)
                {
                    _manualResetEventTimeout = 5000;
                }
            }
            catch (Exception ex)
            {
                Device.LogError("There was an issue getting the manual reset event timeout from the config");
                Device.LogError(ex.ToString());
                _manualResetEventTimeout = 5000;
            }
        }

        internal void RequestPinEntry()
        {
            // Shows the PIN entry prompt for a debit swipe. It first fetches variable 398 through
            // M29 with GetValueReceivedFromTerminal set, so GetVarResponse stores that value in
            // ValueReceivedFromTerminal and signals the event. On timeout the flow continues
            // anyway and P192_AMOUNT is sent empty. The M31 reply goes to ProcessPinEntryResponse,
            // which completes tcsTerm.
            Device.LogInfo("Requesting PIN process started");
            GetValueReceivedFromTerminal = true;
            ValueReceivedFromTerminal = "";
            string PromptSet = "D";
            // The timeout is loaded on first use and kept for the life of the instance.
            if (_manualResetEventTimeout == 0)
            {
                Device.LogInfo("Getting timeout from config file");
                GetMRETimeout();
                Device.LogInfo("timeout is " + _manualResetEventTimeout.ToString());
            }

            try
            {
                // A new event is created for each request. If the reply arrives after the Dispose
                // below, GetVarResponse's Set throws ObjectDisposedException, which GetVarResponse
                // catches and logs.
                _manualResetEvent = new ManualResetEvent(false);
                GetVariableValueFromTerminal("398");
                bool bReturn = _manualResetEvent.WaitOne(_manualResetEventTimeout);
                if (!bReturn)
                {
                    Device.LogInfo("Getting the PAN for requesting PIN has taken too long.");
                    Device.LogDebug("Length of PAN value from terminal is :" + ValueReceivedFromTerminal.Length);
                }
            }
            catch (Exception ex)
            {
                Device.LogError("Error while attempting to get PAN from the terminal");
                Device.LogError(ex.ToString());
                GetValueReceivedFromTerminal = false;
            }
            finally
            {
                _manualResetEvent.Dispose();
            }
            Device.LogInfo("Submitting request to show PIN Entry form");
            // PIN prompt parameters: a '*' mask, prompt set "D", amount format "14" and the
            // fetched variable as the amount text; then M31 is sent.
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P190_MASK, "*");
            eID = RBA_API.SetParam(PARAMETER_ID.P189_HEADERTEXTTYPE, PromptSet);
            eID = RBA_API.SetParam(PARAMETER_ID.P191_AMOUNTFRMT, "14");
            eID = RBA_API.SetParam(PARAMETER_ID.P192_AMOUNT, ValueReceivedFromTerminal);
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M31_PINENTRY);
            // Cleared after M31 is sent, so any later M29 reply is stored as a service code.
            GetValueReceivedFromTerminal = false;
        }

        internal void ProcessFormEntry()
        {
            // Handles the M24 reply for the amount and payment-type forms. Checkbox results are
            // read and discarded until P100 reports no more data. The pressed button's value is
            // then stored and completes tcsForm, which releases the Wait in OnDemandTransaction.
            // SetResult throws InvalidOperationException if tcsForm is already complete.
            string ReaderNames = RBA_API.GetParam(PARAMETER_ID.P98_READERNAMES);
            string CurrentButtonValue = RBA_API.GetParam(PARAMETER_ID.P99_BUTTONVALUE);
            string ButtonText = RBA_API.GetParam(PARAMETER_ID.P152_FORMNAME);//We are really hijacking this parameter here. Its using the Form name to contain the result of the button click
            int LenOfCheckBoxResponses = RBA_API.GetParamLen(PARAMETER_ID.P100_CHECKBOXES);
            string currentCheckbox;
            string TextSent = "";
            while (LenOfCheckBoxResponses > 0)
            {
                currentCheckbox = RBA_API.GetParam(PARAMETER_ID.P101_CHECKBOX);
                TextSent = RBA_API.GetParam(PARAMETER_ID.P100_CHECKBOXES);
                LenOfCheckBoxResponses = RBA_API.GetParamLen(PARAMETER_ID.P100_CHECKBOXES);
            }
            //event here we need to pass the value of the selected button back up 

            userSelectedOnAmtForm = CurrentButtonValue;
            tcsForm.SetResult(CurrentButtonValue);
        }

        internal void Process33_02()
        {
            // Handles the 33.02 reply at the start of a chip read. All tags are drained with
            // uppercase hex tag keys and lowercase hex values, and the card number goes to
            // CurrentPan. A refund builds _cardData from these tags and completes tcsTerm here. A
            // purchase only advances paymentFuncs and waits for CollectAuthData on 33.03.
            List<KeyValuePair<string, string>> listOfTags = new List<KeyValuePair<string, string>>();
            string Status = RBA_API.GetParam(PARAMETER_ID.P444_STATUS);
            CurrentPan = "";
            byte[] data = new byte[1];
            if (Status == "E")
            {
                Device.LogError("ERROR RECEIVED");
            }

            Device.LogInfo("Start of track 2 data");
            while (true)
            {
                int tlen = RBA_API.GetTagParamLen(MESSAGE_ID.M33_02);
                if (tlen <= 0) { break; }
                int Value = RBA_API.GetTagParam(MESSAGE_ID.M33_02, out data);
                string ValueData = ByteArrayToString(data);
                // 5A replaces CurrentPan whenever it appears, while 57 fills it only when it is
                // still empty. So 57 followed by 5A leaves the 5A value, and 5A followed by 57
                // also keeps 5A.
                if (Value.ToString("X") == "5A" || Value.ToString("X") == "57")
                {
                    if (Value.ToString("X") == "5A" || string.IsNullOrEmpty(CurrentPan))
                    {
                        CurrentPan = ByteArrayToString(data);
                    }
                    // The mask list is replaced rather than extended before each PAN log, so the
                    // logger hides the current value.
                    Misc.StringsToMaskBeforeLogging = new List<string>();
                    Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
                    Device.LogInfo("Value of Current PAN is:  " + CurrentPan, showConsoleWriteLine:false);
                }
                else
                {
                    // Other tags go through LogTagValue, which logs only the length of tag 99.
                    LogTagValue(Value.ToString("X"), data);
                }
                listOfTags.Add(new KeyValuePair<string, string>(Value.ToString("X"), ByteArrayToString(data)));
            }
            Device.LogInfo("End of track 2 data");

            if (paymentFuncs.TransactionType == PurchaseTransactionType)
            {
                paymentFuncs.Payment_STEP2();
            }
            else if (paymentFuncs.TransactionType == RefundTransactionType)
            {
                paymentFuncs.Refund_STEP2();
                //We now need to send the data to the gateway. But we must check and see
                //if the data we got has a 57 tag it if does it is a sawpe and we need to show a swipe prompt
                KeyValuePair<string, string> TrackData = listOfTags.FirstOrDefault(x => x.Key == "57");
                // FirstOrDefault on a list of KeyValuePair returns a pair with a null Key when 57
                // is absent, and that is how a missing tag is detected.
                if (TrackData.Key != null)
                {
                    // In the hex text every lowercase 'd' becomes '=' and a trailing 'f' run is
                    // stripped. TrimEnd removes every trailing copy of the character, so "...ff"
                    // loses both.
                    _cardData.TrackData = TrackData.Value.Replace("d", "=");
                    if (_cardData.TrackData.EndsWith("f"))
                    {
                        Device.LogInfo("The track data end with a F");
                        _cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[(_cardData.TrackData.Length - 1)]);
                    }
                }
                
                // FirstOrDefault on a missing device-data key yields a pair whose Value is null.
                _cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
                _cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
                // For example, a TransactionAmount of "1234" becomes 12.34.
                _cardData.Amount = (Convert.ToDecimal(paymentFuncs.TransactionAmount) / 100);
                // ToDictionary throws ArgumentException if the terminal sent the same tag twice.
                _cardData.TagData = listOfTags.ToDictionary(x => x.Key, y => y.Value);//This accepts the list of KeyValue Pair and magically makes a dictionary
                ChangeTags(_cardData.TagData);
                FormManager.CreateProcessingForm("Processing...");
                tcsTerm.TrySetResult(_cardData);
                SetStatus(TerminalStatusCode.ReadyForTransaction, "");
            }
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte with no separator; for example, {0x5A, 0x0F}
        /// gives "5a0f". Tag values compared elsewhere, such as "05" or "00", are in this form.
        /// </summary>
        private string ByteArrayToString(byte[] data)
        {
            StringBuilder sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.AppendFormat("{0:x2}", b);
            return sb.ToString();
        }

        private void LogTagValue(string tag, byte[] data)
        {
            // Tag 99 is logged by length only, so its value never reaches the log; every other tag
            // is logged in full as hex.
            if (tag == "99")
                Device.LogInfo("Tag Number: " + tag + "Tag Value length: " + (data == null ? 0 : data.Length));
            else
                Device.LogInfo("Tag Number: " + tag + "Tag Value: " + ByteArrayToString(data));
        }

        internal void GetCardStatus()
        {
            // Handles the M09 reply. A detected state of "02" or "99" with status "I" marks the
            // card as inserted. With status "R" it marks removal and prompts again: swipe only
            // ("M") when fallback is needed, otherwise insert or swipe ("MS") after a CDIV result.
            // Status "P" marks a chip error and sets fallback whatever the detected state.
            string CardDetected = RBA_API.GetParam(PARAMETER_ID.P70_ICCCARDDETECTED);
            string CurrentCardStatus = RBA_API.GetParam(PARAMETER_ID.P73_ICCSTATUS);
            if ((CardDetected == "02" || CardDetected == "99") && CurrentCardStatus == "I")
            {
                cardStat = "CardInserted";
            }
            else if((CardDetected == "02" || CardDetected == "99") && CurrentCardStatus=="R")
            {
                cardStat = "CardRemoved";
                if (Fallback.InstanceCreation().FallbackNeeded)
                {
                    Device.LogInfo("Into fallback so it's time to swipe.");
                    Process87FormRequest("M", "Please swipe card");
                }
                else if (CardErrorMessage == "CDIV") //We are going to present the message to insert card again
                {
                    Process87FormRequest("MS", "Insert or Swipe Card");
                }
            }
            else if(CurrentCardStatus=="P")
            {
                cardStat = "ChipError";
                fallBack.FallbackNeeded = true;
            }
        }



        internal void MessageHandler(MESSAGE_ID msgID)
        {
            // Entry point for every SDK reply, registered as pinpadHandler. Each message ID is
            // routed to the method that reads its parameters; IDs with an empty case are accepted
            // without work, and IDs with no case are only logged. The methods called from here
            // complete the task sources that OnDemandTransaction and the host wait on.
            Device.LogInfo("Message from terminal is :" + msgID);

            switch (msgID)
            {
                case MESSAGE_ID.M01_ONLINE:
                    break;
                case MESSAGE_ID.M00_OFFLINE:
                    LogOffLineCode();
                    break;
                case MESSAGE_ID.M07_GETUNITDATA:
                    // Unit data requested in ConnectAsync arrives here.
                    Device.ProcessUnitData();
                    break;
                case MESSAGE_ID.M09_GETICCSTATUS:
                    //Specific response not needed 
                    GetCardStatus();
                    break;
                case MESSAGE_ID.M03_TEXT:

                    break;
                case MESSAGE_ID.M04_BEEPER:

                    break;
                case MESSAGE_ID.M10_SOFTRESET:

                    break;
                case MESSAGE_ID.M13_PRINTING:

                    break;
                case MESSAGE_ID.M14_LANGUAGE:

                    break;
                case MESSAGE_ID.M15_ONDEMAND:

                    break;
                case MESSAGE_ID.M19_ONL_TRANS_REF:
                    ProcessMessageM_19();
                    break;
                case MESSAGE_ID.M23_REQ_USER_FORM:
                    Process23Response();
                    break;
                case MESSAGE_ID.M24_FORM_ENTRY:
                    ProcessFormEntry();
                    break;
                case MESSAGE_ID.M31_PINENTRY:
                    ProcessPinEntryResponse();
                    break;
                case MESSAGE_ID.M87_INFO:
                    Process23Response(); //The 87-2 is a frontend placeholder fo the backend 23-2. Just needed to hide some data
                    break;
                case MESSAGE_ID.M33_00:
                    break;
                case MESSAGE_ID.M33_01:
                    break;
                case MESSAGE_ID.M33_02:
                    Process33_02();
                    break;
                case MESSAGE_ID.M33_03:
                    CollectAuthData(msgID);
                    break;
                case MESSAGE_ID.M33_04:
                    break;
                case MESSAGE_ID.M33_05:
                    
                    ProcessMessage33_05();
                    break;
                case MESSAGE_ID.M33_06:
                    break;
                case MESSAGE_ID.M33_08:
                    break;
                case MESSAGE_ID.M29_GETVAR:
                    GetVarResponse();
                    break;
                case MESSAGE_ID.M33_10:
                    break;
                case MESSAGE_ID.M50_STARTED:
                    Device.LogInfo("Into case m50");
                    break;
                
            }
        }

        private void LogOffLineCode()
        {
            Device.LogInfo("The terminal has sent an offline message. Reason code is : " + RBA_API.GetParam(PARAMETER_ID.P1_REASON_CODE));
        }

        private void GetVarResponse()
        {
            // Handles an M29 reply in one of two modes. When RequestPinEntry is waiting, a
            // response type of "2" stores the variable values and anything else leaves
            // ValueReceivedFromTerminal empty. The event is signalled in both cases, so the waiter
            // does not sit out its timeout. Otherwise the values are stored as ServiceCode without
            // checking the response type.
            string RespCode = RBA_API.GetParam(PARAMETER_ID.P185_MSGTYPE);

            if (GetValueReceivedFromTerminal)
            {
                ValueReceivedFromTerminal = "";
                if (RespCode == "2")
                {
                    ValueReceivedFromTerminal = RBA_API.GetParam(PARAMETER_ID.P187_VARIABLE_VALUES);
                    Device.LogInfo("Value was requested for variable : ", RBA_API.GetParam(PARAMETER_ID.P186_VARIABLE_NUMBER));
                }
                else
                {
                    Device.LogError("RBA returned error response when variable value was requested");
                    Device.LogError("Error code from RBA is : " + RespCode);
                }
                try
                {
                    _manualResetEvent.Set();
                }
                catch (Exception ex)
                {
                    Device.LogError("Unable to set the manual reset event");
                    Device.LogError(ex.ToString());
                }
                GetValueReceivedFromTerminal = false;
            }
            else
            {
                 ServiceCode = RBA_API.GetParam(PARAMETER_ID.P187_VARIABLE_VALUES);
            }
        }

        private void ProcessPinEntryResponse()
        {
            // Handles the M31 reply for a debit swipe: the PIN block goes through
            // Device.GetEncryptedDebitPIN into _cardData, which is flagged as debit. On any
            // exception the error is reported and the terminal is reset and taken offline. The
            // finally block completes tcsTerm in both cases, so GetTransactionDataAsync's task
            // finishes even when the PIN step failed. SetResult throws if tcsTerm was already
            // completed.
            string strOperationStatus = "";
            string strPINResult = "";
            try
            {
                strOperationStatus = RBA_API.GetParam(PARAMETER_ID.P194_PINRESULT);
                strPINResult = RBA_API.GetParam(PARAMETER_ID.P195_PINBLOCKE);
                _cardData.DebitPIN = Device.GetEncryptedDebitPIN(strPINResult);
                Device.LogInfo("Debit pin generated length is:" + strPINResult.Length);
                _cardData.IsDebit = true;
                DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                SetStatus(TerminalStatusCode.Authorizing, Messages.RequestSent);
            }
            catch (Exception ex)
            {
              
                Device.LogError("Processing pin entry has failed.");
                Device.LogError(ex.ToString());
                Device.LogError("Pin result code is : " + strOperationStatus);

                SetStatus(TerminalStatusCode.UnhandledError, "Error. Please retry or contact FENRERIX support");
                Reset();
                BringSDKOffLine();
                SetStatus(TerminalStatusCode.ReadyForTransaction, "");
            }
            finally
            {
                tcsTerm.SetResult(_cardData);
            }
            //The Terminal should come back on its own with a 33-05. We will get the token there
        }

        internal void CollectAuthData(MESSAGE_ID sMsgID)
        {
            // Handles the 33.03 reply of a chip or contactless read and completes tcsTerm with the
            // data for authorization. Tags are drained into listOfTagsPre, GetEntryMode adds
            // defaults, and then track data, card number and card type come from tags 57 and 5A.
            // The list is cleared on each 33.03, so a second 33.03 in the same transaction
            // replaces the tags instead of adding to them.
            listOfTagsPre.Clear();
            
            string Status = RBA_API.GetParam(PARAMETER_ID.P448_STATUS);
            byte[] data=new byte[1];
            if (Status == "E") Device.LogError(" ERROR RECEIVED");

            Device.LogInfo("Tags being sent to TSYS");

            while (true)
            {
                int tlen = RBA_API.GetTagParamLen(sMsgID);
                if (tlen <= 0) { break; }
                int Value = RBA_API.GetTagParam(sMsgID, out data);

                listOfTagsPre.Add(new KeyValuePair<string, string>(Value.ToString("X"), ByteArrayToString(data)));

                if (Value.ToString("X") == "5A" || Value.ToString("X") == "57")
                {
                    if (Value.ToString("X") == "5A" || string.IsNullOrEmpty(CurrentPan))
                    {
                        CurrentPan = ByteArrayToString(data);
                    }
                    Misc.StringsToMaskBeforeLogging = new List<string>();
                    Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
                    Device.LogInfo("Value of Current PAN is:  " + CurrentPan, showConsoleWriteLine:false);
                }
                else
                {
                    LogTagValue(Value.ToString("X"), data);
                }
            }
            Device.LogInfo("End of Tags being sent to TSYS");
            // GetEntryMode runs before ToDictionary because it appends missing tags to
            // listOfTagsPre, and those tags must appear in TagData.
            _cardData.EntryMode = GetEntryMode();
            _cardData.TagData = listOfTagsPre.ToDictionary(x => x.Key, y => y.Value);//This accepts the list of KeyValue Pair and magically makes a dictionary
            string pin = "";
           // A tag 99 with an empty value is not encrypted, so EncryptedEmvPIN is left unchanged.
           if( _cardData.TagData.ContainsKey("99"))
            {
                //There is a PIN
                _cardData.TagData.TryGetValue("99",out pin);

                if (pin.Length > 0)
                {
                    _cardData.EncryptedEmvPIN = Device.GetEncryptedPIN(pin);
                    Device.LogInfo("Pin block length after stripping FFFF is:"+ _cardData.EncryptedEmvPIN?.Length);
                }
                
                // SendAuthorizationReponse sets PinRetryFail after a "55" decline. In that case
                // tcsTerm is not completed again; the new PIN reaches the gateway through
                // tcsGateway instead.
                if(transResponder.PinRetryFail!=null)
                {
                    transResponder.PinRetry = Device.GetEncryptedPIN(pin);
                    ProcessPinRetry(pin);
                    return;
                }
                Device.LogInfo("Raw pin block length is:" + pin.Length);
            }
            KeyValuePair<string, string> TrackData = listOfTagsPre.FirstOrDefault(x => x.Key == "57");

            if (TrackData.Key != null)
            {
                _cardData.TrackData = TrackData.Value.Replace("d", "=");
                if (_cardData.TrackData.EndsWith("f")) {
                    Device.LogInfo("The track data end with a F");
                    _cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[(_cardData.TrackData.Length - 1)]);
                }
            }
            Misc.StringsToMaskBeforeLogging = new List<string>();
            Misc.StringsToMaskBeforeLogging.Add(_cardData.TrackData);
            Device.LogInfo("Value of the trackdata after replacing d:  " + _cardData.TrackData, showConsoleWriteLine:false);
            _cardData.IsFallback = fallBack.FallbackNeeded;
            if (_cardData.TrackData.EndsWith("f"))
            {
                _cardData.TrackData = _cardData.TrackData.Remove((_cardData.TrackData.Length - 1), 1);
                _cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[(_cardData.TrackData.Length - 1)]);
            }
            if (CurrentPan.EndsWith("f"))
            {
                Misc.StringsToMaskBeforeLogging = new List<string>();
                Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
                Device.LogInfo("Current pan =" + CurrentPan,showConsoleWriteLine:false);
                string temp = CurrentPan.TrimEnd(CurrentPan[(CurrentPan.Length)-1]);
                _cardData.CardNumber = temp;
            }
            // CardNumber is taken from CurrentPan with any run of trailing 'f' characters removed;
            // for example, "1234567890123f" becomes "1234567890123".
            _cardData.CardNumber = CurrentPan;
            if (_cardData.CardNumber.EndsWith("f"))
            {
                _cardData.CardNumber=_cardData.CardNumber.TrimEnd(_cardData.CardNumber[(_cardData.CardNumber.Length) - 1]);
                
            }
            // The card type is the first character of the hex PAN; First() throws on an empty PAN.
            _cardData.CardType = CurrentPan.ToArray().First().ToString();
            _cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
            _cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
            _cardData.Amount = Convert.ToDecimal(paymentFuncs.TransactionAmount) / 100;
            ChangeTags(_cardData.TagData);
            // TrySetResult is used, so a tcsTerm already completed on another path is left as it
            // is.
            tcsTerm.TrySetResult(_cardData);
            //Return the data to the gateway to send up
        }

        private EntryMode GetEntryMode()
        {
            // Decides between chip and contactless from tag 9F39 and fills in missing tags. 9F39
            // "05" gives chip, "07" gives contactless, and any other value keeps the chip default.
            // Without 9F39 the read is treated as contactless: 9F39 "07" is added, and a missing
            // 9F06 is copied from tag 84 (null if 84 is also absent). Fixed values are added for
            // 9F40 and 9F33 when missing. Each addition is guarded by an existence check, so no
            // key is duplicated.
            EntryMode cardEntryMode = EntryMode.Chip;
            KeyValuePair<string, string> Pan = listOfTagsPre.FirstOrDefault(x => x.Key == "50");
            if (listOfTagsPre.Exists(x => x.Key == "9F39"))
            {
                KeyValuePair<string, string> tag9F39 = listOfTagsPre.FirstOrDefault(x => x.Key == "9F39");//Card Entry Mode
                if (tag9F39.Value == "05")
                {
                    cardEntryMode = EntryMode.Chip;
                    Device.LogInfo("Entry mode is chip");
                }
                else if (tag9F39.Value == "07")
                {
                    cardEntryMode = EntryMode.Contactless;
                    Device.LogInfo("Entry mode is CLS");
                }
            }
            else
            {
                //Contactless transaction with no card interaction
                cardEntryMode = EntryMode.Contactless;
                listOfTagsPre.Add(new KeyValuePair<string, string>("9F39", "07"));
                KeyValuePair<string, string> tag84 = listOfTagsPre.FirstOrDefault(x => x.Key == "84");
                if (!listOfTagsPre.Exists(X => X.Key == "9F06"))
                {
                    listOfTagsPre.Add(new KeyValuePair<string, string>("9F06", tag84.Value));
                }
                Device.LogInfo("Entry mode is CLS");
            }

            //I have counted three magical ways the 9F40 can be brought in: 
            if (!listOfTagsPre.Exists(x => x.Key == "9F40"))
            {
                Device.LogInfo("Tag 9F40 is missing.    Adding it.");
                listOfTagsPre.Add(new KeyValuePair<string, string>("9F40", "40 00 F0 90 01"));
            }

            if (!listOfTagsPre.Exists(x => x.Key == "9F33"))
            {
                Device.LogInfo("Tag 9F33 is missing.    Adding it.");
                listOfTagsPre.Add(new KeyValuePair<string, string>("9F33", "E0 F8 C8"));
            }
            return cardEntryMode;
        }

        private void ProcessPinRetry(string Pin)
        {
            // Completes tcsGateway with the responder, which now carries the re-encrypted PIN in
            // PinRetry. TrySetResult leaves an already completed task unchanged.
            bool result = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());//Return the data to the gateway and resend
        }

        public bool IsSemiIntegrated => false;

        void ITerminal.Reset()
        {
            // The interface reset sends the same blink-off and M10 soft reset as the internal
            // Reset.
            Reset();
        }

        void ITerminal.Disconnect()
        {
            BringSDKOffLine();
        }

        TerminalStatus ITerminal.Status
        {
            get { return termStatus; }
        }

        private void BeepOnDemand()
        {
            // Sends M51 with a beep count of "3" and a duration parameter of "2"; every result
            // screen calls this.
            RBA_API.SetParam(PARAMETER_ID.P249_BEEP_NUM, "3");
            RBA_API.SetParam(PARAMETER_ID.P250_BEEP_DUR, "2");
            RBA_API.ProcessMessage(MESSAGE_ID.M51_BEEP);
        }

        Task<TransactionAcknowledgment> IFullTerminal.ProcessGatewayResponseAsync(IGatewayResponse response)
        {
            // Applies the host's authorization result and returns a task for the acknowledgment. A
            // new tcsGateway is created first. Swipe, keyed and refund paths complete it before
            // returning. A chip or contactless purchase sends 33.04 and leaves it to
            // ProcessMessage33_05, the PIN retry path or the retry-exceeded case. An error on a
            // chip read ends the card session and returns a task that this call does not complete.
            tcsGateway = new TaskCompletionSource<TransactionAcknowledgment>();
            Device.LogInfo("In the function ProcessGatewayResponseAsync");
            Device.LogInfo("Value of response.status:"+response.Status);
            // _cardData.EntryMode comes from GetEntryMode for chip reads and from
            // Process23Response for other entries.
            if (response.Status == TransactionStatus.Error && _cardData.EntryMode==EntryMode.Chip)
            {
                //Looks like we are in the device after the card was declined and it is removed. 
                ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P452_ISSUERAUTHSTATUS, "00");
                eID = RBA_API.SetParam(PARAMETER_ID.P453_SUSPENDSTEP, "0");
                eID = RBA_API.SetParam(PARAMETER_ID.P454_CHIPTRANSSTEP, "0");
                eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04, 4100, "0");
                eID = RBA_API.ProcessMessage(MESSAGE_ID.M33_04);
                SetStatus(TerminalStatusCode.UnhandledError, Messages.ErrorOccured);
                BringSDKOffLine();
                SetStatus(TerminalStatusCode.ReadyForTransaction, "");
                //Probably still in here if we have not sent response to 33-05.   Just exit no issue
                return tcsGateway.Task;
            }
          // && binds tighter than ||, so keyed entries take this branch for every status and
          // swipes take it only on error. Both show the status text for two seconds and go
          // offline.
          if ((response.Status == TransactionStatus.Error && _cardData.EntryMode==EntryMode.Swipe) || _cardData.EntryMode == EntryMode.Keyed)
            {
                //We will be here after an M19 response.  We will need to disconnect after we do our form.
                TransactionStatus StringStat = response.Status;
                DeviceFormManager.InstanceCreation().CreateProcessingForm(StringStat.ToString());
                BeepOnDemand();
                System.Threading.Thread.Sleep(2000);
                BringSDKOffLine();
            }
            if (paymentFuncs.TransactionType == PurchaseTransactionType)
            {
                try
                {
                    // Only a non-fallback chip or contactless read that is not a contactless
                    // magstripe goes through the EMV reply; every other purchase is finished as a
                    // swipe. With null EmvTags the chip path sends nothing and leaves tcsGateway
                    // uncompleted here.
                    if (!fallBack.FallbackNeeded)
                    {
                        if (CardSource == EntryMode.Chip || CardSource == EntryMode.Contactless)
                        {
                            //I do not have track data here
                            if (!_cardData.IsContactlessMagStripe)
                            {
                                if (response.EmvTags != null)
                                {
                                    ManageD1011(response.EmvTags, response.Status);
                                    SendAuthorizationReponse(response.EmvTags, response.Status); //Will send a null chip response as well
                                }
                            }
                            else //We are a contactless magstripe and need to handle it differently
                            {
                                ProcessSwipeApproval(response);
                            }
                        }
                        else //We are swipe or keyed
                        {
                            ProcessSwipeApproval(response);
                        }
                    }
                    else //It was being tried as a chip, but turned into a magstripe 
                    {
                        ProcessSwipeApproval(response);
                    }
                    // D1011, copied from RCDE by ManageD1011, decides whether to go offline after
                    // a one-second pause: only "00" and "05" do so.
                    string Tag8A = "";
                    if (response.EmvTags != null)
                    {
                        if (response.EmvTags.ContainsKey("D1011"))
                        {
                            response.EmvTags.TryGetValue("D1011", out Tag8A);
                        }
                    }
                    BeepOnDemand();
                    System.Threading.Thread.Sleep(1000); //The 33-05  needs time to reset the iframe after the response so wait a minut befoe bringing the terminal off line to allow that to finish
                    if (Tag8A == "00"|| Tag8A =="05")
                    {
                        BringSDKOffLine();
                    }
                    TransactionStatus processed = response.Status;
                }
                catch (Exception ex)
                {
                    // Exceptions are logged by type only, and the task is still returned.
                    Device.LogInfo("Type of exception raised in ProcessGatewayResponseAsync:" + ex.GetType());
                }
            }
            else if (paymentFuncs.TransactionType == RefundTransactionType)
            {
                //No chip is allowed here
                ProcesRefundApproval(response);
            }
            return tcsGateway.Task;
        }

        private void ProcessSwipeApproval(IGatewayResponse response)
        {
            // Finishes a swipe, keyed, fallback or contactless magstripe purchase. It shows the
            // status, beeps, holds the screen for two seconds, goes offline, and then completes
            // tcsGateway with the responder including a masked tag 57. Statuses other than
            // Approved and Declined report no outcome status and go straight to ready.
            transResponder.TransStatus = response.Status;
            DeviceFormManager.InstanceCreation().CreateProcessingForm(response.Status.ToString());
            BeepOnDemand();
            if(response.Status==TransactionStatus.Approved)
                SetStatus(TerminalStatusCode.Approved, Messages.Approved);
            else if (response.Status == TransactionStatus.Declined)
                SetStatus(TerminalStatusCode.Declined, Messages.Decline);
            System.Threading.Thread.Sleep(2000);
            BringSDKOffLine();
            SetStatus(TerminalStatusCode.ReadyForTransaction, "");
            AddTagsToResponse();
            tcsGateway.TrySetResult(transResponder.GetTransResponseObject());//Return the data to the gateway
        }

        private void AddTagsToResponse()
        {
            //The gateway looks at the value of tag 57 to tell it what kind of transaction viia swipe or keyed this is
            try
            {
                // Replaces transResponder.TransactionTags with a single "57" entry; clearing first
                // keeps Add from throwing on an existing key. Any exception is logged, and the
                // response then goes out without the tag.
                Device.LogDebug("Setting the value of tag 57 for swipe and keyed transactions to send back to capi");
                if (transResponder.TransactionTags != null)
                {
                    if (transResponder.TransactionTags.Any())
                        transResponder.TransactionTags.Clear();
                }
                else
                {
                    transResponder.TransactionTags = new Dictionary<string, string>();
                }
                transResponder.TransactionTags.Add("57", GetCardNumberAndCardExpiration()); //The value might be empty and that is ok but the tag must be there or it will trigger an error message in the gateway
            }
            catch (Exception ex)
            {
                Device.LogError("There was an exception setting tag 57" + ex.ToString());
            }
            
        }

        private string GetCardNumberAndCardExpiration()
        {
            // Builds a masked value from TrackData: characters 0–5, six X's, characters 6–9, a
            // literal "D", then characters 13–16. Track data that is null, empty or 17 characters
            // or shorter yields an empty string and logs the reason. A length of 18 passes, since
            // the last index read is 16.
            string result = "";
            if(_cardData != null && !string.IsNullOrEmpty(_cardData.TrackData) && _cardData.TrackData.Length > 17)
            {
                Device.LogDebug($"Card Data object's trackdata length is {_cardData.TrackData.Length}");
                StringBuilder sb = new StringBuilder(21);
                sb.AppendFormat("{0}XXXXXX{1}D{2}", _cardData.TrackData.Substring(0, 6), _cardData.TrackData.Substring(6, 4), _cardData.TrackData.Substring(13, 4));
                result = sb.ToString();

            }
            else
            {
                if (_cardData == null)
                    Device.LogError("Card Data object is null");
                else if (string.IsNullOrEmpty(_cardData.TrackData))
                    Device.LogError("Card Data object's trackdata is null or empty");
                else
                    Device.LogError($"Card Data object's trackdata length is incorrect. The length is {_cardData.TrackData.Length}");
            }
            return result;
        }

        private void ProcesRefundApproval(IGatewayResponse response)
        {
            // Finishes a refund. It shows the status, beeps and holds the screen for five seconds,
            // adds the masked tag 57 only when ThisIsASwipe is true, completes tcsGateway and then
            // goes offline. Unlike the purchase swipe path, it sets no Approved or Declined
            // terminal status.
            transResponder.TransStatus = response.Status;
            DeviceFormManager.InstanceCreation().CreateProcessingForm(response.Status.ToString());
            BeepOnDemand();
            System.Threading.Thread.Sleep(5000);
            if (ThisIsASwipe())
            {
                AddTagsToResponse();
            }
            tcsGateway.TrySetResult(transResponder.GetTransResponseObject());//Return the data to the gateway
            BringSDKOffLine();

        }

        private bool ThisIsASwipe()
        {
            // False only for a non-fallback chip or contactless read that is not a contactless
            // magstripe; every other combination, keyed entry included, counts as a swipe.
            bool result = true;
            if(!fallBack.FallbackNeeded && (CardSource == EntryMode.Chip || CardSource == EntryMode.Contactless) && !_cardData.IsContactlessMagStripe)
            {
                result= false;
            }
            return result;
        }

        internal void ManageD1011(Dictionary<string, string> EmvTags, TransactionStatus stat)
        {
            // Prepares the host's EMV tags for the 33.04 reply. The RCDE response code is copied,
            // trimmed, under key D1011. A missing 8A is added as "00" for Approved and as "05" for
            // any other status. Dictionary.Add throws ArgumentException if D1011 is already
            // present, and ProcessGatewayResponseAsync catches and logs that.
            string D1011_ResponseCode = "";
            bool Found = EmvTags.TryGetValue("RCDE", out D1011_ResponseCode);
            string MirrorStatus1 = "05";
            if (EmvTags != null)
            {
                if (Found) { EmvTags.Add("D1011", D1011_ResponseCode.Trim()); }

                if (!EmvTags.ContainsKey("8A"))
                {
                    //Its ok to add an 8A if we dont have one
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
            // Sends the host's decision back to the chip as 33.04. Issuer scripts are added as
            // tags 113 and 114 (0x71 and 0x72) when non-empty, tag 91 when present, tag 138 (0x8A)
            // always, and tag 4113 (0x1011) only for the listed D1011 values. It also sets
            // transResponder.TransStatus, which ProcessMessage33_05 switches on. When fallback is
            // set, nothing is sent.
            IssuerScripts issScripts = IssuerScripts.InstanceCreation();
            Device.LogInfo("Entering SendAuth response");
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P452_ISSUERAUTHSTATUS, "00");
            eID = RBA_API.SetParam(PARAMETER_ID.P453_SUSPENDSTEP, "0");
            eID = RBA_API.SetParam(PARAMETER_ID.P454_CHIPTRANSSTEP, "0");

            string Tag91 = "";
            string D1011 = "";
            string Tag8A = "";
            string Tag71 = "";
            string Tag72 = "";
            SetStatus(TerminalStatusCode.Transacting, Messages.Processing);
            issScripts.GetIssuerScripts(emvTags);

            // TryGetValue leaves null for absent keys, so the D1011 comparisons below are all
            // false when RCDE was missing.
            emvTags.TryGetValue("91", out Tag91); //Always should be there
            emvTags.TryGetValue("D1011", out D1011);//Found earlier and added value to this dictionary.   
            emvTags.TryGetValue("8A", out Tag8A);

            if (!fallBack.FallbackNeeded)
            {

                if (stat == TransactionStatus.Approved)
                {
                    Device.LogInfo("Value of tag 91 from TSYS is:" + Tag91);
                    if(issScripts.Script71.Length>0)
                        eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04,113,Device.StringToByteArray(issScripts.Script71));
                    if (issScripts.Script72.Length > 0)
                        eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04, 114, Device.StringToByteArray(issScripts.Script72));

                    if (!string.IsNullOrEmpty(Tag91))
                    {   
                        eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04, 0x91, Device.StringToByteArray(Tag91));
                    }
                    Device.LogInfo("Setting tag 8A to 00");
                    // Accepted rather than Approved: ProcessMessage33_05 looks for Accepted and
                    // can still change it to Declined if the card's 9F27 is "00".
                    transResponder.TransStatus = TransactionStatus.Accepted;
                    SetStatus(TerminalStatusCode.Approved, Messages.Approved);
                }
                else
                {
                    //External authentication when declined
                    transResponder.TransStatus = TransactionStatus.Declined;
                    if (issScripts.Script71.Length > 0)
                        eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04, 113, Device.StringToByteArray(issScripts.Script71));
                    if (issScripts.Script72.Length > 0)
                        eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04, 114, Device.StringToByteArray(issScripts.Script72));
                    if (!string.IsNullOrEmpty(Tag91))
                    {
                        eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04, 0x91, Device.StringToByteArray(Tag91));
                    }
                    // A "55" marks the next 33.03 PIN tag as a retry, which CollectAuthData routes
                    // to ProcessPinRetry.
                    if (D1011 == "55") //We got a bad pin message
                    {
                        transResponder.PinRetryFail = true;
                        SetStatus(TerminalStatusCode.WaitingForInput, Messages.BadPin);
                    }
                    else
                    {
                        SetStatus(TerminalStatusCode.Declined, Messages.CardDecline);
                    }

                }
                // passing back the tag 8A   will override the 'sayUpdate' function if it populated
                // NOTE: ***** This Tag 8A will NOT override what the TerminalCapture is doing  *****
                eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04, 138, Tag8A);

                if (D1011 == "00" || D1011 == "01" || D1011 == "05" || D1011 == "10" || D1011=="55")
                {
                    //The D1011 is only sent if it is there the first time other wise fenreRix can mess with it and it is missing
                    //early in the game 
                    eID = RBA_API.AddTagParam(MESSAGE_ID.M33_04, 4113, D1011);
                }
                eID = RBA_API.ProcessMessage(MESSAGE_ID.M33_04);

                // The transaction ends here when retries are exceeded: tcsGateway completes with
                // an acceptance response built from emvTags, and the terminal goes offline.
                if (D1011 == "75") //Pin retry has beem exceeded
                {

                    FormManager.CreateProcessingForm("Pin Retry Exceeded");
                    System.Threading.Thread.Sleep(1000);
                    BeepOnDemand();
                    transResponder.RejectionMessage = "Pin retry exceeded";
                    transResponder.TransStatus = TransactionStatus.Declined;
                    bool result = tcsGateway.TrySetResult(TransactionAcknowledgment.CreateAcceptanceResponse(emvTags));//Acknowledgement with any tags we created with no issue.   In this case just a Tag8A of 05
                    BringSDKOffLine();
                }
                Device.LogInfo("After 33_04 the SDK returned success");
                //From here we drop to the 33_05 as FenreRix will respond in time for it.   If we needed to go to Process M for a restart we would have to leave now
                //so that they could clear and be in the right state. 


            }
        }

        private static byte[] GetBytes(string str)
        {
            // Copies the raw UTF-16 code units, two bytes per character with no encoding step; on
            // a little-endian machine "AB" gives 41 00 42 00.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Disposing releases nothing; the SDK connection and events are left as they are.
        /// </summary>
        void IDisposable.Dispose()
        {
            
        }

        private void CancelTransaction()
        {
            // Sends 33.09 with command "C" and neutral status parameters.
            SetEMVData_33_09("", "C");
        }

        internal Task<string> ShowAmtForm(string Mode)
        {
            // Shows the Payment form with a "Confirm <Mode>: $amount" prompt and two buttons, btnc
            // labelled Yes and btnb labelled Cancel. It returns tcsForm's task, which
            // ProcessFormEntry completes with the pressed button's value. Each button identifier
            // is sent twice, first with content "S" and then with its label. Convert.ToDecimal
            // throws if TransactionAmount is empty.
            tcsForm = new TaskCompletionSource<string>();
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P152_FORMNAME, DeviceFormManager.InstanceCreation().Forms["Payment"]);
            eID = RBA_API.SetParam(PARAMETER_ID.P153_WIDGETTYPE, "T");
            eID = RBA_API.SetParam(PARAMETER_ID.P154_TEXTIDENT, "SPROMPT6");
            eID = RBA_API.SetParam(PARAMETER_ID.P155_TEXTCONTENT, "Confirm " + Mode + ": $" + Convert.ToDecimal(Payments.InstanceCreation().TransactionAmount).ToString());

            eID = RBA_API.AddParam(PARAMETER_ID.P153_WIDGETTYPE, "B");
            eID = RBA_API.AddParam(PARAMETER_ID.P154_TEXTIDENT, "btnc");
            eID = RBA_API.AddParam(PARAMETER_ID.P155_TEXTCONTENT, "S");

            eID = RBA_API.AddParam(PARAMETER_ID.P153_WIDGETTYPE, "B");
            eID = RBA_API.AddParam(PARAMETER_ID.P154_TEXTIDENT, "btnc");
            eID = RBA_API.AddParam(PARAMETER_ID.P155_TEXTCONTENT, "Yes");

            eID = RBA_API.AddParam(PARAMETER_ID.P153_WIDGETTYPE, "B");
            eID = RBA_API.AddParam(PARAMETER_ID.P154_TEXTIDENT, "btnb");
            eID = RBA_API.AddParam(PARAMETER_ID.P155_TEXTCONTENT, "S");

            eID = RBA_API.AddParam(PARAMETER_ID.P153_WIDGETTYPE, "B");
            eID = RBA_API.AddParam(PARAMETER_ID.P154_TEXTIDENT, "btnb");
            eID = RBA_API.AddParam(PARAMETER_ID.P155_TEXTCONTENT, "Cancel");
            
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M24_FORM_ENTRY);
            // CurrentMode is recorded after sending so that OnDemandTransaction can match the
            // reply to this mode.
            DeviceFormManager.InstanceCreation().CurrentMode = Mode;
            return tcsForm.Task;
        }

        internal Task<string> ShowPaymentTypeForm()
        {
            // Same layout as ShowAmtForm with btnc as Credit and btnb as Debit, so
            // OnDemandTransaction reads "C" as credit and "B" as debit.
            tcsForm = new TaskCompletionSource<string>();
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P152_FORMNAME, DeviceFormManager.InstanceCreation().Forms["Payment"]);
            eID = RBA_API.SetParam(PARAMETER_ID.P153_WIDGETTYPE, "T");
            eID = RBA_API.SetParam(PARAMETER_ID.P154_TEXTIDENT, "SPROMPT6");
            eID = RBA_API.SetParam(PARAMETER_ID.P155_TEXTCONTENT, "Select Payment Type");

            eID = RBA_API.AddParam(PARAMETER_ID.P153_WIDGETTYPE, "B");
            eID = RBA_API.AddParam(PARAMETER_ID.P154_TEXTIDENT, "btnc");
            eID = RBA_API.AddParam(PARAMETER_ID.P155_TEXTCONTENT, "S");

            eID = RBA_API.AddParam(PARAMETER_ID.P153_WIDGETTYPE, "B");
            eID = RBA_API.AddParam(PARAMETER_ID.P154_TEXTIDENT, "btnc");
            eID = RBA_API.AddParam(PARAMETER_ID.P155_TEXTCONTENT, "Credit");

            eID = RBA_API.AddParam(PARAMETER_ID.P153_WIDGETTYPE, "B");
            eID = RBA_API.AddParam(PARAMETER_ID.P154_TEXTIDENT, "btnb");
            eID = RBA_API.AddParam(PARAMETER_ID.P155_TEXTCONTENT, "S");

            eID = RBA_API.AddParam(PARAMETER_ID.P153_WIDGETTYPE, "B");
            eID = RBA_API.AddParam(PARAMETER_ID.P154_TEXTIDENT, "btnb");
            eID = RBA_API.AddParam(PARAMETER_ID.P155_TEXTCONTENT, "Debit");

            eID = RBA_API.ProcessMessage(MESSAGE_ID.M24_FORM_ENTRY);
            FormManager.CurrentForm = DeviceFormManager.InstanceCreation().Forms["Payment"];
            return tcsForm.Task;
        }

        internal ERROR_ID ShowOfflineForm()
        {
            // Shows the OffLine.K3Z form through M24 and returns the send result; RebootTerminal
            // reports ready only when this is ERR_NONE.
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P152_FORMNAME, "OffLine.K3Z");
            FormManager.CurrentForm = DeviceFormManager.InstanceCreation().Forms["Offline"];
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M24_FORM_ENTRY);
            if (eID != ERROR_ID.ERR_NONE)
            {
                Device.LogError("Could not submit M24_FORM_ENTRY for offline form");
            }
            return eID;
        }

        internal void ProcessSwipe()
        {
            // Fills _cardData from the swipe or keyed track in SwipeTrack2: the amount divided by
            // 100, the track with every 0x1C separator removed, and CurrentPan as the text before
            // the first '=' (the whole string if there is none). For example, "1234=5678" gives
            // CurrentPan "1234". A null SwipeTrack2 throws NullReferenceException.
            _cardData.Amount = Convert.ToDecimal(paymentFuncs.TransactionAmount) / 100;
            string fieldSeparator = '\x1C'.ToString(); //This is the FS delimiter 
            _cardData.TrackData = SwipeTrack2.Replace(fieldSeparator, "");
            string[] pan = SwipeTrack2.Split(new string[] { "=" }, StringSplitOptions.None);
            CurrentPan = pan[0];
            _cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
            _cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
            Device.LogInfo("Amount = " + _cardData.Amount);
            Device.LogInfo("Fallback = " + _cardData.IsFallback);
        }

        private void SetEMVData_33_09(string sData, string sCommand)
        {
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P485_ISSUERAUTHSTATUS, "00");
            eID = RBA_API.SetParam(PARAMETER_ID.P486_SUSPENDSTEP, "0");
            eID = RBA_API.SetParam(PARAMETER_ID.P487_CHIPTRANSSTEP, "0");
            eID = RBA_API.SetParam(PARAMETER_ID.P488_COMMAND, sCommand);
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M33_09);
        }

        internal void ProcessMessage33_05()
        {
            // Handles the 33.05 reply that follows 33.04. It drains the tags, takes a confirmation
            // character from tag 1003 and an ASCII status from tag 1010. CNSUP and the third CDIV
            // set fallback; CRPRE and CAN mark the response cancelled and go offline. Without
            // fallback, the responder status chooses which tags are sent and completes tcsGateway.
            // With fallback, nothing is completed here.
            Device.LogInfo("In the function ProcessMessage33_05");
            // CurrentTransStatus is a struct, so AppSelected stays null until ProcessMessage33_01
            // fills it, and null compares as false here.
            bool AppSelected = (CurrentTransStatus.AppSelected == "-" ? true : false); //This finding is to determine what we will do with an invalid PAN message since we can only send 
                                                                                       //one tag at a time to Capi
            char cancelState = '\0';
            listOfTagsPost.Clear();
            string Status = RBA_API.GetParam(PARAMETER_ID.P459_STATUS);
            byte[] data = new byte[1];

            if (Status == "E") Device.LogError("ERROR Processing Message 33.05");

            while (true)
            {
                int tlen = RBA_API.GetTagParamLen(MESSAGE_ID.M33_05);
                if (tlen <= 0) { break; }
                int Value = RBA_API.GetTagParam(MESSAGE_ID.M33_05, out data);

                listOfTagsPost.Add(new KeyValuePair<string, string>(Value.ToString("X"), ByteArrayToString(data)));
                // Tag 1003 sets cancelState to its first byte as a character; a 'D' later forces a
                // decline.
                if (Value.ToString("X") == "1003")
                {
                    cancelState = ProcessConfirmationResponse(data);
                }
                // Here 57 always overwrites CurrentPan, unlike the rule in Process33_02 and
                // CollectAuthData where 5A wins.
                if (Value.ToString("X") == "5A"|| Value.ToString("X") == "57")
                {
                    CurrentPan = ByteArrayToString(data);
                    Misc.StringsToMaskBeforeLogging = new List<string>();
                    Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
                    Device.LogInfo("Value of Current PAN is:  " + CurrentPan, showConsoleWriteLine:false);
                }
                else
                {
                    LogTagValue(Value.ToString("X"), data);
                }
                
            }
            // ToDictionary throws ArgumentException if a tag repeats in the reply.
            Dictionary<string, string> dataStore = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);
            if (dataStore.ContainsKey("1010"))//Device status of the n transaction
            {
                string retValue = dataStore["1010"];
                if (Device.ConvertToAscii(retValue) == "CNSUP")//Card not supported 
                {
                    Device.LogInfo("Into card not supported.  setting fallback flag");
                    fallBack.FallbackNeeded = true;
                    fallBack.ReasonforFallBack = FallbackReason.CardNotSupported;
                }
                // Counts each CDIV result; HandleCDIV switches to fallback on the third one in
                // this transaction.
                if (Device.ConvertToAscii(retValue) == "CDIV") // Card removed. We just need to reset a few things
                {
                    CardRetryCounter++;
                    CardErrorMessage = "CDIV";
                    HandleCDIV(AppSelected);
                }
                if (Device.ConvertToAscii(retValue) == "CRPRE")
                {
                    transResponder.ErrorCode = ErrorCode.t5003;
                    transResponder.EmvCode = EmvRejectionCode.CardRemoved;
                    transResponder.TransStatus = TransactionStatus.Cancelled;
                    transResponder.RejectionMessage = "Card removed prematurely";
                    SetStatus(TerminalStatusCode.Cancelled, Messages.CardRemoved);
                    BringSDKOffLine();
                }
                if (Device.ConvertToAscii(retValue) == "CAN")
                {
                    //CAN Probably means customer selected the wrong app 
                    transResponder.EmvCode = 0; //Because the device is cancelling we do not need to so any cancelling steps from capi
                    transResponder.TransStatus = TransactionStatus.Cancelled;
                    transResponder.RejectionMessage = "Transaction Cancelled By Customer";
                    SetStatus(TerminalStatusCode.Cancelled, Messages.CustomerCancel);
                    BringSDKOffLine();
                }
            }
            if (!fallBack.FallbackNeeded)
            {
                if (transResponder.TransStatus == TransactionStatus.Accepted)
                {
                    // When the response is Accepted, a 9F27 of "00" from the card turns it into an
                    // offline decline.
                    if (listOfTagsPost.Exists(x => x.Key == "9F27"))
                    {
                        string TVR = listOfTagsPost.FirstOrDefault(x => x.Key == "9F27").Value;
                        if (TVR == "00")//Arqc didnt generate so we should be a signature required or an offline decline
                        {
                            transResponder.TransStatus = TransactionStatus.Declined;
                            transResponder.EmvCode = EmvRejectionCode.DeclinedOffline;
                            transResponder.RejectionMessage = "Card declined the transaction";
                        }
                    }
                }


                    if (cancelState == 'D')
                {
                    //Just decline the sucker and get out
                    transResponder.TransStatus = TransactionStatus.Declined;
                    BringSDKOffLine();
                }
                // All three outcomes pass listOfTagsPost to the gateway with tag 50 converted to
                // text, and clear all SDK parameters. Any other status completes nothing here.
                switch (transResponder.TransStatus)
                {
                    case TransactionStatus.Accepted:
                        transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);//This accepts the list of KeyValue Pair and magically makes a dictionary
                        ChangeTags(transResponder.TransactionTags);
                        RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.ALL_PARAMETERS);
                        bool result = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());//Return the data to the gateway and just wait for the approval response
                                                                                                       //and we are done with the terminal. It is a chip transaction
                        break;
                    case TransactionStatus.Cancelled:
                        transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);//This accepts the list of KeyValue Pair and magically makes a dictionary
                        ChangeTags(transResponder.TransactionTags);
                        RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.ALL_PARAMETERS);
                        bool result3 = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
                        break;
                    case TransactionStatus.Declined:
                        transResponder.RejectionMessage = "Declined";
                        transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);//This accepts the list of KeyValue Pair and magically makes a dictionary
                        ChangeTags(transResponder.TransactionTags);
                        RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.ALL_PARAMETERS);
                        bool result2 = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
                        break;
                    default: //we still want to fall back, in this cast we just continue below since we did not send a chip value do not need to do anything
                        break;
                }
                Device.LogInfo("Out of function ProcessMessage33_05");
                // Ready is reported only on the non-fallback path.
                SetStatus(TerminalStatusCode.ReadyForTransaction, "");
            }
        }

        private void HandleCDIV(bool AppSelected)
        {
            // Switches to fallback with ChipReadError when CardRetryCounter is exactly 3. It also
            // clears CardErrorMessage so that a later card removal prompts for a swipe rather than
            // insert or swipe. The first two CDIV results leave the counter at 1 and 2 with no
            // change; the third sets fallback. InitTransData resets the counter.
            if (CardRetryCounter == 3)
            {
                CardErrorMessage = "";
                fallBack.FallbackNeeded = true;
                fallBack.ReasonforFallBack = FallbackReason.ChipReadError;
            }

        }

        internal void ProcessMessage70()
        {
            // Sends M70 with "Processing..." in text element SPROMPT6.
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P289_TEXTIDENT, "SPROMPT6");
            eID = RBA_API.SetParam(PARAMETER_ID.P290_TEXTCONTENT, "Processing...");
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M70_TMFRMDISP);
        }

        internal char ProcessConfirmationResponse(byte[] tagData)
        {
            // Returns the first byte of the tag as a character; an empty array throws
            // IndexOutOfRangeException.
            return Convert.ToChar(tagData[0]) ;
        }

        private void ChangeTags(Dictionary<string, string> tags)
        {
            // Converts tag 50 in place from hex to ASCII text and logs 9F06 and 84. The dictionary
            // passed in is modified, so the caller's TagData or TransactionTags carry the text
            // form.
            if (tags.ContainsKey("50"))
            {
                Device.LogInfo("Value of Tag 50 in HEX: " + tags["50"].ToString());
                var AppLabel = Device.ConvertToAscii(tags["50"].ToString());
                Device.LogInfo("Value of Tag 50 in Ascii: " + AppLabel);
                tags["50"] = AppLabel;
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
            // Handles M19. It reads the track and status parameters and requests variable 000394
            // with M29. It returns true when the variable value starts with '2' or '6' and false
            // otherwise, including when the response type is not "2". MessageHandler discards the
            // return value, and the M29 reply also reaches GetVarResponse, which stores it as
            // ServiceCode unless a PIN request is waiting.
            ERROR_ID eID;
            string VariableValue = "";
            string messageLen = RBA_API.GetParam(PARAMETER_ID.P118_SERVICE_CODE);
            string Track2 = RBA_API.GetParam(PARAMETER_ID.P120_TRACK2);
            eID = RBA_API.SetParam(PARAMETER_ID.P184_VARIABLENUMBER, "000394");//This is the code for Service Code
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M29_GETVAR);
            string sz52 = RBA_API.GetParam(PARAMETER_ID.P122_TAG52_DATA);
            string Status = RBA_API.GetParam(PARAMETER_ID.P123_STATUS);
            string RespCode = RBA_API.GetParam(PARAMETER_ID.P185_MSGTYPE);
            if (RespCode == "2") VariableValue = RBA_API.GetParam(PARAMETER_ID.P187_VARIABLE_VALUES);

            if (VariableValue != "" && (VariableValue[0] == '2' || VariableValue[0] == '6'))
            {
                return true; //We are chip
            }
            else
                return false; //We are a swipe 

        }




        #region This whole section may not be needed

        private void GetServiceCode()
        {
            string VariableValue = "";
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P184_VARIABLENUMBER, "000394");//This is the code for Service Code
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M29_GETVAR);
            string messageLen = RBA_API.GetParam(PARAMETER_ID.P185_MSGTYPE);
            VariableValue = RBA_API.GetParam(PARAMETER_ID.P187_VARIABLE_VALUES);

        }

        /// <summary>
        /// Gets the three digit service code that follows the expiration date in track 2.
        /// </summary>
        /// <param name="Track2"></param>
        /// <returns></returns>
        private string GetServiceCode(string Track2)
        {
            var serviceCode = "";
            if (string.IsNullOrWhiteSpace(Track2))
            {
                Device.LogInfo("Track2 is null or empty");
            }
            else if (Track2.Length < 20)
            {
                Device.LogInfo("Track2 is too short.");
            }
            else
            {
                Regex rgx = new Regex("[^0-9a-zA-Z]+");

                // Each pass tests position i of the current string and, on a match, drops the
                // first character. For example, ";;x" loses one ';' (the second test sees 'x' at
                // index 1), and a single leading ';' is removed. The service code is then the
                // three characters at index 17.
                for (int i = 0; i < 2; i++)
                {
                    if (!string.IsNullOrEmpty(rgx.Match(Track2, i, 1).Value))
                    {
                        Track2 = Track2.Substring(1, Track2.Length - 1);
                    }
                }
                serviceCode = Track2.Substring(17, 3);
            }
            return serviceCode;
        }

        private string GetEMVTagData(string CmdType, string TagName)
        {
            // Requests a tag with 33.10, drains the reply's tags and returns the hex of the last
            // value read. If the send fails or no tag comes back, data keeps its initial single
            // zero byte and the result is "00".
            ERROR_ID eID;
            byte[] data=new byte[1];
            eID = RBA_API.SetParam(PARAMETER_ID.P493_ISSUERAUTHSTATUS, "00");
            eID = RBA_API.SetParam(PARAMETER_ID.P494_SUSPENDSTEP, "0");
            eID = RBA_API.SetParam(PARAMETER_ID.P495_CHIPTRANSSTEP, "0");
            eID = RBA_API.SetParam(PARAMETER_ID.P496_COMMAND, CmdType);
            eID = RBA_API.SetParam(PARAMETER_ID.P497_TAG, TagName);

            eID = RBA_API.ProcessMessage(MESSAGE_ID.M33_10);
            if (eID == ERROR_ID.ERR_NONE)
            {
                while (true)
                {
                    int tlen = RBA_API.GetTagParamLen(MESSAGE_ID.M33_10);
                    if (tlen <= 0) { break; }
                    int Value = RBA_API.GetTagParam(MESSAGE_ID.M33_10, out data);
                }
            }

            return ByteArrayToString(data);
        }
        #endregion

        internal void EMVTransInitiation(string Amt, string Suspend = "", string Update = "")
        {
            // Sends 33.00 with neutral status parameters, the optional suspension and update
            // types, and a suspension timeout of "5000". OnDemandTransaction and the CDIV retry
            // paths in Process23Response call it to start or restart a chip read.
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P391_ISSUERAUTHSTATUS, "00");
            eID = RBA_API.SetParam(PARAMETER_ID.P392_SUSPENDSTEP, "0");
            eID = RBA_API.SetParam(PARAMETER_ID.P393_CHIPTRANSSTEP, "0");
            eID = RBA_API.SetParam(PARAMETER_ID.P395_SUSPENSION, Suspend);
            eID = RBA_API.SetParam(PARAMETER_ID.P394_UPDATETYPE, Update);
            eID = RBA_API.SetParam(PARAMETER_ID.P396_SUSPENSIONTIMEOUT, "5000");
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M33_00);

        }

       

        internal void Process23FormRequest(string Readers, string Prompt)
        {
            // M23 form of the card prompt, using template COD.K3Z; Process87FormRequest is the
            // form the flow sends.
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P144_TEMPLATE, "COD.K3Z");
            eID = RBA_API.SetParam(PARAMETER_ID.P143_PROMPTCONTENT, Prompt);
            eID = RBA_API.SetParam(PARAMETER_ID.P146_ONREQUESTEDREADERS, Readers);
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M23_REQ_USER_FORM);
        }

        internal void Process87FormRequest(string Readers, string Prompt)
        {
            // Shows the COD.K3Z prompt with the given text and reader codes. The reply arrives as
            // M87, which MessageHandler routes to Process23Response. The flow uses "MS" with
            // insert or swipe, "M" with swipe only and "CS" with insert card.
            ERROR_ID eID = RBA_API.SetParam(PARAMETER_ID.P338_TEMPLATE, "COD.K3Z");
            eID = RBA_API.SetParam(PARAMETER_ID.P337_PROMPTCONTENT, Prompt);
            eID = RBA_API.SetParam(PARAMETER_ID.P340_ONREQUESTEDREADERS, Readers);
            eID = RBA_API.ProcessMessage(MESSAGE_ID.M87_INFO); //Because we are in the back end all commands must be 87 now
        }

        private Task<string> ProcessPaymentType(string Readers, string Message)
        {
            // tcsFormResult is replaced before the prompt is sent, so Process23Response completes
            // the new task that OnDemandTransaction waits on.
            tcsFormResult = new TaskCompletionSource<string>();
            Process87FormRequest(Readers, Message);//Since we are in the back end all commands must be 87 now
            return tcsFormResult.Task;
        }

        //Device-specific response. This is actually started from 33-02 or 33-01.   \
        //The 33-02 sends the data to the band if the number is manually keyed (H), 
        //if the card was swiped (M), if the card was tapped/contactless (C) then 
        //to start any chip, contactless chip, or MSR if no card was inserted requires a 33-01 to be sent.   
        // After hitting a Cancel (CS) button on the terminal just bring it offline.   You cannot continue the transaction (2/21/2015)
        internal void Process23Response()
        {
            // Every reader code except "CS" and a refused chip-card swipe ends by completing
            // tcsFormResult, which releases OnDemandTransaction. Those two return early, so the
            // wait continues until the next prompt reply. A repeated TrySetResult returns false
            // and changes nothing, so the final call after a branch that already completed the
            // task has no effect.
            bool result;
            string ButtonValue = RBA_API.GetParam(PARAMETER_ID.P339_BUTTONVALUE);
            // Read before any branch, so the ProcessSwipe calls below use the track from this
            // reply.
            SwipeTrack2 = RBA_API.GetParam(PARAMETER_ID.P341_TRACK2DATA); //This is set on Swipe
            string formType = RBA_API.GetParam(PARAMETER_ID.P338_TEMPLATE);
            string ReaderType = RBA_API.GetParam(PARAMETER_ID.P340_ONREQUESTEDREADERS);

            if (ReaderType == "E") //It's a contactless chip card
            {
                CardSource = EntryMode.Contactless;
                _cardData.EntryMode = EntryMode.Contactless;
                result=tcsFormResult.TrySetResult(ReaderType);
            }
            else if (ReaderType == "C")
            { //This is a contactless magstripe we need to bypass card entry. 
                // A contactless magstripe is finished as a swipe here: tcsTerm completes directly,
                // and CardSource Contactless makes OnDemandTransaction do nothing further.
                CardSource = EntryMode.Contactless;
                _cardData.IsContactlessMagStripe = true;
                Device.LogInfo("This is a contactless magstripe");
                ProcessSwipe();
                ProcessMessage70(); //Processing form to page the pad and clear it away
                DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                Device.LogInfo("Processing this transactionns as a swipe");
                tcsTerm.TrySetResult(_cardData);
                result = tcsFormResult.TrySetResult(ReaderType);
            }
            else if (ReaderType == "CS") //Cancel button
            {
                Reset();
                BringSDKOffLine();
                SetStatus(TerminalStatusCode.Cancelled, Messages.CustomerCancel);
                System.Threading.Thread.Sleep(300);
                SetStatus(TerminalStatusCode.ReadyForTransaction, "");
                return;
            }
            else if (ReaderType == "S") //This is manual entry for chip and contactless 
            {
                // "S" and "MS" both set chip entry, and after an earlier CDIV they restart the EMV
                // sequence with 33.00.
                CardSource = EntryMode.Chip;
                _cardData.EntryMode = EntryMode.Chip;
                if (CardErrorMessage == "CDIV") //We previously had a chip card failure message so resend 33-01 message
                {
                    EMVTransInitiation(paymentFuncs.TransactionAmount);
                }
                result = tcsFormResult.TrySetResult(ReaderType);
            }
            else if (ReaderType == "MS") //This is manual entry from the insert or swipe form
            {
                CardSource = EntryMode.Chip;
                _cardData.EntryMode = EntryMode.Chip;
                if (CardErrorMessage == "CDIV") //We previously had a chip card failure message so resend 33-01 message
                {
                    EMVTransInitiation(paymentFuncs.TransactionAmount);
                }
                result = tcsFormResult.TrySetResult(ReaderType);
            }
            else if (ReaderType == "H") //This is manual entry
            {
                // Keyed entry is read like a swipe from the track parameter, and tcsTerm completes
                // immediately with empty transaction tags.
                CardSource = EntryMode.Keyed;
                _cardData.EntryMode = EntryMode.Keyed;
                ProcessSwipe();
                DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                Device.LogInfo("Processing this transactionns as a swipe even though this is a manual entry");
                transResponder.TransactionTags = new Dictionary<string, string>();
                tcsTerm.TrySetResult(_cardData);
                result = tcsFormResult.TrySetResult(ReaderType);
            }
            else if (ReaderType == "M") //This is a swipe
            {
                CardSource = EntryMode.Swipe;
                transResponder.Swipe = true;
                _cardData.EntryMode = EntryMode.Swipe;
                string fieldSeparator = '\x1C'.ToString(); //This is the FS delimiter 
                string temp = SwipeTrack2.Replace(fieldSeparator, "");
                // With fallback, a service code starting with '2' or '6' gives a fallback swipe
                // and '1' gives a plain swipe; both complete tcsTerm here. An empty code is logged
                // and neither branch runs.
                ServiceCode = GetServiceCode(SwipeTrack2);
                if (fallBack.FallbackNeeded)
                {
                    if (string.IsNullOrWhiteSpace(ServiceCode))
                    {
                        Device.LogError("Service code could not be obtained");
                    }
                    else if (ServiceCode.StartsWith("2") || ServiceCode.StartsWith("6"))
                    {
                        _cardData.EntryMode = EntryMode.Fallback;
                        fallBack.ReasonforFallBack = fallBack.ReasonforFallBack;
                        _cardData.Fallback = fallBack.ReasonforFallBack;
                        _cardData.IsFallback = true;
                        Device.LogInfo("Fallback is needed going to process swipe");
                        ProcessSwipe();
                        ProcessMessage70(); //Processing form to page the pad and clear it away
                        DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                        transResponder.TransactionTags = new Dictionary<string, string>();
                        tcsTerm.TrySetResult(_cardData);
                        result = tcsFormResult.TrySetResult(ReaderType);
                    }
                    //ServiceCode 1 is still a swipe no need to set it. It gets set above, but we shoudl keep it here 
                    else if (ServiceCode.StartsWith("1"))
                    {
                        _cardData.IsFallback = false;
                        Device.LogInfo("Even though we got a message of CNSUP we are still going to do a swipe but no fallabcks");
                        ProcessSwipe();
                        DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
                        transResponder.TransactionTags = new Dictionary<string, string>();
                        tcsTerm.TrySetResult(_cardData);
                        result = tcsFormResult.TrySetResult(ReaderType);
                    }
                }
                else
                {
                    // Without fallback, a '2' or '6' service code refuses the swipe: the customer
                    // is asked to insert the card and tcsFormResult stays pending. A '1' keeps
                    // swipe entry. Any other code, empty included, falls through to completing
                    // tcsFormResult with CardSource Swipe.
                    if (ServiceCode.StartsWith("2") || ServiceCode.StartsWith("6"))
                    {
                        FormManager.CreateProcessingForm("Chip card detected");
                        System.Threading.Thread.Sleep(1000);
                        BeepOnDemand();
                        
                        ChipCardSwipe = true;
                        Process87FormRequest("CS", "Insert card");
                        return;
                    }
                    else if (ServiceCode.StartsWith("1"))
                    {
                        _cardData.EntryMode = EntryMode.Swipe;
                        _cardData.IsFallback = false;
                    }
                }
            }
            // Swipes skip this status because OnDemandTransaction still shows the credit-or-debit
            // form for them.
            if (ReaderType != "M")
            {
                SetStatus(TerminalStatusCode.Processing, Messages.RequestSent);
            }

           result= tcsFormResult.TrySetResult(ReaderType);
        }

        /// <summary>
        ///  Starting the sequence of events to get some TSYS magic going
        /// </summary>
        /// <param name="SuspendStep"></param>
        private void ProcessMessage33_01(string SuspendStep)
        {
            // A fresh EMVStatus and a full parameter reset come before each 33.01, so status
            // fields from an earlier attempt are not reused.
            CurrentTransStatus = new EMVStatus();
            ERROR_ID eID = RBA_API.ResetParam(PARAMETER_ID.ALL_PARAMETERS);
            eID = RBA_API.SetParam(PARAMETER_ID.P401_ISSUERAUTHSTATUS, "00");
            eID = RBA_API.SetParam(PARAMETER_ID.P402_SUSPENDSTEP, "0");
            eID = RBA_API.SetParam(PARAMETER_ID.P403_CHIPTRANSSTEP, "0");
            // A resume step is sent only for a non-empty argument; OnDemandTransaction passes an
            // empty string.
            if (SuspendStep != string.Empty) eID = RBA_API.SetParam(PARAMETER_ID.P405_RESUMESTEP, SuspendStep);

            eID = RBA_API.ProcessMessage(MESSAGE_ID.M33_01); //Do the DO magic
            
            // The status flags are read back right after the send and kept in CurrentTransStatus
            // for ProcessMessage33_05.
            CurrentTransStatus.CardStatus = RBA_API.GetParam(PARAMETER_ID.P411_EMVSTARTED);
            CurrentTransStatus.EmvStarted = RBA_API.GetParam(PARAMETER_ID.P412_EMVSTARTED);
            CurrentTransStatus.EmvComplete = RBA_API.GetParam(PARAMETER_ID.P413_EMVCOMPLETE);
            CurrentTransStatus.LangSelected = RBA_API.GetParam(PARAMETER_ID.P414_LANGSELECTED);
            CurrentTransStatus.AppSelected = RBA_API.GetParam(PARAMETER_ID.P415_APPSELECTED);
            CurrentTransStatus.AppConfirmed = RBA_API.GetParam(PARAMETER_ID.P416_APPCONFIRMED);

        }
        #endregion

        #endregion


        #region extra stuff
        /// <summary>
        /// Holds the 33.01 status parameters as text; the only field read elsewhere in this class
        /// is AppSelected, which is compared with "-".
        /// </summary>
        struct EMVStatus
        {
            public string CardStatus;
            public string EmvStarted;
            public string EmvComplete;
            public string LangSelected;
            public string AppSelected;
            public string AppConfirmed;
        }

        /// <summary>
        /// This will reboot the terminal to try and clear it. There could have been a hard error from an attempted transaction and just resetting it like a reboot will do the trick
        /// </summary>
        public void RebootTerminal()
        {
            // Brings the SDK online with M01, shows the offline form and reports
            // ReadyForTransaction only when both return ERR_NONE. No reset or reboot message is
            // sent by this method, and exceptions are logged and swallowed.
            try
            {
                if (BringSDKOnLine() == ERROR_ID.ERR_NONE)
                {
                    if (ShowOfflineForm() == ERROR_ID.ERR_NONE)
                    {
                        SetStatus(TerminalStatusCode.ReadyForTransaction, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Device.LogError("Unable to reboot terminal");
                Device.LogError(ex.ToString());
            }
        }

        #endregion
    }
}
