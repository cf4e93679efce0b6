using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Windows.Navigation;
using CydeNo.Navigation.Mapper.Protocol;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Routes;

namespace CydeNo.Navigation.Mapper
{
    /// <summary>
    /// The frame's URI mapper. Notes how the app was entered, turns protocol links into app links
    /// and hands each link to the first mapper that can handle it.
    /// </summary>
    public class NokiaUriMapper : UriMapperBase
    {
        private const string EntryPointTombstoneKey = "NokiaUriMapper.EntryPoint";
        private const string StartupUriTombstoneKey = "NokiaUriMapper.StartupUri";
        private const string StartupUriHandledTombstoneKey = "NokiaUriMapper.StartupUriHandled";

        private readonly ProtocolResolver protocolResolver = new ProtocolResolver();

        /// <summary>
        /// The account mapper comes first: during first-time use it takes every link.
        /// </summary>
        private readonly GenericUriMapper[] mappers =
        {
            new HereAccountUriMapper(),
            new CollectionsUriMapper(),
            new PlacesUriMapper(),
            new TileExploreUriMapper(),
            new VenueUriMapper(),
            new WalkGuidanceUriMapper(),
            new PlaceDetailsUriMapper(),
            new MapUriMapper()
        };

        /// <summary>
        /// How the app was entered: read from the first link, and again from each protocol link.
        /// </summary>
        public static AppEntrypoint EntryPoint { get; set; }

        /// <summary>
        /// The page the app was started on.
        /// </summary>
        public static Uri StartupUri { get; private set; }

        /// <summary>
        /// True once the app has left its startup page.
        /// </summary>
        public static bool StartupUriHandled { get; set; }

        /// <summary>
        /// True when a protocol link asked for a newer protocol version than the app knows.
        /// </summary>
        public static bool UnsupportedProtocolVersion { get; private set; }

        public static bool UnsupportedProtocolVersionHandled { get; set; }

        public override Uri MapUri(Uri uri)
        {
            bool isLaunch = StartupUri == null || uri.OriginalString.StartsWith("/Protocol", StringComparison.InvariantCultureIgnoreCase);
            if (isLaunch)
            {
                EntryPoint = GetEntryPoint(uri);
            }
            else
            {
                StartupUriHandled = true;
            }

            Uri mapped = MapRouteUri(uri);
            if (isLaunch)
            {
                StartupUri = mapped;
            }

            return mapped;
        }

        /// <summary>
        /// Maps a link to its page without touching the entry point.
        /// </summary>
        public Uri MapRouteUri(Uri uri)
        {
            foreach (var mapper in this.mappers)
            {
                if (mapper is HereAccountUriMapper && mapper.CanHandle(uri))
                {
                    return mapper.MapUri(uri);
                }
            }

            uri = this.protocolResolver.ProcessUri(uri) ?? new Uri(MapUriMapper.MapAccessUri, UriKind.Relative);

            // First use ends on the page of the link it kept; its message is for the map page only.
            if (NavigationMessage.Current is FTUNavigationMessage && !uri.OriginalString.StartsWith("/Main", StringComparison.InvariantCultureIgnoreCase))
            {
                NavigationMessage.Current = null;
            }
            var query = uri.ParseQueryString();
            if (query.ContainsKey("unsupported"))
            {
                UnsupportedProtocolVersion = true;
            }

            foreach (var mapper in this.mappers)
            {
                if (!(mapper is HereAccountUriMapper) && mapper.CanHandle(uri))
                {
                    return mapper.MapUri(uri);
                }
            }

            if (uri.OriginalString.StartsWith("/Search", StringComparison.InvariantCultureIgnoreCase))
            {
                NavigationMessage.Current = CreateSearchMessage(query);
                return new Uri(UIProcess.Search.PageUrl, UriKind.Relative);
            }

            if (uri.OriginalString.StartsWith("/Directions", StringComparison.InvariantCultureIgnoreCase))
            {
                NavigationMessage.Current = CreateDirectionsMessage(query);
                return new Uri(UIProcess.Directions.PageUrl, UriKind.Relative);
            }

            return uri;
        }

