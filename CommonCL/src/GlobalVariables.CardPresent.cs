using TORDALOR.CardPresent.API;

namespace CommonCL
{
    /// <summary>
    /// The card-present (terminal) state shared by the module.
    /// </summary>
    public static partial class GlobalVariables
    {
        /// <summary>
        /// The card-present service once it has started; null without a terminal.
        /// </summary>
        public static CardPresentService cardPresentEMVService;

        /// <summary>
        /// The gateway credentials the terminal transactions are sent with.
        /// </summary>
        public static string ClientID;
        public static string ClientKey;
        public static string MerchantID;
        public static string MerchantKey;

        /// <summary>
        /// True when the terminal is semi-integrated (it keeps its own open transactions).
        /// </summary>
        public static bool SemiIntegrated;
    }
}
