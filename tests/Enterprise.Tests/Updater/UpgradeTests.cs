using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Resources;
using InstallSEDUpdateWnd;
using Xunit;

namespace Enterprise.Tests.Updater
{
    /// <summary>
    /// The updater's upgrade (frmMain.ProcessUpgrade) against the msiexec and user32 stand-ins in stubs/:
    /// the app is installed at 1.0.0.0 first, the package is downloaded from a file URL.
    /// </summary>
    [Collection("WinForms")]
    public class UpgradeTests
    {
        /// <summary>
        /// Resolves the localized message texts that the status box is checked against.
        /// </summary>
        private static readonly ResourceManager _messages = new ResourceManager("InstallSEDUpdateWnd.UpdateMessages", typeof(frmMain).Assembly);
        private readonly string _stubs;
        private readonly string _dist = Path.Combine(Path.GetTempPath(), "updater-tests");

        public UpgradeTests()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder to the first ancestor that contains stubs; if
            // none does, root becomes null and the call throws.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
            {
                root = Path.GetDirectoryName(root);
            }
            _stubs = Path.Combine(root, "stubs", "msiexec");
            Directory.CreateDirectory(_dist);
            // Putting the stubs folder first on PATH makes the updater's msiexec calls reach the
            // script there.
            Environment.SetEnvironmentVariable("PATH", _stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("USER32_WINDOWS", Path.Combine(_dist, "windows.txt"));
            // Clears any exit code a previous test left, so the install below does not inherit it.
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", null);
            Run(Path.Combine(_stubs, "msiexec"), "/i \"" + Package("installed.msi", "1.0.0.0", 0) + "\"");

            var settings = (ApplicationSettingsBase)typeof(frmMain).Assembly.GetType("InstallSEDUpdateWnd.Settings1").GetProperty("Default").GetValue(null);
            // The download URL is a file URI to the package path that Upgrade writes.
            settings["SEDDistributorURL"] = new Uri(Path.Combine(_dist, "FenrerixConnectDesktopDistributer.msi")).AbsoluteUri;
            settings["UIInteractionTimeInMilliSecs"] = 0L;
            settings["WhileLoopWaitInMilliSeconds"] = 100L;
            // 8000 ms leaves room over the 2 setup seconds a package gets by default.
            settings["WaitForInstallToFinishInMilliSeconds"] = 8000L;
            settings["WaitForSEDToCloseInMilliSeconds"] = 300;
        }

        [Fact]
        public void UpgradeInstallsTheDownloadedPackage()
        {
            string status = Upgrade("2.0.0.0", "0", false);

            // SEDVersion reads the installed version, which has moved on from 1.0.0.0.
            Assert.Equal("2.0.0.0", SEDUpgrade.SEDVersion);
            Assert.Contains(_messages.GetString("UpgradeFinished"), status);
        }

        [Theory]
        [InlineData("2.0.0.0", "1603", false, "ErrorMessage")]      // msiexec fails: its exit code stops the upgrade
        [InlineData("1.0.0.0", "0", false, "SEDInstalled")]         // installed, but the version did not change
        [InlineData("2.0.0.0", "0", true, "SEDHasNeverClosed")]     // the app stays open past WaitForSEDToClose
        public void UpgradeFails(string version, string msiExitCode, bool appRunning, string message)
        {
            string status = Upgrade(version, msiExitCode, appRunning);

            // A failed upgrade leaves the version from the constructor's install.
            Assert.Equal("1.0.0.0", SEDUpgrade.SEDVersion);
            Assert.Contains(_messages.GetString(message), status);
            Assert.Contains(_messages.GetString("UpgradeFailed"), status);
            Assert.DoesNotContain(_messages.GetString("UpgradeFinished"), status);
        }

        private string Upgrade(string version, string msiExitCode, bool appRunning)
        {
            Package("FenrerixConnectDesktopDistributer.msi", version);
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", msiExitCode);
            // With appRunning, a window entry for the current user is listed, so the updater sees
            // the app still open; an empty file lists no such window.
            File.WriteAllText(Path.Combine(_dist, "windows.txt"), appRunning ? "prop:SED2" + Environment.UserDomainName + Environment.UserName + "=42\n" : "");
            using (var form = new frmMain())
            {
                form.ProcessUpgrade();
                // Reads the status box before the using block disposes the form.
                return form.Controls["rtbStatus"].Text;
            }
        }

        /// <summary>Writes the stand-in package of the given version (stubs/msiexec/make-package) and returns its path.</summary>
        private string Package(string name, string version, int setupSeconds = 2)
        {
            string path = Path.Combine(_dist, name);
            // make-package writes the package to standard output, which is saved as the file; its
            // arguments are the updater assembly path, the version and the setup seconds.
            File.WriteAllText(path, Run(Path.Combine(_stubs, "make-package"), "\"" + typeof(frmMain).Assembly.Location + "\" " + version + " " + setupSeconds));
            return path;
        }

        private static string Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
