// Stand-in for the payment gateway (the VAN): the rules it answers requests by.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using NorvaRen.Client;
using NorvaRen.VAN;

namespace Gateway
{
    /// <summary>
    /// Answers one request document at a time, keeping the approved transactions and stored
    /// accounts of this run in memory. Rules:
    /// - a payment without merchant ID and key gets indicator "X" (invalid merchant);
    /// - an amount whose cents are 13 (e.g. 10.13) is declined ("E"), any other is approved ("A");
    /// - void ("04", "16"), capture ("03", "13") and credit by reference ("06") need the
    ///   VANReference of an approved transaction of this run, else they are declined;
    /// - AVS result "N" for ZIP code 00000, "Y" for any other ZIP, blank without one; CVV result
    ///   "N" for CVV 000, "M" for any other, blank without one;
    /// - approved payments get a VAN reference, a six-digit auth code and a receipt;
    /// - the EMV receipt query finds them, else asks the same provider's card-present gateway
    ///   (App.config "CardPresent.GatewayUrl") for its transaction of that reference;
    /// - the application profile names the requesting application with the settings held for it
    ///   in App.config ("Profile.{ApplicationID}"), else "default_country=US"; module
    ///   registration succeeds and grants no feature;
    /// - a vault CREATE or Add stores under a new GUID (a reader's swipe as its track 2 card
    ///   number and expiry), the other services need a stored GUID;
    /// - a card payment keeps the device data it came with (ExternalDevice.Data) as its
    ///   AuxiliaryData, and is declined when the terminal's response code there (RC=) is empty or
    ///   50 and over; a transaction status query answers the last transaction of the run with its
    ///   transaction ID;
    /// - an account has one card terminal, whose processor store is "store" + merchant ID with
    ///   the merchant key as its API token.
    /// </summary>
    public class Processor
    {
        private readonly Dictionary<string, Response_v1.PaymentResponseType> _transactions = new Dictionary<string, Response_v1.PaymentResponseType>();
        private readonly Dictionary<string, string> _vault = new Dictionary<string, string>();
        private int _sequence;

        public VanResponse_v1 Process(VanRequest_v1 request)
        {
            VanResponse_v1 response = new VanResponse_v1();
            response.ServerResponse.ResponseMessage = "OK";
            string language = null;
            if (request.ApplicationProfile != null && request.ApplicationProfile.Application != null
                && !string.IsNullOrEmpty(request.ApplicationProfile.Application.ApplicationID))
            {
                language = request.ApplicationProfile.Application.LanguageID;
                response.ApplicationProfileResponse = new VanResponse_v1.ApplicationProfileResposeType()
                {
                    Application = request.ApplicationProfile.Application,
                    ApplicationName = request.ApplicationProfile.Application.ApplicationID,
                    Settings = ConfigurationManager.AppSettings["Profile." + request.ApplicationProfile.Application.ApplicationID] ?? "default_country=US"
                };
            }
            if (request.CytaNixRegistration != null)
            {
                response.CytaNixRegistrationRespose = new VanResponse_v1.CytaNixRegistrationResposeType()
                {
                    RegistrationResponseCode = 0,
                    CytaNixModuleFeeatures = new VanResponse_v1.CytaNixModuleFeeatureType[0]
                };
            }
            if (request.AccountQuery != null)
            {
                response.Response.AccountQueryResponse = AccountQuery(request.AccountQuery.Merchant);
            }
            List<Response_v1.PaymentResponseType> payments = new List<Response_v1.PaymentResponseType>();
            foreach (VanRequest_v1.CreditCardPaymentType card in request.CreditCardPayments ?? new VanRequest_v1.CreditCardPaymentType[0])
            {
                payments.Add(Payment(card, card.CardNumber, card.CVV, Response_v1.TransactionPaymentType.CREDITCARD, language));
            }
            foreach (VanRequest_v1.VirtualCheckPaymentType check in request.VirtualCheckPayments ?? new VanRequest_v1.VirtualCheckPaymentType[0])
            {
                Response_v1.PaymentResponseType payment = Payment(check, check.AccountNumber, null, Response_v1.TransactionPaymentType.VIRTUALCHECK, language);
                payment.TransactionResponse.ACHTransactionClass = check.ClassCode;
                payments.Add(payment);
            }
            if (payments.Count > 0)
            {
                response.Response.PaymentResponses = payments.ToArray();
            }
            if (request.VaultProcess != null && request.VaultProcess.VaultOperation != null)
            {
                response.Response.VaultResponse = Vault(request.VaultProcess);
            }
            if (request.TransactionStatusQueries != null)
            {
                response.Response.TransactionStatusQueryResponses = request.TransactionStatusQueries.Select(Status).ToArray();
            }
            if (request.EMVReceiptQuery != null)
            {
                response.Response.EMVReceiptQueryResponse = ReceiptQuery(request.EMVReceiptQuery.Merchant, request.EMVReceiptQuery.TransactionReference);
            }
            return response;
        }

