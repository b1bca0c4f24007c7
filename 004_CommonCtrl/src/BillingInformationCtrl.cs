using System;
using System.Linq;
using System.Windows.Forms;
using CommonCL;
using NorvaRen.Client;
using static NorvaRen.Client.Request_v1;

namespace CommonCtrl
{
    /// <summary>
    /// The billing step: the customer's name, address and contacts. The country is chosen from
    /// the ISO 3166 list and the state from the country's subdivisions when the list has any
    /// (typed otherwise); both are kept as codes ("US", "CA-ON" gives "ON").
    /// </summary>
    public class BillingInformationCtrl : UserControl, IBillingInformation, ISupportsValidation, IFocusControl
    {
        private readonly FlowLayoutPanel _panel = new FlowLayoutPanel();
        private readonly FormFieldCtrl _ffFullName;
        private readonly FormFieldCtrl _ffFirstName;
        private readonly FormFieldCtrl _ffMI;
        private readonly FormFieldCtrl _ffLastName;
        private readonly FormFieldCtrl _ffAddressLine1;
        private readonly FormFieldCtrl _ffAddressLine2;
        private readonly FormFieldCtrl _ffCity;
        private readonly DropDownFieldCtrl _ddlCountry = new DropDownFieldCtrl();
        private readonly DropDownFieldCtrl _ddlState = new DropDownFieldCtrl();
        private readonly FormFieldCtrl _ffState;
        private readonly FormFieldCtrl _ffZipCode;
        private readonly FormFieldCtrl _ffEmailAddress;
        private readonly FormFieldCtrl _ffTelephone;
        private readonly FormFieldCtrl _ffFax;
        private PersonType _customer = new PersonType();
        private bool _loaded;
        private bool _stateList;

        /// <summary>
        /// An empty step; the last name is required unless <see cref="RequireLastName"/> is cleared.
        /// </summary>
        public BillingInformationCtrl()
        {
            RequireLastName = true;
            Size = new System.Drawing.Size(620, 231);
            _panel.Dock = DockStyle.Fill;
            _panel.FlowDirection = FlowDirection.TopDown;
            _ffFullName = AddField("ffFullName", FieldNames.FullName, 50);
            _ffFirstName = AddField("ffFirstName", FieldNames.FirstName, 50);
            _ffMI = AddField("ffMI", FieldNames.MI, 1);
            _ffLastName = AddField("ffLastName", FieldNames.LastName, 50);
            _ffAddressLine1 = AddField("ffAddressLine1", FieldNames.AddressLine1, 256);
            _ffAddressLine2 = AddField("ffAddressLine2", FieldNames.AddressLine2, 256);
            _ffCity = AddField("ffCity", FieldNames.City, 50);
            AddDropDown(_ddlCountry, "ddlCountry", FieldNames.Country);
            AddDropDown(_ddlState, "ddlState", FieldNames.State);
            _ffState = AddField("ffState", FieldNames.State, 50);
            _ffZipCode = AddField("ffZipCode", FieldNames.ZipCode, 50);
            _ffEmailAddress = AddField("ffEmailAddress", FieldNames.EmailAddress, 50);
            _ffTelephone = AddField("ffTelephone", FieldNames.Telephone, 50);
            _ffFax = AddField("ffFax", FieldNames.Fax, 50);
            _ffFirstName.ValidationErrorMessage = _ffFullName.ValidationErrorMessage = ValidationMessages.InvalidFirstName;
            _ffLastName.ValidationErrorMessage = ValidationMessages.InvalidLastName;
            _ddlCountry.TextChanged += (s, e) => ShowStates(CountryCode);
            Controls.Add(_panel);
        }

        public IEventLog Log { get; set; }

        /// <summary>
        /// The country and subdivision lists.
        /// </summary>
        public Iso3166 Iso3166 { get; set; }

        /// <summary>
        /// Which fields show and which may be changed.
        /// </summary>
        public UIPersonType UI { get; set; }

