/*
 * Shows a diagnostics window that connects to a payment terminal over serial through an FPE COM
 * object. It checks the terminal's connection, FPE, OS, forms and kernel versions against minimums
 * in app settings, gives each a verified, warning or not-available icon, and appends problems to a
 * details box. ShowForm runs one instance on its own background thread with its own message loop,
 * and Load runs Connect on the thread pool. On TERMINAL_CONNECTED a one-shot timer runs a probe,
 * then the kernel check, then the forms check on the UI thread; each step schedules the next
 * through _timedMethodToExecute.
 */
using EquinoxL5300EMV.API.Models;
using System;
using System.Drawing;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace EquinoxL5300EMV.API
{
    public partial class frmSettings : Form
    {
        /// <summary>
        /// Static, so every instance shares one COM object, and each constructor replaces it with a
        /// new one.
        /// </summary>
        static FPEINTERFACELib.CoFPESO _fpe;
        /// <summary>
        /// Tells the next timer tick which step to run; setting it again before the tick replaces
        /// the pending step.
        /// </summary>
        TerminalService.TimedMethod _timedMethodToExecute;
        /// <summary>
        /// The single live instance; ShowForm, CloseForm and the off-thread Dispose path all reach
        /// the form through this field.
        /// </summary>
        private static frmSettings _form = null;
        private TerminalService _terminalService = null;
        /// <summary>
        /// Created lazily by the first extended-version event and overwritten field by field on
        /// each later one.
        /// </summary>
        TerminalInfo _terminalInfo = null;

        public frmSettings()
        {
            InitializeComponent();
            // The COM object is created before EventsSubscribe so that there is an object to
            // attach the handlers to.
            _fpe = new FPEINTERFACELib.CoFPESO();
            _terminalService = new TerminalService();
            this.EventsSubscribe();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // When disposal is requested from another thread, base disposal is marshalled onto the
            // thread that owns _form, and the rest of this call is skipped.
            if (this.InvokeRequired)
            {
                _form.Invoke(new Action(() => base.Dispose(disposing)));
                return;
            }
            base.Dispose(disposing);
        }

        public static void ShowForm()
        {
            // An existing window is disposed before a new one is made, so at most one instance is
            // tracked at a time.
            if (_form != null)
            {
                _form.Dispose();
                _form = null;
            }

            // Each window gets its own thread running Application.Run, so it has a message loop
            // that does not depend on the caller's thread.
            Thread thread = new Thread(() =>
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                _form = new frmSettings();
                Application.Run(_form);
            });
            // As a background thread, it will not keep the process alive once the foreground
            // threads have ended.
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
        }

        public static void CloseForm()
        {
            // Does nothing if no window was shown or it is already disposed; otherwise Close runs
            // on the window's own thread.
            if (_form != null && !_form.IsDisposed)
            {
                if (_form.InvokeRequired)
                {
                    _form.Invoke(new Action(() => _form.Close()));
                }
                else
                {
                    _form.Close();
                }
            }
        }

        private async void frmSettings_Load(object sender, EventArgs e)
        {
            try
            {
                // Connect blocks on service and serial calls, so it runs on the thread pool; after
                // the await, execution is back on the UI thread, which is why the catch can set
                // icons directly.
                await Task.Run(() => Connect());
            }
            catch (Exception ex)
            {
                // Catches the exceptions Connect throws when the serial service is missing or not
                // running.
                WriteErrDetails(ex.Message);
                IconsNoConnection();
            }
        }

        /// <summary>
        /// Handles the event when event fires - TERMINAL_CONNECTED etc.
        /// </summary>
        /// <param name="eTerminalConnectionStatus"></param>
        private void _fpe_ReceivedTerminalConnectionStatusEvent(FPEINTERFACELib.tagTERMINALCONNECTIONSTATUS eTerminalConnectionStatus)
        {
            switch (eTerminalConnectionStatus)
            {
                // A connection clears earlier errors and starts the timed chain; the other
                // statuses change nothing here.
                case FPEINTERFACELib.tagTERMINALCONNECTIONSTATUS.TERMINAL_CONNECTED:
                    this.Invoke(new Action(() => txtDetails.Clear()));
                    this.Invoke(new Action(() => txtDetails.Text = "No errors"));
                    this.Invoke(new Action(() => this.DelayedConnect()));
                    break;
                case FPEINTERFACELib.tagTERMINALCONNECTIONSTATUS.TERMINAL_CONNECTING:
                case FPEINTERFACELib.tagTERMINALCONNECTIONSTATUS.TERMINAL_UNABLETOCONNECT:
                default:
                    break;
            }
        }

        private void _fpe_ReceivedExtendedVersionInformationEvent(string strFpeMajorVer, string strFpeMinorVer, string strOSBOOTVersion, string strPackingListVer, string strSerialNumber)
        {
            if (_terminalInfo == null)
                _terminalInfo = new TerminalInfo();
            _terminalInfo.FPEMajorVersion = strFpeMajorVer;
            _terminalInfo.FPEMinorVersion = strFpeMinorVer;
            _terminalInfo.OSBootVersion = strOSBOOTVersion;
            _terminalInfo.PackingListVer = strPackingListVer;
            _terminalInfo.SerialNumber = strSerialNumber;

            // Shows the version as major.minor, for example "3" and "3" give "3.3".
            this.Invoke(new Action(() => txtFPEVer.Text = $"{strFpeMajorVer}.{strFpeMinorVer}"));  // ex: 3.3 

            string[] sOSBOOTVersionParts = strOSBOOTVersion.Split('-');
            // The OS value is the fourth of exactly five dash-separated parts; for example,
            // "a-b-c-20190501-e" gives "20190501", which is then compared with
            // MIN_TERMINAL_OS_VER_DATE.
            if (sOSBOOTVersionParts.Length == 5) // if we know the parts of the string is as expected, can parse info easily
            {
                this.Invoke(new Action(() => txtOSVer.Text = sOSBOOTVersionParts[3]));
                VerifyNumericVersion("MIN_TERMINAL_OS_VER_DATE", sOSBOOTVersionParts[3], pbOSV);
            }
            else
            {
                this.Invoke(new Action(() => pbOSV.Image = imageList.Images["warning.gif"]));
                WriteErrDetails(Properties.Resources.textUnableToValidateOSDataCorrupt + ": " + strOSBOOTVersion);
            }

            // The minor version is checked only when the major version meets the minimum and
            // equals it. Example: with minimums 3 and 3, terminal 3.1 fails on its minor of 1,
            // while terminal 4.0 passes without a minor check. Both checks write to the same icon.
            if(VerifyNumericVersion("MIN_TERMINAL_FPE_MAJOR_VER", strFpeMajorVer, pbFPEVer) )
            {
                var iExistingMajor = ConfigHelper.ReadAppSetting("MIN_TERMINAL_FPE_MAJOR_VER").ToNumeric();
                if (iExistingMajor == strFpeMajorVer.ToNumeric())
                {
                    VerifyNumericVersion("MIN_TERMINAL_FPE_MINOR_VER", strFpeMinorVer, pbFPEVer);
                }
            }
        }

        private void Connect()
        {
            // Both failures below reach the catch in frmSettings_Load, which shows the message and
            // sets the no-connection icons.
            ServiceController controller = new ServiceController("Hypercom Serial Server");
            if (controller == null)
            {
                throw new Exception("Hypercom Serial Server is not installed");
            }

            if (controller.Status != ServiceControllerStatus.Running)
            {
                throw new Exception("Hypercom Serial Server is not running");
            }

            // A TerminalConnectionStatus of 0 is treated as not connected: the port is opened only
            // then, and if the status is still 0 afterwards the failure is reported.
            _fpe.UseSerialCommunication();
            if (_fpe.TerminalConnectionStatus == 0)
                _fpe.OpenSerialPort();

            if (_fpe.TerminalConnectionStatus == 0)
            {
                WriteErrDetails(Properties.Resources.textUnableToCommunicate + " " + _fpe.serialPort);
                // Connect runs on the thread pool, so the icon change goes through Invoke;
                // WriteErrDetails does its own marshalling.
                this.Invoke(new Action(() => IconsNoConnection()));
            }
        }

        private bool VerifyFormsVer()
        {
            bool bHasError = false; // assume its all gonna good
            string sTerminalFormsVer = "";

            try
            {
                // If the read fails, the forms version stays empty, so the field is blanked and
                // the numeric check is skipped.
                sTerminalFormsVer = FPEHelper.GetTagOrVar(ref _fpe, "DTS_YYYYMMDD");
            }
            catch (Exception ex)
            {
                bHasError = true;
                WriteErrDetails(Properties.Resources.textUnableToGetFormsVersion + " :\"HYPERCOM Serial Server\"" + ex.Message);
            }

            // always show who ever pumps these in
            this.Invoke(new Action(() => txtFormsVer.Text = sTerminalFormsVer));
            // VerifyNumericVersion sets pbFormsVer itself, but its result is not used here.
            if(sTerminalFormsVer != "") // got something.. verify what we got
            {
                try
                {
                    VerifyNumericVersion("MIN_TERMINAL_FORMS_VER_DATE", sTerminalFormsVer, pbFormsVer);
                }
                catch(Exception ex)
                {
                    bHasError = true;
                    WriteErrDetails("Validation could not complete. " + ex.Message);
                }
            }
            // The final icon comes from bHasError alone, which records only the read failure and
            // any exception thrown while validating.
            if (bHasError)
                pbFormsVer.Image = imageList.Images["warning.gif"];
            else
                pbFormsVer.Image = imageList.Images["Verified.png"];

            return !bHasError;
        }

        private bool VerifyKernelVer()
        {
            bool bHasError = false;
            string sKernelVersionInConfig = "";
            decimal dMinKernerVerConfig = 0.0M;

            try
            {
                // READ MIN VER FROM CONFIG FILE
                sKernelVersionInConfig = ConfigHelper.ReadAppSetting("MIN_TERMINAL_KERNEL_VER");
                if (sKernelVersionInConfig == "")
                {
                    WriteErrDetails(Properties.Resources.textUnableToValidateNoMinKernelVerFound);
                    bHasError = true;
                }
                else
                {
                    // The minimum has its dots removed before conversion, so "5.1.0" becomes 510.
                    // If the minimum is blank or not numeric, it stays 0 and the terminal is still
                    // queried so that its version is displayed.
                    if (sKernelVersionInConfig.IsNumeric())  // try to make sure its a number in the format kernal ver
                        dMinKernerVerConfig = sKernelVersionInConfig.Replace(".", "").ToNumeric();
                    else
                    {
                        WriteErrDetails(Properties.Resources.textUnableToValidateInvalidMinKernerVerFormat);
                        bHasError = true;
                    }
                }
                // TERMINAL
                try
                {
                    string sResponse7257 = FPEHelper.ExecuteAndWaitForOneString(ref _fpe, "v\\GV\\VNEMVL2LibVersion", 10);
                    if(sResponse7257 != "")
                    {
                        // The response is split on '_'. Part 2, without its dots, is the number
                        // compared with the minimum, and the first character of part 3 is the
                        // suffix. A response with fewer than four parts throws, and the inner
                        // catch reports it.
                        string[] sKernelVerParts = sResponse7257.Split('_');
                        sKernelVerParts[2]=sKernelVerParts[2].Replace(".", ""); // "51006a00"
                        this.Invoke(new Action(() => txtKernelVer.Text = $"{ sKernelVerParts[2] }{sKernelVerParts[3][0]}")); // "51006a00"+"7"

                        var dTerminalKernelVer = sKernelVerParts[2].ToNumeric();
                        // Equal versions are decided by the suffix; otherwise a terminal version
                        // below the minimum is an error, and a higher one passes.
                        if(dMinKernerVerConfig == dTerminalKernelVer) // version level is same as app config
                        {
                            // Are we at the right suffix
                            var sMinKerVerSuffix = ConfigHelper.ReadAppSetting("MIN_TERMINAL_KERNEL_VER_SUFFIX");
                            if (sMinKerVerSuffix != "")
                            {
                                // The suffix setting must be a single character, because it is
                                // compared with only one terminal character.
                                if(sMinKerVerSuffix.Length > 1)
                                {
                                    WriteErrDetails(Properties.Resources.textUnableToValidateInvalidSuffixFormat);
                                    bHasError= true;
                                }
                                else
                                {
                                    // Characters are compared by code value. Example: minimum
                                    // suffix '7' against terminal part 3 "6x" gives '7' > '6', so
                                    // the check fails.
                                    if(sMinKerVerSuffix[0] > sKernelVerParts[3][0])
                                    {
                                        WriteErrDetails(string.Format(Properties.Resources.textUnableToValidateMinVerSuffixBelowRequired, sKernelVerParts[2] + "_" + sKernelVerParts[3], sKernelVersionInConfig + "_" + sMinKerVerSuffix));
                                        bHasError= true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (dMinKernerVerConfig > dTerminalKernelVer)// is the terminal less than the app requires?
                            {
                                WriteErrDetails(string.Format(Properties.Resources.textUnableToValidateMinVerBelowRequired, sKernelVerParts[2], sKernelVersionInConfig));
                                bHasError = true;
                            }
                        }
                    }
                    else
                    {
                        WriteErrDetails(Properties.Resources.textUnableToGetKernelVerFromTerminal);
                        bHasError = true;
                    }
                }
                catch
                {
                    WriteErrDetails(Properties.Resources.textUnableToCommunicateRestartService);
                    bHasError = true;
                }
            }
            catch (Exception ex)
            {
                WriteErrDetails(Properties.Resources.textUnableToValidateKernelException + ex.Message);
                bHasError = true;
            }
            // This runs from a timer tick on the UI thread, so the icon is set directly.
            if (bHasError)
                pbKernelVer.Image = imageList.Images["warning.gif"];
            else
                pbKernelVer.Image = imageList.Images["Verified.png"];

            return !bHasError;
        }

        private bool VerifyNumericVersion(string sMinRequiredVersionSETTING_KEY, string sActualTerminalVersion, PictureBox pbIcon = null)
        {
            bool bHasError = false;
            // The setting is read by the key the caller passes, so this one check serves OS, FPE
            // and forms versions.
            string sMinOSVersionConfig = ConfigHelper.ReadAppSetting(sMinRequiredVersionSETTING_KEY);

            if (sMinOSVersionConfig == "")
            {
                WriteErrDetails(string.Format(Properties.Resources.textUnableToValidateBlankKeyValue, sMinRequiredVersionSETTING_KEY));
                bHasError = true;
            }
            // A blank setting fails the numeric test as well, so it is reported twice.
            if (sMinOSVersionConfig.IsNumeric())
            {
                Decimal dMinOSVersionConfig = sMinOSVersionConfig.ToNumeric();

                //verify user supplied OS ver
                if (sActualTerminalVersion == "")
                {
                    WriteErrDetails(string.Format(Properties.Resources.textUnableToValidateBlankTerminalVer,  sMinRequiredVersionSETTING_KEY));
                    bHasError = true;
                }
                else
                {
                    // verify actual OS ver
                    if (sActualTerminalVersion.IsNumeric())
                    {
                        Decimal dActualTerminalVer = sActualTerminalVersion.ToNumeric();
                        // Compares numerically, for example a minimum of 20200101 and a terminal
                        // value of 20190501 gives an error, and equal values pass.
                        if (dActualTerminalVer < dMinOSVersionConfig)
                        {
                            WriteErrDetails(string.Format(Properties.Resources.textUnableToValidateKeyVersionBelowRequired, sMinRequiredVersionSETTING_KEY, sActualTerminalVersion, sMinOSVersionConfig));
                            bHasError = true;
                        }
                    }
                    else
                    {
                        WriteErrDetails(string.Format(Properties.Resources.textUnableToValidateKeyValueMustBeNumeric, sMinRequiredVersionSETTING_KEY));
                        bHasError = true;
                    }
                }
            }
            else
            {
                WriteErrDetails(string.Format(Properties.Resources.textUnableToValidateKeyMinOSVersionMustBeNumeric, sMinRequiredVersionSETTING_KEY));
                bHasError = true;
            }

            // The icon is optional so callers that only need the result can skip the icon update.
            // The icon is written through Invoke, so this may also run off the UI thread when an
            // icon is passed.
            if (pbIcon != null)
            {
                if (bHasError)
                    this.Invoke(new Action(() => pbIcon.Image = imageList.Images["warning.gif"]));
                else
                    this.Invoke(new Action(() => pbIcon.Image = imageList.Images["Verified.png"]));
            }
            return !bHasError;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            frmSettings.CloseForm();
        }

        /// <summary>
        /// Thread Safe Use to Append Text To Detail Text Box.
        /// </summary>
        /// <param name="sText"></param>
        private void WriteErrDetails(string sText)
        {
            // Appends one line and moves the caret to the start, so the box scrolls back to its
            // first line after each write.
            if (this.InvokeRequired)
            {
                // if called from another thread, execute it on the UI thread
                this.Invoke(new Action(() => txtDetails.AppendText($"{sText}\r\n")));
                // Off the UI thread, each step is its own Invoke call.
                this.Invoke(new Action(() => txtDetails.SelectionStart = 0));
                this.Invoke(new Action(() => txtDetails.ScrollToCaret()));
            }
            else
            {
                if (!txtDetails.IsDisposed)
                {
                    // Avoid additional risks as execution is already in the UI thread
                    txtDetails.AppendText($"{sText}\r\n");
                    txtDetails.SelectionStart = 0;
                    txtDetails.ScrollToCaret();

                }
            }
        }

        private void frmSettings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Pairs with EventsSubscribe in the constructor, so a closed form no longer receives
            // handler calls.
            this.EventsUnsubscribe();
        }

        private void timerTerminalConnect_Tick(object sender, EventArgs e)
        {
            // Stopping first makes each scheduled step run once; a step that schedules another
            // restarts the timer.
            delayedTimer.Stop();
            switch (_timedMethodToExecute)
            {
                case TerminalService.TimedMethod.SettingsConnect:
                    try
                    {
                        // The reply is not used; a successful round trip is what marks the
                        // connection as established, and an exception marks it as not responding.
                        string sTerminalMVY = FPEHelper.ExecuteAndWaitForOneString(ref _fpe, "F\\MVY", 10);
                        pbConn.Image = imageList.Images["Verified.png"];
                        this.Invoke(new Action(() => txtConnStatus.Text = Properties.Resources.textEstablished));
                        this.DelayedVerifyKernel();
                    }
                    catch (Exception ex)
                    {
                        WriteErrDetails(Properties.Resources.textTerminalConnectedButNotResponding + "\r\n" + ex.Message);
                        this.IconsNoConnection();
                    }
                    break;
                case TerminalService.TimedMethod.SettingsVerifyKernelVer:
                    VerifyKernelVer();
                    // The forms check is scheduled only after the kernel check has finished,
                    // whatever its result.
                    DelayedVerifyForms();
                    break;
                case TerminalService.TimedMethod.SettingsVerifyFormsVer:
                    VerifyFormsVer();
                    break;
            }
        }

        /// <summary>
        /// Connection gets a warning, and every version icon gets not-available, because none of
        /// them could be checked.
        /// </summary>
        private void IconsNoConnection()
        {
            this.pbConn.Image = imageList.Images["warning.gif"];
            this.pbFPEVer.Image = imageList.Images["na.png"];
            this.pbFormsVer.Image = imageList.Images["na.png"];
            this.pbOSV.Image = imageList.Images["na.png"];
            this.pbKernelVer.Image = imageList.Images["na.png"];
        }
        private void DelayedConnect()
        {
            _timedMethodToExecute = TerminalService.TimedMethod.SettingsConnect;
            // A 100 ms delay lets the calling event handler return before the step runs on the UI
            // thread.
            this.delayedTimer.Interval = 100;
            this.delayedTimer.Start();
        }

        /// <summary>
        /// Starts a timer to call method after delay. Used to allow events to not timeout if method is
        /// a long running task.
        /// </summary>
        private void DelayedVerifyKernel()
        {
            _timedMethodToExecute = TerminalService.TimedMethod.SettingsVerifyKernelVer;
            this.delayedTimer.Interval = 100;
            this.delayedTimer.Start();
        }

        private void DelayedVerifyForms()
        {
            _timedMethodToExecute = TerminalService.TimedMethod.SettingsVerifyFormsVer;
            this.delayedTimer.Interval = 100;
            this.delayedTimer.Start();
        }

        private void btnCopyALL_Click(object sender, EventArgs e)
        {
            // Copies the whole details text to the clipboard, not only the current selection.
            txtDetails.SelectAll();
            txtDetails.Copy();
        }
        private void toolTip_Draw(object sender, DrawToolTipEventArgs e)
        {
            // The tooltip is owner-drawn, so background, border and text all have to be drawn
            // here, or nothing appears; the background uses the tooltip's BackColor.
            e.DrawBackground();
            e.DrawBorder();
            e.DrawText();
        }
    }
}
