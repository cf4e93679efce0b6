/*
 * Parses launch URI parameters for the default launch path and the app's other internal entry
 * points. When the handler is not for the default protocol and parameters exist, the view type and
 * destination are validated. Any error makes the result null; otherwise a missing view is filled
 * in.
 */
namespace Drive.ProtocolHandlers
{
    using System.Collections.Generic;
    using System.Linq;
    using Common.Assets.i18n;
    using Utils;

    public class DefaultProtocolHandler : IProtocolHandler
    {
        private readonly string decodedUri;

        private readonly bool isDefaultProtocol;

        public DefaultProtocolHandler(string decodedUri, bool isDefaultProtocol)
        {
            this.isDefaultProtocol = isDefaultProtocol;
            this.decodedUri = decodedUri;
        }

        public IDictionary<string, string> TryParseParameters(out IDictionary<string, string> errors)
        {
            errors = new Dictionary<string, string>();

            IDictionary<string, string> retVal = UriParamHelper.ParseURIParameters(this.decodedUri);

            // The default protocol, or a URI with no parameters, skips validation entirely.
            var validateOurViewParameters = this.isDefaultProtocol == false && retVal.Any();

            if (validateOurViewParameters)
            {
                var viewTypesDependsOnDestination = new[]
                    {
                       "mycarlocation",
                       "myroute", 
                       "navigation", 
                       "preview"
                    };

                InternalUriHelper.ValidateViewType(viewTypesDependsOnDestination, retVal, errors);
                InternalUriHelper.TryParseDestination(retVal, errors);
            }
            
            if (errors.Any())
            {
                retVal = null;
            }
            else if(!retVal.ContainsKey("view"))
            {
                // Default protocol or no parameters gives "navigation"; a non-default URI with
                // parameters but no view, such as one carrying only destination values, gives
                // "preview".
                retVal["view"] = this.isDefaultProtocol || !retVal.Any() ? "navigation" : "preview";
            }

            return retVal;
        }
    }
}
