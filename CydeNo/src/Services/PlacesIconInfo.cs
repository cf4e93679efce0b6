/*
 * Describes a place category icon. The constructor splits an icon URL into a base directory, a
 * category id and an icon group, and InternetUri rebuilds a download link from these plus the
 * favorite, prime and usage settings. BuildIconInfo passes the same parts to the places API's icon
 * factory, and FallbackUri picks a bundled image by usage and favorite flag.
 */
using System;
using System.Text;
using CydeNo.Extensions;

namespace CydeNo.Services
{
    internal class PlacesIconInfo: IPlacesIconInfo
    {
        public PlacesIconInfo(string url)
        {
            // The url must be absolute, or new Uri throws.
            var uri = new Uri(url);
            var result = new StringBuilder();
            result.AppendFormat("{0}://{1}", uri.Scheme, uri.Host);
            for (var i = 0; i < uri.Segments.Length - 1; i++)
            {
                result.Append(uri.Segments[i]);
            }

            BaseUrl = result.ToString();
            CategoryId = PlacesIconHelper.ExtractIdFromUrl(url);
            IconGroup = PlacesIconHelper.ExtractIconIconGroupFromUrl(url);
        }

        public virtual Uri FallbackUri
        {
            get
            {
                var usage = this.GetRawUsage();
                return PlacesIconHelper.GetFallbackIconUri(usage, this.IsFavorite);
            }
        }

        public virtual Uri InternetUri
        {
            get
            {
                var result = new StringBuilder();
                result.Append(BaseUrl);
                result.Append(CategoryId);
                var badge = this.GetFormattedBadge();
                result.Append(badge);
                result.Append(".icon");
                // Supplier icons end at .icon, with no theme, usage or format suffix.
                if (this.IconGroup != "suppliers")
                {
                    result.AppendFormat(".{0}.", "wp8_maps");
                    var usage = this.GetRawUsage();
                    result.Append(usage);
                    result.AppendFormat(".{0}", "png");
                }
                var internetUrl = result.ToString();
                return new Uri(internetUrl);
            }
        }

        public string BaseUrl { get; protected set; }

        public bool IsFavorite { get; set; }

        public bool IsPrimePlace { get; set; }

        public string CategoryId { get; private set; }

        public IconUsage Usage { get; set; }

        public string IconGroup { get; set; }


        public virtual ManagedIconInfo BuildIconInfo()
        {
            // Reads PlaceService.Current, so the place service must be set up before this is
            // called.
            var result = PlaceService.Current.PlacesApi.Icons.CreateCustomIconInfo(CategoryId, this.InternetUri.OriginalString);
            result.Badge = this.GetRawBadge();
            result.Theme = "wp8_maps";
            result.Format = "png";
            result.Usage = this.GetRawUsage();
            result.IconGroup = this.IconGroup;
            return result;
        }

        /// <summary>
        /// Map and any unlisted usage give map; List gives list_dark or list_light, following the
        /// current theme.
        /// </summary>
        protected string GetRawUsage()
        {
            switch (this.Usage)
            {
                case IconUsage.Map:
                    return "map";
                case IconUsage.List:
                    return PlacesIconHelper.IsDarkTheme ? "list_dark" : "list_light";
            }

            return "map";
        }

        /// <summary>
        /// Favorite outranks prime place, so a place marked both gets 01; a place marked neither
        /// gets an empty badge.
        /// </summary>
        protected virtual string GetRawBadge()
        {
            var badge = string.Empty;
            if (this.IsFavorite)
            {
                badge = "01";
            }
            else if (this.IsPrimePlace)
            {
                badge = "02";
            }

            return badge;
        }

        /// <summary>
        /// Prefixes an underscore only to a non-empty badge, so 02 becomes _02 and an empty badge
        /// adds nothing to the link.
        /// </summary>
        protected string GetFormattedBadge()
        {
            var badge = this.GetRawBadge();
            if (!string.IsNullOrEmpty(badge))
            {
                badge = string.Format("_{0}", badge);
            }

            return badge;
        }
    }
}
