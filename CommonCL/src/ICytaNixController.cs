using NorvaRen.Client;

namespace CommonCL
{
    /// <summary>
    /// Sends what the payment wizard collected to the gateway and hands the response back to
    /// the view.
    /// </summary>
    public interface ICytaNixController
    {
        /// <summary>
        /// Sends the view's request.
        /// </summary>
        void SubmitRequest();

        /// <summary>
        /// Sends the reversal of a debit payment whose MAC the terminal did not accept.
        /// </summary>
        void SubmitMacReversal(Response_v1.PaymentResponseType response);
    }
}
