/*
 * Runs a Windows Forms wizard that collects single payments, multi-payment lists and vault data,
 * drives card and check devices and a global EMV card-present service, and hands each result back
 * to a waiting caller through the shared message state _ms. A Collect method builds the wizard
 * steps and shows the form. Next and Back build or walk the steps. Submit or a completed swipe
 * runs the controller's SubmitRequest on a background worker. EMV replies come either from a
 * payment control's completion event or from the service's response events; TransactionType and
 * swipedForce route them, and they become PaymentResponseType entries in PaymentsResponse.
 * Blocking EMV calls (void, capture, batch) start work on the thread pool and wait on
 * EMVResponseMRE, which a reply handler or the fault continuation sets, while ShowResponse,
 * GenerateReceiptResponse and FormClosing fill _ms and signal its Complete event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using CommonCL;
using CommonCL.Models;
using CommonCtrl;
using CreditCardCtrlCL;
using EMVCreditCardCtrlCL;
using NorvaRen.Client;
using NorvaRen.VAN;
using VirtualCheckCtrlCL;
using static NorvaRen.Client.Request_v1;
using static NorvaRen.Client.Response_v1;
using static NorvaRen.VAN.VanRequest_v1;
using static NorvaRen.VAN.VanResponse_v1;
using CreditCardPaymentType = NorvaRen.VAN.VanRequest_v1.CreditCardPaymentType;
using VirtualCheckPaymentType = NorvaRen.VAN.VanRequest_v1.VirtualCheckPaymentType;
using PaymentType = NorvaRen.Client.Request_v1.PaymentType;
using PaymentResponseType = NorvaRen.Client.Response_v1.PaymentResponseType;
using WizardCtrl = CommonCtrl.WizardCtrl;
using ImageConverter = CommonCtrl.ImageConverter;

namespace BrimeVia
{
    /// <summary>
    /// The form plays the view role for _controller and inherits the PA-DSS inactivity timeout from
    /// frmWizardBase (OnPaDssTimeout, PaDssTimeoutInterval).
    /// </summary>
    public class frmWizardView : frmWizardBase, ICytaNixView
    {
        #region Constructors

        /// <summary>
        /// Each Collect method that builds a wizard resizes the form to 695 by 550 before adding
        /// it, so every view opens at the same size.
        /// </summary>
        private const int WIZARD_FORM_WIDTH  = 695;
        private const int WIZARD_FORM_HEIGHT = 550;
        /// <summary>
        /// Both handlers are attached to the global EMV service as soon as the form exists, so a
        /// reply can reach it before it is shown. Dispose removes the same two handlers, and OnLoad
        /// removes the transaction handler again for a top-level multi-payment form.
        /// </summary>
        public frmWizardView()
        {

            InitializeComponent();

            this._vanRequest = new VanRequest_v1();
            this.StartPosition = FormStartPosition.CenterScreen;
            
            // Keeps the wizard above other windows; CollectCanadaPinDebitMacReversal clears this
            // and ShowResponse sets it back.
            this.TopMost = true;

            // Starting with true makes ProcessEMVCompleted, not the service's transaction event,
            // handle a FORCE reply; cardPresentEMVService_OnTransactionResponseReceived only
            // processes FORCE while this is false.
            this.swipedForce = true;

            if (GlobalVariables.cardPresentEMVService != null)
            {
                GlobalVariables.cardPresentEMVService.OnBatchResponseReceived += cardPresentEMVService_OnBatchResponseReceived;
                GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived += cardPresentEMVService_OnTransactionResponseReceived;
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Steps are added by a Collect method before the form is shown; selecting index 0 here
        /// makes the view open on its first step.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            this._wizard.ActiveStepIndex = 0;

            base.OnShown(e);
        }

        /// <summary>
        /// Only the background worker is set up here. DoWork runs the controller off the UI thread,
        /// and RunWorkerCompleted runs back on the thread that started it to open the AVS/CVV void
        /// prompt.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.bgwSubmit = new System.ComponentModel.BackgroundWorker();
            this.bgwSubmit.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwSubmit_DoWork);
            this.bgwSubmit.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwSubmit_RunWorkerCompleted);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// A top-level multi-payment form drops the transaction handler the constructor added, so
        /// service replies for the child that edits a row are not processed by the parent too.
        /// VoidEMVMultiPayments adds the handler back before it voids anything.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (GlobalVariables.cardPresentEMVService != null)
                if (this._viewType == VIEW_TYPE.MULTIPAYMENT)
                {
                    if (!this._isMultiPaymentChild)
                        GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived -= cardPresentEMVService_OnTransactionResponseReceived;
                }
            this.FormClosing += frmWizardView_FormClosing;


            base.OnLoad(e);
        }


        /// <summary>
        /// Abort is set before the base timeout logic runs, so that frmWizardView_FormClosing
        /// reports TIMEOUT instead of CANCELLED when the form closes.
        /// </summary>
        protected override void OnPaDssTimeout(EventArgs e)
        {
            DialogResult = DialogResult.Abort;

            base.OnPaDssTimeout(e);
        }

        /// <summary>
        /// OK means the result has already been settled by ShowResponse, a child's submit or
        /// MultiPaymentClose, so nothing is overwritten. A child leaves _ms alone because its
        /// parent owns the caller's state. For a top-level form any other close is reported, with
        /// Abort mapped to TIMEOUT and everything else (the Cancel button, the window's close box)
        /// to CANCELLED. Complete is then signalled so the waiting caller wakes, and any exception
        /// is only logged.
        /// </summary>
        private void frmWizardView_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
                    return;
                if (!this._isMultiPaymentChild)
                {
                    if (this.DialogResult == System.Windows.Forms.DialogResult.Abort)
                    {
                        this._ms.Message._response =
                            ModuleResult.ToString(ModuleResult.MODULE_RESULTS.TIMEOUT);
                        this._ms.ReturnValue = (int)ModuleResult.MODULE_RESULTS.TIMEOUT;
                    }
                    else
                    {
                        this._ms.Message._response = ModuleResult.ToString(ModuleResult.MODULE_RESULTS.CANCELLED);
                        this._ms.ReturnValue = (int)ModuleResult.MODULE_RESULTS.CANCELLED;
                    }
                    this._ms.Complete.Set();
                }
            }
            catch (Exception ex) { this._eventLog.WriteEntry("frmWizardView_FormClosing: " + ex.ToString()); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Parses the profile's Settings string as a URL query string on every read. For example,
        /// 'device_id=7&amp;default_country=CA' gives device_id '7'. Without a profile or settings
        /// it returns an empty collection, whose indexer gives null for any key; the null checks on
        /// device_id and default_country rely on that.
        /// </summary>
        private NameValueCollection ApplicationProfileSettings
        {
            get
            {
                NameValueCollection settings = null;

                if (this._applicationProfile != null && this._applicationProfile.Settings != null)
                {
                    settings = HttpUtility.ParseQueryString(this._applicationProfile.Settings);
                }
                else
                {
                    settings = new NameValueCollection();
                }

                return settings;
            }
        }

        /// <summary>
        /// Loads the device the application profile names by device_id, only when user settings are
        /// not in force. The frmMain check matters because frmMain can be unset on child forms.
        /// </summary>
        private void LoadProfileDevice()
        {
            if (!GlobalVariables._settings.UseUserSettings && ApplicationProfileSettings["device_id"] != null && this.frmMain != null)
            {
                // Load device specified by the AppProfile?
                this.frmMain.LoadCardSwipeDeviceById(ApplicationProfileSettings["device_id"]);
            }
        }

        /// <summary>
        /// The card device in use; the profile's device is loaded first, as the Collect methods load
        /// it, so that the controller decides on it before any of them has run.
        /// </summary>
        public string DeviceID
        {
            get
            {
                LoadProfileDevice();
                if (frmMain._creditCardDevice == null)
                {
                    return null;
                }
                else
                {
                    return frmMain._creditCardDevice.DeviceID;
                }
            }
        }

        /// <summary>
        /// Reads the module type from the process-wide GlobalVariables, not from this form, so
        /// every wizard instance reports the same value.
        /// </summary>
        public VanRequest_v1.CytaNixModuleType CytaNixModule
        {
            get { return CommonCL.GlobalVariables._module; }
        }

        /// <summary>
        /// Filled only by CollectCVV when its dialog returns OK; until then it is null.
        /// </summary>
        public string Cvv
        {
            get
            {
                return this._cvv;
            }
        }

        /// <summary>
        /// Holds the responses waiting for the AVS/CVV void prompt. bgwSubmit_RunWorkerCompleted
        /// opens frmAvsCvvVoid whenever this is non-null and passes it only element 0.
        /// </summary>
        public NorvaRen.Client.Response_v1.PaymentResponseType[] AvsCvvVoidPayments
        {
            get
            {
                return this._avsCvvVoidPayments;
            }
            set
            {
                this._avsCvvVoidPayments = value;
            }
        }

        /// <summary>
        /// Set by the Collect methods for stored payments and vaults, and by wizard_NextClicked
        /// from the user's choice on the payment type step.
        /// </summary>
        public PAYMENT_TYPE PaymentType
        {
            get
            {
                return this._paymentType;
            }
        }

        /// <summary>
        /// Supplies the card and check devices and the ISO 3166 list. Most paths dereference it
        /// directly and only LoadProfileDevice tests it for null, so it must be set before any
        /// Collect call.
        /// </summary>
        public frmMain frmMain { get; set; }
        

        /// <summary>
        /// The Collect methods read _ui.SinglePayment and _ui.VaultOperation without checks, so
        /// this must be set before any of them runs; child forms get the parent's value.
        /// </summary>
        public UIType UI
        {
            set
            {
                this._ui = value;
            }
        }

        /// <summary>
        /// Passed to each non-EMV card control created for a payment.
        /// </summary>
        public TerminalDebitConfigurationType TerminalDebitConfiguration
        {
            set
            {
                this._terminalDebitConfiguration = value;
            }
        }

        /// <summary>
        /// Supplies the branding logo, the Settings query string and, in CreateEMVReceipt, the
        /// Application used for receipt queries.
        /// </summary>
        public ApplicationProfileResposeType ApplicationProfile
        {
            set
            {
                this._applicationProfile = value;
            }
        }

        public AccountQueryResponseType AccountQuery
        {
            set
            {
                this._accountQuery = value;
            }
        }

        /// <summary>
        /// The request the controller submits. The Collect methods and the Next step fill its
        /// payment arrays and VaultProcess, and a parent multi-payment form reads a child's first
        /// payment from it after the child closes with OK.
        /// </summary>
        public VanRequest_v1 VanRequest
        {
            get
            {
                return this._vanRequest;
            }
        }
        #region Event Log Methods

        private delegate void ShowBusyMethod(bool busy);

        /// <summary>
        /// Can be called from any thread. Off the UI thread it re-invokes itself through Invoke, so
        /// the caller blocks until the wizard and cursor are updated. It does nothing before a
        /// Collect method has created _wizard.
        /// </summary>
        public void ShowBusy(bool busy)
        {
            if (this.InvokeRequired)
            {
                ShowBusyMethod dd = new ShowBusyMethod(ShowBusy);
                this.Invoke(dd, busy);
            }
            else
            {
                if (this._wizard != null)
                {
                    this._wizard.ShowBusy(busy);

                    if (busy)
                    {
                        this.Cursor = Cursors.WaitCursor;
                    }
                    else
                    {
                        this.Cursor = Cursors.Default;
                    }
                }

            }
        }

        /// <summary>
        /// Copied into each wizard built afterwards and into child edit forms, so set it before a
        /// Collect call.
        /// </summary>
        public String SupportUrl
        {
            set
            {
                this._supportUrl = value;
            }
        }

        /// <summary>
        /// Changes DefaultThreadCurrentUICulture for the whole app domain, which affects threads
        /// that have not set their own culture. A name that CultureInfo rejects falls back to EN. A
        /// null value also resets to EN but keeps the previously stored languageid.
        /// </summary>
        public string LanguageID
        {
            get { return languageid; }
            set
            {
                if (value != null)
                {
                    languageid = value;
                    _eventLog.WriteEntry("Requested Language: " + value);
                    try
                    {
                        // MapCulture widens a bare language code first, so 'fr' reaches
                        // CultureInfo as 'fr-CA'.
                        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo(MapCulture(value));
                    }
                    catch (System.Exception)
                    {
                        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("EN");
                    }
                }
                else //language code is empty
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("EN");
            }
        }

        /// <summary>
        /// Prefixes are matched without regard to case through ToLower: 'es', 'ES-MX' and 'Es' all
        /// become 'es-PR', any name starting with 'fr' becomes 'fr-CA', and every other name, such
        /// as 'en-US', comes back unchanged. name must not be null; LanguageID checks that first.
        /// </summary>
        private string MapCulture(string name)
        {
            if (name.ToLower().StartsWith("es"))
                name = "es-PR"; // fall back on Spanish by default
            else if (name.ToLower().StartsWith("fr"))
                name = "fr-CA";
            return name;
        }

        #endregion

        #endregion

        #region Constants and Dependancy imports
        /// <summary>
        /// Win32 mouse_event from user32; only SendClick uses it, with the two button flags below.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void mouse_event(UInt32 dwFlags, UInt32 dx, UInt32 dy, UInt32 dwData, IntPtr dwExtraInfo);

        private const UInt32 MOUSEEVENTF_LEFTDOWN = 0x02;
        private const UInt32 MOUSEEVENTF_LEFTUP = 0x04;

        /// <summary>
        /// Transaction type codes compared with TransactionType to route EMV service replies, and
        /// written into TransactionBase.TransactionType for voids. The reply handler acts on these
        /// three values and on no other.
        /// </summary>
        private const string VOID = "04";
        private const string FORCE = "15";
        private const string nonUICAPTURE = "03";

        /// <summary>
        /// Moves the system cursor to the given screen point, then sends a left press and release
        /// with zero offsets and no move flag, so the click lands where the cursor now is. It is
        /// static and acts on the desktop, not on this form.
        /// </summary>
        public static void SendClick(Point location)
        {
            Cursor.Position = location;
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, IntPtr.Zero);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, IntPtr.Zero);
        }

        #endregion

        #region Public Methods

        #region Payment Type



        /// <summary>
        /// Builds a one-step wizard holding only the payment type choice. The payment steps are
        /// created later by wizard_NextClicked from _payment, so Submit stays disabled until then.
        /// Card and ACH are always offered; Check 21 is offered only when a virtual check device is
        /// loaded.
        /// </summary>
        public void CollectSinglePaymentData(PaymentType payment)
        {
            this._viewType = frmWizardView.VIEW_TYPE.PAYMENT;
            this.Size = new Size(WIZARD_FORM_WIDTH, WIZARD_FORM_HEIGHT);
            this._payment = payment;
            // Loads the profile's device now, so the card control built on Next can pick it up
            // from frmMain.
            LoadProfileDevice();

            WizardCtrl wiz = new WizardCtrl();
            wiz.SubmitClicked += wizard_SubmitClicked;
            wiz.CancelClicked += wizard_CancelClicked;
            wiz.NextClicked += wizard_NextClicked;
            wiz.BackClicked += wizard_BackClicked;

            if (this._applicationProfile != null && this._applicationProfile.Logo != null
                && this._applicationProfile.Logo.Length > 0)
                wiz.BrandingImage = ImageConverter.FromBase64String(this._applicationProfile.Logo);
            wiz.SupportUrl = this._supportUrl;

            PaymentTypeCtrl step = new PaymentTypeCtrl();
            step.AchEnabled = true;
            step.CreditCardEnabled = true;

            if (frmMain._virtualCheckDevice != null)
            {
                step.Check21Enabled = true;
            }

            wiz.AddWizardStep(step);
            wiz.SubmitButtonEnabled = false;
            this._wizard = wiz;
            this.Controls.Add(wiz);
            // The title and help link follow the transaction type code. A code that is not listed
            // leaves the title and help URL as they were, and Convert.ToInt32 throws on a code
            // that is not numeric.
            switch (Convert.ToInt32(payment.TransactionBase.TransactionType))
            {
                case (int)PAYMENT_OPERATIONS.SALE:
                    this.Text = "PCD - " + WindowTitles.Sale;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.SaleUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.AUTHORIZATION:
                    this.Text = "PCD - " + WindowTitles.Authorization;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.AuthUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.CAPTURE:
                    this.Text = "PCD - " + WindowTitles.CaptureByReference;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CaptureUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.FORCE:
                    this.Text = "PCD - " + WindowTitles.Force;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.ForceUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.CREDIT_BY_REFERENCE:
                    this.Text = "PCD - " + WindowTitles.CreditByReference;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CreditByReferenceUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.CREDIT:
                    this.Text = "PCD - " + WindowTitles.Credit;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CreditUrl);

                    break;
            }
            // A multi-payment child is shown modally by its parent through ShowDialog, so it must
            // not call Show here.
            if (!this._isMultiPaymentChild)
                this.Show();
        }

        /// <summary>
        /// Rebuilds an existing card payment as a two-step wizard, first amount and card, then
        /// billing, with no payment type step. The payment becomes the single entry of
        /// _vanRequest.CreditCardPayments, and the controls write into it, so the parent or the
        /// controller reads the edits from VanRequest. allowEditing false makes both steps
        /// read-only.
        /// </summary>
        public void CollectCreditCardSinglePaymentData(CreditCardPaymentType payment, bool allowEditing)
        {
            this._viewType = frmWizardView.VIEW_TYPE.PREVIOUS_PAYMENT;
            this.Size = new Size(WIZARD_FORM_WIDTH, WIZARD_FORM_HEIGHT);
            this._vanRequest.CreditCardPayments = new CreditCardPaymentType[1];
            this._vanRequest.CreditCardPayments[0] = payment;
            this._paymentType = PAYMENT_TYPE.CREDIT_CARD;

            LoadProfileDevice();

            WizardCtrl wiz = new WizardCtrl();
            wiz.SubmitClicked += wizard_SubmitClicked;
            wiz.CancelClicked += wizard_CancelClicked;
            wiz.NextClicked += wizard_NextClicked;
            wiz.BackClicked += wizard_BackClicked;

            if (this._applicationProfile != null && this._applicationProfile.Logo != null
                && this._applicationProfile.Logo.Length > 0)
                wiz.BrandingImage = ImageConverter.FromBase64String(this._applicationProfile.Logo);
            wiz.SupportUrl = this._supportUrl;

            SinglePaymentCtrl single = new SinglePaymentCtrl();
            single.UI = this._ui.SinglePayment.TransactionBase;
            single.TransactionBase = this._vanRequest.CreditCardPayments[0].TransactionBase;
            single.Level2 = this._vanRequest.CreditCardPayments[0].Level2;
            single.Level3 = this._vanRequest.CreditCardPayments[0].Level3;
            CreditCardCtrl ctrl = null;

            // The EMV control is used only when no card device is loaded and the EMV service
            // exists; a loaded device always takes the non-EMV path.
            if (frmMain._creditCardDevice == null && GlobalVariables.cardPresentEMVService != null)
            {
                ctrl = SetupEMVControl(single);
            }
            else
            {
                ctrl = SetupNonEMVCtrl();

                // The loaded device is attached only when the UI profile allows external devices;
                // otherwise the control is given no device.
                if (this._ui.SinglePayment.CanUseExternalDevice)
                {
                    ctrl.CreditCardDevice = frmMain._creditCardDevice;
                    ctrl.AutoStartSwipe = GlobalVariables._settings.AutomaticallyStartCreditCardDevice.GetValueOrDefault(false);
                }
            }

            ctrl.EventLog = _eventLog;
            // The amount step serves as both the total-amount and the Reference1 source;
            // CreateResponse later reads Reference1 from CAPIPaymentControl.Reference1Control.
            ctrl.TotalAmountControl = single;
            ctrl.Reference1Control = single;
            ctrl.ReadOnly = !allowEditing;
            ctrl.UI = this._ui.SinglePayment;
            ctrl.TerminalDebitConfiguration = this._terminalDebitConfiguration;
            ctrl.CreditCardPayment = this._vanRequest.CreditCardPayments[0];
            single.AddPaymentControl(ctrl);

            wiz.AddWizardStep(single);

            BillingInformationCtrl billing = new BillingInformationCtrl();
            billing.Log = this._eventLog;
            billing.Iso3166 = frmMain._iso3166;
            billing.UI = this._ui.SinglePayment.Customer;
            billing.Customer = this._vanRequest.CreditCardPayments[0].Customer;
            billing.ReadOnly = !allowEditing;
            if (ApplicationProfileSettings["default_country"] != null)
            {
                billing.DefaultCountryIsoCode = ApplicationProfileSettings["default_country"];
            }

            wiz.AddWizardStep(billing);
            // Linking billing to the card control lets CreateResponse take the customer from
            // CAPIPaymentControl.BillingInformation.
            ctrl.BillingInformation = billing;

            this._wizard = wiz;
            this.Controls.Add(wiz);
            // Same title and help mapping as CollectSinglePaymentData, keyed on the stored
            // payment's transaction type.
            switch (Convert.ToInt32(payment.TransactionBase.TransactionType))
            {
                case (int)PAYMENT_OPERATIONS.SALE:
                    this.Text = "PCD - " + WindowTitles.Sale;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.SaleUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.AUTHORIZATION:
                    this.Text = "PCD - " + WindowTitles.Authorization;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.AuthUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.CAPTURE:
                    this.Text = "PCD - " + WindowTitles.CaptureByReference;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CaptureUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.FORCE:
                    this.Text = "PCD - " + WindowTitles.Force;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.ForceUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.CREDIT_BY_REFERENCE:
                    this.Text = "PCD - " + WindowTitles.CreditByReference;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CreditByReferenceUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.CREDIT:
                    this.Text = "PCD - " + WindowTitles.Credit;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CreditUrl);

                    break;
            }
            if (!this._isMultiPaymentChild)
                this.Show();
        }

        /// <summary>
        /// Blocks on a modal frmCvv. Any result other than OK keeps the previous _cvv, which is
        /// null if none was collected.
        /// </summary>
        public void CollectCVV()
        {
            frmCvv cvv = new frmCvv();
            if (cvv.ShowDialog() == DialogResult.OK)
            {
                this._cvv = cvv.Cvv;
            }
        }

        private delegate void CollectAvsCvvVoidMethod(NorvaRen.Client.Response_v1.PaymentResponseType[] creditcardPaymentResponse);

        public void CollectAvsCvvVoid(NorvaRen.Client.Response_v1.PaymentResponseType[] creditcardPaymentResponses)
        {

            // Stored first because bgwSubmit_RunWorkerCompleted reads this field, not its event
            // arguments.
            this._avsCvvVoidPayments = creditcardPaymentResponses;
            // Sent without the wizard's Submit (a stored card or a void): nothing else opens the prompt.
            if (!this.bgwSubmit.IsBusy)
                this.bgwSubmit_RunWorkerCompleted(this, null);
        }

        /// <summary>
        /// Lets the card device adjust a response before a MAC reversal is sent. BeginInvoke queues
        /// the un-topping and disabling of the form on the UI thread and returns at once;
        /// ShowResponse later restores TopMost and Enabled. The device edits the response as XML in
        /// place. A return of 0 means the edited XML is parsed back; any other return sends the
        /// original object. A loaded card device is required.
        /// </summary>
        public void CollectCanadaPinDebitMacReversal(PaymentResponseType creditcardPaymentResponse)
        {
            this.BeginInvoke(new MethodInvoker(() =>{ this.TopMost = false; this.Enabled = false; }));
            string xmlOutRequest = creditcardPaymentResponse.ToXml();
            if (frmMain._creditCardDevice.AfterCaptureData(ref xmlOutRequest) == 0)
            {
                creditcardPaymentResponse = NorvaRen.Client.Response_v1.PaymentResponseType.FromXml(xmlOutRequest);
            }
            this._controller.SubmitMacReversal(creditcardPaymentResponse);
        }

        /// <summary>
        /// Check counterpart of CollectCreditCardSinglePaymentData: the stored check becomes the
        /// only VirtualCheckPayments entry and is edited in place across the amount-and-check step
        /// and the billing step. Unlike the card version, it does not load the profile's device.
        /// </summary>
        public void CollectVirtualCheckSinglePaymentData(VirtualCheckPaymentType payment, bool allowEditing)
        {
            this._viewType = frmWizardView.VIEW_TYPE.PREVIOUS_PAYMENT;
            this.Size = new Size(WIZARD_FORM_WIDTH, WIZARD_FORM_HEIGHT);
            this._vanRequest.VirtualCheckPayments = new VirtualCheckPaymentType[1];
            this._vanRequest.VirtualCheckPayments[0] = payment;
            this._paymentType = PAYMENT_TYPE.VIRTUAL_CHECK;

            WizardCtrl wiz = new WizardCtrl();
            wiz.SubmitClicked += wizard_SubmitClicked;
            wiz.CancelClicked += wizard_CancelClicked;
            wiz.NextClicked += wizard_NextClicked;
            wiz.BackClicked += wizard_BackClicked;

            if (this._applicationProfile != null && this._applicationProfile.Logo != null
                && this._applicationProfile.Logo.Length > 0)
                wiz.BrandingImage = ImageConverter.FromBase64String(this._applicationProfile.Logo);
            wiz.SupportUrl = this._supportUrl;

            SinglePaymentCtrl single = new SinglePaymentCtrl();
            single.UI = this._ui.SinglePayment.TransactionBase;
            single.TransactionBase = this._vanRequest.VirtualCheckPayments[0].TransactionBase;

            VirtualCheckCtrl step = new VirtualCheckCtrl();
            step.VirtualCheckPayment = this._vanRequest.VirtualCheckPayments[0];
            step.ReadOnly = !allowEditing;
            if (this._ui.SinglePayment.CanUseExternalDevice)
            {
                step.VirtualCheckDevice = frmMain._virtualCheckDevice;
                step.AutoStartScan = GlobalVariables._settings.AutomaticallyStartCheckDevice.GetValueOrDefault(false);
            }
            step.UI = this._ui.SinglePayment;
            single.AddPaymentControl(step);

            wiz.AddWizardStep(single);

            BillingInformationCtrl step2 = new BillingInformationCtrl();
            step2.Log = this._eventLog;
            step2.Iso3166 = frmMain._iso3166;
            // Billing for checks asks for a full name; the CCD rule below can lift the last-name
            // requirement.
            step2.UseFullName = true;
            step2.UI = this._ui.SinglePayment.Customer;
            step2.Customer = this._vanRequest.VirtualCheckPayments[0].Customer;
            step2.ReadOnly = !allowEditing;
            if (ApplicationProfileSettings["default_country"] != null)
            {
                step2.DefaultCountryIsoCode = ApplicationProfileSettings["default_country"];
            }
            wiz.AddWizardStep(step2);
            // When the check control validates with class code CCD, the billing step stops
            // requiring a last name. This handler only ever clears the flag, so changing the class
            // code afterwards leaves it off.
            step.OnValid += (sl, el) => { if (((VirtualCheckCtrl)sl).VirtualCheckPayment.ClassCode == "CCD") { step2.RequireLastName = false; } };

            this._wizard = wiz;
            this.Controls.Add(wiz);
            switch (Convert.ToInt32(payment.TransactionBase.TransactionType))
            {
                case (int)PAYMENT_OPERATIONS.SALE:
                    this.Text = "PCD - " + WindowTitles.Sale;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.SaleUrl);
                    break;
                case (int)PAYMENT_OPERATIONS.AUTHORIZATION:
                    this.Text = "PCD - " + WindowTitles.Authorization;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.AuthUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.CAPTURE:
                    this.Text = "PCD - " + WindowTitles.CaptureByReference;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CaptureUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.FORCE:
                    this.Text = "PCD - " + WindowTitles.Force;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.ForceUrl);
                    break;
                case (int)PAYMENT_OPERATIONS.CREDIT_BY_REFERENCE:
                    this.Text = "PCD - " + WindowTitles.CreditByReference;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CreditByReferenceUrl);

                    break;
                case (int)PAYMENT_OPERATIONS.CREDIT:
                    this.Text = "PCD - " + WindowTitles.Credit;
                    wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.CreditUrl);

                    break;
            }
            if (!this._isMultiPaymentChild)
                this.Show();
        }

        /// <summary>
        /// Shows a list of payments, each edited in its own child wizard through
        /// step1_OnEditPayment. MultiPaymentsResponse gets one slot per payment, indexed like
        /// payments, for EMV responses gathered by the children. Only Submit and Cancel are wired,
        /// and Submit stays hidden until every row has a server request.
        /// </summary>
        public void CollectMultiPaymentData(Payment[] payments)
        {
            this._viewType = frmWizardView.VIEW_TYPE.MULTIPAYMENT;
            this.Size = new Size(WIZARD_FORM_WIDTH, WIZARD_FORM_HEIGHT);
            this._multiPayments = payments;
            this.MultiPaymentsResponse = new PaymentResponseType[payments.Length];
            // Same device rule as LoadProfileDevice, written inline without its frmMain null test.
            if (!GlobalVariables._settings.UseUserSettings)
            {
                if (ApplicationProfileSettings["device_id"] != null)
                {
                    //Load device from app profile settings
                    this.frmMain.LoadCardSwipeDeviceById(ApplicationProfileSettings["device_id"]);
                }
            }

            WizardCtrl wiz = new WizardCtrl();
            wiz.SubmitClicked += wizard_SubmitClicked;
            wiz.CancelClicked += wizard_CancelClicked;
            if (this._applicationProfile != null && this._applicationProfile.Logo != null
                && this._applicationProfile.Logo.Length > 0)
                wiz.BrandingImage = ImageConverter.FromBase64String(this._applicationProfile.Logo);
            wiz.SupportUrl = this._supportUrl;
            wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.MultiPaymentUrl);

            MultiPaymentCtrl mpc = new MultiPaymentCtrl();
            mpc.Payments = this._multiPayments;
            mpc.OnEditPayment += new MultiPaymentCtrl.EditPaymentHandler(step1_OnEditPayment);
            wiz.AddWizardStep(mpc);

            wiz.SubmitButtonVisible = false;
            wiz.NextButtonVisible = false;
            wiz.BackButtonVisible = false;

            this.Text = "PCD - " + WindowTitles.MultiPayment;
            this._wizard = wiz;
            this.Controls.Add(wiz);

            // The form is always shown here, since step1_OnEditPayment only creates children for
            // single payments.
            this.Show();
        }

        /// <summary>
        /// Opens a modal child frmWizardView for one row; _frmChild blocks a second edit while one
        /// is open. The child gets this form's credentials, profile, support URL, help image,
        /// timeout, UI and log. It is flagged as a multi-payment child, so it neither shows itself
        /// nor signals _ms. The Collect method is chosen by which request the row already carries:
        /// a server card request first, then a server check request, otherwise the client request
        /// with a payment type step.
        /// </summary>
        void step1_OnEditPayment(object sender, MultiPaymentCtrl.EditPaymentEventArgs a)
        {
            if (this._frmChild != null)
                return;

            using (frmWizardView frm = new frmWizardView())
            {
                this._frmChild = frm;

                frm.ShowInTaskbar = false;
                frm.ClientKey = this.ClientKey;
                frm.ClientID = this.ClientID;
                frm.ApplicationProfile = this._applicationProfile;
                frm.SupportUrl = this._supportUrl;
                frm._helpImage = this._helpImage;
                frm.PaDssTimeoutInterval = this.PaDssTimeoutInterval;
                frm.UI = this._ui;
                frm._isMultiPaymentChild = true;
                frm._eventLog = this._eventLog;

                if (a.Payment.ServerCreditCardPaymentRequest != null)
                    frm.CollectCreditCardSinglePaymentData(a.Payment.ServerCreditCardPaymentRequest, !a.Payment.IsReadOnly);
                else if (a.Payment.ServerVirtualCheckPaymentRequest != null)
                    frm.CollectVirtualCheckSinglePaymentData(a.Payment.ServerVirtualCheckPaymentRequest, !a.Payment.IsReadOnly);
                else
                    frm.CollectSinglePaymentData(a.Payment.ClientPaymentRequest);

                // On OK, the child's first card or check payment is stored on the row with the
                // same Id, so it is submitted with the others; First throws if no row matches.
                if (frm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Payment p = this._multiPayments.Where(mp => mp.Id == a.Payment.Id).First();

                    if (frm.VanRequest.CreditCardPayments != null && frm.VanRequest.CreditCardPayments.Length > 0)
                    {
                        this.LogMessage("Setting server credit card payments");
                        p.ServerCreditCardPaymentRequest = frm.VanRequest.CreditCardPayments[0];

                    }
                    else if (frm.VanRequest.VirtualCheckPayments != null && frm.VanRequest.VirtualCheckPayments.Length > 0)
                    {
                        LogMessage("Setting server virtual check payments");
                        p.ServerVirtualCheckPaymentRequest = frm.VanRequest.VirtualCheckPayments[0];
                    }
                }

                // When the child finished an EMV transaction, its first response goes into the
                // slot for this row. The row's card request then takes the masked last four,
                // customer name, Reference1 and amount from that response, and its Id is added to
                // the step's EMVSwipedPayments. An index at or past the array length is only
                // logged.
                if (GlobalVariables.cardPresentEMVService != null)
                    if (frm.PaymentsResponse != null)
                    {
                        if (a.Index < this.MultiPaymentsResponse.Length)
                        {
                            this.MultiPaymentsResponse[a.Index] = frm.PaymentsResponse[0];

                            _multiPayments[a.Index].ServerCreditCardPaymentRequest.CardNumber =
                                "XXXXXXXXXXXX" + frm.PaymentsResponse[0].TransactionResponse.Last4;

                            _multiPayments[a.Index].ServerCreditCardPaymentRequest.Customer.Name =
                                frm.PaymentsResponse[0].Customer.Name;

                            // set the reference 1 which identifies the order in the UI
                            _multiPayments[a.Index].ServerCreditCardPaymentRequest.TransactionBase.Reference1 =
                                frm.PaymentsResponse[0].TransactionResponse.Reference1;

                            _multiPayments[a.Index].ServerCreditCardPaymentRequest.TransactionBase.Amount =
                                frm.PaymentsResponse[0].TransactionResponse.Amount;

                            ((MultiPaymentCtrl)_wizard.ActiveStep).EMVSwipedPayments.Add(_multiPayments[a.Index].Id);

                            LogMessage("Multi payment details saved");
                        }
                        else
                            LogMessage("Index " + a.Index + " in UI is out of bounds for payment " + frm.PaymentsResponse[0].TransactionResponse.Reference1);
                    }
            }
            // Submit appears once no row lacks both a server card and a server check request. With
            // three rows and one still untouched, the count is 1 and Submit stays hidden.
            if (this._multiPayments.Where((mp) => mp.ServerCreditCardPaymentRequest == null && mp.ServerVirtualCheckPaymentRequest == null).Count() == 0)
            {
                this._wizard.SubmitButtonVisible = true;
            }

            this._wizard.ActiveStep.Refresh();

            // The child is disposed and cleared so the next edit can open a new one.
            this._frmChild.Dispose();
            this._frmChild = null;

            LogMessage("Multi payment edit completed");
        }

        #endregion

        #region Receipting

        /// <summary>
        /// Renders the customer copy and then the merchant copy of a receipt to HTML files in a
        /// per-user folder under local application data, and opens each with the shell's default
        /// handler. Each copy is written only if its XSLT template exists under Receipts, in a
        /// subfolder named after ReceiptTypeID, in the application folder, so a missing template
        /// skips that copy without error. ReceiptTypeID and ReceiptID pass through
        /// Utils.FilterString in file-name mode before they become part of a path.
        /// </summary>
        public void PrintReceipt(ReceiptType receipt)
        {

            // directory based on user profile
            string receiptsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Contoso Merchant Services", "CytaNix", "Receipts");

            String filename = "";
            if (!Directory.Exists(receiptsDirectory))
            {
                Directory.CreateDirectory(receiptsDirectory);
            }

            ReceiptGenerator generator = new ReceiptGenerator();
            generator.Receipt = receipt;
            String xslFilepath = AppDomain.CurrentDomain.BaseDirectory + System.IO.Path.DirectorySeparatorChar + "Receipts" + System.IO.Path.DirectorySeparatorChar +
                Utils.FilterString(receipt.ReceiptTypeID, Utils.enStringFilteringMode.FileName) +
                System.IO.Path.DirectorySeparatorChar + "Receipt_C.xslt";
            // The French template is chosen only when Language is exactly 'FR-ca'. The comparison
            // is case-sensitive, so 'fr-CA' gets the default template.
            if (receipt.Language == "FR-ca")
            {
                xslFilepath = AppDomain.CurrentDomain.BaseDirectory + System.IO.Path.DirectorySeparatorChar + "Receipts" + System.IO.Path.DirectorySeparatorChar +
                Utils.FilterString(receipt.ReceiptTypeID, Utils.enStringFilteringMode.FileName) +
                System.IO.Path.DirectorySeparatorChar + "Receipt_C_FR-ca.xslt";
            }
            if (System.IO.File.Exists(xslFilepath))
            {
                // The output name is the filtered ReceiptID plus '_Customer.htm'; the merchant
                // copy below uses '_Merchant.htm'.
                filename = receiptsDirectory + System.IO.Path.DirectorySeparatorChar + Utils.FilterString(receipt.ReceiptID, Utils.enStringFilteringMode.FileName) + "_Customer.htm";
                generator.WriteFile(xslFilepath, filename);
                Process.Start(filename);
            }
            xslFilepath = AppDomain.CurrentDomain.BaseDirectory + System.IO.Path.DirectorySeparatorChar + "Receipts" + System.IO.Path.DirectorySeparatorChar +
            Utils.FilterString(receipt.ReceiptTypeID, Utils.enStringFilteringMode.FileName) +
            System.IO.Path.DirectorySeparatorChar + "Receipt_M.xslt";
            if (receipt.Language == "FR-ca")
            {
                xslFilepath = AppDomain.CurrentDomain.BaseDirectory + System.IO.Path.DirectorySeparatorChar + "Receipts" + System.IO.Path.DirectorySeparatorChar +
                Utils.FilterString(receipt.ReceiptTypeID, Utils.enStringFilteringMode.FileName) +
                System.IO.Path.DirectorySeparatorChar + "Receipt_M_FR-ca.xslt";
            }
            if (System.IO.File.Exists(xslFilepath))
            {
                filename = receiptsDirectory + System.IO.Path.DirectorySeparatorChar + Utils.FilterString(receipt.ReceiptID, Utils.enStringFilteringMode.FileName) + "_Merchant.htm";
                generator.WriteFile(xslFilepath, filename);
                Process.Start(filename);
            }
        }

        #endregion

        #region Vault Operations

        /// <summary>
        /// Vault counterpart of CollectSinglePaymentData: a payment type step without Check 21.
        /// wizard_NextClicked builds the vault step from _vault once card or ACH is chosen.
        /// </summary>
        public void CollectVaultData(VaultOperationType vault)
        {
            this._viewType = frmWizardView.VIEW_TYPE.VAULT;
            this.Size = new System.Drawing.Size(WIZARD_FORM_WIDTH, WIZARD_FORM_HEIGHT);

            this._vault = vault;

            WizardCtrl wiz = new WizardCtrl();
            wiz.SubmitClicked += wizard_SubmitClicked;
            wiz.CancelClicked += wizard_CancelClicked;
            wiz.NextClicked += wizard_NextClicked;
            wiz.BackClicked += wizard_BackClicked;

            if (this._applicationProfile != null && this._applicationProfile.Logo != null
                && this._applicationProfile.Logo.Length > 0)
                wiz.BrandingImage = ImageConverter.FromBase64String(this._applicationProfile.Logo);
            wiz.SupportUrl = this._supportUrl;
            wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.VaultHelpUrl);

            PaymentTypeCtrl step = new PaymentTypeCtrl();
            step.AchEnabled = true;
            step.CreditCardEnabled = true;
            step.Check21Enabled = false;

            wiz.AddWizardStep(step);
            wiz.SubmitButtonEnabled = false;
            this._wizard = wiz;
            this.Controls.Add(wiz);
            this.Text = "PCD - " + WindowTitles.Vault;
            this.Show();
        }

        /// <summary>
        /// Builds a single card vault step for a known vault process, with Next and Back hidden
        /// since there is nothing to move between. The step is given the controller, the card
        /// device and the wizard itself, so it can act through them directly.
        /// </summary>
        public void CollectCreditCardVaultData(VanRequest_v1.VaultProcessType vault)
        {
            this._viewType = frmWizardView.VIEW_TYPE.VAULT;
            this._paymentType = PAYMENT_TYPE.CREDIT_CARD;
            this.Size = new System.Drawing.Size(WIZARD_FORM_WIDTH, WIZARD_FORM_HEIGHT);

            WizardCtrl wiz = new WizardCtrl();
            wiz.SubmitClicked += wizard_SubmitClicked;
            wiz.CancelClicked += wizard_CancelClicked;
            wiz.NextClicked += wizard_NextClicked;
            wiz.BackClicked += wizard_BackClicked;

            if (this._applicationProfile != null && this._applicationProfile.Logo != null
                && this._applicationProfile.Logo.Length > 0)
                wiz.BrandingImage = ImageConverter.FromBase64String(this._applicationProfile.Logo);
            wiz.SupportUrl = this._supportUrl;
            wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.VaultHelpUrl);

            this._vanRequest.VaultProcess = vault;

            CreditCardCtrlCL.VaultCtrl step = new CreditCardCtrlCL.VaultCtrl();
            step.UI = this._ui.VaultOperation;
            step.VaultProcess = this._vanRequest.VaultProcess;
            step._eventLog = this._eventLog;
            step.Controller = this._controller;
            step.CreditCardDevice = frmMain._creditCardDevice;
            step._wizardCtrl = wiz;
            wiz.AddWizardStep(step);

            // A REPORTING vault service hides Submit; other services keep it.
            if (vault.VaultOperation.VaultStorage.Service == VaultStorageType.VaultServiceType.REPORTING)
            {
                wiz.SubmitButtonVisible = false;
            }
            wiz.NextButtonVisible = false;
            wiz.BackButtonVisible = false;

            this._wizard = wiz;
            this.Controls.Add(wiz);
            this.Text = "PCD - " + WindowTitles.Vault;
            this.Show();
        }

        /// <summary>
        /// Check version of the vault step. It gets only the UI and the vault process: no
        /// controller, device, event log or wizard reference as the card step does.
        /// </summary>
        public void CollectVirtualCheckVaultData(VanRequest_v1.VaultProcessType vault)
        {
            this._viewType = frmWizardView.VIEW_TYPE.VAULT;
            this._paymentType = PAYMENT_TYPE.VIRTUAL_CHECK;
            this.Size = new System.Drawing.Size(WIZARD_FORM_WIDTH, WIZARD_FORM_HEIGHT);

            WizardCtrl wiz = new WizardCtrl();
            wiz.SubmitClicked += wizard_SubmitClicked;
            wiz.CancelClicked += wizard_CancelClicked;
            wiz.NextClicked += wizard_NextClicked;
            wiz.BackClicked += wizard_BackClicked;

            if (this._applicationProfile != null && this._applicationProfile.Logo != null
                && this._applicationProfile.Logo.Length > 0)
                wiz.BrandingImage = ImageConverter.FromBase64String(this._applicationProfile.Logo);
            wiz.SupportUrl = this._supportUrl;
            wiz.HelpUrl = WizardCtrl.GetHelpUrl(WizardCtrl.HelpUrlTypes.VaultHelpUrl);

            this._vanRequest.VaultProcess = vault;

            VirtualCheckCtrlCL.VaultCtrl step = new VirtualCheckCtrlCL.VaultCtrl();

            step.UI = this._ui.VaultOperation;
            step.VaultProcess = this._vanRequest.VaultProcess;

            wiz.AddWizardStep(step);

            if (vault.VaultOperation.VaultStorage.Service == VaultStorageType.VaultServiceType.REPORTING)
            {
                wiz.SubmitButtonVisible = false;
            }
            wiz.NextButtonVisible = false;
            wiz.BackButtonVisible = false;

            this._wizard = wiz;
            this.Controls.Add(wiz);
            this.Text = "PCD - " + WindowTitles.Vault;
            this.Show();
        }

        #endregion

        #region Split payments

        public void CollectSplitPaymentData(Payment[] payments)
        {
        }

        #endregion
        #region HealthCare Signature

        /// <summary>
        /// Sends the healthcare signature request to the card device as XML. On a 0 return it
        /// parses the device's reply as the VAN request type, stores it in
        /// _vanRequest.HealthcareSignature and submits. With no device the view ends at once with
        /// INVALID_RESPONSE, and a non-zero device return ends it with CANCELLED; in both cases
        /// ShowResponse closes the form.
        /// </summary>
        public void CollectHealthcareSignature(NorvaRen.Client.Request_v1.HeathcareSignatureType healthcareSignature)
        {
            if (frmMain._creditCardDevice == null)
            {
                _eventLog.WriteEntry("No credit card device");
                ShowResponse((int)ModuleResult.MODULE_RESULTS.INVALID_RESPONSE, null);
                return;
            }

            string response = null;
            string inPuthealthCareSignature = Serializer<NorvaRen.Client.Request_v1.HeathcareSignatureType>.ToString(healthcareSignature);
            _eventLog.WriteEntry(inPuthealthCareSignature);
            if (frmMain._creditCardDevice.TerminalOperation(inPuthealthCareSignature, out response) == 0)
            {
                _eventLog.WriteEntry(response);
                this._vanRequest.HealthcareSignature = Serializer<NorvaRen.VAN.VanRequest_v1.HeathcareSignatureType>.FromString(response);
                this._controller.SubmitRequest();
            }
            else
            {
                ShowResponse((int)ModuleResult.MODULE_RESULTS.CANCELLED, null);
            }
        }

        #endregion Healthcare Signature

        #region Terminal Operations

        /// <summary>
        /// Passes the item list to the card device and reports the device's reply as a successful
        /// Response_v1. The reply is parsed and reported with code 0 whatever the device's return
        /// value was; with no device the view ends with INVALID_RESPONSE.
        /// </summary>
        public void ShowTerminalItemList(TerminalItemListDisplayType terminalItemList)
        {
            if (frmMain._creditCardDevice == null)
            {
                ShowResponse((int)ModuleResult.MODULE_RESULTS.INVALID_RESPONSE, null);
                return;
            }

            string response = null;
            string inPut = Serializer<TerminalItemListDisplayType>.ToString(terminalItemList);
            frmMain._creditCardDevice.TerminalOperation(inPut, out response);
            NorvaRen.Client.Response_v1 terminalResponse = NorvaRen.Client.Response_v1.FromXml(response);
            ShowResponse(0, terminalResponse);
        }

        /// <summary>
        /// Returns -1 when no card device is loaded, otherwise the device's own return code. Only a
        /// 0 return with non-null output replaces the caller's payment through the ref parameter;
        /// any other outcome leaves it as it was.
        /// </summary>
        public int TerminalVoid(ref CreditCardPaymentType payment)
        {
            int ret = -1;

            if (frmMain._creditCardDevice != null)
            {
                string input = CommonCL.Serializer<CreditCardPaymentType>.ToString(payment);
                string output = null;

                ret = frmMain._creditCardDevice.TerminalVoid(input, out output);

                if (ret == 0)
                {
                    if (output != null)
                    {
                        payment = Serializer<CreditCardPaymentType>.FromString(output);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Same contract as TerminalVoid, using the device's capture call.
        /// </summary>
        public int TerminalCapture(ref CreditCardPaymentType payment)
        {
            int ret = -1;

            if (frmMain._creditCardDevice != null)
            {
                string input = Serializer<CreditCardPaymentType>.ToString(payment);
                string output = null;

                ret = frmMain._creditCardDevice.TerminalCapture(input, out output);

                if (ret == 0)
                {
                    if (output != null)
                    {
                        payment = Serializer<CreditCardPaymentType>.FromString(output);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Same contract again, but the device is driven through its general TerminalOperation
        /// entry point rather than a dedicated call.
        /// </summary>
        public int TerminalCreditByReference(ref CreditCardPaymentType payment)
        {
            int ret = -1;

            if (frmMain._creditCardDevice != null)
            {
                String input = Serializer<CreditCardPaymentType>.ToString(payment);
                String output = null;

                ret = frmMain._creditCardDevice.TerminalOperation(input, out output);

                if (ret == 0)
                {
                    if (output != null)
                    {
                        payment = Serializer<CreditCardPaymentType>.FromString(output);
                    }
                }
            }

            return ret;
        }

        #endregion

        #region Logging
        private delegate void ShowResponseMethod(int responseCode, NorvaRen.Client.Response_v1 response);

        /// <summary>
        /// Ends the view. The result goes into _ms and Complete is signalled; the finally block
        /// sets OK and closes the form even if filling _ms throws, so FormClosing sees OK and keeps
        /// the result. From another thread it re-invokes itself on the UI thread, and the caller
        /// blocks until this finishes.
        /// </summary>
        public void ShowResponse(int responseCode, NorvaRen.Client.Response_v1 response)
        {
            if (this.InvokeRequired)
            {
                ShowResponseMethod dd = new ShowResponseMethod(this.ShowResponse);
                this.Invoke(dd, responseCode, response);
            }
            else
            {
                try
                {
                    // TopMost and Enabled are restored first, which undoes the change made by the
                    // MAC reversal path.
                    this.TopMost = true;
                    this.Enabled = true;
                    // For the device whose DeviceID is '5', the device's TerminalResponse is
                    // attached to the first payment response; the 'as' cast leaves the field null
                    // if that object is of another type.
                    if ((frmMain._creditCardDevice != null) && (frmMain._creditCardDevice.DeviceID == "5"))
                    {
                        if (response != null && response.PaymentResponses != null && response.PaymentResponses.Length > 0)
                        {
                            response.PaymentResponses[0].MonerisReceipt = frmMain._creditCardDevice.TerminalResponse as MonerisReceiptType;
                        }
                    }
                    // A success carries the whole response as XML. Any other code, or a null
                    // response, sends only the module result text for that code, so
                    // ShowResponse(0, null) reports the text for code 0.
                    if (responseCode == 0 && response != null)
                    {
                        this._ms.Message._response = response.ToXml();
                    }
                    else
                    {
                        this._ms.Message._response
                            = ModuleResult.ToString((ModuleResult.MODULE_RESULTS)responseCode);
                    }

                    this._ms.ReturnValue = responseCode;
                    this._ms.Complete.Set();
                }
                finally
                {
                    this.DialogResult = System.Windows.Forms.DialogResult.OK;
                    this.Close();
                }

            }
        }

        /// <summary>
        /// Fills _ms and signals Complete like ShowResponse, but it leaves the form open and does
        /// not move to the UI thread. A null or empty sShowReceipt counts as 'false'. The first EMV
        /// receipt is shown only when automatic EMV printing is on and sShowReceipt, trimmed and
        /// lower-cased, is 'true'.
        /// </summary>
        public void GenerateReceiptResponse(int responseCode, string sShowReceipt, Response_v1 response)
        {
            if (string.IsNullOrEmpty(sShowReceipt))
            {
                sShowReceipt = "false";
            }
            if (responseCode == 0 && response != null)
            {
                this._ms.Message._response = this.ToXml(response);
            }
            else
            {
                this._ms.Message._response
                    = ModuleResult.ToString((ModuleResult.MODULE_RESULTS)responseCode);
            }
            // EMVReceiptQueryResponse is dereferenced whenever response is non-null, so it must be
            // set on every response passed in.
            if (response != null && response.EMVReceiptQueryResponse.EMVReceipts != null)
            {
                if (CommonCL.GlobalVariables._settings.AutomaticallyPrintEMVReceipt.GetValueOrDefault(false) && sShowReceipt.Trim().ToLower() == "true")
                {
                    TORDALOR.CardPresent.API.ApiDictionary dict = new TORDALOR.CardPresent.API.ApiDictionary();
                    CommonCL.EMVReceipt.ShowEMVReceipt(response.EMVReceiptQueryResponse.EMVReceipts[0], dict, _eventLog);
                }
            }

            this._ms.ReturnValue = responseCode;
            this._ms.Complete.Set();
        }


        /// <summary>
        /// Builds the XmlSerializer from the object's runtime type rather than T, so a derived
        /// object is written with its own members. The object must not be null, because GetType is
        /// called on it.
        /// </summary>
        private string ToXml<T>(T targetObj)
        {
            XmlSerializer sr = new XmlSerializer(targetObj.GetType());
            StringWriter writer = new StringWriter();
            sr.Serialize(writer, targetObj);
            writer.Close();
            return writer.ToString();
        }

        public void ShowMessage(string message)
        {
        }

        /// <summary>
        /// Writes straight to _eventLog, so the log must be set before any path that logs runs.
        /// </summary>
        public void LogMessage(string message)
        {
            this._eventLog.WriteEntry(message);
        }
        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Moves one step back and resets the button states. Going back from step 1, the amount
        /// step, discards any check payment already built there; it is found by a control named
        /// VirtualCheckCtrl anywhere inside the step. The user may then pick another type on step
        /// 0, and wizard_NextClicked builds a new payment.
        /// </summary>
        private void wizard_BackClicked(object sender, EventArgs e)
        {
            WizardCtrl wiz = (WizardCtrl)sender;

            //Checking if merchant had pressed back button after entering payment amount in frmWizardView
            //and deleted the virtual check operation which will not be used
            if (wiz.ActiveStepIndex == 1)
            {
                SinglePaymentCtrl sinPayCtrl = wiz.ActiveStep as SinglePaymentCtrl;
                if (sinPayCtrl != null)
                {
                    this._eventLog.WriteEntry("Merchant has clicked the back button on the wizard.");
                    this._eventLog.WriteEntry("Check to see if a virtual check operation had been started");
                    if (sinPayCtrl.Controls.Find("VirtualCheckCtrl", true).Length > 0)
                    {
                        this._eventLog.WriteEntry("Deleting the virtual check operation since it will not be processed");
                        VanRequest.VirtualCheckPayments = null;
                    }
                }
            }
            if (wiz.ActiveStepIndex > 0)
                wiz.ActiveStepIndex--;

            // Back is enabled above step 0 and Next below the last step. With three steps at index
            // 0, Back is off and Next is on.
            wiz.BackButtonEnabled = (wiz.ActiveStepIndex > 0);
            wiz.NextButtonEnabled = (wiz.ActiveStepIndex < wiz.StepCount - 1);
            
            // IsAssignableFrom is true when the active step's type is PaymentTypeCtrl or one of
            // its base types. Returning to the payment type step disables Submit until Next
            // rebuilds the later steps.
            if (wiz.ActiveStep.GetType().IsAssignableFrom(typeof(PaymentTypeCtrl)))
                wiz.SubmitButtonEnabled = false;
        }

        /// <summary>
        /// On the payment type step, this handler builds the rest of the wizard. It records the
        /// chosen type, removes every later step so a new choice after Back starts clean, and
        /// creates new steps from _payment or _vault for PAYMENT or VAULT views. On any other step
        /// it only advances.
        /// </summary>
        private void wizard_NextClicked(object sender, EventArgs e)
        {
            WizardCtrl wiz = (WizardCtrl)sender;

            // We need to collect the data, this will always be the payment type control
            if (wiz.ActiveStep.GetType().IsAssignableFrom(typeof(PaymentTypeCtrl)))
            {
                PaymentTypeCtrl paymentType = (PaymentTypeCtrl)wiz.ActiveStep;
                this._paymentType = paymentType.PaymentType;
                // Removing from the end until one step remains keeps the payment type step at
                // index 0.
                while (wiz.StepCount > 1)
                {
                    wiz.RemoveWizardStepAt(wiz.StepCount - 1);
                }

                switch (this._viewType)
                {
                    case VIEW_TYPE.PAYMENT:
                        if (paymentType.PaymentType == PAYMENT_TYPE.CREDIT_CARD)
                        {
                            this._vanRequest.CreditCardPayments = new CreditCardPaymentType[1];
                            this._vanRequest.CreditCardPayments[0] = new CreditCardPaymentType();

                            // The billing step binds to Customer.Name, Address and Company, so an
                            // empty set is created when the client request has none. It is stored
                            // back on _payment, so a later Next reuses it.
                            if (this._payment.Customer == null)
                            {
                                this._payment.Customer = new PersonType();
                                this._payment.Customer.Name = new NameType();
                                this._payment.Customer.Address = new AddressType();
                                this._payment.Customer.Company = new CompanyType();
                            }

                            this._vanRequest.CreditCardPayments[0].Customer = this._payment.Customer;
                            this._vanRequest.CreditCardPayments[0].Merchant = this._payment.Merchant;
                            this._vanRequest.CreditCardPayments[0].Postback = this._payment.Postback;
                            this._vanRequest.CreditCardPayments[0].Recurring = this._payment.Recurring;
                            this._vanRequest.CreditCardPayments[0].ShippingRecipient = this._payment.ShippingRecipient;
                            // The VAN payment takes its parts from the client request one field at
                            // a time; only Level3 is filled in below when it is missing.
                            this._vanRequest.CreditCardPayments[0].TransactionBase = this._payment.TransactionBase;
                            this._vanRequest.CreditCardPayments[0].VaultStorage = this._payment.VaultStorage;
                            this._vanRequest.CreditCardPayments[0].Level2 = this._payment.Level2;
                            this._vanRequest.CreditCardPayments[0].Level3 = this._payment.Level3;
                            this._vanRequest.CreditCardPayments[0].Healthcare = this._payment.Healthcare;
                            // Without Level3, a new Level3 is made around the existing Level2 (or
                            // a new empty Level2), and Level3ForReporting is set to true. A
                            // request that already carries Level3 keeps its own and leaves that
                            // flag alone.
                            if (this._vanRequest.CreditCardPayments[0].Level3 == null)
                            {
                                this._vanRequest.CreditCardPayments[0].Level3 = new Level3Type();
                                this._vanRequest.CreditCardPayments[0].Level3.Level2 = new Level2Type();
                                if (this._vanRequest.CreditCardPayments[0].Level2 != null)
                                {
                                    this._vanRequest.CreditCardPayments[0].Level3.Level2 = this._vanRequest.CreditCardPayments[0].Level2;
                                }
                                this._vanRequest.CreditCardPayments[0].Level3ForReporting = true;
                            }

                            SinglePaymentCtrl single = new SinglePaymentCtrl();
                            single.UI = this._ui.SinglePayment.TransactionBase;
                            single.TransactionBase = this._vanRequest.CreditCardPayments[0].TransactionBase;
                            single.Level2 = this._vanRequest.CreditCardPayments[0].Level2;
                            single.Level3 = this._vanRequest.CreditCardPayments[0].Level3;

                            CreditCardCtrl ctrl = null;
                            // Same EMV rule as for stored payments: the EMV control is used only
                            // when no card device is loaded and the EMV service exists.
                            if (frmMain._creditCardDevice == null && GlobalVariables.cardPresentEMVService != null)
                            {
                                ctrl = SetupEMVControl(single);
                            }
                            else
                            {
                                // Here the non-EMV control gets the loaded device directly, while
                                // the stored-payment path attaches it only when the UI allows
                                // external devices.
                                ctrl = SetupNonEMVCtrl();
                                ctrl.emvDevice = false;
                                ctrl.CreditCardDevice = frmMain._creditCardDevice;
                                ctrl.TerminalDebitConfiguration = this._terminalDebitConfiguration;
                            }

                            ctrl.EventLog = _eventLog;
                            ctrl.AutoStartSwipe = GlobalVariables._settings.AutomaticallyStartCreditCardDevice.GetValueOrDefault(false);
                            ctrl.TotalAmountControl = single;
                            ctrl.Reference1Control = single;
                            ctrl.UI = this._ui.SinglePayment;
                            ctrl.CreditCardPayment = this._vanRequest.CreditCardPayments[0];
                            single.AddPaymentControl(ctrl);

                            wiz.AddWizardStep(single);

                            BillingInformationCtrl billing = new BillingInformationCtrl();
                            billing.Log = this._eventLog;
                            billing.Iso3166 = frmMain._iso3166;
                            billing.UI = this._ui.SinglePayment.Customer;
                            billing.Customer = this._vanRequest.CreditCardPayments[0].Customer;
                            if (ApplicationProfileSettings["default_country"] != null)
                            {
                                billing.DefaultCountryIsoCode = ApplicationProfileSettings["default_country"];
                            }
                            ctrl.BillingInformation = billing;

                            wiz.AddWizardStep(billing);
                        }
                        else
                        {
                            // VIRTUAL CHECK
                            this._vanRequest.VirtualCheckPayments = new VirtualCheckPaymentType[1];
                            // Any choice other than CREDIT_CARD lands in this branch and builds a
                            // check payment.
                            this._vanRequest.VirtualCheckPayments[0] = new VirtualCheckPaymentType();


                            if (this._payment.Customer == null)
                            {
                                this._payment.Customer = new PersonType();
                                this._payment.Customer.Name = new NameType();
                                this._payment.Customer.Address = new AddressType();
                                this._payment.Customer.Company = new CompanyType();
                            }

                            this._vanRequest.VirtualCheckPayments[0].Customer = this._payment.Customer;
                            this._vanRequest.VirtualCheckPayments[0].Merchant = this._payment.Merchant;
                            this._vanRequest.VirtualCheckPayments[0].Postback = this._payment.Postback;
                            this._vanRequest.VirtualCheckPayments[0].Recurring = this._payment.Recurring;
                            this._vanRequest.VirtualCheckPayments[0].ShippingRecipient = this._payment.ShippingRecipient;
                            this._vanRequest.VirtualCheckPayments[0].TransactionBase = this._payment.TransactionBase;
                            this._vanRequest.VirtualCheckPayments[0].VaultStorage = this._payment.VaultStorage;
                            this._vanRequest.VirtualCheckPayments[0].Level2 = this._payment.Level2;
                            this._vanRequest.VirtualCheckPayments[0].Level3 = this._payment.Level3;
                            this._vanRequest.VirtualCheckPayments[0].Healthcare = this._payment.Healthcare;
                            if (this._vanRequest.VirtualCheckPayments[0].Level3 == null)
                            {
                                this._vanRequest.VirtualCheckPayments[0].Level3 = new Level3Type();
                                this._vanRequest.VirtualCheckPayments[0].Level3.Level2 = new Level2Type();
                                if (this._vanRequest.VirtualCheckPayments[0].Level2 != null)
                                {
                                    this._vanRequest.VirtualCheckPayments[0].Level3.Level2 = this._vanRequest.VirtualCheckPayments[0].Level2;
                                }
                                this._vanRequest.VirtualCheckPayments[0].Level3ForReporting = true;
                            }

                            SinglePaymentCtrl single = new SinglePaymentCtrl();
                            single.UI = this._ui.SinglePayment.TransactionBase;
                            single.TransactionBase = this._vanRequest.VirtualCheckPayments[0].TransactionBase;
                            single.Level2 = this._vanRequest.VirtualCheckPayments[0].Level2;
                            single.Level3 = this._vanRequest.VirtualCheckPayments[0].Level3;

                            VirtualCheckCtrl ctrl = new VirtualCheckCtrl();
                            ctrl.VirtualCheckPayment = this._vanRequest.VirtualCheckPayments[0];
                            ctrl.AutoStartScan = GlobalVariables._settings.AutomaticallyStartCheckDevice.GetValueOrDefault(false);
                            ctrl.VirtualCheckDevice = frmMain._virtualCheckDevice;
                            // Check 21 uses the same control with Check21 set; every other check
                            // type leaves it false.
                            if (paymentType.PaymentType == PAYMENT_TYPE.ACH_CHECK_21)
                            {
                                ctrl.Check21 = true;
                            }
                            ctrl.UI = this._ui.SinglePayment;

                            single.AddPaymentControl(ctrl);

                            wiz.AddWizardStep(single);

                            BillingInformationCtrl step3 = new BillingInformationCtrl();
                            step3.Log = this._eventLog;
                            step3.Iso3166 = frmMain._iso3166;
                            step3.UseFullName = true;
                            step3.UI = this._ui.SinglePayment.Customer;
                            step3.Customer = this._vanRequest.VirtualCheckPayments[0].Customer;
                            if (ApplicationProfileSettings["default_country"] != null)
                            {
                                step3.DefaultCountryIsoCode = ApplicationProfileSettings["default_country"];
                            }
                            wiz.AddWizardStep(step3);
                            // Same CCD rule as for stored checks: a valid CCD check stops the
                            // billing step requiring a last name.
                            ctrl.OnValid += (sl, el) => { if (((VirtualCheckCtrl)sl).VirtualCheckPayment.ClassCode == "CCD") { step3.RequireLastName = false; } };
                        }
                        break;
                    // Vault steps wrap _vault in a new VaultProcessType on the request. The card
                    // step gets the controller, device and wizard; the check step gets only its UI
                    // and the process.
                    case VIEW_TYPE.VAULT:
                        if (_paymentType == PAYMENT_TYPE.CREDIT_CARD)
                        {
                            this._vanRequest.VaultProcess = new VaultProcessType();
                            this._vanRequest.VaultProcess.VaultOperation = this._vault;

                            CreditCardCtrlCL.VaultCtrl ctrl = new CreditCardCtrlCL.VaultCtrl();
                            ctrl.UI = this._ui.VaultOperation;
                            ctrl.VaultProcess = this._vanRequest.VaultProcess;
                            ctrl._eventLog = this._eventLog;
                            ctrl.Controller = this._controller;
                            ctrl.CreditCardDevice = frmMain._creditCardDevice;
                            ctrl._wizardCtrl = wiz;
                            wiz.AddWizardStep(ctrl);

                        }
                        else //vault virtual check
                        {
                            this._vanRequest.VaultProcess = new VaultProcessType();
                            this._vanRequest.VaultProcess.VaultOperation = this._vault;

                            VirtualCheckCtrlCL.VaultCtrl ctrl = new VirtualCheckCtrlCL.VaultCtrl();
                            ctrl.UI = this._ui.VaultOperation;
                            ctrl.VaultProcess = this._vanRequest.VaultProcess;
                            wiz.AddWizardStep(ctrl);
                        }
                        break;
                } //end of switch statement vieww_type
                // Submit is enabled whichever view type was handled, since the later steps now
                // exist.
                wiz.SubmitButtonEnabled = true;
            }

            // The index advances only when a later step exists, so Next on the last step leaves it
            // unchanged.
            if (wiz.ActiveStepIndex < wiz.StepCount - 1)
                wiz.ActiveStepIndex++;
            wiz.BackButtonEnabled = (wiz.ActiveStepIndex > 0);
            wiz.NextButtonEnabled = (wiz.ActiveStepIndex < wiz.StepCount - 1);
        }

        /// <summary>
        /// Reads a public property of the device by name through reflection and logs the name and
        /// its value. A property that the device's type does not have is logged and gives null.
        /// </summary>
        private object GetProperty(string p, ICreditCardDevice CreditCardDevice)
        {
            object objValue = null;
            LogMessage("Getting " + p);
            PropertyInfo pInfo = CreditCardDevice.GetType().GetProperty(p);
            if (pInfo == null)
            {
                LogMessage("PropertyInfo is null");
            }
            else {
                objValue = pInfo.GetValue(CreditCardDevice);
                LogMessage(objValue.ToString());
            }
            return objValue;
        }


        /// <summary>
        /// Chooses the card control when the EMV service control is not used. A swipe terminal, by
        /// the DeviceType flag, gets a CAPISwipeCtrl that reports through OnCAPISwipeCompleted.
        /// Otherwise the device whose DeviceID is '5' gets an EMVCardCtrl created with false, and
        /// any other device, or none, gets a plain CreditCardCtrl. Only the last two are wired to
        /// bankcard_SwipeComplete, which submits through the worker.
        /// </summary>
        private CreditCardCtrl SetupNonEMVCtrl()
        {
            CreditCardCtrl ctrl = null;
            if (frmMain._creditCardDevice == null)
            {
                LogMessage("The credit card device object in code is null");
            }

            if (GlobalVariables.DeviceType.HasFlag(GlobalVariables.enumDeviceType.SwipeTerminal))
            {
                ctrl = SetupForSwipeTerminals();
            }
            else
            {
                if (frmMain._creditCardDevice != null && frmMain._creditCardDevice.DeviceID == "5")
                {
                    ctrl = new EMVCreditCardCtrlCL.EMVCardCtrl(false);
                }
                else
                {

                    ctrl = new CreditCardCtrl();

                }
                ctrl.SwipeComplete += bankcard_SwipeComplete;
            }
            return ctrl;

        }

        /// <summary>
        /// A null dictionary is swapped for an empty one so the view still ends.
        /// ProcessCAPISwipeResponse then adds nothing, PaymentsResponse stays null, and
        /// ShowResponse reports EXCEPTION_OCCURRED.
        /// </summary>
        private void OnCAPISwipeCompleted(object sender, TORDALOR.CardPresent.API.IApiDictionary e)
        {
            if (e == null)
            {
                e = new TORDALOR.CardPresent.API.ApiDictionary();
            }

            ProcessCAPISwipeCompleted(e);
        }

        /// <summary>
        /// Runs on whatever thread raised the event; ShowResponse moves itself to the UI thread.
        /// PaymentsResponse is cleared first so only this swipe is reported. A child closes with OK
        /// through MultiPaymentClose and leaves the list for its parent. Any exception is logged
        /// and ends the view with INVALID_RESPONSE, or closes the child.
        /// </summary>
        private void ProcessCAPISwipeCompleted(TORDALOR.CardPresent.API.IApiDictionary e)
        {
            try
            {
                this.PaymentsResponse = null;
                this.ProcessCAPISwipeResponse(e);
                LogMessage("CAPI Swipe response processed");
                if (this.PaymentsResponse != null)
                {
                    if (!this._isMultiPaymentChild)
                        this.ShowResponse(0, new NorvaRen.Client.Response_v1() { PaymentResponses = this.PaymentsResponse.ToArray() });
                    else
                    {
                        LogMessage("Calling close child window");
                        this.MultiPaymentClose();
                    }
                }
                else
                    this.ShowResponse((int)ModuleResult.MODULE_RESULTS.EXCEPTION_OCCURRED, null);

            }
            catch (Exception ex)
            {
                LogMessage(string.Format("Error Processing capi swipe response : {0}. ", ex.ToString()));
                if (!this._isMultiPaymentChild)
                    this.ShowResponse((int)ModuleResult.MODULE_RESULTS.INVALID_RESPONSE, null);
                else
                    this.MultiPaymentClose();
            }

        }

        /// <summary>
        /// Returns the text before the first delimiter when a split with empty pieces removed gives
        /// more than one piece; otherwise the input comes back unchanged. For example, '1234D2512'
        /// with 'D' gives '1234', while '1234D' stays '1234D' because only one non-empty piece
        /// remains.
        /// </summary>
        private string ParseCardNumber(string Delimiter, string sCardNumber)
        {
            string[] sDelimiter = { Delimiter };
            string[] sCardNumber_Split = sCardNumber.Split(sDelimiter, StringSplitOptions.RemoveEmptyEntries);
            if (sCardNumber_Split.Count() > 1)
                sCardNumber = sCardNumber_Split[0];
            return sCardNumber;
        }

        /// <summary>
        /// Turns a card-present API dictionary into one PaymentResponseType and makes sure
        /// PaymentsResponse exists; adding the result is left to the caller. Card data comes from
        /// tag 57 when present, otherwise from the transaction's expiry and last-four fields. With
        /// null tags, as on the swipe path, only Transaction.CardType can give the card type, and
        /// the debit flag comes from Transaction.IsDebit in semi-integrated mode and is false
        /// otherwise.
        /// </summary>
        private PaymentResponseType CreateResponse(TORDALOR.CardPresent.API.IApiDictionary e, EmvTagType[] tags)
        {
            if (this.PaymentsResponse == null)
            {
                this.PaymentsResponse = new List<PaymentResponseType>();
            }
            PaymentResponseType paymentResponse = null;

            string avsMessage = GetAVSMessage(e);
            string cardExp = "";
            string cardLast4 = "";
            if (!string.IsNullOrEmpty(e.Get("EMV.Tag.57")))
            {
                // Tag 57 is split at the 'D' separator. The part before it is the PAN and the
                // first four digits after it are YYMM, sent as MMYY. If tag 57 has no 'D',
                // indexing [1] throws.
                string[] sTag57Parts = e.Get("EMV.Tag.57").ToUpper().Split('D');
                cardLast4 = sTag57Parts[0];
                string sExp = sTag57Parts[1];
                string sExpMM = sExp.Substring(2, 2);
                string sExpYY = sExp.Substring(0, 2);
                //we need the card expired date to be MMYY for PayeezyJS to flag it as a transaction with expired card
                cardExp = sExpMM + sExpYY;
            }
            // Falls back to the transaction's expiry field when tag 57 gave nothing;
            // GetCardExpFromTransactionData returns '' for a missing or unparsable value.
            if (cardExp == "")
            {
                cardExp = GetCardExpFromTransactionData(e.Get("Transaction.CardExpirationDate")); 
            }
            if (cardLast4 == "")
            {
                // Without tag 57 the last-four field is used. A value that contains a separator is
                // cut at the first 'D' or, if there is none, at the first '='.
                cardLast4 = e.Get("Transaction.CardLast4");
                if (cardLast4 != null)
                {
                    cardLast4 = cardLast4.ToUpper();
                    if (cardLast4.Contains("D")) { cardLast4 = ParseCardNumber("D", cardLast4); }
                    else if (cardLast4.Contains("=")) { cardLast4 = ParseCardNumber("=", cardLast4); }
                }
            }
            // TryParse leaves 0 when a field is missing or not a number, so a reply without
            // Transaction.Amount reports an amount of 0.
            double tAmount;
            double.TryParse(e.Get("Transaction.Amount"), out tAmount);
            double taxAmount;
            double.TryParse(e.Get("Transaction.TaxAmount"), out taxAmount);
            double tipAmount;
            double.TryParse(e.Get("Transaction.TipAmount"), out tipAmount);
            string cardType = GetCardType(e, tags);
            bool? isDebit = IsDebit(e, tags);

            // cardLast4 holds whatever card text was found; EMVReceipt.Mask and
            // CardPaymentDescription build the masked number and the description from it.
            string cardnumber = CommonCL.EMVReceipt.Mask(cardLast4);
            string paymentdescription = CommonCL.EMVReceipt.CardPaymentDescription(cardLast4);



            this.LogMessage("Building capi swipe response....");
            // The indicator is 'A' only when Transaction.Message, trimmed and upper-cased, starts
            // with APPROVED: 'Approved 123' gives 'A', and a missing message gives 'E'.
            // Transaction.Code fills both ResponseCode and AuthCode, and the tip amount goes into
            // ShippingAmount. Customer and Reference1 come from CAPIPaymentControl when one was
            // set up; otherwise they are null and ''.
            paymentResponse = new PaymentResponseType()
            {
                Response = new ResponseType()
                {
                    ResponseCode = e.Get("Transaction.Code"),
                    ResponseMessage = e.Get("Transaction.Message"),
                    ResponseIndicator = (e.Get("Transaction.Message") ?? "").Trim().ToUpper().StartsWith("APPROVED") ? "A" : "E"
                },
                Customer = this.CAPIPaymentControl == null ? null : this.CAPIPaymentControl.BillingInformation.Customer,
                TransactionResponse = new TransactionResponseType()
                {
                    Amount = tAmount,
                    AuthCode = e.Get("Transaction.Code"),
                    AVSResult = avsMessage,
                    CustomerNumber = e.Get("Transaction.Level2.CustomerNumber"),
                    CVVResult = e.Get("Transaction.CVV"),
                    EntryMode = this.EntryMode(e.Get("Transaction.EntryMode")),
                    Last4 =  cardnumber,
                    PaymentTypeID = this.PaymentTypeID(isDebit, cardType),
                    Reference1 = this.CAPIPaymentControl == null ? "" : this.CAPIPaymentControl.Reference1Control.Reference1,
                    TaxAmount = taxAmount,
                    TransactionDate = e.Get("Transaction.DateTime"),
                    TransactionPaymentType = TransactionPaymentType.CREDIT,
                    TransactionID = this.TransactionID,
                    VANReference = e.Get("Transaction.Reference"),
                    PaymentDescription = paymentdescription,
                    CardExpirationDate = cardExp,
                    CurrencyCode = e.Get("Transaction.CurrencyCode"),
                    ShippingAmount = tipAmount,
                    NetworkID = e.Get("Transaction.NetworkID")
                },

            };

            // An AVS result of '0' is reported as empty.
            if (paymentResponse.TransactionResponse.AVSResult == "0")
            {
                paymentResponse.TransactionResponse.AVSResult = "";
            }
            // A non-empty vault token adds a VaultResponse that repeats the masked number, payment
            // type, description and expiry.
            if (e.ContainsKey("Transaction.Vault.Token") && e.Get("Transaction.Vault.Token").ToString() != "")
            {
                paymentResponse.VaultResponse = new VaultResponseType();
                paymentResponse.VaultResponse.GUID = e.Get("Transaction.Vault.Token");
                paymentResponse.VaultResponse.Last4 = cardnumber;
                paymentResponse.VaultResponse.PaymentTypeID = this.PaymentTypeID(isDebit, cardType);
                paymentResponse.VaultResponse.PaymentDescription = paymentdescription;
                paymentResponse.VaultResponse.ExpirationDate = cardExp;
            }

            return paymentResponse;
        }

        /// <summary>
        /// Overwrites seven receipt fields with the matching EMV tags from the terminal's
        /// dictionary; CreateEMVReceipt calls it only for one configured terminal module name.
        /// </summary>
        private void GetPAXEMVTags(TORDALOR.CardPresent.API.IApiDictionary e, EMVReceiptData emvReceipt)
        {
            emvReceipt.AID = e.Get("EMV.Tag.4F");                //EMV Tag 4F
            emvReceipt.APN = e.Get("EMV.Tag.9F12");              //EMV Tag 9F12
            emvReceipt.TVR = e.Get("EMV.Tag.95");                //EMV Tag 95
            emvReceipt.TSI = e.Get("EMV.Tag.9B");                //EMV Tag 9B
            emvReceipt.tag9F36 = e.Get("EMV.Tag.9F36");          //EMV Tag 9F36
            emvReceipt.tag9F34 = e.Get("EMV.Tag.9F34");              //EMV Tag 9F34
            emvReceipt.AuthCode = e.Get("EMV.Tag.89");           //EMV Tag 89
        }

        /// <summary>
        /// A null or empty dictionary adds nothing and leaves PaymentsResponse as it was. Otherwise
        /// CreateResponse, which creates the list if needed, builds the one response added here. No
        /// tags are passed, so the card type and debit flag come from the transaction fields.
        /// </summary>
        private void ProcessCAPISwipeResponse(TORDALOR.CardPresent.API.IApiDictionary e)
        {
            if ((e != null) && e.Keys.Any())
            {
                PaymentResponseType pResponse = this.CreateResponse(e, null);


                this.PaymentsResponse.Add(pResponse);
            }
            else
            {
                LogMessage("Cannot build CAPI Swipe response, the response object is null");
            }
        }

        /// <summary>
        /// Returns Transaction.AvsMessage when it is non-empty, otherwise Transaction.Avs,
        /// otherwise ''. For example, a dictionary holding only Avs 'Y' gives 'Y'.
        /// </summary>
        private static string GetAVSMessage(TORDALOR.CardPresent.API.IApiDictionary e)
        {


            string avsMessage = e.Get("Transaction.AvsMessage") ?? "";
            string avs = e.Get("Transaction.Avs") ?? "";

            if (avsMessage != "" && avs == "") {
                avs = avsMessage;
                }

            else  if (avsMessage == "" && avs != "")
                {
                avsMessage = avs;
            }
            return avsMessage;


        }

        /// <summary>
        /// Voids any EMV payments that a multi-payment view has already completed, then closes.
        /// When there is nothing to void, Close reaches FormClosing, which reports CANCELLED for a
        /// top-level form.
        /// </summary>
        private void wizard_CancelClicked(object sender, EventArgs e)
        {
            VoidEMVMultiPayments();
            this.Close();
        }

        /// <summary>
        /// Reverses, one at a time, every multi-payment row that a child completed through the EMV
        /// service, then ends the view with SUCCESS and the void responses. The transaction handler
        /// is added back first, because OnLoad removed it from this parent and the void replies
        /// must reach ProcessEMVVoidResponse. Nothing happens unless the service exists and at
        /// least one slot of MultiPaymentsResponse is filled.
        /// </summary>
        private void VoidEMVMultiPayments()
        {
            if (GlobalVariables.cardPresentEMVService != null)
                if (this.MultiPaymentsResponse != null && this.MultiPaymentsResponse.Any(r => r != null))
                {
                    GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived += cardPresentEMVService_OnTransactionResponseReceived;
                    NorvaRen.VAN.VanResponse_v1 vanResponse = new VanResponse_v1();
                    vanResponse.Response = new Response_v1();
                    for (int i = 0; i < this.MultiPaymentsResponse.Length; i++)
                    {
                        if (this.MultiPaymentsResponse[i] != null)
                        {
                            // The row's client request becomes the void: its type is set to VOID
                            // and it carries the VAN reference from the stored response.
                            // TransactionType is set on every pass because the reply handler
                            // clears it after each reply.
                            NorvaRen.Client.Request_v1.PaymentType emvPayment = this._multiPayments[i].ClientPaymentRequest;
                            emvPayment.TransactionBase.TransactionType = VOID;
                            emvPayment.TransactionBase.VANReference = this.MultiPaymentsResponse[i].TransactionResponse.VANReference;
                            TransactionType = VOID;

                            // EMVVoid blocks until the reply handler or a fault sets
                            // EMVResponseMRE, or until the timeout passes, so the voids run
                            // strictly in order.
                            this.EMVVoid(emvPayment);
                        }
                    }
                    if (this.PaymentsResponse != null)
                    {
                        // Every approved entry in PaymentsResponse gets the message 'Transaction
                        // has been voided'; this includes the void replies, since
                        // ProcessEMVVoidResponse marks them 'A'.
                        foreach (PaymentResponseType r in this.PaymentsResponse.Where
                            (p => p.Response.ResponseIndicator == "A"))
                        {
                            r.Response.ResponseMessage = "Transaction has been voided";
                        }
                        vanResponse.Response.PaymentResponses = this.PaymentsResponse.ToArray();
                    }
                    this.ShowResponse((int)ModuleResult.MODULE_RESULTS.SUCCESS,
                        vanResponse.Response);
                }
        }


        /// <summary>
        /// Nothing happens while any step is invalid. A child just closes with OK so its parent can
        /// copy the request. A top-level multi-payment form gathers each row's server card or check
        /// request into the VAN request, using null rather than an empty array when a kind has
        /// none. The controller then runs on the background worker, and RunWorkerAsync throws
        /// InvalidOperationException if the worker is still busy.
        /// </summary>
        private void wizard_SubmitClicked(object sender, EventArgs e)
        {
            if (!this._wizard.IsValid())
                return;
            if (this._isMultiPaymentChild)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }

            if (this._multiPayments != null)
            {
                List<CreditCardPaymentType> creditCardPayments = new List<CreditCardPaymentType>();
                List<VirtualCheckPaymentType> virtualCheckPayments = new List<VirtualCheckPaymentType>();
                foreach (Payment payment in this._multiPayments)
                {
                    if (payment.ServerCreditCardPaymentRequest != null)
                        creditCardPayments.Add(payment.ServerCreditCardPaymentRequest);
                    else if (payment.ServerVirtualCheckPaymentRequest != null)
                        virtualCheckPayments.Add(payment.ServerVirtualCheckPaymentRequest);
                }

                this._vanRequest.CreditCardPayments = creditCardPayments.Count == 0 ? null : creditCardPayments.ToArray();
                this._vanRequest.VirtualCheckPayments = virtualCheckPayments.Count == 0 ? null : virtualCheckPayments.ToArray();
            }

            this.bgwSubmit.RunWorkerAsync();
        }

        /// <summary>
        /// A completed swipe on a non-EMV card control submits at once, with the same validation
        /// and child handling as Submit but without gathering multi-payment rows.
        /// </summary>
        private void bankcard_SwipeComplete(object sender, EventArgs e)
        {
            if (!this._wizard.IsValid())
                return;

            if (this._isMultiPaymentChild)
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
                return;
            }

            this.bgwSubmit.RunWorkerAsync();
        }

        /// <summary>
        /// Runs SubmitRequest on a worker thread so the UI thread is not blocked while it runs.
        /// </summary>
        private void bgwSubmit_DoWork(object sender, DoWorkEventArgs e)
        {
            this._controller.SubmitRequest();
        }

        /// <summary>
        /// Runs after each submit, and also directly from CollectAvsCvvVoid with null arguments. It
        /// opens the modal AVS/CVV void prompt only when failure responses were stored, giving it
        /// this form, the controller and the first failure.
        /// </summary>
        private void bgwSubmit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (this._avsCvvVoidPayments != null)
            {
                frmAvsCvvVoid voidForm = new frmAvsCvvVoid();
                voidForm.Wizard = this;
                voidForm.Controller = this._controller;
                voidForm.AvsCvvFailure = this._avsCvvVoidPayments[0];
                voidForm.ShowDialog();
            }
        }

        /// <summary>
        /// Runs a batch inquiry or a batch close on the EMV service and leaves the answer in
        /// EMVBatchResponse. Count and Net select the action: both -1 means inquiry, both 0 means
        /// close, and any other pair makes no service call and does not wait. The call runs on the
        /// thread pool while the caller blocks on EMVResponseMRE for CPAPI_Timeout minutes, or for
        /// 1 minute when that setting is 0 or less.
        /// </summary>
        public void EMVBatch(BatchType request)
        {

            try
            {
                this.EMVBatchResponse = null;
                if (request == null)
                {
                    LogMessage("Null batch request");
                    return;
                }
                // Both flags are reset on each call; the batch reply handler and EMVException read
                // them to choose the indicator and the error shape.
                this.BatchInquiry = false;
                this.BatchClose = false;
                if (request.Count == -1 && request.Net == -1)
                {
                    this.BatchInquiry = true;
                }
                if (request.Count == 0 && request.Net == 0)
                {
                    this.BatchClose = true;
                }
                System.Threading.Tasks.Task.Run(() =>
                {
                    if (this.BatchInquiry)
                    {
                        LogMessage("Doing batch inquiry");
                        GlobalVariables.cardPresentEMVService.SetCredentials(this.ClientID, this.ClientKey, request.Merchant.MerchantID, request.Merchant.MerchantKey);
                        GlobalVariables.cardPresentEMVService.BatchInquiry();
                    }
                    else if (this.BatchClose)
                    {
                        LogMessage("Doing batch close");
                        GlobalVariables.cardPresentEMVService.SetCredentials(this.ClientID, this.ClientKey, request.Merchant.MerchantID, request.Merchant.MerchantKey);
                        GlobalVariables.cardPresentEMVService.Batch(new TORDALOR.CardPresent.API.ApiDictionary());
                    }
                }).ContinueWith(t =>
                {
                    this.EMVTaskException("EMV Batch", t);
                }, TaskContinuationOptions.OnlyOnFaulted);

                if (this.BatchClose || this.BatchInquiry)
                {
                    // The event is disposed when the wait ends. The batch handler or
                    // EMVTaskException sets it to end the wait before the timeout.
                    using (ManualResetEvent mre = this.EMVResponseMRE = new ManualResetEvent(false))
                    {
                        int timeout = Properties.Settings.Default.CPAPI_Timeout > 0 ? Properties.Settings.Default.CPAPI_Timeout : 1;
                        if (this.EMVResponseMRE.WaitOne(new TimeSpan(0, timeout, 0)) == true)
                        {
                            LogMessage("Batch processing done");
                        }
                        else
                        {
                            LogMessage("Batch timeout");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage(string.Format("Exception closing emv batch : {0}", ex.ToString()));
                if (this.EMVResponseMRE != null)
                    this.EMVResponseMRE.Dispose();
            }
        }

        /// <summary>
        /// Builds EMVBatchResponse from the service's batch reply and releases the wait in
        /// EMVBatch. Batch.Status maps, ignoring case, to 'A' for Approved, 'E' for Failed, 'X' for
        /// None and '' for anything else, but an inquiry always reports 'I'. An approved close
        /// clears OpenSemiIntegratedTransactions, the flag that ProcessEMVResponse and
        /// ProcessEMVVoidResponse set.
        /// </summary>
        void cardPresentEMVService_OnBatchResponseReceived(TORDALOR.CardPresent.API.IApiDictionary response)
        {
            LogMessage("Batch inquiry/close response received");
            if (response == null)
            {
                LogMessage("Null response from api for batch processing");
            }

            string ret_status = response.Get("Batch.Status") == null ? string.Empty : response.Get("Batch.Status");
            string responseIndicator = string.Empty;
            LogMessage("Status : " + ret_status);
            if (ret_status.Equals(TORDALOR.CardPresent.Terminals.TransactionStatus.Approved.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                responseIndicator = "A";
                if (this.BatchClose)
                    GlobalVariables._settings.OpenSemiIntegratedTransactions = false;
            }
            else if (ret_status.Equals(TORDALOR.CardPresent.Terminals.TransactionStatus.Failed.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                responseIndicator = "E";
            }
            else if (ret_status.Equals(TORDALOR.CardPresent.Terminals.TransactionStatus.None.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                responseIndicator = "X";
            }
            this.EMVBatchResponse = new BatchResponseType()
            {
                BatchNumber = response.Get("Batch.Number"),
                BatchPayment = BatchType.BatchPaymentType.Credit,
                BatchReference = response.Get("Batch.Reference"),
                Response = new ResponseType()
                {
                    ResponseCode = response.Get("Transaction.Code"),
                    ResponseIndicator = this.BatchInquiry ? "I" : responseIndicator,
                    ResponseMessage = response.Get("Transaction.Message")
                }
            };
            // Count and Net become 0 when the reply has no number there, since TryParse writes 0
            // on failure.
            int.TryParse(response.Get("Batch.Count"), out this.EMVBatchResponse.Count);
            double.TryParse(response.Get("Batch.Net"), out this.EMVBatchResponse.Net);
            LogMessage("Batch inquiry/close response processed");
            this.EMVResponseMRE.Set();
        }

        /// <summary>
        /// Voids one EMV transaction by VAN reference through the service and blocks until the
        /// reply arrives or the timeout passes. Customer, Reference1 and TransactionID are saved
        /// first because ProcessEMVVoidResponse and the error log read them when the reply arrives.
        /// The caller must set TransactionType to VOID beforehand for the reply to be routed, as
        /// VoidEMVMultiPayments does.
        /// </summary>
        public void EMVVoid(PaymentType request)
        {
            this.Customer = request.Customer;
            this.Reference1 = request.TransactionBase.Reference1;
            this.TransactionID = request.TransactionBase.TransactionID;

            System.Threading.Tasks.Task.Run(() =>
            {
                GlobalVariables.cardPresentEMVService.SetCredentials(this.ClientID, this.ClientKey, request.Merchant.MerchantID, request.Merchant.MerchantKey);
                TORDALOR.CardPresent.API.ApiDictionary param = new TORDALOR.CardPresent.API.ApiDictionary();
                param.Add("Transaction.Reference", request.TransactionBase.VANReference);
                GlobalVariables.cardPresentEMVService.Void(param);
            }).ContinueWith(t =>
            {
                this.EMVTaskException(request.TransactionBase.VANReference, t);
            }, TaskContinuationOptions.OnlyOnFaulted);

            using (ManualResetEvent mre = this.EMVResponseMRE = new ManualResetEvent(false))
            {
                // CPAPI_Timeout is in minutes: 3 waits three minutes, while 0 or a negative value
                // waits one.
                int timeout = Properties.Settings.Default.CPAPI_Timeout > 0 ? Properties.Settings.Default.CPAPI_Timeout : 1;
                if (this.EMVResponseMRE.WaitOne(new TimeSpan(0, timeout, 0)) == true)
                {
                    LogMessage("Void processing done");
                }
                else
                {
                    LogMessage("Void timeout");
                }
            }
        }

        /// <summary>
        /// Fault continuation for the service tasks. It records an error response through
        /// EMVException, logs the message of each flattened inner exception, and sets
        /// EMVResponseMRE so the waiting call returns at once instead of timing out.
        /// </summary>
        private void EMVTaskException(string msg, Task t)
        {
            this.EMVException();

            LogMessage(string.Format("Exception processing {0}.", msg));

            foreach (Exception ex in t.Exception.Flatten().InnerExceptions)
            {
                if (ex != null)
                    LogMessage(string.Format("Exception : {0}", ex.Message));
            }

            this.EMVResponseMRE.Set();
        }

        /// <summary>
        /// Completes a pre-authorization for the request's amount and VAN reference, adding the
        /// Level2 customer number and tax when Level2 exists, then waits the same way EMVVoid does.
        /// The reply is processed only if TransactionType is nonUICAPTURE when it arrives.
        /// </summary>
        public void EMVCapture(PaymentType request)
        {
            this.Customer = request.Customer;
            this.Reference1 = request.TransactionBase.Reference1;
            this.TransactionID = request.TransactionBase.TransactionID;

            System.Threading.Tasks.Task.Run(() =>
            {
                GlobalVariables.cardPresentEMVService.SetCredentials(this.ClientID, this.ClientKey, request.Merchant.MerchantID, request.Merchant.MerchantKey);
                TORDALOR.CardPresent.API.ApiDictionary param = new TORDALOR.CardPresent.API.ApiDictionary();
                param.Add("Transaction.Amount", request.TransactionBase.Amount.ToString());
                param.Add("Transaction.Reference", request.TransactionBase.VANReference);
                if (request.Level2 != null)
                {
                    param.Add("Transaction.Level2.CustomerNumber", request.Level2.CustomerNumber);
                    param.Add("Transaction.TaxAmount", request.Level2.TaxAmount.ToString() ?? "0.00");
                }
                GlobalVariables.cardPresentEMVService.PreAuthorizationCompletion(param);
            }).ContinueWith(t =>
            {
                this.EMVTaskException(request.TransactionBase.VANReference, t);
            }, TaskContinuationOptions.OnlyOnFaulted);

            using (ManualResetEvent mre = this.EMVResponseMRE = new ManualResetEvent(false))
            {
                int timeout = Properties.Settings.Default.CPAPI_Timeout > 0 ? Properties.Settings.Default.CPAPI_Timeout : 1;
                if (this.EMVResponseMRE.WaitOne(new TimeSpan(0, timeout, 0)) == true)
                {
                    LogMessage("Capture processing done");
                }
                else
                {
                    LogMessage("Capture timeout");
                }
            }
        }

        /// <summary>
        /// Routes a service reply by TransactionType. VOID goes to ProcessEMVVoidResponse and
        /// nonUICAPTURE to ProcessEMVResponse. FORCE goes to ProcessEMVResponse only while
        /// swipedForce is false, and swipedForce then becomes true; with swipedForce true the reply
        /// is left to ProcessEMVCompleted. Any other value is ignored. TransactionType is cleared
        /// afterwards, so one setting serves one reply.
        /// </summary>
        private void cardPresentEMVService_OnTransactionResponseReceived(TORDALOR.CardPresent.API.IApiDictionary response)
        {
            try
            {
                switch (this.TransactionType)
                {
                    case VOID:
                            this.ProcessEMVVoidResponse(response);
                            this.EMVResponseMRE.Set();
                        break;
                    case FORCE:
                        if (this.swipedForce)
                            break;
                        this.swipedForce = true;
                        this.ProcessEMVResponse(response);
                        this.EMVResponseMRE.Set();
                        break;
                    case nonUICAPTURE:
                        this.ProcessEMVResponse(response);
                        this.EMVResponseMRE.Set();
                        break;
                }

                this.TransactionType = string.Empty;

            }
            catch (Exception exp)
            {

                // On failure an 'X' response with EMVExceptionCode is added, so PaymentsResponse
                // must already exist. For FORCE, Reference1 is taken from the payment control; the
                // details are logged and the wait is released.
                this.PaymentsResponse.Add(new PaymentResponseType()
                {
                    Response = new ResponseType()
                    {
                        ResponseCode = this.EMVExceptionCode,
                        ResponseIndicator = "X",
                        ResponseMessage = "Exception processing EMV transaction"
                    }
                });
                if (this.TransactionType.Equals(FORCE))
                    this.Reference1 = this.CAPIPaymentControl.Reference1Control.Reference1;

                LogMessage(string.Format("Exception processing transaction : {0}. Order ID : {1}. VAN Reference : {2}. Exception : {3}", this.TransactionType, this.Reference1, response.Get("Transaction.Reference"), exp.ToString()));

                this.EMVResponseMRE.Set();
            }

        }

        /// <summary>
        /// Adds one response for a void reply. A null reply adds the EMVException response. A
        /// status that does not parse, or is None or Failed, adds the error response from
        /// CheckTransaction. Only a passing status gives an 'A' response with the service's code
        /// and message, plus the customer and TransactionID saved by EMVVoid.
        /// </summary>
        private void ProcessEMVVoidResponse(TORDALOR.CardPresent.API.IApiDictionary e)
        {
            if (this.PaymentsResponse == null)
            {
                this.PaymentsResponse = new List<PaymentResponseType>();
            }
            if (e == null)
            {
                LogMessage("NULL EMV Response");
                this.EMVException();
                return;
            }
            bool result = this.CheckTransaction(e);             
            if(result == false)
            {
                return;
            }

            // In semi-integrated mode a processed transaction marks open transactions; an approved
            // batch close clears the mark.
            if (GlobalVariables.SemiIntegrated)
                GlobalVariables._settings.OpenSemiIntegratedTransactions = true;

            PaymentResponseType pResponse = new PaymentResponseType()
            {
                Response = new ResponseType()
                {
                    ResponseCode = e.Get("Transaction.Code"),
                    ResponseIndicator = "A",
                    ResponseMessage = e.Get("Transaction.Message")
                },
                Customer = this.Customer,
                TransactionResponse = new TransactionResponseType()
                {
                    VANReference = e.Get("Transaction.Reference"),
                    TransactionPaymentType = TransactionPaymentType.CREDIT,
                    TransactionID = TransactionID
                }
            };
            this.PaymentsResponse.Add(pResponse);
        }

        /// <summary>
        /// Prepares a CAPISwipeCtrl and makes it CAPIPaymentControl, so CreateResponse can read its
        /// billing customer and Reference1. PaymentsResponse is cleared, and when there is exactly
        /// one card payment its TransactionID and TransactionType are recorded for the reply
        /// handlers.
        /// </summary>
        private CreditCardCtrl SetupForSwipeTerminals()
        {
            this.PaymentsResponse = null;

            if ((this._vanRequest != null) && (this._vanRequest.CreditCardPayments.Length == 1))
            {
                this.TransactionID = this._vanRequest.CreditCardPayments[0].TransactionBase.TransactionID;
                this.TransactionType = this._vanRequest.CreditCardPayments[0].TransactionBase.TransactionType;
            }
            CAPISwipeCtrl ctrl = new CAPISwipeCtrl();
            ctrl.OnCAPISwipeCompleted += OnCAPISwipeCompleted;
            this.CAPIPaymentControl = ctrl;

            return ctrl;
        }

        /// <summary>
        /// A null dictionary is replaced with an empty one so a response is still built and the
        /// view ends; ProcessEMVResponse marks a reply with no message and no tags as 'X'.
        /// </summary>
        private void OnEmvCompleted(object sender, TORDALOR.CardPresent.API.IApiDictionary e)
        {
            if (e == null)
            {
                e = new TORDALOR.CardPresent.API.ApiDictionary();
            }

            ProcessEMVCompleted(e);
        }

        private delegate void ProcessEMVCompletedMethod(TORDALOR.CardPresent.API.IApiDictionary d);

        /// <summary>
        /// Handles the EMV control's completion on the UI thread, re-invoking itself through Invoke
        /// when called from another thread. VOID replies, and FORCE replies while swipedForce is
        /// false, are left to cardPresentEMVService_OnTransactionResponseReceived. Every other
        /// type, such as a sale or a FORCE with swipedForce true, is built and reported here.
        /// </summary>
        private void ProcessEMVCompleted(TORDALOR.CardPresent.API.IApiDictionary e)
        {
            if (this.InvokeRequired)
            {
                ProcessEMVCompletedMethod dd = new ProcessEMVCompletedMethod(this.ProcessEMVCompleted);
                this.Invoke(dd, e);
            }
            else
            {
                if (!VOID.Equals(TransactionType) &&
                    (!FORCE.Equals(TransactionType) ||
                        (FORCE.Equals(TransactionType)
                            && this.swipedForce)))
                {
                    try
                    {
                        // Clearing the list first means only this reply is reported. A child
                        // closes with OK and leaves the list for its parent, which takes element
                        // 0.
                        this.PaymentsResponse = null;
                        this.ProcessEMVResponse(e);
                        LogMessage("EMV response processed");
                        if (this.PaymentsResponse != null)
                        {
                            if (!this._isMultiPaymentChild)
                                this.ShowResponse(0, new NorvaRen.Client.Response_v1() { PaymentResponses = this.PaymentsResponse.ToArray() });
                            else
                            {
                                LogMessage("Calling close child window");
                                this.MultiPaymentClose();
                            }
                        }
                        else
                            this.ShowResponse((int)ModuleResult.MODULE_RESULTS.EXCEPTION_OCCURRED, null);

                    }
                    catch (Exception ex)
                    {
                        // Errors are logged with the order's Reference1 and end the view with
                        // INVALID_RESPONSE, or close a child.
                        LogMessage(string.Format("Error Processing emv response : {0}. Order Id : {1} ", ex.ToString(), this.CAPIPaymentControl.Reference1Control.Reference1));
                        if (!this._isMultiPaymentChild)
                            this.ShowResponse((int)ModuleResult.MODULE_RESULTS.INVALID_RESPONSE, null);
                        else
                            this.MultiPaymentClose();
                    }
                }
            }
        }

        /// <summary>
        /// Closes a child with OK so that step1_OnEditPayment reads its request and responses. It
        /// does nothing on a top-level form, and any exception while closing is only logged.
        /// </summary>
        private void MultiPaymentClose()
        {
            try
            {
                if (this._isMultiPaymentChild)
                {
                    this.DialogResult = DialogResult.OK;
                    LogMessage("Closing child window");
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                LogMessage("Exception closing child window : " + ex.ToString());
            }
        }


        /// <summary>
        /// Builds the full response for an EMV reply, with its EMV tags and receipt, and appends it
        /// to PaymentsResponse, which CreateResponse creates if needed. A null reply is only
        /// logged, so nothing is added.
        /// </summary>
        private void ProcessEMVResponse(TORDALOR.CardPresent.API.IApiDictionary e)
        {
            if (e != null)
            {
                if (GlobalVariables.SemiIntegrated)
                    GlobalVariables._settings.OpenSemiIntegratedTransactions = true;

                EmvTagType[] tags = GetTags(e);

                PaymentResponseType pResponse = CreateResponse(e, tags);

                EMVReceiptData emvReceipt;
                emvReceipt = CreateEMVReceipt(e);
                string msg = (e.Get("Transaction.Message") ?? "").Trim();
                // No message and no tags at all means the terminal returned nothing usable, and
                // the response is marked 'X' with that text. A message, or at least one tag, keeps
                // the indicator CreateResponse chose.
                if ((msg == "") && (tags != null) && (tags.Length == 0))
                {
                    msg = "Terminal did not return any data";
                    pResponse.Response.ResponseIndicator = "X";
                }
                pResponse.Response.ResponseMessage = msg;

                // SignatureFormat is kept only when signature image data is present.
                if (pResponse.TransactionResponse.SignatureImageData == null)
                {
                    pResponse.TransactionResponse.SignatureFormat = null;
                }

                // EmvResponse is attached only when at least one tag survived GetTags.
                if ((tags != null) && (tags.Length > 0))
                {
                    pResponse.EmvResponse = new EmvResponseType()
                    {
                        EmvTags = tags
                    };
                }
                //Adding the EMV Recepit to the response

                pResponse.EMVReceipt = emvReceipt;

                this.PaymentsResponse.Add(pResponse);
            }
            else
            {
                LogMessage("Cannot build EMV response, the response object is null");
            }
        }

        /// <summary>
        /// Blanks the customer's address and contact fields and the payment type id on a response.
        /// A missing Customer or Address throws; the exception is caught and logged, and any fields
        /// already cleared stay cleared.
        /// </summary>
        private void ResetResponse(PaymentResponseType response)
        {
            try
            {
                response.Customer.Address.AddressLine1 = "";
                response.Customer.Address.AddressLine2 = "";
                response.Customer.Address.City = "";
                response.Customer.Address.Country = "";
                response.Customer.Address.ZipCode = "";
                response.Customer.Address.EmailAddress = "";
                response.Customer.Address.Fax = "";
                response.Customer.Address.State = "";
                response.Customer.Address.Telephone = "";
                response.TransactionResponse.PaymentTypeID = "";
                response.TransactionResponse.PaymentTypeID = "";
            }
            catch (Exception ex)
            {
                LogMessage(ex.ToString());
            }

        }


        /// <summary>
        /// Fetches the EMV receipt for a non-swiped entry by querying the VAN with the transaction
        /// reference and the first card payment's merchant; an entry mode of 'SWP', or none at all,
        /// returns null without a query. Only the first receipt found is kept. It is tag-patched
        /// for one terminal module and shown at once when automatic EMV printing is on.
        /// </summary>
        private EMVReceiptData CreateEMVReceipt(TORDALOR.CardPresent.API.IApiDictionary e)
        {
            EMVReceiptData emvReceipt = null;
            // The query needs _applicationProfile and at least one card payment in _vanRequest.
            if (e.Get("Transaction.EntryMode") != null && e.Get("Transaction.EntryMode") != "SWP")
            {
                VanResponse_v1 vr = CommonCL.Van.ProcessRequest(CommonCL.EMVReceipt.CreateReceiptQueryVanRequest(new ApplicationProfileType() { Application = this._applicationProfile.Application }, this._vanRequest.CreditCardPayments[0].Merchant, e.Get("Transaction.Reference")));

                if (vr.Response.EMVReceiptQueryResponse.EMVReceipts != null && vr.Response.EMVReceiptQueryResponse.EMVReceipts.Length > 0)
                {
                    emvReceipt = vr.Response.EMVReceiptQueryResponse.EMVReceipts[0];
                    if (CommonCL.GlobalVariables._settings.TerminalModuleName == "PAX S300")
                    {
                        this.GetPAXEMVTags(e, emvReceipt);
                    }
                    if (CommonCL.GlobalVariables._settings.AutomaticallyPrintEMVReceipt.GetValueOrDefault(false))
                    {
                        CommonCL.EMVReceipt.ShowEMVReceipt(emvReceipt, e, this._eventLog);
                    }
                }
            }
            return emvReceipt;
        }

        /// <summary>
        /// Normalizes an expiry to the smaller two-digit number first. With a slash the parts are
        /// compared as numbers and joined as written: '12/25' and '25/12' both give '1225', and
        /// '1/25' gives '125'. A four-digit value is split in halves and padded, so '2601' gives
        /// '0126'. Any other form, or null or empty input, gives ''; text that is not numeric is
        /// logged and also gives ''.
        /// </summary>
        private string GetCardExpFromTransactionData(string CardExpDate)
        {
            string cardExpDate = "";
            try
            {
                if (!string.IsNullOrEmpty(CardExpDate))
                {
                    if (CardExpDate.Contains("/"))
                    {
                        string[] sExpYYMM = CardExpDate.Split('/');
                        if (int.Parse(sExpYYMM[0]) > int.Parse(sExpYYMM[1]))
                        {
                            cardExpDate = sExpYYMM[1] + sExpYYMM[0];
                        }
                        else {
                            cardExpDate = sExpYYMM[0] + sExpYYMM[1];
                        }
                        
                    }
                    else if (CardExpDate.Length == 4)
                    {
                        int sExpMM, sExpYY;
                        // The four-digit form is rebuilt from ints padded to two digits each.
                        // For example, "0126" yields "0126".
                        sExpMM = int.Parse(CardExpDate.Substring(0, 2));
                        sExpYY = int.Parse(CardExpDate.Substring(2, 2));
                        if (sExpMM > sExpYY)
                        {
                            cardExpDate = sExpYY.ToString("00") + sExpMM.ToString("00");
                        }
                        else {
                            cardExpDate = sExpMM.ToString("00") + sExpYY.ToString("00");
                        }
                    }
                }
                }catch(Exception ex)
            {
                LogMessage("Unable to parse the date string : " + CardExpDate);
                LogMessage(ex.ToString());
            }
            

            return cardExpDate;
        }

        /// <summary>
        /// Returns the part before the first 'D' only when GetTag57Parts found a separator;
        /// otherwise it returns ''.
        /// </summary>
        private string GetCardNumberFromTag57(string[] sTag57Parts)
        {
            if (sTag57Parts.Length >= 2)
            {
                return sTag57Parts[0];
            }
            return "";
        }

        /// <summary>
        /// Reorders the first four characters after the separator: parts ['1234', '2512'] give
        /// '1225'. Fewer than four characters, or no separator, give ''.
        /// </summary>
        private string GetCardExpirationFromTag57(string[] sTag57Parts)
        {
            if (sTag57Parts.Length >= 2)
            {
                string sExp = sTag57Parts[1];
                if (sExp.Length >= 4)
                {
                    string sExpYY = sExp.Substring(2, 2);
                    string sExpMM = sExp.Substring(0, 2);
                    return sExpYY + sExpMM;
                }
            }
            return "";
        }

        /// <summary>
        /// Upper-cases tag 57 and splits it at every 'D'. Null or empty input gives null, so
        /// callers must test for null before passing the result to the two helpers above.
        /// </summary>
        private string[] GetTag57Parts(string Tag57)
        {
            if (!string.IsNullOrEmpty(Tag57))
            {
                return Tag57.ToUpper().Split('D');
            }
            return null;
        }

        /// <summary>
        /// Returns the last four characters of the first 16, so the 19-character
        /// '1234567890123456789' gives '3456'. A value of 5 to 16 characters gives its own last
        /// four, four characters or fewer come back as they are, and null or empty gives ''.
        /// </summary>
        private string CardLast4(string cardnumber)
        {
            string retvalue = "";

            if (!string.IsNullOrEmpty(cardnumber))
            {
                if (cardnumber.Length > 4)
                {
                    if (cardnumber.Length > 16)
                    {
                        string card16 = cardnumber.Substring(0, 16);
                        retvalue = card16.Substring(card16.Length - 4);
                    }
                    else
                    {

                        retvalue = cardnumber.Substring(cardnumber.Length - 4);
                    }
                }
                else
                {
                    retvalue = cardnumber;
                }
            }

            return retvalue;
        }

        /**
         We have to get the debit flag from the tags we are getting back from the terminal or we have to see what card type we are getting back
         from the terminal also.
         */
        private bool? IsDebit(TORDALOR.CardPresent.API.IApiDictionary e, EmvTagType[] tags)
        {
            // Semi-integrated mode reads the transaction's IsDebit field and returns true only for
            // 'TRUE' in any case, and null for anything else. Full terminal mode decides from tag
            // 9F06 instead.
            string ret_debitflag = e.Get("Transaction.IsDebit");

            if (GlobalVariables.SemiIntegrated)
            {
                if (!string.IsNullOrEmpty(ret_debitflag) && ret_debitflag.ToUpper().Equals("TRUE"))
                {
                    return true;
                }
            }
            else
            {
                //we need to get the value from the tags in full terminal mode.
                return GetFullTerminalDebitflag(tags);
            }

            return null;

        }

        /// <summary>
        /// Returns null when the tags lack 9F06, true when its value starts with one of the four
        /// listed prefixes, and false for any other value or when there are no tags at all.
        /// PaymentTypeID treats null and false alike.
        /// </summary>
        private bool? GetFullTerminalDebitflag(EmvTagType[] tags)
        {
            if (tags != null)
            {
                EmvTagType tag9f06 = tags.FirstOrDefault(t => t.Tag == "9F06");
                if (tag9f06 == null) return null;

                _eventLog.WriteEntry("9F06 Value " + tag9f06.Value);

                if (tag9f06.Value.StartsWith("A0000000043060") ||
                    tag9f06.Value.StartsWith("A0000000042203") ||
                    tag9f06.Value.StartsWith("A0000000980840") ||
                    tag9f06.Value.StartsWith("A0000001524010"))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /**
         * We need to get the Card Type from the tags that we are getting back from the terminal as it is not being sent in the response from the terminal.
         * * @param e
         * @return
         */
        private string GetCardType(TORDALOR.CardPresent.API.IApiDictionary e, EmvTagType[] tags)
        {
            // The transaction's CardType wins. Only when it is empty are the tags searched, and
            // then the first character of tag 5A becomes the card type, which PaymentTypeID maps
            // through its digit cases.
            string cardtype = e.Get("Transaction.CardType");
            string amex = "";
            try
            {
                if (String.IsNullOrEmpty(cardtype) && tags != null)
                {
                    //we have to find a card type from the tags that we are getting back from the terminal which are same as in emv standard.
                    EmvTagType tag9f06 = tags.FirstOrDefault(t => t.Tag == "5A");
                    if (tag9f06 != null)
                    {
                        amex = tag9f06.Value;
                        if (amex.Length > 0)
                        {
                            cardtype = amex.Substring(0, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Exception getting card type " + amex + ex.ToString());
            }

            _eventLog.WriteEntry("Card Type is : " + cardtype);

            return cardtype;
        }

        /// <summary>
        /// Parses Transaction.Status without regard to case. A missing or unknown status adds the
        /// EMVException response, a None or Failed status adds the EMVFailed response, and both
        /// give false. Only a status that parses and is neither returns true.
        /// </summary>
        private bool CheckTransaction(TORDALOR.CardPresent.API.IApiDictionary e)
        {
            TORDALOR.CardPresent.Terminals.TransactionStatus transactionStatus = TORDALOR.CardPresent.Terminals.TransactionStatus.Failed;
            try
            {
                transactionStatus = (TORDALOR.CardPresent.Terminals.TransactionStatus)Enum.Parse(typeof(TORDALOR.CardPresent.Terminals.TransactionStatus), e.Get("Transaction.Status"), true);
            }
            catch
            {
                LogMessage("Error getting transaction status from response");
                LogMessage(string.Format("The status is {0}", e.Get("Transaction.Status") ?? "null"));
                this.EMVException();
                return false;
            }
            if (transactionStatus == TORDALOR.CardPresent.Terminals.TransactionStatus.None ||
               transactionStatus == TORDALOR.CardPresent.Terminals.TransactionStatus.Failed
               )
            {
                this.EMVFailed(transactionStatus, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the API's entry mode, given as a three-letter code or a digit, to the one-letter
        /// code the response carries: 'CHP' or '0' gives 'I', 'CLS' or '1' gives 'C', 'FBS' or '2'
        /// gives 'F', 'SWP' or '3' gives 'S', and 'MAN' or '4' gives 'K'. Matching is
        /// case-sensitive; anything else, null included, is logged and gives ''.
        /// </summary>
        private string EntryMode(string mode)
        {
            this.LogMessage("Converting emv entry mode....");
            switch (mode)
            {
                case "CHP":
                case "0":
                    return "I";
                case "CLS":
                case "1":
                    return "C";
                case "FBS":
                case "2":
                    return "F";
                case "SWP":
                case "3":
                    return "S";
                case "MAN":
                case "4":
                    return "K";
                default:
                    LogMessage(string.Format("Unknown entry mode from card present api : {0}", mode));
                    return string.Empty;

            }
        }
        /// <summary>
        /// A debit flag of true returns 'D' before the name is looked at. Otherwise the upper-cased
        /// name, or a leading digit taken from tag 5A, picks the type: 'Visa' or '4' gives '4',
        /// 'AMEX' or '3' gives '3', MASTERCARD or '5' gives '5', DISCOVER or '6' gives '6', and JCB
        /// gives '7'. Any other name gives 'O', and so does a null or empty name, which is also
        /// logged.
        /// </summary>
        private string PaymentTypeID(bool? isDebit, string name)
        {
            this.LogMessage("Converting emv paymnet type....");
            if (isDebit.HasValue && isDebit.Value)
                return "D";

            if (!string.IsNullOrEmpty(name))
            {
                switch (name.ToUpper())
                {
                    case "AMEX":
                    case "3":
                        return "3";
                    case "VISA":
                    case "4":
                        return "4";
                    case "MASTERCARD":
                    case "5":
                        return "5";
                    case "DISCOVER":
                    case "6":
                        return "6";
                    case "JCB":
                        return "7";
                    default:
                        return "O";
                }
            }
            else
            {
                this.LogMessage("Null or empty card type from card present api");
                return "O";
            }

        }

        /// <summary>
        /// Adds a failure response carrying all the EMV tags; Failed gives 'E' and None gives 'X'.
        /// PaymentsResponse must already exist, which ProcessEMVVoidResponse ensures before it
        /// calls CheckTransaction.
        /// </summary>
        private void EMVFailed(TORDALOR.CardPresent.Terminals.TransactionStatus transactionStatus, TORDALOR.CardPresent.API.IApiDictionary e)
        {
            this.PaymentsResponse.Add(new PaymentResponseType()
            {
                Response = new ResponseType()
                {
                    ResponseCode = e.Get("Transaction.Code"),
                    ResponseIndicator = transactionStatus == TORDALOR.CardPresent.Terminals.TransactionStatus.Failed ? "E" : "X",
                    ResponseMessage = e.Get("Transaction.Message")
                },
                EmvResponse = new EmvResponseType()
                {
                    EmvTags = this.GetTags(e)
                }
            });
        }

        /// <summary>
        /// Records an error in the form that callers will read. During a batch inquiry or close it
        /// replaces EMVBatchResponse with an empty 'X' batch result; otherwise it appends an 'X'
        /// response, creating PaymentsResponse if needed. Both use EMVExceptionCode, '-1'.
        /// </summary>
        private void EMVException()
        {
            if (this.BatchClose || this.BatchInquiry)
            {
                this.EMVBatchResponse = new BatchResponseType()
                {
                    BatchNumber = "",
                    BatchPayment = BatchType.BatchPaymentType.Credit,
                    BatchReference = "",
                    Response = new ResponseType()
                    {
                        ResponseCode = this.EMVExceptionCode,
                        ResponseIndicator = "X",
                        ResponseMessage = "Exception in EMV Batch processing"
                    },
                    Count = 0,
                    Net = 0d
                };
            }
            else
            {
                if (this.PaymentsResponse == null)
                {
                    this.PaymentsResponse = new List<PaymentResponseType>();
                }
                this.PaymentsResponse.Add(new PaymentResponseType()
                {
                    Response = new ResponseType()
                    {
                        ResponseCode = this.EMVExceptionCode,
                        ResponseIndicator = "X",
                        ResponseMessage = "Exception in EMV processing"
                    }
                });
            }
        }


        /// <summary>
        /// Collects every key starting with EMV, in any case, and takes the text after its last dot
        /// as the tag: 'EMV.Tag.9F06' gives '9F06'. Tags 5A and 57 are left out of the result, and
        /// each key name is written to the event log.
        /// </summary>
        private EmvTagType[] GetTags(TORDALOR.CardPresent.API.IApiDictionary e)
        {
            List<EmvTagType> tags = new List<EmvTagType>();

            var emvTags = e.Keys.Where(k => k.ToUpper().StartsWith("EMV"));

            foreach (string key in emvTags)
            {
                this._eventLog.WriteEntry(key);
                string tag = key.Substring(key.LastIndexOf('.') + 1);
                if (tag != "5A" && tag != "57")
                {
                    tags.Add(new EmvTagType()
                    {
                        Tag = tag,
                        Value = e.Get(key)
                    });
                }
            }

            return tags.ToArray();
        }

        /// <summary>
        /// Creates the EMV card control that works with the card-present service and makes it
        /// CAPIPaymentControl. The module named by GlobalVariables.IDTechAugustaName gets the
        /// keyboard-emulator control, which receives UpdatePaymentScreenTimeout so it can change
        /// the inactivity timeout; any other module gets EMVCardCtrl. Like SetupForSwipeTerminals,
        /// it clears PaymentsResponse, records the single card payment's TransactionID and
        /// TransactionType, and passes this form's client credentials to the control.
        /// </summary>
        private CreditCardCtrl SetupEMVControl(SinglePaymentCtrl step)
        {
            EMVCardCtrl ctrl = null;

            this.PaymentsResponse = null;

            if ((this._vanRequest != null) && (this._vanRequest.CreditCardPayments.Length == 1))
            {
                this.TransactionID = this._vanRequest.CreditCardPayments[0].TransactionBase.TransactionID;
                this.TransactionType = this._vanRequest.CreditCardPayments[0].TransactionBase.TransactionType;
            }
            if (GlobalVariables._settings.TerminalModuleName == GlobalVariables.IDTechAugustaName)
                ctrl = new EMVCreditCardCtrlCL.EMVKeyBoardEmulatorCardCtrl(UpdatePaymentScreenTimeout);
            else
                ctrl = new EMVCreditCardCtrlCL.EMVCardCtrl(false);
            ctrl.emvDevice = true;
            ctrl.OnEmvCompleted += OnEmvCompleted;
            ctrl.paymentCtrl = step;
            ctrl.ClientID = this.ClientID;
            ctrl.ClientKey = this.ClientKey;
            ctrl.AutoStartSwipe = GlobalVariables._settings.AutomaticallyStartCreditCardDevice.GetValueOrDefault(false);
            this.CAPIPaymentControl = ctrl;
            return ctrl;
        }

        /// <summary>
        /// Callback for the keyboard-emulator control; it writes straight to the inherited
        /// PaDssTimeoutInterval.
        /// </summary>
        private void UpdatePaymentScreenTimeout(long interval)
        {
            PaDssTimeoutInterval = interval;
        }
        #endregion

        #region Private Attributes
        /// <summary>
        /// Handshake between a blocking EMV call and the thread that answers it. EMVBatch, EMVVoid
        /// and EMVCapture each create a new event per call and wait on it; the reply handlers and
        /// EMVTaskException set it, and it is disposed when each wait ends.
        /// </summary>
        private ManualResetEvent EMVResponseMRE;
        /// <summary>
        /// Set by EMVBatch for the current call. They make EMVException fill EMVBatchResponse
        /// instead of PaymentsResponse, and make the batch reply report 'I' for an inquiry.
        /// </summary>
        private bool BatchClose;
        private bool BatchInquiry;
        /// <summary>
        /// Decides what wizard_NextClicked builds and whether OnLoad drops the transaction handler.
        /// </summary>
        private VIEW_TYPE _viewType;
        private PAYMENT_TYPE _paymentType;
        private UIType _ui;
        private TerminalDebitConfigurationType _terminalDebitConfiguration;
        private ApplicationProfileResposeType _applicationProfile;
        private AccountQueryResponseType _accountQuery;
        private string _supportUrl;
        /// <summary>
        /// Shared with the caller: Message._response, ReturnValue and the Complete event carry the
        /// final result, and signalling Complete is what lets the waiting caller continue.
        /// </summary>
        public frmMain.MessageState _ms;
        public IEventLog _eventLog;
        public ICytaNixController _controller;
        private WizardCtrl _wizard;
        private PaymentType _payment;
        private VaultOperationType _vault;
        private VanRequest_v1 _vanRequest;
        private NorvaRen.Client.Response_v1.PaymentResponseType[] _avsCvvVoidPayments;
        private Payment[] _multiPayments;
        private string _cvv;
        /// <summary>
        /// True for a form created by step1_OnEditPayment. It prevents Show, keeps FormClosing away
        /// from _ms, and turns completion into a close with OK.
        /// </summary>
        public bool _isMultiPaymentChild;
        /// <summary>
        /// Non-null while a child edit form is open; step1_OnEditPayment returns at once while it
        /// is set.
        /// </summary>
        private Form _frmChild;
        public Image _helpImage;
        private IContainer components;
        private BackgroundWorker bgwSubmit;
        string languageid;

        /// <summary>
        /// Routing key for service replies, compared with VOID, FORCE and nonUICAPTURE; the
        /// transaction handler clears it after each reply.
        /// </summary>
        public string TransactionType { get; set; }
        public string TransactionID { get; set; }
        /// <summary>
        /// Responses built from EMV and swipe replies. The completion paths report a null list as
        /// EXCEPTION_OCCURRED.
        /// </summary>
        public List<PaymentResponseType> PaymentsResponse { get; set; }
        /// <summary>
        /// One slot per multi-payment row, filled by step1_OnEditPayment with a child's first EMV
        /// response; VoidEMVMultiPayments voids the filled slots.
        /// </summary>
        public PaymentResponseType[] MultiPaymentsResponse { get; set; }
        public BatchResponseType EMVBatchResponse { get; set; }
        /// <summary>
        /// The card control from SetupEMVControl or SetupForSwipeTerminals; CreateResponse reads
        /// its billing customer and Reference1, and uses null and '' when it is unset.
        /// </summary>
        public CreditCardCtrl CAPIPaymentControl { get; set; }
        /// <summary>
        /// Saved by EMVVoid and EMVCapture for the void response and the error log.
        /// </summary>
        public PersonType Customer { get; set; }
        public String Reference1 { get; set; }
        /// <summary>
        /// Constant response code '-1', used for every error response built here.
        /// </summary>
        public string EMVExceptionCode
        {
            get
            {
                return "-1";
            }
        }
        /// <summary>
        /// Chooses which path handles a FORCE reply: ProcessEMVCompleted while true, the service's
        /// transaction handler while false.
        /// </summary>
        public bool swipedForce { get; set; }
        public string ClientID { get; set; }
        public string ClientKey { get; set; }
        public bool EnablePrintEMVReceipt { get; set; }

        public MerchantType merchant { get; set; }

        /// <summary>
        /// PREVIOUS_PAYMENT marks the stored card and check views, PAYMENT and VAULT start on a
        /// payment type step, and MULTIPAYMENT is the list view.
        /// </summary>
        public enum VIEW_TYPE
        {
            PAYMENT = 0,
            MULTIPAYMENT = 1,
            VAULT = 2,
            PREVIOUS_PAYMENT = 3
        }

        #endregion

        #region dispose 
        /// <summary>
        /// Detaches both service handlers so the global service stops calling into this form, then
        /// disposes the components container and the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (GlobalVariables.cardPresentEMVService != null)
            {
                GlobalVariables.cardPresentEMVService.OnBatchResponseReceived -= cardPresentEMVService_OnBatchResponseReceived;
                GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived -= cardPresentEMVService_OnTransactionResponseReceived;
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