        public void SaveTombstone()
        {
            Storage.SetTombstoneKey(EntryPointTombstoneKey, (int)EntryPoint);
            Storage.SetTombstoneKey(StartupUriTombstoneKey, StartupUri != null ? StartupUri.OriginalString : null);
            Storage.SetTombstoneKey(StartupUriHandledTombstoneKey, StartupUriHandled);
        }

        /// <summary>
        /// Brings back what SaveTombstone kept, when the process was ended in between.
        /// </summary>
        public void RestoreTombstone()
        {
            if (!Storage.ContainsKey(EntryPointTombstoneKey))
            {
                return;
            }

            EntryPoint = (AppEntrypoint)Storage.GetTombstoneValue(EntryPointTombstoneKey, (int)AppEntrypoint.Main);
            string startupUri = Storage.GetTombstoneValue<string>(StartupUriTombstoneKey, null);
            StartupUri = startupUri != null ? new Uri(startupUri, UriKind.RelativeOrAbsolute) : StartupUri;
            StartupUriHandled = Storage.GetTombstoneValue(StartupUriHandledTombstoneKey, StartupUriHandled);
        }

        /// <summary>
        /// "/Main" is the start from the app list, "/Protocol" a link of another app, "/Search" a
        /// search handed over by the phone; any other deep link comes from a tile.
        /// </summary>
        private static AppEntrypoint GetEntryPoint(Uri uri)
        {
            string path = uri.OriginalString;
            if (path.StartsWith("/Main", StringComparison.InvariantCultureIgnoreCase))
            {
                return AppEntrypoint.Main;
            }

            if (path.StartsWith("/Protocol", StringComparison.InvariantCultureIgnoreCase))
            {
                return AppEntrypoint.Protocol;
            }

            return path.StartsWith("/Search", StringComparison.InvariantCultureIgnoreCase) ? AppEntrypoint.AppConnect : AppEntrypoint.Tile;
        }

        /// <summary>
        /// "/Search?searchterm&amp;latlon&amp;zoom": the term, searched around the position.
        /// </summary>
        private static SearchNavigationMessage CreateSearchMessage(Dictionary<string, string> query)
        {
            string value;
            double zoom;
            var msg = new SearchNavigationMessage(query.TryGetValue("searchterm", out value) ? value : null);
            if (query.TryGetValue("latlon", out value))
            {
                var center = new GeoCoordinate().ParseFrom(value);
                if (!center.IsUnknown)
                {
                    msg.Center = center;
                    msg.Tracking = false;
                }
            }

            if (query.TryGetValue("zoom", out value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out zoom))
            {
                msg.ZoomLevel = zoom;
            }

            return msg;
        }

        /// <summary>
        /// "/Directions?destination.latlon&amp;origin.latlon&amp;mode&amp;destination.placeId&amp;origin.placeId"
        /// (a route tile says "placeId" and "destination.title").
        /// </summary>
        private static DirectionsNavigationMessage CreateDirectionsMessage(Dictionary<string, string> query)
        {
            string value;
            var end = new SearchResult();
            if (query.TryGetValue("destination.latlon", out value))
            {
                end.Location = new GeoCoordinate().ParseFrom(value);
            }

            if (query.TryGetValue("destination.placeId", out value) || query.TryGetValue("placeId", out value))
            {
                end.Id = value;
            }

            if (query.TryGetValue("destination.title", out value))
            {
                end.Title = value;
            }

            SearchResult start = null;
            if (query.TryGetValue("origin.latlon", out value) | query.ContainsKey("origin.placeId"))
            {
                start = new SearchResult { Location = value != null ? new GeoCoordinate().ParseFrom(value) : null };
                if (query.TryGetValue("origin.placeId", out value))
                {
                    start.Id = value;
                }
            }

            return new DirectionsNavigationMessage(NavigationMessageType.ViewRoute, end, RouteOptions.FromQueryString(query), start);
        }
    }
}
