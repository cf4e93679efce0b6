using System.Net;

namespace Drive
{
    /// <summary>
    /// URL encoding of query values: spaces become '+', as forms send them.
    /// </summary>
    public static class HttpUtility
    {
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }

        public static string UrlDecode(string value)
        {
            return WebUtility.UrlDecode(value);
        }
    }
}
