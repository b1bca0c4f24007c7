using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CommonCL;
using CommonCL.Models;
using NorvaRen.Client;
using NorvaRen.VAN;

namespace BrimeVia
{
    /// <summary>
    /// Runs one client request: asks the gateway for the client application's profile and the
    /// merchant's account, sets the payment window up, starts the step the request asks for, and
    /// sends what the window collected to the gateway.
    /// </summary>
    public class CytaNixController : ICytaNixController
    {
        private const string VOID = "04";
        private const string CAPTURE = "03";
        private const string CREDIT_BY_REFERENCE = "06";
        private const string TERMINAL_DEVICE = "5";

        private readonly ICytaNixView _view;
        private readonly IEventLog _eventLog;
        private Request_v1 _request;
        private Response_v1 _pendingResponse;

        public CytaNixController(ICytaNixView view, IEventLog eventLog)
        {
            _view = view;
            _eventLog = eventLog;
        }

        /// <summary>
        /// Reads the client's request document and starts the matching step on the window; a
        /// document that is not a request is answered INVALID_RESPONSE.
        /// </summary>
        public void ProcessRequest(string requestXml)
        {
            try
            {
                _request = Request_v1.FromXml(requestXml);
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Unreadable request: " + ex.Message);
                _view.ShowResponse((int)ModuleResult.MODULE_RESULTS.INVALID_RESPONSE, null);
                return;
            }
            try
            {
                SetupView();
                Dispatch();
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("ProcessRequest: " + ex);
                _view.ShowResponse(ExceptionResult(ex), null);
            }
        }

        private void SetupView()
        {
            Request_v1.ApplicationType application = _request.Application ?? new Request_v1.ApplicationType();
            _view.LanguageID = application.LanguageID;
            _view.ClientID = application.ClientID;
            _view.ClientKey = application.ClientKey;
            _view.UI = _request.UI;
            _view.TerminalDebitConfiguration = _request.TerminalDebitConfiguration;

            // One round trip brings the application profile and the account of the request's
            // merchant.
            VanRequest_v1 query = new VanRequest_v1();
            query.ApplicationProfile = new VanRequest_v1.ApplicationProfileType() { Application = application };
            query.CytaNixModule = GlobalVariables._module;
            Request_v1.MerchantType merchant = Merchant();
            if (merchant != null)
            {
                query.AccountQuery = new Request_v1.AccountQueryType() { Merchant = merchant };
            }
            VanResponse_v1 answer = Van.ProcessRequest(query);
            _view.ApplicationProfile = answer.ApplicationProfileResponse;
            _view.AccountQuery = answer.Response.AccountQueryResponse;
        }

        private Request_v1.MerchantType Merchant()
        {
            if (_request.Payments != null && _request.Payments.Length > 0)
            {
                return _request.Payments[0].Merchant;
            }
            return _request.VaultOperation != null ? _request.VaultOperation.Merchant : null;
        }

