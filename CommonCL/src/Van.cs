using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using NorvaRen.Client;
using NorvaRen.VAN;

namespace CommonCL
{
    /// <summary>
    /// The client of the payment gateway (the VAN): posts a request document to the gateway and
    /// reads its response document.
    /// </summary>
    public static class Van
    {
        private static string _url;

        /// <summary>
        /// The gateway's address; by default the `VanUrl` entry of the program's App.config
        /// appSettings.
        /// </summary>
        public static string Url
        {
            get { return _url ?? ConfigurationManager.AppSettings["VanUrl"]; }
            set { _url = value; }
        }

        /// <summary>
        /// Milliseconds a call waits for the gateway; by default the `VanTimeout` entry of
        /// appSettings, else 100 seconds.
        /// </summary>
        public static int Timeout
        {
            get
            {
                int timeout;
                return int.TryParse(ConfigurationManager.AppSettings["VanTimeout"], out timeout) ? timeout : 100000;
            }
        }

        /// <summary>
        /// Posts the request's XML to the gateway and returns the response it reads back. Network
        /// faults and unreadable answers are thrown to the caller.
        /// </summary>
        public static VanResponse_v1 ProcessRequest(VanRequest_v1 request)
        {
            HttpWebRequest web = (HttpWebRequest)WebRequest.Create(Url);
            web.Method = "POST";
            web.ContentType = "text/xml; charset=utf-8";
            web.Timeout = Timeout;
            byte[] body = Encoding.UTF8.GetBytes(request.ToXml());
            web.ContentLength = body.Length;
            using (Stream stream = web.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)web.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return VanResponse_v1.FromXml(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Asks the gateway for the account of a merchant (its company, services and terminal
        /// configurations) on behalf of the given application.
        /// </summary>
        public static Response_v1.AccountQueryResponseType GetAccountQuery(string applicationId, string merchantId, string merchantKey)
        {
            VanRequest_v1 request = new VanRequest_v1();
            request.ApplicationProfile = new VanRequest_v1.ApplicationProfileType();
            request.ApplicationProfile.Application.ApplicationID = applicationId;
            request.AccountQuery = new Request_v1.AccountQueryType();
            request.AccountQuery.Merchant = new Request_v1.MerchantType() { MerchantID = merchantId, MerchantKey = merchantKey };
            return ProcessRequest(request).Response.AccountQueryResponse;
        }
    }
}
