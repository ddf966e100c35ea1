using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fenmetor.BribeTec.Common.Navigation;
using Fenmetor.BribeTec.Common.Services;

namespace Fenmetor.BribeTec.Client.Core.Utils.Navigation
{
    /// <summary>
    /// The named values handed to the page navigated to. A value read as another type than it was
    /// stored with counts as missing.
    /// </summary>
    public class NavigationParameters : INavigationParameters
    {
        private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

        public object this[string key] => _parameters.TryGetValue(key, out var value) ? value : null;

        public int Count => _parameters.Count;

        public IEnumerable<string> Keys => _parameters.Keys;

        public Type SourceType { get; set; }

        public NavigationMode NavigationMode { get; set; }

        public void Add(string key, object value)
        {
            _parameters.Add(key, value);
        }

        public void Update(string key, object value)
        {
            _parameters[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return _parameters.ContainsKey(key);
        }

        public T GetValue<T>(string key)
        {
            return TryGetValue(key, out T value) ? value : default;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            if (_parameters.TryGetValue(key, out var stored) && stored is T typed)
            {
                value = typed;
                return true;
            }

            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// Parameters for a page that hands a result back: the caller awaits TaskCompletionSource, and
    /// the page completes it.
    /// </summary>
    public class AwaitableNavigationParameters<T> : NavigationParameters
    {
        public TaskCompletionSource<T> TaskCompletionSource { get; set; } = new TaskCompletionSource<T>();
    }
}
