/*
 * A WinForms user control for entering a check payment's routing number, account number, account
 * type and class code, either typed in or filled from a scanning device. The account type list is
 * fixed when the control is built, while the class list starts as a single "Loading ..."
 * placeholder and is rebuilt from GlobalVariables.Originators when the originators event fires or
 * a 10-second fallback timer ticks. OnLoad fills the dropdowns, applies ReadOnly, UI and device
 * settings, and can start an automatic scan. The VirtualCheckPayment setter loads an existing
 * payment and locks its numbers behind a masked display with an Edit link. IsValid checks every
 * field and, when all pass, copies the field values back into the held payment object through the
 * getter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonCL;
using CommonCtrl;
using static NorvaRen.Client.Request_v1;
using static NorvaRen.VAN.VanRequest_v1;

namespace VirtualCheckCtrlCL
{
    public partial class VirtualCheckCtrl : UserControl, IFocusControl, ISupportsValidation
    {
        #region Member Variables

        /// <summary>
        /// Toggled by the Edit link: true while the user is re-entering the numbers, false while
        /// the stored, masked numbers are shown.
        /// </summary>
        private bool _edit;
        /// <summary>
        /// Serializes GlobalVariables_OriginatorsUpdatedEvent, which can be reached from the global
        /// event, the fallback timer and the constructor.
        /// </summary>
        readonly object objLock;
        /// <summary>
        /// Fallback timer: if the originators event has not rebuilt the class list within 10
        /// seconds, the tick rebuilds it from whatever GlobalVariables.Originators holds then.
        /// </summary>
        private Timer _originatorsUpdatedTimeoutTimer;
        /// <summary>
        /// Fixed two entries pairing display text with the stored codes "DDA" and "SAV".
        /// </summary>
        private NameValueType[] _accountTypes;
        /// <summary>
        /// Class entries whose Text is shown in ddlTranType and whose Value is stored as ClassCode;
        /// replaced as a whole on each originators update.
        /// </summary>
        private NameValueType[] _tranClasses;
        private VirtualCheckPaymentType _virtualCheckPayment;

        #endregion

        #region Constructor

        public VirtualCheckCtrl()
        {
            InitializeComponent();
            objLock = new object();
            List<NameValueType> lstTypes = new List<NameValueType>();

            // Subscribe before reading GlobalVariables.Originators below, so an update arriving in
            // between still reaches the handler.
            GlobalVariables.OriginatorsUpdatedEvent += GlobalVariables_OriginatorsUpdatedEvent;
            _originatorsUpdatedTimeoutTimer = new Timer();
            _originatorsUpdatedTimeoutTimer.Tick += originatorsUpdatedTimeout_Tick;
            _originatorsUpdatedTimeoutTimer.Interval = 10000; //10 seconds
            _originatorsUpdatedTimeoutTimer.Start();

            NameValueType nameValue = new NameValueType();
            nameValue.Text = AccountTypes.Checking;
            nameValue.Value = "DDA";
            lstTypes.Add(nameValue);

            nameValue = new NameValueType();
            nameValue.Text = AccountTypes.Savings;
            nameValue.Value = "SAV";
            lstTypes.Add(nameValue);

            _accountTypes = lstTypes.ToArray();

            // With no originators yet, the class list is only the placeholder, and the dropdown
            // stays disabled until the handler runs; IsValid rejects the form while the
            // placeholder is the only entry.
            if (GlobalVariables.Originators == null)
            {
                lstTypes.Clear();
                nameValue = new NameValueType();
                nameValue.Text = "Loading ...";
                nameValue.Value = "Loading ...";
                lstTypes.Add(nameValue);
                _tranClasses = lstTypes.ToArray();
                ddlTranType.Enabled = false;
            }
            else
            {
                // Originators are already known, so the list is built now; the handler also stops
                // and disposes the fallback timer just started.
                GlobalVariables_OriginatorsUpdatedEvent(GlobalVariables.Originators);
            }
        }

        void originatorsUpdatedTimeout_Tick(object sender, EventArgs e)
        {
            GlobalVariables_OriginatorsUpdatedEvent(GlobalVariables.Originators);
        }

        /// <summary>
        /// Rebuilds _tranClasses and refreshes ddlTranType. The fallback timer is stopped and
        /// disposed on every call, so after the first rebuild only the global event can trigger
        /// another. A null list yields the five default classes PPD, CCD, ARC, TEL and WEB.
        /// </summary>
        void GlobalVariables_OriginatorsUpdatedEvent(List<VirtualCheckPaymentType.OriginatorType> originatorList)
        {
            lock (objLock)
            {
                _originatorsUpdatedTimeoutTimer.Stop();
                _originatorsUpdatedTimeoutTimer.Dispose();

                List<NameValueType> lstTypes = new List<NameValueType>();
                NameValueType nameValue;
                if (originatorList != null)
                {
                    List<string> lst = new List<string>();
                    foreach (VirtualCheckPaymentType.OriginatorType originator in originatorList)
                    {
                        nameValue = new NameValueType();
                        // Display text comes from the TranClasses resources keyed by the raw
                        // TranType, while Value keeps the raw code.
                        nameValue.Text = TranClasses.ResourceManager.GetString(originator.TranType, TranClasses.Culture);
                        nameValue.Value = originator.TranType;
                        // eliminate dupes
                        if (!lst.Exists(e => e.Equals(originator.TranType)))
                        {
                            lstTypes.Add(nameValue);
                            lst.Add(originator.TranType);
                        }
                    }
                }
                else
                {
                    nameValue = new NameValueType();
                    nameValue.Text = TranClasses.PPD;
                    nameValue.Value = "PPD";
                    lstTypes.Add(nameValue);

                    nameValue = new NameValueType();
                    nameValue.Text = TranClasses.CCD;
                    nameValue.Value = "CCD";
                    lstTypes.Add(nameValue);

                    nameValue = new NameValueType();
                    nameValue.Text = TranClasses.ARC;
                    nameValue.Value = "ARC";
                    lstTypes.Add(nameValue);

                    nameValue = new NameValueType();
                    nameValue.Text = TranClasses.TEL;
                    nameValue.Value = "TEL";
                    lstTypes.Add(nameValue);

                    nameValue = new NameValueType();
                    nameValue.Text = TranClasses.WEB;
                    nameValue.Value = "WEB";
                    lstTypes.Add(nameValue);
                }
                _tranClasses = lstTypes.ToArray();
                // A read-only control keeps the class locked; the event may come from another thread.
                if (ddlTranType.InvokeRequired)
                {
                    ddlTranType.Invoke(new MethodInvoker(() => { ddlTranType.Enabled = !ReadOnly; }));
                }
                else
                {
                    ddlTranType.Enabled = !ReadOnly;
                }
                // Refills the dropdown items and re-applies the default class for the payment's
                // customer type.
                PopulateTranClasses();
            }
        }
        #endregion

        #region Public Properties

        public bool ReadOnly { get; set; }

        public bool Check21 { get; set; }

        public bool AutoStartScan { get; set; }

        public SinglePaymentUIType UI { get; set; }

        public IVirtualCheckDevice VirtualCheckDevice { get; set; }

        /// <summary>
        /// Setting shows an existing payment; getting copies the current field values into the held
        /// object and returns that same object.
        /// </summary>
        public VirtualCheckPaymentType VirtualCheckPayment
        {
            get
            {
                ///Check to see if account number has been edited
                ///If it has we need to unlock the vault storage property if it is populated
                if (ffAccountNumber.Enabled)
                {
                    _virtualCheckPayment.AccountNumber = ffAccountNumber.Value;

                    if ((_virtualCheckPayment.VaultStorage != null) && (_virtualCheckPayment.VaultStorage.Service == VaultStorageType.VaultServiceType.StoredCard))
                    {
                        _virtualCheckPayment.VaultStorage = null;
                    }
                }

                // The routing field always shows the unmasked value, so it can be copied back
                // whether or not it is enabled.
                _virtualCheckPayment.RoutingNumber = ffRoutingNumber.Value;
                _virtualCheckPayment.AccountType = GetAccountTypeValue(ddlAccountType.Value);
                _virtualCheckPayment.ClassCode = GetClassCodeValue(ddlTranType.Value);
                return _virtualCheckPayment;
            }
            set {
                _virtualCheckPayment = value;

                if (_virtualCheckPayment == null)
                {
                    // A null assignment is replaced with an empty payment so later code can read
                    // and write its properties.
                    _virtualCheckPayment = new VirtualCheckPaymentType();
                }
                else
                {
                    // updating existing
                    if (_virtualCheckPayment.AccountNumber != null)
                    {
                        llblEdit.Visible = true;
                        ffAccountNumber.Enabled = false;
                        ffRoutingNumber.Enabled = false;
                    }
                    ffAccountNumber.Value = _virtualCheckPayment.AccountNumber == null ? "" : ToMaskedString(_virtualCheckPayment.AccountNumber);
                    ffRoutingNumber.Value = _virtualCheckPayment.RoutingNumber == null ? "" : _virtualCheckPayment.RoutingNumber;
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Settings are applied in a fixed order: Check21 decides whether scanning is shown, then
        /// ReadOnly, UI.CanEditAccount and a missing device can only turn features off, and
        /// auto-scan is checked last against the final button state.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            btnScan.Enabled = Check21;
            btnScan.Visible = Check21;
            btnScan.Text = Buttons.ScanCheck;

            PopulateAccountTypes();

            PopulateTranClasses();

            ffAccountNumber.Label = FieldNames.AccountNumber;
            ffRoutingNumber.Label = FieldNames.RoutingNumber;
            ddlAccountType.Label = FieldNames.AccountType;
            ddlTranType.Label = FieldNames.Class;

            ffRoutingNumber.ValidationErrorMessage = ValidationMessages.InvalidRoutingNumber;
            ffAccountNumber.ValidationErrorMessage = ValidationMessages.InvalidAccountNumber;
            ddlAccountType.ValidationErrorMessage = ValidationMessages.InvalidAccountType;
            ddlTranType.ValidationErrorMessage = ValidationMessages.InvalidClass;

            // Stored codes are turned back into display text because the dropdowns hold Text
            // values; "SAV" selects the Savings entry.
            if ((_virtualCheckPayment != null) && (_virtualCheckPayment.AccountType != null))
            {
                ddlAccountType.Value = GetAccountTypeDescription(_virtualCheckPayment.AccountType);
            }

            if ((_virtualCheckPayment != null) && (_virtualCheckPayment.ClassCode != null))
            {
                ddlTranType.Value = GetClassCodeDescription(_virtualCheckPayment.ClassCode);
            }

            if (ReadOnly)
            {
                btnScan.Enabled = false;
                llblEdit.Visible = false;
                ffRoutingNumber.Enabled = false;
                ffAccountNumber.Enabled = false;
                ddlAccountType.Enabled = false;
                ddlTranType.Enabled = false;
            }

            if (UI != null && (UI.CanEditAccount == false))
            {
                llblEdit.Visible = false;
            }

            if (VirtualCheckDevice == null)
            {
                btnScan.Enabled = false;
            }

            if (ffAccountNumber.Enabled && AutoStartScan && btnScan.Enabled)
            {
                // Scanning starts from timer1 after 250 ms rather than inside OnLoad, so the
                // control finishes loading before the capture runs.
                timer1.Start();
            }

            base.OnLoad(e);
        }

        private string GetAccountTypeDescription(string value)
        {
            // The value must match "DDA" or "SAV"; with no match, indexing the empty array throws.
            return _accountTypes.Where(p => p.Value == value).Select(p => p.Text).ToArray()[0];
        }

        /// <summary>
        /// Maps the selected display text back to its code; a null selection yields null.
        /// </summary>
        private string GetAccountTypeValue(string text)
        {
            if (text == null)
            {
                return null;
            }

            return _accountTypes.Where(p => p.Text == text).Select(p => p.Value).ToArray()[0];
        }

        /// <summary>
        /// Returns null for null input and "" when no class has that code, e.g. "TEL" when the list
        /// holds only PPD and WEB.
        /// </summary>
        string GetClassCodeDescription(string value)
        {
            string result = "";
            if (value == null)
                return null;
            var lst = _tranClasses.Where(p => p.Value == value).Select(p => p.Text);
            if (lst.Count() > 0)
                result = lst.ToArray()[0];
            return result;
        }

        /// <summary>
        /// Returns null for null input and "" when the text is not in the current list;
        /// SetClassCodeDDLValue relies on the "" result to detect a missing class.
        /// </summary>
        string GetClassCodeValue(string text)
        {
            string result = "";
            if (text == null)
                return null;
            var lst = _tranClasses.Where(p => p.Text == text).Select(p => p.Value);
            if (lst.Count() > 0)
                result = lst.ToArray()[0];
            
            return result;
        }

        private void PopulateAccountTypes()
        {
            IEnumerable<string> types = _accountTypes.Select(p => p.Text);
            ddlAccountType.Items = types.ToArray();

            // Reaches into DropDownFieldCtrl's inner combo box named "ddlValue" to preselect the
            // item whose text is "Checking".
            var dropdown = ((ComboBox)ddlAccountType.Controls[0].Controls["ddlValue"]);
            dropdown.SelectedItem = "Checking";
        }

        private void PopulateTranClasses()
        {
            IEnumerable<string> classes = _tranClasses.Select(p => p.Text);
            // This runs from the originators handler, which may be on another thread, so the
            // update is marshalled to the UI thread when needed.
            if (ddlTranType.InvokeRequired)
            {
                ddlTranType.Invoke(new MethodInvoker(() => { ddlTranType.Items = classes.ToArray(); SetClassCodeDDLValue(classes.ToArray()); }));
            }
            else
            {
                ddlTranType.Items = classes.ToArray();
                SetClassCodeDDLValue(classes.ToArray());
            }
        }

        /// <summary>
        /// Picks a default class from the customer type: Consumer and NoCustomerPresent prefer PPD,
        /// Business and Governmental prefer CCD, and otherwise the first available class is used.
        /// GetClassCodeValue returns "" when the preferred class is not in the current list.
        /// </summary>
        private void SetClassCodeDDLValue(string[] classes)
        {
            if (_virtualCheckPayment != null)
            {
                // Reads TransactionBase.CustomerType, so TransactionBase must be set on the
                // payment; customer types without a case leave the dropdown value as it is.
                switch (_virtualCheckPayment.TransactionBase.CustomerType)
                {
                    case CustomerType.Consumer:
                    case CustomerType.NoCustomerPresent:
                        if (GetClassCodeValue(TranClasses.PPD) != "")
                        {
                            ddlTranType.Value = TranClasses.PPD;
                        }
                        else if (classes.Length > 0)
                        {
                            ddlTranType.Value = classes[0];
                        }
                        break;
                    case CustomerType.Business:
                    case CustomerType.Governmental:
                        if (GetClassCodeValue(TranClasses.CCD) != "")
                        {
                            ddlTranType.Value = TranClasses.CCD;
                        }
                        else if (classes.Length > 0)
                        {
                            ddlTranType.Value = classes[0];
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Each click flips between edit mode, which clears and enables both number fields, and
        /// cancel mode, which restores the held numbers and locks the fields again.
        /// </summary>
        private void llblEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _edit = !_edit;
            if (_edit)
            {
                llblEdit.Text = FieldNames.Cancel;
                ffAccountNumber.Value = "";
                ffAccountNumber.Enabled = true;
                ffRoutingNumber.Value = "";
                ffRoutingNumber.Enabled = true;
            }
            else
            {
                llblEdit.Text = FieldNames.Edit;
                // Cancel restores from the held payment, so numbers typed during edit mode are
                // discarded.
                ffAccountNumber.Value = ToMaskedString(_virtualCheckPayment.AccountNumber);
                ffAccountNumber.Enabled = false;
                ffRoutingNumber.Value = _virtualCheckPayment.RoutingNumber;
                ffRoutingNumber.Enabled = false;
            }
        }

        /// <summary>
        /// Masks all but the last four characters: "123456789" becomes "XXXXX6789", a string
        /// shorter than four such as "123" is returned unmasked, and null becomes "".
        /// </summary>
        private string ToMaskedString(string s)
        {
            if (s == null)
            {
                return "";
            }
            if (s.Length < 4)
            {
                return s;
            }
            return "".PadRight(s.Length - 4, 'X') + s.Substring(s.Length - 4);
        }

        #endregion

        #region Public Event Handlers

        /// <summary>
        /// Raised by IsValid after every check, whether or not validation passed.
        /// </summary>
        public event EventHandler OnValid;

        #endregion

        #region Public Methods

        public void SetFormFieldFocus()
        {
            ffRoutingNumber.SetFormFieldFocus();
        }

public bool IsValid()
{
    // validate controls
    bool isValid = true;

    // The mod-10 check runs only after the field's own required and pattern checks pass, so only
    // one error is reported for the routing number.
    if (ffRoutingNumber.IsValid() == false)
    {
        isValid = false;
    }
    else if (CheckMod10.IsValid(ffRoutingNumber.Value) == false)
    {
        ffRoutingNumber.SetError(ValidationMessages.InvalidRoutingNumber);
        isValid = false;
    }

    // A disabled account field shows the masked number, which would fail its own digit pattern, so
    // it is checked only while editable.
    if (ffAccountNumber.Enabled && ffAccountNumber.IsValid() == false)
    {
        isValid = false;
    }

    if (ddlAccountType.IsValid() == false)
    {
        isValid = false;
    }

    if (ddlTranType.IsValid() == false)
    {
        isValid = false;
    }

    // A lone "Loading ..." entry means no real class list has arrived yet, so the form cannot be
    // valid.
    if (_tranClasses.Length == 1)
    {
        if ((_tranClasses.GetValue(0) as NameValueType).Text == "Loading ...")
        {
            isValid = false;
        }
    }

    // hang on to object
    if (isValid)
    {
        // Reading the getter copies the fields into the held payment and clears a stored-card
        // vault reference if the account number is editable.
        _virtualCheckPayment = VirtualCheckPayment;
    }


    // call event handler
    if (OnValid != null)
    {
        OnValid(this, new EventArgs());
    }

    return isValid;
}

        #endregion

        #region Private Event Handlers

        /// <summary>
        /// Runs BeforeCaptureData and then CaptureData on the device. A non-zero result from the
        /// first step reports the device message and stops; from CaptureData, 0 loads the scanned
        /// data and 2 reports the device message.
        /// </summary>
        private void btnScan_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            btnScan.Enabled = false;
            // Cleared before scanning so a failed or cancelled scan leaves no device data from an
            // earlier scan on the payment.
            _virtualCheckPayment.ExternalDevice = null;

            const string MessageCaption = "Fenrerix Connect Desktop";

            int result;

            result = VirtualCheckDevice.BeforeCaptureData("");
            if (result != 0)
            {
                Cursor = Cursors.Default;
                btnScan.Enabled = true;
                MessageBox.Show(VirtualCheckDevice.Message, MessageCaption);
                return;
            }

            result = VirtualCheckDevice.CaptureData("");
            switch (result)
            {
                case 0:
                    _virtualCheckPayment.ExternalDevice = new ExternalDeviceType();
                    _virtualCheckPayment.ExternalDevice.DeviceID = VirtualCheckDevice.DeviceID;
                    _virtualCheckPayment.ExternalDevice.Data = VirtualCheckDevice.Data;
                    _virtualCheckPayment.AccountNumber = VirtualCheckDevice.AccountNumber;
                    _virtualCheckPayment.RoutingNumber = VirtualCheckDevice.RoutingNumber;
                    ffAccountNumber.Value = ToMaskedString(_virtualCheckPayment.AccountNumber);
                    ffRoutingNumber.Value = _virtualCheckPayment.RoutingNumber;
                    // Only the account field is locked after a scan, since it now shows the masked
                    // value; the Edit link lets the user re-enter both numbers.
                    ffAccountNumber.Enabled = false;
                    llblEdit.Visible = true;
                    break;
                case 2:
                    MessageBox.Show(VirtualCheckDevice.Message, MessageCaption);
                    break;
            }

            Cursor = Cursors.Default;
            btnScan.Enabled = true;
        }
        
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopped first so the auto-scan click fires once, not every 250 ms.
            timer1.Stop();
            btnScan.PerformClick();
        }

        #endregion

        #region NameValueType Helper Class

        /// <summary>
        /// Pairs the text shown in a dropdown with the code stored on the payment; the lookup
        /// helpers map between the two by exact string match.
        /// </summary>
        public class NameValueType
        {
            public string Text { get; set; }
            public string Value { get; set; }
        }
        #endregion
    }
}
