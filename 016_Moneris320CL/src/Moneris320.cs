/*
 * Drives a serial-attached card terminal behind the ICreditCardDevice interface and turns its
 * receipts into data the caller can store. Connect locates the terminal's COM port through WMI and
 * the registry, initializes the terminal and blocks until it reports ready. A new sale runs as
 * BeforeCaptureData (parse and check the arguments, show the swipe form, fetch store credentials,
 * exchange keys when the store changes) and then CaptureData (start the transaction, wait for the
 * receipt, print it, fetch the card number from the vault, build Data). TerminalVoid,
 * TerminalCapture and TerminalOperation act on an earlier transaction named in an XML request and
 * return that request with device data added. Every terminal call is asynchronous: a callback
 * stores the result in the shared _receipt field and signals an AutoResetEvent that the calling
 * method waits on, so operations must not overlap.
 */
using Microsoft.Win32;
using Moneris;
using Nst;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using System.Xml.Xsl;
using System.Xml;

using CommonCL;
using CreditCardCtrlCL;
using static NorvaRen.Client.Response_v1;

namespace Moneris320CL
{
    /// <summary>
    /// Each instance holds the state of one transaction at a time in its fields. Callers set
    /// EventLog, call useQAHost and then Connect before any other method, because those steps fill
    /// HOST, the log and _terminal.
    /// </summary>
    public class Moneris320 : ICreditCardDevice
    {
        #region Variable Declaration

        /// <summary>
        /// Set only by useQAHost and null until then. Connect hands it to the terminal, and
        /// GetCardData sends the vault requests to it.
        /// </summary>
        private string HOST { get; set; }
        /// <summary>
        /// Substring that GetCommPort looks for in device captions. It is separate from the public
        /// DeviceID value "5" that is written into outgoing requests.
        /// </summary>
        private const string DEVICE_ID = "Telium";
        /// <summary>
        /// Created in Connect. Any method that calls it before Connect fails with a
        /// NullReferenceException.
        /// </summary>
        private Terminal _terminal;
        /// <summary>
        /// Set by the TerminalReady callback and awaited at the end of Connect. An AutoResetEvent
        /// releases one waiter per Set, so each callback pairs with exactly one WaitOne.
        /// </summary>
        private System.Threading.AutoResetEvent _terminalReady;
        /// <summary>
        /// Signalled by InitTerminalReceipt after a KeyExchange call, so the waiting method reads
        /// the key-exchange result from _receipt.
        /// </summary>
        private System.Threading.AutoResetEvent _terminalInitReceipt;
        /// <summary>
        /// Signalled by TransactionTerminalReceipt after a purchase, preauth, refund, completion or
        /// correction call.
        /// </summary>
        private System.Threading.AutoResetEvent _terminalTrxReceipt;
        /// <summary>
        /// May be null. AddLogEntry then drops every message without error.
        /// </summary>
        private IEventLog _eventLog;
        /// <summary>
        /// Store id of the last successful key exchange. Each method exchanges keys again only when
        /// the account query returns a different id, and every failure resets it to null so the
        /// next call retries.
        /// </summary>
        private string _storeId;
        /// <summary>
        /// Token paired with _storeId. GetCardData also uses it for the vault requests.
        /// </summary>
        private string _apiToken;
        /// <summary>
        /// User-facing text from GlobalMessages, set by the capture path on failure. It is cleared
        /// when a capture begins and left empty when the terminal reports a cancellation.
        /// </summary>
        private string _message;
        /// <summary>
        /// Amount sent to the terminal. It holds the raw text from BeforeCaptureData, the
        /// "0.00"-formatted request amount in TerminalCapture and TerminalOperation, or the AMT
        /// value in TerminalVoid.
        /// </summary>
        private string _amount;
        /// <summary>
        /// Numeric text, set only by BeforeCaptureData. CaptureData and PrintReceipt convert it
        /// with Convert.ToInt32, so null becomes 0 and non-numeric text throws.
        /// </summary>
        private string _transactioncode;
        private string _merchantid;
        private string _merchantkey;
        /// <summary>
        /// Reference of the current transaction. After a successful transaction it is overwritten
        /// with the receipt's OrderId.
        /// </summary>
        private string _orderNumber;
        /// <summary>
        /// Transaction number used for vault and follow-up calls. It is replaced by the receipt's
        /// TransactionNo after success.
        /// </summary>
        private string _txnNumber;
        private string _cardNumber;
        private string _expDate;
        /// <summary>
        /// Last receipt delivered by either callback. Callers read it only after waiting on the
        /// matching event; each callback writes it before signalling.
        /// </summary>
        private TerminalReceipt _receipt;
        /// <summary>
        /// Comma-separated key=value record built from the last successful receipt. The capture
        /// path returns it through the Data property, and the request methods place it in
        /// ExternalDevice.Data.
        /// </summary>
        private string _data;
        private frmCardSwipe _frmCardSwipe;
        /// <summary>
        /// Built in BeforeCaptureData and passed to the terminal as the order id of new
        /// transactions.
        /// </summary>
        private string _uniqueNumber;
        /// <summary>
        /// Result of the last account query. PrintReceipt reads the merchant's company name and
        /// address from it, so a receipt can only be printed after GetStoreIdAndApiToken has run.
        /// </summary>
        private AccountQueryResponseType _accountInfo;
        /// <summary>
        /// Receipt fields built by the last PrintReceipt call and exposed through TerminalResponse.
        /// </summary>
        private MonerisReceiptType _monerisReceiptFields;

        #endregion

        #region Terminal Methods

