/*
 * Edits the bank details of a vault process (routing number, account number and account type),
 * which VaultProcessType.Data holds as a pipe-separated string such as "123456789|0001234567|DDA".
 * Setting VaultProcess fills the two number fields from that string. OnLoad selects the account
 * type and may show the account number masked behind an Edit link. Reading VaultProcess rebuilds
 * the string from the fields. UI and VaultProcess need to be assigned before the control loads,
 * because OnLoad reads both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static NorvaRen.VAN.VanRequest_v1;
using CommonCtrl;
using CommonCL;
using static NorvaRen.Client.Request_v1;

namespace VirtualCheckCtrlCL
{
    public partial class VaultCtrl : UserControl, IFocusControl, ISupportsValidation
    {
        /// <summary>
        /// Pairs the text shown in the drop-down with the code stored in the data string.
        /// </summary>
        public class NameValueType
        {
            public string Text { get; set; }
            public string Value { get; set; }
        }


        /// <summary>
        /// Built once in the constructor; its order sets the drop-down order, and both lookups
        /// search it.
        /// </summary>
        private NameValueType[] _accountTypes;
        /// <summary>
        /// Stays null until VaultProcess is assigned; the setter turns a null assignment into an
        /// empty instance.
        /// </summary>
        private VaultProcessType _vaultProcess = null;
        /// <summary>
        /// True while the user has opened the account number for re-entry through the Edit link.
        /// </summary>
        private bool _edit = false;
        /// <summary>
        /// Supplies the enabled and visible flags for the account number field, read only in
        /// OnLoad.
        /// </summary>
        private VaultOperationUIType _ui = null;


        public VaultCtrl()
        {
            InitializeComponent();
            // Checking maps to DDA and Savings to SAV; these codes are what GetAccountTypeValue
            // writes into the data string.
            var nameValues = new List<NameValueType>();
            var value = new NameValueType();
            value.Text = AccountTypes.Checking;
            value.Value = "DDA";
            nameValues.Add(value);
            value = new NameValueType();
            value.Text = AccountTypes.Savings;
            value.Value = "SAV";
            nameValues.Add(value);
            _accountTypes = nameValues.ToArray();
        }


        #region Properties

        public override string Text
        {
            // Always returns the wizard step title, whatever was assigned through the setter.
            get { return WizardSteps.CheckInformation; }
            set
            {
                base.Text = value;
            }
        }


        public VaultProcessType VaultProcess
        {
            get
            {
                string s = "";
                s = ffRoutingNumber.Value;
                // A disabled field shows the masked number or nothing new, so the account number
                // comes from the stored data instead; "123456789|0001234567|SAV" yields
                // "0001234567".
                if (ffAccountNumber.Enabled)
                {
                    s = s + "|" + ffAccountNumber.Value;
                }
                else
                {
                    s = s + "|" + _vaultProcess.Data.Split(new char[] { '|' })[1];
                }
                s = s + "|" + GetAccountTypeValue(ddlAccountType.Value);
                // The getter writes the rebuilt string back, so reading the property changes the
                // object it returns.
                _vaultProcess.Data = s;


                return _vaultProcess;
            }
            set
            {
                _vaultProcess = value;
                if (_vaultProcess == null)
                {
                    _vaultProcess = new VaultProcessType();
                    return;
                }
                else if (_vaultProcess.Data != null)
                {
                    // Only routing and account are copied here; the account type at index 2 is
                    // applied in OnLoad, after the drop-down items exist.
                    ffRoutingNumber.Value = _vaultProcess.Data.Split(new char[] { '|' })[0];
                    ffAccountNumber.Value = _vaultProcess.Data.Split(new char[] { '|' })[1];
                }
            }
        }


        public VaultOperationUIType UI
        {
            set
            {
                _ui = value;
            }
        }

        #endregion Properties


        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            // Items have to be filled before the stored code is turned into a description and
            // selected below.
            PopulateAccountTypes();
            ffAccountNumber.Label = FieldNames.AccountNumber;
            ffRoutingNumber.Label = FieldNames.RoutingNumber;
            ddlAccountType.Label = FieldNames.AccountType;
            ffAccountNumber.ValidationErrorMessage = ValidationMessages.InvalidAccountNumber;
            ffRoutingNumber.ValidationErrorMessage = ValidationMessages.InvalidRoutingNumber;
            if (_vaultProcess != null && _vaultProcess.Data != null)
            {
                ddlAccountType.Value = GetAccountTypeDescription(_vaultProcess.Data.Split(new char[] { '|' })[2]);
            }

            ffAccountNumber.Enabled = _ui.AccountNumber.Enabled;
            // When the UI settings hide the account number, the field shows the stored number
            // masked instead of its digits.
            if (!_ui.AccountNumber.Visible && _vaultProcess.Data != null)
            {
                ffAccountNumber.Value = ToMaskedString(_vaultProcess.Data.Split(new char[] { '|' })[1]);
            }
            // Hidden but editable: the field stays disabled and the Edit link appears so the user
            // can open it for new input.
            if (!_ui.AccountNumber.Visible && _ui.AccountNumber.Enabled)
            {
                ffAccountNumber.Enabled = false;
                llblEdit.Visible = true;
            }

            base.OnLoad(e);
        }

        #endregion Overrides


        #region Private

        /// <summary>
        /// Replaces all but the last four characters with X, so "0001234567" (10 characters)
        /// becomes "XXXXXX4567"; null gives an empty string, and strings under four characters come
        /// back unchanged.
        /// </summary>
        private string ToMaskedString(string s)
        {
            if (s == null)
            {
                return "";
            }
            else if (s.Length < 4)
            {
                return s;
            }
            else
            {
                return "".PadRight(s.Length-4, 'X') + s.Substring(s.Length-4);
            }
        }

        private string GetAccountTypeDescription(string value)
        {
            // The code has to be DDA or SAV; any other value leaves the query empty, and indexing
            // it throws.
            return (from p in _accountTypes where p.Value == value select p.Text).ToArray()[0];
        }


        private string GetAccountTypeValue(string description)
        {
            // Reverse lookup of the selected drop-down text, which has to match one of the two
            // entries exactly.
            return (from p in _accountTypes where p.Text == description select p.Value).ToArray()[0];
        }


        private void PopulateAccountTypes()
        {
            IEnumerable<string> types = from p in _accountTypes select p.Text;
            ddlAccountType.Items = types.ToArray();
        }


        #endregion


        #region IFocusControl Members

        public void SetFormFieldFocus()
        {
            ffRoutingNumber.SetFormFieldFocus();
        }

        #endregion


        #region ISupportsValidation Members

        public bool IsValid()
        {
            // Every check runs even after an earlier failure, so each invalid field shows its
            // error at the same time.
            bool valid = true;
            if (!ffRoutingNumber.IsValid())
            {
                valid = false;
            }

            // Beyond its pattern, the routing number has to pass CheckMod10.IsValid; a failure
            // shows the same routing number error.
            if (!CheckMod10.IsValid(ffRoutingNumber.Value))
            {
                ffRoutingNumber.SetError(ValidationMessages.InvalidRoutingNumber);
                valid = false;
            }

            // A disabled account field holds the masked or stored number, so it is not checked;
            // the number is taken from the stored data when the string is rebuilt.
            if (ffAccountNumber.Enabled && !ffAccountNumber.IsValid())
            {
                valid = false;
            }

            if (valid)
            {
                // Reading VaultProcess rebuilds Data from the fields, so a valid result leaves the
                // stored string current.
                _vaultProcess = this.VaultProcess;
            }
            return valid;
        }

        #endregion


        /// <summary>
        /// Toggles between entering a new account number (field cleared and enabled, link reads
        /// Cancel) and going back to the masked stored number (field disabled, link reads Edit).
        /// </summary>
        private void llblEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _edit = !_edit;
            if (_edit)
            {
                llblEdit.Text = FieldNames.Cancel;
                ffAccountNumber.Value = "";
                ffAccountNumber.Enabled = true;
            }
            else
            {
                llblEdit.Text = FieldNames.Edit;
                ffAccountNumber.Value = ToMaskedString(_vaultProcess.Data == null ? null : _vaultProcess.Data.Split(new char[] { '|' })[1]);
                ffAccountNumber.Enabled = false;
            }
        }

    }
}
