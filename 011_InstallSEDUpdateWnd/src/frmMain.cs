/*
 * Runs the whole upgrade from a small topmost window. Loading the form starts ProcessUpgrade on a
 * thread-pool task. That worker waits for the running desktop application to close, downloads the
 * distributor msi and installs it elevated, then watches the installer processes come and go. It
 * reports success if either recorded version changed, then relaunches the application. The worker
 * reaches controls only through the Invoke-marshalling helpers. The InstallInProgress flag it sets
 * lets the closing handler refuse user closes until the work ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Diagnostics;
using Installer;

namespace InstallSEDUpdateWnd
{
    /// <summary>
    /// The main form used for updating SED2
    /// </summary>
    public partial class frmMain : Form
    {
        /// <summary>
        /// The worker in ProcessUpgrade sets and clears this flag; Form1_FormClosing reads it on
        /// the UI thread.
        /// </summary>
        bool InstallInProgress = false;
        const string ApplicationName = "Fenrerix Connect Desktop Installer";

        /// <summary>
        /// Initializes a new instance of the <see cref="frmMain" /> class.
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            this.Text += " v" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
            lblTitle.Text = UpdateMessages.Title;
            SetProgressBar(false);
            GetTheUpgradeStarted();
        }

        private void GetTheUpgradeStarted()
        {
            // Disabled on the UI thread before the task starts; only the finally block of
            // ProcessUpgrade enables it again.
            btnClose.Enabled = false;
            // Load returns at once while ProcessUpgrade runs on the thread pool, which is why
            // every UI update inside it goes through Invoke.
            Task.Run(() =>
            {
                ProcessUpgrade();
            }).ContinueWith(t =>
            {
                // Runs only when the task faulted. ProcessUpgrade catches everything in its try
                // block, so this sees exceptions thrown from its finally block, such as from
                // logging or relaunching.
                Logger.Write("Upgrade task has exception");
                foreach (Exception exX in t.Exception.Flatten().InnerExceptions)
                {
                    Logger.Write(string.Format("{0}: {1}", exX.GetType().Name, exX.Message));
                }
                Logger.Write("Completed getting all the exceptions");
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        private delegate void UpdateCloseButtonDelegate(bool Enable);
        /// <summary>
        /// Called off the UI thread, it re-invokes itself through Invoke, which blocks the worker
        /// until the UI thread applies the change. On that second call InvokeRequired is false.
        /// </summary>
        private void EnableClosButton(bool ShouldWeEnable)
        {
            if (btnClose.InvokeRequired)
            {
                UpdateCloseButtonDelegate d = new UpdateCloseButtonDelegate(EnableClosButton);
                Invoke(d, new object[] { ShouldWeEnable });
                return;
            }
            btnClose.Enabled = ShouldWeEnable;
        }

        private delegate void SetProgressBarDelegate(bool Done);

        /// <summary>
        /// Uses the same marshalling pattern as EnableClosButton. False starts the indeterminate
        /// busy state, and true shows a full, static bar.
        /// </summary>
        private void SetProgressBar(bool Done)
        {
            if (pbStatus.InvokeRequired)
            {
                SetProgressBarDelegate d = new SetProgressBarDelegate(SetProgressBar);
                Invoke(d, new object[] { Done });
                return;
            }

            if (Done)
            {
                pbStatus.Value = 100;
                // Switching back to Blocks stops the marquee animation and lets the value of 100
                // show as a filled bar.
                pbStatus.Style = ProgressBarStyle.Blocks;
                pbStatus.Refresh();
            }
            else
            {
                pbStatus.Visible = true;

                pbStatus.Minimum = 1;
                pbStatus.Maximum = 100;
                pbStatus.Value = 10;

                pbStatus.Style = ProgressBarStyle.Marquee;
            }
        }

        /// <summary>
        /// UpdateStatusLabel - This method is always called from the background thread.
        ///								 We call this.Invoke to route calls to the UI thread
        /// </summary>
        /// <param name="Status">The status.</param>
        private delegate void UpdateStatusLabelDelegate(string Status);
        private void UpdateStatusLabel(string Status)
        {
            if (rtbStatus.InvokeRequired)
            {
                UpdateStatusLabelDelegate d = new UpdateStatusLabelDelegate(UpdateStatusLabel);
                Invoke(d, new object[] { Status });
                return;
            }
            rtbStatus.AppendText(Status + Environment.NewLine);
            rtbStatus.ScrollToCaret();
        }

        /// <summary>
        /// Processes the upgrade.
        /// </summary>
        public void ProcessUpgrade()
        {
            try
            {
                InstallInProgress = true;
                // Must come before any install step, because it records the versions that the
                // finally block compares against.
                SEDUpgrade.Init();
                EnableClosButton(false);

                Logger.Write("---------------------------------------------------");
                Logger.Write("Fenrerix Connect Desktop update has started");
                Logger.Write("Current AppDeploy version is " + SEDUpgrade.AppDeployVersion + " and current Fenrerix Connect Desktop version is " + SEDUpgrade.SEDVersion);

                Logger.Write("Check if Fenrerix Connect Desktop is still running....");

                UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.IsSEDRunning1);
                UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.IsSEDRunning2);
                if (SEDIsRunning)
                {
                    Logger.Write("Fenrerix Connect Desktop is still running. Waiting for it to complete operations ....");
                }

                Stopwatch timer = new Stopwatch();
                timer.Start();
                string sMessage = "";
                // Polls until the application's window disappears or the
                // WaitForSEDToCloseInMilliSeconds budget is used up. The limit is checked at the
                // top of each pass, after the previous sleep.
                while (SEDIsRunning)
                {
                    if(timer.ElapsedMilliseconds >= Settings1.Default.WaitForSEDToCloseInMilliSeconds)
                        break;

                    // Gives the minutes left, rounded. Example: a 300000 ms budget with 100000 ms
                    // elapsed gives 200000 / 60000 = 3.33, shown as 3 minutes. Values of 1 or
                    // less, including 0, use the singular.
                    double Remainder = Math.Abs(Math.Round((Settings1.Default.WaitForSEDToCloseInMilliSeconds - timer.Elapsed.TotalMilliseconds) / 1000.0 / 60.0));
                    if (Remainder > 1)
                    {
                        sMessage = InstallSEDUpdateWnd.UpdateMessages.SEDStillRunning + Remainder.ToString() + " minutes";
                    }
                    else
                    {
                        sMessage = InstallSEDUpdateWnd.UpdateMessages.SEDStillRunning + Remainder.ToString() + " minute";
                    }

                    Logger.Write(sMessage);

                    UpdateStatusLabel(sMessage);
                    // Sleeps for half the budget when the budget is under a minute, otherwise for
                    // a full minute. Example: a 40000 ms budget gets two 20000 ms sleeps before
                    // the limit check breaks the loop.
                    if (Settings1.Default.WaitForSEDToCloseInMilliSeconds < 60000)
                        System.Threading.Thread.Sleep(Settings1.Default.WaitForSEDToCloseInMilliSeconds / 2);
                    else
                        System.Threading.Thread.Sleep(60000);
                }
                timer.Stop();
                timer = null;

                // Checked again rather than trusting the loop, because the loop also ends on
                // timeout while the window still exists.
                if (!SEDIsRunning)
                {
                    Logger.Write("Fenrerix Connect Desktop has closed. Downloading the distributor package ....");
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.SEDIsClosed);
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.Downloading);

                    // Constructing the Downloader sets the static folder path that
                    // LaunchSEDDistributorMsi reads later.
                    Downloader downloader = new Downloader();

                    // These four steps run in this order, and any exception skips the rest and
                    // goes to the catch below.
                    GetSEDDistributorMsiPath(downloader);
                    // Processes with that name are ended before the msi runs, so any that
                    // WaitForInstallToFinish sees later started after this point.
                    KillAppDeploy();
                    LaunchSEDDistributorMsi();
                    WaitForInstallToFinish();
                }
                else
                {
                    Logger.Write("Fenrerix Connect Desktop did not close within the configured time, installation process could not begin.");
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.SEDHasNeverClosed);
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged and summarized here; the finally block still decides
                // success from the version comparison.
                Logger.Write(ex.ToString());
                UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.ErrorMessage);
            }
            finally
            {
                InstallInProgress = false;
                EnableClosButton(true);
                SetProgressBar(true);
                // Success means at least one version differs from its snapshot, whether or not an
                // exception was caught. A timeout while waiting for the application to close
                // installs nothing and so ends here as failed.
                if (!SEDUpgrade.AppDeployWasUpgraded && !SEDUpgrade.SEDWasUpgraded)
                {
                    Logger.Write("ERROR: Update failed, neither AppDeploy nor Fenrerix Connect Desktop version have changed ");
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.UpgradeFailed);
                }
                else
                {
                    Logger.Write("Upgrade completed successfully. New AppDeploy version is " + SEDUpgrade.AppDeployVersion + " and new Fenrerix Connect Desktop version is " + SEDUpgrade.SEDVersion);
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.UpgradeFinished);
                }

                // Always attempted, even after errors; LaunchSED skips the launch while the
                // application is still running.
                LaunchSED();
            }
        }

        private void KillAppDeploy()
        {
            Logger.Write("Is appdeploy running?");

            var processes = Process.GetProcessesByName("TordalorAppDeploy");
            if (processes.Any())
            {
                Logger.Write($"Found {processes.Count()} appdeploy. Try to kill all appdeploy");
                // Kill requests termination and does not wait for the process to exit. An
                // exception from it propagates to ProcessUpgrade.
                processes.ToList().ForEach(process =>
                {
                    process.Kill();
                });

            }
        }

        /// <summary>
        /// Follows the installer after msiexec returns by watching two process names. It stops when
        /// the deployment tool has appeared and then gone, or when
        /// WaitForInstallToFinishInMilliSeconds passes.
        /// </summary>
        private void WaitForInstallToFinish()
        {
            Stopwatch timer = new Stopwatch();
            timer.Start();
            Process[] allProcesses;
            // Each flag has three states: null means never seen, true means seen running, and
            // false means seen and then gone. Only null can move to true, so each start and each
            // finish is reported once.
            bool? bootstrapperProcessRunning = null;
            bool? appDeployProcessRunning = null;

            while (timer.ElapsedMilliseconds < Settings1.Default.WaitForInstallToFinishInMilliSeconds)
            {
                allProcesses = Process.GetProcessesByName("CytaNixDesktopBootstrapper");

                if (!bootstrapperProcessRunning.HasValue && allProcesses.Any())
                {
                    bootstrapperProcessRunning = true;
                    Logger.Write("Bootstrapper started");
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.BootstrapperStarted);
                }

                if (bootstrapperProcessRunning.HasValue &&
                    bootstrapperProcessRunning.Value &&
                    !allProcesses.Any())
                {
                    bootstrapperProcessRunning = false;
                    Logger.Write("Bootstrapper finished");
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.BoostrapperFinished);
                }

                allProcesses = Process.GetProcessesByName("TordalorAppDeploy");
                if (!appDeployProcessRunning.HasValue && allProcesses.Any())
                {
                    appDeployProcessRunning = true;
                    Logger.Write("AppDeploy started");
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.SEDInstalling);
                }

                // Only the deployment tool's exit ends the wait early; if that tool never appears,
                // the loop runs until the full timeout.
                if (appDeployProcessRunning.HasValue &&
                    appDeployProcessRunning.Value &&
                    !allProcesses.Any())
                {
                    appDeployProcessRunning = false;
                    Logger.Write("AppDeploy finished");
                    UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.SEDInstalled);

                    break;
                }
                System.Threading.Thread.Sleep((int)Settings1.Default.WhileLoopWaitInMilliSeconds);
            }
            timer.Stop();
        }

        private void LaunchSEDDistributorMsi()
        {
            UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.PerformUpgrade);

            Logger.Write("Launching Fenrerix Connect Desktop Distributor....");
            ExecuteCL exeCL = new ExecuteCL();
            // Runs msiexec /i on the quoted msi path, elevated, and waits for it. The path is
            // rebuilt from the static folder, so it must use the same file name as the Downloader
            // constructor. The quotes keep spaces in the folder path from splitting the argument.
            int nExitCode = exeCL.Execute("msiexec", "/i " + AddQuotes(System.IO.Path.Combine(Downloader._sDownloadTempFolderPath, "FenrerixConnectDesktopDistributer.msi")), true, true);
            Logger.Write("Launched Fenrerix Connect Desktop Distributor........");

            // A non-zero exit code aborts the upgrade through the catch in ProcessUpgrade, while a
            // wait that timed out returns 0 and passes this check.
            if (nExitCode != 0)
            {
                Logger.Write("Distributor msi had error. msiexec Exit Code : " + nExitCode);
                throw new Exception("There was an error while running distributor msi");
            }
            else
                Logger.Write("Fenrerix Connect Desktop Distributor msi ran without issues");
        }

        private string AddQuotes(string v)
        {
            return "\"" + v + "\"";
        }

        /// <summary>
        /// Runs a blocking download between two pauses of UIInteractionTimeInMilliSecs. The URL
        /// comes from the SEDDistributorURL setting, and any Download failure propagates to
        /// ProcessUpgrade.
        /// </summary>
        private void GetSEDDistributorMsiPath(Downloader downloader)
        {
            // Gives some time for the user to see the progress bar in action.
            System.Threading.Thread.Sleep((int)Settings1.Default.UIInteractionTimeInMilliSecs);

            downloader.Download(Settings1.Default.SEDDistributorURL);

            // Gives some time for the user to see the progress bar in action.
            System.Threading.Thread.Sleep((int)Settings1.Default.UIInteractionTimeInMilliSecs);
        }

        /// <summary>
        /// Recomputed on every read by enumerating all top-level windows, so each loop pass sees
        /// the current state.
        /// </summary>
        private bool SEDIsRunning
        {
            get
            {
                // Reset first, because WindowEnumProc only ever sets this field, and a stale value
                // would report a closed application as running.
                _hwndSED = IntPtr.Zero;
                Win32.EnumWindows(WindowEnumProc, 0);
                return (_hwndSED != IntPtr.Zero);
            }
        }

        private string _SED2WindowsTag;
        /// <summary>
        /// Built once and then cached. Example: domain DOMAIN and user name user give
        /// SED2DOMAINuser, so only a window property tagged for the same signed-in account matches.
        /// </summary>
        private string SED2WindowsTag
        {
            get
            {
                if (string.IsNullOrEmpty(_SED2WindowsTag))
                    _SED2WindowsTag = "SED2" + Environment.UserDomainName + Environment.UserName;

                return _SED2WindowsTag;
            }
        }

        private IntPtr _hwndSED = IntPtr.Zero;
        /// <summary>
        /// EnumWindows callback that asks each window for the tagged property and keeps the first
        /// non-zero value; SEDIsRunning only tests that value against zero.
        /// </summary>
        private int WindowEnumProc(IntPtr hWnd, int lParam)
        {
            IntPtr intPtr = Win32.GetProp(hWnd, SED2WindowsTag);
            if (intPtr.ToInt32() != 0)
            {
                // SED 2 registers a unique property value for storing it's window handle
                _hwndSED = intPtr;
                return 0;  // found it, so stop enumeration
            }
            return 1;   // keep enumerating
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                Logger.Write("Cause of upgrade window closing was : " + e.CloseReason);
                // Blocks only user-initiated closes, and only while the worker runs;
                // Application.Exit from btnClose_Click reports ApplicationExitCall and is not
                // stopped.
                if (e.CloseReason == CloseReason.UserClosing && InstallInProgress)
                {
                    MessageBox.Show("Fenrerix Connect Desktop upgrade is in progress. Please wait.",
                                    ApplicationName,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk,
                                    MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly);

                    Logger.Write("User attempted to close the upgrade window before it finished.");
                    e.Cancel = true;
                }
            }
            catch (Exception exp)
            {
                // A failure here is only logged, and the close goes ahead uncancelled.
                Logger.Write(exp.ToString());
            }
        }

        /// <summary>
        /// Returns true only after the shortcut was handed to ExecuteCL; a still-running
        /// application or a missing shortcut returns false.
        /// </summary>
        private bool LaunchSED()
        {
            bool SEDLaunched = false;
            if (!SEDIsRunning)
            {
                UpdateStatusLabel(InstallSEDUpdateWnd.UpdateMessages.SEDWillRestart);
                string sLauncherPath = "";
                if (sLauncherPath == "")
                {
                    // Looks for the shortcut in the all-users Start Menu Programs folder, under
                    // the vendor subfolder.
                    string sShortCut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs\\Sage Payment Solutions\\Fenrerix Connect Desktop.lnk");
                    if (File.Exists(sShortCut))
                    {
                        Logger.Write("Fenrerix Connect Desktop shortcut is found. Executing it");
                        sLauncherPath = sShortCut;
                    }
                }

                if (sLauncherPath == "")
                {
                    Logger.Write("Could not retrieve Fenrerix Connect Desktop shortcut path");
                }
                else if (File.Exists(sLauncherPath))
                {
                    ExecuteCL exeCL = new ExecuteCL();
                    Logger.Write("Launching Fenrerix Connect Desktop ...");
                    // Starts the shortcut without waiting and without elevation, so this call
                    // returns as soon as the process starts.
                    exeCL.Execute(sLauncherPath, "", false, false);
                    Logger.Write("Launched Fenrerix Connect Desktop");
                    SEDLaunched = true;
                }
                else
                {
                    Logger.Write("File " + sLauncherPath + " is missing");
                }
            }
            else
            {
                Logger.Write("Install window is closing. Fenrerix Connect Desktop is still running and will not be launched");
            }

            return SEDLaunched;
        }

        /// <summary>
        /// Exits the whole application. The button is disabled during the upgrade, so this normally
        /// runs only after the finally block of ProcessUpgrade.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
    }
}
