/*
 * Drives a serial-connected card terminal through the RBA_SDK API for sales, pre-authorizations
 * and refunds, and exposes it to the host as an ITerminal. GetTransactionDataAsync resets and
 * reconnects the device, then blocks on device forms: an amount confirmation, a card read and, for
 * swipes, a credit or debit choice. The SDK delivers every reply asynchronously to MessageHandler,
 * which routes each message to a parser that fills _cardData and completes tcsTerm. For chip
 * cards, ProcessGatewayResponseAsync later sends the host's answer back to the card, and
 * ProcessMessage33_05 completes tcsGateway with the final outcome. Flow state such as the fallback
 * flag, retry counter, current PAN and the pending TaskCompletionSources lives in fields shared by
 * both paths, and InitTransData resets part of it at the start of each transaction.
 */
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TORDALOR.ipp320.Controller;

namespace TORDALOR.Garlabex.IPP320
{
	/// <summary>
	/// Exported through MEF as an ITerminal and tagged with a TerminalAttribute key so a host can
	/// discover it; one instance holds the connection, the form and card state, and the pending
	/// tasks for a single flow.
	/// </summary>
	[Export(typeof(ITerminal))]
	[TerminalAttribute("TORDALOR.Ingenico.IPP320")]
	public class TerminalFunctions : IFullTerminal, ITerminal, IDisposable
	{
		public delegate void StatusChangedEventHandler(TerminalStatusCode statusCode, string message);
		/// <summary>
		/// Snapshot of the card-reader status parameters read right after ProcessMessage33_01 sends
		/// its request; of these fields, only AppSelected is read later, by ProcessMessage33_05.
		/// </summary>
		private struct EMVStatus
		{
			public string CardStatus;
			public string EmvStarted;
			public string EmvComplete;
			public string LangSelected;
			public string AppSelected;
			public string AppConfirmed;
		}

		private ISettings _terminalSettings;
		/// <summary>
		/// Tags read from the candidate-list message by CollectAuthData; GetEntryMode may append
		/// defaults to it before the list becomes _cardData.TagData.
		/// </summary>
		private List<KeyValuePair<string, string>> listOfTagsPre = new List<KeyValuePair<string, string>>();
		/// <summary>
		/// Tags from the final EMV reply parsed by ProcessMessage33_05; cleared at the start of
		/// each parse and copied into the responder's TransactionTags.
		/// </summary>
		private List<KeyValuePair<string, string>> listOfTagsPost = new List<KeyValuePair<string, string>>();
		/// <summary>
		/// Completed with _cardData once card data is ready; each GetTransactionDataAsync call
		/// replaces it, and handler paths such as CollectAuthData, Process33_02, Process23Response
		/// or ProcessPinEntryResponse complete the current one.
		/// </summary>
		private TaskCompletionSource<ITransactionDataResponse> tcsTerm;
		/// <summary>
		/// Completed with the final acknowledgment; ProcessGatewayResponseAsync replaces it on each
		/// call, and the approval helpers, ProcessMessage33_05, ProcessPinRetry or the
		/// PIN-retry-exceeded path complete it.
		/// </summary>
		private TaskCompletionSource<TransactionAcknowledgment> tcsGateway = new TaskCompletionSource<TransactionAcknowledgment>();
		/// <summary>
		/// Completed by ProcessFormEntry with the button value of the form on screen; ShowAmtForm
		/// and ShowPaymentTypeForm each replace it before sending their form.
		/// </summary>
		private TaskCompletionSource<string> tcsForm;
		/// <summary>
		/// Completed by Process23Response with the card-read result code; ProcessPaymentType
		/// replaces it before each read request.
		/// </summary>
		private TaskCompletionSource<string> tcsFormResult;
		/// <summary>
		/// Serializes SetStatus so the status code, message and callback are updated together.
		/// </summary>
		private object _lock = new object();
		/// <summary>
		/// Last button value the device reported for either form; OnDemandTransaction compares it
		/// with "C" and "B", matching the btnc and btnb buttons the forms define.
		/// </summary>
		private string userSelectedOnAmtForm = "";
		AutoResetEvent formEvent = new AutoResetEvent(false);
		/// <summary>
		/// Host callback stored by ConnectAsync and invoked by SetStatus after each change; the
		/// host reads the new values through ITerminal.Status.
		/// </summary>
		private Action termStatusChange;
		private TerminalStatus termStatus = new TerminalStatus();


		#region Transactions Members 


		#region Global Variables
		/// <summary>
		/// PAN as lowercase hex text from the EMV tags, or the part of the swipe track before '=';
		/// it is sent with the PIN request and becomes the card number.
		/// </summary>
		string CurrentPan;
		/// <summary>
		/// Track 2 as read by Process23Response; ProcessSwipe splits it and GetServiceCode reads
		/// the service code from it.
		/// </summary>
		string SwipeTrack2;
		string ServiceCode;
		/// <summary>
		/// Holds "CDIV" after that chip error in ProcessMessage33_05; GetCardStatus and
		/// Process23Response use it to re-prompt for a card or restart the chip read, and
		/// HandleCDIV clears it.
		/// </summary>
		private string CardErrorMessage = "";
		/// <summary>
		/// Incremented once per CDIV; HandleCDIV switches to fallback when it reaches exactly 3.
		/// </summary>
		int CardRetryCounter = 0;
		/// <summary>
		/// Entry method chosen by Process23Response; OnDemandTransaction branches on it once the
		/// card read completes.
		/// </summary>
		EntryMode CardSource;
		CardData _cardData;
		/// <summary>
		/// Result of the last GetCardStatus call: CardInserted, CardRemoved or ChipError.
		/// </summary>
		string cardStat;
		Fallback fallBack = Fallback.InstanceCreation();
		Payments paymentFuncs = Payments.InstanceCreation();
		Responder transResponder = Responder.InstanceCreation();
		bool ChipCardSwipe;
		DeviceFormManager FormManager = DeviceFormManager.InstanceCreation();
		EMVStatus CurrentTransStatus;
		#endregion

		#region Events

		/// <summary>
		/// Updates the shared status under _lock and then invokes the host callback while still
		/// holding it; the lock is reentrant for the same thread, but other threads wait until the
		/// callback returns. Exceptions from the callback are logged with the status and message,
		/// and they are not rethrown.
		/// </summary>
		void SetStatus(TerminalStatusCode statusCode, string message)
		{
			lock (_lock)
			{
				try
				{
					termStatus.StatusCode = statusCode;
					termStatus.Message = message;

					if (termStatusChange != null)
					{
						termStatusChange();
					}
				}
				catch (Exception e)
				{
					Device.LogInfo("Error in Set Status");
					if (!String.IsNullOrEmpty(e.Message))
					{
						Device.LogError(e.Message);
					}

					Device.LogError("Exception on statusCode " + statusCode + " and message " + message);
				}
			}
		}

		/// <summary>
		/// Initializes the SDK, switches it to asynchronous replies, sets timeouts, registers
		/// MessageHandler and sets DEBUG logging; Connect calls it before every connection attempt.
		/// </summary>
		private void InitalizeSDK()
		{
			//Init SDK
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.Initialize();
			// In asynchronous mode, replies arrive through pinpadHandler, set below, and are
			// dispatched by MessageHandler. errorCode is reassigned here, so the success log below
			// reflects this call's result.
			errorCode = RBA_SDK.RBA_API.SetProcessMessageAsyncMode();

			//Intialize the standard 5 seconds for timeouts.
			RBA_SDK.SETTINGS_COMM_TIMEOUTS commTimeOut;
			// Connect, send and receive timeouts are each 5000 ms.
			commTimeOut.ConnectTimeout = 5000;
			commTimeOut.SendTimeout = 5000;
			commTimeOut.ReceiveTimeout = 5000;
			RBA_SDK.RBA_API.SetCommTimeouts(commTimeOut);


			if (errorCode == RBA_SDK.ERROR_ID.SUCCESS)
			{
				Device.LogInfo("SDK Initalized");
			}
			// Registers MessageHandler as the receiver for SDK replies; the form and card waits in
			// OnDemandTransaction are completed only from paths it calls.
			RBA_SDK.RBA_API.pinpadHandler = new RBA_SDK.PinPadMessageHandler(MessageHandler);
			RBA_SDK.RBA_API.SetDefaultLogLevel(RBA_SDK.LOG_LEVEL.DEBUG);
		}

		/// <summary>
		/// Clears per-transaction card and retry state: a fresh Responder and CardData, no
		/// fallback, debit or contactless flags, a retry counter of 0, no card error, and an empty
		/// amount that GetTransactionDataAsync then fills.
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

