using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace EquinoxL5300EMV.API {
    public static partial class FPEHelper {

        public delegate void CommandEventHandler(String sCommand);
        public static event CommandEventHandler OnTerminalCommand;

        public enum enTerminalDialogButtons {
            Unknown = 0,
            YES = 1,
            NO = 2
        }

        public enum enTerminalCreditDebitButtons {
            Unknown = 0,
            CREDIT = 1,            
            DEBIT = 2
        }

        public const String TERMINAL_VERSION_CMD = "F\\MVY";
        private const Int32 COMMAND_EXECUTION_TIMEOUT_SEC = 120;
        private static String _sLastCommand = "";
        private static String _sLastServiceCode = "";
        private static StatusCodes.EMVStatus _lastEMVStatus = StatusCodes.EMVStatus._Unknown;
        private static List<Dictionary<String,String>> _lastCommandALLResponsesList;
        private static Exception _lastFPEException = null;
        public static String LastTransactionLog { get; set; }
        public static String LastTransactionErrorLog { get; set; }
        private static bool _bIgnoreTerminalError = false;
        private static bool _bCardReadFailureDetected = false;
        public static String fpe_ReceivedData_LastCommandBreadCrumbs { get; set; }
        public static NameValueCollection fpe_ReceivedData_LastTransactionBreadCrumbs { get; set; }
        static object _objLock = null;
        static NameValueCollection _tagNameValueDictToReturnOn = null;
        static bool _bTagNameToReturnOnFound = false;
        static List<String> _approvedCommandsList = null;

        static FPEHelper() {
            _tagNameValueDictToReturnOn = new NameValueCollection();
            _approvedCommandsList = new List<string>();
            _approvedCommandsList.Add(TERMINAL_VERSION_CMD);
            _objLock = new object();
            FPEHelper.fpe_ReceivedData_LastTransactionBreadCrumbs = new NameValueCollection();

        }



        /// <summary>
        /// Execute tag set or var set command
        /// return indicator of success or failure
        /// </summary>
        /// <param name="sCommand"></param>
        /// <returns></returns>
        public static bool SetTagOrVar(ref FPEINTERFACELib.CoFPESO fpe, String sName, String sValue) {
            bool bSuccess = false;
            // The terminal gives no reliable success flag for a set, so SetTagOrVar reads the
            // value back and compares it with the one sent.
            ExecuteAndWaitForOneString(ref fpe, "v\\SV\\VNgc:" + sName + "\\VV" + sValue);
            //Terminal does not provide an indication whether variable was created or not. So read back to check.
            string sValueRead = GetTagOrVar(ref fpe, sName);
            if (sValue == sValueRead) bSuccess = true;
            return bSuccess;
        }

        public static String GetTagOrVar(ref FPEINTERFACELib.CoFPESO fpe, String sName) {
            return GetTagOrVar(ref fpe, sName, "");
        }

        public static String GetTagOrVar(ref FPEINTERFACELib.CoFPESO fpe, String sName, String sDefaultValue) {
            String sVal = ExecuteAndWaitForOneString(ref fpe, "v\\GV\\VN" + sName);
            // A reply of "VV" or "" counts as no value; the default replaces it only when the
            // default is non-empty.
            if ((sVal == "VV" || sVal == "") && !String.IsNullOrEmpty(sDefaultValue)) {
                sVal = sDefaultValue;
            }
            return sVal;
        }

        public static List<Dictionary<String, String>> Execute(ref FPEINTERFACELib.CoFPESO fpe, String sCommand) {
            return ExecuteTerminalCommand(ref fpe, sCommand, null, true, 1, false);
        }

        public static String ExecuteAndWaitForOneString(ref FPEINTERFACELib.CoFPESO fpe, String sCommand) {
            return ExecuteAndWaitForOneString(ref fpe, sCommand, COMMAND_EXECUTION_TIMEOUT_SEC);
        }

        public static String ExecuteAndWaitForOneString(ref FPEINTERFACELib.CoFPESO fpe, String sCommand, Int32 iTimeoutInSec) {

            String sResponse = "";
            List<Dictionary<String, String>> lDictTagsToReturn = ExecuteAndWaitForResponse(ref fpe, sCommand, new NameValueCollection(), iTimeoutInSec);
            // Only the first reply holds the requested tag, and only its first key is read; later
            // replies are ignored.
            if (lDictTagsToReturn != null && lDictTagsToReturn.Count > 0 ) {
                //Have to read dictionary list at index[0] because only the first response holds the value of the requested tag
                if (lDictTagsToReturn[0].Keys.Count > 0) {
                    String sFirstKeyInResponseDict = lDictTagsToReturn[0].Keys.First<String>();
                    sResponse = lDictTagsToReturn[0][sFirstKeyInResponseDict];
                }
            }
            return sResponse;
        }

        /// <summary>
        /// Execute terminal command and wait for all response messages in a form of List of dictionaries
        /// Command execution will return when terminal responds with a tag name specified via 'tagNamesToReturnOn' parameter.
        /// This function will continue to collect more data (in a form of new dictionaries) while the tag is not found to be in the 'response'
        /// </summary>
        /// <param name="command">Terminal command to be executed</param>
        /// <param name="tagNameValueDictToReturnOn">List of tags that will stop waiting. Provide empty string for tag value if actual value does not matter</param>
        /// <returns>Returns List of all terminal responses including the one that satisfies tag value specified by parameter tagNameValueDictToReturnOn</returns>
        /// 

        public static List<Dictionary<String, String>> ExecuteAndWaitForResponse(ref FPEINTERFACELib.CoFPESO fpe, String sCommand) {

            return ExecuteAndWaitForResponse(ref fpe, sCommand, new NameValueCollection());
        }

        public static List<Dictionary<String, String>> ExecuteAndWaitForResponse(ref FPEINTERFACELib.CoFPESO fpe, String sCommand, Int32 iTimeoutInSec) {

            return ExecuteAndWaitForResponse(ref fpe, sCommand, new NameValueCollection(), iTimeoutInSec);
        }

        public static List<Dictionary<String, String>> ExecuteAndWaitForResponse(ref FPEINTERFACELib.CoFPESO fpe, String sCommand, Int32 iTimeoutInSec, bool bIgnoreTerminalError) {

            return ExecuteAndWaitForResponse(ref fpe, sCommand, new NameValueCollection(), iTimeoutInSec, bIgnoreTerminalError);
        }

        public static List<Dictionary<String, String>> ExecuteAndWaitForResponse(ref FPEINTERFACELib.CoFPESO fpe, String sCommand, NameValueCollection tagNameValueDictToReturnOn) {
            return ExecuteTerminalCommand(ref fpe, sCommand, tagNameValueDictToReturnOn, false, 0, false);
        }

        public static List<Dictionary<String, String>> ExecuteAndWaitForResponse(ref FPEINTERFACELib.CoFPESO fpe, String sCommand, NameValueCollection tagNameValueDictToReturnOn, Int32 iTimeoutInSec) {

            return ExecuteTerminalCommand(ref fpe, sCommand, tagNameValueDictToReturnOn, false, iTimeoutInSec, false);
        }

        public static List<Dictionary<String, String>> ExecuteAndWaitForResponse(ref FPEINTERFACELib.CoFPESO fpe, String sCommand, NameValueCollection tagNameValueDictToReturnOn, Int32 iTimeoutInSec, bool bIgnoreTerminalError) {

            return ExecuteTerminalCommand(ref fpe, sCommand, tagNameValueDictToReturnOn, false, iTimeoutInSec, bIgnoreTerminalError);
        }

        public static Dictionary<String, String> GetTagsOrVars(ref FPEINTERFACELib.CoFPESO fpe, String[] tagNames, bool bIgnoreTerminalErrors) {
            Dictionary<String, String> tagsDict = new Dictionary<string, string>();
            foreach (String tag in tagNames) {                
                Dictionary<String, String> intResponseDict = null;
                try {
                    // Each tag is asked for with a 10-second timeout and terminal errors ignored.
                    // Exceptions are swallowed, so a tag that fails or comes back empty is simply
                    // left out of the result.
                    List<Dictionary<String, String>> intResponseList = ExecuteAndWaitForResponse(ref fpe, "v\\GV\\VN" + tag, 10, true);
                    intResponseDict = FlattenTerminalResponse(intResponseList);
                } catch { }
                if (intResponseDict != null && intResponseDict.ContainsKey(tag)) {
                    if(intResponseDict[tag] != "")
                        tagsDict.Add(tag, intResponseDict[tag]);
                }
                else {
                    //Data wasn't found. Possible reasons: terminal does not support this tag...                    
                }

            }
            return tagsDict;
        }

        public static T CastExceptionTo<T>(String message, Exception sourceException) where T : Exception {
            return (T)Activator.CreateInstance(typeof(T), message, sourceException);            
        }

        /// <summary>
        /// Runs once per terminal reply; appends the parsed reply to the shared response list and
        /// raises _bTagNameToReturnOnFound when the caller's stop condition is met. It never
        /// rethrows: a parse error is kept in _lastFPEException and the error log, and the reply is
        /// then not added to the list.
        /// </summary>
        private static void fpe_ReceivedData(String sData) {
            try {
                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs = "fpe_ReceivedData bread crumbs:IN 10-" + sData + ";";
                FPEHelper.LastTransactionLog += "RESPONSE: "  +  LogHelper.FormatTransactionLogData(sData) + "\r\n\r\n";
                Dictionary<String, String> terminalResponseDict;
                terminalResponseDict = FPEHelper.ParseResponse(sData);

                //Always initialize on begintrans
                if (terminalResponseDict.ContainsKey("begintrans")) {
                    FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "20;";
                    FPEHelper._lastEMVStatus = StatusCodes.EMVStatus._Unknown;
                    FPEHelper._sLastServiceCode = "";
                }
                //*****************************************************************
                // Fallback trigger via smart card ATR (EQ RM6)
                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "30;";
                // An empty SmartCardATR is treated as a failed chip read. The flag stops normal
                // tag matching until a later reply carries a non-empty ATR.
                if (terminalResponseDict.ContainsKey("SmartCardATR")) {                        
                    FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "40;";
                    if (terminalResponseDict["SmartCardATR"] == "") {
                        FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "50;";
                        FPEHelper._bCardReadFailureDetected = true;
                    }
                    else {
                        //SmartCardATR has a value => card was presented.
                        FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "60;";
                        FPEHelper._bCardReadFailureDetected = false;
                        //Don't issue IPC here because we're allowing terminal to go thru fallback
                    }
                }
                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "70;";
                if (terminalResponseDict.ContainsKey("Emv.Status")) {
                    FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "80;";
                    FPEHelper._lastEMVStatus = FPEHelper.GetEmvStatusFromTerminalCode(terminalResponseDict["Emv.Status"]);
                }
                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "90;";
                if (terminalResponseDict.ContainsKey("ServiceCode")) {
                    FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "100;";
                    FPEHelper._sLastServiceCode = terminalResponseDict["ServiceCode"];
                }
                // A Cancel button press stops the wait no matter which tags the caller asked for,
                // and sets the status to UserCanceled.
                if (terminalResponseDict.ContainsKey("buttonPressed")) {
                    if (terminalResponseDict["buttonPressed"] == "Cancel") {
                        FPEHelper._lastEMVStatus = StatusCodes.EMVStatus.UserCanceled;
                        FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "USR_CANCELED;";
                        FPEHelper._bTagNameToReturnOnFound = true;
                    }
                }

                //*****************************************************************
                //Break out of the loop as soon as the tag with requested name is found in the terminal response
                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "110;";
                // The first key that sets _bTagNameToReturnOnFound ends the loop, so keys after it
                // in the same reply are not inspected, although the whole reply is still added to
                // the list below.
                foreach (String sCurTagName in terminalResponseDict.Keys) {
                    String bFoundTagNameToReturnOn = "not set";
                    String bIsNull = (FPEHelper._tagNameValueDictToReturnOn == null ? " is null" : " is NOT null");
                    if (FPEHelper._tagNameValueDictToReturnOn != null)
                        bFoundTagNameToReturnOn = String.Join("|", FPEHelper._tagNameValueDictToReturnOn.AllKeys);
                    FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += System.Environment.NewLine + " 120-CurTagName:" + sCurTagName + "|TagNameDict" + bIsNull + "|AllKeysToReturnOn:" + bFoundTagNameToReturnOn + ";";
                    // Normal tag matching runs only while no card read failure was seen and EMV
                    // status is not FallbackRequired; in those states only Track2Data can end the
                    // wait.
                    if (!FPEHelper._bCardReadFailureDetected && FPEHelper._lastEMVStatus != StatusCodes.EMVStatus.FallbackRequired) {
                        if (FPEHelper._tagNameValueDictToReturnOn != null && //Tag and value were specified by the API caller
                            FPEHelper._tagNameValueDictToReturnOn.AllKeys.Contains(sCurTagName)) { //Terminal response keys contain the tag name requested by the API caller
                            FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "130-CurTagName FOUND;";
                            //GET SERVICE CODE
                            if ((FPEHelper._sLastServiceCode.StartsWith("2") || FPEHelper._sLastServiceCode.StartsWith("6")) &&
                                (!terminalResponseDict.Keys.Contains("Emv.Step") ||
                                  terminalResponseDict.Keys.Contains("Emv.Step") &&
                                  terminalResponseDict["Emv.Step"] != "CLMSD")) {
                                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "140;";
                                //First see if termianl/kernel determined that this is a contactless transaction
                                //Ignore this tag we continue as soon as terminal can determine for sure what kind of transaction this is
                                //Because service code says that this might be a smart card we need to wait until smart card step to get the correct tags

                                //So we're skipping this tag if it's present in the response and Emv.Step is anything other than CLMSD
                                continue;
                            }

                            //Indicate that tag was found and inform API caller to return!
                            FPEHelper. fpe_ReceivedData_LastCommandBreadCrumbs += "180;";
                            //One of the values requested by API caller will tell that no matter what the the tag value is, return anyway
                            var curTagsToReturnOnValues = FPEHelper._tagNameValueDictToReturnOn.GetValues(sCurTagName);
                            foreach (String curTagsToReturnOnValue in curTagsToReturnOnValues) {

                                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "190 - " + curTagsToReturnOnValue + ";";
                                // An empty expected value means any value, including an empty one,
                                // ends the wait.
                                if (curTagsToReturnOnValue == "") {
                                    FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "200;";
                                    FPEHelper._bTagNameToReturnOnFound = true;
                                    break;
                                }
                                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "210;";
                                // "*" ends the wait only on a non-empty value. There is no break
                                // here, so the equality test below still runs against the literal
                                // "*".
                                if (curTagsToReturnOnValue == "*") {
                                    FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "220;";
                                    if (!String.IsNullOrEmpty(terminalResponseDict[sCurTagName])) {
                                        FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "230;";
                                        FPEHelper._bTagNameToReturnOnFound = true;
                                    }
                                }
                                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "240;";
                                // Exact, case-sensitive match between the reply value and one of
                                // the values registered for this tag name.
                                if (terminalResponseDict[sCurTagName] == curTagsToReturnOnValue) {
                                    FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "250;";
                                    FPEHelper._bTagNameToReturnOnFound = true;
                                    break;
                                }
                                FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "260;\r\n;";
                            }
                        }
                    }
                    else if (FPEHelper._lastEMVStatus == StatusCodes.EMVStatus.FallbackRequired /*smart card fallback!*/) {
                        /*
                         * There are 2 scenarios we need to track here
                         * 1) Smart card failure - chip&pin, electronic signatur only
                         * 2) Smart card to mag stripe fallback
                         * In ether case we need to correct track-2 data which is the source of EQ57 card data tag by the gateway
                         * Apparently termianls are sending ARQC cryptogram in place of track-2 data - the wrong tag for the right job.
                         */
                        FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "300;";
                        if (sCurTagName == "Track2Data") {
                            //We don't know when terminal will send "Track2Data"
                            FPEHelper.fpe_ReceivedData_LastCommandBreadCrumbs += "310;";
                            FPEHelper._bTagNameToReturnOnFound = true;
                            break;
                        }

                    }
                    else if (!String.IsNullOrEmpty(FPEHelper._sLastServiceCode) &&
                        !FPEHelper._sLastServiceCode.StartsWith("2") && 
                        !FPEHelper._sLastServiceCode.StartsWith("6") /*Not chip*/ ) {
                        // A known service code that does not start with 2 or 6 means a
                        // magnetic-stripe-only card, so the status is set to NonEmvCard before
                        // Track2Data ends the wait.
                        FPEHelper._lastEMVStatus = StatusCodes.EMVStatus.NonEmvCard;
                        FPEHelper. fpe_ReceivedData_LastCommandBreadCrumbs += "400;";
                        if (sCurTagName == "Track2Data") {
                            // A synthetic Emv.Status entry with code 11 is added ahead of the real
                            // reply, so callers that search the list for Emv.Status see it.
                            FPEHelper. _lastCommandALLResponsesList.Add(new Dictionary<String, String>() {
                                { "Emv.Status", 11.ToString() }
                            });
                            FPEHelper. fpe_ReceivedData_LastCommandBreadCrumbs += "410;";
                            //We don't know when terminal will send "Track2Data"
                            FPEHelper._bTagNameToReturnOnFound = true;
                            break;
                        }
                    }


                    FPEHelper. fpe_ReceivedData_LastCommandBreadCrumbs += "270;"; 
                    
                    if (FPEHelper._bTagNameToReturnOnFound) {
                        fpe_ReceivedData_LastCommandBreadCrumbs += "TAG_FOUND("+ sCurTagName +");";
                        break;
                    }
                    FPEHelper. fpe_ReceivedData_LastCommandBreadCrumbs += "280;"; 
                }
                FPEHelper. fpe_ReceivedData_LastCommandBreadCrumbs += "290;"; 
                FPEHelper._lastCommandALLResponsesList.Add(terminalResponseDict);
                // The service code is cleared after every reply, so the chip test above only sees
                // a ServiceCode delivered in the same reply.
                FPEHelper._sLastServiceCode = "";
            }
            catch(Exception ex) {
                fpe_ReceivedData_LastCommandBreadCrumbs += "ERR - " + ex.Message + ";";
                FPEHelper._lastFPEException = ex;
                FPEHelper.LastTransactionErrorLog += "\r\n ================= \r\n " + ex.ToString();
            }
            FPEHelper. fpe_ReceivedData_LastCommandBreadCrumbs += "OUT;";
            // Keyed by last command plus sanitized response; NameValueCollection.Add keeps
            // duplicate keys as extra values instead of overwriting them.
            FPEHelper. fpe_ReceivedData_LastTransactionBreadCrumbs.Add(
                FPEHelper._sLastCommand + System.Environment.NewLine +
                "TERMINAL RESPONSE: " + LogHelper.SanitizeTransactionLogData(sData),
                LogHelper.SanitizeTransactionLogData(fpe_ReceivedData_LastCommandBreadCrumbs));
        }


        /// <summary>
        /// Turns one raw terminal reply into a tag/value dictionary. A reply whose first field is
        /// not "v" or "V" is accepted only after an approved command such as the version query. Any
        /// failure is logged and rethrown wrapped, with the last step reached.
        /// </summary>
        public static Dictionary<String, String> ParseResponse(String sResponse) {
            Dictionary<String, String> responseDict = new Dictionary<String, String>();
            String[] responseParts = new String[] { };
            String sLastKnownGoodStep = "";
            try {
                sLastKnownGoodStep = "10";
                responseParts = sResponse.Split('\\');
                //Some responses don't start with 'v' for some reason
                if (responseParts[0] != "v" && responseParts[0] != "V" &&
                    !FPEHelper._approvedCommandsList.Contains(_sLastCommand)) {
                    throw new ArgumentException("Invalid response '" + sResponse + "'");
                }

                sLastKnownGoodStep = "20";
                //See if it's a command success or failure
                if (responseParts.Length > 1 && (
                                                    responseParts[1].ToUpper().StartsWith("SV") ||
                                                    responseParts[1].ToUpper().StartsWith("GV")
                                                )) {
                    sLastKnownGoodStep = "20.1";
                    // SV0 and GV0 mean success. SV1 and GV1 count as success only while
                    // _bIgnoreTerminalError is set; then the tag is returned with whatever value
                    // is present, possibly empty.
                    if (
                         responseParts[1].ToUpper() == "SV0" ||
                         responseParts[1].ToUpper() == "GV0" ||


                         ( _bIgnoreTerminalError && responseParts[1].ToUpper() == "GV1") ||

                         ( _bIgnoreTerminalError && responseParts[1].ToUpper() == "SV1")

                       ) { //success

                        if (responseParts.Length > 2 && responseParts[2].ToUpper().StartsWith("VN"))
                        {
                            // The name follows the "VN" prefix and the value follows "VV".
                            // Example: "v\GV0\VNAmount\VV1236" gives Amount=1236.
                            String sTagName = responseParts[2].Substring(2);
                            String sTagValue = "";
                            //See if tag has a value or not, Note: value might not exist if user requested non-existent tag name. 
                            if (responseParts.Length > 3 && responseParts[3].ToUpper().StartsWith("VV")) {
                                sTagValue = responseParts[3].Substring(2);
                            }
                            responseDict.Add(sTagName, sTagValue);
                        }
                        else
                        {
                            throw new Exception("Expected tag name format '" + responseParts[2] + "' in response '" + sResponse + "'");
                        }
                    }
                    else { //failure                        
                        if (!_bIgnoreTerminalError && (responseParts[1].ToUpper() == "SV1" || responseParts[1].ToUpper() == "GV1")) {                            
                            throw new Exception("Terminal reported the following error: '" + sResponse + "'");
                        }
                        //We currently do not know all terminal errors so making up an error message                        
                        throw new Exception("Unknown terminal response: '" + sResponse + "'");
                    }
                }
                else if (responseParts.Length > 1 && responseParts[1].ToUpper().StartsWith("FE")) {
                    sLastKnownGoodStep = "20.2";
                    //Note: this approach has a chance of fail because if a tag value happens to contain the same sequence of characters 
                    //then it will be broke into separate pieces causing errors
                    String[] FE_Lines = sResponse.Split(new string[] { "\\FE\\" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (String FE_TagLine in FE_Lines) {
                        String[] FE_TagParts = FE_TagLine.Split('\\');
                        //This is for &PP[&v] command, otherwise it is weird
                        if ((FE_TagParts.Length == 1) && (FE_TagParts[0].ToLower() == "v")) {
                            continue;
                        }
                        if (FE_TagParts.Length != 2)
                            throw new FormatException("Unexpected 'FE' tag line format. Expected 2 elements. FETagLine=" + FE_TagLine);
                        if (!FE_TagParts[0].ToUpper().StartsWith("VN"))
                            throw new FormatException("Unexpected 'FE' tag line format. Name must start with 'VN' prefix. FETagLine=" + FE_TagLine);
                        if (!FE_TagParts[1].ToUpper().StartsWith("VV"))
                            throw new FormatException("Unexpected 'FE' tag line format. Value must start with 'VV' prefix. FETagLine=" + FE_TagLine);
                        String sTagName = FE_TagParts[0].Substring(2);
                        String sTagValue = FE_TagParts[1].Substring(2);
                        // Dictionary.Add throws on a tag name repeated within one reply, and the
                        // outer catch reports it as a parse failure.
                        responseDict.Add(sTagName, sTagValue);
                    }
                }
                //Terimnal version response is so strange and unexpected that it needs to be handled as special case: //v\MV20.14.05MV2.02.02MV0.11MV0.00MV0.01MV1.00!v
                else if (responseParts.Length > 1 && FPEHelper._sLastCommand == FPEHelper.TERMINAL_VERSION_CMD && responseParts[responseParts.Length - 1].StartsWith("MV"))
                {
                    responseDict.Add(FPEHelper.TERMINAL_VERSION_CMD, "");
                }
                else
                {
                    sLastKnownGoodStep = "20.3";                    
                    throw new Exception("New unaccounted response format '" + sResponse);                    
                }
            }
            catch (Exception e) {
                FPEHelper.LastTransactionErrorLog += "\r\n ================= \r\n " + e.ToString();
                throw new Exception("An error has occurred in ParseResponse. LastKnownGoodStep=" + sLastKnownGoodStep + ". Response='" + sResponse + "'. See inner exceptions for details", e);
            }
            return responseDict;
        }
        //#F6 #F8 #FE #FN #FT #MF #MV #OD #PP #P@ #P\ #P{ #RC #ST #SV #TE #TR #TS #TT #VL

        /// <summary>
        /// Takes a decimal amount like 12.36 and converts it to the terminal amount format "1236" (amount in cents) because that's what's expected by terminal
        /// </summary>
        /// <param name="decAmount"></param>
        public static String DecimalToTerminalAmount(decimal decAmount) {
            // Formats with exactly two decimals and removes the separator, so the result is in
            // cents. Example: 12.3 gives "12.30" and then "1230". Removing the current culture
            // separator also covers a comma when the process culture is not the invariant one.
            return decAmount.ToString("0.00").Replace(".", "").Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, "");
        }

        public static decimal TerminalAmountToDecimal(String sTerminalAmout) {
            // Inverse of DecimalToTerminalAmount: "1236" gives 12.36. decimal.Parse uses the
            // current culture and throws on empty or non-numeric input.
            return decimal.Parse(sTerminalAmout) / 100;
        }

        /// <summary>
        /// Some commands don't need tag name/value to return on, because they don't return a response or return the sSame tag name that came with the command
        /// sReturnOnTagsDict is optional for such commands. Indicate to function to avoid trying to get noExistent tag name
        /// </summary>
        /// <param name="sCommand"></param>
        /// <param name=""></param>
        /// <returns></returns>
        private static NameValueCollection GetTagNameAndValueToReturnOnFromCommand(String sCommand) {
            NameValueCollection tagNameValueDictToReturnOn = new NameValueCollection();
            String sLastKnownGoodStep = "";
            String[] sCommandParts = null;
            try {
                sLastKnownGoodStep = "10";
                sCommandParts = sCommand.Split('\\');
                if (sCommandParts[0] != "v" && sCommandParts[0] != "V" && sCommandParts[0] != "F") {
                    throw new ArgumentException("Invalid command '" + sCommand + "'");
                }

                sLastKnownGoodStep = "20";
                //See if it's a get or set tag/variable command
                if (sCommandParts.Length > 1 && (sCommandParts[1].ToUpper() == "SV" || sCommandParts[1].ToUpper() == "GV")) {
                    sLastKnownGoodStep = "20.10";
                    if (sCommandParts.Length > 2 && sCommandParts[2].ToUpper().StartsWith("VN")) {
                        // A set command carries "VNgc:Name", so the part after the colon is used;
                        // a get command uses the text after the "VN" prefix as it is.
                        if (sCommandParts[2].Contains(':')) {
                            sLastKnownGoodStep = "20.10.10";
                            String[] tagParts = sCommandParts[2].Split(':');
                            if (tagParts.Length > 1) {
                                // An empty expected value means any reply carrying this tag name
                                // ends the wait.
                                tagNameValueDictToReturnOn.Add(tagParts[1], "");
                            }
                            else {
                                throw new ArgumentException("Unexpected tag name format '" + sCommandParts[2] + "'");
                            }
                        }
                        else {
                            sLastKnownGoodStep = "20.10.20";
                            tagNameValueDictToReturnOn.Add(sCommandParts[2].Substring(2), "");
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Failed attempt to get tag name.");
                    }
                }
                else if (sCommandParts.Length > 1 && FPEHelper._sLastCommand == FPEHelper.TERMINAL_VERSION_CMD)
                {
                    tagNameValueDictToReturnOn.Add(FPEHelper.TERMINAL_VERSION_CMD, "");
                }
                //RenderDisplay: v\FN<form name>\DR(. .. ... .... .....)
                else if (sCommandParts.Length > 1 && sCommandParts[1].ToUpper().StartsWith("FN")) {
                    throw new ArgumentException("Automatic sReturnOnTagName retrival is not supported for this command.");
                }
            }
            catch (Exception e) {
                FPEHelper.LastTransactionErrorLog += "\r\n ================= \r\n " + e.ToString();
                throw new Exception("An error has occurred in GetReturnOnTagNameAndValueFromCommand. LastKnownGoodStep=" + sLastKnownGoodStep + ". Command='" + sCommand + "'. See inner exceptions for details", e);
            }
            return tagNameValueDictToReturnOn;
        }

        public static void Reset(ref FPEINTERFACELib.CoFPESO fpe) {
            if (fpe != null) {
                // "@" is sent with all-zero flags; a null terminal handle is skipped without any
                // error.
                fpe.SendData("@", 0, 0, 0);
            }
        }

        public static List<Dictionary<String, String>> SearchListOfDictionaries(List<Dictionary<String, String>> dataList, Dictionary<String, String> searchPatternDict) {
            // Keeps the dictionaries that hold every key in the pattern and whose value matches
            // that key's regular expression. An empty pattern matches every dictionary. A value
            // without ^ and $ anchors matches anywhere in the string.
            return dataList
                .Where(d =>
                    searchPatternDict
                    .All(
                        item => d.ContainsKey(item.Key) &&
                        //Support old school regex
                        System.Text.RegularExpressions.Regex.IsMatch(d[item.Key], item.Value))
                    ).ToList();
        }

        /// <summary>
        /// Converts terminal tags Emv.Tag.57=>57; Emv.Tag.9F26=>9F26 (keeps only the tag ID)
        /// Emv.Tag.EQ*, Emv.Status and Emv.Step are left out
        /// </summary>
        /// <param name="tagsDict"></param>
        /// <returns></returns>
        public static Dictionary<String, String> PrepareTagsForGateway(Dictionary<String, String> tagsDict) {
            Dictionary<String, String> preparedTags = null;
            if (tagsDict != null) {
                preparedTags = new Dictionary<String, String>();
                foreach (String curKey in tagsDict.Keys) {
                    // Only keys starting with "Emv" pass, minus EQ tags, status and step. Example:
                    // Emv.Tag.9F26 becomes 9F26. When two keys share the same last segment, the
                    // later one seen wins.
                    if (curKey.StartsWith("Emv", StringComparison.InvariantCultureIgnoreCase) &&
                        !curKey.StartsWith("Emv.Tag.EQ", StringComparison.InvariantCultureIgnoreCase) &&
                        !curKey.Equals("Emv.Status", StringComparison.InvariantCultureIgnoreCase) &&
                        !curKey.Equals("Emv.Step", StringComparison.InvariantCultureIgnoreCase)) {

                        /* Split and take tag ID at the end */

                        String[] tagParts = curKey.Split('.');
                        String tagIdPlusEQPrefix = tagParts[tagParts.Length - 1];
                        if (preparedTags.ContainsKey(tagIdPlusEQPrefix)) {
                            preparedTags[tagIdPlusEQPrefix] = tagsDict[curKey];
                        }
                        else {
                            preparedTags.Add(tagIdPlusEQPrefix, tagsDict[curKey]);
                        }
                    }
                }
                //9F12 is merchant name, terminal sends as ASCII it needs to be HEX
                if (preparedTags.ContainsKey("9F12")) {
                    preparedTags["9F12"] = preparedTags["9F12"].ToHEX();
                }
            }
            return preparedTags;
        }



        /// <summary>
        /// Returns false and leaves the dictionary unchanged when oldKey is absent. An existing
        /// newKey entry is overwritten.
        /// </summary>
        public static bool ChangeDictionaryKey<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey) {
            TValue value;
            if (!dict.TryGetValue(oldKey, out value))
                return false;

            dict.Remove(oldKey);
            dict[newKey] = value;
            return true;
        }

        /// <summary>
        /// Merges all replies into one dictionary in list order, so a tag that appears in more than
        /// one reply keeps its last value. A null list gives an empty dictionary.
        /// </summary>
        public static Dictionary<String, String> FlattenTerminalResponse(List<Dictionary<string, string>> terminalResponse) {
            Dictionary<String, String> terminalResponseDict = new Dictionary<string, string>();
            if (terminalResponse != null)
            {
                foreach (Dictionary<string, string> curDict in terminalResponse)
                {
                    foreach (String curKey in curDict.Keys)
                    {
                        if (terminalResponseDict.ContainsKey(curKey))
                        {
                            terminalResponseDict[curKey] = curDict[curKey];
                        }
                        else
                        {
                            terminalResponseDict.Add(curKey, curDict[curKey]);
                        }
                    }
                }
            }
            return terminalResponseDict;
        }

        public static String TerminalResponseToString(List<Dictionary<string, string>> terminalResponse) {
            StringBuilder terminalResponseStrBuilder = new StringBuilder();
            if (terminalResponse != null)
            {
                foreach (Dictionary<string, string> curDict in terminalResponse)
                {
                    foreach (String curKey in curDict.Keys)
                    {
                        terminalResponseStrBuilder.AppendLine(curKey + ":" + curDict[curKey]);
                    }
                    terminalResponseStrBuilder.AppendLine("");
                }
            }
            return terminalResponseStrBuilder.ToString();
        }

        public static void LoadForm(ref FPEINTERFACELib.CoFPESO fpe, String sName) {
            LoadForm(ref fpe, sName, 0);
        }

        public static void LoadForm(ref FPEINTERFACELib.CoFPESO fpe, String sName, Int32 iMinimumSecondsShown) {
            try {
                fpe.SendData("v\\FN" + sName, 1, 1, 1);
                // Blocks the calling thread for the full time; the default of 0 returns at once.
                Thread.Sleep(iMinimumSecondsShown * 1000);
            }
            catch (Exception e) {
                FPEHelper.LastTransactionErrorLog += "\r\nLoadForm failed loading form '" + sName + "'. " + e.Message + "\r\n";
            }
        }

        public static List<Dictionary<String, String>> LoadFormAndWaitForResponse(ref FPEINTERFACELib.CoFPESO fpe, String sName) {
            return LoadFormAndWaitForResponse(ref fpe, sName, new NameValueCollection());
        }

        public static List<Dictionary<String, String>> LoadFormAndWaitForResponse(ref FPEINTERFACELib.CoFPESO fpe, String sName, NameValueCollection tagNameValueDictToReturnOn) {
            List<Dictionary<String, String>> lastResponseReceived = null;
            try {
                //hacking as sending ExecuteTerminalCommand("v\\FN" + sName) makes it unware of tag it that needs to be used to break execution
                fpe.SendData("v\\FN" + sName, 1, 1, 1);
                //wait for last terminal response without sending any commands
                lastResponseReceived = ExecuteAndWaitForResponse(ref fpe, "", tagNameValueDictToReturnOn, 0);
            }
            catch (Exception e) {
                FPEHelper.LastTransactionErrorLog += "\r\nLoadFormAndWaitForResponse failed loading form '" + sName + "'. " + e.Message + "\r\n";
            }
            return lastResponseReceived;
        }

        public static void LoadDefaultLanguage(ref FPEINTERFACELib.CoFPESO fpe) {
            try {
                fpe.SendData("v\\SV\\VNgc:LanguageCode\\VVen", 1, 1, 1);
            }
            catch (Exception e) {
                FPEHelper.LastTransactionErrorLog += "\r\nLoadDefaultLanguage failed with the following error" + e.Message + "\r\n";
            }
        }

        public static void LoadDefaultForm(ref FPEINTERFACELib.CoFPESO fpe) {
            try {
                String defaultForm = ConfigHelper.ReadAppSetting("DEFAULT_TERMINAL_FORM");
                fpe.SendData("v\\FN" + defaultForm, 1, 1, 1);
                // The language is reset after the default form is sent, so it follows the form
                // load on the terminal.
                LoadDefaultLanguage(ref fpe);
            }
            catch (Exception e) {
                FPEHelper.LastTransactionErrorLog += "\r\nLoadDefaultForm failed with the following error" + e.Message + "\r\n";
            }
        }

        public static StatusCodes.EMVStatus GetEmvStatusFromTerminalCode(String sEmvStatusCode) {
            StatusCodes.EMVStatus status = StatusCodes.EMVStatus._Unknown;
            //Probably not very efficient way to parse a number, but don't know a better way.
            Int32 iEmvStatusCode = -1;
            // Any non-numeric code gives _Unknown. A numeric code is cast straight to the enum
            // even when no member has that value.
            if (Int32.TryParse(sEmvStatusCode, out iEmvStatusCode)) {
                status = (StatusCodes.EMVStatus)iEmvStatusCode;
            }
            return status;
        }

        public static String IssuerScriptTOEQ12Format(String sTagID, String sIssuerScriptFromGateway) {
            String sIssuerScriptIn7XFormat = "";
            // The length is counted in hex characters, so the limit is 262 bytes. The null check
            // comes later, so a null script fails here with NullReferenceException and not
            // ArgumentException.
            if (sIssuerScriptFromGateway.Length > 262 * 2) {
                throw new ArgumentException("Issue script is too long (" + sIssuerScriptFromGateway.Length + ")");
            }
            if (sTagID != "71" && sTagID != "72" && sTagID != "91") {
                throw new ArgumentException("Tag ID must be either 71 or 72 or 91");
            }
            if (String.IsNullOrEmpty(sIssuerScriptFromGateway)) {
                throw new ArgumentException("Issuer script is empty or null");
            }
            //91 tag is only 8 bytes and doesn't have any header
            if (sTagID != "91") {
                if (!sIssuerScriptFromGateway.StartsWith("9F18") && !sIssuerScriptFromGateway.StartsWith("86")) {
                    throw new ArgumentException("Issuer script format error. Unexpected header");
                }
                else if (sIssuerScriptFromGateway.StartsWith("9F18") && !sIssuerScriptFromGateway.StartsWith("9F1804")) {
                    //Issue script id is required exactly 4 bytes as per spec. THis isn't user configurable. Rather defined by EMV and card brands
                    throw new ArgumentException("Issuer script format error. Declared Script ID size is incorrect");
                }
                else if (sIssuerScriptFromGateway.StartsWith("9F1804") && sIssuerScriptFromGateway.Substring(14, 2) != "86") {
                    throw new ArgumentException("Issuer script format error. Command separator was not found at expected location");
                }
            }

            // The length byte is the script's byte count in two hex digits. Example: 20 hex chars
            // give "0A", so tag 71 yields "710A" followed by the script.
            String sScriptLength = (sIssuerScriptFromGateway.Length / 2).ToString("X2");
            sIssuerScriptIn7XFormat += sTagID + sScriptLength + sIssuerScriptFromGateway;

            return sIssuerScriptIn7XFormat;
        }

        public static String GetPinBlockFromEmvTag(ref Dictionary<String, String> terminalTagsDict) {
            String pinBlock = "";
            String ksn = "";
            String encryptedPinRaw = "";
            if (terminalTagsDict.ContainsKey("ksn")) {
                ksn = terminalTagsDict["ksn"];
            }
            else {
                throw new Exception("ksn not found, the termiinal must be configured to use DUKPT pin encryption method.");
            }
            if (terminalTagsDict.ContainsKey("encryptedpin")) {
                encryptedPinRaw = terminalTagsDict["encryptedpin"];
            }
            else {
                throw new Exception("Encrypted pin block not found");
            }
            bool bThrowErrorOnBadKSN = ConfigHelper.ReadAppSettingAsBool("THROW_ERROR_ON_BAD_KSN_FORMAT");
            // The KSN must start with "FFFF", which is removed. The encrypted PIN plus the
            // remaining KSN must total exactly 32 characters, for example 16 + 16.
            if (ksn.Length > 4) {
                String ksnFirst4Digits = ksn.Substring(0, 0 + 4);
                if (ksnFirst4Digits.ToUpper() != "FFFF") {
                    throw new Exception("KSN: Unexpected format. The first 4 letters expected to be FFFF. Please ensure that correct TSYS keys were injected to the terminal.");
                }
                ksn = ksn.Substring(4, ksn.Length - (4));
                
            }
            else {
                throw new Exception("KSN: Unexpected format. Length is too short (" + ksn.Length + ")");
            }
            
            pinBlock = encryptedPinRaw + ksn;
            if (pinBlock.Length != 32) {
                throw new Exception("KSN: EncryptedEmvPIN length is expected to be 32 characters. The actual length is " + pinBlock.Length);
            }


            return pinBlock;
        }

        public static bool IsDebit(String sTrack2) {

            return false;
        }
    }


}
