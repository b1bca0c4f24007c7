namespace CommonCL
{
    /// <summary>
    /// The kind of payment chosen in the wizard's first step.
    /// </summary>
    public enum PAYMENT_TYPE
    {
        CREDIT_CARD,
        VIRTUAL_CHECK,
        CHECK_21,
        ACH_CHECK_21
    }
}
