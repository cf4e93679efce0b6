/*
 * Turns an ms-walk-to link into an in-app walk guidance address; every other scheme gives null.
 * Handle checks the scheme and hands the parsed query to HandleMSWalkGuidanceUri. That method
 * reads the destination latitude and longitude, rebuilds them as one GeoCoordinate string and
 * copies the optional name across under a new key. ProtocolResolver calls this class directly for
 * any scheme that starts with "ms-", and does not go through its version table to reach it.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    /// <summary>
    /// Processes incoming URI requests from external applications using ms- protocols
    /// </summary>
    internal class MsProtocolProcessor : ProtocolProcessorBase
    {
        /// <summary>
        /// Query keys read from the incoming link. Latitude and longitude must both be present or
        /// the link gives null; the name is optional.
        /// </summary>
        internal const string DestinationLatitude = "destination.latitude";
        internal const string DestinationLongitude = "destination.longitude";
        internal const string DestinationName = "destination.name";

        private const string MsWalkGuidanceProtocolScheme = "ms-walk-to";

        /// <summary>
        /// Returns the major version of this processor
        /// </summary>
        public override int MajorVersion
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Handles URIs that use the ms-walk-to scheme
        /// </summary>
        /// <param name="uri">URI to handle</param>
        /// <param name="version">Extract version from URI</param>
        public override Uri Handle(Uri uri, ProtocolVersion? version)
        {
            if (uri != null)
            {
                // The query is parsed before the scheme test, so it is parsed even for a scheme
                // that then falls through to null.
                Dictionary<string, string> queryParams = uri.ParseQueryString();
                if (uri.Scheme.Equals(MsWalkGuidanceProtocolScheme, StringComparison.InvariantCultureIgnoreCase))
                {
                    return HandleMSWalkGuidanceUri(queryParams);
                }
            }

            return null;
        }

        private Uri HandleMSWalkGuidanceUri(Dictionary<string, string> queryParams)
        {
            // If either coordinate key is missing the result is null, and ProtocolResolver passes
            // that null straight back to its caller.
            if (queryParams.ContainsKey(DestinationLatitude) && queryParams.ContainsKey(DestinationLongitude))
            {
                var coordinates = GeoCoordinate.Unknown;

                // Parsing uses the invariant culture, so "47.6" parses but "47,6" throws. A parse
                // failure, or a value GeoCoordinate rejects as out of range, leaves coordinates at
                // Unknown, and the string form of Unknown is still forwarded as
                // destination.latlon.
                try
                {
                    var latitude = double.Parse(queryParams[DestinationLatitude], CultureInfo.InvariantCulture);
                    var longitude = double.Parse(queryParams[DestinationLongitude], CultureInfo.InvariantCulture);
                    coordinates = new GeoCoordinate(latitude, longitude);
                }
                catch (Exception)
                {
                }

                // Pass the destination on to the walk guidance page as query params
                var customQueryParams = new Dictionary<string, string>
                {
                    {
                        "destination.latlon", coordinates.ToString()
                    }
                };

                // The caller's destination.name is renamed to destination.title; when it is absent
                // the key is simply left out.
                if (queryParams.ContainsKey(DestinationName))
                {
                    customQueryParams.Add("destination.title", queryParams[DestinationName]);
                }

                var destinationUri = new Uri("/WalkGuidance", UriKind.Relative);
                return Helper.FormatQueryString(destinationUri, customQueryParams);
            }

            return null;
        }
    }
}
