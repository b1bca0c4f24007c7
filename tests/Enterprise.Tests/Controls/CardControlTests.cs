/*
 * Hosts the credit card controls in real forms through the Ui helpers and drives them by setting
 * field values and clicking buttons. The tests cover keyed card validation, a swipe fed by
 * SimCardDevice, vault entry with its Edit/Cancel link, and the modal CVV dialog. The "WinForms"
 * collection keeps these classes from running in parallel, because they share static
 * GlobalVariables state and the UI thread.
 */
using System.Reflection;
using System.Windows.Forms;
using CommonCtrl;
using CreditCardCtrlCL;
using NorvaRen.Client;
using NorvaRen.VAN;
using Xunit;

namespace Enterprise.Tests.Controls
{
    [Collection("WinForms")]
    public class CardControlTests
    {
        /// <summary>
        /// Builds the payment used by the card tests. The swipe test expects these fields joined as
        /// "12.50|11|M1|K1|INV1" in the device's BeforeArgs.
        /// </summary>
        static VanRequest_v1.CreditCardPaymentType Sale()
        {
            VanRequest_v1.CreditCardPaymentType payment = new VanRequest_v1.CreditCardPaymentType();
            payment.TransactionBase.TransactionType = "11";
            payment.TransactionBase.Amount = 12.5;
            payment.TransactionBase.Reference1 = "INV1";
            payment.Merchant.MerchantID = "M1";
            payment.Merchant.MerchantKey = "K1";
            return payment;
        }

        [Theory]
        [InlineData("4111 1111 1111 1111", "123", 0, true)]
        [InlineData("4111111111111112", "123", 0, false)]
        [InlineData("4111111111111111", "12", 0, false)]
        [InlineData("4111111111111111", "", -1, false)]
        public void KeyedCardIsCheckedForNumberCvvAndExpiryThroughMonthEnd(string number, string cvv, int monthsFromNow, bool valid)
        {
            // Cases: the number with spaces is accepted and stored without them; the same number
            // with its last digit changed is refused; a two-digit CVV is refused; an empty CVV
            // with last month's expiry is refused. An offset of 0 means the current month still
            // passes.
            VanRequest_v1.CreditCardPaymentType payment = Sale();
            CreditCardCtrl ctrl = new CreditCardCtrl { UI = new Request_v1.SinglePaymentUIType(), CreditCardPayment = payment };
            using (Ui.Host(ctrl))
            {
                Ui.Find<FormFieldCtrl>(ctrl, "ffCardNumber").Value = number;
                Ui.Find<FormFieldCtrl>(ctrl, "ffCvv").Value = cvv;
                // SetExpiry returns the chosen month as MM followed by the two-digit year, which
                // the control must copy into CardExpirationDate.
                string expiry = Ui.SetExpiry(ctrl, monthsFromNow);

                Assert.Equal(valid, ctrl.IsValid());
                if (valid)
                {
                    Assert.Equal("4111111111111111", ctrl.CreditCardPayment.CardNumber);
                    Assert.Equal(expiry, ctrl.CreditCardPayment.CardExpirationDate);
                }
            }
        }

