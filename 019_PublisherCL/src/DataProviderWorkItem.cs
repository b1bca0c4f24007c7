/*
 * Processes one publisher message through a data extension and reports the outcome back to the
 * publisher service. DoWork builds a publish request that defaults to a fault state with an empty
 * body, converts the message to the plugin's RequestMessage form, and passes the work item itself
 * to the factory proxy as the IPluginContainer. When the plugin handles the message, DoWork copies
 * its ResponseMessage into the request and marks it as succeeded. The request is published
 * whatever the outcome, and Complete is set at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PluginCL;
using CommonCL;
using PublisherCL.PublisherService;

namespace PublisherCL
{
  public class DataProviderWorkItem : MarshalByRefObject, IPluginContainer
  {
    #region Public Properties
    public DataExtensionFactoryProxy ExtensionFactory { get; set; }
    public System.Threading.ManualResetEvent Complete { get; set; }
    public string Identifier { get; set; }
    public CommonCL.IEventLog EventLog { get; set; }
    public string AccessToken { get; set; }
    public PublisherCL.PublisherService.MessageModel Message { get; set; }
    #endregion

    #region Public Methods
    /// <summary>
    /// state must be a DataProviderWorkItem, or the cast throws before Complete can be set.
    /// </summary>
    public static void DoWork(object state)
    {
      DataProviderWorkItem workItem = (DataProviderWorkItem)state;
      // Starts as a fault with an empty body, so a conversion error, an exception from the plugin
      // or a nonzero return code all publish a fault for this MessageId.
      PublisherCL.PublisherService.PublisherPublishMessageRequestModel request = new PublisherCL.PublisherService.PublisherPublishMessageRequestModel()
      {
        Body = "",
        MessageId = workItem.Message.MessageId,
        ContentLength = 0,
        Authentication = new PublisherAuthenticationModel()
        {
          Identifier = workItem.Identifier,
          Token = workItem.AccessToken,
          Key = "PUBLISHER-APP-KEY"
        },
        ContentType = workItem.Message.ContentType,
        CommunicationStateId = (int)PublisherCL.PublisherService.CommunicationState.Fault
      };

      try
      {
        workItem.RequestMessage = DataProviderWorkItem.ConvertMessage(workItem.Message);
        workItem.EventLog.WriteEntry(string.Format("{0}: {1}", workItem.ExtensionFactory.Id, workItem.RequestMessage.Message.Body));
        // ResponseMessage is read only on a return of 0, so the plugin must have set it by then;
        // if it is null the copy throws and the catch leaves the request in the fault state.
        if (workItem.ExtensionFactory.HandleMessage(workItem) == 0)
        {
          request.Body = workItem.ResponseMessage.Body;
          request.ContentLength = workItem.ResponseMessage.ContentLength;
          request.ContentType = workItem.ResponseMessage.ContentType;
          request.CommunicationStateId = (int)PublisherCL.PublisherService.CommunicationState.ResponseSucceeded;
        }
        else
        {
          workItem.EventLog.WriteEntry(string.Format("{0}: Proxy could not handle message", workItem.ExtensionFactory.Id));
        }
      }
      catch (Exception exception)
      {
        workItem.EventLog.WriteEntry(string.Format("{0}: Error processing message, <{1}>", workItem.ExtensionFactory.Id, exception.Message));
      }

      PublisherCL.PublisherService.PublisherServiceClient client = null;
      bool clientClosed = false;
      // Publishing happens whether or not processing succeeded; clientClosed lets the catch abort
      // only a client that did not close.
      try
      {
        workItem.EventLog.WriteEntry(string.Format("{0}: {1}", workItem.ExtensionFactory.Id, request.Body));
        client = new PublisherCL.PublisherService.PublisherServiceClient();
        PublisherCL.PublisherService.PublisherPublishMessageResponseModel  response = client.PublishMessage(request);
        // A non-200 status is logged, but the client is still closed normally.
        if (response.Response.StatusCode != 200)
        {
          workItem.EventLog.WriteEntry(string.Format("{0}: publishing message failed, {1}:{2}", workItem.ExtensionFactory.Id, response.Response.StatusCode, response.Response.Message));
        }
        client.Close();
        clientClosed = true;
      }
      catch (Exception exception)
      {
        if (client != null && clientClosed == false)
        {
          client.Abort();
        }
        workItem.EventLog.WriteEntry(string.Format("{0}: Error publishing message, <{1}>", workItem.ExtensionFactory.Id, exception.Message));
      }
      // Reached after both phases because exceptions in either one are caught; this event is what
      // Stop and RemoveCompletedWorkItems wait on.
      workItem.Complete.Set();
    }

    public PluginCL.RequestMessage RequestMessage { get; set; }
    public PluginCL.Message ResponseMessage { get; set; }
    /// <summary>
    /// Called by the plugin through the container to add entries to the provider's event log.
    /// </summary>
    public void WriteLogEntry(string message)
    {
      EventLog.WriteEntry(string.Format("Data Extension message, <{0}>", message));
    }

    public override object InitializeLifetimeService()
    {
      return null;
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Copies body, length and content type, and maps each header Name to Key;
    /// message.MessageHeaders must not be null, since it is enumerated without a check.
    /// </summary>
    public static RequestMessage ConvertMessage(PublisherCL.PublisherService.MessageModel message)
    {
      List<MessageHeader> messageHeaders = new List<MessageHeader>();
      foreach(PublisherCL.PublisherService.MessageHeaderModel messageHeader in message.MessageHeaders)
      {
        messageHeaders.Add(new MessageHeader()
        {
           Key = messageHeader.Name,
           Value = messageHeader.Value
        });
      }

      return new RequestMessage()
      {
         Message = new PluginCL.Message()
         {
           Body = message.Body,
           ContentLength = message.ContentLength,
           ContentType = message.ContentType
         },
         MessageHeaders = messageHeaders.ToArray()
      };
    }
    #endregion
  }
}