        /// <summary>
        /// Performs a purchase correction on an earlier transaction named by TN, OID and AMT in
        /// NetworkResponse. Returns 0 with the request XML updated, 2 when the terminal reports a
        /// cancellation, and 1 for any other failure. On a non-zero return respXml still equals
        /// reqXml.
        /// </summary>
        public int TerminalVoid(string reqXml, out string respXml)
        {
            // The out parameter must be assigned on every path. Giving it the input first makes
            // every early return hand the request back unchanged.
            respXml = reqXml;
            var request = Serializer<NorvaRen.VAN.VanRequest_v1.CreditCardPaymentType>.FromString(reqXml);
            _merchantid = request.Merchant.MerchantID;
            _merchantkey = request.Merchant.MerchantKey;
            // NetworkResponse holds comma-separated key=value pairs. Turning the commas into '&'
            // lets ParseQueryString read it, so "TN=66,OID=A1,AMT=5.00" gives TN "66", OID "A1"
            // and AMT "5.00", and values cannot themselves contain commas.
            var command = Http.ParseQueryString(request.NetworkResponse.Replace(",", "&"));
            string storeId;
            string apiToken;
            // Besides the credentials, this call refreshes _accountInfo, which PrintReceipt needs
            // for the merchant block.
            if (!GetStoreIdAndApiToken(out storeId, out apiToken))
            {
                AddLogEntry("Unable to get store id and api token");
                return 1;
            }
            // On the first call _storeId is null, so keys are always exchanged once. After that
            // they are exchanged only when the account maps to a different store.
            if (_storeId != storeId)
            {
                _storeId = storeId;
                _apiToken = apiToken;
                _terminal.ApiToken = _apiToken;
                _terminal.StoreId = _storeId;
                // KeyExchange returns before the terminal answers. WaitOne blocks until
                // InitTerminalReceipt has stored the result in _receipt.
                _terminal.KeyExchange(InitTerminalReceipt);
                _terminalInitReceipt.WaitOne();
                if (_receipt.ErrorCode != 0)
                {
                    AddLogEntry("Unable to exchange keys, " + TerminalException.GetErrorMessage(_receipt.ErrorCode));
                    // Forgetting the store id makes the next call attempt the key exchange again
                    // instead of trusting a failed one.
                    _storeId = null;
                    return 1;
                }
            }
            // TN and OID identify the transaction being corrected; AMT supplies its amount. A key
            // missing from NetworkResponse yields null.
            _txnNumber = command["TN"];
            _orderNumber = command["OID"];
            _amount = command["AMT"];
            string cardNumber;
            string expDate;
            // The vault lookup runs against the original transaction before the correction, using
            // the credentials cached above. The card number it returns is copied into the
            // response.
            if (!GetCardData(_orderNumber, _txnNumber, out cardNumber, out expDate))
            {
                AddLogEntry("Unable to get card data");
                return 1;
            }
            // Starts the correction asynchronously. The null arguments leave the optional fields
            // empty, and the result arrives through TransactionTerminalReceipt.
            _terminal.PurchaseCorrection(_orderNumber,
                                         _txnNumber,
                                         _amount,
                                         null,
                                         null,
                                         null,
                                         null,
                                         null,
                                         TransactionTerminalReceipt);
            _terminalTrxReceipt.WaitOne();
            if (_receipt == null)
            {
                AddLogEntry("Receipt NULL");
                return 1;
            }
            if (_receipt.ErrorCode != 0)
            {
                // Error 123 whose message carries "401" after the first colon is treated as a
                // cancellation. For example, "Host error: 401" splits to " 401", trims to "401"
                // and is remapped.
                if (_receipt.ErrorCode == (TerminalException.ErrorCodes)123 &&
                  !string.IsNullOrEmpty(_receipt.ErrorMessage) &&
                  _receipt.ErrorMessage.Contains(":") &&
                  _receipt.ErrorMessage.Split(':')[1].Trim() == "401")
                {
                    _receipt.ErrorCode = TerminalException.ErrorCodes.TerminalResponseCancelled;
                }
                if (_receipt.ErrorCode == TerminalException.ErrorCodes.TerminalResponseCancelled)
                {
                    AddLogEntry(TerminalException.GetErrorMessage(_receipt.ErrorCode));
                    return 2;
                }
                AddLogEntry(TerminalException.GetErrorMessage(_receipt.ErrorCode));
                return 1;
            }
            // Runs only after a successful correction. It builds the receipt fields behind
            // TerminalResponse and may show PDF receipts.
            PrintReceipt();
            // Switches the cached identifiers to those of the correction itself, so _data and
            // later calls refer to the new transaction.
            _txnNumber = _receipt.TransactionNo;
            _orderNumber = _receipt.OrderId;
            // Builds 23 key=value pairs joined by commas in a fixed order, the same layout
            // NetworkResponse is parsed with. string.Format turns a null receipt field into an
            // empty value, for example "AC=,".
            _data = string.Format(
              "AT={0}," +
              "AMT={1}," +
              "AC={2}," +
              "CT={3}," +
              "IC={4}," +
              "LANG={5}," +
              "OID={6}," +
              "RN={7}," +
              "RC={8}," +
              "TID={9}," +
              "TN={10}," +
              "DATE={11}," +
              "TIME={12}," +
              "TT={13}," +
              "CVMI={14}," +
              "TSI={15}," +
              "TVR={16}," +
              "ARQC={17}," +
              "PE={18}," +
              "AID={19}," +
              "AL={20}," +
              "APN={21}," +
              "MSG={22}",
              _receipt.AccountType,
              _receipt.Amount,
              _receipt.AuthCode,
              _receipt.CardType,
              _receipt.IsoCode,
              _receipt.Lang,
              _receipt.OrderId,
              _receipt.RefNum,
              _receipt.ResponseCode,
              _receipt.TerminalId,
              _receipt.TransactionNo,
              _receipt.TransDate,
              _receipt.TransTime,
              _receipt.TransType,
              _receipt.CvmIndicator,
              _receipt.TSI,
              _receipt.TvrTCACC,
              _receipt.ARQC,
              _receipt.PanEntry,
              _receipt.Aid,
              _receipt.AppLabel,
              _receipt.AppPreferredName,
              _receipt.Message);
            // The request goes back to the caller as the response, carrying the vault card number,
            // the receipt record and DeviceID "5".
            request.CardNumber = cardNumber;
            request.ExternalDevice = new NorvaRen.VAN.VanRequest_v1.ExternalDeviceType()
            {
                Data = _data,
                DeviceID = DeviceID
            };
            respXml = Serializer<NorvaRen.VAN.VanRequest_v1.CreditCardPaymentType>.ToString(request);
            return 0;
        }

        /// <summary>
        /// Completes an earlier pre-authorization named by TN and OID in NetworkResponse. Returns 0
        /// with the updated request XML, or 1 on any failure, in which case respXml equals reqXml.
        /// </summary>
        public int TerminalCapture(string reqXml, out string respXml)
        {
            respXml = reqXml;
            var request = Serializer<NorvaRen.VAN.VanRequest_v1.CreditCardPaymentType>.FromString(reqXml);
            _merchantid = request.Merchant.MerchantID;
            _merchantkey = request.Merchant.MerchantKey;
            // The amount comes from the request body, not from NetworkResponse. The "0.00" format
            // always gives two decimals, so 12.5 becomes "12.50" (the decimal separator follows
            // the current culture).
            _amount = request.TransactionBase.Amount.ToString("0.00");
            var command = Http.ParseQueryString(request.NetworkResponse.Replace(",", "&"));
            string storeId;
            string apiToken;
            if (!GetStoreIdAndApiToken(out storeId, out apiToken))
            {
                AddLogEntry("Unable to get store id and api token");
                return 1;
            }
            // Key exchange follows the same rule as in TerminalVoid: only when the account's store
            // id differs from the cached one.
            if (_storeId != storeId)
            {
                _storeId = storeId;
                _apiToken = apiToken;
                _terminal.ApiToken = _apiToken;
                _terminal.StoreId = _storeId;
                _terminal.KeyExchange(InitTerminalReceipt);
                _terminalInitReceipt.WaitOne();
                if (_receipt.ErrorCode != 0)
                {
                    AddLogEntry("Unable to exchange keys, " + TerminalException.GetErrorMessage(_receipt.ErrorCode));
                    _storeId = null;
                    return 1;
                }
            }
            _txnNumber = command["TN"];
            _orderNumber = command["OID"];
            string cardNumber;
            string expDate;
            // The vault lookup uses the pre-authorization's identifiers, before the completion
            // produces new ones.
            if (!GetCardData(_orderNumber, _txnNumber, out cardNumber, out expDate))
            {
                AddLogEntry("Unable to get card data");
                return 1;
            }
            // The completion is sent for the amount read from the request, which can differ from
            // the pre-authorized amount.
            _terminal.CreditPreauthCompletion(_orderNumber,
                                              _txnNumber,
                                              _amount,
                                              null,
                                              null,
                                              null,
                                              null,
                                              null,
                                              TransactionTerminalReceipt);
            _terminalTrxReceipt.WaitOne();
            if (_receipt == null)
            {
                AddLogEntry("Receipt NULL");
                return 1;
            }
            if (_receipt.ErrorCode != 0)
            {
                // Every error code reaches the default branch, so this method has no separate
                // cancellation result.
                switch (_receipt.ErrorCode)
                {
                    default:
                        AddLogEntry(TerminalException.GetErrorMessage(_receipt.ErrorCode));
                        return 1;
                }
            }
            // Receipt printing uses the current _orderNumber, which at this point is still the
            // pre-authorization's OID.
            PrintReceipt();
            _txnNumber = _receipt.TransactionNo;
            _orderNumber = _receipt.OrderId;
            // Same 23-field layout as the other terminal methods, so consumers can parse every
            // result the same way.
            _data = string.Format(
              "AT={0}," +
              "AMT={1}," +
              "AC={2}," +
              "CT={3}," +
              "IC={4}," +
              "LANG={5}," +
              "OID={6}," +
              "RN={7}," +
              "RC={8}," +
              "TID={9}," +
              "TN={10}," +
              "DATE={11}," +
              "TIME={12}," +
              "TT={13}," +
              "CVMI={14}," +
              "TSI={15}," +
              "TVR={16}," +
              "ARQC={17}," +
              "PE={18}," +
              "AID={19}," +
              "AL={20}," +
              "APN={21}," +
              "MSG={22}",
              _receipt.AccountType,
              _receipt.Amount,
              _receipt.AuthCode,
              _receipt.CardType,
              _receipt.IsoCode,
              _receipt.Lang,
              _receipt.OrderId,
              _receipt.RefNum,
              _receipt.ResponseCode,
              _receipt.TerminalId,
              _receipt.TransactionNo,
              _receipt.TransDate,
              _receipt.TransTime,
              _receipt.TransType,
              _receipt.CvmIndicator,
              _receipt.TSI,
              _receipt.TvrTCACC,
              _receipt.ARQC,
              _receipt.PanEntry,
              _receipt.Aid,
              _receipt.AppLabel,
              _receipt.AppPreferredName,
              _receipt.Message);
            // Returns the caller's request with the card number and external device data filled
            // in.
            request.CardNumber = cardNumber;
            request.ExternalDevice = new NorvaRen.VAN.VanRequest_v1.ExternalDeviceType()
            {
                Data = _data,
                DeviceID = DeviceID
            };
            respXml = Serializer<NorvaRen.VAN.VanRequest_v1.CreditCardPaymentType>.ToString(request);
            return 0;
        }

