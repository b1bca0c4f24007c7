using System.Collections.Generic;

namespace TORDALOR.CardPresent.Terminals
{
    /// <summary>
    /// What a full terminal answers after handing the gateway's response to the card: accepted,
    /// rejected, failed, or a retry request. TagData holds the tags for the gateway (e.g. the
    /// card's final cryptogram).
    /// </summary>
    public abstract class TransactionAcknowledgment
    {
        /// <summary>Creates an empty acknowledgment.</summary>
        protected TransactionAcknowledgment()
        {
        }

        /// <summary>EMV tags by tag name, or null.</summary>
        public abstract Dictionary<string, string> TagData { get; }

        /// <summary>The card accepted the gateway's answer.</summary>
        public static AcceptanceResponse CreateAcceptanceResponse(Dictionary<string, string> tagData)
        {
            return new AcceptanceResponse(tagData);
        }

        /// <summary>The card or customer rejected the transaction after the gateway answered.</summary>
        public static RejectionResponse CreateRejectionResponse(EmvRejectionCode rejectionCode, string message, Dictionary<string, string> tagData)
        {
            return new RejectionResponse(rejectionCode, message, tagData);
        }

        /// <summary>The terminal failed.</summary>
        public static ErrorResponse CreateErrorResponse(ErrorCode errorCode)
        {
            return new ErrorResponse(errorCode);
        }

        /// <summary>The PIN was wrong; the customer is asked again.</summary>
        public static PinRetryResponse CreatePinRetryResponse(string encryptedPin)
        {
            return new PinRetryResponse(encryptedPin);
        }

        /// <summary>The terminal asks for the transaction to be sent again.</summary>
        public static TerminalRetryResponse CreateTerminalRetryResponse(object auxiliaryData)
        {
            return new TerminalRetryResponse(auxiliaryData);
        }
    }

    /// <summary>The card accepted the gateway's answer.</summary>
    public class AcceptanceResponse : TransactionAcknowledgment
    {
        private readonly Dictionary<string, string> _tagData;

        internal AcceptanceResponse(Dictionary<string, string> tagData)
        {
            _tagData = tagData;
        }

        /// <inheritdoc />
        public override Dictionary<string, string> TagData
        {
            get { return _tagData; }
        }
    }

    /// <summary>The transaction was rejected at the terminal.</summary>
    public class RejectionResponse : TransactionAcknowledgment
    {
        private readonly Dictionary<string, string> _tagData;

        internal RejectionResponse(EmvRejectionCode rejectionCode, string message, Dictionary<string, string> tagData)
        {
            RejectionCode = rejectionCode;
            Message = message;
            _tagData = tagData;
        }

        /// <summary>Why it was rejected.</summary>
        public EmvRejectionCode RejectionCode { get; private set; }

        /// <summary>The rejection text.</summary>
        public string Message { get; private set; }

        /// <inheritdoc />
        public override Dictionary<string, string> TagData
        {
            get { return _tagData; }
        }
    }

    /// <summary>The terminal failed.</summary>
    public class ErrorResponse : TransactionAcknowledgment
    {
        internal ErrorResponse(ErrorCode errorCode)
        {
            ErrorCode = errorCode;
        }

        /// <summary>What failed.</summary>
        public ErrorCode ErrorCode { get; private set; }

        /// <inheritdoc />
        public override Dictionary<string, string> TagData
        {
            get { return null; }
        }
    }

    /// <summary>The PIN was wrong and is asked again.</summary>
    public class PinRetryResponse : TransactionAcknowledgment
    {
        internal PinRetryResponse(string encryptedPin)
        {
            EncryptedPin = encryptedPin;
        }

        /// <summary>The new encrypted PIN block, when the terminal already has it.</summary>
        public string EncryptedPin { get; private set; }

        /// <inheritdoc />
        public override Dictionary<string, string> TagData
        {
            get { return null; }
        }
    }

    /// <summary>The terminal asks for the transaction to be sent again.</summary>
    public class TerminalRetryResponse : TransactionAcknowledgment
    {
        internal TerminalRetryResponse(object auxiliaryData)
        {
            AuxiliaryData = auxiliaryData;
        }

        /// <summary>The terminal's data for the retry.</summary>
        public object AuxiliaryData { get; private set; }

        /// <inheritdoc />
        public override Dictionary<string, string> TagData
        {
            get { return null; }
        }
    }
}