        /// <summary>
        /// Several payments make a multi-payment; one payment opens the payment wizard, except a
        /// void, and a payment with a stored card, which go to the gateway at once (the stored card
        /// after the CVV prompt when the UI asks for it). Vault operations, signatures and terminal
        /// item lists open their own steps; anything else (queries, batches) is sent as it is. With
        /// an EMV terminal a void, a capture (03) and a batch go to the card-present service instead;
        /// with a terminal card device a void, a capture and a credit by reference (06) are first
        /// run on the terminal, and what it gives is sent to the gateway.
        /// </summary>
        private void Dispatch()
        {
            VanRequest_v1 van = _view.VanRequest;
            if (_request.Payments != null && _request.Payments.Length > 1)
            {
                Payment[] payments = _request.Payments.Select(p => new Payment() { ClientPaymentRequest = p }).ToArray();
                _view.CollectMultiPaymentData(payments);
            }
            else if (_request.Payments != null && _request.Payments.Length == 1)
            {
                Request_v1.PaymentType payment = _request.Payments[0];
                bool storedCard = payment.VaultStorage != null && payment.VaultStorage.Service == Request_v1.VaultStorageType.VaultServiceType.RETRIEVE;
                string type = payment.TransactionBase.TransactionType.PadLeft(2, '0');
                if (GlobalVariables.cardPresentEMVService != null && (type == VOID || type == CAPTURE))
                {
                    _view.TransactionType = type;
                    if (type == VOID)
                    {
                        _view.EMVVoid(payment);
                    }
                    else
                    {
                        _view.EMVCapture(payment);
                    }
                    Finish(new Response_v1 { PaymentResponses = (_view.PaymentsResponse ?? new List<Response_v1.PaymentResponseType>()).ToArray() });
                }
                else if (_view.DeviceID == TERMINAL_DEVICE && (type == VOID || type == CAPTURE || type == CREDIT_BY_REFERENCE))
                {
                    // The terminal takes up the earlier transaction (same transaction ID) by the
                    // device data the gateway keeps with it.
                    Response_v1 status = Send(new VanRequest_v1 { TransactionStatusQueries = new[] { new Request_v1.TransactionStatusQueryType { Merchant = payment.Merchant, TransactionID = payment.TransactionBase.TransactionID } } });
                    if (status == null)
                    {
                        return;
                    }
                    VanRequest_v1.CreditCardPaymentType sent = new VanRequest_v1.CreditCardPaymentType(payment);
                    sent.NetworkResponse = (status.TransactionStatusQueryResponses ?? new Response_v1.TransactionStatusQueryResponseType[0]).Select(q => q.TransactionResponse.AuxiliaryData).FirstOrDefault();
                    int result = type == VOID ? _view.TerminalVoid(ref sent) : type == CAPTURE ? _view.TerminalCapture(ref sent) : _view.TerminalCreditByReference(ref sent);
                    if (result != 0)
                    {
                        _view.ShowResponse((int)(result == 2 ? ModuleResult.MODULE_RESULTS.CANCELLED : ModuleResult.MODULE_RESULTS.EXCEPTION_OCCURRED), null);
                        return;
                    }
                    van.CreditCardPayments = new[] { sent };
                    SubmitRequest();
                }
                else if (type == VOID || storedCard)
                {
                    if (storedCard && _request.UI.SinglePayment.CVVPrompt)
                    {
                        _view.CollectCVV();
                    }
                    van.CreditCardPayments = new[] { new VanRequest_v1.CreditCardPaymentType(payment) { CVV = _view.Cvv } };
                    SubmitRequest();
                }
                else
                {
                    _view.CollectSinglePaymentData(payment);
                }
            }
            else if (_request.VaultOperation != null)
            {
                _view.CollectVaultData(_request.VaultOperation);
            }
            else if (_request.HealthcareSignature != null)
            {
                _view.CollectHealthcareSignature(_request.HealthcareSignature);
            }
            else if (_request.TerminalItemListDisplay != null)
            {
                _view.ShowTerminalItemList(_request.TerminalItemListDisplay);
            }
            else if (GlobalVariables.cardPresentEMVService != null && _request.Batch != null)
            {
                _view.EMVBatch(_request.Batch);
                Finish(new Response_v1 { BatchResponse = _view.EMVBatchResponse });
            }
            else
            {
                van.Batch = _request.Batch;
                van.TransactionStatusQueries = _request.TransactionStatusQueries;
                van.RecurringStatusQueries = _request.RecurringStatusQueries;
                van.VaultStatusQuery = _request.VaultStatusQuery;
                van.VaultAccount = _request.VaultAccount;
                van.AccountQuery = _request.AccountQuery;
                van.EMVReceiptQuery = _request.EMVReceiptQuery;
                van.Postback = _request.Postback;
                SubmitRequest();
            }
        }

        /// <summary>
        /// Sends the window's request to the gateway and returns the answer through the window.
        /// An approved card payment whose AVS or CVV result is "N" is first held for the window's
        /// void prompt (when the UI asks for post-authorization analysis); the next call then voids
        /// the payments the prompt left in AvsCvvVoidPayments and returns the held answer.
        /// </summary>
        public void SubmitRequest()
        {
            try
            {
                if (_pendingResponse != null)
                {
                    VoidAvsCvvFailures();
                    Finish(_pendingResponse);
                    return;
                }
                Response_v1 response = Send(_view.VanRequest);
                if (response == null)
                {
                    return;
                }
                Response_v1.PaymentResponseType[] failures = (response.PaymentResponses ?? new Response_v1.PaymentResponseType[0])
                    .Where(p => p.Response.ResponseIndicator == "A" && p.TransactionResponse.TransactionPaymentType == Response_v1.TransactionPaymentType.CREDITCARD
                        && (p.TransactionResponse.AVSResult == "N" || p.TransactionResponse.CVVResult == "N"))
                    .ToArray();
                if (failures.Length > 0 && _request.UI.SinglePayment.PostAuthorizationAnalysis)
                {
                    _pendingResponse = response;
                    _view.CollectAvsCvvVoid(failures);
                    return;
                }
                Finish(response);
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("SubmitRequest: " + ex);
                _view.ShowResponse(ExceptionResult(ex), null);
            }
        }

