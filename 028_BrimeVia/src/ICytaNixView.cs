using NorvaRen.Client;
using NorvaRen.VAN;
using CommonCL.Models;

namespace BrimeVia
{
    /// <summary>
    /// The payment window as its controller sees it: the data the controller sets it up with,
    /// the request it fills in, and the steps the controller starts and answers through.
    /// </summary>
    public interface ICytaNixView
    {
        Request_v1.UIType UI { set; }
        Request_v1.TerminalDebitConfigurationType TerminalDebitConfiguration { set; }
        VanResponse_v1.ApplicationProfileResposeType ApplicationProfile { set; }
        Response_v1.AccountQueryResponseType AccountQuery { set; }
        string LanguageID { get; set; }
        string ClientID { get; set; }
        string ClientKey { get; set; }

        /// <summary>
        /// The gateway request the window fills in and the controller sends.
        /// </summary>
        VanRequest_v1 VanRequest { get; }

        string Cvv { get; }
        Response_v1.PaymentResponseType[] AvsCvvVoidPayments { get; set; }

        void CollectSinglePaymentData(Request_v1.PaymentType payment);
        void CollectMultiPaymentData(Payment[] payments);
        void CollectVaultData(Request_v1.VaultOperationType vault);
        void CollectCVV();
        void CollectAvsCvvVoid(Response_v1.PaymentResponseType[] creditcardPaymentResponses);
        void CollectHealthcareSignature(Request_v1.HeathcareSignatureType healthcareSignature);
        void ShowTerminalItemList(Request_v1.TerminalItemListDisplayType terminalItemList);
        void PrintReceipt(Response_v1.ReceiptType receipt);

        /// <summary>
        /// With an EMV terminal: the void, the capture and the batch that go to the card-present
        /// service without a window (TransactionType set first), and their results.
        /// </summary>
        string TransactionType { get; set; }
        void EMVVoid(Request_v1.PaymentType request);
        void EMVCapture(Request_v1.PaymentType request);
        void EMVBatch(Request_v1.BatchType request);
        /// <summary>
        /// The card device in use (null without one); a terminal device ("5") voids, captures and
        /// credits by reference on the terminal, 0 giving the payment to send to the gateway.
        /// </summary>
        string DeviceID { get; }
        int TerminalVoid(ref VanRequest_v1.CreditCardPaymentType payment);
        int TerminalCapture(ref VanRequest_v1.CreditCardPaymentType payment);
        int TerminalCreditByReference(ref VanRequest_v1.CreditCardPaymentType payment);
        System.Collections.Generic.List<Response_v1.PaymentResponseType> PaymentsResponse { get; }
        Response_v1.BatchResponseType EMVBatchResponse { get; }

        /// <summary>
        /// Returns the result to the caller and closes the window.
        /// </summary>
        void ShowResponse(int responseCode, Response_v1 response);
        void LogMessage(string message);
    }
}
