using FPEINTERFACELib;
using TORDALOR.CardPresent.Terminals;
using TORDALOR.CardPresent.Terminals.Logging;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO.Ports;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using EquinoxL5300EMV.API.Models;
using EquinoxL5300EMV.API.Properties;
using System.Windows.Forms;


namespace EquinoxL5300EMV.API
{
    public partial class TerminalService
    {
        public enum PaymentMethod
        {
            Unknown, EMVContact, EMVContactless, MSD, MSDContactless
        }

        internal enum TimedMethod
        {
            Unknown, LoadDefaultForm, PingTerminalOnConnect, SettingsConnect, SettingsVerifyKernelVer, SettingsVerifyFormsVer
        }
    }
}
namespace EquinoxL5300EMV.API.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("EquinoxL5300EMV.API.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static Bitmap wait_thumb
        {
            get
            {
                object @object = ResourceManager.GetObject("wait_thumb", resourceCulture);
                return (Bitmap)@object;
            }
        }

        internal static string textEstablished
        {
            get
            {
                return ResourceManager.GetString("textEstablished", resourceCulture);
            }
        }

        internal static string textTerminalConnectedButNotResponding
        {
            get
            {
                return ResourceManager.GetString("textTerminalConnectedButNotResponding", resourceCulture);
            }
        }

        internal static string textUnableToCommunicate
        {
            get
            {
                return ResourceManager.GetString("textUnableToCommunicate", resourceCulture);
            }
        }

        internal static string textUnableToCommunicateRestartService
        {
            get
            {
                return ResourceManager.GetString("textUnableToCommunicateRestartService", resourceCulture);
            }
        }

        internal static string textUnableToGetFormsVersion
        {
            get
            {
                return ResourceManager.GetString("textUnableToGetFormsVersion", resourceCulture);
            }
        }

        internal static string textUnableToGetKernelVerFromTerminal
        {
            get
            {
                return ResourceManager.GetString("textUnableToGetKernelVerFromTerminal", resourceCulture);
            }
        }

        internal static string textUnableToValidateBlankKeyValue
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateBlankKeyValue", resourceCulture);
            }
        }

        internal static string textUnableToValidateBlankTerminalVer
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateBlankTerminalVer", resourceCulture);
            }
        }

        internal static string textUnableToValidateInvalidMinKernerVerFormat
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateInvalidMinKernerVerFormat", resourceCulture);
            }
        }

        internal static string textUnableToValidateInvalidSuffixFormat
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateInvalidSuffixFormat", resourceCulture);
            }
        }

        internal static string textUnableToValidateKernelException
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateKernelException", resourceCulture);
            }
        }

        internal static string textUnableToValidateKeyMinOSVersionMustBeNumeric
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateKeyMinOSVersionMustBeNumeric", resourceCulture);
            }
        }

        internal static string textUnableToValidateKeyValueMustBeNumeric
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateKeyValueMustBeNumeric", resourceCulture);
            }
        }

        internal static string textUnableToValidateKeyVersionBelowRequired
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateKeyVersionBelowRequired", resourceCulture);
            }
        }

        internal static string textUnableToValidateMinVerBelowRequired
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateMinVerBelowRequired", resourceCulture);
            }
        }

        internal static string textUnableToValidateMinVerSuffixBelowRequired
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateMinVerSuffixBelowRequired", resourceCulture);
            }
        }

        internal static string textUnableToValidateNoMinKernelVerFound
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateNoMinKernelVerFound", resourceCulture);
            }
        }

        internal static string textUnableToValidateOSDataCorrupt
        {
            get
            {
                return ResourceManager.GetString("textUnableToValidateOSDataCorrupt", resourceCulture);
            }
        }
    }
}
namespace EquinoxL5300EMV.API.Models
{
    public class CommandEventArgs : EventArgs
    {
        public string CommandText { get; set; }
    }

    public class FormDataToPersist
    {
        public Point Location { get; set; }

        public FormWindowState WindowState { get; set; }
    }

    public class GatewayResponse : IGatewayResponse
    {
        public decimal Amount { get; set; }

        public Dictionary<string, string> EmvTags { get; set; }

        public string ResponseCode { get; set; }

        public TransactionStatus Status { get; set; }
    }

    public class ProcessedTransactionResponse : TransactionAcknowledgment
    {
        private Dictionary<string, string> _tagData;

        public override Dictionary<string, string> TagData
        {
            get
            {
                return _tagData;
            }
        }

        public string EncryptedEmvPIN { get; set; }

        public ErrorCode? ErrorCode { get; set; }

        public ProcessedTransactionStatus Status { get; set; }

        public EmvRejectionCode? RejectionCode { get; set; }

        public string RejectionMessage { get; set; }

        public ProcessedTransactionResponse()
            : base()
        {
            this._tagData = new Dictionary<string, string>();
        }
    }

    public class TerminalInfo
    {
        public string FPEMajorVersion { get; set; }

        public string FPEMinorVersion { get; set; }

        public string OSBootVersion { get; set; }

        public string PackingListVer { get; set; }

        public string SerialNumber { get; set; }
    }

    public class TerminalResponse : ITerminalResponse, ITransactionDataResponse
    {
        private Dictionary<string, string> _tagData;

        public Dictionary<string, string> TagData
        {
            get
            {
                return _tagData;
            }
        }

        public TransactionStatus Status { get; set; }

        public string TacDefault { get; set; }

