using System;
using System.Device.Location;
using System.Globalization;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Navigation.Mapper
{
    /// <summary>
    /// Maps "/PlaceDetails" links (protocol links and place tiles) to the place page with the message
    /// built from their query (HandleQueryString), keeping the query on the page link.
    /// </summary>
    public class PlaceDetailsUriMapper : GenericUriMapper
    {
        internal const string PlaceDetailsAccessUri = "/PlaceDetails";

        protected override string AccessUri
        {
            get { return PlaceDetailsAccessUri; }
        }

        public override Uri MapUri(Uri uri)
        {
            if (!CanHandle(uri))
            {
                return uri;
            }

            NavigationMessage.Current = NavigationMessage.Current as PlaceDetailsNavigationMessage ?? HandleQueryString(uri);
            return Helper.FormatQueryString(new Uri(UIProcess.PlaceDetails.PageUrl, UriKind.Relative), uri.ParseQueryString());
        }

        /// <summary>
        /// Returns null when the link names no place: neither an id, a link, a position nor a building.
        /// </summary>
        public PlaceDetailsNavigationMessage HandleQueryString(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            var query = uri.ParseQueryString();
            var result = new SearchResult();
            string value;
            double lat, lon;

            if (query.TryGetValue("placeId", out value))
            {
                result.Id = value;
            }

            if (query.TryGetValue("placeHref", out value))
            {
                result.Href = value;
            }

            if (query.TryGetValue("placeLat", out value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                && query.TryGetValue("placeLon", out value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
            {
                result.Location = new GeoCoordinate(lat, lon);
            }

            if (query.TryGetValue("placeTitle", out value))
            {
                result.Title = value;
                result.HasOverridenTitle = true;
            }

            if (query.TryGetValue("placeBid", out value))
            {
                result.VenueData = new OneWorld.Venue.Dto.VenueData { BuildingId = value };
                if (query.TryGetValue("placeSid", out value))
                {
                    result.VenueData.SpaceId = value;
                }
            }

            if (result.Id == null && result.Href == null && result.Location == null && result.VenueData == null)
            {
                return null;
            }

            return new PlaceDetailsNavigationMessage(result);
        }
    }
}
