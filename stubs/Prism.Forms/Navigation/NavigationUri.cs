// Stands in for Prism's navigation URI parsing (Prism.Forms), which no registry serves.
using System;
using System.Collections.Generic;

namespace Prism.Navigation
{
    /// <summary>One segment of a navigation URI: a page name (or ".." for one level back) and its query.</summary>
    internal sealed class NavigationSegment
    {
        public NavigationSegment(string name, string query)
        {
            Name = name;
            Query = query;
        }

        public string Name { get; }

        public string Query { get; }

        public bool IsGoBack => Name == "..";

        public override string ToString()
        {
            return Query == null ? Name : Name + "?" + Query;
        }
    }

    internal static class NavigationUri
    {
        /// <summary>
        /// Splits "/A/NavigationPage/B?x=1", "A", "../../C?id=2" into segments. A "/" inside a query
        /// starts a new segment only when a page name or ".." follows, so unescaped values such as
        /// base64 tokens survive.
        /// </summary>
        public static List<NavigationSegment> Parse(string uri, out bool absolute)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                throw new ArgumentException("The navigation URI is empty.", nameof(uri));
            }
            uri = uri.Trim();
            if (uri.Contains("://") && Uri.TryCreate(uri, UriKind.Absolute, out var full))
            {
                uri = full.PathAndQuery;
            }
            absolute = uri.StartsWith("/", StringComparison.Ordinal);
            var segments = new List<NavigationSegment>();
            var i = 0;
            while (i < uri.Length)
            {
                if (uri[i] == '/')
                {
                    i++;
                    continue;
                }
                var start = i;
                while (i < uri.Length && uri[i] != '/' && uri[i] != '?')
                {
                    i++;
                }
                var name = Uri.UnescapeDataString(uri.Substring(start, i - start));
                string query = null;
                if (i < uri.Length && uri[i] == '?')
                {
                    var queryStart = ++i;
                    while (i < uri.Length && !(uri[i] == '/' && StartsSegment(uri, i + 1)))
                    {
                        i++;
                    }
                    query = uri.Substring(queryStart, i - queryStart);
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException("The navigation URI '" + uri + "' has a query without a page name.", nameof(uri));
                }
                segments.Add(new NavigationSegment(name, query));
            }
            if (segments.Count == 0)
            {
                throw new ArgumentException("The navigation URI '" + uri + "' names no page.", nameof(uri));
            }
            return segments;
        }

        private static bool StartsSegment(string uri, int index)
        {
            if (index >= uri.Length)
            {
                return true;
            }
            if (string.CompareOrdinal(uri, index, "..", 0, 2) == 0)
            {
                return index + 2 == uri.Length || uri[index + 2] == '/';
            }
            if (!char.IsLetter(uri[index]) && uri[index] != '_')
            {
                return false;
            }
            var j = index;
            while (j < uri.Length && (char.IsLetterOrDigit(uri[j]) || uri[j] == '_'))
            {
                j++;
            }
            return j == uri.Length || uri[j] == '/' || uri[j] == '?';
        }
    }
}