        /// <summary>
        /// True when no field may be changed.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// The country (ISO code) chosen when the customer has none.
        /// </summary>
        public string DefaultCountryIsoCode { get; set; }

        /// <summary>
        /// True to enter the name in one field (as on a check); it is kept as first name(s) and
        /// last name, split at the last space.
        /// </summary>
        public bool UseFullName { get; set; }

        /// <summary>
        /// False when a first name alone will do (e.g. a company's check).
        /// </summary>
        public bool RequireLastName { get; set; }

        /// <summary>
        /// True when no field has to be filled in.
        /// </summary>
        public bool Optional { get; set; }

        public override string Text
        {
            get { return WizardStepTitles.BillingInformation; }
            set { base.Text = value; }
        }

        /// <summary>
        /// The customer with the fields' values written into it.
        /// </summary>
        public PersonType Customer
        {
            get
            {
                _customer.Name = _customer.Name ?? new NameType();
                _customer.Address = _customer.Address ?? new AddressType();
                if (UseFullName)
                {
                    string name = _ffFullName.Value.Trim();
                    int split = name.LastIndexOf(' ');
                    _customer.Name.FirstName = split < 0 ? name : name.Substring(0, split).Trim();
                    _customer.Name.LastName = split < 0 ? "" : name.Substring(split + 1);
                }
                else
                {
                    _customer.Name.FirstName = _ffFirstName.Value;
                    _customer.Name.MI = _ffMI.Value;
                    _customer.Name.LastName = _ffLastName.Value;
                }
                AddressType address = _customer.Address;
                address.AddressLine1 = _ffAddressLine1.Value;
                address.AddressLine2 = _ffAddressLine2.Value;
                address.City = _ffCity.Value;
                address.ZipCode = _ffZipCode.Value;
                address.EmailAddress = _ffEmailAddress.Value;
                address.Telephone = _ffTelephone.Value;
                address.Fax = _ffFax.Value;
                // Country and state are only known as codes once the lists are loaded.
                if (_loaded)
                {
                    address.Country = CountryCode;
                    address.State = _stateList
                        ? Iso3166.GetCountrySubdivisions(address.Country).Where(p => p.Name == _ddlState.Value).Select(p => p.Code).FirstOrDefault()
                        : _ffState.Value;
                }
                return _customer;
            }
            set
            {
                _customer = value ?? new PersonType();
                NameType name = _customer.Name ?? new NameType();
                AddressType address = _customer.Address ?? new AddressType();
                _ffFullName.Value = ((name.FirstName ?? "") + " " + (name.LastName ?? "")).Trim();
                _ffFirstName.Value = name.FirstName;
                _ffMI.Value = name.MI;
                _ffLastName.Value = name.LastName;
                _ffAddressLine1.Value = address.AddressLine1;
                _ffAddressLine2.Value = address.AddressLine2;
                _ffCity.Value = address.City;
                _ffState.Value = address.State;
                _ffZipCode.Value = address.ZipCode;
                _ffEmailAddress.Value = address.EmailAddress;
                _ffTelephone.Value = address.Telephone;
                _ffFax.Value = address.Fax;
                if (_loaded)
                {
                    SelectCountryAndState();
                }
            }
        }

        /// <summary>
        /// Unless <see cref="Optional"/>, the shown first name is required and so is the shown
        /// last name (with a full name: two words) when <see cref="RequireLastName"/>.
        /// </summary>
        public bool IsValid()
        {
            UINameType ui = (UI ?? new UIPersonType()).Name;
            bool lastNameRequired = !Optional && RequireLastName && ui.LastName.Visible;
            bool valid;
            if (UseFullName)
            {
                _ffFullName.Required = !Optional && ui.FirstName.Visible;
                valid = _ffFullName.IsValid();
                if (valid && lastNameRequired && _ffFullName.Value.Trim().IndexOf(' ') < 0)
                {
                    _ffFullName.SetError(ValidationMessages.InvalidName);
                    valid = false;
                }
            }
            else
            {
                _ffFirstName.Required = !Optional && ui.FirstName.Visible;
                _ffLastName.Required = lastNameRequired;
                valid = _ffFirstName.IsValid() & _ffLastName.IsValid();
            }
            if (!valid)
            {
                Log?.WriteEntry("The billing information is not complete.");
            }
            return valid;
        }

