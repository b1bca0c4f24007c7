using CommonCL;
using System;
using System.Windows.Forms;

namespace SED1Sunset
{
    /// <summary>
    /// Starts the sunset wizard. Flags: --force shows it whatever the dates, --start also
    /// clicks its primary button once it is shown.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The process exit code, set by the wizard when it closes.
        /// </summary>
        public static int ExitCode { get; set; }

        /// <summary>
        /// Runs the wizard with a log beside the program (where the installer logs go too) and
        /// exits with <see cref="ExitCode"/>.
        /// </summary>
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmSunset(new EventLog(AppDomain.CurrentDomain.BaseDirectory, true)));
            return ExitCode;
        }
    }
}