        /// <summary>
        /// Refunds an earlier transaction named by TN and OID in NetworkResponse, for the request's
        /// amount. Returns 0 with the updated request XML, or 1 on any failure.
        /// </summary>
        public int TerminalOperation(string reqXml, out string respXml)
        {
            respXml = reqXml;
            var request = Serializer<NorvaRen.VAN.VanRequest_v1.CreditCardPaymentType>.FromString(reqXml);
            _merchantid = request.Merchant.MerchantID;
            _merchantkey = request.Merchant.MerchantKey;
            // Formatted to two decimals the same way as in TerminalCapture before it is sent to
            // the terminal.
            _amount = request.TransactionBase.Amount.ToString("0.00");
            var command = Http.ParseQueryString(request.NetworkResponse.Replace(",", "&"));
            string storeId;
            string apiToken;
            if (!GetStoreIdAndApiToken(out storeId, out apiToken))
            {
                AddLogEntry("Unable to get store id and api token");
                return 1;
            }
            if (_storeId != storeId)
            {
                _storeId = storeId;
                _apiToken = apiToken;
                _terminal.ApiToken = _apiToken;
                _terminal.StoreId = _storeId;
                _terminal.KeyExchange(InitTerminalReceipt);
                _terminalInitReceipt.WaitOne();
                if (_receipt.ErrorCode != 0)
                {
                    AddLogEntry("Unable to exchange keys, " + TerminalException.GetErrorMessage(_receipt.ErrorCode));
                    _storeId = null;
                    return 1;
                }
            }
            _txnNumber = command["TN"];
            _orderNumber = command["OID"];
            string cardNumber;
            string expDate;
            // The card data is fetched for the transaction being refunded, before the refund is
            // started.
            if (!GetCardData(_orderNumber, _txnNumber, out cardNumber, out expDate))
            {
                AddLogEntry("Unable to get card data");
                return 1;
            }
            // Refund is tied to the earlier order and transaction number, unlike the independent
            // refund in CaptureData.
            _terminal.Refund(_orderNumber,
                             _txnNumber,
                             _amount,
                             null,
                             null,
                             null,
                             null,
                             null,
                             TransactionTerminalReceipt);
            _terminalTrxReceipt.WaitOne();
            if (_receipt == null)
            {
                AddLogEntry("Receipt NULL");
                return 1;
            }
            // Any error, including a cancellation, gives 1 here.
            if (_receipt.ErrorCode != 0)
            {
                switch (_receipt.ErrorCode)
                {
                    default:
                        AddLogEntry(TerminalException.GetErrorMessage(_receipt.ErrorCode));
                        return 1;
                }
            }
            PrintReceipt();
            _txnNumber = _receipt.TransactionNo;
            _orderNumber = _receipt.OrderId;
            // Built from the refund's receipt, so TN and OID in the record are the refund's own
            // identifiers.
            _data = string.Format(
              "AT={0}," +
              "AMT={1}," +
              "AC={2}," +
              "CT={3}," +
              "IC={4}," +
              "LANG={5}," +
              "OID={6}," +
              "RN={7}," +
              "RC={8}," +
              "TID={9}," +
              "TN={10}," +
              "DATE={11}," +
              "TIME={12}," +
              "TT={13}," +
              "CVMI={14}," +
              "TSI={15}," +
              "TVR={16}," +
              "ARQC={17}," +
              "PE={18}," +
              "AID={19}," +
              "AL={20}," +
              "APN={21}," +
              "MSG={22}",
              _receipt.AccountType,
              _receipt.Amount,
              _receipt.AuthCode,
              _receipt.CardType,
              _receipt.IsoCode,
              _receipt.Lang,
              _receipt.OrderId,
              _receipt.RefNum,
              _receipt.ResponseCode,
              _receipt.TerminalId,
              _receipt.TransactionNo,
              _receipt.TransDate,
              _receipt.TransTime,
              _receipt.TransType,
              _receipt.CvmIndicator,
              _receipt.TSI,
              _receipt.TvrTCACC,
              _receipt.ARQC,
              _receipt.PanEntry,
              _receipt.Aid,
              _receipt.AppLabel,
              _receipt.AppPreferredName,
              _receipt.Message);
            request.CardNumber = cardNumber;
            request.ExternalDevice = new NorvaRen.VAN.VanRequest_v1.ExternalDeviceType()
            {
                Data = _data,
                DeviceID = DeviceID
            };
            respXml = Serializer<NorvaRen.VAN.VanRequest_v1.CreditCardPaymentType>.ToString(request);
            return 0;
        }

        /// <summary>
        /// Parses args as a payment response only when, ignoring leading whitespace and case, it
        /// starts with an XML declaration. args is left as it was and the method returns 0 in every
        /// case.
        /// </summary>
        public int AfterCaptureData(ref string args)
        {
            if (args.TrimStart().ToLower().StartsWith("<?xml"))
            {
                var response = PaymentResponseType.FromXml(args);
            }
            return 0;
        }

