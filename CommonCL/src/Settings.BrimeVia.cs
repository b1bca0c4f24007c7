namespace CommonCL
{
    /// <summary>
    /// The settings the desktop module's main window and payment window read and write.
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// The folder of the log files; the main window puts a default in when none is set.
        /// </summary>
        public string LogDirectory { get; set; }

        /// <summary>
        /// The card-present log level by name (TORDALOR.CardPresent.Logging.LogLevel); "None"
        /// also keeps old log files.
        /// </summary>
        public string LogLevel { get; set; }

        /// <summary>
        /// True once the user asked not to see the welcome screen again.
        /// </summary>
        public bool DoNotDisplayFenrerixWelcomeScreen { get; set; }

        /// <summary>
        /// True while semi-integrated terminal transactions wait for a batch close.
        /// </summary>
        public bool OpenSemiIntegratedTransactions { get; set; }

        /// <summary>
        /// Whether EMV receipts are shown for printing after each terminal payment; null when
        /// never set.
        /// </summary>
        public bool? AutomaticallyPrintEMVReceipt { get; set; }

        /// <summary>
        /// The merchant's gateway accounts: a GatewayAccountSetting[] document (Serializer).
        /// </summary>
        public string GatewayAccounts { get; set; }
    }
}
