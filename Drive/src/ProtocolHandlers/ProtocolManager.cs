using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.ProtocolHandlers
{
    public class ProtocolManager
    {
        /// <summary>
        /// Checks run in this order and the first match wins; the App2App check tests the curated
        /// URI, the others the raw one. No match returns null.
        /// </summary>
        public static IProtocolHandler GetProtocolHandler(string originalURI)
        {
            string curatedUri = InternalUriHelper.PrepareUri(originalURI, true);

            if (originalURI.Contains("_default") || originalURI.Contains("/Main"))
            {
                //we need this to reset launch URI in software reload
                return new DefaultProtocolHandler(curatedUri, true);
            }

            // Same handler as the default case, but with the launch-URI reset flag off.
            if (originalURI.Contains("ms-drive-to"))
            {
                return new DefaultProtocolHandler(curatedUri, false);
            }

            if (App2AppProtocolHandler.Match(curatedUri))
            {
                return new App2AppProtocolHandler(curatedUri);
            }

	        if (FacebookProtocolHandler.Match(originalURI))
	        {
		        return new FacebookProtocolHandler(curatedUri);
	        }

            return null;
        }
    }
}
