using System.Net;

namespace HERE.Analytics.Phone
{
    /// <summary>
    /// Encodes values for the query string of the feedback page URI.
    /// </summary>
    internal static class HttpUtility
    {
        /// <summary>
        /// Form-encodes the value (spaces become "+"); null stays null.
        /// </summary>
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }
    }
}
