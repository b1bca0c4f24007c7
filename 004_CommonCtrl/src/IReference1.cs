namespace CommonCtrl
{
    /// <summary>
    /// A step that holds the payment's first reference (the order number).
    /// </summary>
    public interface IReference1
    {
        /// <summary>
        /// The reference as entered.
        /// </summary>
        string Reference1 { get; }
    }
}
