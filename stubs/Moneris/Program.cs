// Stand-in for the card processor's gateway host, reached by the gateway API and the terminal of
// this assembly (Client.cs, Terminal.cs): an HTTP listener on this machine (setting ListenUrl) that
// answers each posted request from the request itself and the transactions of this run (GatewayHost).
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace Moneris
{
    internal static class Program
    {
        /// <summary>
        /// Serves at the ListenUrl setting until standard input ends or a line is entered.
        /// </summary>
        private static void Main()
        {
            string url = ConfigurationManager.AppSettings["ListenUrl"];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            GatewayHost host = new GatewayHost();
            new Thread(() => Serve(listener, host)) { IsBackground = true }.Start();
            Console.WriteLine("Listening on " + url);
            Console.ReadLine();
            listener.Close();
        }

        private static void Serve(HttpListener listener, GatewayHost host)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    // The listener was closed.
                    return;
                }
                int status = 200;
                string answer = "";
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = host.Answer(XElement.Parse(body)).ToString();
                }
                catch (UnauthorizedAccessException)
                {
                    status = 401;
                }
                catch (Exception)
                {
                    status = 400;
                }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + status);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
