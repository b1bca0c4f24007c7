using System;
using System.Windows.Forms;
using CommonCtrl;
using CommonCL;
using NorvaRen.Client;
using static NorvaRen.Client.Request_v1;
using System.Globalization;
using static NorvaRen.VAN.VanRequest_v1;
using MessageFormCL;

namespace CreditCardCtrlCL
{
    public partial class VaultCtrl : UserControl, IFocusControl, ISupportsValidation
    {
        /// <summary>
        /// True while the user is keying a replacement number; false while the stored number is
        /// shown masked.
        /// </summary>
        private bool _edit;
        private ICytaNixController _controller;
        /// <summary>
        /// Data holds "cardnumber|MMYY". Members below split on '|' and read [0] as the number and
        /// [1] as the expiry.
        /// </summary>
        private NorvaRen.VAN.VanRequest_v1.VaultProcessType _vaultProcess;
        private VaultOperationUIType _ui;

        public VaultCtrl()
        {
            InitializeComponent();
        }

        #region public properties
        /// <summary>
        /// Must be set before load on P2PE Add/Edit paths, because UpdateUIControlsForP2PEDEVICE
        /// dereferences it.
        /// </summary>
        public WizardCtrl _wizardCtrl { get; set; }
        public ICreditCardDevice CreditCardDevice { get; set; }
        public IEventLog _eventLog { get; set; }

        public ICytaNixController Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        public override string Text
        {
            get
            {
                return GlobalMessages.CardInformation;
            }
            set
            {
                base.Text = value;
            }
        }

        #endregion

        /// <summary>
        /// UI must be set before load because _ui is used without a null check. VaultProcess should
        /// be set too, since its setter is what replaces null with an empty object.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            llblEdit.Text = FieldNames.Edit;
            ffCardNumber.Label = FieldNames.CardNumber;
            ffCardNumber.ValidationErrorMessage = GlobalMessages.InvalidCardNumber;                        
            lblExpirationDate.Text = FieldNames.ExpirationDate;

            PopulateMonths();
            PopulateYears();
            //If the vault process is not null and there is expiration date data in the vault process, populate the expiration date fields with that data. 
            if ((_vaultProcess != null) && (_vaultProcess.Data != null) && (_vaultProcess.Data.Split('|')[1].Length == 4))
            {
                // The stored expiry is MMYY: the first two characters select the month and the
                // last two select the year.
                ddlMonth.SelectedIndex = ddlMonth.Items.IndexOf(_vaultProcess.Data.Split('|')[1].Substring(0, 2));
                ddlYear.SelectedIndex = ddlYear.Items.IndexOf(_vaultProcess.Data.Split('|')[1].Substring(2, 2));
                //Look to see if the expiration year exists on this user control, if not add it to the index of years. Card on file apps may send a date such as 1212 that would have been 
                //previously entered so we could use this information. This would fix a problem where the expiration date was not populated properly in this case. 
                if (ddlYear.SelectedIndex == -1)
                {
                    // Only the current year onward is listed, so an older stored year is inserted
                    // at the top, ahead of the later ones.
                    ddlYear.Items.Insert(0 , _vaultProcess.Data.Split('|')[1].Substring(2, 2));
                    ddlYear.SelectedIndex = ddlYear.Items.IndexOf(_vaultProcess.Data.Split('|')[1].Substring(2, 2));
                }
            }
            //Otherwise just leave it as today's date, or if we see an index out of bounds, select the first value.
            if (ddlMonth.SelectedIndex == -1)
            {
                // Fallbacks always find a match, because the lists contain every month and the
                // current year.
                ddlMonth.SelectedIndex = ddlMonth.Items.IndexOf(DateTime.Now.ToString("MM"));
            }
            if (ddlYear.SelectedIndex == -1)
            {
                ddlYear.SelectedIndex = ddlYear.Items.IndexOf(DateTime.Now.Year.ToString().Substring(2, 2));
            }
            ffCardNumber.SetFormFieldFocus();
            // When the number is hidden, the field only ever shows the masked form and is left
            // disabled. The VaultProcess getter reads the field only while it is enabled, so a
            // masked value is never stored.
            ffCardNumber.Enabled = _ui.AccountNumber.Enabled;
            if (!_ui.AccountNumber.Visible && _vaultProcess.Data != null)
                ffCardNumber.Value = ToMaskedString(_vaultProcess.Data.Split('|')[0]);
            if (!_ui.AccountNumber.Visible && _ui.AccountNumber.Enabled)
            {
                ffCardNumber.Enabled = false;
                llblEdit.Visible = true;
            }
            //Toggle the usecardreader button in the UI to show only if the calling application is using a P2PEDevice
            //And if the user is doing a credit card vault operation. 
            PrepareUIForP2PEDevices();
            // Called last so Load event handlers see the populated and configured controls.
            base.OnLoad(e);
        }

