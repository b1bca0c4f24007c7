using System.Collections.Generic;

namespace TORDALOR.CardPresent.API
{
    /// <summary>
    /// The key/value form in which transactions go to the card-present service and answers come
    /// back ("Transaction.Amount", "Transaction.Status", "Batch.Count", "EMV.Tag.9F26", ...).
    /// </summary>
    public interface IApiDictionary
    {
        /// <summary>Adds a key; a key already present throws.</summary>
        void Add(string key, string value);

        /// <summary>True when the key is present.</summary>
        bool ContainsKey(string key);

        /// <summary>The value of the key, or null when it is absent.</summary>
        string Get(string key);

        /// <summary>The keys present.</summary>
        IEnumerable<string> Keys { get; }
    }

    /// <summary>
    /// The dictionary the service and its callers exchange.
    /// </summary>
    public class ApiDictionary : IApiDictionary
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <inheritdoc />
        public void Add(string key, string value)
        {
            _values.Add(key, value);
        }

        /// <inheritdoc />
        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        /// <inheritdoc />
        public string Get(string key)
        {
            string value;
            return key != null && _values.TryGetValue(key, out value) ? value : null;
        }

        /// <inheritdoc />
        public IEnumerable<string> Keys
        {
            get { return _values.Keys; }
        }

        /// <summary>Sets a key, replacing a value already there.</summary>
        internal void Set(string key, string value)
        {
            _values[key] = value;
        }
    }
}
