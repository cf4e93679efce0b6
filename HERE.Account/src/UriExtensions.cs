using System;
using System.Collections.Generic;

namespace HERE.Account
{
    /// <summary>
    /// Reading of launch and redirect addresses.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// The name=value pairs after the address's '?' or '#', unescaped; pairs without '=' are
        /// skipped and a repeated name keeps its last value.
        /// </summary>
        public static IReadOnlyDictionary<string, string> ParseParameters(this Uri uri)
        {
            var text = Uri.UnescapeDataString(uri.OriginalString);
            var parameters = new Dictionary<string, string>();
            foreach (var pair in text.Substring(text.IndexOfAny(new[] { '?', '#' }) + 1).Split('&', '?', '#'))
            {
                var separator = pair.IndexOf('=');
                if (separator > 0)
                {
                    parameters[pair.Substring(0, separator)] = pair.Substring(separator + 1);
                }
            }
            return parameters;
        }
    }
}