        /// <summary>
        /// The last transaction of this run with the query's transaction ID.
        /// </summary>
        private Response_v1.TransactionStatusQueryResponseType Status(Request_v1.TransactionStatusQueryType query)
        {
            Response_v1.TransactionStatusQueryResponseType status = new Response_v1.TransactionStatusQueryResponseType();
            Response_v1.PaymentResponseType found = _transactions.Values.LastOrDefault(t => t.TransactionResponse.TransactionID == query.TransactionID);
            if (!ValidMerchant(query.Merchant))
            {
                Set(status.Response, "X", "INVALID MERCHANT", "000900");
            }
            else if (found == null)
            {
                Set(status.Response, "E", "TRANSACTION NOT FOUND", "000912");
            }
            else
            {
                status.Response = found.Response;
                status.TransactionResponse = found.TransactionResponse;
                status.Customer = found.Customer;
            }
            return status;
        }

        private Response_v1.AccountQueryResponseType AccountQuery(Request_v1.MerchantType merchant)
        {
            Response_v1.AccountQueryResponseType account = new Response_v1.AccountQueryResponseType();
            if (!ValidMerchant(merchant))
            {
                Set(account.Response, "X", "INVALID MERCHANT", "000900");
                return account;
            }
            Set(account.Response, "A", "ACCOUNT FOUND", "000000");
            account.Merchant = merchant;
            account.Active = true;
            account.Services = new[] { "BANKCARD", "VIRTUALCHECK" };
            account.Company = new Request_v1.CompanyType() { Name = "Merchant " + merchant.MerchantID, Address = new Request_v1.AddressType() };
            account.CreditCardTerminalConfigurations = new[] { new Response_v1.GatewayTerminalConfiguration() { TerminalNumber = "1", Settings = "store_id=store" + merchant.MerchantID + ";api_token=" + merchant.MerchantKey } };
            return account;
        }

