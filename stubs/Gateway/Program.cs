// Stand-in for the payment gateway (the VAN): an HTTP listener on this machine that reads each
// posted VanRequest_v1 document and answers with a VanResponse_v1 built from it.
using System;
using System.IO;
using System.Net;
using System.Text;
using NorvaRen.VAN;

namespace Gateway
{
    /// <summary>
    /// Serves the gateway on the address given as the first argument (default
    /// http://127.0.0.1:8765/) until the process ends.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8765/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Gateway stand-in listening on " + prefix);
            Processor processor = new Processor();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string answer;
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    VanRequest_v1 request = VanRequest_v1.FromXml(body);
                    answer = processor.Process(request).ToXml();
                }
                catch (Exception ex)
                {
                    VanResponse_v1 error = new VanResponse_v1();
                    error.ServerResponse.ResponseCode = 1;
                    error.ServerResponse.ResponseMessage = "Unreadable request: " + ex.Message;
                    answer = error.ToXml();
                }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }
    }
}