        /// <summary>
        /// Expects five '|'-separated parts: amount|transaction code|merchant id|merchant key|order
        /// number, for example "25.00|11|M1|K1|INV-42/7". Fewer parts throw
        /// IndexOutOfRangeException. Returns 0 when the terminal is ready for CaptureData,
        /// otherwise 1 with Message set.
        /// </summary>
        public int BeforeCaptureData(string args)
        {
            string[] argv = args.Split('|');
            _amount = argv[0];
            _transactioncode = argv[1];
            _merchantid = argv[2];
            _merchantkey = argv[3];
            _orderNumber = argv[4];
            double amount;
            // Double.TryParse uses the current culture. "0", "-3" and "abc" are all rejected with
            // the amount error.
            if (!Double.TryParse(_amount, out amount) || amount <= 0)
            {
                _message = GlobalMessages.AmountError;
                AddLogEntry("Invalid amount");
                return 1;
            }
            // An empty reference is rejected because it feeds the unique number and the invoice on
            // the receipt.
            if (_orderNumber == null || _orderNumber.Length == 0)
            {
                _message = GlobalMessages.Reference1Error;
                AddLogEntry("Invalid reference 1");
                return 1;
            }
            // A 12-digit local timestamp followed by up to 11 letters and digits of the reference.
            // For example, "INV-42/7" contributes "INV427".
            _uniqueNumber = DateTime.Now.ToString("MMddyyHHmmss") + FormatOrderNumber(_orderNumber);
            // Clears the previous transaction's results so CardNumber, ExpirationDate, Data and
            // Message do not report stale values.
            _txnNumber = null;
            _message = "";
            _receipt = null;
            _cardNumber = null;
            _expDate = null;
            _data = null;
            // The form is modeless and topmost so it stays visible while the terminal is used.
            // CaptureData or a failed key exchange closes it.
            _frmCardSwipe = new frmCardSwipe();
            _frmCardSwipe.Instructions = GlobalMessages.TerminalReady;
            _frmCardSwipe.StartPosition = FormStartPosition.CenterScreen;
            _frmCardSwipe.HideCancelLink = true;
            _frmCardSwipe.TopMost = true;
            _frmCardSwipe.Show();
            string storeId;
            string apiToken;
            if (!GetStoreIdAndApiToken(out storeId, out apiToken))
            {
                _message = GlobalMessages.StoreIdApiTokenError;
                AddLogEntry("Unable to get store id and api token");
                return 1;
            }
            // The form shows a key-exchange instruction while the call blocks, then returns to the
            // ready text.
            if (_storeId != storeId)
            {
                _frmCardSwipe.SetInstructions(GlobalMessages.TerminalKeyExchange);
                _storeId = storeId;
                _apiToken = apiToken;
                _terminal.ApiToken = _apiToken;
                _terminal.StoreId = _storeId;
                AddLogEntry("Exchanging keys with host");
                _terminal.KeyExchange(InitTerminalReceipt);
                _terminalInitReceipt.WaitOne();
                // A callback that delivers no receipt is taken as a successful exchange here.
                if (_receipt != null && _receipt.ErrorCode != 0)
                {
                    _frmCardSwipe.Close();
                    _storeId = null;
                    _message = GlobalMessages.KeyExchangeError;
                    AddLogEntry(string.Format(
                      "Unable to exchange keys with host, {0} {1}",
                      _receipt.ErrorCode,
                      TerminalException.GetErrorMessage(
                        _receipt.ErrorCode)));
                    return 1;
                }
                _frmCardSwipe.SetInstructions(GlobalMessages.TerminalReady);
            }
            return 0;
        }

        /// <summary>
        /// Performs no terminal action and always returns 0.
        /// </summary>
        public int Cancel()
        {
            return 0;
        }

        /// <summary>
        /// Starts the transaction chosen by the code stored in BeforeCaptureData: 12 runs
        /// CreditPreauth, 11 Purchase and 17 IndRefund. The unique number is the terminal order id
        /// and the caller's reference is passed alongside it. args is not read. Returns 0 on
        /// success, 1 when the terminal reports a cancellation or error 123, and 2 on any other
        /// failure.
        /// </summary>
        public int CaptureData(string args)
        {
            switch (Convert.ToInt32(_transactioncode))
            {
                case 12:
                    _terminal.CreditPreauth(_uniqueNumber,
                                            _amount,
                                            null,
                                            null,
                                            null,
                                            _orderNumber,
                                            null,
                                            null,
                                            TransactionTerminalReceipt);
                    break;
                case 11:
                    _terminal.Purchase(_uniqueNumber,
                                       _amount,
                                       null,
                                       null,
                                       null,
                                       _orderNumber,
                                       null,
                                       null,
                                       TransactionTerminalReceipt);
                    break;
                case 17:
                    _terminal.IndRefund(_uniqueNumber,
                                        _amount,
                                        null,
                                        null,
                                        null,
                                        _orderNumber,
                                        null,
                                        null,
                                        TransactionTerminalReceipt);
                    break;
                // Any other code, including 0 from a null code, is refused before the terminal is
                // contacted.
                default:
                    _frmCardSwipe.Close();
                    _message = GlobalMessages.OperationError;
                    AddLogEntry(string.Format("Transaction not supported {0}", _transactioncode));
                    return 2;
            }
            // Blocks until TransactionTerminalReceipt stores the result. There is no timeout here
            // beyond the terminal's own.
            _terminalTrxReceipt.WaitOne();
            if (_receipt == null)
            {
                _frmCardSwipe.Close();
                _message = GlobalMessages.ReceiptError;
                AddLogEntry("Receipt NULL");
                return 2;
            }
            if (_receipt.ErrorCode != 0)
            {
                // A cancellation or error 123 still prints a receipt and leaves Message empty, so
                // the caller can tell this outcome (1) from a failure (2).
                if (_receipt.ErrorCode == TerminalException.ErrorCodes.TerminalResponseCancelled ||
                    _receipt.ErrorCode == (TerminalException.ErrorCodes)123)
                {
                    PrintReceipt();
                    _frmCardSwipe.Close();
                    _message = "";
                    AddLogEntry(string.Format(
                      "Receipt error {0} {1}",
                      _receipt.ErrorCode,
                      TerminalException.GetErrorMessage(
                        _receipt.ErrorCode)));
                    return 1;
                }
                _frmCardSwipe.Close();
                _message = GlobalMessages.ReceiptError;
                AddLogEntry(string.Format(
                  "Receipt error {0} {1}",
                  _receipt.ErrorCode,
                  TerminalException.GetErrorMessage(
                    _receipt.ErrorCode)));
                return 2;
            }
            PrintReceipt();
            // After success, the receipt's identifiers replace the request's, and the vault lookup
            // below uses them.
            _txnNumber = _receipt.TransactionNo;
            _orderNumber = _receipt.OrderId;
            string cardNumber;
            string expDate;
            if (!GetCardData(_orderNumber, _txnNumber, out cardNumber, out expDate))
            {
                _frmCardSwipe.Close();
                _message = GlobalMessages.VaultError;
                AddLogEntry("Unable to get card data");
                return 2;
            }
            _cardNumber = cardNumber;
            // Swaps the two 2-character halves of the vault expiry date, for example "2512"
            // becomes "1225". A value shorter than four characters throws
            // ArgumentOutOfRangeException.
            _expDate = expDate.Substring(2, 2) + expDate.Substring(0, 2);
            // Unlike the request-based methods, the record is only stored and read by the caller
            // through Data.
            _data = string.Format(
              "AT={0}," +
              "AMT={1}," +
              "AC={2}," +
              "CT={3}," +
              "IC={4}," +
              "LANG={5}," +
              "OID={6}," +
              "RN={7}," +
              "RC={8}," +
              "TID={9}," +
              "TN={10}," +
              "DATE={11}," +
              "TIME={12}," +
              "TT={13}," +
              "CVMI={14}," +
              "TSI={15}," +
              "TVR={16}," +
              "ARQC={17}," +
              "PE={18}," +
              "AID={19}," +
              "AL={20}," +
              "APN={21}," +
              "MSG={22}",
              _receipt.AccountType,
              _receipt.Amount,
              _receipt.AuthCode,
              _receipt.CardType,
              _receipt.IsoCode,
              _receipt.Lang,
              _receipt.OrderId,
              _receipt.RefNum,
              _receipt.ResponseCode,
              _receipt.TerminalId,
              _receipt.TransactionNo,
              _receipt.TransDate,
              _receipt.TransTime,
              _receipt.TransType,
              _receipt.CvmIndicator,
              _receipt.TSI,
              _receipt.TvrTCACC,
              _receipt.ARQC,
              _receipt.PanEntry,
              _receipt.Aid,
              _receipt.AppLabel,
              _receipt.AppPreferredName,
              _receipt.Message);
            _frmCardSwipe.Close();
            return 0;
        }

