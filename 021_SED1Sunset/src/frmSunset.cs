/*
 * Runs a borderless, always-on-top upgrade prompt that moves a machine from SED1 to SED2: a web
 * page shows each step's message, and two buttons drive it. The constructor exits the process at
 * once unless the forced flag, the saved deadline or reminder date, or a first-launch value says
 * the prompt is due. CurrentView is the shared state: SetView switches the page and button text,
 * and the primary button's click handler reads it to pick installing SED2, uninstalling SED1 or
 * closing. Install and uninstall first need admin rights, and when rights are missing the program
 * relaunches itself with those rights. An exit-code handler then chooses the result view, copies
 * SED1 user settings into SED2 after an install, and writes a registry URL after an uninstall.
 */
using CommonCL;
using Installer;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;

using RegistryCL;
using RegistryCL_KEYBASE = RegistryCL.KEY_BASE;

using SED1Sunset.Properties;
// CommonCL has a Settings class too: Settings here is this program's own.
using Settings = SED1Sunset.Properties.Settings;
using System.Collections.Generic;
using System.Threading;

namespace SED1Sunset {
    public class frmSunset : Form {

        /// <summary>
        /// Process exit codes, passed to Program.ExitCode through CloseWindow or to
        /// Environment.Exit when the prompt is not due.
        /// </summary>
        private enum ExitCodes {
            Success = 0,
            Decline = 1,
            RestartAsAdmin = 2,
            NotGood = 666,
            DeferLaunch = 999
        }

        /// <summary>
        /// One value per screen; each maps to a page address in SetBrowserUrl, to button text in
        /// SetButtonText and to a primary-click action.
        /// </summary>
        private enum Views {
            Landing_Sed2IsNotAlreadyInstalled = 0,
            Landing_Sed2IsAlreadyInstalled = 1,
            InstallInProgress = 2,
            InstallSuccess = 3,
            InstallFailure = 4,
            InstallCancelled = 5,
            UninstallInProgress = 6,
            UninstallSuccess = 7,
            UninstallFailure = 8,
            UninstallCancelled = 9
        }

        /// <summary>
        /// Relaunch arguments: START makes the Shown handler click the primary button, and FORCE
        /// makes DoSunset true whatever the dates.
        /// </summary>
        private const string START_FLAG = "--start";
        private const string FORCE_FLAG = "--force";

        private IEventLog Log;
        /// <summary>
        /// Read by the primary click handler, so it must always match the page and button text last
        /// shown.
        /// </summary>
        private Views CurrentView;
        private SED1 sed1;
        private SED2 sed2;
        private Random rng;

        /// <summary>
        /// Stays false until CheckElevation runs, so CloseWindow never launches SED2 before a check
        /// has been made.
        /// </summary>
        private bool processIsElevated;

        private IContainer components;
        private WebBrowser webFrame;
        private Button btnSecondary;
        private Button btnPrimary;
        private PictureBox LoadingBar;

        /// <summary>
        /// Renames SED1 setting names to SED2 names during the transfer; a name not listed here is
        /// copied under the same name.
        /// </summary>
        private static Dictionary<string, string> settingsMap = new Dictionary<string, string>() {
            { "CurrentCaptureDeviceFilePath", "CreditCardDeviceAssemblyPath" },
            { "ShowCaptureDevicePromptOnLoad", "AutomaticallyStartCreditCardDevice" },
            { "CheckDeviceDeviceFilePath", "CheckDeviceAssemblyPath" },
            { "SettingsHaveBeenSetByUser", "UseUserSettings" }
        };

        /// <summary>
        /// Lower-case SED1 setting names that are never transferred; TransferSettings lower-cases
        /// each name before the lookup, so "ModuleId" is skipped too.
        /// </summary>
        private static string[] settingsExceptions = new string[] {
            "moduleid",
            "modulehash",
            "dataextensions",
            "automaticallystartdataextensions"
        };

