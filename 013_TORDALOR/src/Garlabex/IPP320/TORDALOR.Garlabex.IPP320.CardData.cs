/*
 * Plain data holder for one card transaction. Fallback.ProcessSwipe fills it after a swipe with
 * the amount, track data and fallback state, plus the kernel version and serial number that
 * Device.ProcessUnitData collected. FormAttributes holds three strings for a form element.
 */
using TORDALOR.CardPresent.Terminals;
using System.Collections.Generic;

namespace TORDALOR.Garlabex.IPP320
{
    public class CardData: ITransactionData, ITransactionDataResponse
    {
        public string CardExpirationDate { get; set; }
        public string CardNumber { get; set; }
        /// <summary>
        /// Fallback.ProcessSwipe stores this in whole units by dividing a cents string by 100, so
        /// "1250" becomes 12.50.
        /// </summary>
        public decimal Amount { get; set; }
        public bool IsFallback { get; set; }
        public decimal? TipAmount { get; set; }
        public string DebitPIN { get; set; }
        public string CurrencyCode { get; set; }
        public string CardType { get; set; }
        public decimal CashbackAmount { get; set; }
        public EntryMode EntryMode { get; set; }
        public string EncryptedEmvPIN { get; set; }
        public string EncryptedSwipeData { get; set; }
        public bool IsContactlessMagStripe { get; set; }
        public bool IsDebit { get; set; }
        public string KernelVersion { get; set; }
        /// <summary>
        /// Nullable, unlike IsFallback; ProcessSwipe copies Fallback.ReasonforFallBack here even
        /// when IsFallback is false.
        /// </summary>
        public FallbackReason? Fallback { get; set; }
        public Dictionary<string, string> SemiIntegratedData { get; set; }
        public string SerialNumber { get; set; }
        public Dictionary<string, string> TagData { get; set; }
        public string TrackData { get; set; }
    }

    public class FormAttributes
    {
        public string ElementType { get; set; }
        public string ElementID { get; set; }
        public string Prompt { get; set; }
    }
}
