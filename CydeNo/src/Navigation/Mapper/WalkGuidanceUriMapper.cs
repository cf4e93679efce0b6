/*
 * Maps walk guidance links to the walk guidance page, keeping the query on the page link. The
 * destination message is built from destination.latlon and an optional destination.title.
 */
using System;
using System.Device.Location;
using CydeNo.Services.Entities.Place;
using CydeNo.Services;

namespace CydeNo.Navigation.Mapper
{
    public class WalkGuidanceUriMapper : GenericUriMapper
    {
        internal const string WalkGuidanceAccessUri = "/WalkGuidance";
        internal const string TitleQueryKey = "destination.title";
        internal static readonly Uri Uri = new Uri("/CydeNo;component/UIProcess/WalkGuidancePage.xaml", UriKind.RelativeOrAbsolute);

        internal Uri PageUri
        {
            get { return Uri; }
        }
        protected override string AccessUri
        {
            get { return WalkGuidanceAccessUri; }
        }

        public static WalkGuidanceNavigationMessage HandleQueryString(Uri uri)
        {
            WalkGuidanceNavigationMessage result = null;

            if (uri != null)
            {
                var parameters = Helper.ParseQueryString(uri);
                // The latitude and longitude parameter is required; without it no message is built
                // and null is returned.
                if (parameters.Count > 0 && parameters.ContainsKey("destination.latlon"))
                {
                    result = new WalkGuidanceNavigationMessage(new SearchResult
                    {
                        Location = new GeoCoordinate().ParseFrom(parameters["destination.latlon"])
                    });
                    if (parameters.ContainsKey(TitleQueryKey))
                    {
                        result.Destination.Title = parameters[TitleQueryKey];
                    }
                }
            }

            return result;
        }

        public override Uri MapUri(Uri uri)
        {
            if (CanHandle(uri))
            {
                // Unlike the other mappers, this always replaces the current message, setting it
                // to null when the link has no destination.
                NavigationMessage.Current = HandleQueryString(uri);
                // The parameters are parsed again and appended to the page link, so the page still
                // sees the raw query.
                return (Helper.FormatQueryString(PageUri, Helper.ParseQueryString(uri)));
            }

            return uri;
        }
    }
}