        internal frmSunset(IEventLog Log) {
            this.Log = Log;
            Log.WriteEntry("------------------------");
            Log.WriteEntry("Initalizing sunset form.");

            sed1 = new SED1(Log);
            sed2 = new SED2(Log);
            rng = new Random();

            // When the prompt is not due, Environment.Exit ends the process here with DeferLaunch,
            // and the form is never built.
            if (DoSunset) {
                try {
                    Log.WriteEntry("Rendering sunset form.");
                    InitializeComponent();
                    Aestheticize();
                    // The landing view depends on whether SED2 is already installed, and that
                    // choice also decides what the primary button does.
                    SetView(sed2.IsInstalled ?
                        Views.Landing_Sed2IsAlreadyInstalled :
                        Views.Landing_Sed2IsNotAlreadyInstalled);
                    SetButtonHandlerWrappers();
                    SetAutoStartHandler();
                }
                catch (Exception ex) {
                    Log.WriteEntry("Exception!");
                    Log.WriteEntry(ex.ToString());
                }
            }
            else {
                Log.WriteEntry("Not rendering sunset form.");
                Environment.Exit((int)ExitCodes.DeferLaunch);
            }
        }

        private void SetView(Views view) {
            Log.WriteEntry("Setting view to: " + view.ToString());
            CurrentView = view;
            // The UI culture is set before the page address and the button text are read.
            SetLanguage();
            SetBrowserUrl();
            SetButtonText();
            // Processes pending messages so the new page and buttons can paint before a long call
            // that follows, such as an install.
            Application.DoEvents();
        }

        private void SetBrowserUrl() {
            switch (CurrentView) {
                case Views.InstallInProgress:
                    // CacheBuster(10) appends a random query string such as
                    // "?cacheBuster=K3Z0A9QW1B", so each visit asks for a fresh copy of the page.
                    webFrame.Url = new Uri(frmSunset_Urls.InstallInProgress + CacheBuster(10));
                    break;
                case Views.InstallSuccess:
                    webFrame.Url = new Uri(frmSunset_Urls.InstallSuccess + CacheBuster(10));
                    break;
                case Views.InstallFailure:
                    webFrame.Url = new Uri(frmSunset_Urls.InstallFailure + CacheBuster(10));
                    break;
                case Views.InstallCancelled:
                    webFrame.Url = new Uri(frmSunset_Urls.InstallCancelled + CacheBuster(10));
                    break;
                case Views.UninstallInProgress:
                    webFrame.Url = new Uri(frmSunset_Urls.UninstallProgress + CacheBuster(10));
                    break;
                case Views.UninstallSuccess:
                    webFrame.Url = new Uri(frmSunset_Urls.UninstallSuccess + CacheBuster(10));
                    break;
                case Views.UninstallFailure:
                    webFrame.Url = new Uri(frmSunset_Urls.UninstallFailure + CacheBuster(10));
                    break;
                case Views.UninstallCancelled:
                    webFrame.Url = new Uri(frmSunset_Urls.UninstallCancelled + CacheBuster(10));
                    break;
                case Views.Landing_Sed2IsAlreadyInstalled:
                    webFrame.Url = new Uri(frmSunset_Urls.Landing_Sed2IsAlreadyInstalled + CacheBuster(10));
                    break;
                case Views.Landing_Sed2IsNotAlreadyInstalled:
                default:
                    webFrame.Url = new Uri(frmSunset_Urls.Landing_Sed2IsNotAlreadyInstalled + CacheBuster(10));
                    break;
            }

            webFrame.Navigated += (sender, e) => {
                Log.WriteEntry("Navigated to: " + e.Url.AbsoluteUri);
            };
        }

