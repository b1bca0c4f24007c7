/*
 * Acts as a terminal that reads no device: it wraps a caller-supplied encrypted swipe string and
 * the sale amounts into a transaction result. It is exported through MEF as an ITerminal. Set
 * EncryptedSwipeString before calling GetTransactionDataAsync, because the string is copied into
 * the result at call time. Reading Status resets the shared status to Online under a lock and
 * raises the status-change callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;

namespace TORDALOR.SwipeTerminal
{
    [Export(typeof(ITerminal))]
    [Terminal("TORDALOR.SwipeTerminal")]
    public partial class SwipeTerminals : ISwipeTerminal
    {
        /// <summary>
        /// One shared instance that SetStatus updates in place, so every reader of Status gets this
        /// same object.
        /// </summary>
        private TerminalStatus termStatus = new TerminalStatus();
        /// <summary>
        /// Replaced on each call; the previous task has already completed, so nothing waits on it.
        /// </summary>
        private TaskCompletionSource<ITransactionDataResponse> tcsTerm;

        /// <summary>
        /// Makes the code and message change together, and keeps callbacks from running
        /// concurrently.
        /// </summary>
        private Object _lock = new Object();
        /// <summary>
        /// Starts empty, so a transaction requested before any assignment carries "" as its
        /// encrypted swipe data.
        /// </summary>
        private String encryptedSwipe = "";

        public delegate void StatusChangedEventHandler(TerminalStatusCode statusCode, string message);

        private Action termStatusChange;

        public String EncryptedSwipeString
        {
            get { return encryptedSwipe; }
            set { encryptedSwipe = value; }
        }

        public TerminalStatus Status
        {
            get
            {
                // Every read forces Online and fires the change callback, whatever status was set
                // before.
                SetStatus(TerminalStatusCode.Online, "Online");
                return termStatus;
            }
        }

        /// <summary>
        /// Any exception from the update or the callback is caught and discarded, so callers never
        /// see a failure here.
        /// </summary>
        private void SetStatus(TerminalStatusCode statusCode, string message)
        {
            lock (_lock)
            {
                try
                {
                    termStatus.StatusCode = statusCode;
                    termStatus.Message = message;

                    // The local copy keeps the null check and the invocation on the same delegate.
                    var statusChanged = termStatusChange;
                    if (statusChanged != null)
                    {
                        statusChanged();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Completes synchronously; transactionCode and auxiliaryData are not read. For example,
        /// totalAmount 12.50 with a null tip yields Amount 12.50, a null TipAmount and the current
        /// swipe string.
        /// </summary>
        public Task<ITransactionDataResponse> GetTransactionDataAsync(decimal totalAmount, decimal? tipAmount, TransactionCode transactionCode, object auxiliaryData = null)
        {
            tcsTerm = new TaskCompletionSource<ITransactionDataResponse>();
            var transDataStore = new SwipeData();
            transDataStore.Amount = totalAmount;
            transDataStore.TipAmount = tipAmount;
            transDataStore.EncryptedSwipeData = this.EncryptedSwipeString;
            tcsTerm.SetResult(transDataStore);
            return tcsTerm.Task;
        }

        /// <summary>
        /// One object serves as both the transaction data and the response. Only Amount, TipAmount
        /// and EncryptedSwipeData are set by this class; the other members keep their default
        /// values.
        /// </summary>
        internal class SwipeData : ITransactionData, ITransactionDataResponse
        {
            decimal _Amount;
            string _CardExpirationDate;
            string _CardNumber;
            string _CardType;
            decimal _CashbackAmount;
            string _CurrencyCode;
            string _DebitPIN;
            string _EncryptedEmvPIN;
            string _EncryptedSwipeData;
            EntryMode _EntryMode;
            FallbackReason? _Fallback;
            bool _IsContactlessMagStripe;
            string _KernelVersion;
            string _SerialNumber;
            decimal? _TipAmount;
            string _TrackData;
            Dictionary<string, string> _TagData;

            public decimal Amount { get => _Amount; set => _Amount = value; }
            public string CardExpirationDate { get => _CardExpirationDate; set => _CardExpirationDate = value; }
            public string CardNumber { get => _CardNumber; set => _CardNumber = value; }
            public string CardType { get => _CardType; set => _CardType = value; }
            public decimal CashbackAmount { get => _CashbackAmount; set => _CashbackAmount = value; }
            public string CurrencyCode { get => _CurrencyCode; set => _CurrencyCode = value; }
            public string DebitPIN { get => _DebitPIN; set => _DebitPIN = value; }
            public string EncryptedEmvPIN { get => _EncryptedEmvPIN; set => _EncryptedEmvPIN = value; }
            public string EncryptedSwipeData { get => _EncryptedSwipeData; set => _EncryptedSwipeData = value; }
            public EntryMode EntryMode { get => _EntryMode; set => _EntryMode = value; }
            public FallbackReason? Fallback { get => _Fallback; set => _Fallback = value; }
            public bool IsContactlessMagStripe { get => _IsContactlessMagStripe; set => _IsContactlessMagStripe = value; }
            public string KernelVersion { get => _KernelVersion; set => _KernelVersion = value; }
            public string SerialNumber { get => _SerialNumber; set => _SerialNumber = value; }
            public decimal? TipAmount { get => _TipAmount; set => _TipAmount = value; }
            public string TrackData { get => _TrackData; set => _TrackData = value; }
            public Dictionary<string, string> TagData { get => _TagData; set => _TagData = value; }
        }
    }
}
