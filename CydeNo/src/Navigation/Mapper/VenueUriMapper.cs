/*
 * Sends venue links to the venue page and turns a buildingId query parameter into a venue message.
 * It accepts both its own access path and links that already point at the page itself. Any pending
 * message is kept instead of building a new one.
 */
using System;

namespace CydeNo.Navigation.Mapper
{
    public class VenueUriMapper : GenericUriMapper
    {
        internal const string VenueAccessUri = "/Venue";
        internal const string BuildingIdQueryKey = "buildingId";
        internal static readonly Uri Uri = new Uri("/CydeNo;component/UIProcess/VenuePage.xaml", UriKind.RelativeOrAbsolute);

        internal Uri PageUri
        {
            get { return Uri; }
        }

        protected override string AccessUri
        {
            get { return VenueAccessUri; }
        }

        public override bool CanHandle(Uri uri)
        {
            // Also matches any link whose text contains the page path, so mapping an already
            // mapped link still succeeds.
            return base.CanHandle(uri) || (uri != null && uri.OriginalString.Contains(PageUri.OriginalString));
        }

        public override Uri MapUri(Uri uri)
        {
            if (CanHandle(uri))
            {
                NavigationMessage.Current = NavigationMessage.Current ?? HandleQueryString(uri);
                return (PageUri);
            }
            return uri;
        }

        protected virtual VenueNavigationMessage HandleQueryString(Uri uri)
        {
            VenueNavigationMessage result = null;
            try
            {
                var parameters = Services.Helper.ParseQueryString(uri);

                // Without a buildingId the result stays null, and any exception while parsing also
                // yields null.
                if (parameters.Count > 0 && parameters.ContainsKey(BuildingIdQueryKey))
                {
                    result = new VenueNavigationMessage(null)
                    {
                        BuildingId = parameters[BuildingIdQueryKey]
                    };
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
