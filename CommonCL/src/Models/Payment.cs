using System;
using NorvaRen.Client;
using NorvaRen.VAN;

namespace CommonCL.Models
{
    /// <summary>
    /// One payment of a multi-payment request: the client's payment and, once entered, the
    /// card or check payment to send.
    /// </summary>
    public class Payment
    {
        /// <summary>
        /// Identifies the payment within its request.
        /// </summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// The payment as the client sent it.
        /// </summary>
        public Request_v1.PaymentType ClientPaymentRequest { get; set; }

        /// <summary>
        /// The card payment entered for it, or null.
        /// </summary>
        public VanRequest_v1.CreditCardPaymentType ServerCreditCardPaymentRequest { get; set; }

        /// <summary>
        /// The check payment entered for it, or null.
        /// </summary>
        public VanRequest_v1.VirtualCheckPaymentType ServerVirtualCheckPaymentRequest { get; set; }

        /// <summary>
        /// True when the payment may be looked at but not changed.
        /// </summary>
        public bool IsReadOnly { get; set; }
    }
}
