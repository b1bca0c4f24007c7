// Stand-in for the card processor's gateway host: the rules it answers by (see Program.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Moneris
{
    /// <summary>
    /// Answers one request at a time, keeping the transactions and vaulted cards of this run
    /// per store. Rules:
    /// - a request without store id or API token is refused (HTTP 401);
    /// - key exchange succeeds for any store;
    /// - purchase, pre-authorization and independent refund are approved when the amount's cents are
    ///   00 to 49 (response code 000 to 049, ISO 00, a six-digit auth code) and declined for 50 to 99
    ///   (response code 050 to 099, ISO code the cents);
    /// - a correction voids an approved, not yet voided purchase or completion for its whole amount; a
    ///   completion takes up to the amount of an approved pre-authorization, once; a refund takes up
    ///   to what is left of an approved purchase or completion; otherwise response code 477;
    /// - tokenizing stores the card of a transaction of this run and gives a data key; a lookup by
    ///   data key gives the card number and expiry (YYMM).
    /// </summary>
    public class GatewayHost
    {
        private class Txn
        {
            public string OrderId;
            public string TxnNumber;
            public string TransType;
            public decimal Amount;
            public decimal Used;
            public bool Voided;
            public bool Approved;
            public string Pan;
            public string ExpDate;
            public string CardType;
            public string AccountType;
        }

        private readonly Dictionary<string, Txn> _transactions = new Dictionary<string, Txn>();
        private readonly Dictionary<string, Txn> _vault = new Dictionary<string, Txn>();
        private int _sequence;

        /// <summary>The answer document to a request document.</summary>
        public XElement Answer(XElement request)
        {
            string store = (string)request.Element("store_id");
            if (string.IsNullOrEmpty(store) || string.IsNullOrEmpty((string)request.Element("api_token")))
            {
                throw new UnauthorizedAccessException();
            }
            XElement txn = request.Elements().Last();
            lock (this)
            {
                switch (txn.Name.LocalName)
                {
                    case "key_exchange":
                        return Receipt(("ResponseCode", "000"), ("Message", "KEYS EXCHANGED"));
                    case "purchase":
                        return New(store, txn, "00");
                    case "preauth":
                        return New(store, txn, "01");
                    case "ind_refund":
                        return New(store, txn, "04");
                    case "purchase_correction":
                        return FollowUp(store, txn, "11", o => o.Approved && !o.Voided && (o.TransType == "00" || o.TransType == "02") && o.Used == 0, o => o.Amount);
                    case "completion":
                        return FollowUp(store, txn, "02", o => o.Approved && o.TransType == "01" && o.Used == 0, o => Amount(txn) <= o.Amount ? Amount(txn) : -1);
                    case "refund":
                        return FollowUp(store, txn, "04", o => o.Approved && !o.Voided && (o.TransType == "00" || o.TransType == "02"), o => Amount(txn) <= o.Amount - o.Used ? Amount(txn) : -1);
                    case "res_tokenize_cc":
                        Txn paid;
                        if (!_transactions.TryGetValue(store + "/" + (string)txn.Element("txn_number"), out paid) || paid.OrderId != (string)txn.Element("order_id"))
                        {
                            return Receipt(("ResponseCode", "477"), ("Message", "TRANSACTION NOT FOUND"), ("DataKey", "null"));
                        }
                        string dataKey = "DK" + Guid.NewGuid().ToString("N").Substring(0, 23);
                        _vault[store + "/" + dataKey] = paid;
                        return Receipt(("ResponseCode", "001"), ("Message", "SUCCESSFULLY REGISTERED CC DETAILS"), ("DataKey", dataKey));
                    case "res_lookup_full":
                        Txn card;
                        if (!_vault.TryGetValue(store + "/" + (string)txn.Element("data_key"), out card))
                        {
                            return Receipt(("ResponseCode", "983"), ("Message", "DATA KEY NOT FOUND"));
                        }
                        return Receipt(("ResponseCode", "001"), ("Message", "SUCCESSFULLY LOCATED"), ("Pan", card.Pan), ("ExpDate", card.ExpDate));
                    default:
                        throw new ArgumentException("Unknown transaction " + txn.Name.LocalName);
                }
            }
        }

        /// <summary>A card-present transaction: approved or declined by the amount's cents.</summary>
        private XElement New(string store, XElement txn, string transType)
        {
            Txn t = new Txn
            {
                OrderId = (string)txn.Element("order_id"),
                TxnNumber = (++_sequence).ToString("D6") + "-0_1",
                TransType = transType,
                Amount = Amount(txn),
                Pan = (string)txn.Element("pan"),
                ExpDate = (string)txn.Element("expdate"),
                CardType = (string)txn.Element("card_type"),
                AccountType = (string)txn.Element("account_type")
            };
            return Result(store, t, t.Amount, null);
        }

        /// <summary>A transaction on an earlier one of the store: allowed when the rule holds and the amount fits.</summary>
        private XElement FollowUp(string store, XElement txn, string transType, Func<Txn, bool> allowed, Func<Txn, decimal> amount)
        {
            Txn original;
            if (!_transactions.TryGetValue(store + "/" + (string)txn.Element("txn_number"), out original)
                || original.OrderId != (string)txn.Element("order_id") || !allowed(original) || amount(original) < 0)
            {
                return Receipt(("ResponseCode", "477"), ("IsoCode", "12"), ("Message", "INVALID ORIGINAL TRANSACTION"),
                    ("OrderId", (string)txn.Element("order_id")), ("TransType", transType), ("Amount", (string)txn.Element("amount")));
            }
            Txn t = new Txn
            {
                OrderId = original.OrderId,
                TxnNumber = (++_sequence).ToString("D6") + "-0_1",
                TransType = transType,
                Amount = amount(original),
                Pan = original.Pan,
                ExpDate = original.ExpDate,
                CardType = original.CardType,
                AccountType = original.AccountType
            };
            return Result(store, t, Amount(txn), original);
        }

        /// <summary>Approves or declines by the cents of centsOf; the transaction is kept, and an approval marks the original.</summary>
        private XElement Result(string store, Txn t, decimal centsOf, Txn original)
        {
            int cents = (int)(Math.Abs(centsOf) * 100 % 100);
            bool approved = cents <= 49;
            t.Approved = approved;
            _transactions[store + "/" + t.TxnNumber] = t;
            if (approved)
            {
                if (original != null)
                {
                    original.Voided |= t.TransType == "11";
                    original.Used += t.TransType == "11" ? original.Amount : t.Amount;
                }
            }
            DateTime now = DateTime.Now;
            return Receipt(
                ("OrderId", t.OrderId),
                ("TransactionNo", t.TxnNumber),
                ("RefNum", "66" + _sequence.ToString("D16")),
                ("ResponseCode", cents.ToString("D3")),
                ("IsoCode", approved ? "00" : cents.ToString("D2")),
                ("AuthCode", approved ? (_sequence * 7919 % 1000000).ToString("D6") : ""),
                ("Message", approved ? "APPROVED" : "DECLINED"),
                ("TransDate", now.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)),
                ("TransTime", now.ToString("HH:mm:ss", CultureInfo.InvariantCulture)),
                ("Amount", t.Amount.ToString("0.00", CultureInfo.InvariantCulture)),
                ("TransType", t.TransType),
                ("CardType", t.CardType),
                ("AccountType", t.AccountType),
                ("Last4", t.Pan != null && t.Pan.Length >= 4 ? t.Pan.Substring(t.Pan.Length - 4) : t.Pan));
        }

        private static decimal Amount(XElement txn)
        {
            return decimal.Parse((string)txn.Element("amount") ?? "0", CultureInfo.InvariantCulture);
        }

        private static XElement Receipt(params (string Name, string Value)[] fields)
        {
            return new XElement("response", new XElement("receipt", fields.Select(f => new XElement(f.Name, f.Value ?? "null"))));
        }
    }
}
