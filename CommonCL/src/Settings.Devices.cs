namespace CommonCL
{
    /// <summary>
    /// The settings of the device plug-ins.
    /// </summary>
    public partial class Settings
    {
        /// <summary>
        /// True when the PIN pad terminal plug-in (device "5") posts to its processor's test host
        /// instead of the production host.
        /// </summary>
        public bool UseMonerisQAHost { get; set; }
    }
}
