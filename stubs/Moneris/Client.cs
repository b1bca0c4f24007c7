// Stand-in for the card processor's .NET gateway API (namespace Moneris) as 016_Moneris320CL calls
// it: a transaction is posted with the store's credentials to the gateway host, and the receipt is
// read from the answer. The host names the code uses are led to the address of the setting
// ProcessorGatewayUrl (the program's App.config, or GatewayAddress.Url), where the gateway stand-in
// (this assembly run as a program) answers.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Moneris
{
    /// <summary>Where the gateway's host names lead on this machine.</summary>
    public static class GatewayAddress
    {
        /// <summary>Address of the gateway stand-in, e.g. http://127.0.0.1:18530/.</summary>
        public static string Url { get; set; } = ConfigurationManager.AppSettings["ProcessorGatewayUrl"];
    }

    /// <summary>A request to the gateway: its type and its fields.</summary>
    public abstract class Transaction
    {
        private readonly string _type;

        /// <summary>The fields sent, in order.</summary>
        internal readonly List<KeyValuePair<string, string>> Fields = new List<KeyValuePair<string, string>>();

        /// <summary>A transaction of the given type.</summary>
        protected Transaction(string type)
        {
            _type = type;
        }

        /// <summary>Adds a field (left out when null).</summary>
        protected void Set(string name, string value)
        {
            if (value != null)
            {
                Fields.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        /// <summary>The request document.</summary>
        internal XElement ToXml(string storeId, string apiToken)
        {
            return new XElement("request",
                new XElement("store_id", storeId),
                new XElement("api_token", apiToken),
                new XElement(_type, Fields.Select(f => new XElement(f.Key, f.Value))));
        }
    }

    /// <summary>Stores the card of an earlier transaction in the vault and returns its data key.</summary>
    public class ResTokenizeCC : Transaction
    {
        /// <summary>The card used by the transaction txnNumber of order orderId.</summary>
        public ResTokenizeCC(string orderId, string txnNumber) : base("res_tokenize_cc")
        {
            Set("order_id", orderId);
            Set("txn_number", txnNumber);
        }
    }

    /// <summary>Reads a vaulted card in full (number and expiry) by its data key.</summary>
    public class ResLookupFull : Transaction
    {
        /// <summary>The vault entry dataKey.</summary>
        public ResLookupFull(string dataKey) : base("res_lookup_full")
        {
            Set("data_key", dataKey);
        }
    }

    /// <summary>A transaction of the terminal's own (purchase, refund, key exchange...).</summary>
    internal class TerminalTransaction : Transaction
    {
        public TerminalTransaction(string type, params string[] namesAndValues) : base(type)
        {
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                Set(namesAndValues[i], namesAndValues[i + 1]);
            }
        }
    }

    /// <summary>Posts a transaction for a store to the gateway host.</summary>
    public class HttpsPostRequest
    {
        private readonly string _host;
        private readonly string _storeId;
        private readonly string _apiToken;
        private readonly Transaction _transaction;

        /// <summary>A request of the store (storeId, apiToken) to host.</summary>
        public HttpsPostRequest(string host, string storeId, string apiToken, Transaction transaction)
        {
            _host = host;
            _storeId = storeId;
            _apiToken = apiToken;
            _transaction = transaction;
        }

        /// <summary>
        /// Sends the request and returns the gateway's receipt. Throws when no host is set, the
        /// gateway cannot be reached, or it refuses the request (a WebException with its status).
        /// </summary>
        public Receipt GetReceipt()
        {
            if (string.IsNullOrEmpty(_host))
            {
                throw new InvalidOperationException("No gateway host set");
            }
            if (string.IsNullOrEmpty(GatewayAddress.Url))
            {
                throw new InvalidOperationException("No address for gateway host " + _host + " (setting ProcessorGatewayUrl)");
            }
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                client.Headers["X-Gateway-Host"] = _host;
                string answer = client.UploadString(GatewayAddress.Url, _transaction.ToXml(_storeId, _apiToken).ToString());
                return new Receipt(XElement.Parse(answer).Element("receipt"));
            }
        }
    }

    /// <summary>The gateway's answer: named fields, null when absent.</summary>
    public class Receipt
    {
        private readonly XElement _receipt;

        internal Receipt(XElement receipt)
        {
            _receipt = receipt ?? new XElement("receipt");
        }

        /// <summary>The field name, or null.</summary>
        internal string Get(string name)
        {
            XElement field = _receipt.Element(name);
            return field == null || field.Value == "null" ? null : field.Value;
        }

        /// <summary>Vault data key given by ResTokenizeCC.</summary>
        public string GetDataKey()
        {
            return Get("DataKey");
        }

        /// <summary>Full card number read by ResLookupFull.</summary>
        public string GetResDataPan()
        {
            return Get("Pan");
        }

        /// <summary>Card expiry (YYMM) read by ResLookupFull.</summary>
        public string GetResDataExpdate()
        {
            return Get("ExpDate");
        }
    }
}
