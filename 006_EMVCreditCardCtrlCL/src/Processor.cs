using TORDALOR.CardPresent.API;

namespace EMVCreditCardCtrlCL
{
    /// <summary>
    /// Chip-error handling of the keyboard-emulating reader: when the gateway's front-end prompt
    /// reports that the chip could not be used, the next card read follows the prompt (a swipe),
    /// and the answer to that read is marked as a fallback swipe.
    /// </summary>
    public class Processor
    {
        /// <summary>
        /// True from a chip error until the answer to the next read has been marked.
        /// </summary>
        public bool ThereWasChipCardError { get; set; }

        /// <summary>
        /// The instructions for the next card read.
        /// </summary>
        public string CardEntryInstructions { get; private set; } = Messages.CardReadInstructions;

        /// <summary>
        /// A bad chip or an empty candidate list (no application on the chip the terminal
        /// supports) is a chip error.
        /// </summary>
        public void BadChipOrEmptyCandidateList(string emvErrorMessage)
        {
            string message = (emvErrorMessage ?? "").ToUpperInvariant();
            ThereWasChipCardError = message.Contains("CHIP") || message.Contains("CANDIDATE");
        }

        /// <summary>
        /// A prompt to swipe gives the swipe instructions, one to insert the insert instructions,
        /// any other the usual read instructions.
        /// </summary>
        public void DetermineCardEntryInstructions(string frontEndPrompt)
        {
            string prompt = (frontEndPrompt ?? "").ToUpperInvariant();
            CardEntryInstructions = prompt.Contains("SWIPE") ? Messages.SwipeCardInstructions
                : prompt.Contains("INSERT") ? Messages.InsertCardInstructions
                : Messages.CardReadInstructions;
        }

        /// <summary>
        /// The shadow form's lines for a front-end prompt: what went wrong, then the prompt.
        /// </summary>
        public ShadowMessages ProcessFrontEndPrompt(string frontEndPrompt)
        {
            return new ShadowMessages()
            {
                Text1 = ThereWasChipCardError ? Messages.ChipCardError : Messages.ErrorOccurred,
                Text2 = frontEndPrompt
            };
        }

        /// <summary>
        /// After a chip error, a swiped answer ("SWP") is returned with entry mode "FBS" (fallback
        /// swipe) and the error is cleared; any other answer is returned as it is.
        /// </summary>
        public IApiDictionary AddFallBackSwipe(IApiDictionary response)
        {
            if (!ThereWasChipCardError || response.Get("Transaction.EntryMode") != "SWP")
            {
                return response;
            }
            ThereWasChipCardError = false;
            ApiDictionary fallback = new ApiDictionary();
            foreach (string key in response.Keys)
            {
                fallback.Add(key, key == "Transaction.EntryMode" ? "FBS" : response.Get(key));
            }
            return fallback;
        }
    }
}
