/*
 * Sends one form-encoded POST to the gateway URL per call and turns the form-encoded reply into an
 * ApiDictionary. Send builds the body from the fields, posts it as UTF-8 with WebClient, then
 * splits the answer into pairs and decodes each part with Decode.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// Talks to the card-present gateway: one form-encoded POST per operation, answered with a
    /// form-encoded set of "Transaction.*" / "Batch.*" / "EMV.Tag.*" keys.
    /// </summary>
    internal class GatewayClient
    {
        private readonly string _url;

        public GatewayClient(string url)
        {
            _url = url;
        }

        /// <summary>Posts the fields and returns the gateway's answer.</summary>
        public ApiDictionary Send(IDictionary<string, string> fields)
        {
            var body = new StringBuilder();
            foreach (KeyValuePair<string, string> field in fields)
            {
                // A null value drops the whole field, key included, while an empty string is still
                // sent as "key=".
                if (field.Value == null)
                {
                    continue;
                }
                // The '&' goes only between pairs, so the body never starts with one; with no
                // non-null fields it stays empty.
                if (body.Length > 0)
                {
                    body.Append('&');
                }
                body.Append(Uri.EscapeDataString(field.Key)).Append('=').Append(Uri.EscapeDataString(field.Value));
            }

            string answer;
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                // An HTTP error status or network failure comes out of this call as a
                // WebException, which Send does not catch.
                answer = client.UploadString(_url, body.ToString());
            }

            var response = new ApiDictionary();
            foreach (string pair in answer.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first '=' splits, so "a=b=c" gives key "a" and value "b=c"; a pair with
                // no '=' becomes a key with an empty value.
                int separator = pair.IndexOf('=');
                string key = Decode(separator < 0 ? pair : pair.Substring(0, separator));
                string value = separator < 0 ? string.Empty : Decode(pair.Substring(separator + 1));
                response.Set(key, value);
            }
            return response;
        }

        private static string Decode(string text)
        {
            // The '+' is turned into a space first because Uri.UnescapeDataString leaves '+'
            // unchanged, while an escaped "%2B" still decodes to '+'.
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
