using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrimeVia;
using CommonCL;
using NorvaRen.Client;
using NorvaRen.VAN;
using Xunit;

namespace Enterprise.Tests.BrimeVia
{
    /// <summary>
    /// A gateway for one test on a free loopback port (CommonCL.Van is pointed at it): keeps the
    /// requests it gets and answers each with <see cref="Answer"/>, by default approving every
    /// payment and vault operation and naming the requesting application's profile. Disposing it
    /// also closes the windows the test left open.
    /// </summary>
    sealed class TestGateway : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public readonly List<VanRequest_v1> Requests = new List<VanRequest_v1>();
        public Func<VanRequest_v1, VanResponse_v1> Answer = Approve;
        public string CvvResult = "M";

        public TestGateway()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Van.Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Van.Url);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The requests that carried payments, vault data or queries (not the profile queries).
        /// </summary>
        public VanRequest_v1[] Sent
        {
            get
            {
                lock (Requests)
                {
                    return Requests.Where(r => r.CreditCardPayments != null || r.VirtualCheckPayments != null || r.VaultProcess != null || r.TransactionStatusQueries != null).ToArray();
                }
            }
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                VanRequest_v1 request = VanRequest_v1.FromXml(new StreamReader(context.Request.InputStream).ReadToEnd());
                lock (Requests)
                {
                    Requests.Add(request);
                }
                VanResponse_v1 response = Answer(request);
                foreach (Response_v1.PaymentResponseType payment in response.Response.PaymentResponses ?? new Response_v1.PaymentResponseType[0])
                {
                    payment.TransactionResponse.CVVResult = CvvResult;
                }
                byte[] body = Encoding.UTF8.GetBytes(response.ToXml());
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public static VanResponse_v1 Approve(VanRequest_v1 request)
        {
            VanResponse_v1 response = new VanResponse_v1();
            if (request.ApplicationProfile != null && request.ApplicationProfile.Application != null && request.ApplicationProfile.Application.ApplicationID != null)
            {
                // No profile settings: reading them loads System.Web's query-string parser, which
                // under Mono leaves a test AppDomain reading no configuration file any more.
                response.ApplicationProfileResponse = new VanResponse_v1.ApplicationProfileResposeType { Application = request.ApplicationProfile.Application };
            }
            IEnumerable<Request_v1.PaymentType> payments = (request.CreditCardPayments ?? new VanRequest_v1.CreditCardPaymentType[0]).Cast<Request_v1.PaymentType>()
                .Concat(request.VirtualCheckPayments ?? new VanRequest_v1.VirtualCheckPaymentType[0]);
            response.Response.PaymentResponses = payments.Select((p, i) => new Response_v1.PaymentResponseType
            {
                Response = new Response_v1.ResponseType { ResponseIndicator = "A", ResponseCode = "A0000" + i, ResponseMessage = "APPROVED" },
                TransactionResponse = new Response_v1.TransactionResponseType
                {
                    TransactionID = p.TransactionBase.TransactionID,
                    Amount = p.TransactionBase.Amount,
                    VANReference = "REF" + p.TransactionBase.TransactionID,
                    TransactionPaymentType = p is VanRequest_v1.CreditCardPaymentType ? Response_v1.TransactionPaymentType.CREDITCARD : Response_v1.TransactionPaymentType.VIRTUALCHECK
                }
            }).ToArray();
            if (request.VaultProcess != null)
            {
                response.Response.VaultResponse = new Response_v1.VaultResponseType { Response = new Response_v1.ResponseType { ResponseIndicator = "A" }, GUID = "G1" };
            }
            return response;
        }

        public void Dispose()
        {
            _listener.Close();
            foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
            {
                open.Dispose();
            }
        }
    }

    static class Desk
    {
        /// <summary>
        /// The main window over fresh settings (no welcome screen unless asked for, no devices but
        /// the card plug-in given), with the window's synchronization context on this thread as in
        /// the program.
        /// </summary>
        public static frmMain Start(bool welcome = false, string cardDevice = null)
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Failure = null;
            foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
            {
                open.Dispose();
            }
            string file = new Installer.SED2(new CommonCL.EventLog(null, false)).UserConfigFile;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            Settings settings = Settings.Load(file);
            settings.DoNotDisplayFenrerixWelcomeScreen = !welcome;
            settings.LogDirectory = Path.Combine(Path.GetTempPath(), "brimevia-logs");
            settings.GatewayAccounts = Serializer<GatewayAccountSetting[]>.ToString(new[] { new GatewayAccountSetting { GatewayID = "M1", GatewayKey = "K1", IsDefault = true } });
            settings.CreditCardDeviceAssemblyPath = cardDevice;
            settings.Save();
            GlobalVariables.DeviceType = 0;
            frmMain._creditCardDevice = null;
            frmMain._virtualCheckDevice = null;
            GlobalVariables.cardPresentEMVService = null;
            return new frmMain();
        }

        /// <summary>
        /// A client request for one payment of the given type, with its customer filled in.
        /// </summary>
        public static Request_v1 Payment(string type, double amount, string id = "T1")
        {
            Request_v1 request = new Request_v1();
            request.Application.ApplicationID = "APP1";
            request.Application.ClientID = "C1";
            request.Application.ClientKey = "CK1";
            request.Payments = new[] { NewPayment(type, amount, id) };
            return request;
        }

        public static Request_v1.PaymentType NewPayment(string type, double amount, string id)
        {
            Request_v1.PaymentType payment = new Request_v1.PaymentType();
            payment.Merchant.MerchantID = "M1";
            payment.Merchant.MerchantKey = "K1";
            payment.TransactionBase.TransactionID = id;
            payment.TransactionBase.TransactionType = type;
            payment.TransactionBase.Amount = amount;
            payment.TransactionBase.Reference1 = "ORDER" + id;
            payment.TransactionBase.AuthCode = "123456";
            payment.TransactionBase.VANReference = "REF0";
            payment.Customer = new Request_v1.PersonType
            {
                Name = new Request_v1.NameType { FirstName = "Ada", LastName = "Lovelace" },
                Address = new Request_v1.AddressType { ZipCode = "10001" },
                Company = new Request_v1.CompanyType()
            };
            return payment;
        }

        /// <summary>
        /// Runs the window loop until <paramref name="done"/> holds (at most 20 seconds).
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Application.DoEvents();
        }

        /// <summary>
        /// A fault of a <see cref="WhenShown{T}"/> action (its window is closed).
        /// </summary>
        public static Exception Failure;

        public static bool Answered(frmMain.MessageState ms)
        {
            Pump(() => ms.Complete.WaitOne(0) || Failure != null);
            Assert.Null(Failure);
            return ms.Complete.WaitOne(0);
        }

        /// <summary>
        /// The open window of the type (the last one opened).
        /// </summary>
        public static T Open<T>() where T : Form
        {
            Pump(() => Application.OpenForms.OfType<T>().Any(f => f.Visible));
            return Application.OpenForms.OfType<T>().Last(f => f.Visible);
        }

        /// <summary>
        /// Does <paramref name="act"/> on the first window of the type that shows (a modal one
        /// included) other than <paramref name="except"/>.
        /// </summary>
        public static void WhenShown<T>(Action<T> act, Form except = null) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f != except);
                if (form != null)
                {
                    timer.Stop();
                    timer.Dispose();
                    try
                    {
                        act(form);
                    }
                    catch (Exception ex)
                    {
                        Failure = ex;
                        form.Close();
                    }
                }
            };
            timer.Start();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).First(c => c is T);
        }

        /// <summary>
        /// The first control of the type under <paramref name="parent"/>.
        /// </summary>
        public static T First<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? First<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static void Click(Control parent, string button)
        {
            Find<Button>(parent, button).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Keys a card on the card step (number, CVV, an expiry a year ahead).
        /// </summary>
        public static void KeyCard(Control view, string number, string cvv = "123")
        {
            Find<CommonCtrl.FormFieldCtrl>(view, "ffCardNumber").Value = number;
            Find<CommonCtrl.FormFieldCtrl>(view, "ffCvv").Value = cvv;
            Controls.Ui.SetExpiry(view, 12);
        }

        public static Response_v1 Response(frmMain.MessageState ms)
        {
            return Response_v1.FromXml(ms.Message._response);
        }
    }
}
