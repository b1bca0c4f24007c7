// Stand-in for the cloud publisher services: the sign-in service (SEP_Publisher_Service) and the publisher
// service (PublisherService), both over SOAP (basicHttpBinding) at the BaseAddress of App.config.
//
// Console: it prints "listening <address>", then reads commands, one a line, until an empty line or the
// end of input:
//   queue <publisherId> <dataProviderId> <contentType> <headers> <body...>   a subscriber's message
//         (headers "-" or Name=Value&Name=Value); prints "queued <messageId>"
//   route <publisherId> <dataProviderId> <contentType> <headerKey> <value>    a subscriber's route on a
//         header value; prints "routed" or "no such header"
// and prints "published <messageId> <communicationStateId> <body>" for each reply a publisher publishes.
using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using PublisherCL.PublisherService;

namespace PublisherService
{
    /// <summary>
    /// Hosts both services and reads the console commands.
    /// </summary>
    public static class Program
    {
        private static readonly object _output = new object();

        /// <summary>
        /// Runs until an empty line or the end of input.
        /// </summary>
        public static void Main()
        {
            string baseAddress = ConfigurationManager.AppSettings["BaseAddress"];
            Store store = new Store(ConfigurationManager.AppSettings["Users"], ConfigurationManager.AppSettings["Publishers"], Write);

            ServiceHost signIn = new ServiceHost(new SignInService(store));
            signIn.AddServiceEndpoint(typeof(PublisherCL.SEP_Publisher_Service.IPublisher_Service), new BasicHttpBinding(), baseAddress + "Publisher_Service.svc");
            signIn.Open();
            ServiceHost publisher = new ServiceHost(new PublisherService(store));
            publisher.AddServiceEndpoint(typeof(FentaNix.PublisherService.IPublisherService), new BasicHttpBinding(), baseAddress + "PublisherService.svc");
            publisher.Open();
            Write("listening " + baseAddress);

            string line;
            while (!string.IsNullOrEmpty(line = Console.ReadLine()))
            {
                string[] words = line.Split(new[] { ' ' }, 6);
                if (words[0] == "queue" && words.Length == 6)
                {
                    MessageHeaderModel[] headers = words[4] == "-"
                        ? new MessageHeaderModel[0]
                        : words[4].Split('&').Select(h => h.Split(new[] { '=' }, 2)).Select(h => new MessageHeaderModel { Name = h[0], Value = h.Length > 1 ? h[1] : string.Empty }).ToArray();
                    Write("queued " + store.Queue(words[1], words[2], words[3], headers, words[5]));
                }
                else if (words[0] == "route" && words.Length == 6)
                {
                    Write(store.Route(words[1], words[2], words[3], words[4], words[5]) ? "routed" : "no such header");
                }
                else
                {
                    Write("unknown command");
                }
            }

            publisher.Close();
            signIn.Close();
        }

        private static void Write(string line)
        {
            lock (_output)
            {
                Console.WriteLine(line);
            }
        }
    }
}