        private void SetButtonText() {
            Log.WriteEntry("Setting button text.");

            // Clears any image left on the primary button from an earlier view.
            btnPrimary.Image = null;

            switch (CurrentView) {

                case Views.Landing_Sed2IsAlreadyInstalled:
                case Views.InstallSuccess:
                    // Each call sets the text and shows the button again. A button left out of a
                    // case stays hidden if HideButtons ran before, as the secondary button does in
                    // UninstallSuccess.
                    ThreadSafeSetButtonText(btnSecondary, frmSunset_Buttons.DoMyself);
                    ThreadSafeSetButtonText(btnPrimary, frmSunset_Buttons.UninstallSED1);
                    break; 
                case Views.UninstallSuccess:
                    ThreadSafeSetButtonText(btnPrimary, frmSunset_Buttons.LaunchSED2);
                    break;
                case Views.InstallFailure:
                case Views.UninstallFailure:
                    ThreadSafeHideLoadingBar();
                    ThreadSafeSetButtonText(btnSecondary, frmSunset_Buttons.GenericDecline);
                    ThreadSafeSetButtonText(btnPrimary, frmSunset_Buttons.GenericAccept);
                    break;
                case Views.InstallCancelled:
                case Views.UninstallCancelled:
                    ThreadSafeHideLoadingBar();
                    ThreadSafeSetButtonText(btnSecondary, frmSunset_Buttons.GenericAccept);
                    ThreadSafeSetButtonText(btnPrimary, frmSunset_Buttons.GenericDecline);
                    break;
                case Views.Landing_Sed2IsNotAlreadyInstalled:
                    ThreadSafeSetButtonText(btnSecondary, frmSunset_Buttons.RemindLater);
                    ThreadSafeSetButtonText(btnPrimary, frmSunset_Buttons.UpgradeNow);
                    break;
                // The in-progress views land here. Their buttons are shown with generic text, but
                // InstallSed2 and UninstallSed1 call HideButtons right after SetView.
                default:
                    ThreadSafeSetButtonText(btnSecondary, frmSunset_Buttons.GenericDecline);
                    ThreadSafeSetButtonText(btnPrimary, frmSunset_Buttons.GenericAccept);
                    break;
            }

            Log.WriteEntry("Primary text: " + btnPrimary.Text);
            Log.WriteEntry("Secondary text: " + btnSecondary.Text);
        }

        private void SetButtonHandlerWrappers() {
            Log.WriteEntry("Setting button handlers.");

            btnPrimary.Click += (sender, e) => {
                switch (CurrentView) {
                    // During a running install or uninstall the primary button only shows a
                    // message, so no second run can start from it.
                    case Views.InstallInProgress:
                        MessageBox.Show("Installation in progress.");
                        break;
                    case Views.UninstallInProgress:
                        MessageBox.Show("Uninstallation in progress.");
                        break;
                    case Views.Landing_Sed2IsNotAlreadyInstalled:
                    case Views.InstallFailure:
                    case Views.InstallCancelled:
                        InstallSed2();
                        break;
                    case Views.Landing_Sed2IsAlreadyInstalled:
                    case Views.InstallSuccess:
                    case Views.UninstallFailure:
                    case Views.UninstallCancelled:
                        UninstallSed1();
                        break;
                    // Reached in UninstallSuccess, where the primary button closes the form and
                    // CloseWindow may launch SED2.
                    default:
                        CloseWindow((int)ExitCodes.Success);
                        break;
                }
            };

            // In every view the secondary button saves the next reminder date and closes with
            // Decline.
            btnSecondary.Click += (sender, e) => {
                SetSunset();
                CloseWindow((int)ExitCodes.Decline);
            };
        }

        private void InstallSed2() {
            SetView(Views.InstallInProgress);
            HideButtons();
            try {
                // Without admin rights this starts an elevated copy and closes the form, leaving
                // processIsElevated false so the install below is skipped. After the relaunch the
                // landing view reflects sed2.IsInstalled, and the auto-click runs the matching
                // action again.
                CheckElevation(doRestart: true);
                if(processIsElevated) {
                    Log.WriteEntry("Installing SED2");
                    // The handler sets the final view from the installer's exit code, so this
                    // method leaves the view at InstallInProgress.
                    sed2.Install(GetExitCodeHandler(isUninstall: false));
                }
            }
            catch(Win32Exception ex) {
                Log.WriteEntry(ex.ToString());
                SetView(Views.InstallCancelled);
            }
            catch(Exception ex) {
                Log.WriteEntry(ex.ToString());
                SetView(Views.InstallFailure);
            }
        }

        private void UninstallSed1() {
            SetView(Views.UninstallInProgress);
            Log.WriteEntry("Uninstalling SED1");
            try {
                HideButtons();
                CheckElevation(doRestart: true);

                if(processIsElevated) {
                    bool closeSed1 = sed1.CloseAndContinue;
                    var exitCodeHandler = GetExitCodeHandler(isUninstall: true);
                    // With no uninstall string, the SDK processor is installed instead, using the
                    // same uninstall handler. Its exit code is therefore shown as an uninstall
                    // result, for example 0 giving UninstallSuccess.
                    if (string.IsNullOrEmpty(sed1.GetUninstallString())) {
                        Log.WriteEntry("Couldn't find uninstall string, installing modulesdk.");
                        new SED1SDKProcessor(Log).Install(exitCodeHandler);
                    }
                    else {
                        Log.WriteEntry("Found uninstall string, initiating.");
                        sed1.Uninstall(exitCodeHandler);
                    }
                }
            }
            catch (Win32Exception ex) {
                Log.WriteEntry(ex.ToString());
                SetView(Views.UninstallCancelled);
            }
            catch (Exception ex) {
                Log.WriteEntry(ex.ToString());
                SetView(Views.UninstallFailure);
            }
        }

