/*
 * Defines an XML message model that is exchanged as strings. Client.Response_v1 gathers optional
 * result sections for payments, batches, status queries, vault, account and receipt data. The VAN
 * namespace adds request and response envelopes, and VanResponse_v1 carries a Client.Response_v1
 * inside it. Each top-level type round-trips through XmlSerializer in ToXml and FromXml, so its
 * public fields become XML elements. GetVersion reads the number after a root element's prefix
 * without deserializing, and returns -1 when the prefix or the number is absent.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using NorvaRen.Client;

namespace NorvaRen {
    namespace Client {
        /// <summary>
        /// XmlSerializer writes this type with the root element Response_v1, which is the prefix
        /// GetVersion looks for. Each section stays null unless it is set or present in the XML,
        /// and a null section produces no element.
        /// </summary>
        public class Response_v1 {
            public PaymentResponseType[] PaymentResponses;
            public BatchResponseType BatchResponse;
            public TransactionStatusQueryResponseType[] TransactionStatusQueryResponses;
            public RecurringStatusQueryResponseType[] RecurringStatusQueryResponses;
            public VaultStatusQueryResponseType VaultStatusQueryResponse;
            public VaultResponseType VaultResponse;
            public VaultAccountResponseType VaultAccountResponse;
            public AccountQueryResponseType AccountQueryResponse;
            public TerminalItemListDisplayResponseType TerminalItemListDisplayResponse;
            public HealthcareSignatureResponseType HealthcareSignatureResponse;
            public EMVReceiptQueryResponseType EMVReceiptQueryResponse;

            /// <summary>
            /// The constructor pre-creates Response so its fields can be set at once, while
            /// EMVReceipts stays null until it is filled.
            /// </summary>
            public class EMVReceiptQueryResponseType
            {
                public ResponseType Response;
                public EMVReceiptData[] EMVReceipts;

                public EMVReceiptQueryResponseType() {
                    Response = new ResponseType();
                }
            }

            /// <summary>
            /// Base receipt fields, which are also written whenever an EMVReceiptData is
            /// serialized. TransactionDateTime and the double amounts are value types, so they
            /// always appear in the XML; if never set, they appear as DateTime.MinValue and 0.
            /// </summary>
            public class ReceiptData
            {
                public string MerchantName;
                public string Merchant_Address;
                public string Merchant_City;
                public string Merchant_State;
                public string Merchant_ZIP;
                public string Merchant_CustServNum;
                public DateTime TransactionDateTime;
                public string TransactionResult;
                public string TransactionID;
                public string TransactionType;
                public string VANReference;
                public string CardNumber;
                public string CardType;
                public string UTI;
                public string EntryModeCode;
                public string EntryModeText;
                public string CVM;
                public string AuthMessage;
                public string AuthCode;
                public double TaxAmount;
                public double ShippingAmount;
                public double TotalAmount;

                public bool IsSignatureLineRequired;
            }
            /// <summary>
            /// Adds chip data to ReceiptData. Every tag value is held as a plain string, so no
            /// length or format rule is enforced here.
            /// </summary>
            public class EMVReceiptData : ReceiptData
            {
                public string AID;
                public string TVR;
                public string IAD;
                public string TSI;
                public string ARC;
                public string APN;
                public string tag9F11;		// Issuer Code Table Index
                public string tag50;		// Application Label
                public string tag5F2A;		// Currency Code
                public string tag5F34;		// Application PAN Sequence Number
                public string tag82;		// AIP
                public string tag95;		// TVR
                public string tag9A;		// Date (YYMMDD)
                public string tag9C;		// Transaction Type
                public string tag9F02;		// Amount (numeric)
                public string tag9F03;		// Amount (Other) (numeric)
                public string tag9F07;		// Application Usage Control
                public string tag9F0D;		// Issuer Action Code - Default
                public string tag9F0E;		// Issuer Action Code - Denial
                public string tag9F0F;		// Issuer Action Code - Online
                public string tag9F10;		// Issuer Application Data
                public string tag9F12;		// Application Preferred Name
                public string tag9F1A;		// Terminal Country Code
                public string tag9F26;		// Application Cryptogram
                public string tag9F27;		// Cryptogram Information Data
                public string tag9F34;		// CVM Results
                public string tag9F36;		// Application Transaction Counter (ATC)
                public string tag9F37;		// Unpredictable Number
                public bool IsTransactionReversed;
            }

            /// <summary>
            /// Every value here, including amounts, dates and times, is a string, so nothing is
            /// parsed or range-checked when the record is serialized or read.
            /// </summary>
            public class MonerisReceiptType {
                public string Account;
                public string Amount;
                public string AppLabel;
                public string AppPreferredName;
                public string ARQC;
                public string AuthCode;
                public string BalanceAmount;
                public string CardNumber;
                public string CardPlan;
                public string CardType;
                public string CashbackAmount;
                public string CvmIndicator;
                public string EmvAID;
                public string InvoiceNumber;
                public string IsoCode;
                public string MerchantAddress;
                public string MerchantCity;
                public string MerchantName;
                public string MerchantState;
                public string MerchantZip;
                public string Message;
                public string PanEntry;
                public string PartialAmount;
                public string RefNum;
                public string ResponseCode;
                public string SupplementalData;
                public string SupplementalData2;
                public string TipAmount;
                public string TotalAmount;
                public string TransDate;
                public string TransTime;
                public string TransType;
                public string TSI;
                public string TvrARQC;
                public string TvrTCACC;
                public string Type;
            }

            /// <summary>
            /// Holds EMV data as a variable list of tag and value string pairs, unlike the fixed
            /// tag fields of EMVReceiptData.
            /// </summary>
            public class EmvResponseType {
                public EmvTagType[] EmvTags;
            }

            public class EmvTagType {
                public string Tag;
                public string Value;
            }

            /// <summary>
            /// Used for the entries of ReceiptType.ReceiptData.
            /// </summary>
            public class NameValueType {
                public string Name;
                public string Value;
            }

            /// <summary>
            /// Status block shared by most sections. All three parts are strings, so any comparison
            /// of codes or indicators happens in the code that reads them.
            /// </summary>
            public class ResponseType {
                public string ResponseIndicator;
                public string ResponseCode;
                public string ResponseMessage;
            }

            /// <summary>
            /// Vault result that is nested in payment and status responses and can also be
            /// serialized on its own.
            /// </summary>
            public class VaultResponseType
            {
                public ResponseType Response;
                public string GUID;
                public string ExpirationDate;
                public string Last4;
                public string PaymentDescription;
                public string PaymentTypeID;

                /// <summary>
                /// The XML root must be the element XmlSerializer expects for this type,
                /// VaultResponseType by default. Malformed or mismatched input makes Deserialize
                /// throw InvalidOperationException, which is not caught here.
                /// </summary>
                public static VaultResponseType FromXml(string xml) {
                    XmlSerializer ser = new XmlSerializer((typeof(VaultResponseType)));
                    StringReader read = new StringReader(xml);
                    VaultResponseType vaultResponse = (VaultResponseType)ser.Deserialize(read);
                    read.Close();

                    return vaultResponse;
                }
                /// <summary>
                /// StringWriter keeps its text after Close, so ToString still returns the full XML.
                /// The XML declaration names utf-16 because that is the encoding StringWriter
                /// reports.
                /// </summary>
                public string ToXml() {
                    XmlSerializer ser = new XmlSerializer((typeof(VaultResponseType)));
                    StringWriter writer = new StringWriter();
                    ser.Serialize(writer, this);
                    writer.Close();
                    
                    return writer.ToString();
                }
            }
            public class RecurringResponseType {
                public string RecurringID;
            }

            /// <summary>
            /// The double and bool fields are value types and are always serialized, so an unset
            /// Amount still appears as 0.
            /// </summary>
            public class TransactionResponseType {
                public string AuthCode;
                public string AVSResult;
                public string CVVResult;
                public string VANReference;
                public string TransactionID;
                public string Last4;
                public string PaymentDescription;
                public double Amount;
                public string PaymentTypeID;
                public string Reference1;
                public string TransactionDate;
                public string AuxiliaryData;
                public string EntryMode;
                public double TaxAmount;
                public double ShippingAmount;
                public string CustomerNumber;
                public string ACHTransactionClass;
                public TransactionPaymentType TransactionPaymentType;
                /// <summary>
                /// These explicit initial values equal the defaults the fields would get anyway.
                /// </summary>
                public double CashbackAmount = 0;
                public bool FSACard = false;
                public string NetworkID;
                public string CardExpirationDate;
                public string CurrencyCode;
                public string SignatureImageData;
                public string SignatureFormat;
            }

            /// <summary>
            /// XmlSerializer writes this enum by member name, for example VIRTUALCHECK; text that
            /// matches no member makes deserialization fail.
            /// </summary>
            public enum TransactionPaymentType {
                CREDITCARD,
                PURCHASECARD,
                VIRTUALCHECK,
                CREDIT
            }

            /// <summary>
            /// Net and Count are always serialized and read 0 when unset. The constructor ensures
            /// Response exists.
            /// </summary>
            public class BatchResponseType
            {
                public ResponseType Response;
                public string BatchNumber;
                public string BatchReference;
                public double Net;
                public int Count;
                public Request_v1.BatchType.BatchPaymentType BatchPayment;

                public BatchResponseType() {
                    Response = new ResponseType();
                }
            }

            /// <summary>
            /// Result of one payment. It appears in Response_v1.PaymentResponses and can also be
            /// serialized alone.
            /// </summary>
            public class PaymentResponseType
            {
                public ResponseType Response;
                public VaultResponseType VaultResponse;
                public RecurringResponseType RecurringResponse;
                public TransactionResponseType TransactionResponse;
                public Request_v1.PersonType Customer;
                public Request_v1.PersonType ShippingRecipient;
                public ReceiptType Receipt;

                /// <summary>
                /// Pre-creates the status, transaction and both person sections, so they are
                /// non-null after construction or deserialization unless they are assigned null.
                /// The vault, recurring, receipt, EMV and Moneris sections stay null until they are
                /// assigned.
                /// </summary>
                public PaymentResponseType() {
                    Response = new ResponseType();
                    TransactionResponse = new TransactionResponseType();
                    Customer = new Request_v1.PersonType();
                    ShippingRecipient = new Request_v1.PersonType();
                }

                /// <summary>
                /// These members are declared after the constructor but behave like the others:
                /// they start null and are left out of the XML until set.
                /// </summary>
                public EmvResponseType EmvResponse;
                public EMVReceiptData EMVReceipt;
                public MonerisReceiptType MonerisReceipt;

                /// <summary>
                /// Same string round-trip as VaultResponseType.ToXml, with the root element
                /// PaymentResponseType.
                /// </summary>
                public string ToXml() {
                    XmlSerializer ser = new XmlSerializer((typeof(PaymentResponseType)));
                    StringWriter writer = new StringWriter();
                    ser.Serialize(writer, this);
                    writer.Close();

                    return writer.ToString();
                }
                /// <summary>
                /// The constructor runs before any elements are read, so a section missing from the
                /// XML keeps its pre-created empty object instead of being null.
                /// </summary>
                public static PaymentResponseType FromXml(string xml) {
                    XmlSerializer ser = new XmlSerializer((typeof(PaymentResponseType)));
                    StringReader read = new StringReader(xml);
                    PaymentResponseType paymentResponse = (PaymentResponseType)ser.Deserialize(read);
                    read.Close();

                    return paymentResponse;
                }
            }

            /// <summary>
            /// A receipt is held as free-form name and value pairs, together with identifiers and a
            /// language string.
            /// </summary>
            public class ReceiptType {
                public string ReceiptID;
                public string ReceiptTypeID;
                public string Language;
                public NameValueType[] ReceiptData;
            }

            /// <summary>
            /// The constructor pre-creates the response, transaction, settlement status and
            /// customer sections, so readers can use them without null checks; VaultResponse and
            /// RecurringResponse may remain null.
            /// </summary>
            public class TransactionStatusQueryResponseType {
                public ResponseType Response;
                public VaultResponseType VaultResponse;
                public RecurringResponseType RecurringResponse;
                public TransactionResponseType TransactionResponse;
                public TransactionSettlementStatusType TransactionSettlementStatus;
                public Request_v1.PersonType Customer;

                public TransactionStatusQueryResponseType() {
                    Response = new ResponseType();
                    TransactionResponse = new TransactionResponseType();
                    TransactionSettlementStatus = new TransactionSettlementStatusType();
                    Customer = new Request_v1.PersonType();
                }
            }

            public class VaultStatusQueryResponseType
            {
                public ResponseType Response;
                public VaultResponseType VaultResponse;

                public VaultStatusQueryResponseType() {
                    Response = new ResponseType();
                }
            }

            public class TransactionSettlementStatusType {
                public string TransactionType;
                public string SettlementType;
                public string SettlementDate;
                public string BatchReference;

            }

            /// <summary>
            /// Four separate arrays with no constructor, so each is null until filled. Nothing here
            /// ties their lengths or positions to one another.
            /// </summary>
            public class RecurringStatusQueryResponseType {
                public ResponseType[] Responses;
                public TransactionResponseType[] TransactionResponses;
                public TransactionSettlementStatusType[] TransactionSettlementStatuses;
                public Request_v1.PersonType[] Customers;
            }

            /// <summary>
            /// Only Response is pre-created; VaultAccount and Merchant stay null until set.
            /// </summary>
            public class VaultAccountResponseType
            {
                public ResponseType Response;
                public Request_v1.VaultAccountType VaultAccount;
                public Request_v1.MerchantType Merchant;

                public VaultAccountResponseType() {
                    Response = new ResponseType();
                }
            }

            /// <summary>
            /// Active is always serialized and is false when unset. Services and both terminal
            /// arrays stay null until filled.
            /// </summary>
            public class AccountQueryResponseType
            {
                public ResponseType Response;
                public Request_v1.MerchantType Merchant;
                public Request_v1.CompanyType Company;
                public string[] Services;
                public bool Active;
                public GatewayTerminalConfiguration[] CreditCardTerminalConfigurations;
                public GatewayTerminalConfiguration[] VirtualCheckTerminalConfigurations;

                public AccountQueryResponseType() {
                    Response = new ResponseType();
                }
            }

            /// <summary>
            /// Settings is held as an opaque string. FrontEndId is always written and is 0 when
            /// unset.
            /// </summary>
            public class GatewayTerminalConfiguration {
                public string TerminalNumber;
                public int FrontEndId;
                public string Settings;
            }

            /// <summary>
            /// AutoCloseHour is a plain int, and no range is enforced in this code.
            /// </summary>
            public class AutoCloseServiceDetailResponseType {
                public bool AutoClose;
                public int AutoCloseHour;
            }

            /// <summary>
            /// This type and the one below share one shape: an Active flag and an AutoClose block
            /// that stays null until assigned.
            /// </summary>
            public class BankcardSeviceDetailResponseType {
                public bool Active;
                public AutoCloseServiceDetailResponseType AutoClose;
            }

            public class VirtualCheckSeviceDetailResponseType {
                public bool Active;
                public AutoCloseServiceDetailResponseType AutoClose;
            }

            /// <summary>
            /// Carries only a status block, which the constructor creates.
            /// </summary>
            public class TerminalItemListDisplayResponseType
            {
                public ResponseType Response;

                public TerminalItemListDisplayResponseType() {
                    Response = new ResponseType();
                }
            }

            /// <summary>
            /// ImageData holds the signature image as a string; no encoding or decoding is applied
            /// here.
            /// </summary>
            public class HealthcareSignatureResponseType
            {
                public ResponseType Response;
                public string ImageData;

                public HealthcareSignatureResponseType() {
                    Response = new ResponseType();
                }
            }

            /// <summary>
            /// Sections left null produce no element, so the output contains only the parts that
            /// were set.
            /// </summary>
            public string ToXml()
            {
                XmlSerializer ser = new XmlSerializer((typeof(Response_v1)));
                StringWriter writer = new StringWriter();
                ser.Serialize(writer, this);
                writer.Close();

                return writer.ToString();
            }

            /// <summary>
            /// The root must be Response_v1. A failure surfaces as an exception from Deserialize
            /// rather than as a null result.
            /// </summary>
            public static Response_v1 FromXml(string xml)
            {
                XmlSerializer ser = new XmlSerializer((typeof(Response_v1)));
                StringReader read = new StringReader(xml);
                Response_v1 response = (Response_v1)ser.Deserialize(read);
                read.Close();

                return response;
            }

            /*
            Version 1
            */
            public static int GetVersion(string xml)
            {
                // Starts at -1 so that every early return and every failure yields -1.
                int version = -1;

                try {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);

                    // Any other root, such as VanResponse_v1, returns -1 before a number is
                    // parsed.
                    if ((!doc.DocumentElement.Name.StartsWith("Response_v"))) {
                        return version;
                    }

                    // Converts everything after the prefix: Response_v1 gives "1" and so 1, and
                    // Response_v12 gives 12. A suffix such as "1a" cannot be converted, throws,
                    // and is handled by the catch.
                    version = Conversions.ToInteger(doc.DocumentElement.Name.Substring("Response_v".Length));
                } catch (Exception ex) {
                    // Catches LoadXml failures on malformed text as well as failed conversions.
                    // The exception is recorded in the Visual Basic runtime error state and then
                    // cleared, so the caller sees only -1.
                    ProjectData.SetProjectError(ex);
                    version = -1;
                    ProjectData.ClearProjectError();
                }

                return version;
            }
        }
    }

    namespace VAN {
        /// <summary>
        /// Has no constructor, so every section is null until it is set and is then omitted from
        /// ToXml output. The root element is VanRequest_v1, which matches the prefix checked by
        /// GetVersion.
        /// </summary>
        public class VanRequest_v1
        {
            public ApplicationProfileType ApplicationProfile;
            public CytaNixModuleType CytaNixModule;
            public CytaNixRegistrationType CytaNixRegistration;

            public CreditCardPaymentType[] CreditCardPayments;
            public VirtualCheckPaymentType[] VirtualCheckPayments;
            public CashPaymentType[] CashPayments;
            public Request_v1.BatchType Batch;
            public Request_v1.TransactionStatusQueryType[] TransactionStatusQueries;
            public Request_v1.RecurringStatusQueryType[] RecurringStatusQueries;
            public VaultProcessType VaultProcess;
            public Request_v1.VaultStatusQueryType VaultStatusQuery;
            public Request_v1.VaultAccountType VaultAccount;
            public Request_v1.AccountQueryType AccountQuery;
            public HeathcareSignatureType HealthcareSignature;
            public Request_v1.ReceiptQueryType EMVReceiptQuery;
            public Request_v1.PostbackType Postback;

            /// <summary>
            /// Cashback starts at 0 and the bool flags start at false.
            /// </summary>
            public class CreditCardPaymentType : Request_v1.PaymentType
            {
                public string CardNumber;
                public string CardExpirationDate;
                public string CVV;
                public string TrackData;
                public string PinData;
                public double Cashback = 0;
                public ExternalDeviceType ExternalDevice;
                public CanadaDebitType CanadaDebit;
                public bool Level3ForReporting;
                public bool SupportsPartialAuth;
                public bool ReportingOnly;

                public string NetworkResponse;

                public CreditCardPaymentType() {
                }
                /// <summary>
                /// Copies ten inherited members from payment. The card-specific fields, such as
                /// CardNumber, CVV and TrackData, are not copied and stay at their defaults.
                /// </summary>
                public CreditCardPaymentType(Request_v1.PaymentType payment) {
                    this.Merchant = payment.Merchant;
                    this.Customer = payment.Customer;
                    this.ShippingRecipient = payment.ShippingRecipient;
                    this.Level2 = payment.Level2;
                    this.Level3 = payment.Level3;
                    this.Recurring = payment.Recurring;
                    this.TransactionBase = payment.TransactionBase;
                    this.VaultStorage = payment.VaultStorage;
                    this.Postback = payment.Postback;
                    this.Healthcare = payment.Healthcare;
                }
            }

            public class VirtualCheckPaymentType : Request_v1.PaymentType
            {
                public string RoutingNumber;
                public string AccountNumber;
                public string ClassCode;
                public string AccountType;

                public ExternalDeviceType ExternalDevice;
                public bool Level3ForReporting;

                public VirtualCheckPaymentType() {
                }

                /// <summary>
                /// Copies nine inherited members. Unlike the card and cash forms, it does not copy
                /// Healthcare, and the routing and account fields stay unset.
                /// </summary>
                public VirtualCheckPaymentType(Request_v1.PaymentType payment) {
                    this.Merchant = payment.Merchant;
                    this.Customer = payment.Customer;
                    this.ShippingRecipient = payment.ShippingRecipient;
                    this.Level2 = payment.Level2;
                    this.Level3 = payment.Level3;
                    this.Recurring = payment.Recurring;
                    this.TransactionBase = payment.TransactionBase;
                    this.VaultStorage = payment.VaultStorage;
                    this.Postback = payment.Postback;
                }

                public delegate void OriginatorsUpdatedEventHandler(List<OriginatorType> originatorList);
                public event OriginatorsUpdatedEventHandler OriginatorsUpdated;

                /// <summary>
                /// Each property reads and writes its backing field with no checks.
                /// </summary>
                public class OriginatorType
                {
                    private string _OriginatorId;
                    private string _OriginatorDescription;
                    private string _TranType;
                    private bool _Written;

                    public string OriginatorId
                    {
                        get { return _OriginatorId; }
                        set { _OriginatorId = value; }
                    }

                    public string OriginatorDescription
                    {
                        get { return _OriginatorDescription; }
                        set { _OriginatorDescription = value; }
                    }

                    public string TranType
                    {
                        get { return _TranType; }
                        set { _TranType = value; }
                    }

                    public bool Written
                    {
                        get { return _Written; }
                        set { _Written = value; }
                    }

                    /// <summary>
                    /// Joins four parts with " - ": id "A1", Written true, description "Test" and
                    /// TranType "ccd" give "A1 - Written - Test - CCD". TranType must be non-null
                    /// because ToUpper is called on it, while a null id or description simply
                    /// becomes empty text.
                    /// </summary>
                    public override string ToString()
                    {
                        return (Convert.ToString(this.OriginatorId + Convert.ToString(" - ") + (this.Written ? "Written" : "Non-Written") + " - ") + this.OriginatorDescription + " - " + this.TranType.ToUpper());
                    }
                }
            }

            public class CashPaymentType : Request_v1.PaymentType
            {
                public CashPaymentType() {
                }
                /// <summary>
                /// Copies eight inherited members; Recurring and VaultStorage are not taken from
                /// payment, unlike the card form.
                /// </summary>
                public CashPaymentType(Request_v1.PaymentType payment) {
                    this.Merchant = payment.Merchant;
                    this.Customer = payment.Customer;
                    this.ShippingRecipient = payment.ShippingRecipient;
                    this.Level2 = payment.Level2;
                    this.Level3 = payment.Level3;
                    this.TransactionBase = payment.TransactionBase;
                    this.Postback = payment.Postback;
                    this.Healthcare = payment.Healthcare;
                }
            }

            /// <summary>
            /// PIN block, MAC, key index and pin pad serial are all held as strings.
            /// </summary>
            public class CanadaDebitType
            {
                public enum CanadaDebitAccountType
                {
                    Chequing,
                    Savings
                }

                public string PinBlock;
                public string MACValue;
                public string KeyIndex;
                public string PinPadSerialNumber;
                /// <summary>
                /// An unset AccountType is Chequing, the first member, with value 0.
                /// </summary>
                public CanadaDebitAccountType AccountType;
            }

            public class ApplicationProfileType
            {
                public Request_v1.ApplicationType Application;

                /// <summary>
                /// Pre-creates Application so its fields can be filled directly after construction
                /// or deserialization.
                /// </summary>
                public ApplicationProfileType()
                {
                    Application = new Request_v1.ApplicationType();
                }
            }

            public class ExternalDeviceType
            {
                public string Data;
                public string DeviceID;
            }

            /// <summary>
            /// Flags enum, so values combine bitwise: P2PEDevice | SREDKey is 3, and Undefined (0)
            /// means no flag is set. XmlSerializer writes a combination as space-separated names,
            /// such as "P2PEDevice SREDKey".
            /// </summary>
            [System.Flags]
            public enum enumDeviceType
            {
                Undefined = 0x00,
                P2PEDevice = 0x01,
                SREDKey = 0x02
            }

            public class VaultProcessType
            {
                public Request_v1.VaultOperationType VaultOperation;
                public string Data;
                public string EncryptedData;
                public enumDeviceType DeviceCategory;

                /// <summary>
                /// Sets Undefined explicitly, which equals the enum default of 0.
                /// </summary>
                public VaultProcessType()
                {
                    DeviceCategory = enumDeviceType.Undefined;
                }
            }

            /// <summary>
            /// Module identity values are plain strings with no format checks.
            /// </summary>
            public class CytaNixModuleType
            {
                public string SerialNumber;
                public string VersionNumber;
                public string AssetName;
                public string Username;
                public string ComputerName;
                public string RemoteAddr;
            }

            public class CytaNixRegistrationType
            {
                public CytaNixModuleType CytaNixModule;
            }

            /// <summary>
            /// The merchant, VANReference, signature attributes and image are each optional and
            /// null until set.
            /// </summary>
            public class HeathcareSignatureType
            {
                public Request_v1.MerchantType Merchant;
                public string VANReference;
                public Request_v1.SignatureAttributeType[] SignatureAttributes;
                public string ImageData;
            }


            /// <summary>
            /// Writes the envelope as XML text with the root VanRequest_v1, declared as utf-16 by
            /// the StringWriter.
            /// </summary>
            public string ToXml()
            {
                XmlSerializer ser = new XmlSerializer((typeof(VanRequest_v1)));
                StringWriter writer = new StringWriter();
                ser.Serialize(writer, this);
                writer.Close();

                return writer.ToString();
            }

            /// <summary>
            /// A different root element or malformed XML makes Deserialize throw rather than return
            /// null.
            /// </summary>
            public static VanRequest_v1 FromXml(string xml)
            {
                XmlSerializer ser = new XmlSerializer((typeof(VanRequest_v1)));
                StringReader read = new StringReader(xml);
                VanRequest_v1 vanRequest = (VanRequest_v1)ser.Deserialize(read);
                read.Close();

                return vanRequest;
            }

            /*
            Version 1
            */
            public static int GetVersion(string xml)
            {
                // Same steps as Response_v1.GetVersion with the VanRequest_v prefix. -1 means the
                // text did not load, the root lacked the prefix, or the suffix was not a number.
                int version = -1;

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);

                    if ((!doc.DocumentElement.Name.StartsWith("VanRequest_v")))
                    {
                        return version;
                    }

                    // The root VanRequest_v1 yields 1.
                    version = Conversions.ToInteger(doc.DocumentElement.Name.Substring("VanRequest_v".Length));
                }
                catch (Exception ex)
                {
                    // The error is recorded and cleared, so the caller sees only -1.
                    ProjectData.SetProjectError(ex);
                    version = -1;
                    ProjectData.ClearProjectError();
                }

                return version;
            }
        }

        /// <summary>
        /// Server-level status is kept apart from the embedded Client.Response_v1, which carries
        /// the payment-level results.
        /// </summary>
        public class VanResponse_v1
        {
            public ServerResponseType ServerResponse;
            public ApplicationProfileResposeType ApplicationProfileResponse;
            public CytaNixRegistrationResposeType CytaNixRegistrationRespose;
            public NorvaRen.Client.Response_v1 Response;

            /// <summary>
            /// Pre-creates the server status and an empty client response so both are non-null;
            /// ApplicationProfileResponse and CytaNixRegistrationRespose stay null until set.
            /// </summary>
            public VanResponse_v1()
            {
                ServerResponse = new ServerResponseType();
                Response = new NorvaRen.Client.Response_v1();
            }

            /// <summary>
            /// ResponseCode is an int here, unlike the string codes in Client.ResponseType, and it
            /// reads 0 when unset.
            /// </summary>
            public class ServerResponseType
            {
                public int ResponseCode;
                public string ResponseMessage;
            }

            public class ApplicationProfileResposeType
            {
                public Request_v1.ApplicationType Application;
                public string ApplicationName;
                public string Logo;
                public string Settings;
            }

            public class CytaNixModuleFeeatureType
            {
                public int FeatureID;
                public string FeatureDescription;
                public bool Active;
            }

            /// <summary>
            /// RegistrationResponseCode is always serialized and is 0 when unset. The feature array
            /// stays null until filled.
            /// </summary>
            public class CytaNixRegistrationResposeType
            {
                public int RegistrationResponseCode;
                public CytaNixModuleFeeatureType[] CytaNixModuleFeeatures;
            }

            /// <summary>
            /// Serializes the whole envelope, including the nested Client.Response_v1, as one
            /// document rooted at VanResponse_v1.
            /// </summary>
            public string ToXml()
            {
                XmlSerializer ser = new XmlSerializer((typeof(VanResponse_v1)));
                StringWriter writer = new StringWriter();
                ser.Serialize(writer, this);
                writer.Close();

                return writer.ToString();
            }

            /// <summary>
            /// The root must be VanResponse_v1. Nested sections absent from the XML keep the
            /// constructor's defaults.
            /// </summary>
            public static VanResponse_v1 FromXml(string xml)
            {
                XmlSerializer ser = new XmlSerializer((typeof(VanResponse_v1)));
                StringReader read = new StringReader(xml);
                VanResponse_v1 vanResponse = (VanResponse_v1)ser.Deserialize(read);
                read.Close();

                return vanResponse;
            }

            /*
            Version 1
            */
            public static int GetVersion(string xml)
            {
                // Starts at -1 so that a wrong root, malformed text or a non-numeric suffix all
                // return -1.
                int version = -1;

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);

                    if ((!doc.DocumentElement.Name.StartsWith("VanResponse_v")))
                    {
                        return version;
                    }

                    // The root VanResponse_v1 gives 1. Response_v1.GetVersion returns -1 for this
                    // same root, because the root does not start with Response_v.
                    version = Conversions.ToInteger(doc.DocumentElement.Name.Substring("VanResponse_v".Length));
                }
                catch (Exception ex)
                {
                    ProjectData.SetProjectError(ex);
                    version = -1;
                    ProjectData.ClearProjectError();
                }

                return version;
            }
        }
    }
}
