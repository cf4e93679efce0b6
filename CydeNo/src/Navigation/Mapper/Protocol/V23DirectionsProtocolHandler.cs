/*
 * Extends the V20 directions handler for requests at minor 3 or later. It keeps the base
 * parameters and forwards place ids for the end and start of the route. Requests below minor 3
 * never reach this class, because the processor filters handlers by minor version.
 */
using System.Collections.Generic;

namespace CydeNo.Navigation.Mapper.Protocol
{
    /// <summary>
    /// Interprets explore-maps:show:route?... URIs and produces Uris to
    /// launch the directions view.
    /// </summary>
    public class V23DirectionsProtocolHandler : V20DirectionsProtocolHandler
    {
        private const string EndPlaceIdKey = "id";
        private const string StartPlaceIdKey = "origin.id";
        
        /// <summary>
        /// Since 4.2.3
        /// </summary>
        public override int MinorVersion
        {
            get { return 3; }
        }

        /// <summary>
        /// Process the query string parameters for the Uri.
        /// </summary>
        /// <param name="queryParams">A collection of the query string parameters.</param>
        /// <returns>
        /// A modified dictionary of the parameters.
        /// </returns>
        protected override Dictionary<string, string> HandleParams(Dictionary<string, string> queryParams)
        {
            var query = base.HandleParams(queryParams);

            // The id key gives destination.placeId and origin.id gives origin.placeId. Each is
            // added independently, so either can appear without the other.
            if (queryParams.ContainsKey(EndPlaceIdKey))
            {
                query.Add("destination.placeId", queryParams[EndPlaceIdKey]);
            }
            if (queryParams.ContainsKey(StartPlaceIdKey))
            {
                query.Add("origin.placeId", queryParams[StartPlaceIdKey]);
            }

            return query;
        }

        private static string GetValue(Dictionary<string, string> query, string key)
        {
            return !query.ContainsKey(key) ? string.Empty : query[key];
        }
    }
}
