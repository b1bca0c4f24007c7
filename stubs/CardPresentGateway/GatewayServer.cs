// Stand-in for the card-present gateway server: the HTTP side (form-encoded POST in, form-encoded answer out).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace CardPresentGateway
{
    /// <summary>
    /// Listens on the prefix; each POST's form fields go to <see cref="Gateway.Handle"/> and its
    /// answer comes back form-encoded.
    /// </summary>
    public class GatewayServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Gateway _gateway = new Gateway();

        public GatewayServer(string prefix)
        {
            _listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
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
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var form = HttpUtility.ParseQueryString(body);
            var request = form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k]);
            Dictionary<string, string> answer = _gateway.Handle(request);
            Console.WriteLine("{0} {1} -> {2} {3}", request.ContainsKey("Operation") ? request["Operation"] : "?", request.ContainsKey("Transaction.Amount") ? request["Transaction.Amount"] : "", answer.ContainsKey("Transaction.Status") ? answer["Transaction.Status"] : answer["Batch.Status"], answer["Transaction.Message"]);

            string text = string.Join("&", answer.Where(a => a.Value != null).Select(a => HttpUtility.UrlEncode(a.Key) + "=" + HttpUtility.UrlEncode(a.Value)));
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.ContentType = "application/x-www-form-urlencoded";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
