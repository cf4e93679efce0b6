namespace Drive.ProtocolHandlers
{
    using System.Collections.Generic;
    using Utils;

    class FacebookProtocolHandler : IProtocolHandler
    {
        private readonly string decodedUri;

        public FacebookProtocolHandler(string decodedUri)
        {
            this.decodedUri = decodedUri;
        }

        /// <summary>
        /// Determine if we got a match for this type of URI.
        /// </summary>
        /// <param name="uri">Take a look at this URI.</param>
        /// <returns>Return true, if this class handles this type of URI.</returns>
        public static bool Match(string uri)
        {
            // Any URI containing this marker is handled here, regardless of scheme or path.
            var isMatch = uri.Contains("encodedLaunchUri");
            return (isMatch);
        }
        
        public IDictionary<string, string> TryParseParameters(out IDictionary<string,string> errors)
        {
            var dictionary = UriParamHelper.ParseURIParameters(decodedUri);

            // No error is ever reported; the dictionary is always returned empty.
            errors = new Dictionary<string, string>();

            // Overwrites any "view" value parsed from the URI so the launch always routes to the
            // facebook view.
            dictionary["view"] = "facebook";

            // And return formatted results
            return dictionary;
        }
    }
}
