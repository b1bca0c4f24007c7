namespace CommonCL
{
    /// <summary>
    /// The payment operations the wizard collects; each value is the numeric transaction-type
    /// code of the request (TransactionBase.TransactionType "01" is SALE).
    /// </summary>
    public enum PAYMENT_OPERATIONS
    {
        SALE = 1,
        AUTHORIZATION = 2,
        CAPTURE = 3,
        FORCE = 5,
        CREDIT_BY_REFERENCE = 6,
        CREDIT = 7
    }
}
