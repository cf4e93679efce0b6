/*
 * Turns a "places" request with action "show" and noun "details" into a relative "/PlaceDetails"
 * page URI. HandleParams renames the incoming keys to place-prefixed ones and splits latlon into
 * separate latitude and longitude values. It passes a non-empty href through SignPlacesHref before
 * storing it.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Windows;
using CydeNo.OneWorld;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper.Protocol
{
    public class V20PlacesDetailsProtocolHandler : IActionNounUriHandler
    {
        private const string LocationKey = "latlon";
        private const string TitleKey = "title";
        private const string IdKey = "id";
        private const string HrefKey = "href";

        public string Scheme
        {
            get
            {
                return "places";
            }
        }

        public string Action
        {
            get
            {
                return "show";
            }
        }

        public string Noun
        {
            get
            {
                return "details";
            }
        }

        public virtual int MinorVersion
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// This is virtual so a derived handler can add or remap parameters. Keys other than
        /// latlon, title, id and href are dropped.
        /// </summary>
        protected virtual Dictionary<string, string> HandleParams(Dictionary<string, string> queryParams)
        {
            var parameters = new Dictionary<string, string>();
            
            if (queryParams.ContainsKey(LocationKey))
            {
                // ParseFrom turns the latlon text into a coordinate. The invariant culture keeps a
                // dot decimal separator, so a latitude of 52.5 is written as "52.5" even on a
                // comma-decimal device.
                GeoCoordinate position = new GeoCoordinate().ParseFrom(queryParams[LocationKey]);

                parameters.Add("placeLat", position.Latitude.ToString(CultureInfo.InvariantCulture));
                parameters.Add("placeLon", position.Longitude.ToString(CultureInfo.InvariantCulture));
            }

            if (queryParams.ContainsKey(TitleKey))
            {
                parameters.Add("placeTitle", queryParams[TitleKey]);
            }

            if (queryParams.ContainsKey(IdKey))
            {
                parameters.Add("placeId", queryParams[IdKey]);
            }

            if (queryParams.ContainsKey(HrefKey))
            {
                var href = queryParams[HrefKey];

                if (!string.IsNullOrEmpty(href))
                {
                    // An href to the places service gets the app credentials added to its query;
                    // any other href is kept as given. A non-absolute href makes the Uri constructor throw.
                    parameters.AddOrUpdate("placeHref", SignPlacesHref(href));
                }
            }

            return parameters;
        }

        public Uri Handle(Dictionary<string, string> queryParams)
        {
            var parameters = HandleParams(queryParams);

            return Helper.FormatQueryString(new Uri("/PlaceDetails", UriKind.Relative), parameters);
        }

        private string SignPlacesHref(string href)
        {
            var uri = new Uri(href, UriKind.Absolute);
            Uri placesServer;
            // The app credentials go only to the places service's own scheme, host and port.
            if (!Uri.TryCreate(Application.Current.Resources.GetServer("PlacesServiceURL"), UriKind.Absolute, out placesServer)
                || Uri.Compare(uri, placesServer, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return href;
            }

            // The href's own query is parsed so the credentials join its existing parameters
            // instead of replacing them.
            var parameters = uri.ParseQueryString();
            
            parameters.AddOrUpdate("app_id", Application.Current.Resources.GetResource<string>("AppID", "0"));
            parameters.AddOrUpdate("app_code", Application.Current.Resources.GetResource<string>("AppToken", "0"));

            // The query is cut from the original string so it can be rebuilt from the merged
            // parameters. For example, path/a?x=1 becomes path/a, and FormatQueryString then
            // appends x together with app_id and app_code.
            var queryIndex = uri.OriginalString.IndexOf('?');
            var baseHref = queryIndex < 0 ? uri.OriginalString : uri.OriginalString.Remove(queryIndex);

            // OriginalString is returned because placeHref is stored as text among the page
            // parameters.
            return Helper.FormatQueryString(new Uri(baseHref, UriKind.Absolute), parameters).OriginalString;
        }
    }
}
