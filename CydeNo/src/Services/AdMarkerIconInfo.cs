/*
 * Builds icon metadata for ad markers on the map, reusing the base URL and category id parsed by
 * PlacesIconInfo. Unlike the base class, it always uses the map usage and the wp8_maps theme, even
 * for the suppliers group. It also always adds a badge: 07 for favorites, 08 for prime places and
 * 06 otherwise.
 */
using System;
using System.Text;
using CydeNo.Extensions;

namespace CydeNo.Services
{
    /// <summary>
    /// Icon metadata for the Ad icon
    /// </summary>
    internal class AdMarkerIconInfo : PlacesIconInfo
    {
        private const string RegularBadgeId = "06";
        private const string FavoriteBadgeId = "07";
        private const string PrimePlaceBadgeId = "08";

        public AdMarkerIconInfo(string url) : base(url)
        {
        }

        public override Uri InternetUri
        {
            // For category 123 marked as favorite, the link is BaseUrl followed by
            // 123_07.icon.wp8_maps.map.png.
            get
            {
                var result = new StringBuilder();
                result.Append(BaseUrl);
                result.Append(CategoryId);
                var badge = GetFormattedBadge();
                result.Append(badge);
                result.Append(".icon");
                result.AppendFormat(".{0}.", "wp8_maps");
                result.Append("map");
                result.AppendFormat(".{0}", "png");
                var internetUrl = result.ToString();
                return new Uri(internetUrl);
            }
        }

        public override Uri FallbackUri
        {
            get
            {
                // Only the favorite flag picks the bundled fallback image; prime places use the
                // regular ad image.
                Uri result = IsFavorite
                    ? new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.map_ad_favorite.png", UriKind.Relative)
                    : new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.map_ad.png", UriKind.Relative);

                return result;
            }
        }

        /// <summary>
        /// Matches the base version except that Usage is fixed to map instead of following the
        /// Usage property.
        /// </summary>
        public override ManagedIconInfo BuildIconInfo()
        {
            var result = PlaceService.Current.PlacesApi.Icons.CreateCustomIconInfo(CategoryId, InternetUri.OriginalString);
            result.Badge = GetRawBadge();
            result.Theme = "wp8_maps";
            result.Format = "png";
            result.Usage = "map";
            result.IconGroup = IconGroup;
            return result;
        }

        protected override string GetRawBadge()
        {
            string badge;
            if (IsFavorite)
            {
                badge = FavoriteBadgeId;
            }
            else if (IsPrimePlace)
            {
                badge = PrimePlaceBadgeId;
            }
            else
            {
                badge = RegularBadgeId;
            }
            return badge;
        }

    }
}