        public void SetFormFieldFocus()
        {
            (UseFullName ? _ffFullName : _ffFirstName).SetFormFieldFocus();
        }

        /// <summary>
        /// Shows the fields the UI allows, fills the country list and selects the customer's (or
        /// the default) country and state.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            UIPersonType ui = UI ?? new UIPersonType();
            Setup(_ffFullName, ui.Name.FirstName, UseFullName);
            Setup(_ffFirstName, ui.Name.FirstName, !UseFullName);
            Setup(_ffMI, ui.Name.MI, !UseFullName);
            Setup(_ffLastName, ui.Name.LastName, !UseFullName);
            Setup(_ffAddressLine1, ui.Address.AddressLine1, true);
            Setup(_ffAddressLine2, ui.Address.AddressLine2, true);
            Setup(_ffCity, ui.Address.City, true);
            Setup(_ddlCountry, ui.Address.Country, true);
            Setup(_ddlState, ui.Address.State, false);
            Setup(_ffState, ui.Address.State, true);
            Setup(_ffZipCode, ui.Address.ZipCode, true);
            Setup(_ffEmailAddress, ui.Address.EmailAddress, true);
            Setup(_ffTelephone, ui.Address.Telephone, true);
            Setup(_ffFax, ui.Address.Fax, true);
            if (Iso3166 != null)
            {
                _ddlCountry.Items = Iso3166.GetCountryNames().ToArray();
                _loaded = true;
                SelectCountryAndState();
            }
            base.OnLoad(e);
        }

        /// <summary>
        /// The code of the chosen country, or null.
        /// </summary>
        private string CountryCode
        {
            get
            {
                return _ddlCountry.Value == null || Iso3166 == null ? null : Iso3166.GetCountryByName(_ddlCountry.Value).Select(p => p.Code).FirstOrDefault();
            }
        }

        private void SelectCountryAndState()
        {
            string country = _customer.Address == null ? null : _customer.Address.Country;
            Iso3166.Country match = Iso3166.GetCountry(string.IsNullOrEmpty(country) ? DefaultCountryIsoCode : country).FirstOrDefault();
            _ddlCountry.Value = match == null ? null : match.Name;
            ShowStates(CountryCode);
            if (_stateList && _customer.Address != null)
            {
                _ddlState.Value = Iso3166.GetSubdivision(CountryCode, _customer.Address.State).Select(p => p.Name).FirstOrDefault();
            }
        }

        /// <summary>
        /// Offers the subdivisions of the country when it has any; the typed state otherwise.
        /// </summary>
        private void ShowStates(string countryCode)
        {
            if (Iso3166 == null || !_loaded)
            {
                return;
            }
            string[] states = Iso3166.GetCountrySubdivisions(countryCode).Select(p => p.Name).ToArray();
            _ddlState.Items = states;
            bool shown = UI == null || UI.Address.State.Visible;
            _stateList = states.Length > 0;
            _ddlState.Visible = shown && _stateList;
            _ffState.Visible = shown && !_stateList;
        }

        private void Setup(Control field, UIFieldType ui, bool shown)
        {
            field.Visible = shown && ui.Visible;
            field.Enabled = ui.Enabled && !ReadOnly;
        }

        private FormFieldCtrl AddField(string name, string label, int maxLength)
        {
            FormFieldCtrl field = new FormFieldCtrl { Name = name, Label = label, MaxLength = maxLength, SplitDistance = 40F, Width = 290 };
            _panel.Controls.Add(field);
            return field;
        }

        private void AddDropDown(DropDownFieldCtrl field, string name, string label)
        {
            field.Name = name;
            field.Label = label;
            field.SplitDistance = 40F;
            field.Width = 290;
            _panel.Controls.Add(field);
        }
    }
}
