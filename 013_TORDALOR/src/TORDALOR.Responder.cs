using TORDALOR.CardPresent.Terminals;
using System.Collections.Generic;

namespace TORDALOR
{
    /// <summary>
    /// Builds the appropriate response object.
    /// </summary>
    internal class Responder
    {
        /// <summary>
        /// Shared instance, though the public constructor also allows separate instances.
        /// </summary>
        private static volatile Responder responder;

        public Responder()
        {

        }

        public static Responder InstanceCreation()
        {
            if (responder == null)
            {
                lock (lockingObject)
                {
                    if (responder == null)
                    {
                        responder = new Responder();
                    }
                }
            }
            return responder;
        }

        public TransactionStatus TransStatus { get; set; }
        public EmvRejectionCode? EmvCode { get; set; }
        public Dictionary<string, string> TransactionTags { get; set; }
        public string RejectionMessage { get; set; }
        public ErrorCode ErrorCode { get; set; }
        public string PinRetry { get; set; }
        public bool Swipe { get; set; }
        public bool? PinRetryFail { get; set; }

        /// <summary>
        /// Returns null for an Error status with PinRetryFail false, and for any status not listed.
        /// </summary>
        public TransactionAcknowledgment GetTransResponseObject()
        {
            TransactionAcknowledgment retVal = null;
            //Match transaction status with the response
            switch (TransStatus)
            {
                case TransactionStatus.Approved:
                case TransactionStatus.Accepted:
                    retVal = GetAcceptanceResponse();
                    break;
                case TransactionStatus.Declined:
                case TransactionStatus.DeclinedByAuthorizor:
                    retVal = GetRejectionResponse();
                    break;
                case TransactionStatus.Error:
                    // An EMV rejection code takes precedence over PIN retry; with neither code nor
                    // retry flag set, an Error status is answered as an acceptance.
                    if(EmvCode != null)
                    {
                        retVal = GetRejectionResponse();
                    }
                    else if(PinRetryFail != null)
                    { 
                        if(PinRetryFail == true)
                            retVal = GetPinRetryResponse();
                    }
                    else 
                    { 
                        retVal = GetAcceptanceResponse();
                    }                    
                    break;
                case TransactionStatus.Unknown:
                    retVal = GetErrorResponse();
                    break;
                default:
                    break;
            }
            return retVal;
        }

        private AcceptanceResponse GetAcceptanceResponse()
        {
            if (Swipe)
            {
                //For swipe please dont add EMV tags
                return TransactionAcknowledgment.CreateAcceptanceResponse(null);
            }
            else
            {
                return TransactionAcknowledgment.CreateAcceptanceResponse(TransactionTags);
            }
        }

        private RejectionResponse GetRejectionResponse()
        {
            // A Declined status without an EMV code is a decline by the gateway, which the card then
            // declined as told: it goes out as CardDeclined.
            return TransactionAcknowledgment.CreateRejectionResponse(EmvCode ?? EmvRejectionCode.CardDeclined, RejectionMessage, TransactionTags);
        }

        private ErrorResponse GetErrorResponse()
        {
            return TransactionAcknowledgment.CreateErrorResponse(ErrorCode);
        }

        private PinRetryResponse GetPinRetryResponse()
        {
            return TransactionAcknowledgment.CreatePinRetryResponse(PinRetry);
        }

        private TerminalRetryResponse GetTerminalRetryResponse(object auxData)
        {
            return TransactionAcknowledgment.CreateTerminalRetryResponse(auxData);
        }

        private static object lockingObject = new object();
    }
}
