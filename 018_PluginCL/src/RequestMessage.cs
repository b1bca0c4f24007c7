/*
 * Serializable message types: a RequestMessage pairs an array of key/value MessageHeader entries
 * with a Message. A Message carries content type, length and body text. IPluginContainer gives
 * plugins a RequestMessage and accepts a Message back.
 */
using System;

namespace PluginCL
{
    [Serializable]
    public class RequestMessage
    {
        public MessageHeader[] MessageHeaders
        {
            get;
            set;
        }

        public Message Message { get; set; }
    }

    [Serializable]
    public class MessageHeader
    {
        public String Key
        {
            get;
            set;
        }
        public String Value
        {
            get;
            set;
        }
    }

    [Serializable]
    public class Message
    {
        public String ContentType
        {
            get;
            set;
        }

        /// <summary>
        /// Set separately from Body, and nothing here keeps the two in step.
        /// </summary>
        public Int32 ContentLength
        {
            get;
            set;
        }
        public String Body
        {
            get;
            set;
        }
    }
}
