namespace CommonCtrl
{
    /// <summary>
    /// A wizard step or field that can put the input focus on its first field.
    /// </summary>
    public interface IFocusControl
    {
        /// <summary>
        /// Focuses the first field to fill in.
        /// </summary>
        void SetFormFieldFocus();
    }
}
