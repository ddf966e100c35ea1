/*
 * Collects named query parameters, keyed by string or by an enum's description, and emits them as
 * "query."-prefixed pairs for a request.
 */
namespace Fenmetor.BribeTec.Client.Core.Services.Proton
{
    using System.Collections.Generic;
    using System.Linq;
    using Fenmetor.BribeTec.Common;

    public class Query
    {
        private readonly Dictionary<string, string> _queryParameters = new Dictionary<string, string>();

        public string this[string index]
        {
            get
            {
                // A missing key reads as an empty string, so callers cannot tell an absent
                // parameter from an empty one.
                if (_queryParameters.ContainsKey(index))
                {
                    return _queryParameters[index];
                }
                else return string.Empty;
            }
            // Setting overwrites an existing key. Null and empty values are kept here, though
            // ToQueryPairs drops them.
            set
            {
                if (_queryParameters.ContainsKey(index))
                {
                    _queryParameters[index] = value;
                }
                else
                {
                    _queryParameters.Add(index, value);
                }
            }
        }

        /// <summary>
        /// Enum keys are stored under their description, so an enum value and its description
        /// string address the same entry.
        /// </summary>
        public string this[System.Enum key]
        {
            get
            {
                return this[key.GetDescription()];
            }
            set
            {
                this[key.GetDescription()] = value;
            }
        }

        public void Clear()
        {
            _queryParameters.Clear();
        }

        public IEnumerable<KeyValuePair<string, string>> ToQueryPairs()
        {
            foreach (var kvp in _queryParameters)
            {
                // Only non-empty values are emitted. For example, "Name" set to "x" becomes the
                // pair "query.Name" = "x".
                if (!string.IsNullOrEmpty(kvp.Value))
                {
                    yield return new KeyValuePair<string, string>($"query.{kvp.Key}", kvp.Value);
                }
            }
        }

        /// <summary>
        /// Unlike ToQueryPairs, this returns keys without the prefix and keeps empty values.
        /// </summary>
        public List<KeyValuePair<string, string>> ToList() => _queryParameters.ToList();
    }
}
