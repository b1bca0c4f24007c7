/*
 * Holds a publisher's plugin content set: it loads the set from the service, checks edits and
 * writes them back. GetMessages fetches the stored content, keeps the raw service models for later
 * checks, and exposes converted copies through Contents. Save first validates each edited content,
 * its headers and its header relationships against their embedded XML. It then refuses any edit
 * that drops a content type, header key or header value still used by a route in the stored
 * models, and only after that sends Contents to the service. Without a prior GetMessages the
 * stored models are null and the route checks are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PluginCL;
using System.IO;
using System.Xml;
using PublisherCL.PublisherService;

namespace PublisherCL
{
    public class PluginFactoryConfiguration : MarshalByRefObject, IPluginFactoryConfiguration
    {
        public string AccessToken { get; set; }
        public string Identifier { get; set; }
        public string DataProviderIdentifier { get; set; }
        public CommonCL.IEventLog Log { get; set; }

        public void GetMessages()
        {
            // When the service returns null, Contents keeps its previous value.
            ExistingContents = PublisherData.GetContent(AccessToken, Identifier, DataProviderIdentifier);

            if (ExistingContents != null)
            {
                var contents = new List<Content>();

                foreach (var existingContent in ExistingContents)
                {
                    contents.Add(PublisherData.ToPluginContent(existingContent));
                }

                Contents = contents.ToArray();
            }
        }

        public Content[] Contents { get; set; }

        /// <summary>
        /// Raw service models from the last GetMessages. Save checks edits against these, not
        /// against Contents.
        /// </summary>
        private ContentModel[] ExistingContents { get; set; }

        /// <summary>
        /// True when any header of any stored content has at least one route header. False when
        /// nothing has been loaded.
        /// </summary>
        public bool HasRoutes()
        {
            if (ExistingContents != null)
            {
                foreach (var content in ExistingContents)
                {
                    foreach (var header in content.Headers)
                    {
                        if (header.RouteHeaders.Count() > 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public void Save()
        {
            // Validation throws on the first problem, so nothing is sent to the service unless
            // every content passes.
            foreach (var content in this.Contents)
            {
                if (content.ContentType == null || content.ContentType.Length == 0)
                {
                    throw new Exception("Invalid Content.ContentType.");
                }

                if (content.Description == null)
                {
                    throw new Exception("Invalid Content.Description.");
                }

                if (content.Headers != null)
                {
                    foreach (var header in content.Headers)
                    {
                        ValidateHeader(header);
                    }
                }

                if (content.HeaderRelationships != null)
                {
                    foreach (var relationship in content.HeaderRelationships)
                    {
                        ValidateRelationship(relationship, content.Headers);
                    }
                }
            }

            if (this.ExistingContents != null)
            {
                foreach (var existingContent in this.ExistingContents)
                {
                    // check the existing contents that have headers with route headers
                    //   if the content was removed, throw an error
                    //   if a header was removed, throw an error
                    //   if an exiting header value is not found, throw an error

                    var contentWithRequiredHeaders = (from h in existingContent.Headers
                                                      where h.RouteHeaders.Length > 0
                                                      select h);

                    // Only stored contents with at least one routed header restrict the edit.
                    // Others may be removed or changed freely.
                    if (contentWithRequiredHeaders.Count() > 0)
                    {
                        // Matched by ContentType, so the edited content must keep the same
                        // ContentType or this check fails.
                        var contents = from c in this.Contents
                                       where c.ContentType == existingContent.ContentType
                                       select c;

                        if (contents.Count() == 0)
                        {
                            throw new Exception("Can not remove a Content that is in use.");
                        }

                        // Inner join on header key; only the first edited content with the
                        // matching type is used. For example, stored routed headers {A} with
                        // edited headers {A, C} give one match and pass, while edited headers {C}
                        // give none and throw.
                        var headers = from h1 in contents.ToArray()[0].Headers
                                      join h2 in contentWithRequiredHeaders on h1.Key equals h2.Key
                                      select h1;

                        if (headers.Count() != contentWithRequiredHeaders.Count())
                        {
                            throw new Exception("Can not remove a Header that is in use.");
                        }

                        foreach (var existingHeader in contentWithRequiredHeaders)
                        {
                            var headerQuery = from h in headers
                                              where h.Key == existingHeader.Key
                                              select h;

                            foreach (var existingHeaderValue in existingHeader.RouteHeaders)
                            {
                                // Each value a route uses must still exist in the edited header's
                                // data. The join above ensures a header with this key exists.
                                ValidateHeaderValue(headerQuery.ToArray()[0], existingHeaderValue.Value);
                            }
                        }
                    }
                }
            }

            // Only a 200 status counts as saved. Any other code is logged, then thrown as an
            // exception carrying the code.
            var resultModel = PublisherData.UpdateContent(AccessToken, Identifier, DataProviderIdentifier, Contents);

            if (resultModel.Response.StatusCode != 200)
            {
                Log.WriteEntry(string.Format("Error saving plugin data, {0}:{1}", resultModel.Response.StatusCode, resultModel.Response.Message));

                throw new Exception(resultModel.Response.StatusCode + " Unable to save data.");
            }
        }

        /// <summary>
        /// Only dropdownlist and textbox are accepted, and a textbox needs no further checks. For a
        /// dropdownlist, Data must parse as XML and XPath must select at least one node. ValueXPath
        /// and TextXPath are then evaluated relative to the first selected node.
        /// </summary>
        private void ValidateHeader(Header header)
        {
            if (header.UIType == null || header.UIType.Length == 0 || (header.UIType != "dropdownlist" && header.UIType != "textbox"))
            {
                throw new Exception(string.Format("Invalid Header.UIType, {0}", header.Key));
            }

            if (header.UIType == "dropdownlist")
            {
                var doc = new XmlDocument();
                doc.LoadXml(header.Data);

                var nodes = doc.SelectNodes(header.XPath);

                if (nodes.Count == 0)
                {
                    throw new Exception(string.Format("Invalid Header.XPath, {0}", header.Key));
                }

                var valueNode = nodes[0].SelectSingleNode(header.ValueXPath);

                if (valueNode == null)
                {
                    throw new Exception(string.Format("Invalid Header.ValueXPath, {0}", header.Key));
                }

                // The conversion result is discarded; it only throws FormatException or
                // OverflowException when the value text is not a valid number of that type. Other
                // DataType values are not checked.
                if (header.DataType == "int")
                {
                    Convert.ToInt32(valueNode.InnerText);
                }
                else if (header.DataType == "decimal")
                {
                    Convert.ToDecimal(valueNode.InnerText);
                }

                var textNode = nodes[0].SelectSingleNode(header.TextXPath);

                if (textNode == null)
                {
                    throw new Exception(string.Format("Invalid Header.TextXPath, {0}", header.Key));
                }
            }
        }

        /// <summary>
        /// Both keys must name headers in the same content. When several headers share a key, the
        /// first one is used.
        /// </summary>
        private void ValidateRelationship(HeaderRelationship relationship, Header[] headers)
        {
            // Verify that the Principle and Dependent Headers exist
            var principleHeaders = from p in headers
                                   where p.Key == relationship.PrincipleKey
                                   select p;

            if (principleHeaders.Count() == 0)
            {
                throw new Exception("Invalid HeaderRelationship.PrincipleKey.");
            }

            var dependentHeaders = from p in headers
                                   where p.Key == relationship.DependentKey
                                   select p;

            if (dependentHeaders.Count() == 0)
            {
                throw new Exception("Invalid HeaderRelationship.DependentKey.");
            }

            // Verify that the Headers XPath is valid
            var principleHeaderData = new XmlDocument();
            principleHeaderData.LoadXml(principleHeaders.ToArray()[0].Data);

            var dependentHeaderData = new XmlDocument();

            // A non-empty relationship Data replaces the dependent header's own data as the
            // document the dependent XPaths run against.
            if (relationship.Data.Length == 0)
            {
                dependentHeaderData.LoadXml(dependentHeaders.ToArray()[0].Data);
            }
            else
            {
                dependentHeaderData.LoadXml(relationship.Data);
            }

            var principleNodes = principleHeaderData.SelectNodes(principleHeaders.ToArray()[0].XPath);

            if (principleNodes.Count == 0)
            {
                throw new Exception("Invalid XPath.");
            }

            var dependentNodes = dependentHeaderData.SelectNodes(dependentHeaders.ToArray()[0].XPath);

            if (dependentNodes.Count == 0)
            {
                throw new Exception("Invalid XPath.");
            }

            // Verify Relationship Headers' XPaths
            var principleValueNode = principleNodes[0].SelectSingleNode(relationship.PrincipleXPath);

            // Relationship XPaths are evaluated relative to the first node that each header's
            // XPath selects.
            if (principleValueNode == null)
            {
                throw new Exception("Invalid HeaderRelationship.PrincipleXPath.");
            }

            var dependentValueNode = dependentNodes[0].SelectSingleNode(relationship.DependentXPath);

            if (dependentValueNode == null)
            {
                throw new Exception(string.Format("Invalid HeaderRelationship.DependentXPath, {0}, {1}", relationship.Key, dependentNodes[0].OuterXml));
            }

            // As in ValidateHeader, these conversions only check that both values parse; their
            // results are not used.
            if (relationship.DataType == "int")
            {
                Convert.ToInt32(principleValueNode.InnerText);
                Convert.ToInt32(dependentValueNode.InnerText);
            }
            else if (relationship.DataType == "decimal")
            {
                Convert.ToDecimal(principleValueNode.InnerText);
                Convert.ToDecimal(dependentValueNode.InnerText);
            }
        }

        /// <summary>
        /// Builds one XPath that selects value nodes equal to the given value. For example, XPath
        /// /items/item, ValueXPath id and value 5 give /items/item/id[. ="5"]. Zero matches means
        /// the value was removed.
        /// </summary>
        private void ValidateHeaderValue(Header header, string value)
        {
            // If value XPAth is null or empty string don't do anything
            if (header.ValueXPath == null || header.ValueXPath.Length == 0)
            {
                return;
            }

            var doc = new XmlDocument();
            doc.LoadXml(header.Data);

            // If there are non nodes with the specified path and value, then the value must have
            //   been removed.  If the value has been removed, then an exception will be thrown
            if (doc.SelectNodes(header.XPath + "/" + header.ValueXPath + "[. =" + ToXPathLiteral(value) + "]").Count == 0)
            {
                throw new Exception("Can not remove a Header Value that is in use.");
            }
        }

        /// <summary>
        /// XPath 1.0 string literals have no escape sequence, so the value is wrapped in whichever
        /// quote it does not contain. If it contains both, it is split into a concat call, so a"b'c
        /// becomes concat("a", '"', "b'c"). Null is treated as an empty string.
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }

            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }

            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }

            return "concat(\"" + value.Replace("\"", "\", '\"', \"") + "\")";
        }

        public event EventHandler Saved;

        public string Settings { get; set; }
        public string Path { get; set; }
    }
}
