// Stand-in for the card processor's terminal SDK (namespace Nst) as 016_Moneris320CL calls it. The
// terminal on the serial port is simulated: SimulatedTerminal describes the card its customer presents
// (or that the customer cancels); the terminal sends each transaction to the gateway host the way the
// gateway API of this assembly does (Client.cs) and answers the caller's callback, on another thread,
// with a TerminalReceipt built from the gateway's answer and the card read.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Moneris;

namespace Nst
{
    /// <summary>Language of the terminal's prompts or of its customer.</summary>
    public enum Language
    {
        English,
        French
    }

    /// <summary>Text the terminal shows on its display.</summary>
    public class SpedDisplayEventArgs : EventArgs
    {
        /// <summary>The lines shown.</summary>
        public string[] Lines { get; }

        /// <summary>A display of lines.</summary>
        public SpedDisplayEventArgs(string[] lines)
        {
            Lines = lines;
        }
    }

    /// <summary>An error of the terminal or of its host.</summary>
    public class TerminalException : Exception
    {
        /// <summary>The terminal's error codes.</summary>
        public enum ErrorCodes
        {
            None = 0,
            TerminalResponseCancelled = 1,
            TerminalNotInitialized = 2,
            HostUnreachable = 3,
            HostError = 123
        }

        /// <summary>The error's code.</summary>
        public ErrorCodes ErrorCode { get; }

        /// <summary>An error with its code and message.</summary>
        public TerminalException(ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        /// <summary>The text of an error code.</summary>
        public static string GetErrorMessage(ErrorCodes errorCode)
        {
            switch (errorCode)
            {
                case ErrorCodes.None:
                    return "No error";
                case ErrorCodes.TerminalResponseCancelled:
                    return "Transaction cancelled at the terminal";
                case ErrorCodes.TerminalNotInitialized:
                    return "Terminal not initialized";
                case ErrorCodes.HostUnreachable:
                    return "Host unreachable";
                case ErrorCodes.HostError:
                    return "Host refused the request";
                default:
                    return "Terminal error " + (int)errorCode;
            }
        }
    }

    /// <summary>The outcome of a terminal operation.</summary>
    public class TerminalReceipt
    {
        public TerminalException.ErrorCodes ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string AccountType { get; set; }
        public string Amount { get; set; }
        public string AuthCode { get; set; }
        public string CardType { get; set; }
        public string IsoCode { get; set; }
        public string Lang { get; set; }
        public string OrderId { get; set; }
        public string RefNum { get; set; }
        public string ResponseCode { get; set; }
        public string TerminalId { get; set; }
        public string TransactionNo { get; set; }
        public string TransDate { get; set; }
        public string TransTime { get; set; }
        public string TransType { get; set; }
        public string CvmIndicator { get; set; }
        public string TSI { get; set; }
        public string TvrARQC { get; set; }
        public string TvrTCACC { get; set; }
        public string ARQC { get; set; }
        public string PanEntry { get; set; }
        public string Aid { get; set; }
        public string AppLabel { get; set; }
        public string AppPreferredName { get; set; }
        public string Message { get; set; }
        /// <summary>Last four digits of the card.</summary>
        public string Pan { get; set; }
        public string TipAmount { get; set; }
    }

    /// <summary>The simulated terminal's customer and card, as a test or a run sets them.</summary>
    public static class SimulatedTerminal
    {
        /// <summary>Card number.</summary>
        public static string Pan { get; set; } = "4111111111111111";

        /// <summary>Card expiry, YYMM.</summary>
        public static string ExpDate { get; set; } = "3012";

        /// <summary>Card type: V, M, AX, P (debit)...</summary>
        public static string CardType { get; set; } = "V";

        /// <summary>Account type: 1 chequing, 2 savings, 4 credit.</summary>
        public static string AccountType { get; set; } = "4";

        /// <summary>How the card is read: C chip, S swipe, T tap, G chip keyed.</summary>
        public static string PanEntry { get; set; } = "C";

        /// <summary>True when the customer cancels at the card prompt.</summary>
        public static bool CustomerCancels { get; set; }

        /// <summary>Language the customer chooses.</summary>
        public static Language CustomerLanguage { get; set; } = Language.English;

