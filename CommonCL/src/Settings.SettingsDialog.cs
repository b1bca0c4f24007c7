namespace CommonCL
{
    /// <summary>
    /// The settings the settings dialog (its EMV device and HTTP messaging pages) reads and writes.
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// The connection of the EMV terminal the device settings window sets, as "address:port";
        /// empty when none is set.
        /// </summary>
        public string DeviceSettings { get; set; } = string.Empty;

        /// <summary>
        /// True once the device settings were changed; the terminal takes them at the next start.
        /// </summary>
        public bool? DeviceSettingsUpdated { get; set; }

        /// <summary>
        /// True when other programs may post requests to the module's local HTTPS service.
        /// </summary>
        public bool AllowHttp { get; set; }

        /// <summary>
        /// The port of the local HTTPS service; 0 when none is set.
        /// </summary>
        public int HttpPort { get; set; }
    }
}