        private void PrepareUIForP2PEDevices()
        {
            // Hidden by default; it is shown only for a P2PE device with a vault Add or Edit
            // service.
            this.btnUseCardReader.Visible = false;
            //If the device type is set to P2PEDevice
            if (GlobalVariables.DeviceType.HasFlag(GlobalVariables.enumDeviceType.P2PEDevice))
            {
                //And the vault service is Add or Edit
                 if((_vaultProcess.VaultOperation.VaultStorage.Service == NorvaRen.Client.Request_v1.VaultStorageType.VaultServiceType.Add)
                     || (_vaultProcess.VaultOperation.VaultStorage.Service == NorvaRen.Client.Request_v1.VaultStorageType.VaultServiceType.Edit))
                 {
                     //configure our UI for swiping.
                     UpdateUIControlsForP2PEDEVICE();
                 }
            }
        }

        private void UpdateUIControlsForP2PEDEVICE()
        {
            llblEdit.Visible = false;
            btnUseCardReader.Visible = true;
            //Don't allow card present data to be keyed from the UI. We need device data.
            ddlMonth.Enabled = false;
            ddlYear.Enabled = false;
            ffCardNumber.Enabled = false;
            //the wizard control created on the main form always sets the SubmitButtonVisible value to True, 
            //this forces it to be correct on this UI.
            _wizardCtrl.SubmitButtonVisible = false;
        }        

        private void PopulateMonths()
        {
            // Zero-padded "01".."12" so items match the MM text stored in Data and parsed in
            // IsValid.
            for(int i=1; i<13; i++)
            {
                ddlMonth.Items.Add(i.ToString().PadLeft(2, '0'));
            }
        }

        private void PopulateYears()
        {
            int year = DateTime.Now.Year;
            // Lists the current year and the next 29 as two-digit strings.
            while(year < DateTime.Now.Year + 30)
            {
                ddlYear.Items.Add(year.ToString().Substring(2, 2));
                year++;
            }
        }

        #region public methods

        //The VaultProcess property looks funny. It gets all of the information in the card information
        // page and returns it's value as the VaultProcess type. This gives it to the main form to be used
        // in the network call and in creating the new wizard pages.
        public VaultProcessType VaultProcess
        {
            // Reading this has a side effect: it rebuilds Data as "number|MMYY" and writes it into
            // the held object. A disabled field means the stored number is kept rather than the
            // masked text.
            get
            {
                string data = "";
                if (ffCardNumber.Enabled)
                {
                    data = ffCardNumber.Value;
                }
                else
                {
                    data = _vaultProcess.Data.Split('|')[0];
                }
                // Month then year gives MMYY, which requires both lists to have a selection.
                data +=  "|" + ddlMonth.SelectedItem.ToString() 
                + ddlYear.SelectedItem.ToString();

                _vaultProcess.Data = data;
                return _vaultProcess;
            }
            set
            {
                // Null becomes an empty VaultProcessType so later code can dereference it. The
                // unmasked number shown below may be masked again in OnLoad.
                _vaultProcess = value;
                if (_vaultProcess == null)
                {
                    _vaultProcess = new NorvaRen.VAN.VanRequest_v1.VaultProcessType();
                    return;
                }
                if(_vaultProcess.Data != null)
                    ffCardNumber.Value = _vaultProcess.Data.Split('|')[0];
            }
        }

        public VaultOperationUIType UI
        {
            set
            {
                this._ui = value;
            }           
        }

        public void SetFormFieldFocus()
        {
            ffCardNumber.SetFormFieldFocus();
        }

        public bool IsValid()
        {
            //Perform card input validation checks on the information entered by the user. If the information fails
            //The valid information is returned and the VaultProcessType variable is updated to return that information.
            bool invalids = true;
            // Clears the previous year error so a corrected date no longer shows it.
            errorProvider1.SetError(ddlYear, null);
            if (ffCardNumber.Enabled)
            {
                // An untouched prefilled number skips the field and Luhn checks and is accepted as
                // stored.
                if (!cardNumberUnchanged(ffCardNumber.Value) && !ffCardNumber.IsValid())
                    invalids = false;

                // Dashes and spaces accepted by the field's pattern are stripped before the Luhn
                // check and before the value is stored.
                ffCardNumber.Value = RemoveDataInputCharacters(ffCardNumber.Value);

                if (!cardNumberUnchanged(ffCardNumber.Value) && !CommonCL.Mod10.IsValid(ffCardNumber.Value))
                {
                    ffCardNumber.SetError(GlobalMessages.InvalidCardNumber);
                    invalids = false;
                }
            }
            // Builds the first day of the chosen month in 20YY at 23:59:59. The next line moves it
            // to that month's last day, e.g. month 02 ends on the 28th or 29th.
            DateTime expDate = DateTime.ParseExact(ddlMonth.SelectedItem.ToString() + "/01/20" + ddlYear.SelectedItem.ToString() + ",23:59:59+00", "MM/dd/yyyy,HH:mm:ss+00", CultureInfo.InvariantCulture);
            expDate = expDate.AddMonths(1).AddDays(-1);
            // A card stays valid through the last day of its expiry month.
            if (DateTime.Now.CompareTo(expDate) > 0)
            {
                ddlYear.Focus();
                errorProvider1.SetError(ddlYear, GlobalMessages.InvalidExpirationDate);
                invalids = false;
            }
            if (invalids)
            {
                // Going through the getter writes the validated number and expiry back into Data.
                _vaultProcess = VaultProcess;
            }

            return invalids;
        }

