/*
 * Tests that the check entry and check vault controls check routing numbers and fill their payment
 * or vault data, hosting each control through Ui.Host. The check entry test also drives the shared
 * GlobalVariables.Originators list, which decides the payment's class and what the class dropdown
 * offers.
 */
using System.Collections.Generic;
using CommonCL;
using CommonCtrl;
using NorvaRen.Client;
using NorvaRen.VAN;
using VirtualCheckCtrlCL;
using Xunit;
using OriginatorType = NorvaRen.VAN.VanRequest_v1.VirtualCheckPaymentType.OriginatorType;

namespace Enterprise.Tests.Controls
{
    /// <summary>
    /// These tests change static state such as GlobalVariables.Originators, so sharing the
    /// collection keeps them from running alongside the other tests in it.
    /// </summary>
    [Collection("WinForms")]
    public class CheckControlTests
    {
        [Fact]
        public void CheckEntryTakesItsClassFromTheOriginatorsOrTheFallbackList()
        {
            GlobalVariables.Originators = null;
            VanRequest_v1.VirtualCheckPaymentType payment = new VanRequest_v1.VirtualCheckPaymentType();
            payment.TransactionBase.CustomerType = Request_v1.CustomerType.Consumer;
            VirtualCheckCtrl ctrl = new VirtualCheckCtrl { VirtualCheckPayment = payment, UI = new Request_v1.SinglePaymentUIType() };
            using (Ui.Host(ctrl))
            {
                FormFieldCtrl routing = Ui.Find<FormFieldCtrl>(ctrl, "ffRoutingNumber");
                routing.Value = "011000015";
                Ui.Find<FormFieldCtrl>(ctrl, "ffAccountNumber").Value = "12345678";
                // With no originators set, a valid routing and account number still leave the
                // entry invalid.
                Assert.False(ctrl.IsValid());

                GlobalVariables.Originators = new List<OriginatorType> { new OriginatorType { TranType = "WEB" }, new OriginatorType { TranType = "CCD" }, new OriginatorType { TranType = "PPD" } };
                Assert.True(ctrl.IsValid());
                // A consumer customer gets PPD out of the three originator classes, and the
                // account type defaults to DDA.
                Assert.Equal("PPD", payment.ClassCode);
                Assert.Equal("DDA", payment.AccountType);
                Assert.Equal("011000015", payment.RoutingNumber);

                // This number changes only the check digit: under 3-7-1 weights it sums to 21
                // instead of 20, which is not a multiple of ten.
                routing.Value = "011000016";
                Assert.False(ctrl.IsValid());

                GlobalVariables.Originators = null;
                Assert.Equal(5, Ui.Find<DropDownFieldCtrl>(ctrl, "ddlTranType").Items.Length);
            }

            // A read-only control must keep the class dropdown disabled even once originators
            // exist.
            VirtualCheckCtrl locked = new VirtualCheckCtrl { VirtualCheckPayment = payment, UI = new Request_v1.SinglePaymentUIType(), ReadOnly = true };
            using (Ui.Host(locked))
            {
                GlobalVariables.Originators = new List<OriginatorType> { new OriginatorType { TranType = "WEB" } };
                Assert.False(Ui.Find<DropDownFieldCtrl>(locked, "ddlTranType").Enabled);
            }
        }

        [Fact]
        public void CheckVaultEntryChecksTheRoutingNumber()
        {
            VanRequest_v1.VaultProcessType vault = new VanRequest_v1.VaultProcessType { Data = "011000015|99887766|SAV" };
            VirtualCheckCtrlCL.VaultCtrl ctrl = new VirtualCheckCtrlCL.VaultCtrl { UI = new Request_v1.VaultOperationUIType(), VaultProcess = vault };
            using (Ui.Host(ctrl))
            {
                FormFieldCtrl routing = Ui.Find<FormFieldCtrl>(ctrl, "ffRoutingNumber");
                // Under the same weights 021000022 sums to 31 and 021000021 to 30, and a valid
                // number replaces only the first field of Data.
                routing.Value = "021000022";
                Assert.False(ctrl.IsValid());

                routing.Value = "021000021";
                Assert.True(ctrl.IsValid());
                Assert.Equal("021000021|99887766|SAV", ctrl.VaultProcess.Data);
            }
        }
    }
}
