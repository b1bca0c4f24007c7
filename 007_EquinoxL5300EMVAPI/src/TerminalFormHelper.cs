using System.Collections.Generic;
using System.Collections.Specialized;
using FPEINTERFACELib;

namespace EquinoxL5300EMV.API
{
    public class TerminalFormHelper
    {
        public static FPEHelper.enTerminalDialogButtons ShowYesNoDialog(ref CoFPESO fpe, string sCaption, string sMessage)
        {
            //Load form with flag that says create an "asynchronous close" when a button is pressed
            FPEHelper.enTerminalDialogButtons retVal = FPEHelper.enTerminalDialogButtons.Unknown;
            // Caption and message variables are set before the form loads so the form shows them
            // when it opens.
            FPEHelper.ExecuteAndWaitForResponse(ref fpe, @"v\SV\VNgc:varYesNoCaption\VV" + sCaption);
            FPEHelper.ExecuteAndWaitForResponse(ref fpe, @"v\SV\VNgc:varYesNoMessage\VV" + sMessage);
            FPEHelper.LoadForm(ref fpe, "frmShowYesNoDlg");

                // Waits, with no timeout passed, until either button variable reports 1.
                var responseDsL = FPEHelper.ExecuteAndWaitForResponse(ref fpe, "", new NameValueCollection() {
                {"varButtonYes", "1"}, {"varButtonNo", "1" }},0);

                // Yes is checked first, so if both buttons report pressed the result is YES; if
                // neither matches the result stays Unknown.
                var dsResponse = FPEHelper.SearchListOfDictionaries(responseDsL, new Dictionary<string, string> { { "varButtonYes", "1" } });
                if (dsResponse.Count > 0)
                {
                    retVal = FPEHelper.enTerminalDialogButtons.YES;
                }
                else 
                {
                    dsResponse = FPEHelper.SearchListOfDictionaries(responseDsL, new Dictionary<string, string> { { "varButtonNo", "1" } });
                if (dsResponse.Count > 0)
                    {
                        retVal = FPEHelper.enTerminalDialogButtons.NO;
                    }
                }

            return retVal;
        }

        public static void ShowSignatureDialog(ref CoFPESO fpe)
        {
            FPEHelper.LoadForm(ref fpe, "EMV_Signature");
        }

        public static FPEHelper.enTerminalCreditDebitButtons ShowCreditDebitDialog(ref CoFPESO fpe)
        {
            FPEHelper.enTerminalCreditDebitButtons retVal = FPEHelper.enTerminalCreditDebitButtons.Unknown;
            FPEHelper.LoadForm(ref fpe, "frmDebitCredit");
            var responseDsL = FPEHelper.ExecuteAndWaitForResponse(ref fpe, "", new NameValueCollection() {
                {"varButtonDebit", "1"}, {"varButtonCredit", "1" }},0);

            // Debit is checked first, so it wins if both are reported; no match leaves Unknown.
            var dsResponse = FPEHelper.SearchListOfDictionaries(responseDsL, new Dictionary<string, string> { { "varButtonDebit", "1" } });
            if (dsResponse.Count > 0)
            {
                retVal = FPEHelper.enTerminalCreditDebitButtons.DEBIT;
            }
            else
            {
                dsResponse = FPEHelper.SearchListOfDictionaries(responseDsL, new Dictionary<string, string> { { "varButtonCredit", "1" } });
                if (dsResponse.Count > 0)
                {
                    retVal = FPEHelper.enTerminalCreditDebitButtons.CREDIT;
                }
            }

            return retVal;
        }

        public static void ShowOKDialog(ref CoFPESO fpe, string sMessage)
        {
            // The message is set before the form loads, as in the yes/no dialog, so the form shows it.
            FPEHelper.ExecuteAndWaitForResponse(ref fpe, @"v\SV\VNgc:varShowDlgMessage\VV" + sMessage);
            //Load form with flag that says create an "asynchronous close" when a button is pressed
            FPEHelper.LoadForm(ref fpe, "frmShowOKDlg");

            // Blocks until OK is pressed; the response itself is not used.
            var responseDsL = FPEHelper.ExecuteAndWaitForResponse(ref fpe, "", new NameValueCollection() {
                {"varButtonOK", "1"}},0);

        }

        public static void ShowMessage(ref CoFPESO fpe, string sMessage)
        {
            ShowMessage(ref fpe, sMessage, 0);
        }
        public static void ShowMessage(ref CoFPESO fpe, string sMessage, int iMinimumSecondsShown)
        {
            //We can't make this async because we need the user to see the message.
            //If we make it async then the gateway might send an "on screen" command and the user
            //would never be able to see the message
            FPEHelper.ExecuteAndWaitForResponse(ref fpe, @"v\SV\VNgc:varShowDlgMessage\VV" + sMessage);
            // The message variable must be set before this load so the form opens with the text,
            // and the minimum display time keeps it visible before later commands replace it.
            FPEHelper.LoadForm(ref fpe, "frmShowMsg",iMinimumSecondsShown);
        }
    }


}
