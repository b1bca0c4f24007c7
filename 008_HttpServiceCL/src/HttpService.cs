/*
 * Hosts the Web API over HTTPS on a given port. Every session update from the shared
 * SessionRepository is relayed as an OnMessageReceived event that carries that session's Message.
 * Start subscribes to the repository and then launches the OWIN server, and Dispose stops the
 * server.
 */
using System;
using Microsoft.Owin.Hosting;
using HttpServiceCL.Models;

namespace HttpServiceCL
{
    public class HttpService : IDisposable
    {
        // members
        IDisposable webServer;

        // construction
        ~HttpService()
        {
            // From the finalizer, disposing is false, so the web server, itself a managed object,
            // is left alone.
            this.Dispose(false);
        }

        // operations
        public EventHandler<Message> OnMessageReceived;

        public void Start(int port)
        {
            // The repository raises updates through Task.Run, so OnMessageReceived handlers run on
            // a thread-pool thread, not on the request thread.
            SessionRepository.Instance.OnSessionUpdated += this.SessionUpdated;

            string connString = string.Format("https://+:{0}/", port);
            this.webServer = WebApp.Start<Startup>(connString);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this.webServer != null)
            {
                this.webServer.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void SessionUpdated(object sender, Session e)
        {
            // raise event passing the request and the response event
            var handler = this.OnMessageReceived;
            if (handler != null)
            {
                handler(this, e.Message);
            }
        }
    }
}
