using System;
using System.Collections.Specialized;

namespace CommonCL
{
    /// <summary>
    /// Helpers for HTTP-style text.
    /// </summary>
    public static class Http
    {
        /// <summary>
        /// The name/value pairs of a query string ("a=1&amp;b=x%20y", a leading '?' allowed); a name
        /// without '=' gets an empty value, '+' stands for a space, and a repeated name keeps its
        /// values comma-separated.
        /// </summary>
        public static NameValueCollection ParseQueryString(string query)
        {
            NameValueCollection values = new NameValueCollection();
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? "" : pair.Substring(equals + 1);
                values.Add(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' ')));
            }
            return values;
        }
    }
}
