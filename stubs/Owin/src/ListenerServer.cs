// Stand-in for Katana's HttpListener host (Microsoft.Owin.Host.HttpListener): each request
// System.Net.HttpListener takes is turned into an HttpRequestMessage for the pipeline, and
// the pipeline's HttpResponseMessage is written back.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Hosting;

namespace Microsoft.Owin.Hosting
{
    internal sealed class ListenerServer : IDisposable
    {
        // Set by HttpListenerResponse's own properties or by the length written here.
        private static readonly HashSet<string> _notCopied = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Content-Length", "Content-Type", "Transfer-Encoding", "Connection", "Keep-Alive"
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpMessageInvoker _invoker;

        public ListenerServer(string url, HttpMessageHandler handler)
        {
            _invoker = new HttpMessageInvoker(handler, true);
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(AcceptAsync);
        }

        public void Dispose()
        {
            _listener.Close();
            _invoker.Dispose();
        }

        private async Task AcceptAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // The listener was closed (Mono's IsListening stays true after Close).
                    return;
                }
                Task.Run(() => ServeAsync(context));
            }
        }

        private async Task ServeAsync(HttpListenerContext context)
        {
            HttpListenerResponse target = context.Response;
            byte[] body = new byte[0];
            try
            {
                // The pipeline is handed CancellationToken.None, so a client that disconnects
                // cancels nothing in this stub, unlike Katana's HttpListener host, which cancels
                // the request's call token when the client goes away.
                using (HttpRequestMessage request = ToRequestMessage(context.Request))
                using (HttpResponseMessage response = await _invoker.SendAsync(request, CancellationToken.None))
                {
                    target.StatusCode = (int)response.StatusCode;
                    target.StatusDescription = response.ReasonPhrase ?? response.StatusCode.ToString();
                    CopyHeaders(response.Headers, target);
                    if (response.Content != null)
                    {
                        // The whole response body is buffered before anything is written, so
                        // Content-Length is always set here; Katana's host streams the body to the
                        // client as the application writes it.
                        body = await response.Content.ReadAsByteArrayAsync();
                        CopyHeaders(response.Content.Headers, target);
                        if (response.Content.Headers.ContentType != null)
                        {
                            target.ContentType = response.Content.Headers.ContentType.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
                target.StatusCode = (int)HttpStatusCode.InternalServerError;
                body = new byte[0];
            }

            try
            {
                target.ContentLength64 = body.Length;
                await target.OutputStream.WriteAsync(body, 0, body.Length);
                target.Close();
            }
            catch (Exception)
            {
                // The client went away.
                target.Abort();
            }
        }

        private static HttpRequestMessage ToRequestMessage(HttpListenerRequest source)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(source.HttpMethod), source.Url);
            if (source.HasEntityBody)
            {
                request.Content = new StreamContent(source.InputStream);
            }
            foreach (string name in source.Headers.AllKeys)
            {
                string value = source.Headers[name];
                if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
                {
                    request.Content.Headers.TryAddWithoutValidation(name, value);
                }
            }
            request.Properties[HttpPropertyKeys.IsLocalKey] = new Lazy<bool>(() => source.IsLocal);
            return request;
        }

        private static void CopyHeaders(IEnumerable<KeyValuePair<string, IEnumerable<string>>> headers, HttpListenerResponse target)
        {
            foreach (KeyValuePair<string, IEnumerable<string>> header in headers)
            {
                if (!_notCopied.Contains(header.Key))
                {
                    target.AddHeader(header.Key, string.Join(", ", header.Value));
                }
            }
        }
    }
}
