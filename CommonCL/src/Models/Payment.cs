using NorvaRen.Client;
using NorvaRen.VAN;

namespace CommonCL.Models
{
    /// <summary>
    /// One row of a multi-payment: the client's payment request and, once the row has been
    /// edited, the card or check payment to send to the gateway.
    /// </summary>
    public class Payment
    {
        /// <summary>
        /// Identifies the row while it is edited in its own window.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The payment as the client sent it.
        /// </summary>
        public Request_v1.PaymentType ClientPaymentRequest { get; set; }

        /// <summary>
        /// The card payment entered for the row; null until then.
        /// </summary>
        public VanRequest_v1.CreditCardPaymentType ServerCreditCardPaymentRequest { get; set; }

        /// <summary>
        /// The check payment entered for the row; null until then.
        /// </summary>
        public VanRequest_v1.VirtualCheckPaymentType ServerVirtualCheckPaymentRequest { get; set; }

        /// <summary>
        /// True when the row's payment data may be looked at but not changed.
        /// </summary>
        public bool IsReadOnly { get; set; }
    }
}
