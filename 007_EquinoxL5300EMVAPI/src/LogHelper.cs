/*
 * Builds log text for terminal transactions and masks card and PIN data before it is written. Two
 * static tables, filled once in the static constructor, map a field or tag name to a mask spec
 * passed to the ToMask extension. SanitizeTransactionLogData and FormatTransactionLogData scan raw
 * delimited terminal text for tag markers. The Prepare methods render dictionaries, transaction
 * objects and reflected properties as aligned "name : value" lines. Each of those masks entries
 * whose key is in the field table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using TORDALOR.CardPresent.Terminals;
using EquinoxL5300EMV.API.Models;

namespace EquinoxL5300EMV.API
{
    /// <summary>
    /// Helps keeps this spaghetti code a bit more in order
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// Keys are exact, case-sensitive dictionary keys or property names, used by
        /// PrepareDictionaryString2 and PrepareObjectProperties.
        /// </summary>
        private static NameValueCollection _fieldsToMaskList = new NameValueCollection();

        /// <summary>
        /// Keys are literal substrings searched for in raw terminal text. Each one ends with a
        /// backslash, which SanitizeTransactionLogData relies on to find where the value starts.
        /// </summary>
        private static NameValueCollection _tagsToMaskList = new NameValueCollection();

        /// <summary>
        /// Each key is added once. A second Add with the same key would make the indexer return
        /// both specs joined by a comma.
        /// </summary>
        static LogHelper()
        {
            //this is for building a collection of fields and which parts of the string to mask/replace
            _fieldsToMaskList.Add("EncryptedEmvPIN", "0:0");
            _fieldsToMaskList.Add("DebitPIN", "0:0");
            _fieldsToMaskList.Add("5A", "4:4");
            _fieldsToMaskList.Add("57", "4:4");
            _fieldsToMaskList.Add("TrackData", "4:2");
            _fieldsToMaskList.Add("Track2", "4:2");
            _fieldsToMaskList.Add("CardNumber", "4:4");

            //this is for building a collection of EMV tags and which parts of the string to mask/replace
            _tagsToMaskList.Add(@"\VNencryptedpin\", "0:0");
            _tagsToMaskList.Add(@"\VNpinblock\", "0:0");
            _tagsToMaskList.Add(@"\VNEmv.Tag.57\", "4:4");
            _tagsToMaskList.Add(@"\VNEmv.Tag.5A\", "4:4");
            _tagsToMaskList.Add(@"\VNEmv.Tag.EQ22\", "6:6");
            _tagsToMaskList.Add(@"\VNksn\", "0:6");
            _tagsToMaskList.Add(@"\VNTrack1Data\", "4:4");
            _tagsToMaskList.Add(@"\VNTrack2Data\", "4:4");
        }

        public static NameValueCollection EmvTagsToMask
        {
            get
            {
                return _tagsToMaskList;
            }
        }
        /// <summary>
        /// Each tag key is searched for by its first occurrence only. The value after that marker
        /// is found, then every copy of that value text anywhere in the string is swapped for its
        /// masked form.
        /// </summary>
        public static string SanitizeTransactionLogData(string sData)
        {
            foreach (var key in EmvTagsToMask.AllKeys)
            {
                // Case-sensitive search; a missing tag leaves the string untouched.
                var index = sData.IndexOf(key);
                if (index > -1)
                {
                    var end = -1;
                    // Starting one past the key's leading backslash, this finds the key's own
                    // closing backslash. For "\VNksn\ABC\FE\" found is 6 and end is 10, so after
                    // found++ the value is "ABC" (start 7, length 3).
                    var found = GetNextPos(sData, index + 1);
                    if (found != -1)
                        end = GetNextPos(sData, found + 1);
                    // With no later delimiter, the value runs to the end of the string.
                    if (end == -1)
                        end = sData.Length;
                    found++;
                    string source = sData.Substring(found, end - found);
                    var mask = source.ToMask(EmvTagsToMask[key]);
                    // An empty value is skipped, since replacing "" would throw.
                    if (source.Length > 0)
                        sData = sData.Replace(source, mask);
                }
            }
            return sData;
        }

        public static string FormatTransactionLogData(string sData)
        {
            // Masking runs before the line breaks are added, so CR/LF never becomes part of a
            // value. The value scan stops only at '\' or ';'.
            sData = SanitizeTransactionLogData(sData);
            return sData.Replace("\\FE\\", "\r\n\\FE\\");
        }

        //gets the next pos of a slash or semicolon
        private static int GetNextPos(string sData, int iStartPos)
        {
            return sData.IndexOfAny(new[] {'\\', ';'}, iStartPos);
        }

        /// <summary>
        /// Only the first value stored under each key is written, as a COMMAND line, a
        /// PARSER_RESULT line and a blank line.
        /// </summary>
        public static string GetLastTransactionBreadCrumbs()
        {
            var sb = new StringBuilder();
            foreach (var sKey in FPEHelper.fpe_ReceivedData_LastTransactionBreadCrumbs.AllKeys)
            {
                sb.AppendLine("COMMAND: " + sKey + Environment.NewLine + "PARSER_RESULT: " +
                              FPEHelper.fpe_ReceivedData_LastTransactionBreadCrumbs.GetValues(sKey)[0] +
                              Environment.NewLine);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null object yields an empty string. The PIN and track data are masked here with fixed
        /// specs, not through the field table.
        /// </summary>
        public static string PrepareTransactionDataObject(ITransactionData transactionData)
        {
            var sb = new StringBuilder();
            if (transactionData != null)
            {
                sb.AppendLine("Transact.Amount : " + transactionData.Amount);
                sb.AppendLine("EncryptedEmvPIN : " + transactionData.EncryptedEmvPIN.ToMask("0:0"));
                if (transactionData.Fallback.HasValue)
                    sb.AppendLine("Fallback Type   : " + (int) transactionData.Fallback.Value + " (" +
                                  Enum.GetName(typeof (FallbackReason), transactionData.Fallback) + ")");
                sb.AppendLine("Track2 Data     : " + transactionData.TrackData.ToMask("2:2"));
                sb.AppendLine("Serial Number   : " + transactionData.SerialNumber);
                sb.AppendLine("Kernel Version  : " + transactionData.KernelVersion);
                sb.AppendLine("Sent EmvTags    : ");
                // The cast throws InvalidCastException when the object does not also implement
                // ITransactionDataResponse.
                sb.AppendLine(PrepareDictionaryString2(((ITransactionDataResponse) transactionData).TagData, 1));
            }
            // Trailing CR/LF are trimmed so the caller controls the final line break.
            return sb.ToString().TrimEnd('\r', '\n');
        }

        public static string PrepareGatewayResponseObject(IGatewayResponse gatewayResponse)
        {
            var sb = new StringBuilder();
            if (gatewayResponse != null)
            {
                sb.AppendLine("Transact.Amount : " + gatewayResponse.Amount);
                sb.AppendLine("Transact.Status : " + gatewayResponse.Status);
                sb.AppendLine("Received EmvTags: ");
                sb.AppendLine(PrepareDictionaryString2(gatewayResponse.EmvTags, 1));
            }
            return sb.ToString().TrimEnd('\r', '\n');
        }

        /// <summary>
        /// Reads the shared static TransactionState rather than a parameter. Its error and
        /// rejection codes appear only when non-empty, while RejectionMessage is always written.
        /// </summary>
        public static string PrepareTransactionAcknowledgmentObject(Dictionary<string, string> tagData)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(TransactionState.ErrorCode))
            {
                sb.AppendLine("Error code       : " + TransactionState.ErrorCode + ")");
            }
            if (!string.IsNullOrEmpty(TransactionState.RejectionCode))
            {
                sb.AppendLine("RejectionCode    : " + TransactionState.RejectionCode);
            }
            sb.AppendLine("RejectionMessage : " + TransactionState.RejectionMessage);
            sb.AppendLine("Terminal Status  : " + TransactionState.Status + "\r\n" +
                          "(Note: Terminal Status only shows whether the terminal accepted or rejected the message)\r\n" +
                          "(The final transaction status is shown in the EmvTag 'Status' below. “128” - Transaction declined (AAC), “129” – Transaction approved (TC) and “130” - Transaction requested online authorization (ARQC) code)");
            sb.AppendLine("Terminal EmvTags : ");
            sb.AppendLine(PrepareDictionaryString2(tagData, 1));
            return sb.ToString().TrimEnd('\r', '\n');
        }

        public static string PrepareDictionaryString2(Dictionary<string, string> dict)
        {
            return PrepareDictionaryString2(dict, 0);
        }

        /// <summary>
        /// A null dictionary gives "". Lines follow the dictionary's enumeration order, each
        /// prefixed by iTabIndentNum tabs, and zero or negative means no indent.
        /// </summary>
        public static string PrepareDictionaryString2(Dictionary<string, string> dict, int iTabIndentNum)
        {
            var sb = new StringBuilder();
            if (dict != null)
            {
                var tabindent = "";
                if (iTabIndentNum > 0)
                {
                    tabindent = new string('\t', iTabIndentNum);
                }
                string temp = "";
                foreach (var kvp in dict)
                {
                    temp = kvp.Value;
                    // Masks values whose key matches the field table exactly, e.g. "5A" with spec
                    // "4:4"; other keys print as stored.
                    if (_fieldsToMaskList.AllKeys.Contains(kvp.Key))
                    {
                        temp = kvp.Value.ToMask(_fieldsToMaskList[kvp.Key]);
                    }
                    sb.AppendLine(tabindent + kvp.Key + " : " + temp);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Lists public instance properties of the runtime type, starting with a blank line. Null
        /// property values print as '' and still go through masking when the name is in the field
        /// table.
        /// </summary>
        public static string PrepareObjectProperties(object x)
        {
            var sb = new StringBuilder();
            if (x != null)
            {
                sb.AppendLine("");
                string name = "";
                string value = "";
                foreach (var p in x.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    name = p.Name;
                    if (p.GetValue(x, null) != null)
                    {
                        value = p.GetValue(x, null).ToString();
                    }
                    else
                        value = "";
                    if (_fieldsToMaskList.AllKeys.Contains(name))
                    {
                        value = value.ToMask(_fieldsToMaskList[name]);
                    }
                    sb.AppendFormat("       {0} = '{1}'" + Environment.NewLine, name, value);
                }
            }
            return sb.ToString();
        }
    }
}
