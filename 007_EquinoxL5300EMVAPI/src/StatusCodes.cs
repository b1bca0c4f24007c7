/*
 * Holds integer status values for the EMV layer. Most sit in the nested EMVStatus enum, whose
 * values 128 to 142 are transaction outcomes.
 */
namespace EquinoxL5300EMV.API
{
  public class StatusCodes
  {
    public StatusCodes()
    {
    }
    public const int KEY_ERROR = 200;
    public enum EMVStatus
    {
        /// <summary>
        /// Sits below every other value, so it is distinct from Success (0).
        /// </summary>
        _Unknown = -1,
        Success = 0,                                    //Local method call was successful
        UnknownError = 1,
        CardBlocked = 10,
        NonEmvCard = 11,
        NoCandidateNoFallback = 24,
        FallbackRequired = 25,
        CardApplicationBlocked = 31,                    //Payment application is blocked because PIN has been entered incorrectly 3 times.
        InvalidEMVConfig = 80,
        CardRemoved = 81,
        BadATR = 82,
        BadStepOrder = 83,
        TransactionTimedOut = 84,
        UserCanceled = 85,
        EncryptionFailure = 88,
        MissingOrBadParameter = 89,
        /// <summary>
        /// The 128–130 meanings match the text written by
        /// LogHelper.PrepareTransactionAcknowledgmentObject.
        /// </summary>
        TransactionDeclined = 128,                      //AAC
        TransactionApproved = 129,                      //TC
        OnlineAuthorizationRequired = 130,              //ARQC
        /// <summary>
        /// Each Advice value is its base outcome plus 4, each BadData value plus 8, and both plus
        /// 12. For example 128 gives 132, 136 and 140.
        /// </summary>
        TransactionDeclinedAdvice = 132,
        TransactionApprovedAdvice = 133,
        OnlineAuthorizationRequiredAdvice = 134,        //AAR
        TransactionDeclinedBadData = 136,
        TransactionApprovedBadData = 137,
        OnlineAuthorizationRequiredBadData = 138,
        TransactionDeclinedAdviceBadData = 140,
        TransactionApprovedAdviceBadData = 141,
        OnlineAuthorizationRequiredAdviceBadData = 142
    };
  }
}