        private Response_v1.PaymentResponseType Payment(Request_v1.PaymentType payment, string account, string cvv, Response_v1.TransactionPaymentType kind, string language)
        {
            Response_v1.PaymentResponseType result = new Response_v1.PaymentResponseType();
            Request_v1.TransactionBaseType tb = payment.TransactionBase ?? new Request_v1.TransactionBaseType();
            string type = (tb.TransactionType ?? "").PadLeft(2, '0');
            result.Customer = payment.Customer;
            result.TransactionResponse.TransactionID = tb.TransactionID;
            result.TransactionResponse.Reference1 = tb.Reference1;
            result.TransactionResponse.Amount = tb.Amount;
            result.TransactionResponse.TransactionPaymentType = kind;
            result.TransactionResponse.TransactionDate = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            VanRequest_v1.CreditCardPaymentType card = payment as VanRequest_v1.CreditCardPaymentType;
            result.TransactionResponse.AuxiliaryData = card != null && card.ExternalDevice != null ? card.ExternalDevice.Data : null;
            Match deviceResult = Regex.Match(result.TransactionResponse.AuxiliaryData ?? "", @"(?:^|,)RC=(\d*)");
            if (payment.Level2 != null)
            {
                result.TransactionResponse.TaxAmount = payment.Level2.TaxAmount;
                result.TransactionResponse.CustomerNumber = payment.Level2.CustomerNumber;
            }
            Response_v1.PaymentResponseType original = null;
            if (tb.VANReference != null)
            {
                _transactions.TryGetValue(tb.VANReference, out original);
            }
            if (original != null)
            {
                account = account ?? original.TransactionResponse.Last4;
            }
            if (!string.IsNullOrEmpty(account))
            {
                result.TransactionResponse.Last4 = account.Length > 4 ? account.Substring(account.Length - 4) : account;
                result.TransactionResponse.PaymentTypeID = kind == Response_v1.TransactionPaymentType.CREDITCARD ? account.Substring(0, 1) : "C";
                result.TransactionResponse.PaymentDescription = "XXXXXXXXXXXX" + result.TransactionResponse.Last4;
            }
            if (!ValidMerchant(payment.Merchant))
            {
                Set(result.Response, "X", "INVALID MERCHANT", "000900");
                return result;
            }
            bool byReference = type == "04" || type == "16" || type == "03" || type == "13" || type == "06";
            if (byReference && original == null)
            {
                Set(result.Response, "E", "INVALID REFERENCE", "000910");
                return result;
            }
            if (Math.Round(tb.Amount * 100) % 100 == 13 || (deviceResult.Success && (deviceResult.Groups[1].Value.Length == 0 || int.Parse(deviceResult.Groups[1].Value) >= 50)))
            {
                Set(result.Response, "E", "DECLINED", "000051");
                return result;
            }
            string zip = payment.Customer != null && payment.Customer.Address != null ? payment.Customer.Address.ZipCode : null;
            result.TransactionResponse.AVSResult = string.IsNullOrEmpty(zip) ? "" : (zip == "00000" ? "N" : "Y");
            result.TransactionResponse.CVVResult = string.IsNullOrEmpty(cvv) ? "" : (cvv == "000" ? "N" : "M");
            _sequence++;
            string authCode = (100000 + (_sequence * 7919) % 900000).ToString();
            result.TransactionResponse.AuthCode = type == "05" || type == "15" ? tb.AuthCode : authCode;
            result.TransactionResponse.VANReference = "V" + DateTime.Now.ToString("yyMMdd") + _sequence.ToString("D6");
            result.TransactionResponse.EntryMode = "K";
            Set(result.Response, "A", "APPROVED " + result.TransactionResponse.AuthCode, result.TransactionResponse.AuthCode);
            if (payment.VaultStorage != null && payment.VaultStorage.Service == Request_v1.VaultStorageType.VaultServiceType.CREATE && !string.IsNullOrEmpty(account))
            {
                result.VaultResponse = Store(Guid.NewGuid().ToString("N"), account + "|");
            }
            result.Receipt = new Response_v1.ReceiptType()
            {
                ReceiptID = result.TransactionResponse.VANReference,
                ReceiptTypeID = "Standard",
                Language = language,
                ReceiptData = new[]
                {
                    Pair("MerchantName", "Merchant " + payment.Merchant.MerchantID),
                    Pair("TransactionType", type),
                    Pair("Amount", tb.Amount.ToString("F2", CultureInfo.InvariantCulture)),
                    Pair("Account", result.TransactionResponse.PaymentDescription),
                    Pair("AuthCode", result.TransactionResponse.AuthCode),
                    Pair("VANReference", result.TransactionResponse.VANReference),
                    Pair("TransactionDate", result.TransactionResponse.TransactionDate),
                    Pair("Result", result.Response.ResponseMessage)
                }
            };
            _transactions[result.TransactionResponse.VANReference] = result;
            return result;
        }

        private Response_v1.VaultResponseType Vault(VanRequest_v1.VaultProcessType process)
        {
            Request_v1.VaultStorageType storage = process.VaultOperation.VaultStorage ?? new Request_v1.VaultStorageType();
            if (!ValidMerchant(process.VaultOperation.Merchant))
            {
                Response_v1.VaultResponseType invalid = new Response_v1.VaultResponseType() { Response = new Response_v1.ResponseType() };
                Set(invalid.Response, "X", "INVALID MERCHANT", "000900");
                return invalid;
            }
            string guid = storage.GUID;
            if (storage.Service == Request_v1.VaultStorageType.VaultServiceType.CREATE || storage.Service == Request_v1.VaultStorageType.VaultServiceType.Add)
            {
                guid = Guid.NewGuid().ToString("N");
            }
            else if (guid == null || !_vault.ContainsKey(guid))
            {
                Response_v1.VaultResponseType missing = new Response_v1.VaultResponseType() { Response = new Response_v1.ResponseType(), GUID = guid };
                Set(missing.Response, "E", "GUID NOT FOUND", "000911");
                return missing;
            }
            if (storage.Service == Request_v1.VaultStorageType.VaultServiceType.DELETE)
            {
                _vault.Remove(guid);
                Response_v1.VaultResponseType deleted = new Response_v1.VaultResponseType() { Response = new Response_v1.ResponseType(), GUID = guid };
                Set(deleted.Response, "A", "DELETED", "000000");
                return deleted;
            }
            // A reader's swipe (EncryptedData) is kept as "account|MMYY" from its track 2.
            Match track = Regex.Match(process.EncryptedData ?? "", @";(\d+)=(\d\d)(\d\d)");
            string swiped = track.Success ? track.Groups[1].Value + "|" + track.Groups[3].Value + track.Groups[2].Value : process.EncryptedData;
            string data = storage.Service == Request_v1.VaultStorageType.VaultServiceType.RETRIEVE ? _vault[guid] : (process.Data ?? swiped ?? "");
            return Store(guid, data);
        }

