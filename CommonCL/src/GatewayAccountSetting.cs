namespace CommonCL
{
    /// <summary>
    /// A merchant account at the gateway, as kept in the settings.
    /// </summary>
    public class GatewayAccountSetting
    {
        /// <summary>
        /// The merchant ID.
        /// </summary>
        public string GatewayID { get; set; }

        /// <summary>
        /// The merchant key.
        /// </summary>
        public string GatewayKey { get; set; }

        /// <summary>
        /// True for the account quick transactions are made with.
        /// </summary>
        public bool IsDefault { get; set; }
    }
}
