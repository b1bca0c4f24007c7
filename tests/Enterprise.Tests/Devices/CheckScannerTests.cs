/*
 * Runs the RdmCheckScanner plug-in on the static SimulatedScanner values, which each test sets
 * before use. The first test loads the scanner through DeviceLoader as the check step would,
 * clicks Scan, and checks that the numbers and device ID reach the payment. The second calls
 * CaptureData directly to show that an account number with a non-digit is refused.
 */
using System.Windows.Forms;
using CommonCL;
using CommonCtrl;
using Enterprise.Tests.Controls;
using NorvaRen.Client;
using NorvaRen.VAN;
using RDMCOLib;
using RdmCheckScannerCL;
using VirtualCheckCtrlCL;
using Xunit;

namespace Enterprise.Tests.Devices
{
    [Collection("WinForms")]
    public class CheckScannerTests
    {
        [Fact]
        public void ScannedCheckFillsTheCheckStep()
        {
            SimulatedScanner.TransitNumber = "011000015";
            SimulatedScanner.AccountNumber = "12345678";
            // Loads the plug-in from the scanner assembly's own file and returns it through the
            // IVirtualCheckDevice interface.
            IVirtualCheckDevice scanner = new DeviceLoader<IVirtualCheckDevice>(typeof(RdmCheckScanner).Assembly.Location).CreateObject();
            VanRequest_v1.VirtualCheckPaymentType payment = new VanRequest_v1.VirtualCheckPaymentType();
            VirtualCheckCtrl ctrl = new VirtualCheckCtrl { VirtualCheckPayment = payment, UI = new Request_v1.SinglePaymentUIType(), Check21 = true, VirtualCheckDevice = scanner };
            using (Ui.Host(ctrl))
            {
                Ui.Find<Button>(ctrl, "btnScan").PerformClick();

                // The scanner reports device ID "3", and once the account number is filled from a
                // scan its field is disabled.
                Assert.Equal("3", payment.ExternalDevice.DeviceID);
                Assert.Equal("011000015", payment.RoutingNumber);
                Assert.Equal("12345678", payment.AccountNumber);
                Assert.False(Ui.Find<FormFieldCtrl>(ctrl, "ffAccountNumber").Enabled);
            }
        }

        [Fact]
        public void ScanWithOtherThanDigitsIsRefused()
        {
            SimulatedScanner.TransitNumber = "011000015";
            SimulatedScanner.AccountNumber = "1234-5678";
            RdmCheckScanner scanner = new RdmCheckScanner();

            // The dash in "1234-5678" makes CaptureData return 2 and set a message asking for a
            // new scan.
            Assert.Equal(2, scanner.CaptureData(""));
            Assert.Equal("The check could not be read. Please scan it again.", scanner.Message);
        }
    }
}