        /// <summary>
        /// Keeps "account|expiry" (card) or "routing|account|type" (check) under the GUID.
        /// </summary>
        private Response_v1.VaultResponseType Store(string guid, string data)
        {
            _vault[guid] = data;
            string[] parts = data.Split('|');
            bool check = parts.Length > 2;
            string account = check ? parts[1] : parts[0];
            Response_v1.VaultResponseType vault = new Response_v1.VaultResponseType() { Response = new Response_v1.ResponseType(), GUID = guid };
            vault.Last4 = account.Length > 4 ? account.Substring(account.Length - 4) : account;
            vault.PaymentDescription = "XXXXXXXXXXXX" + vault.Last4;
            vault.PaymentTypeID = check ? "C" : (account.Length > 0 ? account.Substring(0, 1) : "");
            vault.ExpirationDate = check ? "" : (parts.Length > 1 ? parts[1] : "");
            Set(vault.Response, "A", "SUCCESS", "000000");
            return vault;
        }

        private Response_v1.EMVReceiptQueryResponseType ReceiptQuery(Request_v1.MerchantType merchant, string reference)
        {
            Response_v1.EMVReceiptQueryResponseType answer = new Response_v1.EMVReceiptQueryResponseType();
            Response_v1.PaymentResponseType payment;
            Response_v1.EMVReceiptData cardPresent = null;
            if (reference == null || !_transactions.TryGetValue(reference, out payment) && (cardPresent = CardPresentReceipt(merchant, reference)) == null)
            {
                Set(answer.Response, "E", "NO RECEIPT", "000912");
                return answer;
            }
            Set(answer.Response, "A", "RECEIPT FOUND", "000000");
            answer.EMVReceipts = new[]
            {
                cardPresent ?? new Response_v1.EMVReceiptData()
                {
                    TransactionDateTime = DateTime.Parse(payment.TransactionResponse.TransactionDate, CultureInfo.InvariantCulture),
                    TransactionResult = payment.Response.ResponseMessage,
                    TransactionID = payment.TransactionResponse.TransactionID,
                    VANReference = reference,
                    CardNumber = payment.TransactionResponse.PaymentDescription,
                    AuthCode = payment.TransactionResponse.AuthCode,
                    TotalAmount = payment.TransactionResponse.Amount
                }
            };
            return answer;
        }

        /// <summary>
        /// The receipt of a transaction of the card-present gateway: its answer to the sale and the
        /// EMV tags the terminal sent (AID 4F or 84, preferred name 9F12 or label 50, TVR 95, TSI 9B).
        /// Null when the card-present gateway has no such transaction of the merchant.
        /// </summary>
        private static Response_v1.EMVReceiptData CardPresentReceipt(Request_v1.MerchantType merchant, string reference)
        {
            NameValueCollection query = new NameValueCollection()
            {
                { "Operation", "ReceiptQuery" },
                { "MerchantID", merchant.MerchantID },
                { "MerchantKey", merchant.MerchantKey },
                { "Transaction.Reference", reference }
            };
            NameValueCollection found;
            using (WebClient client = new WebClient())
            {
                found = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(client.UploadValues(ConfigurationManager.AppSettings["CardPresent.GatewayUrl"], query)));
            }
            if (found["Transaction.Status"] != "Approved")
            {
                return null;
            }
            return new Response_v1.EMVReceiptData()
            {
                MerchantName = "Merchant " + merchant.MerchantID,
                TransactionDateTime = DateTime.Parse(found["Transaction.DateTime"], CultureInfo.InvariantCulture),
                TransactionResult = found["Transaction.Message"],
                VANReference = reference,
                CardNumber = "XXXXXXXXXXXX" + found["Transaction.CardLast4"],
                CardType = found["Transaction.CardType"],
                AuthCode = found["Transaction.Code"],
                TotalAmount = double.Parse(found["Transaction.Amount"], CultureInfo.InvariantCulture),
                AID = found["EMV.Tag.4F"] ?? found["EMV.Tag.84"],
                APN = found["EMV.Tag.9F12"] ?? found["EMV.Tag.50"],
                TVR = found["EMV.Tag.95"],
                TSI = found["EMV.Tag.9B"]
            };
        }

        private static bool ValidMerchant(Request_v1.MerchantType merchant)
        {
            return merchant != null && !string.IsNullOrEmpty(merchant.MerchantID) && !string.IsNullOrEmpty(merchant.MerchantKey);
        }

        private static void Set(Response_v1.ResponseType response, string indicator, string message, string code)
        {
            response.ResponseIndicator = indicator;
            response.ResponseMessage = message;
            response.ResponseCode = code;
        }

        private static Response_v1.NameValueType Pair(string name, string value)
        {
            return new Response_v1.NameValueType() { Name = name, Value = value };
        }
    }
}
