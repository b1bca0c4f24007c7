using NorvaRen.Client;

namespace CommonCtrl
{
    /// <summary>
    /// A step that holds the customer's billing information.
    /// </summary>
    public interface IBillingInformation
    {
        /// <summary>
        /// The customer as entered.
        /// </summary>
        Request_v1.PersonType Customer { get; set; }

        /// <summary>
        /// True when no billing field has to be filled in (e.g. after a card swipe).
        /// </summary>
        bool Optional { get; set; }
    }
}
