/*
 * Signs the user in with a user name and password to get an access token, then registers the
 * module with that token and with the gateway. Signing in writes ModuleID and AccessToken to
 * Settings straight away, while Save keeps only the publishing check box. Settings, Publishing,
 * EventLog and the module property must be set before the control loads or the button is clicked,
 * since OnLoad and btnSignIn_Click read them without checks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonCL;
using NorvaRen.VAN;
using PublisherCL;

namespace SettingsCtrlCL
{
    /// <summary>
    /// Registers the module as a publisher of data extensions: the user signs in with the publisher
    /// account, the access token is kept in the settings and the module is registered with the
    /// publisher service and the gateway (which answers with the module's features).
    /// </summary>
    public class RegisterCtrl : UserControl, ISettings
    {
        private readonly TextBox txtUserName = new TextBox();
        private readonly TextBox txtPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly Button btnSignIn = new Button();
        private readonly CheckBox chkAllowPublishing = new CheckBox();
        private readonly Label lblStatus = new Label();

        /// <summary>
        /// Raised once the registration has succeeded.
        /// </summary>
        public event EventHandler OnRegisterationComplete;

        public RegisterCtrl()
        {
            Size = new Size(300, 200);
            Controls.Add(new Label { Text = FieldNames.UserName, Location = new Point(12, 55), AutoSize = true });
            Controls.Add(new Label { Text = FieldNames.Password, Location = new Point(12, 84), AutoSize = true });
            lblStatus.SetBounds(12, 12, 276, 34);
            txtUserName.Name = "txtUserName";
            txtUserName.SetBounds(100, 52, 188, 20);
            txtPassword.Name = "txtPassword";
            txtPassword.SetBounds(100, 81, 188, 20);
            btnSignIn.Name = "btnSignIn";
            btnSignIn.Text = Buttons.SignIn;
            btnSignIn.SetBounds(213, 110, 75, 23);
            btnSignIn.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnSignIn.Click += btnSignIn_Click;
            chkAllowPublishing.Text = FieldNames.AllowPublishing;
            chkAllowPublishing.SetBounds(12, 145, 276, 24);
            // These four stretch with the control's width, while the sign-in button stays pinned
            // to the right edge.
            foreach (Control stretched in new Control[] { lblStatus, txtUserName, txtPassword, chkAllowPublishing })
            {
                stretched.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            }
            Controls.AddRange(new Control[] { lblStatus, txtUserName, txtPassword, btnSignIn, chkAllowPublishing });
        }

        public Settings Settings { get; set; }
        public CytaNixPublisher Publishing { get; set; }
        public VanRequest_v1.CytaNixModuleType CytaNixModule { get; set; }
        public IEventLog EventLog { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The check box starts from the stored setting, and the status line from the stored
            // token.
            chkAllowPublishing.Checked = Settings.AllowPublishing;
            ShowStatus();
        }

        /// <summary>
        /// Keeps whether data extensions may publish.
        /// </summary>
        public void Save()
        {
            // Only this flag is written here; the module id and token are stored during sign-in.
            Settings.AllowPublishing = chkAllowPublishing.Checked;
        }

        private void ShowStatus()
        {
            // A non-empty access token alone counts as registered.
            lblStatus.Text = string.IsNullOrEmpty(Settings.AccessToken) ? FieldNames.NotRegistered : string.Format(FieldNames.RegisteredAs, Settings.ModuleID);
        }

        private void btnSignIn_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Settings.ModuleID))
            {
                // The id is created once and stored before the sign-in call, so a failed attempt
                // still keeps it and later attempts reuse it.
                Settings.ModuleID = Guid.NewGuid().ToString();
            }
            Cursor = Cursors.WaitCursor;
            string token = null;
            // The token comes back through the ref argument. The user name is trimmed, but the
            // password is sent as typed.
            CytaNixPublisher.ACCESS_TOKEN_RESULT result = Publishing.GetAccessToken(Settings.ModuleID, txtUserName.Text.Trim(), txtPassword.Text, ref token);
            string message;
            // Unauthorized and forbidden results get their own messages. Any other failed result,
            // or a false from Register, gets the general error, and Register runs only after a
            // successful token request.
            if (result == CytaNixPublisher.ACCESS_TOKEN_RESULT.UNAUTHORIZED)
            {
                message = GlobalMessages.RegistrationInvalid;
            }
            else if (result == CytaNixPublisher.ACCESS_TOKEN_RESULT.FORBIDDEN)
            {
                message = GlobalMessages.RegistrationForbidden;
            }
            else if (result != CytaNixPublisher.ACCESS_TOKEN_RESULT.SUCCESS || !Publishing.Register(Settings.ModuleID, token))
            {
                message = GlobalMessages.RegistrationException;
            }
            else
            {
                // On success the token is kept in the settings and given to the publisher before
                // the registered signal is set and the gateway registration runs.
                Settings.AccessToken = token;
                Publishing.ModuleId = Settings.ModuleID;
                Publishing.AccessToken = token;
                GlobalVariables._evtRegistered.Set();
                RegisterModule();
                // The success message is used even if the gateway registration fails, because
                // RegisterModule catches its own errors.
                message = GlobalMessages.RegistrationValid;
            }
            Cursor = Cursors.Default;
            // The password box is cleared whatever the outcome.
            txtPassword.Text = string.Empty;
            ShowStatus();
            MessageBox.Show(this, message, "Fenrerix Connect Desktop");
            // Success is detected by comparing the chosen message with the success text, so the
            // completion event fires only for that branch.
            if (message == GlobalMessages.RegistrationValid)
            {
                OnRegisterationComplete?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Registers the module with the gateway and keeps the features it grants; a failure is
        /// logged and the features stay as they were.
        /// </summary>
        private void RegisterModule()
        {
            try
            {
                VanRequest_v1 request = new VanRequest_v1();
                request.CytaNixRegistration = new VanRequest_v1.CytaNixRegistrationType { CytaNixModule = CytaNixModule };
                VanResponse_v1.CytaNixRegistrationResposeType registration = Van.ProcessRequest(request).CytaNixRegistrationRespose;
                // A missing response or missing features leaves the previous features in place.
                if (registration != null && registration.CytaNixModuleFeeatures != null)
                {
                    GlobalVariables._moduleFeatures = registration.CytaNixModuleFeeatures;
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged; the user still sees the registration as successful.
                EventLog.WriteEntry("Module registration: " + ex.Message);
            }
        }
    }
}
