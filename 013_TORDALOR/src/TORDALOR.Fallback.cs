/*
 * Lazily created single instance that holds fallback state for swipe transactions. Callers set
 * FallbackNeeded and ReasonforFallBack, ProcessSwipeOnDemand asks the terminal to read a card, and
 * ProcessSwipe packs the swipe into a CardData kept in SwipeResult. ProcessSwipe reads the kernel
 * version and serial number from Device.deviceData, so Device.ProcessUnitData needs to run first.
 */
using TORDALOR.CardPresent.Terminals;
using TORDALOR.Garlabex.IPP320;
using System.Linq;
using RBA_SDK;

namespace TORDALOR
{
    public class Fallback
    {
        private static volatile Fallback fallBack;
        private Fallback()
        {

        }

        /// <summary>
        /// Double-checked locking on the volatile field makes concurrent first calls share one
        /// instance.
        /// </summary>
        public static Fallback InstanceCreation()
        {
            if (fallBack == null)
            {
                lock (lockingObject)
                {
                    if (fallBack == null)
                    {
                        fallBack = new Fallback();
                    }
                }
            }
            return fallBack;
        }

        public FallbackReason ReasonforFallBack { get; set; }
        public bool FallbackNeeded { get; set; }
        public CardData SwipeResult { get; set; }

        /// <summary>
        /// Sets the form name, prompt and entry setting before CARD_READ is sent, because the
        /// message uses the values already stored.
        /// </summary>
        public void ProcessSwipeOnDemand()
        {
            RBA_SDK.ERROR_ID err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_CARD_READ_FORM_NAME, "COD.K3Z");
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_CARD_READ_PROMPT, "Please swipe card.");
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_FORM_SHOW_FORM_ENTRY, "M");
            if (err == ERROR_ID.RBA_ERROR_NONE)
            {
            }

            err = RBA_API.ProcessMessage(RBA_SDK.MESSAGE_ID.CARD_READ);
        }

        public void ProcessSwipe(string transAmount, bool isDebit, string Track2, string cardNumber)
        {
            TORDALOR.Garlabex.IPP320.Device.LogInfo("In the function processswipe", new object[0]);
            CardData cardData = new CardData();

            // The amount arrives as a cents string, so "1250" becomes 12.50. A non-numeric string
            // makes ToDecimal throw before SwipeResult changes.
            cardData.Amount = System.Convert.ToDecimal(transAmount) / 100;
            cardData.IsFallback = FallbackNeeded;
            cardData.EntryMode = EntryMode.Swipe;
            cardData.IsDebit = isDebit;
            cardData.TrackData = Track2;
            cardData.Fallback = (FallbackReason?)ReasonforFallBack;
            // If ProcessUnitData has not filled this key, FirstOrDefault returns a default pair
            // and the value is null.
            cardData.KernelVersion = Device.deviceData
              .FirstOrDefault(x => x.Key == "EMVDCKERNEL").Value;
            cardData.SerialNumber = Device.deviceData
                .FirstOrDefault(x => x.Key == "SerialNumber").Value;

            TORDALOR.Garlabex.IPP320.Device.LogInfo("Amount = " + cardData.Amount.ToString(), new object[0]);
            TORDALOR.Garlabex.IPP320.Device.LogInfo("Fallback = " + cardData.IsFallback.ToString(), new object[0]);
            // Only the last four track characters stay visible in the log.
            TORDALOR.Garlabex.IPP320.Device.LogInfo("Track2 = " + cardData.TrackData.ToMask("0:4"), new object[0]);
            this.SwipeResult = cardData;
        }

        public void SetVar(string VarName, string VarValue)
        {
            // The command flag, variable name and value are all stored before SET_VARIABLE is
            // processed.
            ERROR_ID err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_COMMAND_EXEC, "1");
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_SET_VAR_NAME, VarName);
            err = RBA_API.SetParam(RBA_SDK.PARAMETER_ID.RBA_PARAM_SET_VAR_VALUE, VarValue);
            err = RBA_API.ProcessMessage(MESSAGE_ID.SET_VARIABLE);
        }

        /// <summary>
        /// Clears only the flag and the result; ReasonforFallBack keeps its value.
        /// </summary>
        public void Reset()
        {
            FallbackNeeded = false;
            this.SwipeResult = new CardData();
        }

        private static object lockingObject = new object();
    }
}
