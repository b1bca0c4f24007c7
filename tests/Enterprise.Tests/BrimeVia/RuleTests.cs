/*
 * Each test builds a request with the Desk helpers, changes one thing according to its string
 * parameter, and sends it through frmMain.ProcessRequest with a TestGateway running. The result is
 * then read from the MessageState: its Complete handle shows whether the caller has been answered,
 * and ReturnValue and Message._response carry the result code.
 */
using System.Linq;
using System.Windows.Forms;
using BrimeVia;
using CommonCL;
using NorvaRen.Client;
using NorvaRen.VAN;
using Xunit;
using static Enterprise.Tests.BrimeVia.Desk;

namespace Enterprise.Tests.BrimeVia
{
    /// <summary>
    /// The rules the jobs rest on: which requests open the payment window and which go straight to
    /// the gateway, and what the caller gets when no answer comes back.
    /// </summary>
    [Collection("WinForms")]
    public class RuleTests
    {
        /// <summary>
        /// Sale, multi-payment and vault requests need entry, so they must leave the window visible
        /// with nothing sent; a void or a status query must be answered after a single gateway
        /// request, with no window shown.
        /// </summary>
        [Theory]
        [InlineData("sale", true)]
        [InlineData("multi", true)]
        [InlineData("vault", true)]
        [InlineData("void", false)]
        [InlineData("query", false)]
        public void RequestOpensTheWindowOnlyWhenSomethingIsToBeEntered(string kind, bool window)
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Start())
            {
                // Only the void uses type 04; vault and query requests drop the payments so that
                // their operation is the whole request.
                Request_v1 request = Payment(kind == "void" ? "04" : "01", 5);
                if (kind == "multi")
                {
                    request.Payments = new[] { request.Payments[0], NewPayment("01", 6, "T2") };
                }
                if (kind == "vault" || kind == "query")
                {
                    request.Payments = null;
                    request.VaultOperation = kind == "vault" ? new Request_v1.VaultOperationType { VaultStorage = new Request_v1.VaultStorageType() } : null;
                    request.TransactionStatusQueries = kind == "query" ? new[] { new Request_v1.TransactionStatusQueryType { TransactionID = "T0" } } : null;
                }
                frmMain.MessageState ms = main.ProcessRequest(request.ToXml());
                // The loop stops on whichever comes first, the answer or a visible window;
                // WaitOne(0) tests the handle without waiting.
                Pump(() => ms.Complete.WaitOne(0) || Application.OpenForms.OfType<frmWizardView>().Any(f => f.Visible));

                Assert.Equal(window, Application.OpenForms.OfType<frmWizardView>().Any(f => f.Visible));
                Assert.Equal(!window, ms.Complete.WaitOne(0));
                Assert.Equal(window ? 0 : 1, gateway.Sent.Length);
                if (kind == "void")
                {
                    Assert.Equal("REF0", gateway.Sent[0].CreditCardPayments[0].TransactionBase.VANReference);
                }
            }
        }

        /// <summary>
        /// Each row ends the request a different way and names the MODULE_RESULTS value expected;
        /// the caller gets its number as ReturnValue and its name as the message.
        /// </summary>
        [Theory]
        [InlineData("cancel", ModuleResult.MODULE_RESULTS.CANCELLED)]
        [InlineData("inactivity", ModuleResult.MODULE_RESULTS.TIMEOUT)]
        [InlineData("server error", ModuleResult.MODULE_RESULTS.INVALID_RESPONSE)]
        [InlineData("unreadable request", ModuleResult.MODULE_RESULTS.INVALID_RESPONSE)]
        [InlineData("no gateway", ModuleResult.MODULE_RESULTS.EXCEPTION_OCCURRED)]
        public void CallerGetsAResultCodeWhenNoAnswerComesBack(string what, ModuleResult.MODULE_RESULTS result)
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Start())
            {
                // The server-error case uses a void (04) so that it goes straight to the gateway
                // with no window; the gateway answers with an approval whose ResponseCode is 500.
                string request = Payment(what == "server error" ? "04" : "01", 5).ToXml();
                if (what == "server error")
                {
                    gateway.Answer = r =>
                    {
                        VanResponse_v1 answer = TestGateway.Approve(r);
                        answer.ServerResponse.ResponseCode = 500;
                        return answer;
                    };
                }
                if (what == "no gateway")
                {
                    // Disposing the gateway before the request leaves nothing listening, so the
                    // call fails and must give EXCEPTION_OCCURRED.
                    gateway.Dispose();
                }
                // <Request_v1> is an unclosed element, so the request can't be read as XML.
                frmMain.MessageState ms = main.ProcessRequest(what == "unreadable request" ? "<Request_v1>" : request);
                if (what == "cancel")
                {
                    Click(Open<frmWizardView>(), "btnCancel");
                }
                if (what == "inactivity")
                {
                    // A short PaDssTimeoutInterval makes the open window give up for inactivity
                    // almost at once, which must give TIMEOUT.
                    Open<frmWizardView>().PaDssTimeoutInterval = 100;
                }

                Assert.True(Answered(ms));
                Assert.Equal((int)result, ms.ReturnValue);
                Assert.Equal(result.ToString(), ms.Message._response);
            }
        }
    }
}
