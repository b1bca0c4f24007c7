// Stand-in for the cloud publisher services' data: accounts, issued access tokens, registered publishers,
// the contents each data extension describes, subscribers' queued messages and published replies.
using System;
using System.Collections.Generic;
using System.Linq;
using PublisherCL.PublisherService;

namespace PublisherService
{
    /// <summary>
    /// What the services keep, in memory, shared by both and locked per call.
    /// </summary>
    public class Store
    {
        private readonly Dictionary<string, string> _passwords;
        private readonly HashSet<string> _publishers;
        private readonly Action<string> _write;
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly HashSet<string> _registered = new HashSet<string>();
        private readonly Dictionary<string, ContentModel[]> _contents = new Dictionary<string, ContentModel[]>();
        private readonly Dictionary<string, List<MessageModel>> _queues = new Dictionary<string, List<MessageModel>>();
        private readonly Dictionary<string, string> _delivered = new Dictionary<string, string>();

        /// <summary>
        /// A store with the accounts `name:password;...`, of which <paramref name="publishers"/> may
        /// publish; console lines go to <paramref name="write"/>.
        /// </summary>
        public Store(string users, string publishers, Action<string> write)
        {
            _passwords = users.Split(';').Select(u => u.Split(new[] { ':' }, 2)).ToDictionary(u => u[0], u => u[1]);
            _publishers = new HashSet<string>(publishers.Split(';'));
            _write = write;
        }

        /// <summary>
        /// The HTTP status of a sign-in (401 wrong user or password, 403 may not publish, 200) and on
        /// 200 a new access token for the publisher.
        /// </summary>
        public int SignIn(string user, string password, string publisherId, out string token)
        {
            token = null;
            lock (this)
            {
                if (user == null || !_passwords.TryGetValue(user, out string known) || known != password)
                {
                    return 401;
                }
                if (!_publishers.Contains(user))
                {
                    return 403;
                }
                token = Guid.NewGuid().ToString("N");
                _tokens[publisherId] = token;
                return 200;
            }
        }

        /// <summary>
        /// The data extensions a publisher has contents or messages for.
        /// </summary>
        public string[] DataProviders(string publisherId)
        {
            lock (this)
            {
                return _contents.Keys.Concat(_queues.Keys).Where(k => k.StartsWith(publisherId + "/")).Select(k => k.Substring(publisherId.Length + 1)).Distinct().ToArray();
            }
        }

        /// <summary>
        /// The status of a call's credentials: 401 for a token not issued to the publisher, 403 for a
        /// publisher not registered (unless registering), else 200.
        /// </summary>
        public ResponseModel Check(PublisherAuthenticationModel authentication, bool registering)
        {
            lock (this)
            {
                if (authentication == null || authentication.Identifier == null || !_tokens.TryGetValue(authentication.Identifier, out string token) || token != authentication.Token)
                {
                    return new ResponseModel { StatusCode = 401, Message = "Invalid access token" };
                }
                if (registering)
                {
                    _registered.Add(authentication.Identifier);
                }
                else if (!_registered.Contains(authentication.Identifier))
                {
                    return new ResponseModel { StatusCode = 403, Message = "Not registered as a publisher" };
                }
                return new ResponseModel { StatusCode = 200, Message = "OK" };
            }
        }

        /// <summary>
        /// Queues a subscriber's message for a data extension; its new id.
        /// </summary>
        public string Queue(string publisherId, string dataProviderId, string contentType, MessageHeaderModel[] headers, string body)
        {
            MessageModel message = new MessageModel { MessageId = Guid.NewGuid().ToString("N"), ContentType = contentType, MessageHeaders = headers, Body = body, ContentLength = body.Length };
            lock (this)
            {
                string key = publisherId + "/" + dataProviderId;
                if (!_queues.ContainsKey(key))
                {
                    _queues[key] = new List<MessageModel>();
                }
                _queues[key].Add(message);
            }
            return message.MessageId;
        }

        /// <summary>
        /// Takes the waiting messages of a data extension; their replies may then be published.
        /// </summary>
        public MessageModel[] Take(string publisherId, string dataProviderId)
        {
            lock (this)
            {
                if (!_queues.TryGetValue(publisherId + "/" + dataProviderId, out List<MessageModel> queue))
                {
                    return new MessageModel[0];
                }
                MessageModel[] messages = queue.ToArray();
                queue.Clear();
                foreach (MessageModel message in messages)
                {
                    _delivered[message.MessageId] = publisherId;
                }
                return messages;
            }
        }

        /// <summary>
        /// Takes a publisher's reply to a message it was given; false for any other message id.
        /// </summary>
        public bool Publish(string publisherId, PublisherPublishMessageRequestModel reply)
        {
            lock (this)
            {
                if (reply.MessageId == null || !_delivered.TryGetValue(reply.MessageId, out string to) || to != publisherId)
                {
                    return false;
                }
                _delivered.Remove(reply.MessageId);
            }
            _write(string.Format("published {0} {1} {2}", reply.MessageId, reply.CommunicationStateId, reply.Body));
            return true;
        }

        /// <summary>
        /// The contents kept for a data extension; none when never described.
        /// </summary>
        public ContentModel[] Contents(string publisherId, string dataProviderId)
        {
            lock (this)
            {
                return _contents.TryGetValue(publisherId + "/" + dataProviderId, out ContentModel[] contents) ? contents : new ContentModel[0];
            }
        }

        /// <summary>
        /// Replaces a data extension's contents, keeping the routes subscribers have on headers that
        /// are still there (same content type and key).
        /// </summary>
        public void Update(string publisherId, string dataProviderId, ContentModel[] contents)
        {
            contents = contents ?? new ContentModel[0];
            lock (this)
            {
                Dictionary<string, RouteHeaderModel[]> routes = new Dictionary<string, RouteHeaderModel[]>();
                foreach (ContentModel content in Contents(publisherId, dataProviderId))
                {
                    foreach (HeaderModel header in content.Headers ?? new HeaderModel[0])
                    {
                        routes[content.ContentType + "/" + header.Key] = header.RouteHeaders;
                    }
                }
                foreach (ContentModel content in contents)
                {
                    foreach (HeaderModel header in content.Headers ?? new HeaderModel[0])
                    {
                        routes.TryGetValue(content.ContentType + "/" + header.Key, out RouteHeaderModel[] kept);
                        header.RouteHeaders = kept ?? new RouteHeaderModel[0];
                    }
                }
                _contents[publisherId + "/" + dataProviderId] = contents;
            }
        }

        /// <summary>
        /// Adds a subscriber's route on a header value; false when there is no such header.
        /// </summary>
        public bool Route(string publisherId, string dataProviderId, string contentType, string headerKey, string value)
        {
            lock (this)
            {
                HeaderModel header = Contents(publisherId, dataProviderId).Where(c => c.ContentType == contentType).SelectMany(c => c.Headers ?? new HeaderModel[0]).FirstOrDefault(h => h.Key == headerKey);
                if (header == null)
                {
                    return false;
                }
                header.RouteHeaders = (header.RouteHeaders ?? new RouteHeaderModel[0]).Concat(new[] { new RouteHeaderModel { Value = value } }).ToArray();
                return true;
            }
        }

        /// <summary>
        /// Forgets a data extension's contents and messages.
        /// </summary>
        public void Remove(string publisherId, string dataProviderId)
        {
            lock (this)
            {
                _contents.Remove(publisherId + "/" + dataProviderId);
                _queues.Remove(publisherId + "/" + dataProviderId);
            }
        }
    }
}
