/*
 * Tests that host each wizard step control with Ui.Host, reach its child controls by name through
 * Ui.Find, and then check the values the step shows, computes or writes back into its request
 * objects. The amount, payment type and billing tests act on the controls directly. The device
 * test copies this test assembly into a fresh folder as a plug-in. It checks that both device
 * pages list the plug-in and store the chosen path in a Settings file in that folder, and the
 * folder is deleted afterward. The class is in the "WinForms" collection, so xunit never runs it
 * at the same time as the other tests in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CommonCL;
using CommonCtrl;
using CreditCardCtrlCL;
using NorvaRen.Client;
using VirtualCheckCtrlCL;
using Xunit;

namespace Enterprise.Tests.Controls
{
    [Collection("WinForms")]
    public class WizardStepTests
    {
        [Fact]
        public void AmountStepTotalsItsPartsAndRejectsAZeroTotal()
        {
            // The request amount of 110 holds tax 8 and shipping 2, so the step has to show a
            // subtotal of 110 - 8 - 2 = 100.
            Request_v1.TransactionBaseType transaction = new Request_v1.TransactionBaseType { Amount = 110 };
            Request_v1.Level3Type level3 = new Request_v1.Level3Type { Level2 = new Request_v1.Level2Type { TaxAmount = 8 }, ShippingAmount = 2 };
            SinglePaymentCtrl single = new SinglePaymentCtrl { UI = new Request_v1.UITransactionBaseType(), TransactionBase = transaction, Level3 = level3 };
            single.AddPaymentControl(new FormFieldCtrl());
            WizardCtrl wizard = new WizardCtrl();
            wizard.AddWizardStep(single);
            // The wizard is shown only inside this using block. Disposing the host at its end
            // takes the controls down again.
            using (Ui.Host(wizard))
            {
                FormFieldCtrl subtotal = Ui.Find<FormFieldCtrl>(single, "ffSubtotal");
                Assert.Equal("100.00", subtotal.Value);
                Assert.Equal("110.00", single.TotalAmount);

                // A subtotal of 50 gives a total of 50 + 8 + 2 = 60.
                subtotal.Value = "50";
                Assert.Equal("60.00", single.TotalAmount);
                Assert.True(wizard.IsValid());
                // IsValid writes the computed total back into TransactionBase.Amount.
                Assert.Equal(60, single.TransactionBase.Amount);

                // The total is -10 + 8 + 2 = 0, and a zero total fails validation.
                subtotal.Value = "-10";
                Assert.False(wizard.IsValid());
            }

            // With the subtotal hidden, tax and shipping are added to the amount less its parts.
            Request_v1.UITransactionBaseType ui = new Request_v1.UITransactionBaseType();
            ui.Amount.Visible = false;
            // A fresh step is used because the first one already had its subtotal edited. The same
            // Level3 values (tax 8, shipping 2) apply.
            single = new SinglePaymentCtrl { UI = ui, TransactionBase = new Request_v1.TransactionBaseType { Amount = 110 }, Level3 = level3 };
            single.AddPaymentControl(new FormFieldCtrl());
            using (Ui.Host(single))
            {
                Assert.Equal("110.00", single.TotalAmount);
                // The subtotal stays at 110 - 8 - 2 = 100, so raising the tax to 10 gives 100 + 10
                // + 2 = 112.
                Ui.Find<FormFieldCtrl>(single, "ffTax").Value = "10";
                Assert.Equal("112.00", single.TotalAmount);
            }
        }

        [Fact]
        public void PaymentTypeStepHandsItsChoiceToNext()
        {
            PaymentTypeCtrl step = new PaymentTypeCtrl { AchEnabled = true, CreditCardEnabled = true, Check21Enabled = true };
            WizardCtrl wizard = new WizardCtrl();
            wizard.AddWizardStep(step);
            PAYMENT_TYPE? chosen = null;
            // The handler casts the sender back to the wizard and reads the active step's
            // PaymentType. This shows the choice can be read when Next is clicked.
            wizard.NextClicked += (s, e) => chosen = ((PaymentTypeCtrl)((WizardCtrl)s).ActiveStep).PaymentType;
            using (Ui.Host(wizard))
            {
                Ui.Find<RadioButton>(step, "btnCheck21").Checked = true;
                // PerformClick raises the button's Click as a user click would, so the wizard
                // raises NextClicked.
                Ui.Find<Button>(wizard, "btnNext").PerformClick();
                Assert.Equal(PAYMENT_TYPE.ACH_CHECK_21, chosen);
            }
        }

        [Fact]
        public void BillingStepOffersTheCountrySubdivisionsAndKeepsCodes()
        {
            Request_v1.PersonType customer = new Request_v1.PersonType();
            customer.Address.State = "ON";
            // The customer's stored state is the code "ON" and the default country is Canada. The
            // dropdown must turn the code into its display name.
            BillingInformationCtrl billing = new BillingInformationCtrl { Iso3166 = Iso3166.CreateInstance(), DefaultCountryIsoCode = "CA", UseFullName = true, Customer = customer };
            using (Ui.Host(billing))
            {
                Assert.Equal("Ontario", Ui.Find<DropDownFieldCtrl>(billing, "ddlState").Value);
                // Canada's 10 provinces and 3 territories give 13 entries.
                Assert.Equal(13, Ui.Find<DropDownFieldCtrl>(billing, "ddlState").Items.Length);
                // No name has been entered yet, so the step is not valid.
                Assert.False(billing.IsValid());

                // The full name is split at its last space, so every word before the last becomes
                // the first name.
                Ui.Find<FormFieldCtrl>(billing, "ffFullName").Value = "Marie Anne Tremblay";
                Assert.True(billing.IsValid());
                Assert.Equal("Marie Anne", billing.Customer.Name.FirstName);
                Assert.Equal("Tremblay", billing.Customer.Name.LastName);
                Assert.Equal("CA", billing.Customer.Address.Country);
                // The customer record keeps the codes "CA" and "ON", not the names shown in the
                // dropdowns.
                Assert.Equal("ON", billing.Customer.Address.State);
            }
        }

        [Fact]
        public void DevicePagesListThePlugInsAndSaveTheChoice()
        {
            // A new folder name under the base directory keeps runs from sharing plug-ins. Because
            // the folder is under the base directory, the saved paths can be made relative to it.
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices" + Guid.NewGuid().ToString("N"));
            string plugIn = Path.Combine(root, "Sim", "Enterprise.Tests.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(plugIn));
            // The copied assembly is the one that holds SimCardDevice, so the pages find their
            // simulated devices in it.
            File.Copy(typeof(SimCardDevice).Assembly.Location, plugIn);
            // The settings file sits inside the test folder, so the finally block deletes it too.
            Settings settings = Settings.Load(Path.Combine(root, "test.settings"));
            try
            {
                VirtualCheckDevicesCtrl checks = new VirtualCheckDevicesCtrl { DevicePath = root, Settings = settings };
                CreditCardDevicesCtrl cards = new CreditCardDevicesCtrl { DevicePath = root, Settings = settings };
                using (Ui.Host(checks))
                using (Ui.Host(cards))
                {
                    CheckedListBox checkList = Ui.Find<CheckedListBox>(checks, "clbDevices");
                    Assert.Equal("Simulated check scanner", checkList.Items[0]);
                    // This checks the simulated scanner. Item 0 is the only real device, and it is
                    // the one Save must store.
                    checkList.SetItemChecked(0, true);
                    // Checking another device unchecks the one checked before.
                    checkList.Items.Add("Another scanner");
                    checkList.SetItemChecked(1, true);
                    checkList.SetItemChecked(0, true);
                    Assert.Equal(new[] { 0 }, checkList.CheckedIndices.Cast<int>());
                    checks.Save();
                    Ui.Find<CheckedListBox>(cards, "clbDevices").SetItemChecked(0, true);
                    cards.Save();
                }
                // The saved paths are relative to the base directory: the plug-in's full path with
                // that prefix cut off.
                string relative = plugIn.Substring(AppDomain.CurrentDomain.BaseDirectory.Length);
                // The check page stores the path in lower case, while the card page keeps its
                // case.
                Assert.Equal(relative.ToLower(), settings.CheckDeviceAssemblyPath);
                Assert.Equal(relative, settings.CreditCardDeviceAssemblyPath);

                // A new page reading the same Settings must start with the saved device already
                // checked.
                CreditCardDevicesCtrl again = new CreditCardDevicesCtrl { DevicePath = root, Settings = settings };
                using (Ui.Host(again))
                {
                    Assert.Equal("Simulated card reader", Ui.Find<CheckedListBox>(again, "clbDevices").CheckedItems[0]);
                }
            }
            finally
            {
                // The recursive delete removes the plug-in copy and the settings file together.
                Directory.Delete(root, true);
            }
        }
    }
}
