/*
 * Collects card payment data for a payment screen: card number, CVV and expiration month and year,
 * plus an auth code and customer number in a second panel. The caller sets CreditCardPayment, the
 * device, UI settings and flags before the control loads. OnLoad then fills the dropdowns, copies
 * values from that payment into the fields, and enables or removes parts based on the transaction
 * type, UI flags, ReadOnly and the attached device. Card data arrives either by typing, checked on
 * Leave and in IsValid, or by a device swipe that fills the shared payment object, masks the
 * number and raises SwipeComplete. Reading CreditCardPayment writes the field values back into
 * that same object.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using static NorvaRen.Client.Request_v1;
using static NorvaRen.VAN.VanRequest_v1;
using CommonCtrl;
using CommonCL;
using System.ComponentModel;
using System.Reflection;

namespace CreditCardCtrlCL
{
    public partial class CreditCardCtrl : UserControl, IFocusControl, ISupportsValidation
    {
        public CreditCardCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True while the Edit link is in edit mode. It starts false and is flipped only by
        /// llblEdit_LinkClicked.
        /// </summary>
        private bool _edit;
        private string _MaskedNumber;
        public ICreditCardDevice CreditCardDevice { get; set; }
        public IEventLog EventLog { get; set; }
        public ITotalAmount TotalAmountControl { get; set; }
        public IReference1 Reference1Control { get; set; }
        /// <summary>
        /// When true, OnLoad starts timer1 so the swipe button is clicked once, 250 ms after load,
        /// but only if the card field and the swipe button are both still enabled at that point.
        /// </summary>
        public bool AutoStartSwipe { get; set; }
        public bool emvDevice { get; set; }
        public IBillingInformation BillingInformation { get; set; }
        public SinglePaymentUIType UI { get; set; }
        /// <summary>
        /// Setting this disables manual entry and shows the masked text in the empty, disabled card
        /// field; the value is only handed back by the getter.
        /// </summary>
        public string MaskedCardNumber
        {
            get
            {
                return _MaskedNumber;
            }
            set
            {
                _MaskedNumber = value;                
                ffCardNumber.Enabled = false;
                ffCardNumber.TextWhenDisabledAndEmpty = _MaskedNumber;
            }
        }
        /// <summary>
        /// Shared payment object. OnLoad dereferences its TransactionBase, so it must be assigned
        /// through CreditCardPayment before the control loads.
        /// </summary>
        private CreditCardPaymentType _creditCardPayment;
        public CreditCardPaymentType CreditCardPayment
        {
            // Returns the stored instance itself, after overwriting its fields from the controls,
            // so every read also changes the stored payment.
            get
            {
                // A typed number replaces the stored one only while the field is editable. After a
                // swipe or a preset number the field is disabled and shows masked text, so the
                // full stored number is kept. Typed entry also drops any device data and a
                // Show-type vault entry.
                if (ffCardNumber.Enabled)
                {
                    _creditCardPayment.CardNumber = ffCardNumber.Value;
                    _creditCardPayment.ExternalDevice = null;
                    if (_creditCardPayment.VaultStorage != null && _creditCardPayment.VaultStorage.Service == VaultStorageType.VaultServiceType.Show)
                    {
                        _creditCardPayment.VaultStorage = null;
                    }
                }
                // ReadOnly clears the card number in the returned payment regardless of the steps
                // above.
                if (ReadOnly)
                {
                    _creditCardPayment.CardNumber = null;
                }
                // Builds MMYY; month "03" and year "27" give "0327". Both dropdowns need a
                // selection here.
                _creditCardPayment.CardExpirationDate = ddlMonth.SelectedItem.ToString() + ddlYear.SelectedItem.ToString();
                _creditCardPayment.CVV = ffCvv.Value;
                // The customer number goes to Level2 if present, otherwise to Level3.Level2; if
                // neither exists, the value is not stored.
                if (ffCustomerNumber.Enabled)
                {
                    if (_creditCardPayment.Level2 != null)
                    {
                        _creditCardPayment.Level2.CustomerNumber = ffCustomerNumber.Value;
                    }
                    else if (_creditCardPayment.Level3 != null && _creditCardPayment.Level3.Level2 != null)
                    {
                        _creditCardPayment.Level3.Level2.CustomerNumber = ffCustomerNumber.Value;
                    }
                }
                // The auth code is written only while its field is enabled. OnLoad disables that
                // field for transaction types other than "13" and "15".
                if (ffAuthCode.Enabled)
                {
                    _creditCardPayment.TransactionBase.AuthCode = ffAuthCode.Value;
                }
                return _creditCardPayment;
            }
            set
            {
                // A null value becomes an empty payment. An existing number is shown masked and
                // locked, with the Edit link visible so the user can replace it.
                _creditCardPayment = value;
                if (_creditCardPayment == null)
                {
                    _creditCardPayment = new CreditCardPaymentType();
                }
                else if (_creditCardPayment.CardNumber != null)
                {
                    llblEdit.Visible = true;
                    ffCardNumber.Value = ToMaskedString(_creditCardPayment.CardNumber);
                    ffCardNumber.Enabled = false;
                }
            }
        }
        private TerminalDebitConfigurationType _terminalDebitConfiguration;
        public TerminalDebitConfigurationType TerminalDebitConfiguration
        {
            get
            {
                return _terminalDebitConfiguration;
            }
            set
            {
                _terminalDebitConfiguration = value;
            }
        }
        internal void DisableSwipeButton()
        {
            btnSwipe.Enabled = false;
        }
        internal void HideEditLink()
        {
            llblEdit.Visible = false;
        }
        /// <summary>
        /// Everything, including base.OnLoad, runs only outside the designer, so the Load event is
        /// raised only at run time.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                // The button text depends on the runtime type's full name. Any type not listed
                // shows an error box, but loading continues.
                switch (this.GetType().FullName)
                {
                    case "CreditCardCtrlCL.CreditCardCtrl":
                    case "CreditCardCtrlCL.CAPISwipeCtrl":
                        btnSwipe.AutoSize = false;
                        btnSwipe.Text = Buttons.SwipeCard;
                        break;
                    case "EMVCreditCardCtrlCL.EMVCardCtrl":
                    case "EMVCreditCardCtrlCL.EMVKeyBoardEmulatorCardCtrl":
                        btnSwipe.AutoSize = true;
                        btnSwipe.Text = Buttons.SwipeInsertTapCard;
                        break;
                    default:
                        MessageBox.Show("Unknown credit card control type", Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
                llblEdit.Text = FieldNames.Edit;
                ffCardNumber.Label = FieldNames.CardNumber;
                ffCardNumber.ValidationErrorMessage = GlobalMessages.InvalidCardNumber;
                ffCvv.Label = FieldNames.CVV;
                ffCvv.ValidationErrorMessage = GlobalMessages.InvalidCVV;
                lblExpirationDate.Text = FieldNames.ExpirationDate;
                ffAuthCode.Label = FieldNames.AuthCode;
                ffAuthCode.ValidationErrorMessage = GlobalMessages.InvalidAuthCode;
                ffCustomerNumber.Label = FieldNames.CustomerNumber;
                ffCustomerNumber.ValidationErrorMessage = GlobalMessages.InvalidCustomerNumber;
                PopulateMonths();
                PopulateYears();
                // A preset expiration is used only when it is exactly four characters long (MMYY).
                // A month that is not found leaves the selection at -1, so it falls back to the
                // current month below.
                if (_creditCardPayment != null && _creditCardPayment.CardExpirationDate != null && _creditCardPayment.CardExpirationDate.Length == 4)
                {
                    ddlMonth.SelectedIndex = ddlMonth.Items.IndexOf(_creditCardPayment.CardExpirationDate.Substring(0, 2));
                    ddlYear.SelectedIndex = ddlYear.Items.IndexOf(_creditCardPayment.CardExpirationDate.Substring(2, 2));
                    // The year list starts at the current year, so an older preset year such as
                    // "19" is missing. It is inserted at the top so the stored date still shows.
                    if (ddlYear.SelectedIndex == -1)
                    {
                        ddlYear.Items.Insert(0, _creditCardPayment.CardExpirationDate.Substring(2, 2));
                        ddlYear.SelectedIndex = ddlYear.Items.IndexOf(_creditCardPayment.CardExpirationDate.Substring(2, 2));
                    }
                }
                // The en-US format keeps "MM" as two ASCII digits that match the month item text.
                DateTimeFormatInfo dateTimeFormatInfo = new CultureInfo("en-US", false).DateTimeFormat;

                if (ddlMonth.SelectedIndex == -1)
                {
                    ddlMonth.SelectedIndex = ddlMonth.Items.IndexOf(DateTime.Now.ToString("MM", dateTimeFormatInfo));
                }
                if (ddlYear.SelectedIndex == -1)
                {
                    // For 2025 this gives "25", which is the first entry in the year list.
                    ddlYear.SelectedIndex = ddlYear.Items.IndexOf(DateTime.Now.Year.ToString().Substring(2, 2));
                }

                // For transaction types other than these two, SetupControl disables the auth code
                // field and removes it from flowLayoutPanel1. IsValid's panel loop then no longer
                // checks it, and the getter never writes it.
                if (_creditCardPayment.TransactionBase.TransactionType == "13" || _creditCardPayment.TransactionBase.TransactionType == "15")
                {
                    if (_creditCardPayment.TransactionBase.AuthCode != null)
                    {
                        ffAuthCode.Value = _creditCardPayment.TransactionBase.AuthCode;
                    }
                }
                else
                {
                    SetupControl("ffAuthCode", false, false);
                }
                // UI is dereferenced here without a null check, so it must be set before load. The
                // customer number field stays in the panel only when Level2 exists, or Level3
                // exists with Level3ForReporting false, and the UI marks the field visible.
                SetupControl("ffCustomerNumber", UI.TransactionBase.CustomerNumber.Enabled, (_creditCardPayment.Level2 != null || (_creditCardPayment.Level3 != null && _creditCardPayment.Level3ForReporting == false)) && UI.TransactionBase.CustomerNumber.Visible );
                if (_creditCardPayment.Level2 != null && _creditCardPayment.Level2.CustomerNumber != null)
                {
                    ffCustomerNumber.Value = _creditCardPayment.Level2.CustomerNumber;
                }
                else if (_creditCardPayment.Level3 != null && _creditCardPayment.Level3.Level2 != null && _creditCardPayment.Level3.Level2.CustomerNumber != null)
                {
                    ffCustomerNumber.Value = _creditCardPayment.Level3.Level2.CustomerNumber;
                }
                ffCardNumber.SetFormFieldFocus();
                // ReadOnly locks the card entry controls. The customer number field is not in this
                // list.
                if (ReadOnly)
                {
                    btnSwipe.Enabled = false;
                    llblEdit.Visible = false;
                    ffCardNumber.Enabled = false;
                    ffCvv.Enabled = false;
                    ddlMonth.Enabled = false;
                    ddlYear.Enabled = false;
                    ffAuthCode.Enabled = false;
                }
                if ((UI != null) && !UI.CanEditAccount)
                {
                    llblEdit.Visible = false;
                }
                // The Leave handler is attached here at load rather than in InitializeComponent.
                ffCardNumber.Leave += new EventHandler(ffCardNumber_Leave);
                // This runs before the CanEnterAccount and device "7" checks below. Card-field
                // disabling done there does not switch off the swipe button or the auto start.
                if ((CreditCardDevice == null && !emvDevice) || ffCardNumber.Enabled == false)
                {
                    btnSwipe.Enabled = false;
                }
                if (ffCardNumber.Enabled && AutoStartSwipe && btnSwipe.Enabled)
                {
                    timer1.Start();
                }
                // With account entry not allowed, the field shows a prompt text and the card must
                // come from the device.
                if ((UI != null) && !UI.CanEnterAccount)
                {
                    ffCardNumber.TextWhenDisabledAndEmpty = FieldNames.UseCardDevice;
                    ffCardNumber.Enabled = false;
                }
                if (CreditCardDevice != null && CreditCardDevice.DeviceID == "7")
                {
                    ffCardNumber.Enabled = false;
                }

                // This re-enables swiping for transaction type "13" on this terminal module, even
                // if the button was turned off above. Reading CreditCardPayment here also writes
                // the current field values into the stored payment.
                if (GlobalVariables._settings.TerminalModuleName.Equals(GlobalVariables.PAXS300Name, StringComparison.OrdinalIgnoreCase))
                {
                    if (CreditCardPayment.TransactionBase.TransactionType == "13")
                    {
                        btnSwipe.Enabled = true;
                    }
                }
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// Clears the old error first. Empty or disabled fields are skipped. The field's pattern is
        /// checked before separators are stripped, so "4111-1111-1111-1111" passes the pattern, is
        /// stored as "4111111111111111", and that value then goes through Mod10.
        /// </summary>
        private void ffCardNumber_Leave(object sender, EventArgs e)
        {
            ffCardNumber.SetError((string)null);
            if (ffCardNumber.Enabled == false || ffCardNumber.Value == null || ffCardNumber.Value.Length == 0)
            {
                return;
            }
            if (!ffCardNumber.IsValid())
            {
                ffCardNumber.SetError(GlobalMessages.InvalidCardNumber);
                return;
            }
            ffCardNumber.Value = RemoveDataInputCharacters(ffCardNumber.Value);
            if (!Mod10.IsValid(ffCardNumber.Value))
            {
                ffCardNumber.SetError(GlobalMessages.InvalidCardNumber);
            }
        }

        /// <summary>
        /// Adds "01" through "12", matching the MM part of expiration strings.
        /// </summary>
        private void PopulateMonths()
        {
            for (int i = 1; i < 13; i++)
            {
                ddlMonth.Items.Add(i.ToString().PadLeft(2, '0'));
            }
        }

        /// <summary>
        /// Adds 30 two-digit years starting with the current one; in 2025 this is "25" through
        /// "54".
        /// </summary>
        private void PopulateYears()
        {
            DateTimeFormatInfo dateTimeFormatInfo = new CultureInfo("en-US", false).DateTimeFormat;
            int year = Convert.ToInt32(DateTime.Now.ToString("yyyy", dateTimeFormatInfo));
            for (int i = year; i < year + 30; i++)
            {
                ddlYear.Items.Add(i.ToString().Substring(2,2));
            }
        }

        public void SetFormFieldFocus()
        {
            ffCardNumber.SetFormFieldFocus();
        }

        /// <summary>
        /// Runs every check without stopping early, so each invalid field shows its own error. On
        /// success it stores the result of the CreditCardPayment getter.
        /// </summary>
        public bool IsValid()
        {
            bool valid = true;
            // The expiration error is attached to ddlYear, so it is cleared there before the
            // checks run.
            errorProvider1.SetError(ddlYear, (string)null);
            if (ffCardNumber.Enabled)
            {
                if (!ffCardNumber.IsValid())
                {
                    valid = false;
                }
                // Runs even when the pattern check failed; a null value becomes "" before Mod10
                // sees it.
                ffCardNumber.Value = RemoveDataInputCharacters(ffCardNumber.Value);
                if (!Mod10.IsValid(ffCardNumber.Value))
                {
                    ffCardNumber.SetError(GlobalMessages.InvalidCardNumber);
                    valid = false;
                }
            }
            if (!ffCvv.IsValid())
            {
                valid = false;
            }
            if (ddlMonth.SelectedItem == null || ddlYear.SelectedItem == null)
            {
                errorProvider1.SetError(ddlYear, GlobalMessages.InvalidExpirationDate);
                valid = false;
            }
            else
            {
                // Month "03" and year "27" parse as 03/01/2027 23:59:59. Adding a month and
                // subtracting a day gives 31 March 2027 23:59:59, the last moment of the
                // expiration month. Years are always read as 20YY.
                DateTime expDate = DateTime.ParseExact(ddlMonth.SelectedItem.ToString() + "/01/20" + ddlYear.SelectedItem.ToString() + ",23:59:59+00", "MM/dd/yyyy,HH:mm:ss+00", CultureInfo.InvariantCulture);
                expDate = expDate.AddMonths(1).AddDays(-1);
                if (DateTime.Now.CompareTo(expDate) > 0)
                {
                    errorProvider1.SetError(ddlYear, GlobalMessages.InvalidExpirationDate);
                    valid = false;
                }
            }
            // Only controls still in the panel are checked. An auth code or customer number
            // removed by SetupControl is skipped.
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                if (typeof(ISupportsValidation).IsAssignableFrom(flowLayoutPanel1.Controls[i].GetType()) && !((ISupportsValidation)flowLayoutPanel1.Controls[i]).IsValid())
                {
                    valid = false;
                }
            }
            if (valid)
            {
                _creditCardPayment = CreditCardPayment;
            }
            return valid;
        }

        /// <summary>
        /// Removes hyphens and spaces only; null returns "".
        /// </summary>
        private string RemoveDataInputCharacters(string s)
        {
            if (s == null)
            {
                return "";
            }
            else
            {
                return s.Replace("-", "").Replace(" ", "");
            }
        }

        /// <summary>
        /// Edit clears and enables the card field, makes billing information required and allows
        /// swiping if a device exists. Cancel shows the masked stored number again and locks both
        /// the field and the swipe button.
        /// </summary>
        private void llblEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _edit = !_edit;
            if (_edit)
            {
                llblEdit.Text = FieldNames.Cancel;
                ffCardNumber.Value = "";
                ffCardNumber.Enabled = true;
                BillingInformation.Optional = false;
                if (CreditCardDevice != null)
                {
                    btnSwipe.Enabled = true;
                }
            }
            else
            {
                llblEdit.Text = FieldNames.Edit;
                ffCardNumber.Value = ToMaskedString(_creditCardPayment.CardNumber);
                ffCardNumber.Enabled = false;
                btnSwipe.Enabled = false;
            }
        }

        /// <summary>
        /// Replaces all but the last four characters with X, so "4111111111111111" becomes
        /// "XXXXXXXXXXXX1111". Strings shorter than four characters are returned unchanged, and
        /// null returns "".
        /// </summary>
        private string ToMaskedString(string s)
        {
            if (s == null)
            {
                return "";
            }
            else
            {
                if (s.Length < 4)
                {
                    return s;
                }
                else
                {
                    return "".PadRight(s.Length - 4, 'X') + s.Substring(s.Length - 4);
                }
            }
        }

        /// <summary>
        /// Must be set before load to lock the entry controls; the payment getter also checks it.
        /// </summary>
        public bool ReadOnly { get; set; }

        public delegate void SwipeCompleteEventHandler(object sender, EventArgs e);
        public event SwipeCompleteEventHandler SwipeComplete;

        /// <summary>
        /// For device "5", it first requires the parent screen's Reference1 text box to be
        /// non-empty. That box is reached through Parent.Parent as a SinglePaymentCtrl, and any
        /// exception from this pre-check is caught so the swipe continues.
        /// </summary>
        protected virtual void Swipe()
        {
            try
            {
                // Trigger integrated device swipe
                if (CreditCardDevice.DeviceID == "5")
                {
                    //if Ref1 field visible check for mandatory 
                    FormFieldCtrl ref1FieldCtrl = ((SinglePaymentCtrl)this.Parent.Parent).Reference1Control as FormFieldCtrl;
                    if (ref1FieldCtrl.Controls.Count > 0)
                    {
                        Control tboxctrl = ref1FieldCtrl.Controls[0].Controls.Find("txtValue", false).FirstOrDefault();
                        if (tboxctrl != null)
                        {
                            //validation for Ref1 null / empty
                            if (string.IsNullOrEmpty(tboxctrl.Text))
                            {
                                ref1FieldCtrl.SetError(GlobalMessages.Ref1Required);
                                DefaultUI();
                                return;
                            }
                        }
                        ref1FieldCtrl.SetError((string)null);
                    }
                }                
            }
            catch 
            {               
            }
            // Clears device data first, so a failed capture leaves none behind.
            _creditCardPayment.ExternalDevice = null;
            try
            {
                // This control may be in a modal dialog.
                // If so, topmost needs to be temporarily disabled to allow the CreditCardDevice to appear.
                ParentForm.TopMost = false;
                // The device receives total|transaction type|merchant id|merchant key|reference1
                // joined by pipes. A non-zero result restores the form, shows the device message
                // and stops.
                if (CreditCardDevice.BeforeCaptureData(TotalAmountControl.TotalAmount + "|" +
                    _creditCardPayment.TransactionBase.TransactionType.ToString() + "|" +
                    _creditCardPayment.Merchant.MerchantID + "|" +
                    _creditCardPayment.Merchant.MerchantKey + "|" +
                    Reference1Control.Reference1) != 0)
                {
                    ParentForm.TopMost = true;
                    ParentForm.Activate();
                    DefaultUI();
                    MessageBox.Show(CreditCardDevice.Message, "Fenrerix Connect Desktop");
                    return;
                }
                string terminalConfigurationString = TerminalDebitConfiguration == null ? "" : Serializer<TerminalDebitConfigurationType>.ToString(TerminalDebitConfiguration);
                int code = CreditCardDevice.CaptureData(terminalConfigurationString);
                // 0 fills the payment from the device, 1 only restores the button, and any other
                // code also shows the device message.
                switch (code)
                {
                    case 0:
                        _creditCardPayment.ExternalDevice = new ExternalDeviceType();
                        _creditCardPayment.ExternalDevice.DeviceID = CreditCardDevice.DeviceID;
                        _creditCardPayment.ExternalDevice.Data = CreditCardDevice.Data;
                        _creditCardPayment.CardNumber = CreditCardDevice.CardNumber;
                        _creditCardPayment.CardExpirationDate = CreditCardDevice.ExpirationDate;
                        ffCardNumber.Value = ToMaskedString(_creditCardPayment.CardNumber);
                        ddlMonth.SelectedIndex = ddlMonth.Items.IndexOf(_creditCardPayment.CardExpirationDate.Substring(0, 2));
                        ddlYear.SelectedIndex = ddlYear.Items.IndexOf(_creditCardPayment.CardExpirationDate.Substring(2, 2));
                        // A missing year is inserted only when both characters are digits;
                        // otherwise the year stays unselected and IsValid reports the expiration.
                        if (ddlYear.SelectedIndex == -1 && IsNumber(_creditCardPayment.CardExpirationDate.Substring(2, 2)))
                        {
                            ddlYear.Items.Insert(0, _creditCardPayment.CardExpirationDate.Substring(2, 2));
                            ddlYear.SelectedIndex = ddlYear.Items.IndexOf(_creditCardPayment.CardExpirationDate.Substring(2, 2));
                        }
                        // The cardholder name goes into FirstName with MI and LastName cleared.
                        // The customer is assigned back and billing information is made optional.
                        PersonType p = BillingInformation.Customer;
                        p.Name.FirstName = CreditCardDevice.CardholderName;
                        p.Name.MI = "";
                        p.Name.LastName = "";
                        BillingInformation.Customer = p;
                        BillingInformation.Optional = true;
                        // Keeps the field disabled so the getter keeps the full swiped number
                        // instead of copying the masked text over it.
                        ffCardNumber.Enabled = false;
                        llblEdit.Visible = true;
                        DefaultUI();
                        OnSwipeComplete(new EventArgs());
                        break;
                    case 1:
                        DefaultUI();
                        break;
                    default:
                        DefaultUI();
                        ParentForm.TopMost = true;
                        ParentForm.Activate();
                        MessageBox.Show(CreditCardDevice.Message, "Fenrerix Connect Desktop");
                        break;
                }
            }
            catch (Exception ex)
            {
                ParentForm.TopMost = true;
                ParentForm.Activate();
                DefaultUI();
                MessageBox.Show(ex.ToString(), "Fenrerix Connect Desktop");
            }
        }

        /// <summary>
        /// Looks up a property by name on the device's runtime type. If it is missing, it logs to
        /// the console and returns; otherwise it sets the property to the merchant id and prints
        /// the value.
        /// </summary>
        private void CallProperty(String p, ICreditCardDevice CreditCardDevice)
        {
            PropertyInfo propertyInfo = CreditCardDevice.GetType().GetProperty(p);

            // Test for null property: "propertyInfo" will be null if "p" does not exists
            if (propertyInfo == null)
            {
                Console.WriteLine("Property \"{0}\" not found, propertyInfo is null\r\npropertyInfo.GetValue(...) will result in a NullReferenceException", p);
                return;
            }
            propertyInfo.SetValue(CreditCardDevice, CreditCardPayment.Merchant.MerchantID);

            // Property exists, print it
            Console.WriteLine(propertyInfo.GetValue(CreditCardDevice, null));
        }

        /// <summary>
        /// Re-enables the swipe button and restores the cursor, using Invoke when called off the UI
        /// thread.
        /// </summary>
        protected void DefaultUI()
        {
            if (btnSwipe.InvokeRequired)
            {
                btnSwipe.Invoke(new Action(() => 
                {
                    btnSwipe.Enabled = true;
                    this.Cursor = Cursors.Default;
                }));
            }
            else
            {
                btnSwipe.Enabled = true;
                this.Cursor = Cursors.Default;
            }            
        }

        /// <summary>
        /// The wait cursor and disabled button last through Swipe, whose paths end in DefaultUI.
        /// Afterwards the parent form is put back on top.
        /// </summary>
        private void btnSwipe_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            btnSwipe.Enabled = false;
            Swipe();
            if (ParentForm != null)
            {
                ParentForm.TopMost = true;
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire only once.
            timer1.Stop();
            btnSwipe.PerformClick();
        }

        /// <summary>
        /// Char.IsNumber also accepts Unicode numeric characters other than 0–9, and an empty
        /// string returns true.
        /// </summary>
        private bool IsNumber(string s)
        {
            foreach (char c in s)
            {
                if (!Char.IsNumber(c))
                {
                    return false;
                }
            }
            return true;
        }

        protected virtual void OnSwipeComplete(EventArgs e)
        {
            if (SwipeComplete != null)
            {
                SwipeComplete(this, e);
            }
        }

        /// <summary>
        /// Searches only the direct children of flowLayoutPanel1 by Name and returns null if a
        /// control is missing, for example after SetupControl has removed it.
        /// </summary>
        private Control GetControl(string name)
        {
            for (int i = 0; i < flowLayoutPanel1.Controls.Count; i++)
            {
                if (flowLayoutPanel1.Controls[i].Name == name)
                {
                    return flowLayoutPanel1.Controls[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Hiding removes the control from the panel, so later lookups and validation skip it. This
        /// method only disables and never re-enables. An unknown name does nothing.
        /// </summary>
        private void SetupControl(string name, bool enabled, bool visible)
        {
            Control control = GetControl(name);
            if (control == null)
            {
                return;
            }
            if (!visible)
            {
                flowLayoutPanel1.Controls.Remove(control);
            }
            if (!enabled)
            {
                control.Enabled = false;
            }
        }
    }
}