        private void CloseWindow(int i = (int)ExitCodes.Success) {
            Log.WriteEntry("Shutting down with exit code: " + i.ToString());
            Program.ExitCode = i;
            // SED2 is launched only when it is installed, not running and this process is
            // elevated, for example after the primary click in UninstallSuccess.
            if (sed2.IsInstalled && sed2.IsNotRunning && processIsElevated) { sed2.Launch(); }
            Application.Exit();
        }

        private void TransferSedSettings() {
            Log.WriteEntry($"Attempting to transfer application settings from SED1 to SED2.");
            try {
                string _sed1 = sed1.UserConfigFile;
                string _sed2 = sed2.UserConfigFile;

                // Runs only after an install succeeds, through the exit-code handler. Any read,
                // parse or save error goes to the catch below, and SED2's file is then left
                // unwritten.
                if (BothSettingsFilesExist(_sed1, _sed2)) {
                    bool closeSed1 = sed1.CloseAndContinue;
                    bool closeSed2 = sed2.CloseAndContinue;
                    Log.WriteEntry("Transferring settings.");

                    XmlDocument sed1SettingsXml = new XmlDocument();
                    // SED1 keeps its settings under
                    // configuration/userSettings/BrimeVia.Properties.Settings. A missing node makes
                    // SelectSingleNode return null, and the catch below then skips the whole
                    // transfer.
                    sed1SettingsXml.LoadXml(
                        ReadXmlFromFilePath(_sed1)
                        .SelectSingleNode(@"configuration/userSettings/BrimeVia.Properties.Settings")
                        .OuterXml
                    );

                    // SelectSingleNode("Settings") picks the root element only when it is named
                    // Settings; otherwise it returns null and the catch ends the transfer.
                    XmlDocument sed2SettingsXml = new XmlDocument();
                    sed2SettingsXml.LoadXml(
                        ReadXmlFromFilePath(_sed2)
                        .SelectSingleNode(@"Settings")
                        .OuterXml
                    );

                    // The merged document overwrites SED2's settings file in place.
                    XmlDocument sed2NewSettingsXml = TransferSettings(sed1SettingsXml, sed2SettingsXml);
                    sed2NewSettingsXml.Save(_sed2);
                    Log.WriteEntry($"New settings: {sed2NewSettingsXml.OuterXml}");

                }
            }
            catch (Exception ex) {
                Log.WriteEntry("Exception during settings transfer:");
                Log.WriteEntry(ex.ToString());
            }
        }

        /// <summary>
        /// Checks only that both paths are non-empty. A path to a missing file passes this check
        /// and fails later in ReadAllText, inside the caller's try.
        /// </summary>
        private bool BothSettingsFilesExist(string sed1path, string sed2path) {
            bool result = true;
            if (string.IsNullOrEmpty(sed1path)) { Log.WriteEntry($"Couldn't find SED1 settings, aborting transfer."); result = false; }
            if (string.IsNullOrEmpty(sed2path)) { Log.WriteEntry($"Couldn't find SED2 settings, aborting transfer."); result = false; }
            return result;
        }

        private XmlDocument ReadXmlFromFilePath(string filepath) {
            Log.WriteEntry($"Reading contents of: {filepath}");
            string sed1ConfigFileText = File.ReadAllText(filepath);
            XmlDocument settingsXml = new XmlDocument();
            settingsXml.LoadXml(sed1ConfigFileText);
            return settingsXml;
        }

