namespace CommonCL
{
    /// <summary>
    /// The settings the payment controls read and write.
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// The name of the EMV terminal module in use; empty when none is chosen.
        /// </summary>
        public string TerminalModuleName { get; set; } = string.Empty;

        /// <summary>
        /// Whether the check device starts scanning by itself; null when never set.
        /// </summary>
        public bool? AutomaticallyStartCheckDevice { get; set; }
    }
}
