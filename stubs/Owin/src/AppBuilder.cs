// Stand-in for Katana's app builder (Microsoft.Owin.Hosting): chains the stages a startup
// class added into one message handler.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Owin;

namespace Microsoft.Owin.Hosting
{
    internal sealed class AppBuilder : IAppBuilder
    {
        private readonly List<Func<HttpMessageHandler, HttpMessageHandler>> _stages = new List<Func<HttpMessageHandler, HttpMessageHandler>>();

        public IAppBuilder Use(Func<HttpMessageHandler, HttpMessageHandler> stage)
        {
            _stages.Add(stage);
            return this;
        }

        /// <summary>
        /// Chains the stages, the first added running first; a request no stage answers gets 404.
        /// </summary>
        public HttpMessageHandler Build()
        {
            HttpMessageHandler handler = new NotFoundHandler();
            for (int i = _stages.Count - 1; i >= 0; i--)
            {
                handler = _stages[i](handler);
            }
            return handler;
        }

        private sealed class NotFoundHandler : HttpMessageHandler
        {
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request });
            }
        }
    }
}
