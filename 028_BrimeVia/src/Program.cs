/*
 * Entry point: forces TLS 1.2, configures Windows Forms rendering, chooses the UI culture from the
 * current culture, then runs the main form.
 */
using System;
using System.Globalization;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using BrimeVia;
using UninstallSED1;

namespace BrimeVia
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // Setting SecurityProtocolType 
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(MapCulture(Thread.CurrentThread.CurrentCulture.Name));
            Application.Run(new frmMain());
        }

        private static string MapCulture(string name)
        {
            // The language is the text before the first hyphen, so es-MX becomes es-PR, fr-FR
            // becomes fr-CA, and any other name, such as en-US, is returned unchanged.
            string basename = name.Split(new[] { "-" }, StringSplitOptions.None)[0];
            if (basename.ToLower() == "es")
            {
                name = "es-PR";
            }
            else if (basename.ToLower() == "fr")
            {
                name = "fr-CA";
            }
            return name;
        }
    }
}
