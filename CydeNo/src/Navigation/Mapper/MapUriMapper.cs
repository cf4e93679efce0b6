using System;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper
{
    /// <summary>
    /// Maps "/Main" and "/Map" links to the map page; a "/Map" link's query (boundingbox, latlon,
    /// zoom, placeTitle, showPin, unsupported) becomes the map page's message.
    /// </summary>
    public class MapUriMapper : GenericUriMapper
    {
        internal const string MapAccessUri = "/Map";
        public static readonly Uri Uri = new Uri("/CydeNo;component/UIProcess/Main.xaml", UriKind.Relative);

        protected override string AccessUri
        {
            get { return MapAccessUri; }
        }

        public override bool CanHandle(Uri uri)
        {
            // "/Main" starts with "/Ma" but not with "/Map", so it is checked on its own.
            return base.CanHandle(uri) || (uri != null && uri.OriginalString.StartsWith("/Main", StringComparison.InvariantCultureIgnoreCase));
        }

        public override Uri MapUri(Uri uri)
        {
            if (!CanHandle(uri))
            {
                return uri;
            }

            var query = uri.ParseQueryString();
            if (query.Count > 0)
            {
                NavigationMessage.Current = HandleQueryString(query);
            }

            return Uri;
        }

        /// <summary>
        /// A box ("north,west,south,east") frames the map; otherwise "latlon" centres it. Either
        /// turns tracking off.
        /// </summary>
        private static DefaultMapNavigationMessage HandleQueryString(System.Collections.Generic.Dictionary<string, string> query)
        {
            var msg = new DefaultMapNavigationMessage();
            string value;
            double zoom;
            bool flag;

            if (query.TryGetValue("boundingbox", out value))
            {
                var edges = value.Split(',').Select(v => { double d; return double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : double.NaN; }).ToArray();
                if (edges.Length == 4 && !edges.Any(double.IsNaN))
                {
                    msg.BoundingBox = Helper.CreateBoundingRectangle(edges[0], edges[1], edges[2], edges[3]);
                    msg.Center = new GeoCoordinate((edges[0] + edges[2]) / 2, (edges[1] + edges[3]) / 2);
                    msg.Tracking = false;
                }
            }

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

            if (query.TryGetValue("placeTitle", out value))
            {
                msg.PlaceTitle = value;
            }

            msg.ShowPin = query.TryGetValue("showPin", out value) && bool.TryParse(value, out flag) && flag;
            msg.UnsupportedVersion = query.TryGetValue("unsupported", out value) && bool.TryParse(value, out flag) && flag;
            return msg;
        }
    }
}