        /// <summary>
        /// Full card number from the vault lookup, or null before a successful capture.
        /// </summary>
        public string CardNumber { get { return _cardNumber; } }

        /// <summary>
        /// Fixed label returned in place of a real cardholder name.
        /// </summary>
        public string CardholderName
        {
            get
            {
                return "TRACK SWIPE";
            }
        }

        /// <summary>
        /// Returns 1 when no matching COM port is found. Otherwise it builds and configures the
        /// terminal and blocks until the ready callback fires, then returns 0. HOST should already
        /// be set by useQAHost because it is copied into the terminal here.
        /// </summary>
        public int Connect()
        {
			var commPort = GetCommPort(Moneris320.DEVICE_ID);
			if (commPort == null)
            {
                return 1;
            }
            AddLogEntry(HOST);
            AddLogEntry("Powering up terminal");
            // The events are created before the terminal so that any callback raised during
            // Initialize has an event to signal.
            _terminalReady = new System.Threading.AutoResetEvent(false);
            _terminalInitReceipt = new System.Threading.AutoResetEvent(false);
            _terminalTrxReceipt = new System.Threading.AutoResetEvent(false);
            _terminal = new Terminal(Language.French, TerminalReady);
            _terminal.Tip = false;
            // The port name gets a trailing colon, for example "COM3" becomes "COM3:".
            _terminal.SpedCommPort = commPort + ":";
            _terminal.Host = HOST;
            _terminal.MaxSwipes = 3;
            _terminal.CommandTimeout = 30;
            _terminal.PromptTimeout = 3;
            _terminal.SpedDisplayEvent += SpedDisplayEvent;
            _terminal.SpedPowerUpEvent += SpedPowerUpEvent;
            _terminal.Initialize();
            // Waits without a timeout, so Connect does not return until the terminal calls
            // TerminalReady.
            _terminalReady.WaitOne();
            return 0;
        }

        public string Data { get { return _data; } }

        /// <summary>
        /// Constant written into ExternalDevice.DeviceID of every request-based response.
        /// </summary>
        public string DeviceID
        {
            get
            {
                return "5";
            }
        }

        public string DeviceName
        {
            get
            {
                return GlobalMessages.DeviceName;
            }
        }

        /// <summary>
        /// Closes the terminal if Connect created it. Before Connect it does nothing and returns 0.
        /// </summary>
        public int Disconnect()
        {
            if (_terminal != null)
            {
                _terminal.Close();
            }
            return 0;
        }

        public IEventLog EventLog { set { _eventLog = value; } }

        /// <summary>
        /// Expiry in the rearranged form built by CaptureData, or null before a successful capture.
        /// </summary>
        public string ExpirationDate { get { return _expDate; } }

        /// <summary>
        /// Empty after a success or a cancellation; otherwise holds the GlobalMessages text for the
        /// last failure.
        /// </summary>
        public string Message { get { return _message; } }

        #endregion

        #region Private Methods

        /// <summary>
        /// Ready callback passed to the Terminal constructor; it releases the wait in Connect.
        /// </summary>
        private void TerminalReady()
        {
            AddLogEntry("Terminal ready");
            _terminalReady.Set();
        }

        private void SpedPowerUpEvent(object sender, EventArgs e)
        {
            AddLogEntry("Terminal powered up");
        }

        /// <summary>
        /// Display events from the terminal are subscribed but ignored.
        /// </summary>
        private void SpedDisplayEvent(object sender, SpedDisplayEventArgs e)
        {
        }

        /// <summary>
        /// Stores the receipt before calling Set, so the woken thread always sees this receipt in
        /// _receipt.
        /// </summary>
        private void InitTerminalReceipt(TerminalReceipt receipt)
        {
            AddLogEntry("Init receipt");
            _receipt = receipt;
            _terminalInitReceipt.Set();
        }

        /// <summary>
        /// Same pattern as InitTerminalReceipt, for transaction results. It overwrites any earlier
        /// receipt.
        /// </summary>
        private void TransactionTerminalReceipt(TerminalReceipt receipt)
        {
            AddLogEntry("Trx receipt");
            _receipt = receipt;
            _terminalTrxReceipt.Set();
        }

        /// <summary>
        /// Copies every receipt field into a new object for TerminalResponse. A null argument
        /// leaves the previous object in place, and a null Merchant leaves the merchant fields at
        /// their defaults.
        /// </summary>
        private void PopulateMonerisXMLResponseReceiptFields(ReceiptFields receiptFields)
        {
            if (receiptFields != null)
            {
                _monerisReceiptFields = null;
                _monerisReceiptFields = new MonerisReceiptType();
                if (receiptFields.Merchant != null)
                {
                    _monerisReceiptFields.MerchantAddress = receiptFields.Merchant.Address;
                    _monerisReceiptFields.MerchantCity = receiptFields.Merchant.City;
                    _monerisReceiptFields.MerchantName = receiptFields.Merchant.Name;
                    _monerisReceiptFields.MerchantState = receiptFields.Merchant.State;
                    _monerisReceiptFields.MerchantZip = receiptFields.Merchant.Zip;
                }
                _monerisReceiptFields.InvoiceNumber = receiptFields.InvoiceNumber;
                _monerisReceiptFields.TransType = receiptFields.TransType;
                _monerisReceiptFields.Type = receiptFields.Type;
                _monerisReceiptFields.Account = receiptFields.Account;
                _monerisReceiptFields.TransDate = receiptFields.TransDate;
                _monerisReceiptFields.TransTime = receiptFields.TransTime;
                _monerisReceiptFields.RefNum = receiptFields.RefNum;
                _monerisReceiptFields.AuthCode = receiptFields.AuthCode;
                _monerisReceiptFields.TipAmount = receiptFields.TipAmount;
                _monerisReceiptFields.CashbackAmount = receiptFields.CashbackAmount;
                _monerisReceiptFields.BalanceAmount = receiptFields.BalanceAmount;
                _monerisReceiptFields.Amount = receiptFields.Amount;
                _monerisReceiptFields.PartialAmount = receiptFields.PartialAmount;
                _monerisReceiptFields.AppPreferredName = receiptFields.AppPreferredName;
                _monerisReceiptFields.AppLabel = receiptFields.AppLabel;
                _monerisReceiptFields.CardPlan = receiptFields.CardPlan;
                _monerisReceiptFields.CardType = receiptFields.CardType;
                _monerisReceiptFields.EmvAID = receiptFields.EmvAID;
                _monerisReceiptFields.TvrARQC = receiptFields.TvrARQC;
                _monerisReceiptFields.TvrTCACC = receiptFields.TvrTCACC;
                _monerisReceiptFields.ARQC = receiptFields.ARQC;
                _monerisReceiptFields.TSI = receiptFields.TSI;
                _monerisReceiptFields.CardNumber = receiptFields.CardNumber;
                _monerisReceiptFields.Message = receiptFields.Message;
                _monerisReceiptFields.ResponseCode = receiptFields.ResponseCode;
                _monerisReceiptFields.SupplementalData = receiptFields.SupplementalData;
                _monerisReceiptFields.SupplementalData2 = receiptFields.SupplementalData2;
                _monerisReceiptFields.PanEntry = receiptFields.PanEntry;
                _monerisReceiptFields.CvmIndicator = receiptFields.CvmIndicator;
                _monerisReceiptFields.IsoCode = receiptFields.IsoCode;
            }
        }

