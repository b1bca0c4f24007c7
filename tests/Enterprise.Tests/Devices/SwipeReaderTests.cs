using System.Windows.Forms;
using CommonCL;
using CommonCtrl;
using CreditCardCtrlCL;
using Enterprise.Tests.Controls;
using MagtekEncryptedSwipeReaderCL;
using NorvaRen.Client;
using NorvaRen.VAN;
using Xunit;

namespace Enterprise.Tests.Devices
{
    [Collection("WinForms")]
    public class SwipeReaderTests
    {
        const string Swipe = "%B4111111111111111^DOE/JANE^30121010000000000000?;4111111111111111=30121010000000000000?";

        [Fact]
        public void SaleSwipedOnTheKeyboardReaderFillsTheCard()
        {
            VanRequest_v1.CreditCardPaymentType payment = new VanRequest_v1.CreditCardPaymentType();
            payment.TransactionBase.TransactionType = "11";
            payment.TransactionBase.Amount = 20;
            payment.TransactionBase.Reference1 = "INV7";
            ICreditCardDevice reader = new DeviceLoader<ICreditCardDevice>(typeof(MagtekEncryptedCardReader).Assembly.Location).CreateObject();
            SinglePaymentCtrl single = new SinglePaymentCtrl { UI = new Request_v1.UITransactionBaseType(), TransactionBase = payment.TransactionBase };
            BillingInformationCtrl billing = new BillingInformationCtrl { Customer = new Request_v1.PersonType() };
            CreditCardCtrl ctrl = new CreditCardCtrl
            {
                UI = new Request_v1.SinglePaymentUIType(),
                CreditCardDevice = reader,
                TotalAmountControl = single,
                Reference1Control = single,
                BillingInformation = billing,
                CreditCardPayment = payment
            };
            single.AddPaymentControl(ctrl);
            bool completed = false;
            ctrl.SwipeComplete += (s, e) => completed = true;
            using (Ui.Host(single))
            {
                Wedge.SwipeWhenShown<MagtekEncryptedSwipeReaderCL.frmKeyboardCardSwipe>(Swipe);
                Ui.Find<Button>(ctrl, "btnSwipe").PerformClick();

                Assert.True(completed);
                Assert.Equal("0", payment.ExternalDevice.DeviceID);
                Assert.StartsWith(Swipe, payment.ExternalDevice.Data);
                Assert.Equal("XXXXXXXXXXXX1111", Ui.Find<FormFieldCtrl>(ctrl, "ffCardNumber").Value);
                Assert.Equal("1230", ctrl.CreditCardPayment.CardExpirationDate);
            }
        }
    }
}
