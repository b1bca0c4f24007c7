/*
 * Runs the HTTP service over HTTPS on loopback and calls its API as a client would. A client opens
 * a session, posts a base64 request (plain or in an envelope), then polls the message until it is
 * completed. HttpServiceFixture starts the service once per class and answers every message by
 * wrapping its request in a Response element. Tests read and change a session's expiry by reaching
 * into the SessionRepository cache with reflection. They also set the global settings to check the
 * emv endpoint.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CommonCL;
using HttpServiceCL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Enterprise.Tests.HttpService
{
    /// <summary>
    /// Runs <see cref="HttpServiceCL.HttpService"/> on a free loopback port with a certificate made for
    /// that port by Mono's makecert (Mono's HttpListener reads ~/.config/.mono/httplistener/&lt;port&gt;.cer
    /// and .pvk); each received message is answered as the module answers it, by setting its response.
    /// </summary>
    public sealed class HttpServiceFixture : IDisposable
    {
        /// <summary>
        /// Path of the certificate without its extension; .cer and .pvk are appended when the files
        /// are made and deleted.
        /// </summary>
        private string _certificate;

        public HttpServiceFixture()
        {
            // Now and then Mono's listener on a new port resets every TLS handshake (once in some
            // runs): such a port is left for another.
            for (int attempt = 0; ; attempt++)
            {
                // A free port is found by binding port 0 and releasing it. The certificate for
                // that port is then made before the service starts on it.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "httplistener");
                Directory.CreateDirectory(folder);
                _certificate = Path.Combine(folder, port.ToString());
                // Waiting for makecert to exit ensures both files exist before the listener needs
                // them.
                Process.Start(new ProcessStartInfo("makecert", $"-r -eku 1.3.6.1.5.5.7.3.1 -n CN=localhost -sv {_certificate}.pvk {_certificate}.cer") { UseShellExecute = false, RedirectStandardOutput = true }).WaitForExit();

                Service = new HttpServiceCL.HttpService();
                // A handler answers a message by setting its Response. Here the answer is the
                // request wrapped, so <Sale/> gives <Response><Sale/></Response>.
                Service.OnMessageReceived += (sender, message) => message.Response = "<Response>" + message.Request + "</Response>";
                Service.Start(port);
                // The callback accepts every certificate, because the certificate made with -r is
                // self-signed.
                Client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true })
                {
                    BaseAddress = new Uri($"https://localhost:{port}/api/")
                };
                try
                {
                    // This first GET checks that the TLS handshake works and waits for the
                    // service. A failure surfaces as an AggregateException from Wait.
                    Client.GetAsync("emv").Wait();
                    return;
                }
                catch (AggregateException) when (attempt < 2)
                {
                    // The exception filter lets attempts 0 and 1 retry, so a third failure
                    // propagates and fails the fixture. Dispose releases this attempt's client,
                    // service and certificate files before the loop picks a new port.
                    Dispose();
                }
            }
        }

        public HttpServiceCL.HttpService Service { get; private set; }
        public HttpClient Client { get; private set; }

        public void Dispose()
        {
            Client.Dispose();
            Service.Dispose();
            File.Delete(_certificate + ".cer");
            File.Delete(_certificate + ".pvk");
        }
    }

    [Collection("WinForms")]
    public class MessageControllerTests : IClassFixture<HttpServiceFixture>
    {
        private readonly HttpClient _client;

        public MessageControllerTests(HttpServiceFixture fixture)
        {
            _client = fixture.Client;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task PostedRequestIsHandledAndItsResponsePolledByTheCaller(bool enveloped)
        {
            string id = await OpenSession();
            string request = enveloped ? Envelope("<Sale/>", "T1", "T1") : "<Sale/>";

            Assert.Equal(HttpStatusCode.OK, (await PostMessage(id, request, enveloped)).StatusCode);

            JObject message = null;
            // Polls at most 50 times, 100 ms apart (about five seconds), stopping once IsCompleted
            // is true. A message not yet fetched counts as not completed.
            for (int i = 0; i < 50 && !(message?.Value<bool>("IsCompleted") ?? false); i++)
            {
                await Task.Delay(100);
                message = JObject.Parse(await _client.GetStringAsync("message/" + id));
            }
            Assert.Equal("<Response><Sale/></Response>", message.Value<string>("Response"));
            // Once the message is answered, its stored request is no longer returned.
            Assert.Null(message.Value<string>("Request"));
            // The session still ends within its 30 minutes after a message.
            Assert.InRange(Expire(id) - DateTime.UtcNow, TimeSpan.FromMinutes(29), TimeSpan.FromMinutes(30));
        }

        [Theory]
        [InlineData("open", "", false, HttpStatusCode.BadRequest)]
        [InlineData("open", "T2", true, HttpStatusCode.BadRequest)]
        [InlineData("unknown", "<Sale/>", false, HttpStatusCode.NotFound)]
        [InlineData("expired", "<Sale/>", false, HttpStatusCode.NotFound)]
        public async Task EmptyOrUnopenedRequestOrUnknownOrExpiredSessionIsRefused(string session, string request, bool enveloped, HttpStatusCode status)
        {
            // The rows are an empty request, an envelope sealed with T1 that names T2, an unknown
            // session ID, and a session whose expiry is forced past. None of them may leave a
            // message on the session.
            string id = session == "unknown" ? Guid.NewGuid().ToString() : await OpenSession();
            if (session == "expired")
            {
                // Expire ends the session at once. The range check confirms that the expiry it had
                // was about 30 minutes ahead.
                Assert.InRange(Expire(id) - DateTime.UtcNow, TimeSpan.FromMinutes(29), TimeSpan.FromMinutes(30));
            }

            HttpResponseMessage response = await PostMessage(id, enveloped ? Envelope("<Sale/>", "T1", request) : request, enveloped);

            Assert.Equal(status, response.StatusCode);
            Assert.Null(SessionRepository.Instance.Get(id)?.Message);
            // A GET for an unknown message ID is 404 in every row.
            Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("message/" + Guid.NewGuid())).StatusCode);
        }

        [Theory]
        [InlineData("", false)]
        [InlineData("TORDALOR.SwipeTerminal", true)]
        public async Task EmvAnswersWhetherAnEmvTerminalIsSet(string terminal, bool emv)
        {
            // An empty module name means no EMV terminal is set. The emv endpoint answers true or
            // false as text, which bool.Parse reads.
            GlobalVariables._settings = new Settings { TerminalModuleName = terminal };

            Assert.Equal(emv, bool.Parse(await _client.GetStringAsync("emv")));
        }

        private async Task<string> OpenSession()
        {
            // The session is opened with Public set to client, and the Id in the answer is the
            // session ID used by the message calls.
            HttpResponseMessage response = await _client.PostAsync("session", Json(new JObject { ["Public"] = "client" }));
            return JObject.Parse(await response.Content.ReadAsStringAsync()).Value<string>("Id");
        }

        private Task<HttpResponseMessage> PostMessage(string sessionId, string request, bool enveloped)
        {
            // Request is the UTF-8 text encoded as base64, and IsEnveloped marks it as an
            // envelope.
            return _client.PostAsync("message", Json(new JObject
            {
                ["SessionId"] = sessionId,
                ["IsEnveloped"] = enveloped,
                ["Request"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(request))
            }));
        }

        private static StringContent Json(JObject body)
        {
            return new StringContent(body.ToString(), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// An envelope whose data is sealed with one token and which names another.
        /// </summary>
        private static string Envelope(string text, string sealedWith, string token)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDES tripleDes = TripleDES.Create())
            {
                // The key is the 16-byte MD5 of the sealing token followed by a fixed suffix,
                // which gives two-key Triple DES. Encryption uses ECB with the default PKCS7
                // padding, and the base64 cipher text goes into Data.
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(sealedWith + "ENVELOPE_KEY_SUFFIX_PLACEHOLDER"));
                tripleDes.Mode = CipherMode.ECB;
                byte[] plain = Encoding.UTF8.GetBytes(text);
                string data = Convert.ToBase64String(tripleDes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
                // Token is written as given, so it can differ from the token the data was sealed
                // with.
                return "<Envelope><Token>" + token + "</Token><Data>" + data + "</Data></Envelope>";
            }
        }

        /// <summary>
        /// Ends the session's time in the repository's cache as if its expiry had passed (through the
        /// cache entry of the reference-source MemoryCache Mono runs); returns the expiry it had (UTC).
        /// </summary>
        private static DateTime Expire(string id)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The reflection path is SessionRepository's private cache, then its _storeRefs array,
            // each reference's Target store, the store's _entries table, and finally an entry
            // whose base type holds _key.
            object cache = typeof(SessionRepository).GetField("cache", flags).GetValue(SessionRepository.Instance);
            foreach (object storeRef in (Array)cache.GetType().GetField("_storeRefs", flags).GetValue(cache))
            {
                object store = storeRef.GetType().GetProperty("Target").GetValue(storeRef);
                foreach (object entry in ((Hashtable)store.GetType().GetField("_entries", flags).GetValue(store)).Values)
                {
                    if ((string)entry.GetType().BaseType.GetField("_key", flags).GetValue(entry) == id)
                    {
                        FieldInfo expiry = entry.GetType().GetField("_utcAbsExp", flags);
                        DateTime had = (DateTime)expiry.GetValue(entry);
                        // Setting the absolute expiry to the current UTC time makes the session
                        // count as expired.
                        expiry.SetValue(entry, DateTime.UtcNow);
                        return had;
                    }
                }
            }
            // Reached only when no entry in any store has the session ID.
            throw new InvalidOperationException("No session " + id);
        }
    }
}