        /// <summary>
        /// Returns the object built by the last PrintReceipt call, or null if no receipt has been
        /// printed.
        /// </summary>
        public object TerminalResponse
        {
            get { return _monerisReceiptFields; }
        }

        #endregion

        #region COM Ports Methods

        public string TerminalDLLPath
        {
            get;
            set;
        }

        /// <summary>
        /// Lists Plug and Play devices through WMI, keeps those whose caption contains search
        /// (case-sensitive), and reads each one's PortName from its registry Device Parameters key.
        /// Returns the first non-empty port name, or null when none matches or none has a port.
        /// </summary>
        private string GetCommPort(string search)
        {
            AddLogEntry("Searching COM ports");
            string commPort = null;
            using (System.Management.ManagementObjectSearcher searcher = new ManagementObjectSearcher(
              "SELECT * FROM Win32_PnPEntity WHERE DeviceID IS NOT NULL AND Caption IS NOT NULL"))
            {
                // The query already excludes null DeviceID and Caption, so the ToString calls here
                // do not meet nulls.
                var devices = searcher.Get()
                  .Cast<ManagementBaseObject>()
                  .ToList()
                  .Select(p => new
                  {
                      DeviceId = p["DeviceID"].ToString(),
                      Name = p["Caption"].ToString()
                  }).ToList();
                AddLogEntry("Devices: " + devices.Count().ToString());
                var list = devices.Where(t => t.Name.Contains(search));
                AddLogEntry("Matching Devices: " + list.Count().ToString());
                foreach (var l in list)
                {
                    AddLogEntry("Device name: " + l.Name);
                    AddLogEntry("Device id: " + l.DeviceId);
                    var key64 = @"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Enum\" +
                      l.DeviceId + @"\Device Parameters";
                    AddLogEntry("Reading registry:" + key64);
                    // Registry.GetValue returns null when the key is missing and the given default
                    // null when the value is missing, so the loop moves on to the next device.
                    commPort = (string)Registry.GetValue(key64, "PortName", null);
                    AddLogEntry("Comm Port:" + commPort);
                    if (!String.IsNullOrEmpty(commPort))
                    {
                        break;
                    }
                }
            }
            return commPort;
        }

        #endregion

        #region Comm Methods

        /// <summary>
        /// Prefixes each message with the device name. Nothing is written until EventLog has been
        /// set.
        /// </summary>
        private void AddLogEntry(string message)
        {
            if (this != null && _eventLog != null && DeviceName != null)
            {
                _eventLog.WriteEntry(string.Format("{0}: {1}", DeviceName, message));
            }
        }

        /// <summary>
        /// Runs the account query for the merchant id and key cached by the calling method, and
        /// reads store_id and api_token from the first terminal configuration. For example,
        /// Settings "store_id=S1;api_token=T1" gives "S1" and "T1". Any failure is logged and
        /// returns false.
        /// </summary>
        private bool GetStoreIdAndApiToken(out string storeId, out string apiToken)
        {
            storeId = null;
            apiToken = null;
            bool rc = false;
            try
            {
                // _accountInfo is replaced even when the checks below fail, so PrintReceipt always
                // sees the latest query result.
                _accountInfo = Van.GetAccountQuery("DEMO", _merchantid, _merchantkey);
                // Only the response indicator "A" continues; any other value is logged with the
                // service's own message.
                if (_accountInfo.Response.ResponseIndicator != "A")
                {
                    throw new Exception(_accountInfo.Response.ResponseMessage);
                }
                if (_accountInfo.CreditCardTerminalConfigurations == null ||
                  _accountInfo.CreditCardTerminalConfigurations.Count() == 0)
                {
                    throw new Exception("No credit card terminal found for account");
                }
                // The settings string is ';'-separated, so swapping ';' for '&' lets
                // ParseQueryString read it. A missing key yields null and is rejected below.
                var setting = Http.ParseQueryString(_accountInfo.CreditCardTerminalConfigurations[0].Settings.Replace(";", "&"));
                storeId = setting["store_id"];
                apiToken = setting["api_token"];
                if (storeId == null || apiToken == null)
                {
                    throw new Exception("Credit card terminal missing settings");
                }
                rc = true;
            }
            catch (Exception e)
            {
                AddLogEntry(e.Message);
            }
            return rc;
        }

        /// <summary>
        /// Makes two vault requests with HOST and the cached store credentials: ResTokenizeCC turns
        /// the order and transaction into a data key, and ResLookupFull uses that key to return the
        /// card number and expiry. Returns true only when both values are non-null; errors are
        /// logged and give false.
        /// </summary>
        private bool GetCardData(string order_id, string txn_number, out string cardnumber, out string expirationDate)
        {
            bool rc = false;
            cardnumber = null;
            expirationDate = null;
            AddLogEntry("ResTokenizeCC");
            var transactionA = new ResTokenizeCC(order_id, txn_number);
            var httpsPostRequestA = new HttpsPostRequest(HOST, _storeId, _apiToken, transactionA);
            string DataKey = null;
            try
            {
                AddLogEntry("   Request sent ...");
                var receiptA = httpsPostRequestA.GetReceipt();
                AddLogEntry("   Got receipt back");
                DataKey = receiptA.GetDataKey();
                AddLogEntry("   Got data back");
            }
            catch (Exception e)
            {
                AddLogEntry("ResTokenizeCC");
                AddLogEntry(e.Message);
                DataKey = null;
            }
            AddLogEntry("ResLookupFull");
            // Without a data key the second request is skipped.
            if (DataKey == null)
            {
                AddLogEntry("Token DataKey NULL");
                return rc;
            }
            var transactionB = new ResLookupFull(DataKey);
            var httpsPostRequestB = new HttpsPostRequest(HOST, _storeId, _apiToken, transactionB);
            Receipt receiptB = null;
            try
            {
                AddLogEntry("   Request sent ...");
                receiptB = httpsPostRequestB.GetReceipt();
                AddLogEntry("   Got receipt back");
                cardnumber = receiptB.GetResDataPan();
                AddLogEntry("   Got data back 1/2");
                expirationDate = receiptB.GetResDataExpdate();
                AddLogEntry("   Got data back 2/2");
                rc = cardnumber != null && expirationDate != null;
            }
            catch (Exception e)
            {
                AddLogEntry("ResLookupFull failed");
                AddLogEntry(e.Message);
            }
            return rc;
        }

        /// <summary>
        /// Keeps only letters and digits, and stops once the result is longer than 10 characters,
        /// so it holds at most 11. For example, "AB-12/34-5678-90" gives "AB123456789". Unicode
        /// letters also count as letters.
        /// </summary>
        private string FormatOrderNumber(string s)
        {
            string rc = "";
            foreach (char c in s)
            {
                if (rc.Length > 10)
                {
                    break;
                }
                if (char.IsLetterOrDigit(c))
                {
                    rc += c.ToString();
                }
            }
            return rc;
        }

        #endregion

        #region Receipt Methods

        /// <summary>
        /// Applies an XSLT file to an XML file and writes the result to outputFileName. DTDs are
        /// prohibited when reading the stylesheet, and XsltSettings(false, false) disables the
        /// document() function and embedded script. outputFileName must include a directory part,
        /// which is created if it does not exist.
        /// </summary>
        private void XsltTransform(
          string xmlFileName,
          string xsltFileName,
          string outputFileName,
          XsltArgumentList argList = null)
        {
            var xslt_transform = new XslCompiledTransform();
            var settings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Prohibit
            };
            var reader = XmlReader.Create(xsltFileName, settings);
            xslt_transform.Load(reader, new XsltSettings(false, false), null);
            if (!Directory.Exists(Path.GetDirectoryName(outputFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(outputFileName));
            }
            using (var streamWriter = new StreamWriter(outputFileName))
            {
                xslt_transform.Transform(xmlFileName, argList, streamWriter);
                streamWriter.Close();
            }
        }

