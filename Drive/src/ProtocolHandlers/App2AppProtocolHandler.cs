/*
 * Parses app-to-app launch URIs of the guidance-drive scheme into the flat parameter dictionary
 * the app uses internally. A bare scheme URI yields a navigation view request with no validation.
 * Otherwise the view type, host version, path and latlon parameter are each checked, every problem
 * being added to the errors dictionary under its own key. Only when no error was recorded are the
 * parameters converted to destination latitude, longitude, optional name and a preview view; when
 * errors exist, null is returned.
 */
namespace Drive.ProtocolHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common.Assets.i18n;
    using Utils;

    using Uri = System.Uri;

    public class App2AppProtocolHandler : IProtocolHandler
    {
        private const string LatLonParameter = "latlon";
        private readonly string decodedUri;

        public App2AppProtocolHandler(string decodedUri)
        {
            this.decodedUri = decodedUri;
        }

        public IDictionary<string, string> TryParseParameters(out IDictionary<string, string> errors)
        {
            // Parameters are parsed before the bare-scheme check, though that early return does
            // not use them.
            IDictionary<string, string> parameters = UriParamHelper.ParseURIParameters(this.decodedUri);
            
            errors = new Dictionary<string, string>();

            var baseMessageUri = new Dictionary<string, string>
                                 {
                                     { "view", "navigation" }
                                 };

            // Exact comparison: "guidance-drive:" or "guidancedrive:" returns view=navigation with
            // an empty errors dictionary.
            if (decodedUri == "guidance-drive:" || decodedUri == "guidancedrive:")
            {
                return baseMessageUri;
            }

            var appViews = new[] { "preview" };

            // All three validators run even if an earlier one fails, so a single URI can collect
            // several errors.
            InternalUriHelper.ValidateViewType(appViews, parameters, errors);
            this.ValidateUri(errors);
            this.ValidateLatLon(parameters, errors);

            return errors.Any() ? null : ConvertParameters(parameters);
        }

        public static bool Match(string uri)
        {
            // Plain substring test, so any URI containing either text anywhere is claimed by this
            // handler.
            return uri.Contains("guidance-drive") || uri.Contains("guidancedrive");
        }

        private void ValidateUri(IDictionary<string, string> errors)
        {
            try
            {
                var uriToValidate = new Uri(this.decodedUri);
                if (uriToValidate.Host != "v2.0")
                {
                    errors.Add("version", string.Format("Incorrect protocol version: {0}", uriToValidate.Host));
                }

                if (uriToValidate.LocalPath != "/navigate/destination/")
                {
                    errors.Add("path", string.Format("Incorrect path: {0}", uriToValidate.LocalPath));
                }
            }
            catch
            {
                // Any exception while parsing or checking the URI is recorded as a single "General
                // error" entry with an empty message.
                errors.Add("General error", string.Empty);
            }
        }

        private void ValidateLatLon(IDictionary<string, string> parameters, IDictionary<string, string> errors)
        {
            string latlonValue;
            if (!parameters.TryGetValue(App2AppProtocolHandler.LatLonParameter, out latlonValue))
            {
                errors.Add(App2AppProtocolHandler.LatLonParameter, "Missing parameter");
                return;
            }

            // Exactly two comma-separated parts are required: "52.5,13.4" passes, while "52.5" or
            // "1,2,3" is rejected before any number parsing.
            var latlonParameter = latlonValue.Split(',');
            if (latlonParameter.Length != 2)
            {
                errors.Add(App2AppProtocolHandler.LatLonParameter, string.Format("{0} parameter is incorrect formatted: {1}", App2AppProtocolHandler.LatLonParameter, latlonValue));
                return;
            }

            // Both ranges are inclusive, so latitude 90 and longitude -180 are accepted.
            InternalUriHelper.TryParseDouble(App2AppProtocolHandler.LatLonParameter + "(latitude)", latlonParameter[0], x => x >= -90 && x <= 90, errors);
            InternalUriHelper.TryParseDouble(App2AppProtocolHandler.LatLonParameter + "(longitude)", latlonParameter[1], x => x >= -180 && x <= 180, errors);
        }

        /// <summary>
        /// Convert parameters from new format to old one (legacy internal protocol version)
        /// </summary>
        private IDictionary<string, string> ConvertParameters(IDictionary<string, string> parameters)
        {
            var retVal = new Dictionary<string, string>();

            // Only reached with no errors, so latlon is present and splits into exactly two parts.
            var geoParameters = parameters[App2AppProtocolHandler.LatLonParameter].Split(',');
            if (geoParameters != null)
            {
                retVal["destination.latitude"] = geoParameters[0];
                retVal["destination.longitude"] = geoParameters[1];
            }

            // title is optional and becomes the destination name only when present.
            if (parameters.ContainsKey("title"))
            {
                retVal["destination.name"] = parameters["title"];
            }

            retVal["view"] = "preview";
            return retVal;
        }
    }
}