        /// <summary>The terminal's id.</summary>
        public static string TerminalId { get; set; } = "E1000001";
    }

    /// <summary>The terminal on a serial port; operations answer through their callbacks.</summary>
    public class Terminal
    {
        private readonly Language _language;
        private readonly Action _ready;
        private bool _initialized;

        /// <summary>Raised with each text the terminal shows.</summary>
        public event EventHandler<SpedDisplayEventArgs> SpedDisplayEvent;

        /// <summary>Raised when the terminal has powered up.</summary>
        public event EventHandler SpedPowerUpEvent;

        public bool Tip { get; set; }
        public string SpedCommPort { get; set; }
        public string Host { get; set; }
        public int MaxSwipes { get; set; }
        public int CommandTimeout { get; set; }
        public int PromptTimeout { get; set; }
        public string ApiToken { get; set; }
        public string StoreId { get; set; }

        /// <summary>A terminal prompting in language; ready is called once Initialize has powered it up.</summary>
        public Terminal(Language language, Action ready)
        {
            _language = language;
            _ready = ready;
        }

        /// <summary>Powers the terminal up on SpedCommPort, then reports ready.</summary>
        public void Initialize()
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                _initialized = true;
                SpedPowerUpEvent?.Invoke(this, EventArgs.Empty);
                Display(_language == Language.French ? "BIENVENUE" : "WELCOME");
                _ready?.Invoke();
            });
        }

        /// <summary>Closes the port.</summary>
        public void Close()
        {
            _initialized = false;
        }

        /// <summary>Gets the store's keys from the host.</summary>
        public void KeyExchange(Action<TerminalReceipt> callback)
        {
            Run(callback, () => FromHost(Post("key_exchange")));
        }

        /// <summary>A sale with the card the customer presents.</summary>
        public void Purchase(string orderId, string amount, string option1, string option2, string option3, string customerId, string option4, string option5, Action<TerminalReceipt> callback)
        {
            Run(callback, () => WithCard("purchase", orderId, amount, customerId));
        }

        /// <summary>A pre-authorization with the card the customer presents.</summary>
        public void CreditPreauth(string orderId, string amount, string option1, string option2, string option3, string customerId, string option4, string option5, Action<TerminalReceipt> callback)
        {
            Run(callback, () => WithCard("preauth", orderId, amount, customerId));
        }

        /// <summary>A refund to the card the customer presents, with no earlier sale.</summary>
        public void IndRefund(string orderId, string amount, string option1, string option2, string option3, string customerId, string option4, string option5, Action<TerminalReceipt> callback)
        {
            Run(callback, () => WithCard("ind_refund", orderId, amount, customerId));
        }

        /// <summary>Voids the sale txnNumber of order orderId.</summary>
        public void PurchaseCorrection(string orderId, string txnNumber, string amount, string option1, string option2, string option3, string option4, string option5, Action<TerminalReceipt> callback)
        {
            Run(callback, () => FromHost(Post("purchase_correction", "order_id", orderId, "txn_number", txnNumber, "amount", amount)));
        }

        /// <summary>Completes the pre-authorization txnNumber for amount.</summary>
        public void CreditPreauthCompletion(string orderId, string txnNumber, string amount, string option1, string option2, string option3, string option4, string option5, Action<TerminalReceipt> callback)
        {
            Run(callback, () => FromHost(Post("completion", "order_id", orderId, "txn_number", txnNumber, "amount", amount)));
        }

        /// <summary>Refunds amount of the sale txnNumber.</summary>
        public void Refund(string orderId, string txnNumber, string amount, string option1, string option2, string option3, string option4, string option5, Action<TerminalReceipt> callback)
        {
            Run(callback, () => FromHost(Post("refund", "order_id", orderId, "txn_number", txnNumber, "amount", amount)));
        }

        /// <summary>Runs the operation on another thread and hands its receipt (or its error) to callback.</summary>
        private void Run(Action<TerminalReceipt> callback, Func<TerminalReceipt> operation)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                TerminalReceipt receipt;
                try
                {
                    if (!_initialized)
                    {
                        throw new TerminalException(TerminalException.ErrorCodes.TerminalNotInitialized, "Terminal not initialized");
                    }
                    receipt = operation();
                }
                catch (TerminalException ex)
                {
                    receipt = new TerminalReceipt { ErrorCode = ex.ErrorCode, ErrorMessage = ex.Message };
                }
                receipt.TerminalId = SimulatedTerminal.TerminalId;
                receipt.Lang = SimulatedTerminal.CustomerLanguage.ToString();
                callback(receipt);
            });
        }

        /// <summary>Prompts for the card, reads it and sends the transaction with it.</summary>
        private TerminalReceipt WithCard(string type, string orderId, string amount, string customerId)
        {
            Display(amount, _language == Language.French ? "PRESENTEZ LA CARTE" : "PRESENT CARD");
            if (SimulatedTerminal.CustomerCancels)
            {
                Display(_language == Language.French ? "ANNULEE" : "CANCELLED");
                throw new TerminalException(TerminalException.ErrorCodes.TerminalResponseCancelled, "Cancelled by the customer");
            }
            string pan = SimulatedTerminal.Pan;
            TerminalReceipt receipt = FromHost(Post(type, "order_id", orderId, "amount", amount, "cust_id", customerId,
                "pan", pan, "expdate", SimulatedTerminal.ExpDate, "card_type", SimulatedTerminal.CardType,
                "account_type", SimulatedTerminal.AccountType));
            receipt.PanEntry = SimulatedTerminal.PanEntry;
            receipt.CvmIndicator = SimulatedTerminal.PanEntry == "C" ? "P" : "S";
            receipt.TipAmount = "0.00";
            if (SimulatedTerminal.PanEntry == "C")
            {
                // The chip's application and the cryptogram over the card, amount and order.
                receipt.Aid = SimulatedTerminal.CardType == "M" ? "A0000000041010" : "A0000000031010";
                receipt.AppLabel = SimulatedTerminal.CardType == "M" ? "MASTERCARD" : "VISA CREDIT";
                receipt.AppPreferredName = receipt.AppLabel;
                receipt.TvrARQC = "0000008000";
                receipt.TvrTCACC = "0000008000";
                receipt.TSI = "E800";
                using (SHA256 sha = SHA256.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.ASCII.GetBytes(pan + "|" + amount + "|" + orderId));
                    receipt.ARQC = string.Concat(hash.Take(8).Select(b => b.ToString("X2")));
                }
            }
            Display(receipt.Message);
            return receipt;
        }

        /// <summary>Sends a transaction of the store to the host; host failures become terminal errors.</summary>
        private Receipt Post(string type, params string[] namesAndValues)
        {
            try
            {
                return new HttpsPostRequest(Host, StoreId, ApiToken, new TerminalTransaction(type, namesAndValues)).GetReceipt();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                throw new TerminalException(TerminalException.ErrorCodes.HostError, "Host error: " + (int)((HttpWebResponse)ex.Response).StatusCode);
            }
            catch (Exception ex) when (ex is WebException || ex is InvalidOperationException)
            {
                throw new TerminalException(TerminalException.ErrorCodes.HostUnreachable, ex.Message);
            }
        }

        /// <summary>The receipt of the host's answer.</summary>
        private static TerminalReceipt FromHost(Receipt answer)
        {
            return new TerminalReceipt
            {
                OrderId = answer.Get("OrderId"),
                TransactionNo = answer.Get("TransactionNo"),
                RefNum = answer.Get("RefNum"),
                ResponseCode = answer.Get("ResponseCode"),
                IsoCode = answer.Get("IsoCode"),
                AuthCode = answer.Get("AuthCode"),
                Message = answer.Get("Message"),
                TransDate = answer.Get("TransDate"),
                TransTime = answer.Get("TransTime"),
                Amount = answer.Get("Amount"),
                TransType = answer.Get("TransType"),
                CardType = answer.Get("CardType"),
                AccountType = answer.Get("AccountType"),
                Pan = answer.Get("Last4")
            };
        }

        private void Display(params string[] lines)
        {
            SpedDisplayEvent?.Invoke(this, new SpedDisplayEventArgs(lines));
        }
    }
}
