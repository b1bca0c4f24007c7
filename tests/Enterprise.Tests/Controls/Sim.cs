/*
 * Provides card and check device plug-ins whose results are fixed or set in code. WizardStepTests
 * copies this assembly into a devices folder so that the device pages find these two classes. The
 * file also holds the Ui helpers every WinForms test uses. Ui.Host loads a control in a visible
 * form with fresh global settings, Find locates child controls by name, and SetExpiry picks an
 * expiry relative to today.
 */
using System.Linq;
using System.Windows.Forms;
using CommonCL;
using CreditCardCtrlCL;
using VirtualCheckCtrlCL;

namespace Enterprise.Tests.Controls
{
    /// <summary>
    /// A card device plug-in for the tests: it hands back the card its properties hold and
    /// remembers what it was given.
    /// </summary>
    public class SimCardDevice : ICreditCardDevice
    {
        /// <summary>
        /// CaptureData returns this value; the default 0 is what the swipe test relies on.
        /// </summary>
        public int Result { get; set; }
        /// <summary>
        /// Keeps the argument string from the last BeforeCaptureData call, so a test can check what
        /// the control sent.
        /// </summary>
        public string BeforeArgs { get; private set; }
        /// <summary>
        /// The swipe test expects this "9" to be copied into the payment's ExternalDevice.DeviceID.
        /// </summary>
        public string DeviceID { get; set; } = "9";
        /// <summary>
        /// The device page test expects this name in the card device list.
        /// </summary>
        public string DeviceName { get; set; } = "Simulated card reader";
        public string Data { get; set; }
        public string ExpirationDate { get; set; }
        public string CardNumber { get; set; }
        public string CardholderName { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Accepts a log and throws it away.
        /// </summary>
        public IEventLog EventLog { set { } }
        public object TerminalResponse { get { return null; } }
        public string TerminalDLLPath { get; set; }
        public int BeforeCaptureData(string args) { BeforeArgs = args; return 0; }
        public int CaptureData(string args) { return Result; }
        public int AfterCaptureData(ref string args) { return 0; }
        public int Cancel() { return 0; }
        public int Connect() { return 0; }
        public int Disconnect() { return 0; }
        public int TerminalOperation(string reqXml, out string respXml) { respXml = null; return 0; }
        public int TerminalVoid(string reqXml, out string respXml) { respXml = null; return 0; }
        public int TerminalCapture(string reqXml, out string respXml) { respXml = null; return 0; }
    }

    /// <summary>
    /// A check scanner plug-in for the tests.
    /// </summary>
    public class SimCheckDevice : IVirtualCheckDevice
    {
        public int BeforeCaptureData(string args) { return 0; }
        public int CaptureData(string args) { return 0; }
        public int AfterCaptureData(ref string args) { return 0; }
        public string DeviceID { get { return "8"; } }
        /// <summary>
        /// The device page test expects this name as the first entry in the check device list.
        /// </summary>
        public string DeviceName { get { return "Simulated check scanner"; } }
        public string Data { get { return ""; } }
        public string RoutingNumber { get { return "011000015"; } }
        public string AccountNumber { get { return "12345678"; } }
        public string Message { get { return ""; } }
        public string LogData { get { return ""; } }
        public bool EnableLogging { set { } }
    }

    static class Ui
    {
        /// <summary>
        /// Shows <paramref name="control"/> in a new form so that it loads; fresh settings.
        /// </summary>
        public static Form Host(Control control)
        {
            // Each hosted control starts from new default settings, so one test's settings never
            // reach the next.
            GlobalVariables._settings = new Settings();
            Form form = new Form { Width = 700, Height = 550 };
            form.Controls.Add(control);
            // Show creates the window handles and raises Load. DoEvents then clears the message
            // queue, so load-time setup has run before the test touches any field.
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches all nested controls. First throws if nothing has that name.
            return (T)parent.Controls.Find(name, true).First();
        }

        /// <summary>
        /// Picks the month <paramref name="monthsFromNow"/> away in the MM and YY lists.
        /// </summary>
        public static string SetExpiry(Control ctrl, int monthsFromNow)
        {
            // Uses the local clock, so the month and year picked depend on when the test runs; -1
            // in January moves back into the previous year.
            System.DateTime date = System.DateTime.Now.AddMonths(monthsFromNow);
            ComboBox month = Find<ComboBox>(ctrl, "ddlMonth");
            ComboBox year = Find<ComboBox>(ctrl, "ddlYear");
            string yy = date.ToString("yy");
            // A past year may be missing from the year list. Inserting it at the top lets
            // SelectedItem pick it; the month list is expected to hold every MM.
            if (!year.Items.Contains(yy))
            {
                year.Items.Insert(0, yy);
            }
            month.SelectedItem = date.ToString("MM");
            year.SelectedItem = yy;
            // Four characters, month then year, the form CardExpirationDate is compared against.
            return date.ToString("MM") + yy;
        }
    }
}
