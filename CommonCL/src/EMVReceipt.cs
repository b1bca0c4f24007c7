using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using NorvaRen.Client;
using NorvaRen.VAN;
using TORDALOR.CardPresent.API;

namespace CommonCL
{
    /// <summary>
    /// The receipt of a terminal (EMV) payment: its gateway query and its display.
    /// </summary>
    public static class EMVReceipt
    {
        /// <summary>
        /// The last four characters of a card number (the part a response keeps); a shorter or
        /// null value is returned as it is.
        /// </summary>
        public static string Mask(string cardNumber)
        {
            return cardNumber != null && cardNumber.Length > 4 ? cardNumber.Substring(cardNumber.Length - 4) : cardNumber;
        }

        /// <summary>
        /// The card as payment descriptions show it: twelve X and the last four digits.
        /// </summary>
        public static string CardPaymentDescription(string cardNumber)
        {
            return "XXXXXXXXXXXX" + Mask(cardNumber);
        }

        /// <summary>
        /// The gateway request for the receipt of the transaction with the given VAN reference.
        /// </summary>
        public static VanRequest_v1 CreateReceiptQueryVanRequest(VanRequest_v1.ApplicationProfileType profile, Request_v1.MerchantType merchant, string reference)
        {
            VanRequest_v1 request = new VanRequest_v1();
            request.ApplicationProfile = profile;
            request.EMVReceiptQuery = new Request_v1.ReceiptQueryType() { Merchant = merchant, TransactionReference = reference };
            return request;
        }

        /// <summary>
        /// Writes the receipt as an HTML page (`<VANReference>_EMV.htm` beside the other receipts)
        /// and opens it with the program the system keeps for it, to be printed from there. The
        /// terminal's answer fills the entry mode when the receipt has none. Faults are logged.
        /// </summary>
        public static void ShowEMVReceipt(Response_v1.EMVReceiptData receipt, IApiDictionary terminal, IEventLog log)
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Contoso Merchant Services", "CytaNix", "Receipts");
                Directory.CreateDirectory(folder);
                StringBuilder html = new StringBuilder("<html><body><h2>" + WebUtility.HtmlEncode(receipt.MerchantName) + "</h2><table>");
                Row(html, "Date", receipt.TransactionDateTime.ToString("g"));
                Row(html, "Card", receipt.CardNumber + " " + receipt.CardType);
                Row(html, "Entry", receipt.EntryModeText ?? (terminal == null ? null : terminal.Get("Transaction.EntryMode")));
                Row(html, "Amount", receipt.TotalAmount.ToString("F2"));
                Row(html, "Result", receipt.TransactionResult);
                Row(html, "Auth code", receipt.AuthCode);
                Row(html, "Reference", receipt.VANReference);
                Row(html, "AID", receipt.AID);
                Row(html, "Application", receipt.APN);
                Row(html, "TVR", receipt.TVR);
                Row(html, "TSI", receipt.TSI);
                html.Append("</table>");
                if (receipt.IsSignatureLineRequired)
                {
                    html.Append("<p>Signature: ______________________________</p>");
                }
                html.Append("</body></html>");
                string file = Path.Combine(folder, Utils.FilterString(receipt.VANReference, Utils.enStringFilteringMode.FileName) + "_EMV.htm");
                File.WriteAllText(file, html.ToString());
                Process.Start(file);
            }
            catch (Exception ex)
            {
                log.WriteEntry("EMV receipt: " + ex.Message);
            }
        }

        private static void Row(StringBuilder html, string name, string value)
        {
            html.Append("<tr><td>" + name + "</td><td>" + WebUtility.HtmlEncode(value ?? "") + "</td></tr>");
        }
    }
}
