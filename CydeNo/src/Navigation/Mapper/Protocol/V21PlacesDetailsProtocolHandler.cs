/*
 * Extends the V20 place details handler for requests at minor 1 or later. It keeps the base
 * parameters and adds building and space ids for indoor places. V20ProtocolProcessor prefers this
 * handler over its base whenever the request's minor allows it.
 */
using System.Collections.Generic;

namespace CydeNo.Navigation.Mapper.Protocol
{
    /// <summary>
    /// Interprets explore-places:show:&lt;placeId&gt; URIs and produces Uris to 
    /// launch the place details view.
    /// </summary>
    class V21PlacesDetailsProtocolHandler : V20PlacesDetailsProtocolHandler
    {
        private const string BuildingId = "buildingId";
        private const string SpaceId = "spaceId";

        /// <summary>
        /// Since 4.1.2
        /// </summary>
        public override int MinorVersion
        {
            get { return 1; }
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
            // A space id is forwarded only with a building id. A spaceId on its own is ignored.
            if (queryParams.ContainsKey(BuildingId))
            {
                query.Add("placeBid", queryParams[BuildingId]);

                if (queryParams.ContainsKey(SpaceId))
                {
                    query.Add("placeSid", queryParams[SpaceId]);
                }
            }

            return query;
        }
    }
}
