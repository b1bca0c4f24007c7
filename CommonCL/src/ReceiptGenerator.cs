using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using NorvaRen.Client;

namespace CommonCL
{
    /// <summary>
    /// Renders a gateway receipt through an XSLT file.
    /// </summary>
    public class ReceiptGenerator
    {
        /// <summary>
        /// The receipt to render.
        /// </summary>
        public Response_v1.ReceiptType Receipt { get; set; }

        /// <summary>
        /// Transforms the receipt's XML document (root `ReceiptType`) with the stylesheet
        /// <paramref name="xsl"/> and writes the result to <paramref name="file"/>.
        /// </summary>
        public void WriteFile(string xsl, string file)
        {
            XmlDocument document = new XmlDocument();
            using (StringWriter writer = new StringWriter())
            {
                new XmlSerializer(typeof(Response_v1.ReceiptType)).Serialize(writer, Receipt);
                document.LoadXml(writer.ToString());
            }
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(xsl);
            using (XmlWriter output = XmlWriter.Create(file, transform.OutputSettings))
            {
                transform.Transform(document, output);
            }
        }
    }
}
