namespace CommonCtrl
{
    /// <summary>
    /// The kinds of payment the payment-type step offers.
    /// </summary>
    public enum PAYMENT_TYPE
    {
        CREDIT_CARD,
        VIRTUAL_CHECK,
        CHECK_21,
        /// <summary>
        /// The same choice as <see cref="CHECK_21"/> (the check button): an ACH payment from a
        /// scanned check.
        /// </summary>
        ACH_CHECK_21 = CHECK_21
    }
}