        /// <summary>
        /// Each child of SED1's settings element supplies a name attribute and the inner XML of its
        /// first child. A node without a name attribute throws here, outside the inner try, and
        /// that ends the whole transfer.
        /// </summary>
        private XmlDocument TransferSettings(XmlDocument sed1SettingsXml, XmlDocument sed2SettingsXml) {
            foreach (XmlNode prop in (sed1SettingsXml.ChildNodes.Cast<XmlNode>()).First().ChildNodes) {
                string sed1SettingName = prop.Attributes["name"].Value;
                string sed1SettingValue = prop.FirstChild.InnerXml;
                if (IsNotAnException(sed1SettingName)) {
                    if (IsNotEmpty(sed1SettingName, sed1SettingValue)) {
                        Log.WriteEntry($"SED 1 setting {sed1SettingName} has the value: {sed1SettingValue}");
                        // For example, "SettingsHaveBeenSetByUser" with value "True" is written to
                        // SED2 as UseUserSettings = "true".
                        string sed2SettingName = settingsMap.Keys.Contains(sed1SettingName) ? settingsMap[sed1SettingName] : sed1SettingName;
                        Log.WriteEntry($"Corresponding SED 2 setting: {sed2SettingName}");
                        bool isBoolean;
                        // Only values that parse as booleans are lower-cased; other values are
                        // copied unchanged.
                        if(bool.TryParse(sed1SettingValue, out isBoolean)) { sed1SettingValue = sed1SettingValue.ToLower(); }
                        try {
                            // The SED2 document was loaded from one element's OuterXml, so its
                            // last child node is that root Settings element.
                            var settings = sed2SettingsXml.ChildNodes.Cast<XmlNode>().Last();
                            var setting = settings.ChildNodes.Cast<XmlNode>().Where(n => n.Name == sed2SettingName);
                            // A missing setting is added as a new child element; an existing one
                            // has only its first match overwritten.
                            if (!setting.Any()) {
                                var newNode = sed2SettingsXml.CreateElement(sed2SettingName);
                                newNode.InnerText = sed1SettingValue;
                                Log.WriteEntry("New node: " + newNode.OuterXml);
                                settings.AppendChild(newNode);
                            }
                            else {
                                setting.First().InnerText = sed1SettingValue;
                            }
                        }
                        catch (Exception ex) {
                            Log.WriteEntry("Unable to set " + sed2SettingName + " to " + sed1SettingValue);
                            Log.WriteEntry(ex.ToString());
                        }
                    }
                }
            }
            return sed2SettingsXml;
        }

        private bool IsNotAnException(string sed1SettingName) {
            if (settingsExceptions.Contains(sed1SettingName.ToLower())) {
                Log.WriteEntry($"{sed1SettingName} is an exception to the settings transfer.");
                return false;
            }
            else { return true; }
        }

        private bool IsNotEmpty(string sed1SettingName, string sed1SettingValue) {
            if (string.IsNullOrEmpty(sed1SettingValue)) {
                Log.WriteEntry($"{sed1SettingName} has no value.");
                return false;
            }
            else { return true; }
        }

        /// <summary>
        /// Any one true condition shows the prompt. The reminder date is moved forward only by
        /// SetSunset, so a past reminder keeps the prompt showing until the user declines again.
        /// </summary>
        private bool DoSunset {
            get {
                bool force = Environment.GetCommandLineArgs().Contains(FORCE_FLAG);
                bool past_deadline = DateTime.Today >= Settings.Default.Deadline.Date;
                bool past_reminder = DateTime.Today >= Settings.Default.Reminder.Date;
                // True while the saved reminder still holds this fixed sentinel date, which
                // SetSunset replaces on the first decline.
                bool first_launch = Settings.Default.Reminder.Date.Equals(DateTime.Parse("12/31/9999", System.Globalization.CultureInfo.InvariantCulture).Date);

                // Inspected variables
                Log.WriteEntry("Force flag: " + force.ToString());
                Log.WriteEntry("Past deadline: " + past_deadline.ToString());
                Log.WriteEntry("Past reminder: " + past_reminder.ToString());
                Log.WriteEntry("First sunset launch: " + first_launch.ToString());
                
                // return [T/F] that sunset should be recommended
                return force || past_deadline || past_reminder || first_launch;
            }
        }

