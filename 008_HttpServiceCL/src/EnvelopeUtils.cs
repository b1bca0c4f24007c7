/*
 * Unwraps an enveloped request. The text is parsed as an XML Envelope, and its Data is decrypted
 * with TripleDes using a key built from the Token plus a fixed suffix. Any parse or decrypt
 * failure propagates to the caller, and MessageController turns it into a bad request.
 */
using System.IO;
using System.Xml.Serialization;
using TORDALOR.Security.Cryptography;

namespace HttpServiceCL
{
    internal class EnvelopeUtils
    {
        internal static string OpenEnvelope(string data)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Envelope));
            using (Stream stream = ToStream(data))
            {
                Envelope env = (Envelope)serializer.Deserialize(stream);
                return env.Data.Decrypt(AlgorithmType.TripleDes, env.Token + "ENVELOPE_KEY_SUFFIX_PLACEHOLDER", 2);
            }
        }

        private static Stream ToStream(string str)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            // The writer is flushed but not disposed, so the memory stream stays open. Rewinding
            // it lets the deserializer read from the first byte.
            stream.Position = 0;
            return stream;
        }
    }
}
