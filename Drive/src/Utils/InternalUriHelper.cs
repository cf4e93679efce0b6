/*
 * Translates between Destination objects and the string dictionaries carried by app launch URIs.
 * ToQueryString writes a destination's position, address and a hash under "destination.*" keys
 * with the view set to preview, and GetDestination reads the same keys back after URL-decoding the
 * values. The validation helpers do not throw on bad values; they record one message per failing
 * parameter name in a caller-supplied errors dictionary. PopulateRouteSettings copies route
 * options from the arguments into a route settings service.
 */
using System.Linq;
using Drive.Entities;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Net;
using Nokia.CALTATO;
using Drive.Services.Interfaces;

namespace Drive.Utils
{
    public static class InternalUriHelper
    {
        //protocol params
        public const string VIEWTYPE_KEY = "view";
        /// <summary>
        /// Values of the "view" parameter, checked by ValidateViewType against a caller-supplied
        /// list; ToQueryString always writes the preview one.
        /// </summary>
        public const string VIEWTYPE_ROUTEPREVIEW = "preview";
        public const string VIEWTYPE_NAVIGATION = "navigation";
        public const string VIEWTYPE_MYROUTE = "myroute";
        public const string VIEWTYPE_MYCARLOCATION = "mycarlocation";
        public const string VIEWTYPE_FACEBOOKAUTH = "facebook";
        
        /// <summary>
        /// Parses the values in the uriArgs into a GeoCoordinate. Uses the values of latitude and longitude parameters.
        /// </summary>
        /// <param name="uriArgs"></param>
        public static GeoCoordinate GetStartPoint(this IDictionary<string, string> uriArgs)
        {
            return uriArgs.GetCoordinate("start.latitude", "start.longitude");
        }

        /// <summary>
        /// Both coordinates must parse and lie in range, bounds included: latitude -90 to 90 and
        /// longitude -180 to 180, so 90 passes and 90.5 fails. The values are read without
        /// URL-decoding them first.
        /// </summary>
        public static bool HasValidTargetDestination(this IDictionary<string, string> uriArgs)
        {
            double? lat = uriArgs.GetDouble("destination.latitude");
            double? lon = uriArgs.GetDouble("destination.longitude");

            return (lat != null && lon != null && (lat.Value >= -90 && lat.Value <= 90) && (lon.Value >= -180 && lon.Value <= 180));
        }

        /// <summary>
        /// Coordinates use the invariant culture, so the decimal point is always "." whatever the
        /// phone's language, matching the invariant parsing in TryParseDouble. The
        /// "destination.address.state" key carries Township and GetAddress reads it back the same
        /// way, so the two key lists must change together.
        /// </summary>
        public static string ToQueryString(this Destination destination)
        {
            var uriParameters = new Dictionary<string, string>
                {
                    {"destination.name", destination.AddressTitle},
                    {"destination.latitude", destination.Position.Latitude.ToString(CultureInfo.InvariantCulture)},
                    {"destination.longitude", destination.Position.Longitude.ToString(CultureInfo.InvariantCulture)},
                    {"destination.address.street", destination.Address.StreetName},
                    {"destination.address.houseno", destination.Address.HouseNumber},
                    {"destination.address.district", destination.Address.District},
                    {"destination.address.county", destination.Address.County},
                    {"destination.address.city", destination.Address.City},
                    {"destination.address.state", destination.Address.Township},
                    {"destination.address.country", destination.Address.Country},
                    {"destination.address.postcode", destination.Address.PostCode},
                    { "destination.hashCode",  destination.GetCustomHashCode().ToString()},
                    {"destination.address.statecode", destination.Address.StateCode },
                    {"destination.address.countrycode", destination.Address.CountryCode },

                    {VIEWTYPE_KEY, VIEWTYPE_ROUTEPREVIEW} 
                };
            // The built query string is URL-encoded as a whole, so it can travel as a single value
            // inside another URI; GetDestination decodes each value to undo this.
            return HttpUtility.UrlEncode(uriParameters.ToQueryString());
        }

        public static Destination GetDestination(this IDictionary<string, string> uriArgs)
        {
            var parameters = new Dictionary<string, string>();
            // Only values are decoded; keys are used as given. The address, position and name are
            // all read from this decoded copy.
            foreach (var key in uriArgs.Keys)
            {
                parameters[key] = HttpUtility.UrlDecode(uriArgs[key]);
            }
            var destination = new Destination
                {
                    Address = GetAddress(parameters),
                    Position = parameters.GetCoordinate("destination.latitude", "destination.longitude"),
                    CustomTitle = parameters.GetString("destination.name")
                };

            // A destination without a name is typed "Street"; a named one keeps its default Type.
            if (string.IsNullOrEmpty(destination.CustomTitle))
            {
                destination.Type = "Street";
            }
            return destination;
        }

        public static string PrepareUri(string uri, bool decodeUri)
        {
            const string protocolQuery = "/Protocol" + "?" + "encodedLaunchUri=";
            // Strips the leading "/Protocol?encodedLaunchUri=", the form in which the phone hands
            // over a protocol launch, so only the launch URI is left; other URIs pass through
            // unchanged.
            if (uri.StartsWith(protocolQuery))
            {
                uri = uri.Substring(protocolQuery.Length);
            }

            // With decodeUri false the stripped URI is returned still encoded; otherwise percent
            // escapes are decoded, so "a%20b" becomes "a b".
            if (!decodeUri)
            {
                return uri;
            }

            return HttpUtility.UrlDecode(uri);
        }

