namespace CommonCtrl
{
    /// <summary>
    /// A step that holds the total amount of the payment.
    /// </summary>
    public interface ITotalAmount
    {
        /// <summary>
        /// The total amount as shown, e.g. "12.30".
        /// </summary>
        string TotalAmount { get; }
    }
}
