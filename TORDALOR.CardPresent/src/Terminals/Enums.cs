namespace TORDALOR.CardPresent.Terminals
{
    /// <summary>
    /// Terminal states. The terminal modules were written against different revisions and name the
    /// same state differently; those names share a value. The service hands the value on as an int
    /// (0 offline, 1 ready, 6 declined, 7 cancelled or timed out, 9/10 sent to the gateway, 100 error).
    /// </summary>
    public enum TerminalStatusCode
    {
        Offline = 0,
        Disconnected = 0,
        Unknown = 0,
        Ready = 1,
        Connected = 1,
        Online = 1,
        ReadyForTransaction = 1,
        NotInitialized = 2,
        StartTransaction = 3,
        Transacting = 3,
        InUse = 3,
        Busy = 3,
        WaitingForInput = 4,
        Pause = 4,
        Awaitreply = 4,
        WaitingForUser = 4,
        PinEntry = 4,
        Approved = 5,
        Declined = 6,
        Cancelled = 7,
        Inactive = 7,
        TransactionComplete = 8,
        Processing = 9,
        WaitingForResponse = 10,
        ProcessingOnline = 10,
        WaitingForTransactionResponse = 10,
        Authorizing = 10,
        Error = 100,
        UnhandledError = 100
    }

    /// <summary>
    /// The kind of transaction asked of the terminal; the spellings of one kind share a value.
    /// </summary>
    public enum TransactionCode
    {
        Sale = 0,
        Payment = 0,
        Purchase = 0,
        PreAuthorization = 1,
        PreAuth = 1,
        Auth = 1,
        Authorization_Only = 1,
        Refund = 2,
        Return = 2,
        Credit = 2
    }

    /// <summary>
    /// How the card was read. The values are the entry-mode codes the gateway answers with
    /// (0 chip, 1 contactless, 2 fallback swipe, 3 swipe, 4 keyed).
    /// </summary>
    public enum EntryMode
    {
        Chip = 0,
        Contactless = 1,
        Tapped = 1,
        Fallback = 2,
        FallbackToMagStripe = 2,
        Swipe = 3,
        MagStripe = 3,
        Swiped = 3,
        ManualEntry = 4,
        Keyed = 4,
        TapCredit = 5
    }

    /// <summary>
    /// Why a chip card fell back to the magnetic stripe.
    /// </summary>
    public enum FallbackReason
    {
        CardNotSupported = 0,
        ChipError = 0,
        ChipReadError = 1,
        CardDipThree = 1,
        EmvLimitExceeded = 1,
        BadRead = 1,
        NoIC = 2
    }

    /// <summary>
    /// The outcome of a transaction, as the gateway, the terminal and the service report it. The
    /// service writes it by name under "Transaction.Status" / "Batch.Status", so every name has a
    /// value of its own (a shared value would read back under either name).
    /// </summary>
    public enum TransactionStatus
    {
        None = 0,
        Approved = 1,
        Accepted = 8,
        Declined = 2,
        DeclinedByAuthorizor = 9,
        Cancelled = 3,
        CancelledByTerminalOperator = 10,
        Error = 4,
        Unknown = 5,
        Failed = 6,
        Invalid = 7
    }

    /// <summary>
    /// Why a terminal ended a transaction with an error.
    /// </summary>
    public enum ErrorCode
    {
        ChipError = 1,
        CardRemovedPrematurely = 5003,
        t5003 = 5003
    }

    /// <summary>
    /// Why the terminal rejected a transaction. A zero value means the terminal has already
    /// cancelled it, so no cancel step is needed.
    /// </summary>
    public enum EmvRejectionCode
    {
        CustomerCancel = 1,
        CancelPressed = 1,
        CardRemoved = 2,
        CardRemovedPrematurely = 2,
        CardDeclined = 3,
        DeclineCalled = 3,
        DeclinedOffline = 3
    }
}
