// Stand-in for the card-present gateway server: its rules, kept in memory for the life of the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace CardPresentGateway
{
    /// <summary>
    /// Answers one request (the form fields the card-present service posts, "Operation" naming it).
    /// Rules:
    /// <list type="bullet">
    /// <item>Every request needs the merchant's MerchantID and MerchantKey, else Failed "Invalid credentials" (as the payment gateway stand-in).</item>
    /// <item>Sale, PreAuthorization, Refund, Force: the amount must be above zero and a card must be found
    /// (Transaction.CardNumber + CardExpirationDate, EMV tag 57, tags 5A + 5F24, or track 1/2 text in
    /// Transaction.TrackData / EncryptedSwipeData), else Invalid. Force also needs Transaction.ApprovalCode.
    /// Declined when the card number fails the Luhn check, the card has expired, or the amount is over 9999.99;
    /// otherwise Approved with a new reference and a six-digit code ("APPROVED"); EMV tag 8A is "00"/"05" when
    /// chip tags were sent.</item>
    /// <item>PreAuthorizationCompletion: the reference must be an open pre-authorization of the merchant and the
    /// amount at most the authorised one. Void: the reference must be an unbatched transaction of the merchant.
    /// Else Failed.</item>
    /// <item>BatchInquiry: count and net of the merchant's open batch. Batch: closes it (Approved, next batch
    /// number), None when it is empty.</item>
    /// <item>ReceiptQuery (the payment gateway stand-in asks it for the receipt of a card-present transaction):
    /// the answer given to the merchant's open transaction named by Transaction.Reference, with the EMV tags
    /// the terminal sent; else Failed.</item>
    /// </list>
    /// </summary>
    public class Gateway
    {
        private const decimal Limit = 9999.99m;
        private static readonly string[] Echoed = { "Amount", "TaxAmount", "TipAmount", "OrderNumber", "Id", "Level2.CustomerNumber", "CurrencyCode", "SourceID" };

        private readonly object _lock = new object();
        private readonly List<Record> _records = new List<Record>();
        private readonly Dictionary<string, int> _batchNumbers = new Dictionary<string, int>();
        private int _lastReference = 1000;

        public Dictionary<string, string> Handle(Dictionary<string, string> request)
        {
            lock (_lock)
            {
                string operation = Field(request, "Operation");
                bool batch = operation == "Batch" || operation == "BatchInquiry";
                var answer = new Dictionary<string, string>();
                string merchant = Field(request, "MerchantID");
                if (new[] { "MerchantID", "MerchantKey" }.Any(k => string.IsNullOrEmpty(Field(request, k))))
                {
                    return Result(answer, batch ? "Batch.Status" : "Transaction.Status", "Failed", "Invalid credentials");
                }
                switch (operation)
                {
                    case "Sale":
                    case "PreAuthorization":
                    case "Refund":
                    case "Force":
                        return Authorize(operation, merchant, request, answer);
                    case "PreAuthorizationCompletion":
                        return Complete(merchant, request, answer);
                    case "Void":
                        return Void(merchant, request, answer);
                    case "BatchInquiry":
                    case "Batch":
                        return Settle(operation == "Batch", merchant, answer);
                    case "ReceiptQuery":
                        return Receipt(merchant, request, answer);
                    default:
                        return Result(answer, "Transaction.Status", "Invalid", "Unknown operation " + operation);
                }
            }
        }

        private Dictionary<string, string> Authorize(string operation, string merchant, Dictionary<string, string> request, Dictionary<string, string> answer)
        {
            foreach (string key in Echoed)
            {
                if (request.ContainsKey("Transaction." + key))
                {
                    answer["Transaction." + key] = request["Transaction." + key];
                }
            }
            decimal amount = Amount(Field(request, "Transaction.Amount"));
            bool keyed;
            string pan, expiry;
            if (amount <= 0m)
            {
                return Result(answer, "Transaction.Status", "Invalid", "Invalid amount");
            }
            if (!FindCard(request, out pan, out expiry, out keyed))
            {
                return Result(answer, "Transaction.Status", "Invalid", "Card data could not be read");
            }
            if (operation == "Force" && string.IsNullOrEmpty(Field(request, "Transaction.ApprovalCode")))
            {
                return Result(answer, "Transaction.Status", "Invalid", "A force needs an approval code");
            }

            bool chip = request.Keys.Any(k => k.StartsWith("EMV.Tag."));
            string mode = Field(request, "Transaction.EntryMode");
            // Chip entry needs chip data; a keyed card is manual entry.
            answer["Transaction.EntryMode"] = keyed ? "MAN" : (string.IsNullOrEmpty(mode) || (mode == "CHP" && !chip)) ? "SWP" : mode;
            answer["Transaction.CardLast4"] = pan.Substring(pan.Length - 4);
            answer["Transaction.CardExpirationDate"] = expiry.Substring(2, 2) + "/" + expiry.Substring(0, 2);
            answer["Transaction.CardType"] = Brand(pan);
            answer["Transaction.IsDebit"] = (!string.IsNullOrEmpty(Field(request, "Transaction.DebitPIN"))).ToString();
            answer["Transaction.DateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            string decline = !Luhn(pan) ? "Invalid card number"
                : string.CompareOrdinal(expiry, DateTime.Now.ToString("yyMM")) < 0 ? "Expired card"
                : amount > Limit ? "Over limit"
                : null;
            if (chip)
            {
                answer["EMV.Tag.8A"] = decline == null ? "00" : "05";
            }
            if (decline != null)
            {
                answer["Transaction.Code"] = "05";
                return Result(answer, "Transaction.Status", "Declined", "DECLINED - " + decline);
            }

            int number = ++_lastReference;
            string reference = "CP" + number.ToString(CultureInfo.InvariantCulture);
            answer["Transaction.Reference"] = reference;
            answer["Transaction.Code"] = operation == "Force" ? Field(request, "Transaction.ApprovalCode") : ((number * 7919L + 104729L) % 1000000L).ToString("D6");
            if (request.ContainsKey("Transaction.Vault.VaultOperation"))
            {
                answer["Transaction.Vault.Token"] = string.IsNullOrEmpty(Field(request, "Transaction.Vault.Token")) ? Guid.NewGuid().ToString() : request["Transaction.Vault.Token"];
            }
            _records.Add(new Record
            {
                Reference = reference,
                Merchant = merchant,
                Amount = operation == "Refund" ? -amount : amount,
                Authorization = operation == "PreAuthorization",
                InBatch = operation != "PreAuthorization",
                Request = request,
                Answer = answer
            });
            return Result(answer, "Transaction.Status", "Approved", "APPROVED");
        }

        private Dictionary<string, string> Complete(string merchant, Dictionary<string, string> request, Dictionary<string, string> answer)
        {
            string reference = Field(request, "Transaction.Reference");
            answer["Transaction.Reference"] = reference;
            Record authorization = _records.FirstOrDefault(r => r.Reference == reference && r.Merchant == merchant && r.Authorization);
            decimal amount = Amount(Field(request, "Transaction.Amount"));
            if (authorization == null)
            {
                return Result(answer, "Transaction.Status", "Failed", "No open pre-authorization " + reference);
            }
            if (amount <= 0m || amount > authorization.Amount)
            {
                return Result(answer, "Transaction.Status", "Declined", "DECLINED - Amount above the authorised " + authorization.Amount.ToString("0.00", CultureInfo.InvariantCulture));
            }
            authorization.Authorization = false;
            authorization.InBatch = true;
            authorization.Amount = amount;
            answer["Transaction.Amount"] = amount.ToString("0.00", CultureInfo.InvariantCulture);
            answer["Transaction.Code"] = ((int.Parse(reference.Substring(2), CultureInfo.InvariantCulture) * 7919L + 104729L) % 1000000L).ToString("D6");
            return Result(answer, "Transaction.Status", "Approved", "APPROVED");
        }

        private Dictionary<string, string> Void(string merchant, Dictionary<string, string> request, Dictionary<string, string> answer)
        {
            string reference = Field(request, "Transaction.Reference");
            answer["Transaction.Reference"] = reference;
            Record record = _records.FirstOrDefault(r => r.Reference == reference && r.Merchant == merchant && (r.InBatch || r.Authorization));
            if (record == null)
            {
                return Result(answer, "Transaction.Status", "Failed", "No open transaction " + reference);
            }
            _records.Remove(record);
            answer["Transaction.Amount"] = Math.Abs(record.Amount).ToString("0.00", CultureInfo.InvariantCulture);
            return Result(answer, "Transaction.Status", "Approved", "APPROVED - VOIDED");
        }

        private Dictionary<string, string> Receipt(string merchant, Dictionary<string, string> request, Dictionary<string, string> answer)
        {
            string reference = Field(request, "Transaction.Reference");
            Record record = _records.FirstOrDefault(r => r.Reference == reference && r.Merchant == merchant);
            if (record == null)
            {
                answer["Transaction.Reference"] = reference;
                return Result(answer, "Transaction.Status", "Failed", "No open transaction " + reference);
            }
            foreach (KeyValuePair<string, string> field in record.Request.Where(f => f.Key.StartsWith("EMV.Tag.")).Concat(record.Answer))
            {
                answer[field.Key] = field.Value;
            }
            return answer;
        }

        private Dictionary<string, string> Settle(bool close, string merchant, Dictionary<string, string> answer)
        {
            int batchNumber;
            _batchNumbers.TryGetValue(merchant, out batchNumber);
            batchNumber = Math.Max(batchNumber, 1);
            List<Record> open = _records.Where(r => r.Merchant == merchant && r.InBatch).ToList();
            answer["Batch.Number"] = batchNumber.ToString(CultureInfo.InvariantCulture);
            answer["Batch.Count"] = open.Count.ToString(CultureInfo.InvariantCulture);
            answer["Batch.Net"] = open.Sum(r => r.Amount).ToString("0.00", CultureInfo.InvariantCulture);
            answer["Transaction.Code"] = "00";
            if (!close)
            {
                return Result(answer, "Batch.Status", "Approved", "BATCH OPEN");
            }
            if (open.Count == 0)
            {
                return Result(answer, "Batch.Status", "None", "NO TRANSACTIONS TO CLOSE");
            }
            _records.RemoveAll(open.Contains);
            _batchNumbers[merchant] = batchNumber + 1;
            answer["Batch.Reference"] = merchant + "-" + batchNumber.ToString("D4");
            return Result(answer, "Batch.Status", "Approved", "BATCH CLOSED");
        }

        /// <summary>Finds the card number and its expiry (YYMM) in the request.</summary>
        private static bool FindCard(Dictionary<string, string> request, out string pan, out string expiry, out bool keyed)
        {
            pan = Field(request, "Transaction.CardNumber");
            expiry = Field(request, "Transaction.CardExpirationDate");
            keyed = !string.IsNullOrEmpty(pan) && !string.IsNullOrEmpty(expiry);
            if (keyed)
            {
                // A keyed expiry comes as MMYY.
                expiry = expiry.Replace("/", "");
                expiry = expiry.Length == 4 ? expiry.Substring(2, 2) + expiry.Substring(0, 2) : null;
                return expiry != null;
            }
            Match match = Regex.Match(Field(request, "EMV.Tag.57") ?? "", @"^(\d{12,19})[Dd](\d{4})");
            if (!match.Success && !string.IsNullOrEmpty(Field(request, "EMV.Tag.5A")) && (Field(request, "EMV.Tag.5F24") ?? "").Length >= 4)
            {
                match = Regex.Match(request["EMV.Tag.5A"].TrimEnd('F', 'f') + "=" + request["EMV.Tag.5F24"], @"^(\d{12,19})=(\d{4})");
            }
            string track = Field(request, "Transaction.TrackData") + " " + Field(request, "Transaction.EncryptedSwipeData");
            if (!match.Success)
            {
                match = Regex.Match(track, @"%B(\d{12,19})\^[^^]*\^(\d{4})");
            }
            if (!match.Success)
            {
                match = Regex.Match(track, @";?(\d{12,19})=(\d{4})");
            }
            pan = match.Success ? match.Groups[1].Value : null;
            expiry = match.Success ? match.Groups[2].Value : null;
            return match.Success;
        }

        private static bool Luhn(string pan)
        {
            int sum = 0;
            for (int i = 0; i < pan.Length; i++)
            {
                int digit = pan[pan.Length - 1 - i] - '0';
                if (i % 2 == 1)
                {
                    digit = digit * 2 > 9 ? digit * 2 - 9 : digit * 2;
                }
                sum += digit;
            }
            return sum % 10 == 0;
        }

        private static string Brand(string pan)
        {
            switch (pan[0])
            {
                case '3':
                    return pan.StartsWith("34") || pan.StartsWith("37") ? "AMEX" : "JCB";
                case '4':
                    return "VISA";
                case '5':
                    return "MASTERCARD";
                case '6':
                    return "DISCOVER";
                default:
                    return "OTHER";
            }
        }

        private static Dictionary<string, string> Result(Dictionary<string, string> answer, string statusKey, string status, string message)
        {
            answer[statusKey] = status;
            answer["Transaction.Message"] = message;
            return answer;
        }

        private static decimal Amount(string text)
        {
            decimal amount;
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) ? amount : 0m;
        }

        private static string Field(Dictionary<string, string> request, string key)
        {
            string value;
            return request.TryGetValue(key, out value) ? value : null;
        }

        private class Record
        {
            public string Reference;
            public string Merchant;
            public decimal Amount;
            public bool Authorization;
            public bool InBatch;
            public Dictionary<string, string> Request;
            public Dictionary<string, string> Answer;
        }
    }
}
