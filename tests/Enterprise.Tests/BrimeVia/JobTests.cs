/*
 * Drives the module's jobs end to end: each test starts a TestGateway and the main window, passes
 * frmMain.ProcessRequest a request built with the Desk helpers, fills and submits the payment
 * window through its named controls, and then checks both what the gateway received (gateway.Sent,
 * gateway.Requests) and what the caller got back in the MessageState. Several tests set static
 * state in GlobalVariables, frmMain and CAPIFactory, and some reset it to null at the end. The
 * WinForms collection keeps these tests from running in parallel with others that share that
 * state. The nested using blocks dispose the window before the gateway.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using BrimeVia;
using CommonCL;
using CommonCtrl;
using NorvaRen.Client;
using NorvaRen.VAN;
using Xunit;
using static Enterprise.Tests.BrimeVia.Desk;
using static Enterprise.Tests.CardPresent.CardPresentFixture;

namespace Enterprise.Tests.BrimeVia
{
    /// <summary>
    /// The module's jobs, each from a client request (or the main window's menu) through the
    /// payment window and the controller to a gateway the test runs, and back to the caller.
    /// </summary>
    [Collection("WinForms")]
    public class JobTests
    {
        /// <summary>
        /// Each row pairs a transaction type code with the title the window shows for it; the same
        /// keyed card must reach the gateway carrying that code and the amount 25.5 unchanged.
        /// </summary>
        [Theory]
        [InlineData("01", "Sale")]
        [InlineData("02", "Authorization")]
        [InlineData("03", "Capture by reference")]
        [InlineData("05", "Force")]
        [InlineData("06", "Credit by reference")]
        [InlineData("07", "Credit")]
        public void KeyedCardPaymentReachesTheGatewayAndItsAnswerTheCaller(string type, string title)
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Start())
            {
                // The request goes in as XML, as a client would send it; ms is what the caller
                // receives once the job ends.
                frmMain.MessageState ms = main.ProcessRequest(Payment(type, 25.5).ToXml());
                frmWizardView view = Open<frmWizardView>();
                Assert.Equal("PCD - " + title, view.Text);
                // The payment kind on the first page is left at its default, so btnNext leads
                // straight to card entry.
                Click(view, "btnNext");
                KeyCard(view, "4111111111111111");
                Click(view, "btnSubmit");

                Assert.True(Answered(ms));
                Assert.Equal(0, ms.ReturnValue);
                Assert.Equal("APPROVED", Response(ms).PaymentResponses[0].Response.ResponseMessage);
                // Single() also proves that exactly one gateway request carried exactly one card
                // payment for this one-payment request.
                VanRequest_v1.CreditCardPaymentType sent = gateway.Sent.Single().CreditCardPayments.Single();
                Assert.Equal("4111111111111111", sent.CardNumber);
                Assert.Equal(type, sent.TransactionBase.TransactionType);
                Assert.Equal(25.5, sent.TransactionBase.Amount);
                Assert.Equal("APP1", gateway.Sent.Single().ApplicationProfile.Application.ApplicationID);
                // The merchant is checked on the account query found among gateway.Requests, not
                // on the payment request itself.
                Assert.Equal("M1", gateway.Requests.First(r => r.AccountQuery != null).AccountQuery.Merchant.MerchantID);
            }
        }

        /// <summary>
        /// Both buttons must deliver the same routing and account numbers; only the scanned check
        /// carries an ExternalDevice with ID 8, and the keyed one carries none.
        /// </summary>
        [Theory]
        [InlineData("btnVirtualCheck", false)]
        [InlineData("btnCheck21", true)]
        public void CheckPaymentIsSentAsAchOrScannedCheck(string button, bool scanned)
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Start())
            {
                // _virtualCheckDevice is static on frmMain and is replaced by the simulated
                // device; in the scanned case nothing is keyed, so the numbers asserted below can
                // only come from this device.
                frmMain._virtualCheckDevice = new Controls.SimCheckDevice();
                frmMain.MessageState ms = main.ProcessRequest(Payment("01", 40).ToXml());
                frmWizardView view = Open<frmWizardView>();
                Find<RadioButton>(view, button).Checked = true;
                // Originators is nulled while btnNext builds the check page, then given one WEB
                // originator before the transaction class is picked as the first item of
                // ddlTranType.
                GlobalVariables.Originators = null;
                Click(view, "btnNext");
                GlobalVariables.Originators = new List<VanRequest_v1.VirtualCheckPaymentType.OriginatorType> { new VanRequest_v1.VirtualCheckPaymentType.OriginatorType { TranType = "WEB" } };
                DropDownFieldCtrl classes = Find<DropDownFieldCtrl>(view, "ddlTranType");
                classes.Value = classes.Items[0];
                if (scanned)
                {
                    Click(view, "btnScan");
                }
                else
                {
                    Find<FormFieldCtrl>(view, "ffRoutingNumber").Value = "011000015";
                    Find<FormFieldCtrl>(view, "ffAccountNumber").Value = "12345678";
                }
                Find<FormFieldCtrl>(view, "ffFullName").Value = "Ada Lovelace";
                Click(view, "btnSubmit");

                Assert.True(Answered(ms));
                VanRequest_v1.VirtualCheckPaymentType sent = gateway.Sent.Single().VirtualCheckPayments.Single();
                Assert.Equal("011000015", sent.RoutingNumber);
                Assert.Equal("12345678", sent.AccountNumber);
                // A null ExternalDevice maps to null, so the keyed case passes only if no device
                // is attached at all.
                Assert.Equal(scanned ? "8" : null, sent.ExternalDevice == null ? null : sent.ExternalDevice.DeviceID);
                Assert.Equal("A", Response(ms).PaymentResponses[0].Response.ResponseIndicator);
            }
        }

        /// <summary>
        /// Two payments in one request show as rows of a list; each row is edited in its own child
        /// window, opened by double-clicking the row, and the parent's btnSubmit then sends both
        /// payments in a single gateway request.
        /// </summary>
        [Fact]
        public void MultiPaymentSendsEveryEditedRow()
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Start())
            {
                Request_v1 request = Payment("01", 10, "A");
                request.Payments = new[] { request.Payments[0], NewPayment("01", 20, "B") };
                frmMain.MessageState ms = main.ProcessRequest(request.ToXml());
                frmWizardView view = Open<frmWizardView>();
                ListView list = First<ListView>(view);
                for (int row = 0; row < 2; row++)
                {
                    // A for loop shares one row variable across iterations, so the callback gets
                    // its own copy in index.
                    int index = row;
                    // The handler is registered before the double-click below, which is what shows
                    // the child window.
                    WhenShown<frmWizardView>(child =>
                    {
                        // Row 0 is paid by card and row 1 by check, so the gateway request must
                        // hold exactly one of each.
                        Find<RadioButton>(child, index == 0 ? "btnCreditCard" : "btnVirtualCheck").Checked = true;
                        GlobalVariables.Originators = new List<VanRequest_v1.VirtualCheckPaymentType.OriginatorType> { new VanRequest_v1.VirtualCheckPaymentType.OriginatorType { TranType = "WEB" } };
                        Click(child, "btnNext");
                        if (index == 0)
                        {
                            KeyCard(child, "5454545454545454");
                        }
                        else
                        {
                            DropDownFieldCtrl classes = Find<DropDownFieldCtrl>(child, "ddlTranType");
                            classes.Value = classes.Items[0];
                            Find<FormFieldCtrl>(child, "ffRoutingNumber").Value = "011000015";
                            Find<FormFieldCtrl>(child, "ffAccountNumber").Value = "12345678";
                            Find<FormFieldCtrl>(child, "ffFullName").Value = "Ada Lovelace";
                        }
                        Click(child, "btnSubmit");
                        // The child must be hidden once submitted, handing control back to the
                        // parent list.
                        Assert.False(child.Visible);
                    }, view);
                    list.Items[row].Selected = true;
                    // OnDoubleClick is protected on Control, so reflection raises the list's
                    // double-click on the selected row just as a user would.
                    typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
                }
                Click(view, "btnSubmit");

                Assert.True(Answered(ms));
                VanRequest_v1 sent = gateway.Sent.Single();
                Assert.Equal("5454545454545454", sent.CreditCardPayments.Single().CardNumber);
                // Row 1 is the payment of 20 and was paid by check, so the check carries 20 and
                // the card carries the other row.
                Assert.Equal(20, sent.VirtualCheckPayments.Single().TransactionBase.Amount);
                Assert.Equal(2, Response(ms).PaymentResponses.Length);
            }
        }

        /// <summary>
        /// A request with no payments and a CREATE vault operation opens the Vault window; what is
        /// entered reaches the gateway as VaultProcess.Data, and the caller gets back the GUID the
        /// gateway answers with.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void VaultStoresACardOrAnAccount(bool account)
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Start())
            {
                Request_v1 request = Payment("01", 0);
                // With Payments removed, the vault operation is the request's only job.
                request.Payments = null;
                request.VaultOperation = new Request_v1.VaultOperationType { VaultStorage = new Request_v1.VaultStorageType { Service = Request_v1.VaultStorageType.VaultServiceType.CREATE } };
                request.VaultOperation.Merchant.MerchantID = "M1";
                request.VaultOperation.Merchant.MerchantKey = "K1";
                frmMain.MessageState ms = main.ProcessRequest(request.ToXml());
                frmWizardView view = Open<frmWizardView>();
                Assert.Equal("PCD - Vault", view.Text);
                Find<RadioButton>(view, account ? "btnVirtualCheck" : "btnCreditCard").Checked = true;
                Click(view, "btnNext");
                string expiry = null;
                if (account)
                {
                    Find<FormFieldCtrl>(view, "ffRoutingNumber").Value = "011000015";
                    Find<FormFieldCtrl>(view, "ffAccountNumber").Value = "12345678";
                    DropDownFieldCtrl type = Find<DropDownFieldCtrl>(view, "ddlAccountType");
                    type.Value = type.Items[0];
                }
                else
                {
                    Find<FormFieldCtrl>(view, "ffCardNumber").Value = "4111111111111111";
                    // SetExpiry fills the expiry fields and returns the text that must follow the
                    // card number in the vault data.
                    expiry = Controls.Ui.SetExpiry(view, 12);
                }
                Click(view, "btnSubmit");

                Assert.True(Answered(ms));
                // Fields are joined with |: for the account, routing number, account number and
                // DDA (the first item of ddlAccountType) give 011000015|12345678|DDA; for the
                // card, the number is followed by the expiry that SetExpiry returned.
                Assert.Equal(account ? "011000015|12345678|DDA" : "4111111111111111|" + expiry, gateway.Sent.Single().VaultProcess.Data);
                Assert.Equal("G1", Response(ms).VaultResponse.GUID);
            }
        }

        /// <summary>
        /// A payment whose VaultStorage asks to RETRIEVE G1 needs no card entry: with CVVPrompt set
        /// only the CVV dialog is shown, and the payment goes to the gateway carrying the GUID and
        /// the typed CVV.
        /// </summary>
        [Fact]
        public void StoredCardSaleAsksForTheCvvAndGoesStraightToTheGateway()
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Start())
            {
                Request_v1 request = Payment("01", 12);
                request.Payments[0].VaultStorage = new Request_v1.VaultStorageType { GUID = "G1", Service = Request_v1.VaultStorageType.VaultServiceType.RETRIEVE };
                request.UI.SinglePayment.CVVPrompt = true;
                // The handler is registered before ProcessRequest because no payment window is
                // opened first; the CVV dialog is the only window this job shows.
                WhenShown<CreditCardCtrlCL.frmCvv>(cvv =>
                {
                    Find<FormFieldCtrl>(cvv, "ffCvv").Value = "456";
                    Click(cvv, "btnSubmit");
                });
                frmMain.MessageState ms = main.ProcessRequest(request.ToXml());

                Assert.True(Answered(ms));
                VanRequest_v1.CreditCardPaymentType sent = gateway.Sent.Single().CreditCardPayments.Single();
                Assert.Equal("456", sent.CVV);
                Assert.Equal("G1", sent.VaultStorage.GUID);
            }
        }

        /// <summary>
        /// The gateway answers with CVV result N, and the frmAvsCvvVoid prompt follows: voiding
        /// sends a second request, type 04 with the first answer's reference REFT1, while keeping
        /// leaves the approval as the caller's answer.
        /// </summary>
        [Theory]
        [InlineData(true, "Transaction has been voided")]
        [InlineData(false, "APPROVED")]
        public void CvvFailureIsVoidedOrKeptAsTheUserChooses(bool voidIt, string message)
        {
            using (TestGateway gateway = new TestGateway { CvvResult = "N" })
            using (frmMain main = Start())
            {
                frmMain.MessageState ms = main.ProcessRequest(Payment("01", 30).ToXml());
                frmWizardView view = Open<frmWizardView>();
                Click(view, "btnNext");
                KeyCard(view, "4111111111111111", "000");
                // The handler must be in place before btnSubmit, since the prompt appears only
                // after the gateway answers the submit.
                WhenShown<frmAvsCvvVoid>(prompt => Click(prompt, voidIt ? "btnVoid" : "btnKeep"));
                Click(view, "btnSubmit");

                Assert.True(Answered(ms));
                Assert.Equal(message, Response(ms).PaymentResponses[0].Response.ResponseMessage);
                // A void makes two gateway requests (the sale, then the void); keeping makes one.
                Assert.Equal(voidIt ? 2 : 1, gateway.Sent.Length);
                if (voidIt)
                {
                    Assert.Equal("04", gateway.Sent[1].CreditCardPayments[0].TransactionBase.TransactionType);
                    Assert.Equal("REFT1", gateway.Sent[1].CreditCardPayments[0].TransactionBase.VANReference);
                }
            }
        }

        /// <summary>
        /// The same choice for a vault-stored card: the prompt comes straight from ProcessRequest,
        /// with no payment window opened.
        /// </summary>
        [Theory]
        [InlineData(true, "Transaction has been voided")]
        [InlineData(false, "APPROVED")]
        public void StoredCardCvvFailureAsksWithoutTheWizard(bool voidIt, string message)
        {
            using (TestGateway gateway = new TestGateway { CvvResult = "N" })
            using (frmMain main = Start())
            {
                Request_v1 request = Payment("01", 30);
                request.Payments[0].VaultStorage = new Request_v1.VaultStorageType { GUID = "G1", Service = Request_v1.VaultStorageType.VaultServiceType.RETRIEVE };
                WhenShown<frmAvsCvvVoid>(prompt => Click(prompt, voidIt ? "btnVoid" : "btnKeep"));
                frmMain.MessageState ms = main.ProcessRequest(request.ToXml());

                Assert.True(Answered(ms));
                Assert.Equal(message, Response(ms).PaymentResponses[0].Response.ResponseMessage);
                Assert.Equal(voidIt ? 2 : 1, gateway.Sent.Length);
            }
        }

        /// <summary>
        /// The Sale entry in the first menu opens the same payment window with no client request
        /// behind it, so the answer is shown in frmQuickTransactionResponse rather than returned to
        /// a caller.
        /// </summary>
        [Fact]
        public void QuickSaleFromTheMenuShowsTheGatewaysAnswer()
        {
            using (TestGateway gateway = new TestGateway())
            using (frmMain main = Start())
            {
                main.Show();
                ToolStripMenuItem quick = (ToolStripMenuItem)main.MainMenuStrip.Items[0];
                quick.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Sale").PerformClick();
                frmWizardView view = Open<frmWizardView>();
                Click(view, "btnNext");
                KeyCard(view, "4111111111111111");
                // The amount sent is the subtotal typed here (9.99); no request supplies the
                // merchant, so M1 must come from the module's own setup.
                Find<FormFieldCtrl>(view, "ffSubtotal").Value = "9.99";
                Find<FormFieldCtrl>(view, "ffFirstName").Value = "Ada";
                Find<FormFieldCtrl>(view, "ffLastName").Value = "Lovelace";
                Click(view, "btnSubmit");

                frmQuickTransactionResponse answer = Open<frmQuickTransactionResponse>();
                Assert.Equal("APPROVED", answer.Message);
                Assert.Equal("A00000", answer.Code);
                VanRequest_v1.CreditCardPaymentType sent = gateway.Sent.Single().CreditCardPayments.Single();
                Assert.Equal("M1", sent.Merchant.MerchantID);
                Assert.Equal(9.99, sent.TransactionBase.Amount);
            }
        }

        /// <summary>
        /// Two sales are made directly through the card-present service; a void by reference and a
        /// batch close then go through ProcessRequest and must be answered by that service, with
        /// the test's gateway seeing neither.
        /// </summary>
        [Fact]
        public void EmvVoidAndBatchCloseGoToTheCardPresentService()
        {
            using (TestGateway gateway = new TestGateway())
            using (CardPresent.CardPresentFixture cardPresent = new CardPresent.CardPresentFixture())
            using (frmMain main = Start())
            {
                // As BrimeVia's start composes it, with the stand-in's address and module folder.
                string merchant = "M" + Guid.NewGuid().ToString("N");
                CAPIFactoryProject.CAPIFactory.CAPIInstance.Initialize(Dictionary("ClientID", "C1", "ClientKey", "CK1", "MerchantID", merchant, "MerchantKey", "K1"),
                    Dictionary("TerminalModule", "TORDALOR.SwipeTerminal", "TerminalModuleFolder", cardPresent.ModuleFolder, "GatewayUrl", cardPresent.GatewayUrl), Dictionary());
                TORDALOR.CardPresent.API.IApiDictionary sale = null;
                // sale ?? r keeps only the first response, so the void below uses the reference of
                // the 12.34 sale, not the 5.00 one.
                GlobalVariables.cardPresentEMVService.OnTransactionResponseReceived += r => sale = sale ?? r;
                System.Threading.Tasks.Task selling = GlobalVariables.cardPresentEMVService.Sale(Dictionary("Transaction.Amount", "12.34",
                    "Transaction.EncryptedSwipeData", "%B4111111111111111^CARD/TEST^3012101000000000000000000?;4111111111111111=30121010000000000000?"));
                // Each sale is waited out before the next starts, so the first response is certain
                // to be the 12.34 sale's.
                Pump(() => selling.IsCompleted);
                selling = GlobalVariables.cardPresentEMVService.Sale(Dictionary("Transaction.Amount", "5.00",
                    "Transaction.EncryptedSwipeData", "%B4111111111111111^CARD/TEST^3012101000000000000000000?;4111111111111111=30121010000000000000?"));
                Pump(() => selling.IsCompleted);

                // A type 04 void for the first sale's amount and reference, under the same fresh
                // merchant ID.
                Request_v1 voiding = Payment("04", 12.34);
                voiding.Payments[0].Merchant.MerchantID = merchant;
                voiding.Payments[0].TransactionBase.VANReference = sale.Get("Transaction.Reference");
                frmMain.MessageState ms = main.ProcessRequest(voiding.ToXml());
                Assert.True(Answered(ms));
                Assert.Contains("VOIDED", Response(ms).PaymentResponses[0].Response.ResponseMessage);

                Request_v1 closing = Payment("01", 0);
                closing.Payments = null;
                closing.Batch = new Request_v1.BatchType();
                closing.Batch.Merchant.MerchantID = merchant;
                closing.Batch.Merchant.MerchantKey = "K1";
                ms = main.ProcessRequest(closing.ToXml());
                Assert.True(Answered(ms));
                Assert.Equal("BATCH CLOSED", Response(ms).BatchResponse.Response.ResponseMessage);
                Assert.Equal("A", Response(ms).BatchResponse.Response.ResponseIndicator);
                // Neither the void nor the batch may reach the test's gateway.
                Assert.Empty(gateway.Sent.Where(r => r.Batch != null || r.CreditCardPayments != null));
                // The static service is cleared so that later tests don't reach this fixture once
                // it is disposed.
                GlobalVariables.cardPresentEMVService = null;
            }
        }

        /// <summary>
        /// A chip sale on the simulated IPP320 pad goes to the card-present service; with automatic
        /// EMV receipts on, the module then fetches the receipt data from a separately started
        /// gateway process and writes an HTML receipt named after the transaction reference.
        /// </summary>
        [Fact]
        public void ChipSaleOnTheIpp320WritesTheEmvReceiptOfTheCardPresentTransaction()
        {
            // Going back one second lets a receipt written within the same second as the start
            // still pass the timestamp check below.
            DateTime start = DateTime.Now.AddSeconds(-1);
            using (TestGateway gateway = new TestGateway())
            using (CardPresent.CardPresentFixture cardPresent = new CardPresent.CardPresentFixture())
            using (frmMain main = Start())
            {
                // The payment gateway stand-in, run from a copy whose App.config names this card-present stand-in.
                DirectoryInfo bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
                string copy = Path.Combine(Path.GetTempPath(), "gateway-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(copy);
                // The test's bin folder sits five levels below the repository root; the gateway
                // build is taken from stubs/Gateway/bin under the same configuration folder name
                // (bin.Parent.Name) and net48.
                foreach (string file in Directory.GetFiles(Path.Combine(bin.Parent.Parent.Parent.Parent.Parent.FullName, "stubs", "Gateway", "bin", bin.Parent.Name, "net48")))
                {
                    File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
                }
                XDocument config = XDocument.Load(Path.Combine(copy, "Gateway.exe.config"));
                // Only the CardPresent.GatewayUrl setting is rewritten; Single throws if the
                // config has no such key or more than one.
                config.Descendants("add").Single(a => (string)a.Attribute("key") == "CardPresent.GatewayUrl").SetAttributeValue("value", cardPresent.GatewayUrl);
                config.Save(Path.Combine(copy, "Gateway.exe.config"));
                // Port 0 lets the OS pick a free loopback port, which is read and then released so
                // the gateway process can bind it from its command-line argument.
                TcpListener port = new TcpListener(IPAddress.Loopback, 0);
                port.Start();
                string vanUrl = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
                port.Stop();
                Process van = Process.Start(new ProcessStartInfo(Path.Combine(copy, "Gateway.exe"), vanUrl) { UseShellExecute = false, RedirectStandardOutput = true });
                try
                {
                    // This blocks until the process writes its first line, which is taken as the
                    // sign that it is ready for requests.
                    van.StandardOutput.ReadLine();
                    GlobalVariables._settings.AutomaticallyPrintEMVReceipt = true;
                    RBA_SDK.SimulatedPad.Settings = new RBA_SDK.PadSettings();
                    // The terminal module is loaded from the fixture's module folder, so
                    // TORDALOR.dll is copied into it.
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TORDALOR.dll"), Path.Combine(cardPresent.ModuleFolder, "TORDALOR.dll"));
                    // A new SEDCAPI replaces the shared CAPIInstance and is then initialized with
                    // the IPP320 terminal and the serial settings for the simulated pad.
                    CAPIFactoryProject.CAPIFactory.CAPIInstance = new CAPIFactoryProject_CAPI.SEDCAPI(new CommonCL.EventLog(null, false));
                    CAPIFactoryProject.CAPIFactory.CAPIInstance.Initialize(Dictionary("ClientID", "C1", "ClientKey", "CK1", "MerchantID", "M1", "MerchantKey", "K1"),
                        Dictionary("TerminalModule", "TORDALOR.Ingenico.IPP320", "TerminalModuleFolder", cardPresent.ModuleFolder, "GatewayUrl", cardPresent.GatewayUrl),
                        Dictionary("ComPort", "COM1", "BaudRate", "19200", "DataBits", "8", "Parity", "0", "StopBits", "1", "FlowControl", "0"));
                    frmMain.MessageState ms = main.ProcessRequest(Payment("11", 23.45).ToXml());
                    frmWizardView view = Open<frmWizardView>();
                    // The window has its application profile from the test's gateway; the receipt
                    // query goes to the stand-in.
                    Van.Url = vanUrl;
                    Click(view, "btnNext");
                    Click(view, "btnSwipe");

                    Assert.True(Answered(ms));
                    string reference = Response(ms).PaymentResponses[0].TransactionResponse.VANReference;
                    // The CP prefix shows the reference came from the card-present service, not
                    // from the test's gateway.
                    Assert.StartsWith("CP", reference);
                    // The receipt is named after the reference plus _EMV.htm, in a Receipts folder
                    // under the user's local application data.
                    string receipt = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Contoso Merchant Services", "CytaNix", "Receipts", reference + "_EMV.htm");
                    Assert.True(File.GetLastWriteTime(receipt) >= start);
                    string html = File.ReadAllText(receipt);
                    Assert.Contains("<td>" + reference + "</td>", html);
                    Assert.Contains("<td>23.45</td>", html);
                    // AID (tag 84), application label (50) and TVR (95) as the pad sent them.
                    Assert.Contains("<td>a0000000031010</td>", html);
                    Assert.Contains("<td>CREDIT</td>", html);
                    Assert.Contains("<td>0000000000</td>", html);
                }
                finally
                {
                    // The finally block stops the gateway process and clears the static service
                    // even when an assertion fails.
                    van.Kill();
                    GlobalVariables.cardPresentEMVService = null;
                }
            }
        }

        /// <summary>
        /// The receipt ID is filtered to form the file name (R/1:2 gives R12 and R&lt;3&gt; gives
        /// R3), followed by _Customer.htm; the language chooses the template, which decides the
        /// heading.
        /// </summary>
        [Theory]
        [InlineData("EN", "R/1:2", "R12_Customer.htm", "Customer copy")]
        [InlineData("FR-ca", "R<3>", "R3_Customer.htm", "Copie du client")]
        public void ReceiptIsRenderedThroughItsTemplateUnderAFilteredName(string language, string id, string file, string heading)
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Contoso Merchant Services", "CytaNix", "Receipts", file);
            // Deleting the file first means the file read below can only be the one PrintReceipt
            // writes.
            File.Delete(path);
            Response_v1.ReceiptType receipt = new Response_v1.ReceiptType
            {
                ReceiptID = id,
                ReceiptTypeID = "Standard",
                Language = language,
                ReceiptData = new[] { new Response_v1.NameValueType { Name = "Amount", Value = "25.50" } }
            };
            using (frmWizardView view = new frmWizardView())
            {
                // Mono opens no document with Process.Start (the shell's file open): it throws
                // once the customer copy is written.
                Exception opened = Record.Exception(() => view.PrintReceipt(receipt));
                // Either no exception or a Win32Exception is accepted; in both cases the file must
                // already have been written.
                Assert.True(opened == null || opened is Win32Exception);
            }
            string html = File.ReadAllText(path);
            Assert.Contains(heading, html);
            Assert.Contains("<td>25.50</td>", html);
        }

        /// <summary>
        /// With the welcome screen enabled, showing main brings up FenrerixWelcomeScreen; ticking
        /// cbDoNotDisplayAgain and pressing OK must save DoNotDisplayFenrerixWelcomeScreen in the
        /// user config file that SED2 names.
        /// </summary>
        [Fact]
        public void WelcomeScreenShowsUntilTheUserAsksNotToSeeItAgain()
        {
            using (frmMain main = Start(welcome: true))
            {
                bool shown = false;
                WhenShown<FenrerixWelcomeScreen>(welcome =>
                {
                    shown = true;
                    Find<CheckBox>(welcome, "cbDoNotDisplayAgain").Checked = true;
                    Click(welcome, "btnOK");
                });
                main.Show();
                // This waits until the handler has run and the screen has closed, so the setting
                // is checked only after the dialog is gone.
                Pump(() => shown && !Application.OpenForms.OfType<FenrerixWelcomeScreen>().Any());

                Assert.True(shown);
                Assert.True(Settings.Load(new Installer.SED2(new CommonCL.EventLog(null, false)).UserConfigFile).DoNotDisplayFenrerixWelcomeScreen);
            }
        }

        [Fact]
        public void LogsOlderThanAMonthAreDeletedAtStart()
        {
            // Two logs are placed in the temp brimevia-logs folder, one of them dated two months
            // back; starting main must delete only that one.
            string logs = Path.Combine(Path.GetTempPath(), "brimevia-logs");
            Directory.CreateDirectory(logs);
            string old = Path.Combine(logs, "old.log");
            string recent = Path.Combine(logs, "recent.log");
            File.WriteAllText(old, "x");
            File.WriteAllText(recent, "x");
            // Mono reports a file's last write as its creation time on Linux.
            File.SetCreationTime(old, DateTime.Now.AddMonths(-2));
            File.SetLastWriteTime(old, DateTime.Now.AddMonths(-2));
            using (frmMain main = Start())
            {
                // Deletion may finish after Start returns, so the loop is pumped until the old
                // file disappears; the recent one must survive.
                Pump(() => !File.Exists(old));
                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
            }
        }
    }
}
