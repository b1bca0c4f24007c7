using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TORDALOR.CardPresent.Logging;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// The card-present service: it composes the terminal module the settings name, reads the card
    /// through it, sends the transaction to the card-present gateway, hands the answer back to the
    /// terminal, and reports the result through <see cref="OnTransactionResponseReceived"/> (or
    /// <see cref="OnBatchResponseReceived"/> for batches).
    /// </summary>
    /// <remarks>
    /// Initialize's settings keys: "TerminalModule" (the [Terminal] key of the module),
    /// "TerminalModuleFolder" (default: the "Terminals" folder under the application folder),
    /// "GatewayUrl" (else App.config appSetting "CardPresent.GatewayUrl"), "LogLevel" (a
    /// <see cref="LogLevel"/> name), "LogDirectory", "ConnectTimeout" and "TerminalTimeout"
    /// (seconds). Credentials keys: "ClientID", "ClientKey", "MerchantID", "MerchantKey". The
    /// terminal settings go to the module as its <see cref="ISettings"/>.
    /// </remarks>
    public class CardPresentService
    {
        /// <summary>How often a transaction is sent again on a PIN or terminal retry.</summary>
        private const int MaxAttempts = 3;

        [ThreadStatic]
        private static bool _readingStatus;

        private readonly TerminalStatusInfo _status = new TerminalStatusInfo { Message = TerminalStatusCode.Offline.ToString() };
        private CompositionContainer _container;
        private ITerminal _terminal;
        private ISettings _terminalSettings;
        private ILogService _log = new FileLogService(null, LogLevel.None);
        private GatewayClient _gateway;
        private TimeSpan _connectTimeout;
        private TimeSpan _terminalTimeout;
        private string _clientId;
        private string _clientKey;
        private string _merchantId;
        private string _merchantKey;

        /// <summary>Raised with the answer to a sale, pre-authorization, completion, force, refund or void.</summary>
        public event Action<IApiDictionary> OnTransactionResponseReceived;

        /// <summary>Raised with the answer to a batch close or inquiry.</summary>
        public event Action<IApiDictionary> OnBatchResponseReceived;

        /// <summary>Raised when the terminal's status changes; read <see cref="TerminalStatus"/>.</summary>
        public event Action OnStatusChanged;

        /// <summary>Raised when the terminal has reset itself.</summary>
        public event Action OnReset;

        /// <summary>
        /// The terminal's status: StatusCode is the terminal's <see cref="TerminalStatusCode"/> as an
        /// int (0 offline, 1 ready, ...).
        /// </summary>
        public TerminalStatusInfo TerminalStatus
        {
            get
            {
                RefreshStatus();
                return _status;
            }
        }

        /// <summary>
        /// Reads the settings, composes the terminal module from the module folder and connects it.
        /// A module that cannot be found or loaded throws (a ReflectionTypeLoadException carries the
        /// loader errors); a terminal that cannot connect stays offline.
        /// </summary>
        public void Initialize(IApiDictionary credentials, IApiDictionary settings, IApiDictionary terminalSettings)
        {
            SetCredentials(Value(credentials, "ClientID"), Value(credentials, "ClientKey"), Value(credentials, "MerchantID"), Value(credentials, "MerchantKey"));

            LogLevel level;
            Enum.TryParse(Value(settings, "LogLevel"), true, out level);
            _log = new FileLogService(Value(settings, "LogDirectory"), level);
            _connectTimeout = TimeSpan.FromSeconds(Seconds(settings, "ConnectTimeout", 30));
            _terminalTimeout = TimeSpan.FromSeconds(Seconds(settings, "TerminalTimeout", 60));

            string gatewayUrl = Value(settings, "GatewayUrl") ?? ConfigurationManager.AppSettings["CardPresent.GatewayUrl"];
            if (string.IsNullOrEmpty(gatewayUrl))
            {
                throw new InvalidOperationException("No card-present gateway address is set (GatewayUrl).");
            }
            _gateway = new GatewayClient(gatewayUrl);

            string moduleKey = Value(settings, "TerminalModule");
            string moduleFolder = Value(settings, "TerminalModuleFolder") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Terminals");
            _log.LogInfo("Loading terminal module '{0}' from {1}", moduleKey, moduleFolder);

            _container = new CompositionContainer(new DirectoryCatalog(moduleFolder));
            var export = _container.GetExports<ITerminal, IDictionary<string, object>>().FirstOrDefault(e => HasKey(e.Metadata, moduleKey));
            if (export == null)
            {
                throw new InvalidOperationException(string.Format("No terminal module '{0}' in {1}.", moduleKey, moduleFolder));
            }
            _terminal = export.Value;
            _terminalSettings = new TerminalSettings(terminalSettings);

            try
            {
                Connect();
            }
            catch (Exception ex)
            {
                _log.LogError("Connecting the terminal failed: {0}", ex);
            }
        }

        /// <summary>Sets the account the following requests are made for.</summary>
        public void SetCredentials(string clientId, string clientKey, string merchantId, string merchantKey)
        {
            _clientId = clientId;
            _clientKey = clientKey;
            _merchantId = merchantId;
            _merchantKey = merchantKey;
        }

        /// <summary>Connects the terminal, waiting up to the connect timeout.</summary>
        public void Connect()
        {
            ITerminal terminal = RequireTerminal();
            if (!terminal.ConnectAsync(TerminalStatusChanged, TerminalReset, _terminalSettings, _log).Wait(_connectTimeout))
            {
                _log.LogError("The terminal did not connect within {0}.", _connectTimeout);
            }
            RefreshStatus();
        }

        /// <summary>Disconnects the terminal.</summary>
        public void Disconnect()
        {
            RequireTerminal().Disconnect();
        }

        /// <summary>Reboots a terminal that can be rebooted, else resets it.</summary>
        public void RebootTerminal()
        {
            ITerminal terminal = RequireTerminal();
            var rebootable = terminal as ITerminal2;
            if (rebootable != null)
            {
                rebootable.RebootTerminal();
            }
            else
            {
                terminal.Reset();
            }
        }

        /// <summary>A sale: the card is read at the terminal.</summary>
        public Task Sale(IApiDictionary transaction)
        {
            return ProcessCardTransaction("Sale", TransactionCode.Sale, transaction);
        }

        /// <summary>A pre-authorization: the card is read at the terminal.</summary>
        public Task PreAuthorization(IApiDictionary transaction)
        {
            return ProcessCardTransaction("PreAuthorization", TransactionCode.PreAuthorization, transaction);
        }

        /// <summary>A refund: the card is read at the terminal.</summary>
        public Task Refund(IApiDictionary transaction)
        {
            return ProcessCardTransaction("Refund", TransactionCode.Refund, transaction);
        }

        /// <summary>Completes the pre-authorization named by "Transaction.Reference".</summary>
        public Task PreAuthorizationCompletion(IApiDictionary transaction)
        {
            return ProcessGatewayTransaction("PreAuthorizationCompletion", transaction, false);
        }

        /// <summary>A force with the approval code, card number and expiry of the request.</summary>
        public Task Force(IApiDictionary transaction)
        {
            return ProcessGatewayTransaction("Force", transaction, false);
        }

        /// <summary>Voids the transaction named by "Transaction.Reference".</summary>
        public Task Void(IApiDictionary transaction)
        {
            return ProcessGatewayTransaction("Void", transaction, false);
        }

        /// <summary>Closes the open batch.</summary>
        public Task Batch(IApiDictionary transaction)
        {
            return ProcessGatewayTransaction("Batch", transaction, true);
        }

        /// <summary>Asks for the open batch's count and net.</summary>
        public Task BatchInquiry()
        {
            return ProcessGatewayTransaction("BatchInquiry", new ApiDictionary(), true);
        }

        private Task ProcessCardTransaction(string operation, TransactionCode transactionCode, IApiDictionary transaction)
        {
            ITerminal terminal = RequireTerminal();
            return Task.Run(async () =>
            {
                IApiDictionary response;
                try
                {
                    response = await RunCardTransactionAsync(terminal, operation, transactionCode, transaction);
                }
                catch (Exception ex)
                {
                    response = FailureResponse(operation, transaction, ex);
                }
                OnTransactionResponseReceived?.Invoke(response);
            });
        }

        private Task ProcessGatewayTransaction(string operation, IApiDictionary transaction, bool batch)
        {
            if (_gateway == null)
            {
                throw new InvalidOperationException("The card-present service is not initialized.");
            }
            return Task.Run(() =>
            {
                IApiDictionary response;
                try
                {
                    response = _gateway.Send(GatewayRequest(operation, transaction, null));
                }
                catch (Exception ex)
                {
                    response = FailureResponse(operation, transaction, ex);
                }
                (batch ? OnBatchResponseReceived : OnTransactionResponseReceived)?.Invoke(response);
            });
        }

        /// <summary>
        /// Card read, gateway, then (full terminals) the terminal's acknowledgment. A PIN retry sends
        /// the new PIN again; a terminal retry reads the card again.
        /// </summary>
        private async Task<IApiDictionary> RunCardTransactionAsync(ITerminal terminal, string operation, TransactionCode transactionCode, IApiDictionary transaction)
        {
            decimal? amount = Amount(transaction.Get("Transaction.Amount"));
            string swipeData = transaction.Get("Transaction.EncryptedSwipeData");
            ITransactionDataResponse cardData = null;
            Dictionary<string, string> request = null;
            for (int attempt = 1; ; attempt++)
            {
                if (cardData == null)
                {
                    // A swipe reader takes the swiped data either as the auxiliary data or through
                    // its EncryptedSwipeString property.
                    var swipeProperty = terminal.GetType().GetProperty("EncryptedSwipeString");
                    if (swipeProperty != null && swipeProperty.CanWrite)
                    {
                        swipeProperty.SetValue(terminal, swipeData ?? string.Empty);
                    }
                    cardData = await terminal.GetTransactionDataAsync(amount ?? 0m, Amount(transaction.Get("Transaction.TipAmount")), transactionCode, swipeData);
                    request = GatewayRequest(operation, transaction, cardData);
                }

                ApiDictionary response = _gateway.Send(request);
                AddTags(response, cardData.TagData, false);

                var fullTerminal = terminal as IFullTerminal;
                if (fullTerminal == null)
                {
                    return response;
                }

                Task<TransactionAcknowledgment> acknowledging = fullTerminal.ProcessGatewayResponseAsync(new GatewayResponse(response));
                TransactionAcknowledgment acknowledgment = null;
                if (await Task.WhenAny(acknowledging, Task.Delay(_terminalTimeout)) == acknowledging)
                {
                    acknowledgment = await acknowledging;
                }
                else
                {
                    _log.LogError("The terminal did not acknowledge the gateway response within {0}.", _terminalTimeout);
                }

                var pinRetry = acknowledgment as PinRetryResponse;
                if (pinRetry != null && attempt < MaxAttempts)
                {
                    request["Transaction.DebitPIN"] = pinRetry.EncryptedPin;
                    continue;
                }
                if (acknowledgment is TerminalRetryResponse && attempt < MaxAttempts)
                {
                    cardData = null;
                    continue;
                }
                return Acknowledge(response, acknowledgment);
            }
        }

        /// <summary>
        /// Applies the terminal's acknowledgment to the gateway's answer. When the card or the
        /// customer refuses a transaction the gateway approved, the gateway transaction is voided
        /// (unless the rejection code is 0: the terminal has cancelled it itself).
        /// </summary>
        private IApiDictionary Acknowledge(ApiDictionary response, TransactionAcknowledgment acknowledgment)
        {
            if (acknowledgment == null || acknowledgment is AcceptanceResponse)
            {
                AddTags(response, acknowledgment == null ? null : acknowledgment.TagData, true);
                return response;
            }

            bool approved = GatewayResponse.StatusOf(response) == TransactionStatus.Approved;
            TransactionStatus status = TransactionStatus.Failed;
            string message;
            bool reverse = approved;
            var rejection = acknowledgment as RejectionResponse;
            var error = acknowledgment as ErrorResponse;
            if (rejection != null)
            {
                status = rejection.RejectionCode == EmvRejectionCode.CardDeclined ? TransactionStatus.Declined : TransactionStatus.Cancelled;
                message = (status == TransactionStatus.Declined ? "DECLINED - " : "CANCELLED - ") + rejection.Message;
                reverse = approved && (int)rejection.RejectionCode != 0;
                AddTags(response, rejection.TagData, true);
            }
            else if (error != null)
            {
                message = "Terminal error " + error.ErrorCode;
            }
            else
            {
                message = "The terminal asked for too many retries";
            }

            if (reverse)
            {
                var voidRequest = new ApiDictionary();
                voidRequest.Add("Transaction.Reference", response.Get("Transaction.Reference"));
                IApiDictionary voided = _gateway.Send(GatewayRequest("Void", voidRequest, null));
                _log.LogInfo("Voided {0} after the terminal refused it: {1}", response.Get("Transaction.Reference"), voided.Get("Transaction.Message"));
            }
            response.Set("Transaction.Status", status.ToString());
            response.Set("Transaction.Message", message);
            return response;
        }

        /// <summary>
        /// The gateway fields: the request's keys, the operation, the credentials, and what the
        /// terminal read (card data as "Transaction.*", tags as "EMV.Tag.*").
        /// </summary>
        private Dictionary<string, string> GatewayRequest(string operation, IApiDictionary transaction, ITransactionDataResponse cardData)
        {
            var fields = new Dictionary<string, string>();
            if (transaction != null)
            {
                foreach (string key in transaction.Keys)
                {
                    fields[key] = transaction.Get(key);
                }
            }
            fields["Operation"] = operation;
            fields["ClientID"] = _clientId;
            fields["ClientKey"] = _clientKey;
            fields["MerchantID"] = _merchantId;
            fields["MerchantKey"] = _merchantKey;

            var card = cardData as ITransactionData;
            if (card != null)
            {
                Put(fields, "Transaction.EncryptedSwipeData", card.EncryptedSwipeData);
                Put(fields, "Transaction.TrackData", card.TrackData);
                Put(fields, "Transaction.CardNumber", card.CardNumber);
                Put(fields, "Transaction.CardExpirationDate", card.CardExpirationDate);
                Put(fields, "Transaction.CardType", card.CardType);
                Put(fields, "Transaction.CurrencyCode", card.CurrencyCode);
                Put(fields, "Transaction.DebitPIN", card.DebitPIN);
                Put(fields, "Transaction.EncryptedEmvPIN", card.EncryptedEmvPIN);
                Put(fields, "Transaction.KernelVersion", card.KernelVersion);
                Put(fields, "Transaction.SerialNumber", card.SerialNumber);
                Put(fields, "Transaction.FallbackReason", card.Fallback.HasValue ? card.Fallback.Value.ToString() : null);
                Put(fields, "Transaction.CashbackAmount", card.CashbackAmount != 0m ? card.CashbackAmount.ToString("0.00", CultureInfo.InvariantCulture) : null);
                fields["Transaction.EntryMode"] = EntryModeCode(card.EntryMode);
                fields["Transaction.IsContactlessMagStripe"] = card.IsContactlessMagStripe.ToString();
            }
            if (cardData != null && cardData.TagData != null)
            {
                foreach (KeyValuePair<string, string> tag in cardData.TagData)
                {
                    fields["EMV.Tag." + tag.Key] = tag.Value;
                }
            }
            return fields;
        }

        /// <summary>The gateway's entry-mode code of an entry mode.</summary>
        internal static string EntryModeCode(EntryMode entryMode)
        {
            switch (entryMode)
            {
                case EntryMode.Chip:
                    return "CHP";
                case EntryMode.Contactless:
                case EntryMode.TapCredit:
                    return "CLS";
                case EntryMode.Fallback:
                    return "FBS";
                case EntryMode.ManualEntry:
                    return "MAN";
                default:
                    return "SWP";
            }
        }

        /// <summary>The answer reported when a transaction could not be completed.</summary>
        private IApiDictionary FailureResponse(string operation, IApiDictionary transaction, Exception ex)
        {
            Exception cause = ex is AggregateException ? ((AggregateException)ex).Flatten().InnerException : ex;
            _log.LogError("{0} failed: {1}", operation, ex);
            var response = new ApiDictionary();
            bool cancelled = cause is OperationCanceledException;
            string status = (cancelled ? TransactionStatus.Cancelled : TransactionStatus.Failed).ToString();
            response.Set(operation.StartsWith("Batch") ? "Batch.Status" : "Transaction.Status", status);
            response.Set("Transaction.Message", cause.Message);
            response.Set("Transaction.Reference", transaction == null ? null : transaction.Get("Transaction.Reference"));
            return response;
        }

        private static void AddTags(ApiDictionary response, Dictionary<string, string> tags, bool replace)
        {
            if (tags == null)
            {
                return;
            }
            foreach (KeyValuePair<string, string> tag in tags)
            {
                if (replace || !response.ContainsKey("EMV.Tag." + tag.Key))
                {
                    response.Set("EMV.Tag." + tag.Key, tag.Value);
                }
            }
        }

        private ITerminal RequireTerminal()
        {
            if (_terminal == null)
            {
                throw new InvalidOperationException("The card-present service is not initialized.");
            }
            return _terminal;
        }

        /// <summary>
        /// Copies the terminal's status. A terminal may raise its status callback while its status
        /// is read; that nested call is ignored.
        /// </summary>
        private void RefreshStatus()
        {
            if (_readingStatus || _terminal == null)
            {
                return;
            }
            _readingStatus = true;
            try
            {
                Terminals.TerminalStatus status = _terminal.Status;
                _status.StatusCode = (int)status.StatusCode;
                _status.Message = status.Message;
            }
            finally
            {
                _readingStatus = false;
            }
        }

        private void TerminalStatusChanged()
        {
            if (_readingStatus)
            {
                return;
            }
            RefreshStatus();
            OnStatusChanged?.Invoke();
        }

        private void TerminalReset()
        {
            OnReset?.Invoke();
        }

        private static bool HasKey(IDictionary<string, object> metadata, string key)
        {
            object value;
            if (key == null || !metadata.TryGetValue("Key", out value))
            {
                return false;
            }
            // With several [Terminal] attributes allowed, MEF gives the keys as an array.
            var keys = value as IEnumerable<string>;
            return keys != null && !(value is string) ? keys.Contains(key) : key.Equals(value as string);
        }

        private static void Put(Dictionary<string, string> fields, string key, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                fields[key] = value;
            }
        }

        private static string Value(IApiDictionary dictionary, string key)
        {
            return dictionary == null ? null : dictionary.Get(key);
        }

        private static double Seconds(IApiDictionary settings, string key, double fallback)
        {
            double seconds;
            return double.TryParse(Value(settings, key), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) ? seconds : fallback;
        }

        internal static decimal? Amount(string text)
        {
            decimal amount;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) ? amount : (decimal?)null;
        }

        /// <summary>The module's settings as the terminal reads them.</summary>
        private class TerminalSettings : ISettings
        {
            private readonly IApiDictionary _values;

            public TerminalSettings(IApiDictionary values)
            {
                _values = values;
            }

            public string Get(string key)
            {
                return Value(_values, key);
            }
        }

        /// <summary>The gateway's answer as the terminal reads it.</summary>
        private class GatewayResponse : IGatewayResponse
        {
            public GatewayResponse(IApiDictionary response)
            {
                Amount = CardPresentService.Amount(response.Get("Transaction.Amount")) ?? 0m;
                ResponseCode = response.Get("Transaction.Code");
                Status = StatusOf(response);
                EmvTags = response.Keys.Where(k => k.StartsWith("EMV.Tag.")).ToDictionary(k => k.Substring("EMV.Tag.".Length), response.Get);
            }

            public decimal Amount { get; private set; }

            public Dictionary<string, string> EmvTags { get; private set; }

            public string ResponseCode { get; private set; }

            public TransactionStatus Status { get; private set; }

            /// <summary>Approved, Declined, or Error for any other answer.</summary>
            public static TransactionStatus StatusOf(IApiDictionary response)
            {
                TransactionStatus status;
                if (Enum.TryParse(response.Get("Transaction.Status"), true, out status) && (status == TransactionStatus.Approved || status == TransactionStatus.Declined))
                {
                    return status;
                }
                return TransactionStatus.Error;
            }
        }
    }

    /// <summary>
    /// The terminal's status as the service reports it.
    /// </summary>
    public class TerminalStatusInfo
    {
        /// <summary>The terminal's <see cref="TerminalStatusCode"/> as an int.</summary>
        public int StatusCode { get; set; }

        /// <summary>The text to show for the status.</summary>
        public string Message { get; set; }
    }
}
