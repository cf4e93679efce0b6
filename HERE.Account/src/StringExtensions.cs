using System;

namespace HERE.Account
{
    /// <summary>
    /// Conversions of strings used across the account parts.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Absolute or relative URI of the string; null for null or a string that is no URI.
        /// </summary>
        public static Uri ToUri(this string value)
        {
            Uri uri;
            return Uri.TryCreate(value, UriKind.RelativeOrAbsolute, out uri) ? uri : null;
        }
    }
}