        private void SetSunset() {
            // Days are counted by calendar date. A deadline already past gives a negative number,
            // which falls into the two-day branch.
            int days_remaining = (Settings.Default.Deadline.Date - DateTime.Today).Days;
            bool two_weeks = days_remaining <= 14;
            bool four_weeks = days_remaining <= 28;

            Log.WriteEntry("Days until deadline: " + days_remaining);
            // For example, 30 days left gives a 14-day reminder, 20 days gives 7, and 10 or fewer
            // than 0 gives 2.
            if (!four_weeks) {
                Log.WriteEntry("More than a month until deadline; will remind again in two weeks.");
                Settings.Default.Reminder = DateTime.Today + TimeSpan.FromDays(14);
            }
            else if (!two_weeks) {
                Log.WriteEntry("Two to four weeks until deadline; will remind again in one week.");
                Settings.Default.Reminder = DateTime.Today + TimeSpan.FromDays(7);
            }
            else {
                Log.WriteEntry("Less than two weeks until deadline; will remind again in two days.");
                Settings.Default.Reminder = DateTime.Today + TimeSpan.FromDays(2);
            }
            // The reminder must be saved here, because DoSunset reads it again at the next launch.
            Settings.Default.Save();
            Log.WriteEntry("Reminder: " + Settings.Default.Reminder.Date.ToShortDateString());
        }

        private void Aestheticize() {
            Log.WriteEntry("Stylizing form.");
            BackColor = Color.FromArgb(68, 75, 89);
            btnSecondary.FlatAppearance.BorderColor = Color.FromArgb(158, 158, 158);
            btnSecondary.FlatAppearance.BorderSize = 1;
            btnSecondary.BackColor = Color.FromArgb(244, 244, 244);
            btnPrimary.FlatAppearance.BorderColor = Color.FromArgb(68, 75, 89);
            btnPrimary.BackColor = Color.FromArgb(60, 171, 57);
        }

        /// <summary>
        /// Sets the text on the UI thread, using Invoke when the call comes from another thread.
        /// </summary>
        private void ThreadSafeSetButtonText(Button btn, String text) {
            if (btn.InvokeRequired)
            {
                btn.Invoke(new Action(() => { SetButtonText(btn, text); }));
            }
            else
            {
                SetButtonText(btn, text);
            }
        }

        private void SetButtonText(Button btn, String text) {
            btn.Text = text;
            btn.Show();
        }

        private void ThreadSafeAddUACShield(Button b) {
            Log.WriteEntry("Checking process elevation.");
            CheckElevation();
            if(!processIsElevated) {
                Log.WriteEntry("Adding UAC shield.");
                if (b.InvokeRequired)
                {
                    b.Invoke(new Action(() => { AddUACShield(b); }));
                }
                else
                {
                    AddUACShield(b);
                }
            }
        }

        private void AddUACShield(Button b) {
            Bitmap shield = SystemIcons.Shield.ToBitmap();
            b.Image = new Bitmap(shield, new Size((int)(shield.Height * 0.6), (int)(shield.Height * 0.6)));
            b.TextImageRelation = TextImageRelation.ImageBeforeText;
            b.ImageAlign = ContentAlignment.MiddleLeft;
        }

        /// <summary>
        /// Used from the exit-code handler and from the failure and cancel views, so it routes the
        /// call to the control's thread when needed.
        /// </summary>
        private void ThreadSafeHideLoadingBar() {
            if (LoadingBar.InvokeRequired)
            {
                LoadingBar.Invoke(new Action(() => { LoadingBar.Hide(); }));
            }
            else
            {
                LoadingBar.Hide();
            }
        }

        private void CheckElevation(bool doRestart = false) {
            // The check is of role membership in the current token, so a non-elevated admin
            // process reports false.
            processIsElevated = (new WindowsPrincipal(WindowsIdentity.GetCurrent())).IsInRole(WindowsBuiltInRole.Administrator);
            Log.WriteEntry("Process is elevated: " + processIsElevated.ToString());

            if (!processIsElevated) {
                if(doRestart) {
                    Log.WriteEntry("Requesting admin rights");
                    Process proc = new Process();
                    // The relaunch runs the same executable with the runas verb and both flags, so
                    // it skips the date checks and clicks the primary button at once. A declined
                    // prompt throws here, and the callers turn that into a cancelled view.
                    proc.StartInfo.FileName = Application.ExecutablePath;
                    proc.StartInfo.Verb = "runas";
                    proc.StartInfo.Arguments = FORCE_FLAG + ' ' + START_FLAG;
                    try {
                        proc.Start();
                    }
                    catch (Exception) {
                        throw;
                    }
                    // The original instance then ends with RestartAsAdmin while the elevated copy
                    // continues.
                    CloseWindow((int)ExitCodes.RestartAsAdmin);
                }
            }
        }