        #endregion

        #region user interface code

        /// <summary>
        /// Keeps the last four characters and replaces the rest with 'X': 16 digits give 12 X's
        /// plus four digits. Input under 4 characters comes back unchanged, and null gives "".
        /// </summary>
        private string ToMaskedString(string s)
        {
            if (s == null)
                return "";
            if (s.Length < 4)
                return s;
            return "".PadRight(s.Length-4,'X')+s.Substring(s.Length-4);
        }

        private void llblEdit_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Entering edit mode clears the field for a new number. Leaving it restores the masked
            // stored number and disables the field so the getter uses the stored number.
            _edit = !_edit;
            if (_edit)
            {
                llblEdit.Text = FieldNames.Cancel;
                ffCardNumber.Value = "";                
                ffCardNumber.Enabled = true;
            }
            else
            {
                llblEdit.Text = FieldNames.Edit;
                ffCardNumber.Value = ToMaskedString(_vaultProcess.Data == null ? null : _vaultProcess.Data.Split('|')[0]);
                ffCardNumber.Enabled = false;
            }
        }

        //Get rid of dashes and spaces in input for text box. Just leave the numbers for mod-10.
        private string RemoveDataInputCharacters(string s)
        {
            if (s == null)
                return "";
            else
                return s.Replace("-", "").Replace(" ", "");
        }

        private bool cardNumberUnchanged(string ccInput)
        {
            // True only for an exact match with the stored number; empty input never counts as
            // unchanged.
            if (_vaultProcess != null && _vaultProcess.Data != null && !string.IsNullOrEmpty(ccInput) && ccInput == _vaultProcess.Data.Split('|')[0])
                return true;
            return false;
        }

        #endregion
        
        #region USB P2PE integration code

        private void btnUseCardReader_Click(object sender, EventArgs e)
        {
            try
            {
                _eventLog.WriteEntry("Getting card data"); 
                using (var swpForm = new frmKeyboardCardSwipe())
                {
                    swpForm.EventLog = _eventLog;
                    switch (swpForm.ShowDialog())
                    {
                        case DialogResult.OK:
                            if (string.IsNullOrEmpty(swpForm.KeyboardData))
                            {
                                InvalidSwipe("Data returned from input form null"); 
                            }
                            else
                            {
                                _eventLog.WriteEntry("Received encrypted card data from the terminal"); 
                                // A swipe replaces keyed data: Data is cleared and the reader
                                // output goes into EncryptedData, flagged as a P2PE device read.
                                _vaultProcess.Data = null;                                
                                _vaultProcess.EncryptedData = swpForm.KeyboardData;
                                _vaultProcess.DeviceCategory = enumDeviceType.P2PEDevice;
                                //check to see if the data received is valid to be added to the card vault
                                if (!GetP2PEDevice().IsDataValidForVault(swpForm.KeyboardData))
                                {
                                    //Show the error message passed back from the device.
                                    frmMessage2 frmMessage = new frmMessage2() { Message = CreditCardDevice.Message };
                                    // The message comes from CreditCardDevice, set by the
                                    // IsDataValidForVault call above.
                                    frmMessage.ShowDialog();
                                    frmMessage.Dispose();                                    
                                }
                                else
                                {
                                    //Successful swipes submit the request.
                                    Controller.SubmitRequest();
                                }
                            }
                            break;
                        case DialogResult.Cancel:
                            _eventLog.WriteEntry("User canceled swipe");
                            break;
                        case DialogResult.Abort:
                            _eventLog.WriteEntry("Abort occured in the swipe");
                            break;
                        default:
                            InvalidSwipe("The keyboard swipe returned neither OK, Abort or cancel");                            
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Includes a failed cast rethrown by GetP2PEDevice; every failure is logged and
                // reported as an invalid swipe.
                _eventLog.WriteEntry(ex.ToString());
                InvalidSwipe("There was an exception during the swipe");
            }
            
        }

        private IP2PEDevice GetP2PEDevice()
        {
            IP2PEDevice _p2peDevice = null;

            try
            {
                // A device not implementing IP2PEDevice throws here, and the exception is logged
                // and rethrown. A null device casts to null.
                _p2peDevice = (IP2PEDevice)this.CreditCardDevice;
            }
            catch (Exception ex)
            {
                _eventLog.WriteEntry("Unable to get P2PEDevice from creditcard device object");
                _eventLog.WriteEntry(ex.ToString());
                throw;
            }

            return _p2peDevice;
        }

        private void InvalidSwipe(string Information)
        {
            // The user sees the generic invalid-swipe text; the detail goes only to the event log.
            MessageBox.Show(CardRead.InvalidSwipe);            
            _eventLog.WriteEntry("Invalid swipe. " + Information);
        }

        #endregion
    }
}
