using System;
using System.Windows.Forms;

namespace FentaNix
{
    /// <summary>
    /// The helper program of one data extension, started by the publisher (PublisherCL).
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Runs the hidden main form, which reads the five arguments the publisher passes: module id,
        /// access token, data extension id, link endpoint name and tracing.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
}