        /// <summary>
        /// Hides both choices and shows the loading image in the same band at the bottom, until
        /// SetButtonText shows buttons again.
        /// </summary>
        private void HideButtons() {
            btnPrimary.Hide();
            btnSecondary.Hide();
            LoadingBar.Show();
        }

        private Action<int> GetExitCodeHandler(bool isUninstall = false) {
            return (exitCode) => {
                ThreadSafeHideLoadingBar();
                Views viewOnExit = GetViewFromExitCode(exitCode, isUninstall);
                // The settings are copied before the success view appears; for example, exit code
                // 3010 on install gives InstallSuccess, then TransferSedSettings, then the
                // uninstall-SED1 buttons.
                if (!isUninstall && viewOnExit == Views.InstallSuccess) { TransferSedSettings(); }
                if (isUninstall && viewOnExit == Views.UninstallSuccess) { UpdateDeploymentUrl(); }
                SetView(viewOnExit);
            };
        }

        private Views GetViewFromExitCode(int i, bool isUninstall = false) {
            Log.WriteEntry("Exit code: " + i.ToString());
            Log.WriteEntry("Uninstall: " + isUninstall.ToString());
            Views view;

            // Under Windows Installer codes, 1638 and 3010 are also treated as success and 1602 as
            // a user cancel. Any other code, negative ones included, becomes a failure.
            switch (i) {
                //MSI success codes
                case 0:
                case 1638:
                case 3010:
                    view = isUninstall ? Views.UninstallSuccess : Views.InstallSuccess;
                    break;
                //MSI fail codes
                case 1602:
                    view = isUninstall ? Views.UninstallCancelled : Views.InstallCancelled;
                    break;
                default:
                    view = isUninstall ? Views.UninstallFailure : Views.InstallFailure;
                    break;
            }

            return view;
        }

        /// <summary>
        /// Builds the string one character at a time from 36 letters and digits using the form's
        /// shared Random; a length of 0 or less returns just "?cacheBuster=".
        /// </summary>
        private string CacheBuster(int length = 1) {
            string _chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string cb = "";
            while (cb.Length < length) {
                cb += _chars.Substring(rng.Next(_chars.Length), 1);
            }
            return "?cacheBuster=" + cb;
        }

        private void SetLanguage() {
            string currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            // Maps every Spanish or French culture onto one fixed variant, for example "es-MX" to
            // "es-PR" and "fr-FR" to "fr-CA". Other names such as "en-US" pass through unchanged
            // as the UI culture.
            if (currentCulture.ToLower().StartsWith("es")) { currentCulture = "es-PR"; }
            if (currentCulture.ToLower().StartsWith("fr")) { currentCulture = "fr-CA"; }
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(currentCulture);
        }

        private void UpdateDeploymentUrl() {
            try {
                Log.WriteEntry("Updating ModuleSDK reinstallation URL.");
                // The machine-scope architecture value, for example "AMD64", selects the
                // Wow6432Node branch. If the variable is missing, Contains throws and the catch
                // below logs the error.
                string osArch = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine);
                bool is64bit = osArch.Contains("64");
                string hkeyBase = is64bit ? @"SOFTWARE\Wow6432Node" : @"SOFTWARE";
                
                // Each parent subkey is written one level at a time before the URL value is set
                // under the deepest key. Any registry error is logged and does not change the
                // view.
                var registryWriter = new RegistryWriter();
                registryWriter.WriteSubKey(RegistryCL_KEYBASE.HKEY_LOCAL_MACHINE, hkeyBase, "Sage Payment Solutions");
                registryWriter.WriteSubKey(RegistryCL_KEYBASE.HKEY_LOCAL_MACHINE, hkeyBase + @"\Sage Payment Solutions", "CytaNix");
                string url = "https://www.payments-vendor.example/install/#/sedv2x/en";
                registryWriter.WriteValueName(RegistryCL_KEYBASE.HKEY_LOCAL_MACHINE, hkeyBase + @"\Sage Payment Solutions\CytaNix", "URL", url);
                Log.WriteEntry($@"{hkeyBase}\Sage Payment Solutions\CytaNix\URL --> {url}");
            }
            catch (Exception ex) {
                Log.WriteEntry("Exception during registry update:");
                Log.WriteEntry(ex.ToString());
            }
        }

