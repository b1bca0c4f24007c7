namespace FentaNix.PublisherService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="PublisherService.IPublisherService")]
    public interface IPublisherService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPublisherService/GetSubscriptions", ReplyAction="http://tempuri.org/IPublisherService/GetSubscriptionsResponse")]
        PublisherCL.PublisherService.PublisherGetSubscriptionsResponseModel GetSubscriptions(PublisherCL.PublisherService.PublisherGetSubscriptionsRequestModel GetSubscriptionsRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPublisherService/PublishMessage", ReplyAction="http://tempuri.org/IPublisherService/PublishMessageResponse")]
        PublisherCL.PublisherService.PublisherPublishMessageResponseModel PublishMessage(PublisherCL.PublisherService.PublisherPublishMessageRequestModel PublishMessageRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPublisherService/Register", ReplyAction="http://tempuri.org/IPublisherService/RegisterResponse")]
        PublisherCL.PublisherService.PublisherRegisterResponseModel Register(PublisherCL.PublisherService.PublisherRegisterRequestModel RegisterRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPublisherService/GetContent", ReplyAction="http://tempuri.org/IPublisherService/GetContentResponse")]
        PublisherCL.PublisherService.PublisherGetContentResponseModel GetContent(PublisherCL.PublisherService.PublisherGetContentRequestModel GetContentRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPublisherService/UpdateContent", ReplyAction="http://tempuri.org/IPublisherService/UpdateContentResponse")]
        PublisherCL.PublisherService.PublisherUpdateContentResponseModel UpdateContent(PublisherCL.PublisherService.PublisherUpdateContentRequestModel UpdateContentRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IPublisherService/RemoveDataProvider", ReplyAction="http://tempuri.org/IPublisherService/RemoveDataProviderResponse")]
        PublisherCL.PublisherService.PublisherRemoveDataProviderResponseModel RemoveDataProvider(PublisherCL.PublisherService.PublisherRemoveDataProviderRequestModel RemoveDataProviderRequest);
    }
}