		private void BringSDKOnLine()
		{
			try
			{
				RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.POWER_UP_STATUS, "0000");
				errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.FORCE_ONLINE, "0000");
				errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_CHECK_ON_LINE_2);
				Device.LogInfo("SDK online", 0);
			}
			catch (Exception)
			{
				//In case the terminal is offline already the bring offline command will throw an exception.  Catch it and move on.
			}
		}

		/// <summary>
		/// Sends the go-offline command; callers use it to end the device side of a flow after a
		/// result or cancel is shown.
		/// </summary>
		private void BringSDKOffLine()
		{
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_GO_OFF_LINE);
		}
		#endregion

		#region Public Functions

		#region Terminal Commands

		/// <summary>
		/// Starts a transaction: it resets per-transaction state, drops and reopens the device
		/// connection, and runs OnDemandTransaction synchronously for the given code. The returned
		/// task carries the card data for the host to authorize.
		/// </summary>
		public Task<ITransactionDataResponse> GetTransactionDataAsync(decimal totalAmount, decimal? tipAmount, TransactionCode transactionCode, object auxiliaryData = null)
		{
			// Replaced on every call; handlers always complete whichever source is current.
			tcsTerm = new TaskCompletionSource<ITransactionDataResponse>();
			listOfTagsPre.Clear();
			InitTransData();
			fallBack.FallbackNeeded = false;

			//bring the pinpad offline and close all forms
			Disconnect();
			//bring it back up and go to init screen
			RBA_SDK.ERROR_ID errorCode = Connect();

			// Connect re-runs SDK initialization and shows the offline form on success; only then
			// does the confirmation flow start.
			if (errorCode == RBA_SDK.ERROR_ID.SUCCESS)
			{
				SetStatus(TerminalStatusCode.Processing, Messages.StartTransaction);
				// Payment and PreAuth both use TransactionType 1, so they share the payment path
				// in Process33_02 and ProcessGatewayResponseAsync; Return uses 3 and the refund
				// path. Any other code starts no flow. OnDemandTransaction blocks until its form
				// and card-read waits finish, so the task returned below may already be complete.
				switch (transactionCode)
				{
					case TransactionCode.Payment:
						{
							paymentFuncs.TransactionType = 1;
							paymentFuncs.TransactionAmount = totalAmount.ToString();
							OnDemandTransaction("Sale");
							break;
						}
					case TransactionCode.Return:
						{
							paymentFuncs.TransactionType = 3;
							paymentFuncs.TransactionAmount = totalAmount.ToString();
							OnDemandTransaction("Refund");
							break;
						}
					case TransactionCode.PreAuth:
						{
							paymentFuncs.TransactionType = 1;
							paymentFuncs.TransactionAmount = totalAmount.ToString();
							OnDemandTransaction("Auth.");
							break;
						}
				}
			}
			else
			{
				// A failed connection faults the task instead of throwing, so callers see the
				// error when they await it.
				tcsTerm.TrySetException(new InvalidOperationException("Terminal connection failed: " + errorCode));
			}
			return tcsTerm.Task;
		}
		/// <summary>
		/// Initalizes the terminal, statua change event and brings it online
		/// </summary>
		Task ITerminal.ConnectAsync(Action statusChangedCallback, Action resetCallback, ISettings terminalSettings, ILogService logService)
		{
			// Stores the logger, status callback and settings that Connect needs; Connect returns
			// SKIPPED without touching the SDK while _terminalSettings is null.
			Device.Log = logService;
			termStatusChange = statusChangedCallback;
			_terminalSettings = terminalSettings;
			// The returned error code is not reported. Because this method is not async, an
			// exception from Connect escapes synchronously, and otherwise the returned task is
			// already complete.
			RBA_SDK.ERROR_ID errorCode = Connect();
			return Task.FromResult(0);
		}

		/// <summary>
		/// Initializes the SDK, opens the RS-232 link described by the ComPort, BaudRate, DataBits,
		/// Parity, StopBits and FlowControl settings, and returns the SDK result. On success the
		/// status becomes Connected, the offline form is shown and Device.GetUnitData is called; on
		/// failure Disconnect runs and the failing code is returned. Conversion or SDK exceptions
		/// set Disconnected and are rethrown.
		/// </summary>
		public RBA_SDK.ERROR_ID Connect()
		{
			// SKIPPED is returned unchanged when no settings are present.
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.ERROR_ID.SKIPPED;
			try
			{
				if (_terminalSettings != null)
				{
					Device.LogInfo("Trying to bring the terminal online");
					//create the sdk
					InitalizeSDK();

					//Set the parameters
					RBA_SDK.SETTINGS_COMMUNICATION GarlabexSettings = new RBA_SDK.SETTINGS_COMMUNICATION()
					{
						interface_id = 1,
						rs232_config = new RBA_SDK.SETTINGS_RS232()
						{
							ComPort = _terminalSettings.Get("ComPort"),
							BaudRate = (uint)Convert.ToInt32(_terminalSettings.Get("BaudRate")),
							DataBits = Convert.ToUInt32(_terminalSettings.Get("DataBits")),
							Parity = (uint)Convert.ToInt32(_terminalSettings.Get("Parity")),
							StopBits = Convert.ToUInt32(_terminalSettings.Get("StopBits")),
							FlowControl = (uint)Convert.ToInt32(_terminalSettings.Get("FlowControl"))
						}
					};
					//Bring the terminal online
					errorCode = RBA_SDK.RBA_API.Connect(GarlabexSettings);

					if (errorCode == RBA_SDK.ERROR_ID.SUCCESS)
					{
						SetStatus(TerminalStatusCode.Connected, Messages.TerminalOnline);
						ShowOfflineForm();
						Device.GetUnitData();

					}
					else
					{
						// Disconnect also resets the device and sets the Disconnected status, so
						// the host sees the failure through the status callback.
						Disconnect();
					}
				}
			}
			catch (Exception e)
			{
				SetStatus(TerminalStatusCode.Disconnected, Messages.TerminalOffline);
				throw;
			}
			return errorCode;
		}

		/// <summary>
		/// Resets the device, sends go-offline, closes the SDK connection and reports Disconnected.
		/// Any exception in these steps is swallowed and Disconnected is still set, so it can run
		/// against a device that is already down.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				Reset();
				BringSDKOffLine();
				RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.Disconnect();
				SetStatus(TerminalStatusCode.Disconnected, Messages.TerminalOffline);
			}
			catch (Exception e)
			{
				SetStatus(TerminalStatusCode.Disconnected, Messages.TerminalOffline);
			}
		}

		/// <summary>
		/// Sets PL_FORCE_LITE to "0" before the reset command; the reply arrives as CMD_RESET,
		/// which MessageHandler ignores.
		/// </summary>
		internal void Reset()
		{
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_FORCE_LITE, "0");
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_RESET);
		}

		/// <summary>
		/// Soft restart whose kind comes from resetType; the credit swipe path passes "6".
		/// </summary>
		internal void ResetOnDemand(string resetType)
		{
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RESETTYPE, resetType);
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_LITE_RESTART);
			Device.LogInfo("Doing a soft reset now");
		}

		/// <summary>
		/// Runs the customer side of a transaction on the calling thread. It shows the amount form
		/// and waits for the button, asks for a card when the customer confirms, then acts on
		/// CardSource as set by Process23Response: swipes get a credit or debit choice, chip
		/// inserts start the EMV sequence, and contactless reads are left to the handler paths.
		/// </summary>
		internal void OnDemandTransaction(string Mode)
		{
			//In this function we will handle all the different card sources in one function

			SetStatus(TerminalStatusCode.Pause, Messages.ConfirmAmount);

			// Wait blocks until MessageHandler receives the form reply and ProcessFormEntry
			// completes tcsForm, so this relies on SDK callbacks arriving while this thread waits.
			ShowAmtForm(Mode).Wait();
			string userSelected = "";
			// "C" is the confirm button; the mode check ties the reply to the form that
			// ShowAmtForm opened for this Mode.
			if (userSelectedOnAmtForm == "C" && DeviceFormManager.InstanceCreation().CurrentMode == Mode)
			{
				paymentFuncs.Payment_STEP1();
				SetStatus(TerminalStatusCode.Pause, Messages.CardAction);
				// The wait ends when Process23Response completes tcsFormResult. When
				// Process23Response re-prompts for a swiped chip card, it leaves the task pending,
				// so this wait carries on through the new read.
				ProcessPaymentType("MS", "Insert or Swipe Card").Wait();
			}
			//This is cancel and we should cancel any on demand transactions
			if (userSelectedOnAmtForm == "B")
			{
				Reset();
				BringSDKOffLine();
				SetStatus(TerminalStatusCode.Cancelled, Messages.CustomerCancel);
				// The short pause separates the Cancelled status from the Connected status that
				// follows.
				Thread.Sleep(300);
				SetStatus(TerminalStatusCode.Connected, "");
			}

			//This is a swipe and we need to process the type of card and will also need to get the PIN for debit cards 
			else if (this.CardSource == EntryMode.Swipe)
			{
				// The same button values are reused here: on this form "B" is Debit and "C" is
				// Credit.
				ShowPaymentTypeForm().Wait();
				if (userSelectedOnAmtForm == "B")
				{
					//This is debit we need to set that to true and then process the pin block
					ProcessSwipe();
					_cardData.IsDebit = true;
					// ProcessSwipe must run first because ProcessPinEntry sends CurrentPan, which
					// ProcessSwipe sets; the PIN reply goes to ProcessPinEntryResponse, which
					// completes tcsTerm.
					ProcessPinEntry();
				}
				else if (userSelectedOnAmtForm == "C")
				{
					//This is credit, call ProcessSwipe to decode the track data and finally bring the form to a processing form and return the Tcs 
					ProcessSwipe();
					this.ResetOnDemand("6");
					DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
					// Credit swipes complete tcsTerm here with no PIN.
					tcsTerm.SetResult(this._cardData);
				}
			}
			else if (this.CardSource == EntryMode.Chip)
			{
				if (!_cardData.IsContactlessMagStripe)
				{
					// Starts the chip transaction and then sends the request built by
					// ProcessMessage33_01; the reply carrying the candidate list reaches
					// CollectAuthData, which completes tcsTerm.
					this.EMVTransInitiation(paymentFuncs.TransactionAmount, "", "");
					ProcessMessage33_01("");
				}

			}
			else if (this.CardSource == EntryMode.Contactless || this.CardSource == EntryMode.TapCredit)
			{

			}
		}

		/// <summary>
		/// Requests debit PIN entry for CurrentPan: PIN type "D" and format "14" are set, then
		/// CMD_PMCGAPP is sent, and ProcessPinEntryResponse handles the reply.
		/// </summary>
		internal void ProcessPinEntry()
		{

			RBA_SDK.ERROR_ID errorCode;
			String pinType = "";
			pinType = "D";
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_COMM_MED, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_PIN_TYPE, pinType);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_PIN_FORMAT, "14");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_EMV_PIN_PAN, CurrentPan);
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_PMCGAPP);
		}


		/// <summary>
		/// Handles a form reply: the pressed button's key value becomes userSelectedOnAmtForm and
		/// completes tcsForm, which releases the wait in OnDemandTransaction.
		/// </summary>
		internal void ProcessFormEntry()
		{
			string btnPress = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RETVAL_BTN_PRESS);
			string btnKeyVal = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.BUTTON_PRESSED);
			string formFile = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.CMD_LITE_FORM_FILE);
			int ElementCount = RBA_SDK.RBA_API.GetParamLen(RBA_SDK.PARAMETER_ID.FIELD_COUNT);
			string sVal;
			string sElement = "";
			// Reads field entries until the SDK reports none left; the values read are not kept.
			while (ElementCount > 0)
			{
				sVal = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.FIELD_ENTRY);
				sElement = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.FIELD_COUNT);
				ElementCount = RBA_SDK.RBA_API.GetParamLen(RBA_SDK.PARAMETER_ID.FIELD_COUNT);
			}
			userSelectedOnAmtForm = btnKeyVal;
			// SetResult throws if tcsForm is already complete, so each shown form expects exactly
			// one reply.
			tcsForm.SetResult(btnKeyVal);
		}


		/// <summary>
		/// Parses the CMD_GET_TAG_202 reply. Every tag is collected as an uppercase hex key with a
		/// lowercase hex value, and 5A or 57 sets CurrentPan. A payment then calls Payment_STEP2; a
		/// refund builds _cardData from the tags, normalizes the track data and completes tcsTerm.
		/// </summary>
		internal void Process33_02()
		{
			List<KeyValuePair<string, string>> listOfTags = new List<KeyValuePair<string, string>>();
			string msgType = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.CMD_STATUS);
			// CurrentPan is cleared first, so tag 57 supplies it unless 5A is present; 5A always
			// overwrites it.
			CurrentPan = "";
			byte[] tagData = new byte[1];
			if (msgType == "E")
			{
				Device.LogError("ERROR RECEIVED");
			}
			Device.LogInfo("Start of track 2 data");
			while (RBA_SDK.RBA_API.GetTagParamLen(RBA_SDK.MESSAGE_ID.CMD_GET_TAG_202) > 0)
			{
				int tagnumber = RBA_SDK.RBA_API.GetTagParam(RBA_SDK.MESSAGE_ID.CMD_GET_TAG_202, out tagData);

				string tagDataString = ByteArrayToString(tagData);
				// ToString("X") gives uppercase hex without leading zeros, so tag 0x5A compares as
				// "5A" and 0x9F27 as "9F27".
				if (tagnumber.ToString("X") == "5A" || tagnumber.ToString("X") == "57")
				{
					if (tagnumber.ToString("X") == "5A" || string.IsNullOrEmpty(CurrentPan))
					{
						CurrentPan = ByteArrayToString(tagData);
					}
					// The masking list is replaced rather than extended, so it holds only the
					// newest PAN when the log line is written.
					Misc.StringsToMaskBeforeLogging = new List<string>();
					Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
					Device.LogInfo("Card number tag received: " + tagnumber.ToString("X"), 0);
				}
				else
				{
					Device.LogInfo("Tag Number: " + tagnumber.ToString("X") + "Tag Value: " + TagValueForLog(tagnumber, tagData));
				}
				listOfTags.Add(new KeyValuePair<string, string>(tagnumber.ToString("X"), ByteArrayToString(tagData)));

			}
			Device.LogInfo("End of track 2 data");
			if (paymentFuncs.TransactionType == 1)
			{
				paymentFuncs.Payment_STEP2();
			}
			else if (paymentFuncs.TransactionType == 3)
			{
				paymentFuncs.Refund_STEP2();
				KeyValuePair<string, string> Track2 = listOfTags.FirstOrDefault(x => x.Key == "57");
				if (Track2.Key != null)
				{
					//The card processor can't handle the d as a seperator they need the = so we will do that here.   If the track data ends with a token value of f is needs trimmed off??????
					_cardData.TrackData = Track2.Value.Replace("d", "=");
					// ByteArrayToString emits lowercase hex, so the separator appears as 'd' and
					// the pad as 'f'. TrimEnd removes every trailing copy of the last character:
					// for example, "1234d9912f" becomes "1234=9912f" and then "1234=9912".
					if (_cardData.TrackData.EndsWith("f"))
					{
						Device.LogInfo("The track data end with a F");
						_cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[_cardData.TrackData.Length - 1]);
					}

				}
				_cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
				_cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
				// The stored amount string is divided by 100, so "1250" gives 12.50.
				_cardData.Amount = Convert.ToDecimal(paymentFuncs.TransactionAmount) / 100;
				// ToDictionary throws on a repeated tag key, so each tag must appear only once in
				// the reply.
				_cardData.TagData = listOfTags.ToDictionary(x => x.Key, y => y.Value);
				// ChangeTags rewrites tag 50 as ASCII in place before the dictionary reaches the
				// caller.
				ChangeTags(_cardData.TagData);
				tcsTerm.TrySetResult(_cardData);
				SetStatus(TerminalStatusCode.Connected, "");
			}
		}

		/// <summary>
		/// Used for every logged tag value that is not handled as a card number; all other tags are
		/// logged as hex.
		/// </summary>
		private string TagValueForLog(int tagNumber, byte[] data)
		{
			//The PIN block and track/card number tags are never written to the log
			if (tagNumber == 0x99 || tagNumber == 0x57 || tagNumber == 0x5A)
			{
				return "****";
			}
			return ByteArrayToString(data);
		}

		/// <summary>
		/// Formats each byte as two lowercase hex digits: for example, {0x9F, 0x02} becomes "9f02".
		/// An empty array gives an empty string, and a null array throws.
		/// </summary>
		private string ByteArrayToString(byte[] data)
		{
			StringBuilder sb = new StringBuilder(data.Length * 2);
			foreach (byte b in data)
				sb.AppendFormat("{0:x2}", b);
			return sb.ToString();
		}

		/// <summary>
		/// Interprets a status event from PAD_STATUS and CARD_STATUS_EVENT. "I" and "R" count only
		/// when the pad status is "02" or "99"; "P" counts regardless and turns on fallback, so the
		/// next removal asks for a swipe.
		/// </summary>
		internal void GetCardStatus()
		{
			string tagData = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PAD_STATUS);
			string cardEntryStatus = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.CARD_STATUS_EVENT);
			if ((tagData == "02" || tagData == "99") && cardEntryStatus == "I")
			{
				//Insert card
				cardStat = "CardInserted";
			}
			else if ((tagData == "02" || tagData == "99") && cardEntryStatus == "R")
			{
				//Remove card
				cardStat = "CardRemoved";
				// On removal, a pending fallback asks for a swipe only ("M"); otherwise a chip
				// read that failed with CDIV asks again for insert or swipe ("MS"). Fallback is
				// checked first.
				if (Fallback.InstanceCreation().FallbackNeeded)
				{
					Device.LogInfo("Into fallback so it's time to swipe.");
					Process23FormRequest("M", "Please swipe card");

				}
				else if (CardErrorMessage == "CDIV")
				{
					Process23FormRequest("MS", "Insert or Swipe Card");
				}
			}
			else if (cardEntryStatus == "P")
			{
				//Chip error
				cardStat = "ChipError";
				fallBack.FallbackNeeded = true;
			}

		}

		/// <summary>
		/// Called by the SDK for each reply; each case routes to the parser for that message, and
		/// cases with an empty body are received and ignored.
		/// </summary>
		internal void MessageHandler(RBA_SDK.MESSAGE_ID msgID)
		{
			switch (msgID)
			{
				case RBA_SDK.MESSAGE_ID.CMD_CHECK_ON_LINE_2:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_KEY:
					{
						// Key messages are passed to Device.ProcessUnitData.
						Device.ProcessUnitData();
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_GET_STATUS:
					{
						GetCardStatus();
						if (cardStat == "CardRemoved")
						{
						}
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_EMV_DAT_RESP:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_INIT_PINPAD:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_RESET:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_TIMEOUT_RESET:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_PPLITE_RESET:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_LITE_RESTART:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_BIN_LOOKUP:
					{
						// The BIN lookup requests a configuration variable; the CMD_PL_GET_VAR
						// reply it triggers is handled below by GetVarResponse.
						ProcessMessageM_19();
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_LITE_GET_MODE:
					{
						// Card-read reply to a Process23FormRequest.
						Process23Response();
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_LITE_FORM:
					{
						// Button reply to ShowAmtForm or ShowPaymentTypeForm.
						ProcessFormEntry();
						break;
					}
				#region Group 2 Command Messages

				case RBA_SDK.MESSAGE_ID.CMD_PMCGAPP:
					{
						ProcessPinEntryResponse();
						break;
					}

				#endregion
				case RBA_SDK.MESSAGE_ID.CMD_PPCMP3:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_PPCMP5:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_GET_TAG_202:
					{
						// Track-2 tag reply, which the refund path turns into card data.
						Process33_02();
						break;
					}

				case RBA_SDK.MESSAGE_ID.CMD_EMV_CANDIDATE_LIST:
					{

						//The Candidiate List is very important because it will tell us our application selection status and if it developed a candidate list           
						CollectAuthData(msgID);

						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_EMV_TRANS_REQ_52:
					{
						// Final EMV reply, received after SendAuthorizationReponse has sent the
						// host decision to the card.
						ProcessMessage33_05();
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_EMV_TRANS_REQ_54:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_SET_CHS_EMV_STATUS_SUSPENDED:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_PL_GET_VAR:
					{
						GetVarResponse();
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_PPCMP4:
					{
						break;
					}
				case RBA_SDK.MESSAGE_ID.CMD_GET_SERIAL_NUMBER:
					{
						Device.LogInfo("Into case m50");
						break;
					}

			}
			RBA_SDK.ERROR_ID errorCode;
		}

		/// <summary>
		/// Stores PL_VERIFY_DATA from a CMD_PL_GET_VAR reply in ServiceCode; Process23Response
		/// later overwrites ServiceCode with the value read from the swipe track.
		/// </summary>
		private void GetVarResponse()
		{
			RBA_SDK.ERROR_ID errorCode;
			string contCode = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PL_FIELD_SEP);
			ServiceCode = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PL_VERIFY_DATA);

		}

		/// <summary>
		/// Takes the PIN block from the debit PIN reply and stores its encrypted form from
		/// Device.GetEncryptedDebitPIN. It then marks the card as debit and completes tcsTerm
		/// before showing the processing form.
		/// </summary>
		private void ProcessPinEntryResponse()
		{
			RBA_SDK.ERROR_ID errorCode;
			string fxStatus = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PL_STATUS);
			string pinBlock = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PL_PIN_BLOCK);
			_cardData.DebitPIN = Device.GetEncryptedDebitPIN(pinBlock);
			Device.LogInfo("Debit pin block generated");
			_cardData.IsDebit = true;
			tcsTerm.SetResult(_cardData);
			DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
		}


		/// <summary>
		/// Builds authorization data from the candidate-list message. It collects every tag, sets
		/// CurrentPan, fixes the entry mode and default tags, encrypts any PIN block, and
		/// normalizes track 2 and the card number. It then adds amount, kernel version and serial
		/// number and completes tcsTerm. When a PIN retry is pending, it instead answers tcsGateway
		/// through ProcessPinRetry and returns.
		/// </summary>
		internal void CollectAuthData(RBA_SDK.MESSAGE_ID sMsgID)
		{
			listOfTagsPre.Clear();
			string CMD_STATUS = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.AUTH_REQUEST_STATUS);
			byte[] tagData = new byte[1];
			if (CMD_STATUS == "E") Device.LogError(" ERROR RECEIVED");

			Device.LogInfo("Tags being sent to TSYS");
			while (RBA_SDK.RBA_API.GetTagParamLen(sMsgID) > 0)
			{
				int iTagNumber = RBA_SDK.RBA_API.GetTagParam(sMsgID, out tagData);
				listOfTagsPre.Add(new KeyValuePair<string, string>(iTagNumber.ToString("X"), ByteArrayToString(tagData)));
				if (iTagNumber.ToString("X") == "5A" || iTagNumber.ToString("X") == "57")
				{
					// 5A always sets CurrentPan; 57 does so only while CurrentPan is empty.
					// CurrentPan is not cleared here, so a value from an earlier message is kept
					// unless 5A arrives.
					if (iTagNumber.ToString("X") == "5A" || string.IsNullOrEmpty(CurrentPan))
					{
						CurrentPan = ByteArrayToString(tagData);
					}
					Misc.StringsToMaskBeforeLogging = new List<string>();
					Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
					Device.LogInfo("Card number tag received: " + iTagNumber.ToString("X"), 0);
				}
				else
				{
					Device.LogInfo("Tag Number: " + iTagNumber.ToString("X") + "Tag Value: " + TagValueForLog(iTagNumber, tagData));
				}
			}
			Device.LogInfo("End of Tags being sent to TSYS");

			// GetEntryMode runs before ToDictionary because it may append 9F39, 9F06, 9F40 and
			// 9F33 to listOfTagsPre, and those tags must reach TagData.
			_cardData.EntryMode = GetEntryMode();
			_cardData.TagData = listOfTagsPre.ToDictionary(x => x.Key, y => y.Value);
			string tag99 = "";
			if (_cardData.TagData.ContainsKey("99"))
			{
				//The card processor needs the pin block with the ffff for the card types they support.   The tsys and WorldpayUS just need it without the ffff.
				_cardData.TagData.TryGetValue("99", out tag99);

				if (tag99.Length > 0)
				{
					_cardData.EncryptedEmvPIN = Device.GetEncryptedPIN(tag99);
					Device.LogInfo("Pin block stripped of FFFF");
				}
				// PinRetryFail is set by SendAuthorizationReponse after a "55" response; the new
				// PIN block then goes back through tcsGateway, and tcsTerm is left as it is.
				if (transResponder.PinRetryFail != null)
				{
					transResponder.PinRetry = Device.GetEncryptedPIN(tag99);
					ProcessPinRetry(tag99);
					return;
				}
				else
				{
					Device.LogInfo("Raw pin block received");
				}
			}
			// FirstOrDefault on a list of KeyValuePair returns a default pair with a null Key when
			// tag 57 is absent, hence the null check.
			KeyValuePair<string, string> Track2 = listOfTagsPre.FirstOrDefault(x => x.Key == "57");
			if (Track2.Key != null)
			{
				//The card processor can't handle the d as a seperator they need the = so we will do that here.   If the track data ends with a token value of f is needs trimmed off??????
				_cardData.TrackData = Track2.Value.Replace("d", "=");
				if (_cardData.TrackData.EndsWith("f"))
				{
					Device.LogInfo("The track data end with a F");
					_cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[_cardData.TrackData.Length - 1]);
				}
			}
			// The normalized track data replaces the PAN in the masking list before the next log
			// line.
			Misc.StringsToMaskBeforeLogging = new List<string>();
			Misc.StringsToMaskBeforeLogging.Add(_cardData.TrackData);
			Device.LogInfo("Track data separators replaced", 0);


			//Setting other card data parameters.
			_cardData.IsFallback = fallBack.FallbackNeeded;
			if (_cardData.TrackData.EndsWith("f"))
			{
				//The track data comes with a terminating f  ex 4761739001010119D251210132523798=f.  This needs to be removed before submitting to the gateway.
				_cardData.TrackData = _cardData.TrackData.Remove(_cardData.TrackData.Length - 1, 1);
				_cardData.TrackData = _cardData.TrackData.TrimEnd(_cardData.TrackData[_cardData.TrackData.Length - 1]);
			}
			if (CurrentPan.EndsWith("f"))
			{
				Misc.StringsToMaskBeforeLogging = new List<string>();
				Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
				Device.LogInfo("Current pan ends with a F", 0);
				string tempcc = CurrentPan.TrimEnd(CurrentPan[CurrentPan.Length - 1]);
				_cardData.CardNumber = tempcc;
			}
			// The card number comes from CurrentPan with every trailing 'f' pad trimmed: for
			// example, "1234f" becomes "1234".
			_cardData.CardNumber = CurrentPan;
			if (_cardData.CardNumber.EndsWith("f"))
			{
				_cardData.CardNumber = _cardData.CardNumber.TrimEnd(_cardData.CardNumber[_cardData.CardNumber.Length - 1]);
			}
			// CardType is the first character of CurrentPan; First throws on an empty string, so a
			// PAN tag must have arrived by this point.
			_cardData.CardType = CurrentPan.ToArray().First().ToString();
			// FirstOrDefault yields a null Value when Device.deviceData lacks the key.
			_cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
			_cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
			_cardData.Amount = Convert.ToDecimal(paymentFuncs.TransactionAmount) / 100;
			ChangeTags(_cardData.TagData);
			// TrySetResult does nothing if tcsTerm is already complete, unlike the SetResult calls
			// on the swipe paths.
			tcsTerm.TrySetResult(_cardData);
		}
		/// <summary>
		/// Chooses the entry mode from tag 9F39 and fills in tags that later steps read. A 9F39 of
		/// "05" gives Chip, "07" gives Contactless, and any other value gives Chip. Without 9F39,
		/// the mode is Contactless, 9F39 "07" is added, and 9F06 is copied from tag 84 when
		/// missing; if 84 is also absent, the copied value is null. 9F40 and 9F33 get fixed
		/// defaults when absent.
		/// </summary>
		private EntryMode GetEntryMode()
		{
			EntryMode returnVal = EntryMode.Chip;
			KeyValuePair<string, string> Tag50 = listOfTagsPre.FirstOrDefault(x => x.Key == "50");
			if (listOfTagsPre.Exists(x => x.Key == "9F39"))
			{
				KeyValuePair<string, string> Tag9f39 = listOfTagsPre.FirstOrDefault(x => x.Key == "9F39");
				if (Tag9f39.Value == "05")
				{
					returnVal = EntryMode.Chip;
					Device.LogInfo("Entry mode is chip");
				}
				else if (Tag9f39.Value == "07")
				{
					returnVal = EntryMode.Contactless;
					Device.LogInfo("Entry mode is CLS");
				}
			}
			else
			{
				returnVal = EntryMode.Contactless;
				listOfTagsPre.Add(new KeyValuePair<string, string>("9F39", "07"));

				KeyValuePair<string, string> Tag84 = listOfTagsPre.FirstOrDefault(x => x.Key == "84");
				if (!listOfTagsPre.Exists(X => X.Key == "9F06"))
				{
					listOfTagsPre.Add(new KeyValuePair<string, string>("9F06", Tag84.Value));
				}
				Device.LogInfo("Entry mode is CLS");
			}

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

			return returnVal;
		}

		/// <summary>
		/// Completes tcsGateway with the responder state, which already holds the encrypted retry
		/// PIN that CollectAuthData stored.
		/// </summary>
		private void ProcessPinRetry(string Pin)
		{
			bool returnVal = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
		}

		public bool IsSemiIntegrated
		{
			get { return false; }
		}

		void ITerminal.Reset()
		{
			Reset();
		}
		void ITerminal.Disconnect()
		{
			Disconnect();
		}
		TerminalStatus ITerminal.Status
		{
			get { return termStatus; }
		}

		/// <summary>
		/// Sets the tone frequency and length parameters, then sends the beep command; used when
		/// each result is displayed.
		/// </summary>
		private void BeepOnDemand()
		{
			RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.TONE_FREQ, "3");
			RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.TONE_LENGTH, "2");
			RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_BEEP);
		}


		/// <summary>
		/// Applies the host's answer. A chip transaction with an Unknown status is ended on the
		/// device and reported as Error. Otherwise, payments either send the EMV tags back to the
		/// chip through SendAuthorizationReponse or show the result through ProcessSwipeApproval,
		/// and refunds use ProcesRefundApproval. Whichever of these produces the acknowledgment
		/// completes the returned task, or a later handler such as ProcessMessage33_05 does.
		/// </summary>
		Task<TransactionAcknowledgment> IFullTerminal.ProcessGatewayResponseAsync(IGatewayResponse response)
		{
			// A fresh source for each gateway response; ProcessPinRetry and ProcessMessage33_05
			// complete whichever one is current.
			tcsGateway = new TaskCompletionSource<TransactionAcknowledgment>();
			Device.LogInfo(("In the function ProcessGatewayResponseAsync"));
			Device.LogInfo("Value of response.status:" + response.Status.ToString());
			RBA_SDK.ERROR_ID errorCode;
			if ((response.Status == TransactionStatus.Unknown) && (_cardData.EntryMode == EntryMode.Chip))
			{
				// Tag 0x1004 with "0" is sent in CMD_SET_TAG_208 before the device goes offline;
				// the task returned in this branch is not completed within this method.
				errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_RCDE, "00");
				errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_TCDE, "0");
				errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_AUTH, "0");
				errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x1004, "0");
				errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208);
				SetStatus(TerminalStatusCode.Error, Messages.ErrorOccured);
				BringSDKOffLine();
				SetStatus(TerminalStatusCode.Connected, "");
				return tcsGateway.Task;

			}
			else
			{
				// Unknown swipes and every tap-credit response show the status text for two
				// seconds and go offline, then continue to the transaction-type handling below.
				if (((response.Status == TransactionStatus.Unknown) && (_cardData.EntryMode == EntryMode.Swipe)) || _cardData.EntryMode == EntryMode.TapCredit)
				{

					TransactionStatus st = response.Status;
					DeviceFormManager.InstanceCreation().CreateProcessingForm(st.ToString());
					BeepOnDemand();
					Thread.Sleep(2000);
					BringSDKOffLine();


				}
				// Type 1 covers both Payment and PreAuth.
				if (paymentFuncs.TransactionType == 1)
				{
					try
					{
						// Fallback transactions were swiped, so they carry no EMV tags and go
						// straight to ProcessSwipeApproval.
						if (!fallBack.FallbackNeeded)
						{
							if (CardSource == EntryMode.Contactless | CardSource == EntryMode.Chip)
							{
								if (!_cardData.IsContactlessMagStripe)
								{
									// ManageD1011 must run first because it adds D1011 and 8A,
									// which SendAuthorizationReponse reads. With no EmvTags,
									// nothing is sent to the chip here.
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
							else
							{
								ProcessSwipeApproval(response);
							}
						}
						else
						{
							//We leave Manage D1011 out because swipes wont have emv tags
							ProcessSwipeApproval(response);

						}
						// D1011 is read after ManageD1011 may have added it; a value of "00" or
						// "05" also takes the device offline after the beep.
						string D1011value = "";
						if (response.EmvTags != null)
						{
							if (response.EmvTags.ContainsKey("D1011"))
							{
								response.EmvTags.TryGetValue("D1011", out D1011value);
							}
						}

						BeepOnDemand();
						Thread.Sleep(1000);
						if (D1011value == "00" || D1011value == "05")
						{
							BringSDKOffLine();
						}

						TransactionStatus StatusMsg = response.Status;

					}
					catch (Exception e)
					{
						// Exceptions in the payment handling are logged by type and swallowed, so
						// the returned task may still be pending.
						Device.LogInfo("Type of exception raised in ProcessGatewayResponseAsync:" + e.GetType());

					}
				}
				else if (paymentFuncs.TransactionType == 3)
				{
					ProcesRefundApproval(response);
				}

				return tcsGateway.Task;
			}
		}

		/// <summary>
		/// Records the status on the responder, shows it, beeps, and reports Approved or Declined;
		/// any other status keeps the previous status code until Connected is set. After a
		/// two-second display the device goes offline and tcsGateway is completed with the
		/// responder's result.
		/// </summary>
		private void ProcessSwipeApproval(IGatewayResponse response)
		{
			transResponder.TransStatus = response.Status;
			DeviceFormManager.InstanceCreation().CreateProcessingForm(response.Status.ToString());
			BeepOnDemand();
			if (response.Status == TransactionStatus.Approved)
			{
				SetStatus(TerminalStatusCode.Approved, Messages.Approved);
			}
			else if (response.Status == TransactionStatus.Declined)
			{
				SetStatus(TerminalStatusCode.Declined, Messages.Decline);
			}
			Thread.Sleep(2000);
			BringSDKOffLine();
			SetStatus(TerminalStatusCode.Connected, "");
			tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
		}

		/// <summary>
		/// Shows the refund outcome for five seconds, then completes tcsGateway before going
		/// offline, so continuations of the returned task can run before BringSDKOffLine.
		/// </summary>
		private void ProcesRefundApproval(IGatewayResponse response)
		{
			transResponder.TransStatus = response.Status;
			DeviceFormManager.InstanceCreation().CreateProcessingForm(response.Status.ToString());
			BeepOnDemand();
			Thread.Sleep(5000);
			tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
			BringSDKOffLine();
		}

		/// <summary>
		/// Copies the RCDE value, trimmed, into D1011 and supplies tag 8A when the host gave none:
		/// "00" for Approved and "05" for any other status. Dictionary.Add throws if D1011 is
		/// already present, and ProcessGatewayResponseAsync catches and logs that exception.
		/// </summary>
		internal void ManageD1011(Dictionary<string, string> EmvTags, TransactionStatus stat)
		{
			string currentD1011 = "";
			bool hasrcde = EmvTags.TryGetValue("RCDE", out currentD1011);
			string defaultErrorVal = "05";//Unable to go with application
			if (EmvTags != null)
			{
				if (hasrcde)
				{
					EmvTags.Add("D1011", currentD1011.Trim());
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

		/// <summary>
		/// Sends the host decision to the chip in one CMD_SET_TAG_208 message. Issuer scripts 71
		/// and 72 and tag 91 are added as bytes from their hex strings when present. Then 8A is
		/// always added, and D1011 only for "00", "01", "05", "10" or "55". The responder status
		/// becomes Approved or DeclinedByAuthorizor, and the card's reply reaches
		/// ProcessMessage33_05, which completes tcsGateway.
		/// </summary>
		private void SendAuthorizationReponse(Dictionary<string, string> emvTags, TransactionStatus stat)
		{
			IssuerScripts scripts = IssuerScripts.InstanceCreation();
			Device.LogInfo("Entering SendAuth response");
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_RCDE, "00");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_TCDE, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_AUTH, "0");



			string tag91;
			string tagD1011;
			string tag8A;
			string D1011Value = "";

			SetStatus(TerminalStatusCode.Processing, Messages.Processing);
			// GetIssuerScripts fills Script71 and Script72 from the tags before they are checked
			// below.
			scripts.GetIssuerScripts(emvTags);
			emvTags.TryGetValue("91", out tag91);
			emvTags.TryGetValue("D1011", out tagD1011);
			emvTags.TryGetValue("8A", out tag8A);

			if (!fallBack.FallbackNeeded)
			{
				if (stat == TransactionStatus.Approved)
				{
					Device.LogInfo("Value of tag 91 from TSYS is:" + tag91);

					if (scripts.Script71.Length > 0)
					{
						errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x71, Device.StringToByteArray(scripts.Script71));
					}
					if (scripts.Script72.Length > 0)
					{
						errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x72, Device.StringToByteArray(scripts.Script72));
					}
					if (!string.IsNullOrEmpty(tag91))
					{
						errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x91, Device.StringToByteArray(tag91));
					}

					Device.LogInfo("Setting tag 8A to 00");
					transResponder.TransStatus = TransactionStatus.Approved;
					SetStatus(TerminalStatusCode.Approved, Messages.Approved);
				}
				else
				{
					transResponder.TransStatus = TransactionStatus.DeclinedByAuthorizor;
					if (scripts.Script71.Length > 0)
					{
						errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x71, Device.StringToByteArray(scripts.Script71));
					}
					if (scripts.Script72.Length > 0)
					{
						errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x72, Device.StringToByteArray(scripts.Script72));
					}
					if (!string.IsNullOrEmpty(tag91))
					{
						errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x91, Device.StringToByteArray(tag91));
					}
					// "55" marks a PIN retry: PinRetryFail makes the next candidate list that
					// carries a PIN block go to ProcessPinRetry instead of completing tcsTerm.
					if (tagD1011 == "55")
					{
						transResponder.PinRetryFail = true;
						SetStatus(TerminalStatusCode.Pause, Messages.BadPin);
					}
					else
					{
						SetStatus(TerminalStatusCode.Declined, Messages.CardDecline);
					}
				}
				// 8A is always present by now because ManageD1011 filled it when the host sent
				// none.
				errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x8A, tag8A);
				if (tagD1011 == "00" || tagD1011 == "01" || tagD1011 == "05" || tagD1011 == "10" || tagD1011 == "55")
				{
					errorCode = RBA_SDK.RBA_API.AddTagParam(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208, 0x1011, tagD1011);
				}


				errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_SET_TAG_208);
				// "75" is not among the D1011 values sent above; it completes tcsGateway directly
				// with an acceptance response built from the tags and takes the device offline.
				if (tagD1011 == "75")
				{
					//Pin retries exceeded. Return 75 to the TSYS
					FormManager.CreateProcessingForm("Pin Retry Exceeded");
					Thread.Sleep(1000);
					BeepOnDemand();
					transResponder.RejectionMessage = "Pin retry exceeded";
					transResponder.TransStatus = TransactionStatus.DeclinedByAuthorizor;
					bool tCsa = tcsGateway.TrySetResult(TransactionAcknowledgment.CreateAcceptanceResponse(emvTags)); ;
					BringSDKOffLine();
				}
				Device.LogInfo("After 33_04 the SDK returned success");


			}
		}

		private static byte[] GetBytes(string str)
		{
			byte[] bytes = new byte[str.Length * sizeof(char)];
			System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}

		void IDisposable.Dispose()
		{

		}

		/// <summary>
		/// Cancels through SetEMVData_33_09 with the command "C".
		/// </summary>
		private void CancelTransaction()
		{
			SetEMVData_33_09("", "C");
		}


		#endregion

		/// <summary>
		/// Opens the payment form with a prompt line and two buttons, btnc labelled Yes and btnb
		/// labelled Cancel. Each field is an attribute, name and string triple appended with
		/// AddParam after the first SetParam. For Mode "Sale" and amount "12.50" the prompt reads
		/// "Confirm Sale: $12.50". The reply reaches ProcessFormEntry, which completes the returned
		/// task.
		/// </summary>
		internal Task<string> ShowAmtForm(string Mode)
		{
			tcsForm = new TaskCompletionSource<string>();
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.ERROR_ID.SUCCESS;
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CMD_LITE_FORM_FILE, DeviceFormManager.InstanceCreation().Forms["Payment"]);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "T");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "SPROMPT6");
			// Convert.ToDecimal throws on an empty or non-numeric amount, so the amount must be
			// set before the form is shown.
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "Confirm " + Mode + ": $" + Convert.ToDecimal(Payments.InstanceCreation().TransactionAmount).ToString());

			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "B");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "btnc");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "S");

			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "B");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "btnc");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "Yes");

			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "B");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "btnb");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "S");

			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "B");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "btnb");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "Cancel");
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_LITE_FORM);
			// CurrentMode is recorded so that OnDemandTransaction can match the reply to this
			// Mode.
			DeviceFormManager.InstanceCreation().CurrentMode = Mode;
			return tcsForm.Task;
		}

		/// <summary>
		/// Same layout as ShowAmtForm, with btnc labelled Credit and btnb labelled Debit; the reply
		/// again completes tcsForm and overwrites userSelectedOnAmtForm.
		/// </summary>
		internal Task<string> ShowPaymentTypeForm()
		{
			tcsForm = new TaskCompletionSource<string>();
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CMD_LITE_FORM_FILE, DeviceFormManager.InstanceCreation().Forms["Payment"]);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "T");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "SPROMPT6");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "Select Payment Type");

			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "B");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "btnc");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "S");

			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "B");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "btnc");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "Credit");

			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "B");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "btnb");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "S");

			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.FIELD_ATTRIBUTE, "B");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_NAME, "btnb");
			errorCode = RBA_SDK.RBA_API.AddParam(RBA_SDK.PARAMETER_ID.CUST_STRING, "Debit");
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_LITE_FORM);

			FormManager.CurrentForm = DeviceFormManager.InstanceCreation().Forms["Payment"];
			return tcsForm.Task;
		}

		/// <summary>
		/// Shows the OffLine.K3Z form file and records the Offline entry as the current form;
		/// called after each successful Connect.
		/// </summary>
		internal void ShowOfflineForm()
		{
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CMD_LITE_FORM_FILE, @"OffLine.K3Z");
			FormManager.CurrentForm = (DeviceFormManager.InstanceCreation().Forms["Offline"]);
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_LITE_FORM);
		}

		/// <summary>
		/// Fills _cardData from SwipeTrack2: the amount, the raw track data, and CurrentPan as the
		/// text before the first '='. For example, "1234=9912201" gives "1234". SwipeTrack2 must
		/// already have been read by Process23Response, because a null track throws.
		/// </summary>
		internal void ProcessSwipe()
		{
			_cardData.Amount = Convert.ToDecimal(paymentFuncs.TransactionAmount) / 100;
			_cardData.TrackData = this.SwipeTrack2;
			string[] CC = SwipeTrack2.Split(new string[] { "=" }, StringSplitOptions.None);
			this.CurrentPan = CC[0];
			_cardData.KernelVersion = Device.deviceData.FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
			_cardData.SerialNumber = Device.deviceData.FirstOrDefault(x => x.Key == "SerialNumber").Value;
			Device.LogInfo("Amount = " + _cardData.Amount.ToString());
			Device.LogInfo("Fallback = " + _cardData.IsFallback.ToString());
		}

		/// <summary>
		/// Sends CMD_PPCMP1 with the response, code and auth parameters at their initial values and
		/// sCommand as the data; CancelTransaction passes "C".
		/// </summary>
		private void SetEMVData_33_09(string sData, string sCommand)
		{
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_TRK2_INIT_RCDE, "00");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_TRK2_INIT_TCDE, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_TRK2_INIT_AUTH, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_TRK2_INIT_DATA, sCommand);
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_PPCMP1);
		}

		/// <summary>
		/// Parses the final EMV reply. Tags are collected, tag 1003 gives the EMV status code, and
		/// tag 1010 in ASCII flags CNSUP, CDIV, CRPRE or CAN. Unless fallback is now needed, the
		/// responder status is settled, and for Approved, Cancelled or Declined, tcsGateway is
		/// completed with the tags.
		/// </summary>
		internal void ProcessMessage33_05()
		{
			Device.LogInfo("In the function ProcessMessage33_05");
			bool aidSel = CurrentTransStatus.AppSelected == "-";
			char emvStatsCode = '\0';

			listOfTagsPost.Clear();
			string CMD_STATUS = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.AUTH_CONFIRM_STATUS);
			byte[] tagData = new byte[1];
			if (CMD_STATUS == "E") Device.LogError("ERROR Processing Message 33.05");
			while (RBA_SDK.RBA_API.GetTagParamLen(RBA_SDK.MESSAGE_ID.CMD_EMV_TRANS_REQ_52) > 0)
			{
				int iTagNumber = RBA_SDK.RBA_API.GetTagParam(RBA_SDK.MESSAGE_ID.CMD_EMV_TRANS_REQ_52, out tagData);
				listOfTagsPost.Add(new KeyValuePair<string, string>(iTagNumber.ToString("X"), ByteArrayToString(tagData)));
				if (iTagNumber.ToString("X") == "1003")
				{
					emvStatsCode = ProcessConfirmationResponse(tagData);
				}

				if (iTagNumber.ToString("X") == "5A" || iTagNumber.ToString("X") == "57")
				{
					// Unlike the other parsers, either 5A or 57 overwrites CurrentPan here, so
					// whichever arrives last wins.
					CurrentPan = ByteArrayToString(tagData);
					Misc.StringsToMaskBeforeLogging = new List<string>();
					Misc.StringsToMaskBeforeLogging.Add(CurrentPan);
					Device.LogInfo("Card number tag received: " + iTagNumber.ToString("X"), 0);
				}
				else
				{
					Device.LogInfo("Tag Number: " + iTagNumber.ToString("X") + "Tag Value: " + TagValueForLog(iTagNumber, tagData));
				}
			}
			// Tag keys must be unique here, since ToDictionary throws on a repeat.
			Dictionary<string, string> result = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);

			#region Populate Response Object
			if (result.ContainsKey("1010"))
			{
				string tag1010 = result["1010"];
				// Tag 1010 arrives as hex text; Device.ConvertToAscii turns it into the short code
				// compared below.
				if (Device.ConvertToAscii(tag1010) == "CNSUP")
				{
					Device.LogInfo("Into card not supported.  setting fallback flag");
					fallBack.FallbackNeeded = true;
					fallBack.ReasonforFallBack = FallbackReason.CardNotSupported;
				}

				if (Device.ConvertToAscii(tag1010) == "CDIV")
				{
					// Each CDIV adds one. On the third, HandleCDIV switches to fallback; until
					// then, the stored message makes the next removal or insertion retry the chip
					// read.
					CardRetryCounter++;
					CardErrorMessage = "CDIV";
					HandleCDIV(aidSel);

				}
				if (Device.ConvertToAscii(tag1010) == "CRPRE")
				{
					transResponder.ErrorCode = ErrorCode.CardRemovedPrematurely;
					transResponder.EmvCode = EmvRejectionCode.CardRemovedPrematurely;
					transResponder.TransStatus = TransactionStatus.CancelledByTerminalOperator;
					transResponder.RejectionMessage = "Card removed prematurely";
					SetStatus(TerminalStatusCode.Cancelled, Messages.CardRemoved);
					BringSDKOffLine();
				}
				if (Device.ConvertToAscii(tag1010) == "CAN")
				{
					transResponder.EmvCode = EmvRejectionCode.CancelPressed;
					transResponder.TransStatus = TransactionStatus.CancelledByTerminalOperator;
					transResponder.RejectionMessage = "Transaction Cancelled By Customer";
					SetStatus(TerminalStatusCode.Cancelled, Messages.CustomerCancel);
					BringSDKOffLine();
				}
			}
			#endregion
			if (!fallBack.FallbackNeeded)
			{
				// Approved at this point was set by SendAuthorizationReponse; a 9F27 of "00" from
				// the card overrides it to a decline.
				if (transResponder.TransStatus == TransactionStatus.Approved)
				{
					//Check and see if the application response code is 00.    If it is we cant tell if the transaction is either approved or declined

					if (listOfTagsPost.Exists(x => x.Key == "9F27"))
					{
						//The application cryptogram is 00 meaning the the card has rejected the one of the follow transaction types...
						if (listOfTagsPost.FirstOrDefault(x => x.Key == "9F27").Value == "00")
						{
							//MCC is 00.   Now we look and see if it's approved or declined.      EMV stats code of D is 33.04 and of E is 33.05
							transResponder.TransStatus = TransactionStatus.DeclinedByAuthorizor;
							transResponder.EmvCode = EmvRejectionCode.DeclineCalled;
							transResponder.RejectionMessage = "Card declined the transaction";

						}
					}

				}
				// Status code 'D' from tag 1003 forces a decline and takes the device offline,
				// whatever the host said.
				if (emvStatsCode == 'D')
				{
					transResponder.TransStatus = TransactionStatus.DeclinedByAuthorizor;
					BringSDKOffLine();
				}
				switch (transResponder.TransStatus)
				{
					case TransactionStatus.Approved:
						{
							transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);
							ChangeTags(transResponder.TransactionTags);
							// ResetParam clears the SDK parameters before the result is handed
							// back.
							RBA_SDK.RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.ALL_PARAMETERS);
							bool acceptresponse = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
							break;
						}

					case TransactionStatus.CancelledByTerminalOperator:
						{
							transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);
							ChangeTags(transResponder.TransactionTags);
							RBA_SDK.RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.ALL_PARAMETERS);
							bool cancelresponse = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
							break;
						}

					case TransactionStatus.DeclinedByAuthorizor:
						{
							transResponder.RejectionMessage = "Declined";
							transResponder.TransactionTags = listOfTagsPost.ToDictionary(x => x.Key, y => y.Value);
							ChangeTags(transResponder.TransactionTags);
							RBA_SDK.RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.ALL_PARAMETERS);
							bool declineresponse = tcsGateway.TrySetResult(transResponder.GetTransResponseObject());
							break;
						}
					// Unknown leaves tcsGateway pending.
					case TransactionStatus.Unknown:
						{
							break;
						}
				}

				Device.LogInfo("Out of function ProcessMessage33_05");
				SetStatus(TerminalStatusCode.Connected, "");
			}
			else
			{

			}
		}

		/// <summary>
		/// Switches to fallback once CardRetryCounter reaches exactly 3 and clears the CDIV
		/// message, so GetCardStatus then asks for a swipe instead of another insert.
		/// </summary>
		private void HandleCDIV(bool AppSelected)
		{
			if (CardRetryCounter == 3)
			{
				CardErrorMessage = "";
				fallBack.FallbackNeeded = true;
				fallBack.ReasonforFallBack = FallbackReason.CardDipThree;
			}
		}

		/// <summary>
		/// Shows "Processing..." on the SPROMPT6 line through CMD_PPCMP2.
		/// </summary>
		internal void ProcessMessage70()
		{
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SHOW_LINE_NAME, "SPROMPT6");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SHOW_LINE_STRING, "Processing...");
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_PPCMP2);
		}

		/// <summary>
		/// Returns the first tag byte as a character: for example, 0x44 gives 'D'. An empty array
		/// throws.
		/// </summary>
		internal char ProcessConfirmationResponse(byte[] tagData)
		{
			//This is the emv status code. 'C' to request online processing, 'D' to decline offline, 'E' to approve offline
			char retVal = Convert.ToChar(tagData[0]);
			return retVal;
		}

		/// <summary>
		/// Edits the dictionary in place: tag 50 goes from hex text to ASCII (for example, "4142"
		/// becomes "AB"), while 9F06 and 84 are only logged.
		/// </summary>
		private void ChangeTags(Dictionary<string, string> tags)
		{
			//The Tag 50 likes ascii and in the document that wasn't specified so this is a workaround
			if (tags.ContainsKey("50"))
			{
				Device.LogInfo("Value of Tag 50 in HEX: " + tags["50"].ToString());
				string tem = Device.ConvertToAscii(tags["50"].ToString());
				Device.LogInfo("Value of Tag 50 in Ascii: " + tem);
				tags["50"] = tem;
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

		/// <summary>
		/// Requests the configuration variable selected by "000394". Returns true when PL_FIELD_SEP
		/// is "2" and PL_VERIFY_DATA starts with '2' or '6', the same leading digits that
		/// Process23Response treats as a chip card; any other case returns false.
		/// </summary>
		internal bool ProcessMessageM_19()
		{
			RBA_SDK.ERROR_ID errorCode;
			string fullSN = "";
			string DateSent = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.YEAR_AND_DAY);
			string TimeSendOffLine = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.COMMS_TIME);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CMD_LITE_CONFIG, "000394");
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_PL_GET_VAR);
			string DLL_Version = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.DLL_VERSION);
			string ExecVersion = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.EXEC_VERSION);

			if (RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PL_FIELD_SEP) == "2")
				fullSN = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PL_VERIFY_DATA);
			if (fullSN != "")
			{
				if (fullSN[0] == '2' || fullSN[0] == '6')
				{
					return true;
				}
				else
				{
					return false;

				}
			}
			else
			{
				return false;
			}
		}

		private void GetServiceCode()
		{
			string tt = "";
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CMD_LITE_CONFIG, "000394");
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_PL_GET_VAR);
			string ContCode = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PL_FIELD_SEP);
			tt = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.PL_VERIFY_DATA); ;
		}

		/// <summary>
		/// Takes the three characters at offset 4 of the text after '='. For "1234=99122010000"
		/// that text is "99122010000" and the result is "201". An empty track returns "" and
		/// reports CardSwipeFail; a track without '=', or with a second part shorter than seven
		/// characters, throws.
		/// </summary>
		private string GetServiceCode(string Track2)
		{
			string sc = "";
			if (string.IsNullOrEmpty(Track2))
			{
				sc = "";
				SetStatus(TerminalStatusCode.Error, Messages.CardSwipeFail);
			}
			else
			{
				string[] s1 = Track2.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
				sc = s1[1].Substring(4, 3);
			}

			return sc;
		}

		/// <summary>
		/// Allows the retrieval of emv tag data if an EMV card is in the reader. 
		/// 
		/// </summary>
		/// <param name="CmdType">00 to get tags without online processsing and D1 to attempt to go online while getting each tag</param>
		/// <param name="TagName">The name of the tag(s) without prefixing the value with a 9F or either one i.e. for tag 9F27 you would just enter 27</param>
		private string GetEMVTagData(string CmdType, string TagName)
		{
			RBA_SDK.ERROR_ID errorCode;
			byte[] tagData = new byte[1];
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_DATA_RCDE, "00");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_DATA_TCDE, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_DATA_AUTH, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_DATA_TYPE, CmdType);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_DATA_TAG, TagName);
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_PPCMP4);
			if (errorCode == RBA_SDK.ERROR_ID.SUCCESS)
			{
				while (RBA_SDK.RBA_API.GetTagParamLen(RBA_SDK.MESSAGE_ID.CMD_PPCMP4) > 0)
				{
					int iTagNumber = RBA_SDK.RBA_API.GetTagParam(RBA_SDK.MESSAGE_ID.CMD_PPCMP4, out tagData);
				}
			}
			return ByteArrayToString(tagData);
		}

		/// <summary>
		/// Starts the chip transaction with CMD_PPCMP3, using response codes at their initial
		/// values, a timeout parameter of "5000", and the suspend and update steps as given; both
		/// callers pass empty strings.
		/// </summary>
		internal void EMVTransInitiation(string Amt, string Suspend = "", string Update = "")
		{
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_TRANS_RCDE, "00");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_TRANS_TCDE, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_TRANS_AUTH, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_CHS_SUSPEND_RESUME_STEP, Suspend);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_CHS_UPDATE_TAGS_STEP, Update);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_INIT_TIMEOUT, "5000");
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_PPCMP3);
		}

		/// <summary>
		/// Asks the device to read a card with the COD.K3Z form, the given prompt and the reader
		/// mode; callers use "MS", "M" and "CS". The reply returns as CMD_LITE_GET_MODE and is
		/// parsed by Process23Response.
		/// </summary>
		internal void Process23FormRequest(string Readers, string Prompt)
		{
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CARD_READ_FORM_FILE, "COD.K3Z");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.CARD_READ_PROMPT, Prompt);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.MODE_TYPE, Readers);
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_LITE_GET_MODE);
		}

		/// <summary>
		/// tcsFormResult is replaced before the request is sent, so the reply completes the new
		/// task.
		/// </summary>
		private Task<string> ProcessPaymentType(string Readers, string Message)
		{
			tcsFormResult = new TaskCompletionSource<string>();
			Process23FormRequest(Readers, Message);
			return tcsFormResult.Task;
		}
		/// <summary>
		/// Parses a card-read reply and branches on RETVAL_ERROR. "E" and "C" are contactless, with
		/// "C" read as magstripe and completed at once as a swipe; "S" is a chip insert; "H" is a
		/// tap credit completed as a swipe; and "M" is a swipe checked against its service code.
		/// Each branch sets CardSource for OnDemandTransaction. The final TrySetResult covers
		/// branches that did not complete tcsFormResult and is a no-op otherwise.
		/// </summary>
		internal void Process23Response()
		{
			string errorVal;
			bool returnVal;
			string terminalStatus = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.POLLING_STATUS);
			SwipeTrack2 = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.TRACK_2_DATA);
			string formName = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.CARD_READ_FORM_FILE);
			errorVal = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RETVAL_ERROR);
			if (errorVal == "E")
			{
				CardSource = EntryMode.Contactless;
				_cardData.EntryMode = EntryMode.Contactless;
				returnVal = tcsFormResult.TrySetResult(errorVal);
			}
			else if (errorVal == "C")
			{
				CardSource = EntryMode.Contactless;
				_cardData.IsContactlessMagStripe = true;
				Device.LogInfo("This is a contactless magstripe");
				ProcessSwipe();
				ProcessMessage70();
				DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
				Device.LogInfo("Processing this transactionns as a swipe");
				tcsTerm.TrySetResult(_cardData);
				returnVal = tcsFormResult.TrySetResult(errorVal);
			}
			else if (errorVal == "S")
			{
				CardSource = EntryMode.Chip;
				_cardData.EntryMode = EntryMode.Chip;
				// A retry after CDIV arrives when OnDemandTransaction is no longer waiting on this
				// read, so the EMV start is sent from here instead.
				if (CardErrorMessage == "CDIV")
				{
					//Send 33.01 to the EMV KERNAL
					EMVTransInitiation(paymentFuncs.TransactionAmount, "", "");
				}

				returnVal = tcsFormResult.TrySetResult(errorVal);
			}
			else if (errorVal == "H")
			{
				CardSource = EntryMode.TapCredit;
				_cardData.EntryMode = EntryMode.TapCredit;
				ProcessSwipe();
				DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
				Device.LogInfo("Processing this transactionns as a swipe even though this is a manual entry");
				transResponder.TransactionTags = new Dictionary<string, string>();
				tcsTerm.TrySetResult(_cardData);
				returnVal = tcsFormResult.TrySetResult(errorVal);
			}
			else if (errorVal == "M")
			{
				SetStatus(TerminalStatusCode.Processing, Messages.CardSwipeSuccess);
				CardSource = EntryMode.Swipe;
				transResponder.Swipe = true;
				_cardData.EntryMode = EntryMode.Swipe;
				// The service code decides the path; for example, "201" starts with '2' and counts
				// as a chip card.
				ServiceCode = GetServiceCode(SwipeTrack2);
				if (fallBack.FallbackNeeded)
				{
					// With fallback pending, a chip card's swipe is accepted as a fallback entry
					// and returned at once; a service code starting with '1' is returned as a
					// plain swipe with IsFallback cleared.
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
						returnVal = tcsFormResult.TrySetResult(errorVal);
					}
					else if (ServiceCode.StartsWith("1"))
					{
						_cardData.IsFallback = false;
						Device.LogInfo("Even though we got a message of CNSUP we are still going to do a swipe but no fallabcks");
						ProcessSwipe();
						DeviceFormManager.InstanceCreation().CreateProcessingForm("Processing...");
						transResponder.TransactionTags = new Dictionary<string, string>();
						tcsTerm.TrySetResult(_cardData);
						returnVal = tcsFormResult.TrySetResult(errorVal);
					}
				}
				else
				{
					//We are here but a Fallback wasn't asked for on the POS end
					if (ServiceCode.StartsWith("2") || ServiceCode.StartsWith("6"))
					{
						// Without fallback, a swiped chip card is refused. The device asks for an
						// insert with reader mode "CS" and the method returns without completing
						// tcsFormResult, so OnDemandTransaction keeps waiting for that read.
						FormManager.CreateProcessingForm("Chip card detected");
						Thread.Sleep(1000);
						BeepOnDemand();
						ChipCardSwipe = true;
						Process23FormRequest("CS", "Insert card");
						return;
					}
					else if (ServiceCode.StartsWith("1"))
					{
						// A service code starting with '1' falls through to the end, which
						// completes tcsFormResult so OnDemandTransaction can show the credit or
						// debit choice.
						_cardData.EntryMode = EntryMode.Swipe;
						_cardData.IsFallback = false;
					}
				}


			}

			// Runs for every branch that did not return early.
			SetStatus(TerminalStatusCode.WaitingForResponse, Messages.RequestSent);
			returnVal = tcsFormResult.TrySetResult(errorVal);
		}
		/// <summary>
		/// Clears all SDK parameters, sets the response codes, and adds the suspend step only when
		/// one is given. It then sends CMD_PPCMP5 and copies the card and EMV progress parameters
		/// into a fresh CurrentTransStatus.
		/// </summary>
		private void ProcessMessage33_01(string SuspendStep)
		{
			CurrentTransStatus = new EMVStatus();
			RBA_SDK.ERROR_ID errorCode = RBA_SDK.RBA_API.ResetParam(RBA_SDK.PARAMETER_ID.ALL_PARAMETERS);
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_TRANS_RCDE, "00");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_TRANS_TCDE, "0");
			errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_TRANS_AUTH, "0");
			if (SuspendStep != string.Empty) errorCode = RBA_SDK.RBA_API.SetParam(RBA_SDK.PARAMETER_ID.PL_SETPARAM_EMV_TRANS_CHS_SUSPEND_RESUME_STEP, SuspendStep);
			errorCode = RBA_SDK.RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CMD_PPCMP5);
			CurrentTransStatus.CardStatus = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.CARD_STATUS);
			CurrentTransStatus.EmvStarted = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.EMV_START);
			CurrentTransStatus.EmvComplete = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.EMV_COMPLETE);
			CurrentTransStatus.LangSelected = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.LANG_SELECTED);
			CurrentTransStatus.AppSelected = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.APP_SELECTED);
			CurrentTransStatus.AppConfirmed = RBA_SDK.RBA_API.GetParam(RBA_SDK.PARAMETER_ID.APP_CONFIRMED);
		}
		#endregion

		#endregion
	}
}