        /// <summary>
        /// A missing view is accepted; a present one must match an entry in supportedViews exactly,
        /// case included. The indexer overwrites any earlier "view" error instead of throwing.
        /// </summary>
        public static void ValidateViewType(IList<string> supportedViews, IDictionary<string, string> parameters, IDictionary<string, string> errors)
        {
            string toView = parameters.GetString("view");
            if (toView != null && !supportedViews.Contains(toView))
            {
                errors["view"] = string.Format("Target view: {0} is not supported", toView);
            }
        }

        /// <summary>
        /// Records "Missing parameter" when the key is absent, otherwise passes the text to
        /// TryParseDouble. Errors are added with Add, so errors must not already hold paramName or
        /// an ArgumentException is thrown.
        /// </summary>
        public static void TryGetDouble(IDictionary<string, string> errors, IDictionary<string, string> parameters, string paramName, Func<double, bool> rangePredicate)
        {
            string paramString;
            if (!parameters.TryGetValue(paramName, out paramString))
            {
                errors.Add(paramName, "Missing parameter");
                return;
            }

            TryParseDouble(paramName, paramString, rangePredicate, errors);
        }

        public static void TryParseDouble(string paramName, string paramString, Func<double, bool> rangePredicate, IDictionary<string, string> errors)
        {
            double paramValue;
            // Invariant culture with NumberStyles.Float: "48.85" and "-1e2" parse, but "48,85"
            // does not. "NaN" and "Infinity" also parse and are left to rangePredicate.
            if (!double.TryParse(paramString, NumberStyles.Float, CultureInfo.InvariantCulture, out paramValue))
            {
                errors.Add(paramName, string.Format("Cannot parse string: {0}", paramString));
                return;
            }

            // With the coordinate predicates NaN fails every comparison, so it is reported as out
            // of range, just as 91 would be.
            if (!rangePredicate(paramValue))
            {
                errors.Add(paramName, string.Format("Parameter is out of range: {0}", paramValue));
            }
        }

        /// <summary>
        /// Both checks always run, so a bad latitude and a bad longitude give two separate entries;
        /// the bounds are inclusive, as in HasValidTargetDestination.
        /// </summary>
        public static void TryParseDestination(IDictionary<string, string> parameters, IDictionary<string, string> errors)
        {
            TryGetDouble(errors, parameters, "destination.latitude", x => x >= -90d && x <= 90d);
            TryGetDouble(errors, parameters, "destination.longitude", x => x >= -180d && x <= 180d);
        }

        private static Address GetAddress(IDictionary<string, string> uriArgs)
        {
            // Reads the same address keys that ToQueryString writes, including
            // "destination.address.state" into Township.
            var addr = new Address
            {
                StateCode = uriArgs.GetString("destination.address.statecode"),
                Country = uriArgs.GetString("destination.address.country"),
                District = uriArgs.GetString("destination.address.district"),
                City = uriArgs.GetString("destination.address.city"),
                PostCode = uriArgs.GetString("destination.address.postcode"),
                StreetName = uriArgs.GetString("destination.address.street"),
                HouseNumber = uriArgs.GetString("destination.address.houseno"),
                Township = uriArgs.GetString("destination.address.state"),
                CountryCode = uriArgs.GetString("destination.address.countrycode")
            };
            return addr;
        }

        /// <summary>
        /// Each setting is overwritten only when its argument yields a value, so an absent entry,
        /// or an unknown route type, keeps the service's current setting. The "route.allowHighways"
        /// key sets AllowMotorways.
        /// </summary>
        public static void PopulateRouteSettings(this IDictionary<string, string> uriArgs, IRouteSettingsService routeSettings)
        {
            TRouteType? type = GetRouteType(uriArgs);
            if (type.HasValue)
            {
                routeSettings.RouteType = type.Value;
            }

            bool? allowFerries = uriArgs.GetBoolean("route.allowFerries");
            if (allowFerries != null)
            {
                routeSettings.AllowFerries = allowFerries.Value;
            }

            bool? allowHighways = uriArgs.GetBoolean("route.allowHighways");
            if (allowHighways != null)
            {
                routeSettings.AllowMotorways = allowHighways.Value;
            }

            bool? allowRailFerries = uriArgs.GetBoolean("route.allowRailFerries");
            if (allowRailFerries != null)
            {
                routeSettings.AllowRailFerries = allowRailFerries.Value;
            }

            bool? allowTollroads = uriArgs.GetBoolean("route.allowTollroads");
            if (allowTollroads != null)
            {
                routeSettings.AllowTollRoads = allowTollroads.Value;
            }

            bool? allowTunnels = uriArgs.GetBoolean("route.allowTunnels");
            if (allowTunnels != null)
            {
                routeSettings.AllowTunnels = allowTunnels.Value;
            }

            bool? allowUnpavedRoads = uriArgs.GetBoolean("route.allowUnpavedRoads");
            if (allowUnpavedRoads != null)
            {
                routeSettings.AllowUnpavedRoads = allowUnpavedRoads.Value;
            }
        }

        private static TRouteType? GetRouteType(IDictionary<string, string> uriArgs)
        {
            // Only the exact lowercase strings fastest, shortest and optimized map to a route
            // type; anything else, "Fastest" or a null value included, goes to default and returns
            // null.
            string routeType = uriArgs.GetString("route.type");
            switch (routeType)
            {
                case "fastest":
                    return TRouteType.TRouteFastest;
                case "shortest":
                    return TRouteType.TRouteShortest;
                case "optimized":
                    return TRouteType.TRouteOptimized;
                default:
                    return null;
            }
        }
    }
}
