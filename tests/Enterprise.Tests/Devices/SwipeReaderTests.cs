/*
 * Drives the keyboard swipe reader two ways. The first goes through the full payment control:
 * pressing its swipe button shows the reader's swipe form, and the card data ends up in the
 * payment. The second calls CaptureData directly, and each row's swipe yields a result code, card
 * fields and a message. Wedge queues the swipe text to be typed into the swipe form once that form
 * is shown, so it is armed before the click or call that opens the form.
 */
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
            // The reader is loaded through DeviceLoader from the reader assembly's file, the way a
            // configured device would be, instead of being constructed directly.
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
                // Only the last four digits stay visible in the card number field. The track's
                // expiry 3012 (year, then month) is asserted as 1230 (month, then year).
                Assert.Equal("XXXXXXXXXXXX1111", Ui.Find<FormFieldCtrl>(ctrl, "ffCardNumber").Value);
                Assert.Equal("1230", ctrl.CreditCardPayment.CardExpirationDate);
            }
        }
        [Theory]
        [InlineData(";5454545454545454=29011010000000000000?", 0, "5454545454545454", "0129", null)]
        [InlineData("%B4111111111111112^DOE/JANE^30121010000000000000?", 2, null, null, "The card could not be read. Please swipe it again.")]
        public void KeyboardReaderTakesTrackTwoAloneAndRefusesABadNumber(string swipe, int result, string number, string expiry, string message)
        {
            MagtekEncryptedCardReader reader = new MagtekEncryptedCardReader();
            Wedge.SwipeWhenShown<MagtekEncryptedSwipeReaderCL.frmKeyboardCardSwipe>(swipe);

            // A track 2 alone is enough for a read with result 0. The track 1 number ending in 2
            // is refused with result 2 and the retry message, and it leaves the card fields null.
            Assert.Equal(result, reader.CaptureData(""));
            Assert.Equal(number, reader.CardNumber);
            Assert.Equal(expiry, reader.ExpirationDate);
            Assert.Equal(message, reader.Message);
        }
    }
}
