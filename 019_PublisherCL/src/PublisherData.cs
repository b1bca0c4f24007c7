/*
 * Converts content descriptions between the plugin library's Content types and the publisher
 * service's ContentModel types, and wraps the GetContent and UpdateContent service calls. The two
 * converters mirror each other: each copies the same fields one to one, except that a plugin
 * header's Name maps to a service header's Text. UpdateContent runs each plugin content through
 * ToPublisherContent before sending. GetContent returns service models and leaves conversion with
 * ToPluginContent to the caller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PluginCL;
using PublisherCL.PublisherService;

namespace PublisherCL
{
  public class PublisherData
  {
    #region Public Methods

    /// <summary>
    /// Null Headers or HeaderRelationships become empty arrays rather than null, so the service
    /// gets arrays in both places; content itself must not be null.
    /// </summary>
    public static ContentModel ToPublisherContent(PluginCL.Content content)
    {
      List<HeaderModel> headers = new List<HeaderModel>();
      if (content.Headers != null)
      {
        foreach (PluginCL.Header header in content.Headers)
        {
          // Header.Name goes to HeaderModel.Text, and every other field keeps its name.
          headers.Add(new HeaderModel()
          {
            Data = header.Data,
            DataType = header.DataType,
            Description = header.Description,
            Key = header.Key,
            Text = header.Name,
            TextXPath = header.TextXPath,
            UIType = header.UIType,
            ValueXPath = header.ValueXPath,
            XPath = header.XPath,
            UIPosition = header.UIPosition,
          });
        }
      }


      List<HeaderRelationshipModel> headerRelationships = new List<HeaderRelationshipModel>();
      if (content.HeaderRelationships != null)
      {
        foreach (PluginCL.HeaderRelationship headerRelationship in content.HeaderRelationships)
        {
          headerRelationships.Add(new HeaderRelationshipModel()
          {
            CompareType = headerRelationship.CompareType,
            DependentKey = headerRelationship.DependentKey,
            DependentXPath = headerRelationship.DependentXPath,
            PrincipleKey = headerRelationship.PrincipleKey,
            PrincipleXPath = headerRelationship.PrincipleXPath,
            UIAction = headerRelationship.UIAction,
            DataType = headerRelationship.DataType,
            Key = headerRelationship.Key,
            Data = headerRelationship.Data
          });
        }
      }

      // ContentType and Description are copied as they are, with no default supplied for null.
      ContentModel returnContent = new ContentModel()
        {
          ContentType = content.ContentType,
          Description = content.Description,
          HeaderRelationships = headerRelationships.ToArray(),
          Headers = headers.ToArray()
        };
      return returnContent;
    }

    /// <summary>
    /// The reverse of ToPublisherContent, with the same null handling; a round trip therefore turns
    /// a null list into an empty array.
    /// </summary>
    public static PluginCL.Content ToPluginContent(ContentModel content)
    {
      List<PluginCL.Header> headers = new List<PluginCL.Header>();
      if (content.Headers != null)
      {
        foreach (HeaderModel header in content.Headers)
        {
          // HeaderModel.Text goes back to Header.Name, undoing the rename made by
          // ToPublisherContent.
          headers.Add(new PluginCL.Header()
          {
            Data = header.Data,
            DataType = header.DataType,
            Description = header.Description,
            Key = header.Key,
            Name = header.Text,
            TextXPath = header.TextXPath,
            UIType = header.UIType,
            ValueXPath = header.ValueXPath,
            XPath = header.XPath,
            UIPosition = header.UIPosition,
          });
        }
      }

      List<PluginCL.HeaderRelationship> headerRelationships = new List<PluginCL.HeaderRelationship>();
      if (content.HeaderRelationships != null)
      {
        foreach (HeaderRelationshipModel headerRelationship in content.HeaderRelationships)
        {
          headerRelationships.Add(new PluginCL.HeaderRelationship()
          {
            CompareType = headerRelationship.CompareType,
            DependentKey = headerRelationship.DependentKey,
            DependentXPath = headerRelationship.DependentXPath,
            PrincipleKey = headerRelationship.PrincipleKey,
            PrincipleXPath = headerRelationship.PrincipleXPath,
            UIAction = headerRelationship.UIAction,
            DataType = headerRelationship.DataType,
            Key = headerRelationship.Key,
            Data = headerRelationship.Data
          });
        }
      }

      PluginCL.Content returnContent = new PluginCL.Content()
      {
        ContentType = content.ContentType,
        Description = content.Description,
        HeaderRelationships = headerRelationships.ToArray(),
        Headers = headers.ToArray()
      };
      return returnContent;
    }

    /// <summary>
    /// Sends the caller's token and identifier with the fixed key string and the data provider id.
    /// </summary>
    public static ContentModel[] GetContent(string accessToken, string identifier, string dataProviderIdentifier)
    {
      PublisherGetContentRequestModel publisherGetContentRequest = new PublisherGetContentRequestModel()
      {
        Authentication = new PublisherAuthenticationModel()
        {
          Identifier = identifier,
          Token = accessToken,
          Key = "PUBLISHER-APP-KEY"
        },
        DataProvider = new DataProviderModel()
        {
          Identifier = dataProviderIdentifier
        }
      };

      PublisherServiceClient publisherService = new PublisherServiceClient();

      PublisherGetContentResponseModel publisherGetContentResponse = publisherService.GetContent(publisherGetContentRequest);
      // Any status other than 200 gives null, without logging the code, so callers cannot tell one
      // failure status from another.
      if (publisherGetContentResponse.Response.StatusCode == 200)
        return publisherGetContentResponse.Contents;
      return null;
    }

    public static PublisherUpdateContentResponseModel UpdateContent(string accessToken, string identifier, string dataProviderIdentifier, PluginCL.Content[] contents)
    {
      List<PublisherService.ContentModel> pContents = new List<PublisherService.ContentModel>();

      // A null array is treated the same as an empty one.
      if (contents != null)
      {
        foreach(PluginCL.Content content in contents)
        {
          pContents.Add(ToPublisherContent(content));
        }
      }

      PublisherUpdateContentRequestModel publisherUpdateContentRequest = new PublisherUpdateContentRequestModel()
      {
        Authentication = new PublisherAuthenticationModel()
        {
          Identifier = identifier,
          Token = accessToken,
          Key = "PUBLISHER-APP-KEY"
        },
        Contents = pContents.Count > 0 ? pContents.ToArray() : null,
        DataProvider = new DataProviderModel()
        {
          Identifier = dataProviderIdentifier
        }
      };


      PublisherServiceClient publisherService = new PublisherServiceClient();
      // The full response is returned without checking StatusCode, so the caller must inspect it.
      PublisherUpdateContentResponseModel publisherUpdateContentResponse = publisherService.UpdateContent(publisherUpdateContentRequest);
      return publisherUpdateContentResponse;
    }
    #endregion

  }
}
