/*
 * Adapts a swipe-only card terminal to the TORDALOR terminal interfaces without talking to any
 * device. Connecting, disconnecting and resetting do nothing, and reading the status sets it to
 * Online. A transaction request takes the encrypted swipe string passed as auxiliary data, reads
 * its entry mode from two characters at a fixed offset, and returns it with the amounts in a task
 * that has already completed.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using CreditCardTerminals = TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using System.Collections.Generic;

namespace TORDALOR.SREDTerminal
{
    /// <summary>
    /// Exported under the ITerminal contract so that a MEF composition container can discover this
    /// class and create it.
    /// </summary>
    [Export(typeof(CreditCardTerminals.ITerminal))]
    [CreditCardTerminals.Terminal("TORDALOR.SREDTerminal")]
    public class SREDTerminal : CreditCardTerminals.ISwipeTerminal
    {
        CreditCardTerminals.TerminalStatus termStatus = new CreditCardTerminals.TerminalStatus();
        /// <summary>
        /// Serializes status updates so that the code and the message are always written together.
        /// </summary>
        private object _lock = new object();

        public Task ConnectAsync(Action statusChangedCallback, Action resetCallback, CreditCardTerminals.ISettings terminalSettings, ILogService logService)
        {
            // Completes at once; the callbacks, settings and log service are not stored.
            return Task.FromResult(0);
        }

        public void Disconnect()
        {
           
        }
        public void Reset()
        {
           
        }

        public CreditCardTerminals.TerminalStatus Status
        {
            get
            {
                // Every read sets the status to Online before returning it, so callers never see
                // any other status code.
                SetStatus(CreditCardTerminals.TerminalStatusCode.Online, "Online");
                return termStatus;
            }
        }

        public string TerminalType
        {
            get
            {
                return "SREDKey";
            }
        }

        public void Dispose()
        {
        }

        public delegate void StatusChangedEventHandler(CreditCardTerminals.TerminalStatusCode statusCode, string message);
        private Action termStatusChange;

        private void SetStatus(CreditCardTerminals.TerminalStatusCode statusCode, string message)
        {
            // The change callback runs while the lock is held, so a callback that reads Status
            // again runs SetStatus again on the same thread.
            lock (_lock)
            {
                this.termStatus.StatusCode = statusCode;
                this.termStatus.Message = message;
                if (this.termStatusChange != null)
                {
                    this.termStatusChange();
                }
            }
        }

        private TaskCompletionSource<CreditCardTerminals.ITransactionDataResponse> tcsTerm;

        public Task<CreditCardTerminals.ITransactionDataResponse> GetTransactionDataAsync(decimal totalAmount, decimal? tipAmount, CreditCardTerminals.TransactionCode transactionCode, object auxiliaryData = null)
        {
            // The caller must pass the encrypted swipe string as auxiliaryData; the transaction
            // code is not used.
            string encryptedSwipeData = auxiliaryData.ToString();

            // The result is set before the task is returned, so callers get a completed task, and
            // each call replaces this field.
            this.tcsTerm = new TaskCompletionSource<CreditCardTerminals.ITransactionDataResponse>();

            SwipeData transdataResponse = new SwipeData
            {
                Amount = totalAmount,
                TipAmount = tipAmount,
                TrackData = encryptedSwipeData,
                EntryMode = this.GetEntryMode(encryptedSwipeData),
            };

            this.tcsTerm.SetResult(transdataResponse);
            return this.tcsTerm.Task;
        }

        private CreditCardTerminals.EntryMode GetEntryMode(string encryptedRawData)
        {
            CreditCardTerminals.EntryMode entryMode = CreditCardTerminals.EntryMode.ManualEntry;

            // The string needs at least 8 characters so that Substring(6, 2) can read the two
            // characters at indexes 6 and 7; shorter strings and null throw "Empty raw data".
            if (!string.IsNullOrEmpty(encryptedRawData) && encryptedRawData.Length >= 8)
            {
                // For example, "ABCDEFC0XY" gives "C0" and maps to Tapped, and "ABCDEF80" gives
                // "80" and maps to Swiped.
                string entryModeCode = encryptedRawData.Substring(6, 2);

                if (entryModeCode == "C0") //Tapped
                {
                    entryMode = CreditCardTerminals.EntryMode.Tapped;
                }
                else if (entryModeCode == "80") //Swiped
                {
                    entryMode = CreditCardTerminals.EntryMode.Swiped;
                }
                else
                {
                    throw new Exception("Unknown entry mode: '" + entryModeCode + "'");
                }
            }
            else
            {
                throw new Exception("Empty raw data");
            }

            return entryMode;
        }

        /// <summary>
        /// Only Amount, TipAmount, TrackData and EntryMode are filled in here; every other property
        /// keeps its default value.
        /// </summary>
        internal class SwipeData : CreditCardTerminals.ITransactionData, CreditCardTerminals.ITransactionDataResponse
        {
            public decimal Amount { get; set; }

            public string CardExpirationDate { get; set; }

            public string CardNumber { get; set; }

            public string CardType { get; set; }

            public decimal CashbackAmount { get; set; }

            public string CurrencyCode { get; set; }

            public string DebitPIN { get; set; }

            public string EncryptedEmvPIN { get; set; }

            public string EncryptedSwipeData { get; set; }

            public CreditCardTerminals.EntryMode EntryMode { get; set; }
                            
            public CreditCardTerminals.FallbackReason? Fallback { get; set; }

            public bool IsContactlessMagStripe { get; set; }

            public string KernelVersion { get; set; }

            public string SerialNumber { get; set; }

            public decimal? TipAmount { get; set; }

            /// <summary>
            /// Holds the encrypted swipe string; EncryptedSwipeData is left unset.
            /// </summary>
            public string TrackData { get; set; }

            public Dictionary<string, string> TagData { get; set; }
        }
    }
}
