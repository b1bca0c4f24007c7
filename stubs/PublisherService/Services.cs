// Stand-in for the cloud publisher services' operations: the sign-in service (SEP_Publisher_Service)
// and the publisher service (PublisherService), answering from what they are sent and the Store keeps.
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using PublisherCL.PublisherService;
using PublisherCL.SEP_Publisher_Service;

namespace PublisherService
{
    /// <summary>
    /// The sign-in service: a wrong user or password is answered with HTTP 401, a user who may not
    /// publish with 403.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SignInService : IPublisher_Service
    {
        private readonly Store _store;

        /// <summary>
        /// The service over <paramref name="store"/>.
        /// </summary>
        public SignInService(Store store)
        {
            _store = store;
        }

        /// <summary>
        /// Signs a user in for a publisher; the publisher with a new access token.
        /// </summary>
        public Publisher_Model Register(PublisherRegistrationRequest_Model request)
        {
            int status = _store.SignIn(request.Username, request.Password, request.PublisherId, out string token);
            if (status != 200)
            {
                OperationContext.Current.OutgoingMessageProperties[HttpResponseMessageProperty.Name] = new HttpResponseMessageProperty { StatusCode = (HttpStatusCode)status };
                return null;
            }
            return new Publisher_Model
            {
                Id = request.PublisherId,
                Token = token,
                PublisherType = new PublisherType_Model { Id = request.PublisherTypeId },
                DataProviders = _store.DataProviders(request.PublisherId).Select(id => new DataProvider_Model { Id = id }).ToArray(),
                DateAccessed = System.DateTime.Now
            };
        }
    }

    /// <summary>
    /// The publisher service: every call needs the access token issued to the publisher (else 401),
    /// and all but Register a registered publisher (else 403).
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PublisherService : FentaNix.PublisherService.IPublisherService
    {
        private readonly Store _store;

        /// <summary>
        /// The service over <paramref name="store"/>.
        /// </summary>
        public PublisherService(Store store)
        {
            _store = store;
        }

        /// <summary>
        /// Registers the publisher.
        /// </summary>
        public PublisherRegisterResponseModel Register(PublisherRegisterRequestModel RegisterRequest)
        {
            return new PublisherRegisterResponseModel { Response = _store.Check(RegisterRequest.Authentication, true) };
        }

        /// <summary>
        /// Hands over the messages waiting for the data extension.
        /// </summary>
        public PublisherGetSubscriptionsResponseModel GetSubscriptions(PublisherGetSubscriptionsRequestModel GetSubscriptionsRequest)
        {
            ResponseModel response = _store.Check(GetSubscriptionsRequest.Authentication, false);
            return new PublisherGetSubscriptionsResponseModel
            {
                Response = response,
                Messages = response.StatusCode == 200 ? _store.Take(GetSubscriptionsRequest.Authentication.Identifier, GetSubscriptionsRequest.DataProvider.Identifier) : null
            };
        }

        /// <summary>
        /// Takes the reply to a message handed over; 404 for another message id.
        /// </summary>
        public PublisherPublishMessageResponseModel PublishMessage(PublisherPublishMessageRequestModel PublishMessageRequest)
        {
            ResponseModel response = _store.Check(PublishMessageRequest.Authentication, false);
            if (response.StatusCode == 200 && !_store.Publish(PublishMessageRequest.Authentication.Identifier, PublishMessageRequest))
            {
                response = new ResponseModel { StatusCode = 404, Message = "No such message" };
            }
            return new PublisherPublishMessageResponseModel { Response = response };
        }

        /// <summary>
        /// The contents kept for the data extension.
        /// </summary>
        public PublisherGetContentResponseModel GetContent(PublisherGetContentRequestModel GetContentRequest)
        {
            ResponseModel response = _store.Check(GetContentRequest.Authentication, false);
            return new PublisherGetContentResponseModel
            {
                Response = response,
                Contents = response.StatusCode == 200 ? _store.Contents(GetContentRequest.Authentication.Identifier, GetContentRequest.DataProvider.Identifier) : null
            };
        }

        /// <summary>
        /// Replaces the data extension's contents.
        /// </summary>
        public PublisherUpdateContentResponseModel UpdateContent(PublisherUpdateContentRequestModel UpdateContentRequest)
        {
            ResponseModel response = _store.Check(UpdateContentRequest.Authentication, false);
            if (response.StatusCode == 200)
            {
                _store.Update(UpdateContentRequest.Authentication.Identifier, UpdateContentRequest.DataProvider.Identifier, UpdateContentRequest.Contents);
            }
            return new PublisherUpdateContentResponseModel { Response = response };
        }

        /// <summary>
        /// Forgets the data extension.
        /// </summary>
        public PublisherRemoveDataProviderResponseModel RemoveDataProvider(PublisherRemoveDataProviderRequestModel RemoveDataProviderRequest)
        {
            ResponseModel response = _store.Check(RemoveDataProviderRequest.Authentication, false);
            if (response.StatusCode == 200)
            {
                _store.Remove(RemoveDataProviderRequest.Authentication.Identifier, RemoveDataProviderRequest.DataProvider.Identifier);
            }
            return new PublisherRemoveDataProviderResponseModel { Response = response };
        }
    }
}
