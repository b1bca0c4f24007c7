/*
 * Carries one request in a session and its later response. Setting Response signals a
 * ManualResetEvent, which IsCompleted polls without blocking.
 */
using System;
using System.Threading;

namespace HttpServiceCL.Models
{
    public sealed class Message
    {
        public Message()
        {
            this.evt = new ManualResetEvent(false);
        }

        public bool IsEnveloped { get; set; }
        public string SessionId { get; set; }
        public string Request { get; set; }
        public string Response
        {
            get { return this.response; }
            set
            {
                this.response = value;

                // signal the event
                this.evt.Set();
                // Once disposed here, the event makes any later WaitOne call throw.
                this.evt.Dispose();
            }
        }

        public bool IsCompleted
        {
            get
            {
                try
                {
                    return this.evt.WaitOne(0);
                }
                catch (Exception)
                {
                    // Reached after Response has been set and the event disposed, so a disposed
                    // event counts as completed.
                    return true;
                }

            }
        }

        internal Message Clone()
        {
            // MemberwiseClone copies fields shallowly, so the clone shares the same event.
            return (Message)this.MemberwiseClone();
        }

        // fields
        private readonly ManualResetEvent evt;
        private string response;
    }
}
