// Stands in for Prism's navigation parameters (Prism.Forms, namespace Prism.Navigation), which no registry serves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prism.Common;

namespace Prism.Navigation
{
    /// <summary>
    /// Only TryGetValue&lt;T&gt; reads a typed value here, while Prism's INavigationParameters also
    /// offers GetValue&lt;T&gt; and GetValues&lt;T&gt;.
    /// </summary>
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        int Count { get; }

        IEnumerable<string> Keys { get; }

        object this[string key] { get; }

        void Add(string key, object value);

        bool ContainsKey(string key);

        /// <summary>The first value under the key, converted to T when it is stored as another type (e.g. a query string).</summary>
        bool TryGetValue<T>(string key, out T value);
    }

    public enum NavigationMode
    {
        New,
        Back,
        Replace
    }

    /// <summary>Keys and values handed to the pages of a navigation; query strings ("?a=1&amp;b=2") give string values.</summary>
    public class NavigationParameters : INavigationParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        public NavigationParameters(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                return;
            }
            var start = query.IndexOf('?');
            foreach (var pair in query.Substring(start + 1).Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                var equals = pair.IndexOf('=');
                var key = equals < 0 ? pair : pair.Substring(0, equals);
                var value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                Add(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value));
            }
        }

        /// <summary>Values the navigation service keeps for itself (the navigation mode); not among the entries.</summary>
        internal Dictionary<string, object> InternalValues { get; } = new Dictionary<string, object>();

        public int Count => _entries.Count;

        public IEnumerable<string> Keys => _entries.Select(e => e.Key).ToList();

        public object this[string key]
        {
            get
            {
                foreach (var entry in _entries)
                {
                    if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                    {
                        return entry.Value;
                    }
                }
                return null;
            }
        }

        public void Add(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            _entries.Add(new KeyValuePair<string, object>(key, value));
        }

        public bool ContainsKey(string key)
        {
            return _entries.Any(e => string.Equals(e.Key, key, StringComparison.Ordinal));
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var entry in _entries)
            {
                if (string.Equals(entry.Key, key, StringComparison.Ordinal) && Converter.TryConvert(entry.Value, typeof(T), out var converted))
                {
                    value = (T)converted;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class NavigationParametersExtensions
    {
        internal const string NavigationModeKey = "__NavigationMode";

        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
        {
            if (parameters is NavigationParameters own && own.InternalValues.TryGetValue(NavigationModeKey, out var mode))
            {
                return (NavigationMode)mode;
            }
            throw new InvalidOperationException("These parameters did not come from the navigation service, so they have no navigation mode.");
        }

        /// <summary>A copy of the query's values and the given parameters, with the navigation mode set.</summary>
        internal static NavigationParameters ForSegment(string query, INavigationParameters parameters, NavigationMode mode)
        {
            var result = new NavigationParameters(query);
            if (parameters != null)
            {
                foreach (var entry in parameters)
                {
                    result.Add(entry.Key, entry.Value);
                }
            }
            result.InternalValues[NavigationModeKey] = mode;
            return result;
        }
    }
}
