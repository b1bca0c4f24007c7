using System;
using System.Linq;
using System.Windows.Forms;
using CAPIFactoryProject;
using CAPIFactoryProject_CAPI;
using CommonCL;
using CommonCtrl;
using CreditCardCtrlCL;
using Enterprise.Tests.CardPresent;
using Enterprise.Tests.Controls;
using NonEMVSwipeDeviceBaseClass;
using NorvaRen.Client;
using NorvaRen.VAN;
using TORDALOR.CardPresent.API;
using Xunit;
using static Enterprise.Tests.CardPresent.CardPresentFixture;

namespace Enterprise.Tests.Devices
{
    [Collection("WinForms")]
    public class EncryptedReaderTests : IClassFixture<CardPresentFixture>
    {
        const string Tracks = "%B4111111111111111^DOE/JANE^30121010000000000000?;4111111111111111=30121010000000000000?";
        readonly CardPresentFixture _cardPresent;

        public EncryptedReaderTests(CardPresentFixture cardPresent)
        {
            _cardPresent = cardPresent;
        }

        /// <summary>The reader's frame: a 10-byte header in hex whose bytes 6 and 7 place the clear address block, then the tracks.</summary>
        static string Frame(string address)
        {
            return "0200008001" + "00" + "00" + address.Length.ToString("X2") + "0000" + address + Tracks;
        }

        static NonEMVSwipeDevice Reader()
        {
            return (NonEMVSwipeDevice)new DeviceLoader<ICreditCardDevice>(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IDTECH_SREDKey.dll")).CreateObject();
        }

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
            NonEMVSwipeDevice reader = Reader();
            reader.EncryptedCardData = Frame(address);

            Assert.Equal(result, reader.SwipeDeviceCheck(0));
            Assert.Equal(zip, reader.Zipcode);
            Assert.Equal(vault, reader.IsDataValidForVault(Frame(address)));
            Assert.Equal(vault, string.IsNullOrEmpty(reader.Message));
        }

        [Fact]
        public void SaleSwipedOnTheEncryptingReaderGoesThroughTheCardPresentService()
        {
            IEventLog log = new Log();
            CAPIFactory.SetSEDLog(log);
            CAPIFactory.CAPIInstance = new SEDCAPI(log);
            CAPIFactory.CAPIInstance.Initialize(Dictionary("ClientID", "C1", "ClientKey", "K1", "MerchantID", "M7", "MerchantKey", "MK7"),
                Dictionary("TerminalModule", "TORDALOR.SwipeTerminal", "TerminalModuleFolder", _cardPresent.ModuleFolder, "GatewayUrl", _cardPresent.GatewayUrl),
                new ApiDictionary());
            GlobalVariables.ClientID = "C1";
            GlobalVariables.ClientKey = "K1";
            GlobalVariables.MerchantID = "M7";
            GlobalVariables.MerchantKey = "MK7";
            GlobalVariables.DeviceType = GlobalVariables.enumDeviceType.P2PE | GlobalVariables.enumDeviceType.IDTECH_SREDKEY;
            VanRequest_v1.CreditCardPaymentType payment = new VanRequest_v1.CreditCardPaymentType();
            payment.TransactionBase.TransactionType = "11";
            payment.TransactionBase.Amount = 12.34;
            payment.TransactionBase.Reference1 = "INV3";
            payment.Merchant.MerchantID = "M7";
            NonEMVSwipeDevice reader = Reader();
            reader.EventLog = log;
            SinglePaymentCtrl single = new SinglePaymentCtrl { UI = new Request_v1.UITransactionBaseType(), TransactionBase = payment.TransactionBase };
            BillingInformationCtrl billing = new BillingInformationCtrl { Customer = new Request_v1.PersonType() };
            CAPISwipeCtrl ctrl = new CAPISwipeCtrl
            {
                UI = new Request_v1.SinglePaymentUIType(),
                CreditCardDevice = reader,
                EventLog = log,
                TotalAmountControl = single,
                Reference1Control = single,
                BillingInformation = billing,
                CreditCardPayment = payment
            };
            single.AddPaymentControl(ctrl);
            IApiDictionary response = null;
            ctrl.OnCAPISwipeCompleted += (s, r) => response = r;
            using (Ui.Host(single))
            {
                Wedge.SwipeWhenShown<NonEMVSwipeDeviceBaseClass.frmKeyboardCardSwipe>(Frame("=098765"));
                Ui.Find<Button>(ctrl, "btnSwipe").PerformClick();
                DateTime end = DateTime.Now.AddSeconds(20);
                while (response == null && DateTime.Now < end)
                {
                    Application.DoEvents();
                }
                ctrl.Dispose();
            }
            GlobalVariables.DeviceType = 0;

            Assert.Equal("Approved", response.Get("Transaction.Status"));
            Assert.Equal("1111", response.Get("Transaction.CardLast4"));
        }

        sealed class Controller : ICytaNixController
        {
            public bool Submitted { get; private set; }

            public void SubmitRequest()
            {
                Submitted = true;
            }

            public void SubmitMacReversal(Response_v1.PaymentResponseType response)
            {
            }
        }

        [Fact]
        public void CardVaultTakesTheSwipeOfTheEncryptingReader()
        {
            IEventLog log = new Log();
            NonEMVSwipeDevice reader = Reader();
            reader.EventLog = log;
            VanRequest_v1.VaultProcessType vault = new VanRequest_v1.VaultProcessType
            {
                VaultOperation = new Request_v1.VaultOperationType { VaultStorage = new Request_v1.VaultStorageType { Service = Request_v1.VaultStorageType.VaultServiceType.Add } }
            };
            Controller controller = new Controller();
            CreditCardCtrlCL.VaultCtrl ctrl = new CreditCardCtrlCL.VaultCtrl
            {
                UI = new Request_v1.VaultOperationUIType(),
                VaultProcess = vault,
                CreditCardDevice = reader,
                _eventLog = log,
                Controller = controller,
                _wizardCtrl = new WizardCtrl()
            };
            GlobalVariables.DeviceType = GlobalVariables.enumDeviceType.P2PE | GlobalVariables.enumDeviceType.P2PEDevice | GlobalVariables.enumDeviceType.IDTECH_SREDKEY;
            using (Ui.Host(ctrl))
            {
                Wedge.SwipeWhenShown<CreditCardCtrlCL.frmKeyboardCardSwipe>(Frame(""));
                Ui.Find<Button>(ctrl, "btnUseCardReader").PerformClick();

                Assert.True(controller.Submitted);
                Assert.Equal(Frame(""), vault.EncryptedData);
                Assert.Equal(VanRequest_v1.enumDeviceType.P2PEDevice, vault.DeviceCategory);
            }
            GlobalVariables.DeviceType = 0;
        }
    }
}
