using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
    /// <summary>
    /// The card data a terminal read for a transaction.
    /// </summary>
    public interface ITransactionData
    {
        /// <summary>The amount the terminal was asked for.</summary>
        decimal Amount { get; }

        /// <summary>The card's expiry date as the card gives it (YYMM).</summary>
        string CardExpirationDate { get; }

        /// <summary>The card number, when the terminal gives it in clear.</summary>
        string CardNumber { get; }

        /// <summary>The card brand.</summary>
        string CardType { get; }

        /// <summary>The cash-back amount.</summary>
        decimal CashbackAmount { get; }

        /// <summary>The ISO currency code.</summary>
        string CurrencyCode { get; }

        /// <summary>The encrypted PIN block of a debit swipe.</summary>
        string DebitPIN { get; }

        /// <summary>The encrypted PIN block of a chip transaction.</summary>
        string EncryptedEmvPIN { get; }

        /// <summary>The encrypted swipe blob of a swipe reader.</summary>
        string EncryptedSwipeData { get; }

        /// <summary>How the card was read.</summary>
        EntryMode EntryMode { get; }

        /// <summary>Why a chip card fell back to the stripe, when it did.</summary>
        FallbackReason? Fallback { get; }

        /// <summary>True for a contactless read in magnetic-stripe mode.</summary>
        bool IsContactlessMagStripe { get; }

        /// <summary>The terminal's EMV kernel version.</summary>
        string KernelVersion { get; }

        /// <summary>The terminal's serial number.</summary>
        string SerialNumber { get; }

        /// <summary>The tip amount.</summary>
        decimal? TipAmount { get; }

        /// <summary>The track data (track 2 or the raw reader output).</summary>
        string TrackData { get; }
    }

    /// <summary>
    /// What a terminal returns from GetTransactionDataAsync: the EMV tags it read.
    /// </summary>
    public interface ITransactionDataResponse
    {
        /// <summary>EMV tags by tag name (e.g. "9F26"), hex values.</summary>
        Dictionary<string, string> TagData { get; }
    }

    /// <summary>
    /// A terminal's own view of a transaction's outcome and its action codes.
    /// </summary>
    public interface ITerminalResponse
    {
        /// <summary>The outcome.</summary>
        TransactionStatus Status { get; }

        /// <summary>Terminal action code, default.</summary>
        string TacDefault { get; }

        /// <summary>Terminal action code, denial.</summary>
        string TacDenial { get; }

        /// <summary>Terminal action code, online.</summary>
        string TacOnline { get; }
    }

    /// <summary>
    /// The gateway's answer to a card-present transaction, handed to the terminal.
    /// </summary>
    public interface IGatewayResponse
    {
        /// <summary>The approved amount.</summary>
        decimal Amount { get; }

        /// <summary>Issuer EMV tags (8A, 91, scripts) by tag name.</summary>
        Dictionary<string, string> EmvTags { get; }

        /// <summary>The gateway's response (authorisation) code.</summary>
        string ResponseCode { get; }

        /// <summary>Approved, Declined or Error.</summary>
        TransactionStatus Status { get; }
    }

    /// <summary>
    /// A transaction request as a terminal module may model it.
    /// </summary>
    public interface ITransactionRequest
    {
        /// <summary>The total amount.</summary>
        decimal Amount { get; }

        /// <summary>The Level 2 customer number.</summary>
        string CustomerNumber { get; }

        /// <summary>Force (offline approval) data.</summary>
        IForceTransactionRequest Force { get; }

        /// <summary>Healthcare amounts.</summary>
        IHealthCareTransactionRequest HealthCare { get; }

        /// <summary>The order number.</summary>
        string OrderNumber { get; }

        /// <summary>The gateway reference of an earlier transaction.</summary>
        string Reference { get; }

        /// <summary>The shipping amount.</summary>
        decimal ShippingAmount { get; }

        /// <summary>The tax amount.</summary>
        decimal TaxAmount { get; }

        /// <summary>The tip amount.</summary>
        decimal? TipAmount { get; }
    }

    /// <summary>
    /// Force data of a transaction request (no member is read by the modules).
    /// </summary>
    public interface IForceTransactionRequest
    {
    }

    /// <summary>
    /// Healthcare data of a transaction request (no member is read by the modules).
    /// </summary>
    public interface IHealthCareTransactionRequest
    {
    }
}
