/*
 * Tests the IDTECH_SREDKey reader plug-in, loaded as a NonEMVSwipeDevice, with frames built by
 * Frame around a clear address block. The theory calls the reader directly to see which address
 * blocks it accepts for a swipe and which for the vault. The other two tests run the desktop flow
 * with TestGateway and Desk. The sale goes through a SEDCAPI set up on the card-present fixture's
 * gateway with the SREDTerminal module. The vault request sends the raw frame to the gateway.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CAPIFactoryProject;
using CAPIFactoryProject_CAPI;
using CommonCL;
using BrimeVia;
using CreditCardCtrlCL;
using Enterprise.Tests.BrimeVia;
using Enterprise.Tests.CardPresent;
using NonEMVSwipeDeviceBaseClass;
using NorvaRen.Client;
using NorvaRen.VAN;
using Xunit;
using static Enterprise.Tests.CardPresent.CardPresentFixture;

namespace Enterprise.Tests.Devices
{
    [Collection("WinForms")]
    public class EncryptedReaderTests : IClassFixture<CardPresentFixture>
    {
        /// <summary>
        /// Track 1 and track 2 for one card. The reader must pass these through after the header
        /// and the address block.
        /// </summary>
        const string Tracks = "%B4111111111111111^DOE/JANE^30121010000000000000?;4111111111111111=30121010000000000000?";
        readonly CardPresentFixture _cardPresent;

        public EncryptedReaderTests(CardPresentFixture cardPresent)
        {
            _cardPresent = cardPresent;
        }

        /// <summary>The reader's frame: a 10-byte header in hex whose bytes 6 and 7 place the clear address block, then the tracks.</summary>
        static string Frame(string address)
        {
            // The byte after "00" "00" is the address length in two hex digits. Frame("=098765")
            // has length 7, giving "07"; "=1123=098765" gives "0C", and "" gives "00".
            return "0200008001" + "00" + "00" + address.Length.ToString("X2") + "0000" + address + Tracks;
        }

        static NonEMVSwipeDevice Reader()
        {
            // Loads the plug-in from the test output folder. The cast throws unless the created
            // object is a NonEMVSwipeDevice.
            return (NonEMVSwipeDevice)new DeviceLoader<ICreditCardDevice>(Plugin).CreateObject();
        }

        /// <summary>
        /// Gives SEDCAPI a log that discards every entry.
        /// </summary>
        sealed class Log : IEventLog
        {
            public void WriteEntry(string entry)
            {
            }
        }

        [Theory]
        [InlineData("=1123=098765", 1, "98765", false)]
        [InlineData("=098765", 0, "98765", false)]
        [InlineData("", 0, "", true)]
        public void StreetNumberRefusesTheSwipeAndAnyAddressRefusesTheVault(string address, int result, string zip, bool vault)
        {
            // Cases: an address block with an extra "=1123" part makes SwipeDeviceCheck return 1;
            // "=098765" alone passes. Both keep zip "98765" and are refused for the vault with a
            // message. An empty block passes both checks, keeps no zip and leaves no message.
            NonEMVSwipeDevice reader = Reader();
            reader.EncryptedCardData = Frame(address);

            Assert.Equal(result, reader.SwipeDeviceCheck(0));
            Assert.Equal(zip, reader.Zipcode);
            Assert.Equal(vault, reader.IsDataValidForVault(Frame(address)));
            Assert.Equal(vault, string.IsNullOrEmpty(reader.Message));
        }

        static string Plugin
        {
            get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IDTECH_SREDKey.dll"); }
        }

        [Fact]
        public void SaleSwipedOnTheEncryptingReaderGoesThroughTheSredTerminalModuleWithTheReadersZipCode()
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Desk.Start(cardDevice: Plugin))
            {
                string merchant = "M" + Guid.NewGuid().ToString("N");
                // Replaces the shared CAPI instance with one set up for this test: the fixture's
                // gateway and modules, the SREDTerminal module, and a random merchant that the
                // request below uses too.
                CAPIFactory.CAPIInstance = new SEDCAPI(new Log());
                CAPIFactory.CAPIInstance.Initialize(Dictionary("ClientID", "C1", "ClientKey", "CK1", "MerchantID", merchant, "MerchantKey", "K1"),
                    Dictionary("TerminalModule", "TORDALOR.SREDTerminal", "TerminalModuleFolder", _cardPresent.ModuleFolder, "GatewayUrl", _cardPresent.GatewayUrl), Dictionary());
                Request_v1 request = Desk.Payment("11", 12.34);
                request.Payments[0].Merchant.MerchantID = merchant;
                frmMain.MessageState ms = main.ProcessRequest(request.ToXml());
                frmWizardView view = Desk.Open<frmWizardView>();
                Desk.Click(view, "btnNext");
                // The frame is typed into the swipe form once it appears; this has to be set up
                // before the click that opens it.
                Wedge.SwipeWhenShown<NonEMVSwipeDeviceBaseClass.frmKeyboardCardSwipe>(Frame("=098765"));
                Desk.Click(Desk.First<CAPISwipeCtrl>(view), "btnSwipe");

                Assert.True(Desk.Answered(ms));
                // Clears the static card-present service so later tests do not reuse the one this
                // sale created.
                GlobalVariables.cardPresentEMVService = null;
                Response_v1.PaymentResponseType answer = Desk.Response(ms).PaymentResponses[0];
                Assert.Equal("A", answer.Response.ResponseIndicator);
                // The zip from the frame's address block reaches the payment response.
                Assert.Equal("98765", answer.Customer.Address.ZipCode);
            }
        }

        [Fact]
        public void CardVaultTakesTheSwipeOfTheEncryptingReader()
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Desk.Start(cardDevice: Plugin))
            {
                Request_v1 request = Desk.Payment("01", 0);
                // With no payments and a vault Add operation, the request becomes a card vault
                // entry.
                request.Payments = null;
                request.VaultOperation = new Request_v1.VaultOperationType { VaultStorage = new Request_v1.VaultStorageType { Service = Request_v1.VaultStorageType.VaultServiceType.Add } };
                request.VaultOperation.Merchant.MerchantID = "M1";
                request.VaultOperation.Merchant.MerchantKey = "K1";
                frmMain.MessageState ms = main.ProcessRequest(request.ToXml());
                frmWizardView view = Desk.Open<frmWizardView>();
                Desk.Find<RadioButton>(view, "btnCreditCard").Checked = true;
                Desk.Click(view, "btnNext");
                // An empty address block, the only kind the theory above accepts for the vault.
                Wedge.SwipeWhenShown<CreditCardCtrlCL.frmKeyboardCardSwipe>(Frame(""));
                Desk.Click(view, "btnUseCardReader");

                Assert.True(Desk.Answered(ms));
                // Single asserts that exactly one request reached the gateway. Its vault data must
                // carry the whole frame unchanged and mark the device as P2PEDevice.
                VanRequest_v1.VaultProcessType vault = gateway.Sent.Single().VaultProcess;
                Assert.Equal(Frame(""), vault.EncryptedData);
                Assert.Equal(VanRequest_v1.enumDeviceType.P2PEDevice, vault.DeviceCategory);
            }
        }
    }
}
