/*
 * Helpers for the terminal through the RBA SDK. ProcessUnitData reads the model, serial, OS and
 * EMV kernel details into the shared deviceData list, which Fallback.ProcessSwipe later searches
 * by key. A set of hex and PIN-block converters turns device strings into characters or bytes. The
 * logging wrappers pass every message through Sanitize, which masks the strings listed in
 * Misc.StringsToMaskBeforeLogging. Log must be assigned before any logging method runs.
 */
using RBA_SDK;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using TORDALOR.ipp320.Controller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace TORDALOR.Garlabex.IPP320
{
    public static partial class Device
    {
        public static void ProcessUnitData()
        {
            // Cleared first so that repeated calls do not pile up duplicate keys.
            deviceData.Clear();
            //"AB21-KS30-NFD10"            
            string deviceModel = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_DEVICE);
            deviceData.Add(new KeyValuePair<string, string>("Device", deviceModel));

            //SN:2100000              
            string serialNumber = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_DEVICE_SERIAL);
            deviceData.Add(new KeyValuePair<string, string>("SerialNumber", serialNumber));

            //AB21 OS V7.6.4          
            string osVersion = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_PRODUCTION_OP_LEVEL);
            deviceData.Add(new KeyValuePair<string, string>("OS Version", osVersion));
                       
            //"EMV DCC L2 KERNEL_V3_0_10_User.3_0_5"
            string kernelInformation = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_EMV_KERNEL_INFORMATION);
            // Fallback.ProcessSwipe looks up the keys "EMVDCKERNEL" and "SerialNumber" for
            // CardData, so renaming either key breaks those lookups.
            deviceData.Add(new KeyValuePair<string, string>("EMVDCKERNEL", kernelInformation));

            //PAYPASS 
            string kernelType = RBA_API.GetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_EMV_ENGINE_KERNEL_TYPE);
            deviceData.Add(new KeyValuePair<string, string>("EMV_ENGINE_KERNEL_TYPE", kernelType));
                     

        }

        public static void GetUnitData()
        {
            ERROR_ID err = RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.GET_COMMON_DATA);
        }

        /// <summary>
        /// Static and shared by every caller. It stays empty until ProcessUnitData runs, and until
        /// then lookups on it yield a null Value.
        /// </summary>
        public static List<KeyValuePair<string, string>> deviceData =
          new List<KeyValuePair<string, string>>();

        public static string AssemblyDirectory
        {
            get
            {
                // CodeBase is a URI, so its path is unescaped (for example %20 becomes a space)
                // before the directory part is taken.
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                UriBuilder uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Decodes hex-pair text to characters, then drops the first "FFFF" separator and
        /// everything after the second one. For example, decoded "ABFFFFCDFFFFEF" splits into AB,
        /// CD and EF, and the result is "ABCD". Without any "FFFF" the whole decoded string is
        /// returned. Null or empty input returns "".
        /// </summary>
        public static string GetEncryptedPIN(string sEncryptedTrackData)
        {
            string sTempEncryptedPIN = "";
            if (!String.IsNullOrEmpty(sEncryptedTrackData))
            {
                sTempEncryptedPIN = ConvertoHex(sEncryptedTrackData);
                var delimiter = new[] { "FFFF" };
                var tokens = sTempEncryptedPIN.ToString().Split(delimiter, StringSplitOptions.None);
                if (tokens.Length > 1)
                    sTempEncryptedPIN = tokens[0] + tokens[1];
            }
            return sTempEncryptedPIN;
        }
        /// <summary>
        /// Uses the same split as GetEncryptedPIN but on the raw input with no hex decoding. When
        /// no "FFFF" is found it returns "" rather than the input.
        /// </summary>
        public static string GetEncryptedDebitPIN(string sEncryptedTrackData)
        {
            string sTempEncryptedPIN = "";
            if (!String.IsNullOrEmpty(sEncryptedTrackData))
            {
                var delimiter = new[] { "FFFF" };
                var tokens = sEncryptedTrackData.ToString().Split(delimiter, StringSplitOptions.None);
                if (tokens.Length > 1)
                    sTempEncryptedPIN = tokens[0] + tokens[1];
            }
            return sTempEncryptedPIN;
        }

        /// <summary>
        /// Reads two hex digits at a time and appends the matching character, so "414243" becomes
        /// "ABC". The loop stops at Length - 2, so a trailing odd digit is ignored. A non-hex pair
        /// makes int.Parse throw.
        /// </summary>
        public static string ConvertoHex(string toConvert)
        {
            StringBuilder _builder = new StringBuilder();
            for (int i = 0; i <= toConvert.Length - 2; i = i + 2)
                _builder.Append(Convert.ToString(Convert.ToChar(int.Parse(toConvert.Substring(i, 2), System.Globalization.NumberStyles.HexNumber))));
            return _builder.ToString();



        }

        public static string ConvertToAscii(String hexString)
        {
            try
            {
                string ascii = string.Empty;

                // Unlike ConvertoHex, an odd length makes Substring throw on the last digit. The
                // catch turns that, or any bad pair, into an empty result.
                for (int i = 0; i < hexString.Length; i += 2)
                {
                    String hs = string.Empty;

                    hs = hexString.Substring(i, 2);
                    uint decval = System.Convert.ToUInt32(hs, 16);
                    char character = System.Convert.ToChar(decval);
                    ascii += character;

                }

                return ascii;
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }

            return String.Empty;
        }

        public static byte[] StringToByteArray(string hex)

        {

            // Parses one two-digit pair at each even index, so "0AFF" gives {0x0A, 0xFF}. An odd
            // length throws at the last Substring.
            return Enumerable.Range(0, hex.Length)

                             .Where(x => x % 2 == 0)

                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))

                             .ToArray();

        }

        public static ILogService Log { get; set; }

        /// <summary>
        /// Only the format text is masked; values in args reach the logger as they are.
        /// </summary>
        public static void LogInfo(string sTextToLog, params object[] args)
        {
            Log.LogInfo(Sanitize(sTextToLog), args);
        }
        /// <summary>
        /// This overload logs the text after masking StringsToMaskBeforeLogging.
        /// </summary>
        public static void LogInfo(string sTextToLog)
        {
            Log.LogInfo(Sanitize(sTextToLog));
        }

        public static void LogError(string sTextToLog, params object[] args)
        {
            Log.LogError(Sanitize(sTextToLog), args);
        }
        public static void LogError(string sTextToLog)
        {
            Log.LogError(Sanitize(sTextToLog));
        }

        public static void LogDebug(string sTextToLog, params object[] args)
        {
            Log.LogDebug(Sanitize(sTextToLog), args);
        }
        public static void LogDebug(string sTextToLog)
        {
            Log.LogDebug(Sanitize(sTextToLog));
        }

        /// <summary>
        /// Replaces each non-empty listed string with a mask that keeps two leading and four
        /// trailing characters, so "4111111111111111" becomes "41**********1111". A string shorter
        /// than six characters is masked completely.
        /// </summary>
        private static string Sanitize(string sText)
        {
            if (Misc.StringsToMaskBeforeLogging != null)
                foreach (var sBefore in Misc.StringsToMaskBeforeLogging)
                {
                    if (string.IsNullOrEmpty(sBefore))
                        continue;
                    string sAfter = sBefore.ToMask("2:4");
                    sText = sText.Replace(sBefore, sAfter);
                }
            return sText;
        }
    }
}
