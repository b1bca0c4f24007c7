/*
 * Holds the XML form of an enveloped request: a token and data that EnvelopeUtils decrypts
 * together.
 */
using System;
using System.Xml.Serialization;

namespace HttpServiceCL
{
    public class Envelope
    {
        public string Token { get; set; }
        public string Data { get; set; }
        
        [NonSerialized]
        [XmlIgnore()]
        public bool IsEncrypted;
    }
}