        /// <summary>
        /// Reverses a Canada PIN debit payment whose MAC the terminal did not accept: voids it at
        /// the gateway and returns the void's answer.
        /// </summary>
        public void SubmitMacReversal(Response_v1.PaymentResponseType response)
        {
            try
            {
                VanRequest_v1 reversal = new VanRequest_v1();
                reversal.CreditCardPayments = new[] { Void(response) };
                Response_v1 answer = Send(reversal);
                if (answer != null)
                {
                    _view.ShowResponse(0, answer);
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("SubmitMacReversal: " + ex);
                _view.ShowResponse(ExceptionResult(ex), null);
            }
        }

        /// <summary>
        /// Posts the request with the client application and the module named on it; a gateway
        /// that reports a server error is answered INVALID_RESPONSE and gives null.
        /// </summary>
        private Response_v1 Send(VanRequest_v1 van)
        {
            van.ApplicationProfile = new VanRequest_v1.ApplicationProfileType() { Application = _request.Application };
            van.CytaNixModule = GlobalVariables._module;
            VanResponse_v1 answer = Van.ProcessRequest(van);
            if (answer.ServerResponse.ResponseCode != 0 || answer.Response == null)
            {
                _eventLog.WriteEntry("Gateway error " + answer.ServerResponse.ResponseCode + ": " + answer.ServerResponse.ResponseMessage);
                _view.ShowResponse((int)ModuleResult.MODULE_RESULTS.INVALID_RESPONSE, null);
                return null;
            }
            return answer.Response;
        }

        private void VoidAvsCvvFailures()
        {
            foreach (Response_v1.PaymentResponseType failure in _view.AvsCvvVoidPayments ?? new Response_v1.PaymentResponseType[0])
            {
                VanRequest_v1 van = new VanRequest_v1();
                van.CreditCardPayments = new[] { Void(failure) };
                Response_v1 answer = Send(van);
                if (answer == null)
                {
                    return;
                }
                if (answer.PaymentResponses != null && answer.PaymentResponses.Length > 0 && answer.PaymentResponses[0].Response.ResponseIndicator == "A")
                {
                    failure.Response.ResponseMessage = "Transaction has been voided";
                }
            }
        }

        /// <summary>
        /// A void of an approved payment, for the merchant the window's request was sent for.
        /// </summary>
        private VanRequest_v1.CreditCardPaymentType Void(Response_v1.PaymentResponseType payment)
        {
            VanRequest_v1.CreditCardPaymentType sent = (_view.VanRequest.CreditCardPayments ?? new VanRequest_v1.CreditCardPaymentType[0])
                .FirstOrDefault(p => p.TransactionBase.TransactionID == payment.TransactionResponse.TransactionID);
            VanRequest_v1.CreditCardPaymentType voidPayment = new VanRequest_v1.CreditCardPaymentType();
            voidPayment.Merchant = sent != null ? sent.Merchant : Merchant();
            voidPayment.TransactionBase.TransactionID = payment.TransactionResponse.TransactionID;
            voidPayment.TransactionBase.TransactionType = VOID;
            voidPayment.TransactionBase.VANReference = payment.TransactionResponse.VANReference;
            voidPayment.TransactionBase.Amount = payment.TransactionResponse.Amount;
            return voidPayment;
        }

        /// <summary>
        /// Renders the receipts the gateway sent and returns the answer.
        /// </summary>
        private void Finish(Response_v1 response)
        {
            foreach (Response_v1.PaymentResponseType payment in response.PaymentResponses ?? new Response_v1.PaymentResponseType[0])
            {
                if (payment.Receipt != null)
                {
                    try
                    {
                        _view.PrintReceipt(payment.Receipt);
                    }
                    catch (Exception ex)
                    {
                        _eventLog.WriteEntry("Receipt " + payment.Receipt.ReceiptID + ": " + ex.Message);
                    }
                }
            }
            _view.ShowResponse(0, response);
        }

        /// <summary>
        /// A gateway that does not answer in time gives TIMEOUT; any other fault EXCEPTION_OCCURRED.
        /// </summary>
        private static int ExceptionResult(Exception ex)
        {
            WebException web = ex as WebException;
            return (int)(web != null && web.Status == WebExceptionStatus.Timeout
                ? ModuleResult.MODULE_RESULTS.TIMEOUT
                : ModuleResult.MODULE_RESULTS.EXCEPTION_OCCURRED);
        }
    }
}