        /// <summary>
        /// Keeps the last four characters and replaces the rest with 'X', for example
        /// "4519012345678901" becomes "XXXXXXXXXXXX8901". Shorter strings become all 'X', and null
        /// or empty gives "".
        /// </summary>
        private string Mask(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return "";
            }
            if (s.Length < 4)
            {
                return "".PadRight(s.Length, 'X');
            }
            return "".PadRight(s.Length - 4, 'X') + s.Substring(s.Length - 4);
        }

        /// <summary>
        /// Builds receipt fields from _receipt and the merchant data in _accountInfo, chooses
        /// French or English text from the receipt language, and stores the result for
        /// TerminalResponse. It then shows PDF receipts if the setting allows. Both _receipt and
        /// _accountInfo must be non-null.
        /// </summary>
        private void PrintReceipt()
        {
            var fields = new ReceiptFields
            {
                Merchant = new ReceiptMerchant
                {
                    Address = _accountInfo.Company.Address.AddressLine1,
                    City = _accountInfo.Company.Address.City,
                    Name = _accountInfo.Company.Name,
                    State = _accountInfo.Company.Address.State,
                    Zip = _accountInfo.Company.Address.ZipCode
                }
            };
            var isFrench = false;
            if (!string.IsNullOrEmpty(_receipt.Lang))
            {
                // Only the exact value "French" selects French text; any other or missing language
                // gives English.
                isFrench = (_receipt.Lang == "French");
            }
            var isCreditCard = false;
            if (!string.IsNullOrEmpty(_receipt.AccountType))
            {
                // Account types 1 and 2 get chequing or savings labels, and 4 marks a card account
                // whose label is refined by CardType. A non-numeric value throws FormatException.
                switch (Convert.ToInt32(_receipt.AccountType))
                {
                    case 1:
                        fields.Account = isFrench ? "CHEQUE" : "CHEQUING";
                        break;
                    case 2:
                        fields.Account = isFrench ? "EPARGNE" : "SAVINGS";
                        break;
                    case 4:
                        isCreditCard = true;
                        fields.Account = "CREDIT CARD";
                        if (!string.IsNullOrEmpty(_receipt.CardType))
                        {
                            switch (_receipt.CardType.Trim())
                            {
                                case "P":
                                    fields.Account = "DEBIT";
                                    break;
                                case "V":
                                    fields.Account = "VISA";
                                    break;
                                case "M":
                                    fields.Account = "MASTERCARD";
                                    break;
                                case "AX":
                                    fields.Account = "AMERICAN EXPRESS";
                                    break;
                                case "SE":
                                    fields.Account = "SEARS";
                                    break;
                                case "DC":
                                    fields.Account = "DINERS";
                                    break;
                                case "NO":
                                    fields.Account = "DISCOVER/NOVUS";
                                    break;
                                case "C1":
                                    fields.Account = "JAPAN CREDIT BUREAU";
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            var isDebit = false;
            // isDebit compares the untrimmed card type with "P", while the label switch above
            // trims it first.
            if (!string.IsNullOrEmpty(_receipt.CardType) && _receipt.CardType == "P")
            {
                isDebit = true;
            }
            if (!string.IsNullOrEmpty(_receipt.TransType))
            {
                // Transaction type codes from the terminal map to a label; unknown codes leave
                // Type unset until the fallback further down.
                switch (_receipt.TransType)
                {
                    case "00":
                        fields.Type = isFrench ? "ACHAT" : "PURCHASE";
                        break;
                    case "01":
                        fields.Type = isFrench ? "PRE-AUTORISATION" : "PRE-AUTHORIZATION";
                        break;
                    case "02":
                        fields.Type = "PRE-AUTH COMPLETION";
                        break;
                    case "04":
                        fields.Type = isFrench ? "REMISE D'ACHAT" : "REFUND";
                        break;
                    case "11":
                        fields.Type = isFrench ? "CORRECTION D'ACHAT" : "PURCHASE CORRECTION";
                        break;
                    default:
                        break;
                }
            }
            fields.TransType = _receipt.TransType;
            // Callers run PrintReceipt before copying the receipt's OrderId into _orderNumber, so
            // the invoice shows the reference that was sent.
            fields.InvoiceNumber = string.IsNullOrEmpty(_orderNumber) ? "" : _orderNumber;
            fields.Amount = string.IsNullOrEmpty(_receipt.Amount) ? "0.00" : _receipt.Amount;
            fields.AppLabel = _receipt.AppLabel;
            fields.AppPreferredName = _receipt.AppPreferredName;
            fields.ARQC = _receipt.ARQC;
            fields.AuthCode = _receipt.AuthCode;
            // Missing date or time fall back to the local clock in MM/dd/yyyy and HH:mm:ss.
            fields.TransDate = string.IsNullOrEmpty(_receipt.TransDate) ? DateTime.Now.ToString("MM/dd/yyyy") : _receipt.TransDate;
            fields.TransTime = string.IsNullOrEmpty(_receipt.TransTime) ? DateTime.Now.ToString("HH:mm:ss") : _receipt.TransTime;
            fields.EmvAID = _receipt.Aid;
            fields.RefNum = _receipt.RefNum;
            fields.TipAmount = string.IsNullOrEmpty(_receipt.TipAmount) ? "0.00" : _receipt.TipAmount;
            fields.TSI = _receipt.TSI;
            fields.TvrARQC = _receipt.TvrARQC;
            fields.TvrTCACC = _receipt.TvrTCACC;
            // The second TVR is shown only when it differs from the first and the transaction
            // completed without error.
            if (fields.TvrARQC == fields.TvrTCACC || _receipt.ErrorCode != 0)
            {
                fields.TvrTCACC = "";
            }
            if (_receipt.ErrorCode == 0)
            {
                if (!string.IsNullOrEmpty(_receipt.ResponseCode))
                {
                    // Response codes above 49 also hide the second TVR. The same 0 to 49 range
                    // marks approval in the message logic below.
                    if ((Convert.ToInt32(_receipt.ResponseCode) > 49))
                    {
                        fields.TvrTCACC = "";
                    }
                }
            }
            // Twelve 'X' characters are prefixed to Pan, so "1234" prints as "XXXXXXXXXXXX1234".
            fields.CardNumber = string.IsNullOrEmpty(_receipt.Pan) ? "" : "".PadRight(12, 'X') + _receipt.Pan;
            fields.ResponseCode = _receipt.ResponseCode;
            fields.PanEntry = _receipt.PanEntry == "Q" ? "C" : _receipt.PanEntry;
            fields.CardType = _receipt.CardType == null ? null : _receipt.CardType.Trim();
            // An empty CVM indicator becomes a single space rather than an empty field.
            fields.CvmIndicator = _receipt.CvmIndicator == null || _receipt.CvmIndicator.Length == 0 ? " " : _receipt.CvmIndicator;
            fields.IsoCode = _receipt.IsoCode;
            // When the receipt carries no type, the stored transaction code decides: 16 and 17 map
            // to refund, 12 to preauth, 13 and 15 to completion, 11 to purchase and 4 to
            // correction. The request-based methods never set this code, so they see whatever
            // BeforeCaptureData stored last.
            if (string.IsNullOrEmpty(fields.TransType))
            {
                switch (Convert.ToInt32(_transactioncode))
                {
                    case 16:
                        fields.TransType = "04";
                        fields.Type = isFrench ? "REMISE D'ACHAT" : "REFUND";
                        break;
                    case 17:
                        fields.TransType = "04";
                        fields.Type = isFrench ? "REMISE D'ACHAT" : "REFUND";
                        break;
                    case 12:
                        fields.TransType = "01";
                        fields.Type = isFrench ? "PRE-AUTORISATION" : "PRE-AUTHORIZATION";
                        break;
                    case 13:
                        fields.TransType = "02";
                        fields.Type = "PRE-AUTH COMPLETION";
                        break;
                    case 11:
                        fields.TransType = "00";
                        fields.Type = isFrench ? "ACHAT" : "PURCHASE";
                        break;
                    case 15:
                        fields.TransType = "02";
                        fields.Type = "PRE-AUTH COMPLETION";
                        break;
                    case 4:
                        fields.TransType = "11";
                        fields.Type = isFrench ? "CORRECTION D'ACHAT" : "PURCHASE CORRECTION";
                        break;
                    default:
                        break;
                }
            }
            // For a card account that is not debit: a response code from 0 to 49 is approved, any
            // other code is not approved, and a terminal error means not completed. The auth code
            // is cleared whenever the result is not approved.
            if (isCreditCard && !isDebit)
            {
                if (_receipt.ErrorCode == 0)
                {
                    if (!string.IsNullOrEmpty(_receipt.ResponseCode) &&
                      Convert.ToInt32(_receipt.ResponseCode) >= 0 &&
                      Convert.ToInt32(_receipt.ResponseCode) <= 49)
                    {
                        fields.Message = isFrench ? "APPROUVEE - MERCI" : "APPROVED - THANK YOU";
                    }
                    else
                    {
                        fields.AuthCode = "";
                        fields.Message = isFrench ? "OPERATION REFUSEE" : "TRANSACTION NOT APPROVED";
                    }
                }
                else
                {
                    fields.Message = isFrench ? "OPERATION NON COMPLETEE" : "TRANSACTION NOT COMPLETED";
                    fields.AuthCode = "";
                }
            }
            else
            {
                // Debit and other accounts use the same approval range. Otherwise the listed ISO
                // codes mean a decline, response code 990 gets its own wording, other codes mean
                // not completed, and a terminal error is reported as cancelled. For example,
                // ResponseCode "481" with IsoCode "51" prints "TRANSACTION NOT APPROVED".
                if (_receipt.ErrorCode == 0)
                {
                    if (!string.IsNullOrEmpty(_receipt.ResponseCode) &&
                      Convert.ToInt32(_receipt.ResponseCode) >= 0 &&
                      Convert.ToInt32(_receipt.ResponseCode) <= 49)
                    {
                        fields.Message = isFrench ? "APPROUVEE - MERCI" : "APPROVED - THANK YOU";
                    }
                    else if (!string.IsNullOrEmpty(_receipt.IsoCode) &&
                      (_receipt.IsoCode == "5" ||
                      _receipt.IsoCode == "51" ||
                      _receipt.IsoCode == "54" ||
                      _receipt.IsoCode == "55" ||
                      _receipt.IsoCode == "57" ||
                      _receipt.IsoCode == "58" ||
                      _receipt.IsoCode == "61" ||
                      _receipt.IsoCode == "62" ||
                      _receipt.IsoCode == "65" ||
                      _receipt.IsoCode == "75" ||
                      _receipt.IsoCode == "82" ||
                      _receipt.IsoCode == "92"))
                    {
                        if (!string.IsNullOrEmpty(_receipt.ResponseCode) && _receipt.ResponseCode == "990")
                        {
                            fields.Message = isFrench ? "REFUSEE PAR LA CARTE" : "DECLINED BY CARD";
                        }
                        else
                        {
                            fields.Message = isFrench ? "OPERATION REFUSEE" : "TRANSACTION NOT APPROVED";
                        }
                        fields.AuthCode = "";
                    }
                    else
                    {
                        fields.Message = isFrench ? "OPERATION NON COMPLETEE" : "TRANSACTION NOT COMPLETED";
                        fields.AuthCode = "";
                    }
                }
                else
                {
                    fields.Message = isFrench ? "OPERATION ANNULEE" : "TRANSACTION CANCELLED";
                }
            }
            // The entry mode adds a note to the second supplemental line; unknown modes add
            // nothing.
            if (!string.IsNullOrEmpty(_receipt.PanEntry))
            {
                switch (_receipt.PanEntry.Trim())
                {
                    case "Q":
                        fields.SupplementalData2 = isFrench ? "DEFAILLANCE CARTE A A PUCE" : "Chip card malfunction";
                        break;
                    case "F":
                        fields.SupplementalData2 = isFrench ? "CARTE A PUCE GLISSEE" : "Chip card swiped";
                        break;
                    case "G":
                        fields.SupplementalData2 = isFrench ? "CARTE A PUCE TAPEE" : "Chip card keyed";
                        break;
                    case "T":
                        fields.SupplementalData2 = "";
                        break;
                    case "H":
                        fields.SupplementalData2 = "NO Signature Transaction";
                        break;
                    default:
                        break;
                }
            }
            // These checks run in order and each later match overwrites SupplementalData. A PIN
            // note is cleared for debit refunds, and response codes 990 or 991 replace it.
            if (!string.IsNullOrEmpty(_receipt.CvmIndicator) &&
              (_receipt.CvmIndicator == "P" || _receipt.CvmIndicator == "B"))
            {
                fields.SupplementalData = isFrench ? "VERIFIEE PAR NIP" : "Verified by PIN";
            }
            if (!string.IsNullOrEmpty(_receipt.CardType) &&
              !string.IsNullOrEmpty(_receipt.TransType) &&
              _receipt.CardType.Trim() == "P" && _receipt.TransType == "04")
            {
                fields.SupplementalData = "";
            }
            if (!string.IsNullOrEmpty(_receipt.ResponseCode) &&
              _receipt.ResponseCode == "990")
            {
                fields.SupplementalData = isFrench ? "REFUSEE PAR LA CARTE - 990" : "DECLINED BY CARD - 990";
            }
            if (!string.IsNullOrEmpty(_receipt.ResponseCode) &&
              _receipt.ResponseCode == "991")
            {
                fields.SupplementalData = isFrench ? "OPERATION REFUSEE 991" : "CARD REMOVED - 991";
            }
            // PanEntry is normalized again after the checks above, so it is never null and "Q" is
            // always shown as "C".
            fields.PanEntry = fields.PanEntry == null ? "" : fields.PanEntry;
            fields.PanEntry = fields.PanEntry == "Q" ? "C" : fields.PanEntry;
            // Publishes the fields through TerminalResponse before any PDF is produced.
            PopulateMonerisXMLResponseReceiptFields(fields);
            // The setting is a nullable flag. Only an explicit true shows the PDF receipt, called
            // twice with the second argument false and then true.
            if (GlobalVariables._settings.AutomaticallyPrintEMVReceipt != null)
            {
                if (GlobalVariables._settings.AutomaticallyPrintEMVReceipt.Value)
                {
                    ReceiptGenerator.ShowPdfReceipt(fields, false, _eventLog);
                    ReceiptGenerator.ShowPdfReceipt(fields, true, _eventLog);
                }
            }

        }

        #endregion

        /// <summary>
        /// Leaves every field at its default. HOST stays null until useQAHost is called.
        /// </summary>
        public Moneris320()
        {
        }

        /// <summary>
        /// Chooses the test or production host for the terminal and the vault requests; it must run
        /// before Connect to take effect on the terminal. The warning is logged only if EventLog
        /// was set beforehand.
        /// </summary>
        public void useQAHost(bool useQA)
        {
            HOST = useQA ? "esqa.moneris.com" : "www3.moneris.com";
            if(useQA)
            {
                AddLogEntry("WARNING : UseMonerisQAHost property is set to TRUE!");
            }
        }
    }
}