        public string TacDenial { get; set; }

        public string TacOnline { get; set; }

        public TerminalResponse()
        {
            this._tagData = new Dictionary<string, string>();
        }
    }

    public class TerminalRetryData
    {
        public int RetryCount { get; set; }

        public int RetryMaxCount { get; set; }

        public string TerminalCaption { get; set; }

        public string TerminalMessage { get; set; }
    }

    public class TransactionAcknowledgmentData : TransactionAcknowledgment
    {
        private Dictionary<string, string> _tagData;

        public override Dictionary<string, string> TagData
        {
            get
            {
                return _tagData;
            }
        }

        public TransactionAcknowledgmentData()
            : base()
        {
            this._tagData = new Dictionary<string, string>();
        }
    }

    public class TransactionData : ITransactionData, ITransactionDataResponse
    {
        public decimal Amount { get; set; }

        public string CardExpirationDate { get; set; }

        public string CardNumber { get; set; }

        public string CardType { get; set; }

        public decimal CashbackAmount { get; set; }

        public string CurrencyCode { get; set; }

        public string DebitPIN { get; set; }

        public string EncryptedEmvPIN { get; set; }

        public EntryMode EntryMode { get; set; }

        public string KernelVersion { get; set; }

        public string SerialNumber { get; set; }

        public decimal? TipAmount { get; set; }

        public string TrackData { get; set; }

        public FallbackReason? Fallback { get; set; }

        public bool IsContactlessMagStripe { get; set; }

        public Dictionary<string, string> TagData { get; set; }

        public string EncryptedSwipeData { get; set; }
    }

    public class TransactionDataRequest : ITransactionRequest
    {
        public decimal Amount { get; set; }

        public string CustomerNumber { get; set; }

        public IForceTransactionRequest Force { get; set; }

        public IHealthCareTransactionRequest HealthCare { get; set; }

        public string OrderNumber { get; set; }

        public string Reference { get; set; }

        public decimal ShippingAmount { get; set; }

        public decimal TaxAmount { get; set; }

        public decimal? TipAmount { get; set; }

        public string EncryptedSwipeData { get; set; }
    }
}
namespace EquinoxL5300EMV.API.Models
{
    public class TerminalDeclinedException : Exception
    {
    }

    public class TransactionState
    {
        public static string ErrorCode { get; set; }

        public static string RejectionCode { get; set; }

        public static string RejectionMessage { get; set; }

        public static string Status { get; set; }
    }

    public class TVR
    {
        public static string Byte1 { get; private set; }

        public static string Byte2 { get; private set; }

        public static string Byte3 { get; private set; }

        public static string Byte4 { get; private set; }

        public static string Byte5 { get; private set; }

        public static void SetTVR(string sTVR_As_Hex)
        {
            if (string.IsNullOrEmpty(sTVR_As_Hex))
            {
                throw new Exception("value can't be null");
            }
            if (sTVR_As_Hex.Length != 10)
            {
                throw new Exception("wrong length");
            }
            Byte1 = Convert.ToString(Convert.ToInt64(sTVR_As_Hex.Substring(0, 2), 16), 2).PadLeft(8, '0');
            Byte2 = Convert.ToString(Convert.ToInt64(sTVR_As_Hex.Substring(2, 2), 16), 2).PadLeft(8, '0');
            Byte3 = Convert.ToString(Convert.ToInt64(sTVR_As_Hex.Substring(4, 2), 16), 2).PadLeft(8, '0');
            Byte4 = Convert.ToString(Convert.ToInt64(sTVR_As_Hex.Substring(6, 2), 16), 2).PadLeft(8, '0');
            Byte5 = Convert.ToString(Convert.ToInt64(sTVR_As_Hex.Substring(8, 2), 16), 2).PadLeft(8, '0');
        }
    }

    public enum ProcessedTransactionStatus
    {
        _Unknown, Accepted, Rejected, Error, PinRetry
    }
}
namespace FPEINTERFACELib
{
    [TypeIdentifier("97d4b070-6a78-11d5-95b0-0008c7e92339", "FPEINTERFACELib.IFPESOlementationEvents_ReceivedDataEventHandler")]
    public delegate void IFPESOlementationEvents_ReceivedDataEventHandler([MarshalAs(UnmanagedType.BStr)] string strData);

    [TypeIdentifier("97d4b070-6a78-11d5-95b0-0008c7e92339", "FPEINTERFACELib.IFPESOlementationEvents_ReceivedErrorResponseEventEventHandler")]
    public delegate void IFPESOlementationEvents_ReceivedErrorResponseEventEventHandler(tagERRORRESPONSECODES eErrorResponseCode, [MarshalAs(UnmanagedType.BStr)] string strErrorResponseText);

    [TypeIdentifier("97d4b070-6a78-11d5-95b0-0008c7e92339", "FPEINTERFACELib.IFPESOlementationEvents_ReceivedExtendedVersionInformationEventEventHandler")]
    public delegate void IFPESOlementationEvents_ReceivedExtendedVersionInformationEventEventHandler([MarshalAs(UnmanagedType.BStr)] string strFpeMajorVer, [MarshalAs(UnmanagedType.BStr)] string strFpeMinorVer, [MarshalAs(UnmanagedType.BStr)] string strOSBOOTVersion, [MarshalAs(UnmanagedType.BStr)] string strPackingListVer, [MarshalAs(UnmanagedType.BStr)] string strSerialNumber);
}
