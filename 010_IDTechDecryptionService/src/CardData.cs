namespace IDTechDecryptionService
{
    /// <summary>
    /// The decryption service's answer: the card data read from the device's encrypted data.
    /// </summary>
    public class CardData
    {
        /// <summary>
        /// The decrypted tracks and what was read from them.
        /// </summary>
        public SwipeData SwipeData { get; set; }
    }
}
