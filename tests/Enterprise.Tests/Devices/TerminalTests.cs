/*
 * Runs the Moneris320 terminal device against a processor host process and a payment gateway
 * process, both started once by TerminalHostsFixture. The terminal is found through a WMI object
 * list file and a registry port entry that the fixture writes. SimulatedTerminal's static card
 * type, account type and cancel flag are set before each Connect and choose how the simulated
 * terminal answers. Tests cover connecting, a full sale through the payment control with printed
 * receipts, and void, capture and refund built from earlier device data. They also cover the
 * receipt message for each outcome and a void sent through the BrimeVia main form that reuses the
 * sale's gateway reference. Settings are global, so each test assigns GlobalVariables._settings
 * itself.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.Win32;
using CommonCL;
using CommonCtrl;
using CreditCardCtrlCL;
using Enterprise.Tests.BrimeVia;
using Enterprise.Tests.Controls;
using Moneris320CL;
using NorvaRen.Client;
using NorvaRen.VAN;
using Nst;
using Xunit;

namespace Enterprise.Tests.Devices
{
    /// <summary>
    /// Starts the processor's gateway host (stubs/Moneris, run as a program) and the payment gateway
    /// (stubs/Gateway) that gives the merchant's terminal settings.
    /// </summary>
    public sealed class TerminalHostsFixture : IDisposable
    {
        /// <summary>
        /// Both processes run for the whole test class, and Dispose ends them.
        /// </summary>
        private readonly Process _processor;
        private readonly Process _van;

        public TerminalHostsFixture()
        {
            // BaseDirectory is tests/Enterprise.Tests/bin/<Configuration>/net48, so five parents
            // reach the repository root. bin.Parent.Name is the configuration name, which picks
            // the build of the same configuration under stubs.
            DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            string stubs = Path.Combine(bin.Parent.Parent.Parent.Parent.Parent.FullName, "stubs");
            string processor = Path.Combine(stubs, "Moneris", "bin", bin.Parent.Name, "net48", "Moneris.exe");
            _processor = Process.Start(new ProcessStartInfo(processor) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // The processor prints its address as its first line, "Listening on <url>". Reading
            // that line also waits until the processor is listening, and cutting the prefix leaves
            // the URL.
            Moneris.GatewayAddress.Url = _processor.StandardOutput.ReadLine().Substring("Listening on ".Length);
            // Binding port 0 lets the system pick a free loopback port. The listener is stopped
            // again so the gateway, which gets the URL as its argument, can bind that port.
            TcpListener port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Van.Url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            _van = Process.Start(new ProcessStartInfo(Path.Combine(stubs, "Gateway", "bin", bin.Parent.Name, "net48", "Gateway.exe"), Van.Url) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the gateway writes its first line, so no test reaches the gateway
            // before then.
            _van.StandardOutput.ReadLine();
            // Each line is one WMI object with tab-separated Name=Value properties. The first is
            // the terminal entity with its DeviceID and a caption naming COM7, and the second is
            // an entity with only a caption.
            File.WriteAllText(_devices, "__CLASS=Win32_PnPEntity\tDeviceID=" + DeviceId + "\tCaption=Telium USB (COM7)\n__CLASS=Win32_PnPEntity\tCaption=Telium\n");
            Environment.SetEnvironmentVariable("WMI_OBJECTS", _devices);
            // The PortName value under the device's Device Parameters key gives COM7 for that
            // DeviceID. Dispose deletes the whole key tree.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\System\CurrentControlSet\Enum\" + DeviceId + @"\Device Parameters", "PortName", "COM7");
        }

        /// <summary>The terminal's Plug and Play device, in the stand-in's list and the registry.</summary>
        public const string DeviceId = @"USB\VID_079B&PID_0028\TEST";
        /// <summary>
        /// Field initializers run before the constructor body, so this temporary file already
        /// exists when the constructor writes the device list to it.
        /// </summary>
        private readonly string _devices = Path.GetTempFileName();

        public void Dispose()
        {
            // The processor is ended by closing its standard input and waiting up to five seconds,
            // while the gateway is killed. Van.Url is cleared so no later code keeps the address.
            _processor.StandardInput.Close();
            _processor.WaitForExit(5000);
            _van.Kill();
            Van.Url = null;
            Registry.LocalMachine.DeleteSubKeyTree(@"System\CurrentControlSet\Enum\" + DeviceId);
            File.Delete(_devices);
        }
    }

    [Collection("WinForms")]
    public class TerminalTests : IClassFixture<TerminalHostsFixture>
    {
        /// <summary>
        /// The sale test looks for receipt PDFs in this temporary folder. Because the folder
        /// outlives a single run, that test filters the files by write time.
        /// </summary>
        static readonly string Receipts = Path.Combine(Path.GetTempPath(), "SED2.0 Receipts");

        /// <summary>
        /// The device as BrimeVia connects it: WMI (the stand-in's list, WMI_OBJECTS) shows the
        /// terminal's serial device, whose port is in the registry.
        /// </summary>
        static Moneris320 Connected(string cardType = "V", string accountType = "4", bool cancels = false)
        {
            // These settings are static and stay in effect for later requests until they are set
            // again, so they must be assigned before Connect.
            SimulatedTerminal.CardType = cardType;
            SimulatedTerminal.AccountType = accountType;
            SimulatedTerminal.CustomerCancels = cancels;
            Moneris320 device = new Moneris320();
            device.useQAHost(true);
            Assert.Equal(0, device.Connect());
            return device;
        }

        [Fact]
        public void ConnectFindsNoPortWithoutTheTerminalInTheDeviceList()
        {
            string list = Environment.GetEnvironmentVariable("WMI_OBJECTS");
            string other = Path.GetTempFileName();
            // The list names the same DeviceID, but its caption lacks the Telium name the
            // fixture's list has, and Connect then returns 1 instead of 0.
            File.WriteAllText(other, "__CLASS=Win32_PnPEntity\tDeviceID=" + TerminalHostsFixture.DeviceId + "\tCaption=USB Serial Device (COM7)\n");
            Environment.SetEnvironmentVariable("WMI_OBJECTS", other);
            try
            {
                Assert.Equal(1, new Moneris320().Connect());
            }
            finally
            {
                // Restored in finally, so other tests still see the fixture's list even when the
                // assertion fails.
                Environment.SetEnvironmentVariable("WMI_OBJECTS", list);
                File.Delete(other);
            }
        }

        /// <summary>
        /// Merchant M5 with key K5 matches the receipt file names and the Capture arguments used
        /// below.
        /// </summary>
        static VanRequest_v1.CreditCardPaymentType Payment(string type, double amount)
        {
            VanRequest_v1.CreditCardPaymentType payment = new VanRequest_v1.CreditCardPaymentType();
            payment.TransactionBase.TransactionType = type;
            payment.TransactionBase.Amount = amount;
            payment.TransactionBase.Reference1 = "INV9";
            payment.Merchant.MerchantID = "M5";
            payment.Merchant.MerchantKey = "K5";
            return payment;
        }

        [Fact]
        public void TerminalSaleReadsTheCardAndPrintsBothReceipts()
        {
            GlobalVariables._settings = new Settings { AutomaticallyPrintEMVReceipt = true };
            // Only receipts written from one second before the start count as this sale's, which
            // keeps older PDFs in the folder out of the check.
            DateTime start = DateTime.Now.AddSeconds(-1);
            ICreditCardDevice terminal = Connected();
            VanRequest_v1.CreditCardPaymentType payment = Payment("11", 20);
            SinglePaymentCtrl single = new SinglePaymentCtrl { UI = new Request_v1.UITransactionBaseType(), TransactionBase = payment.TransactionBase };
            BillingInformationCtrl billing = new BillingInformationCtrl { Customer = new Request_v1.PersonType() };
            CreditCardCtrl ctrl = new CreditCardCtrl
            {
                UI = new Request_v1.SinglePaymentUIType(),
                CreditCardDevice = terminal,
                TotalAmountControl = single,
                Reference1Control = single,
                BillingInformation = billing,
                CreditCardPayment = payment
            };
            single.AddPaymentControl(ctrl);
            using (Form form = Ui.Host(single))
            {
                GlobalVariables._settings.AutomaticallyPrintEMVReceipt = true;
                Ui.Find<Button>(ctrl, "btnSwipe").PerformClick();

                Assert.Equal("4111111111111111", payment.CardNumber);
                Assert.Equal("1230", payment.CardExpirationDate);
                // The device data is comma-separated Name=Value pairs. RC=000 is the response code
                // these tests expect for an approved transaction.
                Assert.Contains(",RC=000,", payment.ExternalDevice.Data);
                Assert.Equal("APPROVED - THANK YOU", ((Response_v1.MonerisReceiptType)terminal.TerminalResponse).Message);
            }
            string[] pdfs = Directory.GetFiles(Receipts, "Merchant M5_*.pdf").Where(f => File.GetLastWriteTime(f) >= start).ToArray();
            // The character before ".pdf" marks the copy: for a name ending "_C.pdf", Length - 5
            // points at C. Exactly one file ending in C and one ending in M are expected.
            Assert.Equal(new[] { "C", "M" }, pdfs.Select(f => f.Substring(f.Length - 5, 1)).OrderBy(s => s));
            // The first four characters confirm that each file is a PDF.
            Assert.All(pdfs, f => Assert.StartsWith("%PDF", File.ReadAllText(f).Substring(0, 4)));
        }
        static string Capture(Moneris320 device, string amount, string code, out int result)
        {
            // BeforeCaptureData takes amount, transaction type, merchant ID, key and reference
            // joined by '|', for example "20.00|11|M5|K5|INV9". It must return 0 before
            // CaptureData runs.
            Assert.Equal(0, device.BeforeCaptureData(amount + "|" + code + "|M5|K5|INV9"));
            result = device.CaptureData("");
            return device.Data;
        }

        /// <summary>The device data of the terminal's answer to a follow-up on the transaction of data.</summary>
        static string FollowUp(Func<string, string[], int> operation, string data, double amount)
        {
            VanRequest_v1.CreditCardPaymentType payment = Payment("11", amount);
            payment.NetworkResponse = data;
            string[] response = new string[1];
            // A Func cannot have an out parameter, so each lambda writes the device's out value
            // into response[0]. The request carries the earlier transaction's device data in
            // NetworkResponse.
            Assert.Equal(0, operation(Serializer<VanRequest_v1.CreditCardPaymentType>.ToString(payment), response));
            return Serializer<VanRequest_v1.CreditCardPaymentType>.FromString(response[0]).ExternalDevice.Data;
        }

        [Fact]
        public void TerminalVoidCaptureAndRefundFollowEarlierTransactions()
        {
            GlobalVariables._settings = new Settings();
            Moneris320 device = Connected();
            int result;
            // The three transactions are captured in this order on one connection. Their result
            // codes are not checked, and only their device data is used.
            string sale = Capture(device, "20.00", "11", out result);
            string preauth = Capture(device, "30.00", "12", out result);
            string sale2 = Capture(device, "40.00", "11", out result);

            string voided = FollowUp((r, o) => device.TerminalVoid(r, out o[0]), sale, 20);
            Assert.Contains(",RC=000,", voided);
            Assert.Contains(",TT=11,", voided);
            // The 30.00 preauthorization (type 12) is captured for 25, so its answer shows
            // AMT=25.00 with TT=02. The refund of 15 against the 40.00 sale shows TT=04, and the
            // void reports the voided sale's TT=11.
            string captured = FollowUp((r, o) => device.TerminalCapture(r, out o[0]), preauth, 25);
            Assert.Contains("AMT=25.00,", captured);
            Assert.Contains(",TT=02,", captured);
            Assert.Contains(",RC=000,", captured);
            string refunded = FollowUp((r, o) => device.TerminalOperation(r, out o[0]), sale2, 15);
            Assert.Contains(",RC=000,", refunded);
            Assert.Contains(",TT=04,", refunded);
        }

        /// <summary>
        /// Each row sets the amount, card type, account type and cancel flag for the simulated
        /// terminal, then expects a CaptureData result and a receipt message. Only the cancelled
        /// row returns 1.
        /// </summary>
        [Theory]
        [InlineData("20.51", "V", "4", false, 0, "TRANSACTION NOT APPROVED")]
        [InlineData("20.51", "P", "1", false, 0, "TRANSACTION NOT APPROVED")]
        [InlineData("20.60", "P", "1", false, 0, "TRANSACTION NOT COMPLETED")]
        [InlineData("20.00", "V", "4", true, 1, "TRANSACTION CANCELLED")]
        public void TerminalResponseCodesGiveTheReceiptMessage(string amount, string cardType, string accountType, bool cancels, int expected, string message)
        {
            GlobalVariables._settings = new Settings();
            Moneris320 device = Connected(cardType, accountType, cancels);
            int result;
            Capture(device, amount, "11", out result);

            Assert.Equal(expected, result);
            Response_v1.MonerisReceiptType receipt = (Response_v1.MonerisReceiptType)device.TerminalResponse;
            Assert.Equal(message, receipt.Message);
            // An answered transaction carries an empty AuthCode, while a cancelled one carries
            // none.
            Assert.Equal(expected == 0 ? "" : null, receipt.AuthCode);
        }

        /// <summary>
        /// The terminal comes from the calling application's profile (device_id=5 in the gateway
        /// stand-in's Profile.MonerisTerminal); the void is the first request after a new start.
        /// </summary>
        [Fact]
        public void ClientsVoidRunsOnTheTerminalWithTheSalesDeviceData()
        {
            // The simulator is set directly because this test does not go through Connected.
            SimulatedTerminal.CardType = "V";
            SimulatedTerminal.AccountType = "4";
            SimulatedTerminal.CustomerCancels = false;
            Request_v1 sale = Desk.Payment("11", 20, "S9");
            sale.Application.ApplicationID = "MonerisTerminal";
            sale.Payments[0].Merchant.MerchantID = "M5";
            sale.Payments[0].Merchant.MerchantKey = "K5";
            // The device assembly is copied into Devices/CreditCard/Moneris320CL under the base
            // directory for the application to load. The folder is removed in finally.
            string plugIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices", "CreditCard", "Moneris320CL", "Moneris320CL.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(plugIn));
            File.Copy(typeof(Moneris320).Assembly.Location, plugIn, true);
            try
            {
                global::BrimeVia.frmMain.MessageState ms;
                using (global::BrimeVia.frmMain main = Desk.Start())
                {
                    GlobalVariables._settings.TerminalModuleName = GlobalVariables.MonerisIPP320Name;
                    ms = main.ProcessRequest(sale.ToXml());
                    // The wizard's Next and then Swipe buttons carry the sale through to the
                    // terminal read.
                    Desk.Click(Desk.Open<global::BrimeVia.frmWizardView>(), "btnNext");
                    Desk.Click(Desk.Open<global::BrimeVia.frmWizardView>(), "btnSwipe");
                    Assert.True(Desk.Answered(ms));
                }
                using (global::BrimeVia.frmMain main = Desk.Start())
                {
                    GlobalVariables._settings.TerminalModuleName = GlobalVariables.MonerisIPP320Name;
                    Request_v1 voiding = Desk.Payment("04", 20, "S9");
                    voiding.Application = sale.Application;
                    voiding.Payments[0].Merchant = sale.Payments[0].Merchant;
                    // The void is tied to the sale through the VANReference from the sale's
                    // response, and it uses the same application and merchant.
                    voiding.Payments[0].TransactionBase.VANReference = Desk.Response(ms).PaymentResponses[0].TransactionResponse.VANReference;
                    ms = main.ProcessRequest(voiding.ToXml());

                    Assert.True(Desk.Answered(ms));
                    Response_v1.PaymentResponseType answer = Desk.Response(ms).PaymentResponses[0];
                    Assert.Equal("A", answer.Response.ResponseIndicator);
                    // The void's auxiliary data reports the original sale's type, TT=11.
                    Assert.Contains(",TT=11,", answer.TransactionResponse.AuxiliaryData);
                    Assert.Equal("APPROVED - THANK YOU", answer.MonerisReceipt.Message);
                    // Cleared so later tests do not run with a terminal module set.
                    GlobalVariables._settings.TerminalModuleName = "";
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(plugIn), true);
            }
        }
    }
}