        [Fact]
        public void SwipeFillsTheCardFromTheDeviceAndCompletes()
        {
            VanRequest_v1.CreditCardPaymentType payment = Sale();
            // Result is left at 0, so CaptureData reports 0 and the swipe completes.
            SimCardDevice device = new SimCardDevice { CardNumber = "5454545454545454", ExpirationDate = "1230", CardholderName = "JANE DOE", Data = "track" };
            SinglePaymentCtrl single = new SinglePaymentCtrl { UI = new Request_v1.UITransactionBaseType(), TransactionBase = payment.TransactionBase };
            BillingInformationCtrl billing = new BillingInformationCtrl { Customer = new Request_v1.PersonType() };
            CreditCardCtrl ctrl = new CreditCardCtrl
            {
                UI = new Request_v1.SinglePaymentUIType(),
                CreditCardDevice = device,
                TotalAmountControl = single,
                Reference1Control = single,
                BillingInformation = billing,
                CreditCardPayment = payment
            };
            // Links the card control to the amount step, so hosting single also hosts ctrl and
            // Find on ctrl can reach its fields.
            single.AddPaymentControl(ctrl);
            bool completed = false;
            ctrl.SwipeComplete += (s, e) => completed = true;
            using (Ui.Host(single))
            {
                // PerformClick runs the whole swipe synchronously, so the SwipeComplete handler
                // has already run before the asserts.
                Ui.Find<Button>(ctrl, "btnSwipe").PerformClick();

                Assert.True(completed);
                Assert.Equal("12.50|11|M1|K1|INV1", device.BeforeArgs);
                // "9" is SimCardDevice's default DeviceID, copied into the payment's
                // ExternalDevice.
                Assert.Equal("9", payment.ExternalDevice.DeviceID);
                // The field shows only the last four digits, but the payment keeps the full
                // number.
                Assert.Equal("XXXXXXXXXXXX5454", Ui.Find<FormFieldCtrl>(ctrl, "ffCardNumber").Value);
                Assert.Equal("1230", ctrl.CreditCardPayment.CardExpirationDate);
                // The whole cardholder name lands in FirstName, and billing becomes optional after
                // a swipe.
                Assert.Equal("JANE DOE", billing.Customer.Name.FirstName);
                Assert.True(billing.Optional);
            }
        }

        [Fact]
        public void CardVaultEntryKeepsNumberAndExpiry()
        {
            VanRequest_v1.VaultProcessType vault = new VanRequest_v1.VaultProcessType
            {
                VaultOperation = new Request_v1.VaultOperationType { VaultStorage = new Request_v1.VaultStorageType { Service = Request_v1.VaultStorageType.VaultServiceType.Add } }
            };
            CreditCardCtrlCL.VaultCtrl ctrl = new CreditCardCtrlCL.VaultCtrl { UI = new Request_v1.VaultOperationUIType(), VaultProcess = vault };
            using (Ui.Host(ctrl))
            {
                FormFieldCtrl number = Ui.Find<FormFieldCtrl>(ctrl, "ffCardNumber");
                string expiry = Ui.SetExpiry(ctrl, 2);
                // This number differs from the accepted one only in its last digit and is refused.
                number.Value = "4012-8888-8888-1882";
                Assert.False(ctrl.IsValid());

                number.Value = "4012-8888-8888-1881";
                Assert.True(ctrl.IsValid());
                // The stored vault data has the dashes removed and is the number, "|", then the
                // MMYY expiry.
                Assert.Equal("4012888888881881|" + expiry, ctrl.VaultProcess.Data);
            }

            // A hidden number with nothing stored: Edit, then Cancel, leaves the field empty.
            Request_v1.VaultOperationUIType ui = new Request_v1.VaultOperationUIType();
            // Hides the account number, so the vault control starts with the number hidden and
            // nothing stored.
            ui.AccountNumber.Visible = false;
            ctrl = new CreditCardCtrlCL.VaultCtrl { UI = ui, VaultProcess = new VanRequest_v1.VaultProcessType { VaultOperation = vault.VaultOperation } };
            using (Ui.Host(ctrl))
            {
                LinkLabel edit = Ui.Find<LinkLabel>(ctrl, "llblEdit");
                // OnLinkClicked is protected, so it is called through reflection to fake a click.
                // The first call is Edit and the second is Cancel.
                MethodInfo click = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
                click.Invoke(edit, new object[] { new LinkLabelLinkClickedEventArgs(edit.Links[0]) });
                click.Invoke(edit, new object[] { new LinkLabelLinkClickedEventArgs(edit.Links[0]) });
                Assert.Equal("", Ui.Find<FormFieldCtrl>(ctrl, "ffCardNumber").Value);
            }
        }

        [Fact]
        public void CvvDialogReturnsTheCvvOnSubmit()
        {
            using (frmCvv form = new frmCvv())
            {
                // The Shown handler runs inside ShowDialog's modal loop. It fills the CVV and
                // submits, so ShowDialog returns OK with no one at the keyboard.
                form.Shown += (s, e) =>
                {
                    Ui.Find<FormFieldCtrl>(form, "ffCvv").Value = "987";
                    Ui.Find<Button>(form, "btnSubmit").PerformClick();
                };
                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal("987", form.Cvv);
            }
        }
    }
}
