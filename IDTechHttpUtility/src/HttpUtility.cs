using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IDTechHttpUtility
{
    /// <summary>
    /// JSON calls to the decryption REST service.
    /// </summary>
    public static class HttpUtility
    {
        private static readonly HttpClient _client = new HttpClient();

        /// <summary>
        /// Posts <paramref name="body"/> as JSON to <paramref name="uri"/> and reads the JSON answer;
        /// an answer with a failure status gives the default of <typeparamref name="TResponse"/>.
        /// </summary>
        public static async Task<TResponse> PostAsync<TRequest, TResponse>(string uri, TRequest body)
        {
            using (StringContent content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))
            using (HttpResponseMessage response = await _client.PostAsync(uri, content))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return default(TResponse);
                }
                return JsonConvert.DeserializeObject<TResponse>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