        /// <summary>
        /// Clicking on Shown, rather than in the constructor, lets the form and its first page
        /// appear before the action starts.
        /// </summary>
        private void SetAutoStartHandler() {
            Shown += (sender, e) => {
                if (Environment.GetCommandLineArgs().Contains(START_FLAG)) {
                    btnPrimary.PerformClick();
                }
            };
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The page fills the top 418 pixels, and the buttons and the hidden loading image share
        /// the 46-pixel band under it. With no border or control box, only the two buttons close
        /// the form.
        /// </summary>
        private void InitializeComponent() {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmSunset));
            this.webFrame = new WebBrowser();
            this.btnSecondary = new Button();
            this.btnPrimary = new Button();
            this.LoadingBar = new PictureBox();
            ((ISupportInitialize)(this.LoadingBar)).BeginInit();
            this.SuspendLayout();
            // 
            // webFrame
            // 
            this.webFrame.Dock = DockStyle.Top;
            this.webFrame.Location = new Point(0, 0);
            this.webFrame.MinimumSize = new Size(20, 20);
            this.webFrame.Name = "webFrame";
            this.webFrame.ScriptErrorsSuppressed = true;
            this.webFrame.ScrollBarsEnabled = false;
            this.webFrame.Size = new Size(661, 418);
            this.webFrame.TabIndex = 0;
            this.webFrame.Url = new Uri("about:blank", UriKind.Absolute);
            // 
            // btnSecondary
            // 
            this.btnSecondary.Anchor = AnchorStyles.Left;
            this.btnSecondary.AutoSize = true;
            this.btnSecondary.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnSecondary.Cursor = Cursors.Hand;
            this.btnSecondary.FlatStyle = FlatStyle.Flat;
            this.btnSecondary.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnSecondary.Location = new Point(25, 425);
            this.btnSecondary.Margin = new Padding(0);
            this.btnSecondary.Name = "btnSecondary";
            this.btnSecondary.Padding = new Padding(8, 3, 8, 3);
            this.btnSecondary.Size = new Size(142, 33);
            this.btnSecondary.TabIndex = 1;
            this.btnSecondary.Text = "REMIND ME LATER";
            this.btnSecondary.UseVisualStyleBackColor = true;
            // 
            // btnPrimary
            // 
            this.btnPrimary.Anchor = AnchorStyles.Right;
            this.btnPrimary.AutoSize = true;
            this.btnPrimary.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnPrimary.BackColor = SystemColors.ActiveCaptionText;
            this.btnPrimary.Cursor = Cursors.Hand;
            this.btnPrimary.FlatStyle = FlatStyle.Flat;
            this.btnPrimary.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnPrimary.ForeColor = Color.White;
            this.btnPrimary.Location = new Point(510, 425);
            this.btnPrimary.Margin = new Padding(0);
            this.btnPrimary.Name = "btnPrimary";
            this.btnPrimary.Padding = new Padding(8, 3, 8, 3);
            this.btnPrimary.Size = new Size(126, 33);
            this.btnPrimary.TabIndex = 2;
            this.btnPrimary.Text = "UPGRADE NOW";
            this.btnPrimary.UseVisualStyleBackColor = false;
            // 
            // LoadingBar
            // 
            this.LoadingBar.Image = ((Image)(resources.GetObject("LoadingBar.Image")));
            this.LoadingBar.Location = new Point(0, 416);
            this.LoadingBar.Name = "LoadingBar";
            this.LoadingBar.Size = new Size(661, 48);
            this.LoadingBar.SizeMode = PictureBoxSizeMode.StretchImage;
            this.LoadingBar.TabIndex = 3;
            this.LoadingBar.TabStop = false;
            this.LoadingBar.Visible = false;
            // 
            // frmSunset
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(661, 464);
            this.ControlBox = false;
            this.Controls.Add(this.btnSecondary);
            this.Controls.Add(this.btnPrimary);
            this.Controls.Add(this.webFrame);
            this.Controls.Add(this.LoadingBar);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmSunset";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Payments Desktop Upgrade";
            this.TopMost = true;
            ((ISupportInitialize)(this.LoadingBar)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
