using System.IO;
using System.Xml.Serialization;

namespace CommonCL
{
    /// <summary>
    /// Turns an object into its XML text and back with <see cref="XmlSerializer"/>.
    /// </summary>
    public static class Serializer<T>
    {
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        /// <summary>
        /// The XML document of <paramref name="value"/> (a UTF-16 declaration, as a string holds it).
        /// </summary>
        public static string ToString(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                _serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// The object read from the XML document <paramref name="xml"/>.
        /// </summary>
        public static T FromString(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)_serializer.Deserialize(reader);
            }
        }
    }
}
