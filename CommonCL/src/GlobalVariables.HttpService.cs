namespace CommonCL
{
    /// <summary>
    /// The shared state the local HTTP message service reports.
    /// </summary>
    public static partial class GlobalVariables
    {
        /// <summary>
        /// True when the settings name an EMV terminal module (payments then go through the terminal).
        /// </summary>
        public static bool IsEMV
        {
            get { return _settings != null && !string.IsNullOrEmpty(_settings.TerminalModuleName); }
        }
    }
}
