namespace CommonCtrl
{
    /// <summary>
    /// A wizard step or field that checks its input and shows its own errors.
    /// </summary>
    public interface ISupportsValidation
    {
        /// <summary>
        /// True when the input is valid; otherwise the errors are shown.
        /// </summary>
        bool IsValid();
    }
}
