/*
 * Turns place search and explore results into icon images for maps, lists, filters, live tiles, AR
 * views and expert guides, and falls back to icons bundled with the app when no icon can be had.
 * Public entry points choose a usage type, theme and badge, then route through the private
 * GetOfflineIconData overloads. Those either ask ImageProvider.Instance for the engine's icon
 * content, fetch the result's internet icon URL, or load the bundled fallback chosen by
 * GetFallbackIconUri. The ImageData results become BitmapImage objects through ToBitmapImage,
 * whose per-ImageData bitmap cache is shared by all callers and guarded by SyncRoot. Filter and
 * guides-expert icons return an empty bitmap at once and fill it in when the data task completes.
 */
namespace CydeNo.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using CydeNo.Extensions;
    using CydeNo.MapCartUtils;
    using CydeNo.OneWorld;
    using CydeNo.OneWorld.ImageService;
    using CydeNo.OneWorld.ImageService.Transforms;
    using CydeNo.Services.Entities.Place;
    using CydeNo.UIComponents;

    /// <summary>
    /// Contains helpful functionality for rendering and manipulating icons that are received from Places Search / Explore services.
    /// </summary>
    internal static partial class PlacesIconHelper
    {
        /// <summary>
        /// Screen-scaled icon sizes, set once in the static constructor from the Original/Xga
        /// constants below.
        /// </summary>
        public static readonly double DefaultIconWidth;
        public static readonly double DefaultIconHeight;
        public static readonly double DefaultStarIconHeight;
        public static readonly double DefaultStarIconWidth;
        public static readonly double DefaultArMapIconWidth;
        public static readonly double DefaultArMapIconHeight;

        public const string ServiceIconAddress = "address";

        public const string ServiceIconPopular = "popular";

        public const string ServiceIconAll = "all";

        public const string ServiceIconOwner = "owner";

        /// <summary>
        /// Icon service uses this to switch maps icon theme.
        /// </summary>
        public const string IconThemeMaps = "wp8_maps";

        /// <summary>
        /// Icon service uses this to switch between between icon cluster types. (iconName-iconGroup)
        /// </summary>
        public const string IconTypeMap = "map";

        /// <summary>
        /// Icon service uses this to switch between between icon cluster types. (iconName-iconGroup)
        /// </summary>
        public const string IconTypeFilter = "filter";
        public const string IconListUsageLight = "list_light";
        public const string IconListUsageDark = "list_dark";
        public const string IconTypeLiveTileMedium = "live_tile_medium";
        public const string IconTypeLiveTileSmall = "live_tile_small";
        public const string IconTypeARLiveTileMedium = "live_sight_medium";
        public const string IconTypeARLiveTileSmall = "live_sight_small";
        public const string IconTypeArMap = "ar_map";
        public const string IconTypeArView = "ar_search";
        public const string IconTypeGuidesExpert = "guides_expert";
        public const string IconTypeGuidesExpertSmall = "guides_expert_small";
        public const string IconTypeGuidesExpertLarge = "guides_expert_large";

        public const string IconSizeSmall = "small";
        public const string IconSizeMedium = "medium";
        public const string IconSizeLarge = "large";

        public const string CategoryIconBadge = "";
        /// <summary>
        /// Besides selecting the badge, this value is compared against a badge to decide whether
        /// the favourite variant of a fallback icon is used.
        /// </summary>
        public const string FavoriteIconBadge = "01";
        public const string PrimeIconBadge = "02";
        public const string LiveSightIconBadge = "05";

        public const string IconImageFormat = "png";

        public const double OriginalIconWidth = 80.0;
        public const double OriginalIconHeight = 115.0;
        public const double OriginalIconShadowHeight = 15.0;

        public const double OriginalStarIconHeight = 54.0;
        public const double OriginalStarIconWidth = 54.0;

        public const double OriginalArViewIconWidth = 77.0;
        public const double OriginalArViewIconHeight = 77.0;

        public const double XgaArMapIconWidth = 66.0;
        public const double XgaArMapIconHeight = 66.0;

        private const uint ArFallbackTimeout = 30000;
        private const uint DefaultTimeout = 10000;
        private const uint TileTimeout = 5000;

        /// <summary>
        /// Anchor as a fraction of the icon: Math.Floor(7.5) is 7, so Y = (115 - 7) / 115 = 108 /
        /// 115, about 0.939, a little above the bottom edge, with X centred at 0.5.
        /// </summary>
        public static readonly Point DefaultIconRenderOrigin = new Point(0.5, (OriginalIconHeight - Math.Floor(7.5)) / OriginalIconHeight);
        /// <summary>
        /// AR icons anchor at the bottom centre.
        /// </summary>
        public static readonly Point DefaultArIconRenderOrigin = new Point(0.5, 1.0);

        /// <summary>
        /// Assigned to ManagedIconInfo.IconGroup by GetSupplierIconData.
        /// </summary>
        private const string IconGroupSuppliers = "suppliers";

        /// <summary>
        /// Maps each ImageData to the BitmapImage built from it, so that repeated ToBitmapImage
        /// calls on the same data share one bitmap; only read and written under SyncRoot.
        /// </summary>
        private static readonly WeakCache<ImageData, BitmapImage> CachedBitmaps = new WeakCache<ImageData, BitmapImage>();

        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Each size is the original size times ScreenHelper.CurrentToWxgaScale, rounded up; for
        /// example, a scale of 1.5 gives a map icon height of ceil(115 * 1.5) = 173, a width of
        /// 120, and AR map sides of 99.
        /// </summary>
        static PlacesIconHelper()
        {
            DefaultIconHeight = Math.Ceiling(OriginalIconHeight * ScreenHelper.CurrentToWxgaScale);
            DefaultIconWidth = Math.Ceiling(OriginalIconWidth * ScreenHelper.CurrentToWxgaScale);

            DefaultStarIconHeight = Math.Ceiling(OriginalStarIconHeight * ScreenHelper.CurrentToWxgaScale);
            DefaultStarIconWidth = Math.Ceiling(OriginalStarIconWidth * ScreenHelper.CurrentToWxgaScale);

            DefaultArMapIconHeight = Math.Ceiling(XgaArMapIconHeight * ScreenHelper.CurrentToWxgaScale);
            DefaultArMapIconWidth = Math.Ceiling(XgaArMapIconWidth * ScreenHelper.CurrentToWxgaScale);
        }

        /// <summary>
        /// True when the app resource PhoneDarkThemeOpacity is exactly 1.0; the unboxing cast
        /// throws if that resource is missing or is not a double.
        /// </summary>
        internal static bool IsDarkTheme
        {
            get
            {
                return ((double)Application.Current.Resources["PhoneDarkThemeOpacity"]).Equals(1.0);
            }
        }

        public static void ClearIconCache()
        {
        }

        public static async Task<BitmapImage> GetMapIcon(CydeNo.Services.Entities.Place.SearchResult sr, ImageTransform imageTransform, bool handleFavoriteState = true)
        {
            // The ImageData is awaited first; ToBitmapImage then returns the cached bitmap for it,
            // or builds a new one.
            CydeNo.OneWorld.ImageData data = await GetMapIconData(sr, imageTransform, handleFavoriteState);
            return data.ToBitmapImage();
        }

        public static async Task<BitmapImage> GetMapIconAsync(CydeNo.Services.Entities.Place.SearchResult sr, bool handleFavoriteState = true)
        {
            // NoTransform requests the icon data without resizing or other changes.
            return await GetMapIcon(sr, new NoTransform(), handleFavoriteState);
        }

        public static async Task<ImageData> GetMapIconData(CydeNo.Services.Entities.Place.SearchResult sr, ImageTransform imageTransform, bool handleFavoriteState = true)
        {
            return await GetOfflineIconData(sr, PlacesIconHelper.IconTypeMap, PlacesIconHelper.IconThemeMaps, imageTransform, handleFavoriteState);
        }

        /// <summary>
        /// Wraps the still-running lookup task in a MemoryImageDataProvider without awaiting it;
        /// the map usage and maps theme match GetMapIconData.
        /// </summary>
        public static IImageDataProvider GetMapIconDataProvider(CydeNo.Services.Entities.Place.SearchResult sr, ImageTransform imageTransform, bool handleFavoriteState = true)
        {
            var data = PlacesIconHelper.GetOfflineIconData(sr, PlacesIconHelper.IconTypeMap, PlacesIconHelper.IconThemeMaps, imageTransform, handleFavoriteState);
            return new MemoryImageDataProvider(data);
        }

        /// <summary>
        /// Same as the map provider, but with the AR map usage type, so fallbacks come from the AR
        /// map icon set.
        /// </summary>
        public static IImageDataProvider GetArMapIconDataProvider(CydeNo.Services.Entities.Place.SearchResult sr, ImageTransform imageTransform, bool handleFavoriteState = true)
        {
            var data = PlacesIconHelper.GetOfflineIconData(sr, PlacesIconHelper.IconTypeArMap, PlacesIconHelper.IconThemeMaps, imageTransform, handleFavoriteState);
            return new MemoryImageDataProvider(data);
        }

        /// <summary>
        /// AR view usage type; its fallback icons differ from the AR map ones.
        /// </summary>
        public static IImageDataProvider GetArViewIconDataProvider(CydeNo.Services.Entities.Place.SearchResult sr, ImageTransform imageTransform, bool handleFavoriteState = true)
        {
            var data = PlacesIconHelper.GetOfflineIconData(sr, PlacesIconHelper.IconTypeArView, PlacesIconHelper.IconThemeMaps, imageTransform, handleFavoriteState);
            return new MemoryImageDataProvider(data);
        }

        /// <summary>
        /// Returns a list-sized icon; the fast path is taken only when the first category's icon
        /// Uid contains "cust:", and otherwise the themed list usage is requested.
        /// </summary>
        public static async Task<BitmapImage> GetListIcon(CydeNo.Services.Entities.Place.SearchResult sr, ImageTransform imageTransform, bool handleFavoriteState = true)
        {
            BitmapImage retVal = null;

            if (sr == null)
            {
                throw new ArgumentNullException("sr");
            }

            if (sr.Categories != null)
            {
                var category = sr.Categories.FirstOrDefault();
                if (category != null && category.Icon != null && category.Icon.Uid != null && category.Icon.Uid.Contains("cust:"))
                {

                    var iconInfo = new PlacesIconInfo(sr.IconBaseUrl);
                    // On this path the favourite flag is copied from sr.IsFavorite whatever
                    // handleFavoriteState says.
                    iconInfo.IsFavorite = sr.IsFavorite;
                    iconInfo.Usage = IconUsage.List;

                    // Fast path: try to load a supplier icon.
                    var data = await PlacesIconHelper.GetPlacesIcon(iconInfo, imageTransform);
                    // ToBitmapImage always returns a bitmap, so after this line retVal is non-null
                    // and the block below runs only when this path was not taken.
                    retVal = data.ToBitmapImage();
                }
            }

            // Slow path: load a normal places API icon.
            if (retVal == null)
            {
                // The list usage follows the phone theme, which also selects the light or dark
                // fallback icon.
                string type = PlacesIconHelper.IsDarkTheme ? PlacesIconHelper.IconListUsageDark : PlacesIconHelper.IconListUsageLight;

                var data = await GetOfflineIconData(sr, type, PlacesIconHelper.IconThemeMaps, imageTransform, handleFavoriteState);
                retVal = data.ToBitmapImage();
            }

            return retVal;
        }

        /// <summary>
        /// The tile helpers return raw image bytes rather than bitmaps; only the AR variants add a
        /// badge.
        /// </summary>
        public static async Task<byte[]> GetMediumTileDataAsync(CydeNo.Services.Entities.Place.ExploreResult er)
        {
            return await GetTileDataAsync(er, IconTypeLiveTileMedium);
        }

        public static async Task<byte[]> GetSmallTileDataAsync(CydeNo.Services.Entities.Place.ExploreResult er)
        {
            return await GetTileDataAsync(er, IconTypeLiveTileSmall);
        }

        public static async Task<byte[]> GetARMediumTileDataAsync(CydeNo.Services.Entities.Place.ExploreResult er)
        {
            return await GetTileDataAsync(er, IconTypeARLiveTileMedium, LiveSightIconBadge);
        }

        public static async Task<byte[]> GetARSmallTileDataAsync(CydeNo.Services.Entities.Place.ExploreResult er)
        {
            return await GetTileDataAsync(er, IconTypeARLiveTileSmall, LiveSightIconBadge);
        }

        /// <summary>
        /// Like GetListIcon, but the supplier icon uses map usage and the normal path always
        /// requests the map icon with the favourite badge, whatever sr.IsFavorite is.
        /// </summary>
        public static async Task<BitmapImage> GetFavoriteIcon(CydeNo.Services.Entities.Place.SearchResult sr, ImageTransform imageTransform)
        {
            BitmapImage retVal = null;

            if (sr.Categories != null)
            {
                var category = sr.Categories.FirstOrDefault();
                if (category != null && category.Icon != null && category.Icon.Uid != null && category.Icon.Uid.Contains("cust:"))
                {
                    var iconInfo = new PlacesIconInfo(sr.IconBaseUrl);
                    iconInfo.IsFavorite = sr.IsFavorite;
                    iconInfo.Usage = IconUsage.Map;

                    // Fast path: try to load a supplier icon.
                    var data = await PlacesIconHelper.GetPlacesIcon(iconInfo, imageTransform);
                    retVal = data.ToBitmapImage();
                }
            }

            // Slow path: load a normal places API icon.
            if (retVal == null)
            {
                // This five-argument overload takes the badge directly, so the favourite fallback
                // is chosen from the badge rather than from sr.IsFavorite.
                var data = await GetOfflineIconData(sr, PlacesIconHelper.IconTypeMap, PlacesIconHelper.IconThemeMaps, PlacesIconHelper.FavoriteIconBadge, imageTransform);
                retVal = data.ToBitmapImage();
            }

            return retVal;
        }

        public static async Task<BitmapImage> GetFavoriteIconAsync(CydeNo.Services.Entities.Place.SearchResult sr)
        {
            return await GetFavoriteIcon(sr, new NoTransform());
        }

        public static BitmapImage GetFilterIconEx(CydeNo.Extensions.ManagedIconInfo iconInfo, ImageTransform imageTransform)
        {
            return PlacesIconHelper.GetFilterIcon(iconInfo, imageTransform);
        }

        public static BitmapImage GetFilterIconEx(Link link, ImageTransform imageTransform)
        {
            // Filter icons come from the link's icon info; a null link throws here.
            return PlacesIconHelper.GetFilterIcon(link.Icon, imageTransform);
        }

        /// <summary>
        /// Returns an empty BitmapImage straight away; its content is set once the lookup task
        /// finishes, so bindings show nothing until then, and on failure the bitmap stays empty.
        /// </summary>
        public static BitmapImage GetFilterIcon(CydeNo.Extensions.ManagedIconInfo iconInfo, ImageTransform imageTransform)
        {
            var retVal = new BitmapImage();
            // The empty size keeps the icon info's own size; the empty badge and the filter usage
            // mean a missing icon falls back to the filter icon, which has no favourite variant.
            var dataTask = GetOfflineIconData(iconInfo, PlacesIconHelper.IconTypeFilter, PlacesIconHelper.IconThemeMaps, string.Empty, PlacesIconHelper.IconImageFormat, string.Empty, imageTransform);
            dataTask.ContinueWith(async task =>
            {
                ImageData newData = await task;
                MediaManipulationHelper.SetImageData(retVal, newData);
            });
            return retVal;
        }

        public static BitmapImage GetGuidesExpertIconEx(CydeNo.Services.Entities.Place.Link link, string size)
        {
            return PlacesIconHelper.GetGuidesExpertIcon(link.Icon, size);
        }

        public static BitmapImage GetGuidesExpertIconEx(CydeNo.Extensions.ManagedIconInfo iconInfo, string size)
        {
            // A null icon info gives a null image rather than an empty bitmap.
            return iconInfo == null ? null : PlacesIconHelper.GetGuidesExpertIcon(iconInfo, size);
        }

        /// <summary>
        /// The size string goes into ManagedIconInfo.Size, while the fallback is chosen from the
        /// icon info's existing usage, not from this size.
        /// </summary>
        public static BitmapImage GetGuidesExpertIcon(CydeNo.Extensions.ManagedIconInfo iconInfo, string size = IconSizeSmall)
        {
            var retVal = new BitmapImage();
            var dataTask = GetSupplierIconData(iconInfo, PlacesIconHelper.IconThemeMaps, PlacesIconHelper.IconImageFormat, size, new NoTransform());

            // Await the data and update the image source on task completion.
            dataTask.ContinueWith(async task =>
            {
                ImageData newData = await task;
                // The handler keeps updating retVal whenever this ImageData later reports new
                // data, and it holds retVal for as long as the ImageData lives.
                newData.DataChanged += (sender, args) => MediaManipulationHelper.SetImageData(retVal, newData);
                MediaManipulationHelper.SetImageData(retVal, newData);
            });

            return retVal;
        }

        /// <summary>
        /// Maps a usage type to a bundled icon URI; the favourite flag matters only for map, list
        /// light/dark, AR map and AR view, and unknown types get the map icon, so ("list_dark",
        /// true) gives FallbackListFavoriteDarkIconUri while ("filter", true) still gives
        /// FallbackFilterIconUri.
        /// </summary>
        public static Uri GetFallbackIconUri(string type, bool isFavourite)
        {
            switch (type)
            {
                case IconTypeMap:
                    return isFavourite ? FallbackIcons.FallbackMapFavoriteIconUri : FallbackIcons.FallbackMapIconUri;
                case IconListUsageLight:
                    return isFavourite ? FallbackIcons.FallbackListFavoriteLightIconUri : FallbackIcons.FallbackListLightIconUri;
                case IconListUsageDark:
                    return isFavourite ? FallbackIcons.FallbackListFavoriteDarkIconUri : FallbackIcons.FallbackListDarkIconUri;
                case IconTypeFilter:
                    return FallbackIcons.FallbackFilterIconUri;
                case IconTypeLiveTileSmall:
                    return FallbackIcons.FallbackTileSmallIconUri;
                case IconTypeLiveTileMedium:
                    return FallbackIcons.FallbackTileMediumIconUri;
                case IconTypeARLiveTileSmall:
                    return FallbackIcons.FallbackTileArSmallIconUri;
                case IconTypeARLiveTileMedium:
                    return FallbackIcons.FallbackTileArMediumIconUri;
                case IconTypeArMap:
                    return isFavourite ? FallbackIcons.FallbackFavoriteArMapIconUri : FallbackIcons.FallbackArMapIconUri;
                case IconTypeArView:
                    return isFavourite ? FallbackIcons.FallbackFavoriteArViewIconUri : FallbackIcons.FallbackArViewIconUri;
                // The plain guides-expert usage has no fallback and yields null, unlike its small
                // and large variants.
                case IconTypeGuidesExpert:
                    return null;
                case IconTypeGuidesExpertSmall:
                    return FallbackIcons.FallbackGuidesExpertSmallIconUri;
                case IconTypeGuidesExpertLarge:
                    return FallbackIcons.FallbackGuidesExpertLargeIconUri;
                default:
                    return FallbackIcons.FallbackMapIconUri;
            }
        }

        /// <summary>
        /// Fetches an internet icon, cached by the URI's original string, and, when the returned
        /// bytes fail ImageData.IsValid, loads the bundled fallback instead.
        /// </summary>
        public static async Task<ImageData> GetInternetImage(Uri uri, Uri fallbackUri, ImageTransform transform)
        {
            var data = await ImageProvider.Instance.RequestImageData(
                uri.OriginalString,
                new InternetFileImageDataProvider(uri),
                transform);

            if (!ImageData.IsValid(data.Data))
            {
                // The fallback is sized to the default marker size instead of with the caller's
                // transform.
                data = await ImageProvider.Instance.RequestAppResourceFile(
                    fallbackUri, new SizeTransform(CydeNo.UIComponents.PlaceMarkerImageData.DefaultMarkerSize));
            }

            return data;
        }

        /// <summary>
        /// Uses the icon's internet URI string as the request key and lets PlacesIconDataProvider
        /// supply the bytes.
        /// </summary>
        public static async Task<ImageData> GetPlacesIcon(IPlacesIconInfo placesIconInfo, ImageTransform transform)
        {
            var data = await ImageProvider.Instance.RequestImageData(
                placesIconInfo.InternetUri.OriginalString,
                new PlacesIconDataProvider(placesIconInfo),
                transform);

            return data;
        }

        /// <summary>
        /// Never returns null: a cached bitmap is returned when present, otherwise a new one is
        /// built, cached and returned.
        /// </summary>
        public static BitmapImage ToBitmapImage(this ImageData imageData)
        {
            // The lock makes the cache lookup and the insert one step, so two callers with the
            // same ImageData cannot build and cache two bitmaps.
            lock (PlacesIconHelper.SyncRoot)
            {
                BitmapImage retVal = PlacesIconHelper.CachedBitmaps.GetValue(imageData);
                if (retVal != null)
                {
                    return retVal;
                }

                retVal = new BitmapImage();
                // Invalid data still gets a bitmap, left empty and cached, so later calls with the
                // same ImageData return that same empty bitmap while it stays in the cache.
                if (ImageData.IsValid(imageData.Data))
                {
                    MediaManipulationHelper.SetImageData(retVal, imageData);
                }

                PlacesIconHelper.CachedBitmaps.Add(imageData, retVal);

                return retVal;
            }
        }

        /// <summary>
        /// Takes the last path segment and keeps the text before its first dot; segments "/", "x/",
        /// "name.v2.png" give "name". A relative URL makes the Uri constructor throw.
        /// </summary>
        internal static string ExtractIdFromUrl(string url)
        {
            var uri = new Uri(url, UriKind.Absolute);
            string id = uri.Segments.Last();

            // Drop the image extension.
            string[] splits = id.Split('.');

            return splits.FirstOrDefault();
        }

        /// <summary>
        /// Takes the second-to-last path segment and strips its slashes; segments "/", "group/",
        /// "name.png" give "group", a single-segment path gives an empty string, and a bare root
        /// path throws because the index is -1.
        /// </summary>
        internal static string ExtractIconIconGroupFromUrl(string url)
        {
            var uri = new Uri(url, UriKind.Absolute);
            string iconGroup = uri.Segments[uri.Segments.Length - 2];
            iconGroup = iconGroup.Replace("/", string.Empty);

            return iconGroup;
        }

        /// <summary>
        /// Only GetFavoriteIcon calls this overload; the badge decides whether the favourite
        /// fallback is used, and a null badge would throw at badge.Equals.
        /// </summary>
        private static async Task<ImageData> GetOfflineIconData(CydeNo.Services.Entities.Place.SearchResult sr, string type, string theme, string badge, ImageTransform imageTransform)
        {
            if (sr == null)
            {
                throw new ArgumentNullException("sr");
            }

            // Gose area search may return empty categories, fall back to default icon in this case
            if (sr.Categories == null || !sr.Categories.Any())
            {
                var fallbackUri = PlacesIconHelper.GetFallbackIconUri(type, badge.Equals(PlacesIconHelper.FavoriteIconBadge));
                return await ImageProvider.Instance.RequestAppResourceFile(fallbackUri, imageTransform);
            }

            // Only the first category's icon is used; when that category or its icon is missing,
            // the fallback at the end is returned.
            var category = sr.Categories.FirstOrDefault();
            if (category != null && category.Icon != null)
            {
                // An empty or null theme defaults to the maps theme.
                string iconTheme = theme;
                if (string.IsNullOrEmpty(iconTheme))
                {
                    iconTheme = PlacesIconHelper.IconThemeMaps;
                }

                return await PlacesIconHelper.GetOfflineIconData(category.Icon, type, iconTheme, badge, PlacesIconHelper.IconImageFormat, string.Empty, imageTransform);
            }

            var fallbackUri2 = PlacesIconHelper.GetFallbackIconUri(type, badge.Equals(PlacesIconHelper.FavoriteIconBadge));
            return await ImageProvider.Instance.RequestAppResourceFile(fallbackUri2, imageTransform);
        }

        /// <summary>
        /// With no categories, the result's own IconUrl is fetched from the internet when present,
        /// with the fallback behind it; otherwise the first category's icon is requested with a
        /// badge chosen from the favourite and prime flags.
        /// </summary>
        private static async Task<ImageData> GetOfflineIconData(CydeNo.Services.Entities.Place.SearchResult sr, string type, string theme, ImageTransform imageTransform, bool handleFavoriteState = true)
        {
            if (sr == null)
            {
                throw new ArgumentNullException("sr");
            }

            // Gose area search may return empty categories, fall back to default icon in this case
            if (sr.Categories == null || !sr.Categories.Any())
            {
                if (string.IsNullOrEmpty(sr.IconUrl))
                {
                    // The favourite flag counts only when handleFavoriteState is true, here and in
                    // every fallback below.
                    bool isFavourite = handleFavoriteState && sr.IsFavorite;
                    var fallbackUri = PlacesIconHelper.GetFallbackIconUri(type, isFavourite);
                    return await ImageProvider.Instance.RequestAppResourceFile(fallbackUri, imageTransform);
                }

                // IconUrl must be absolute, or the Uri constructor throws.
                var iconUri = new Uri(sr.IconUrl, UriKind.Absolute);
                bool favourite = handleFavoriteState && sr.IsFavorite;
                var fallbackUri2 = PlacesIconHelper.GetFallbackIconUri(type, favourite);
                return await PlacesIconHelper.GetInternetImage(iconUri, fallbackUri2, imageTransform);
            }

            var category = sr.Categories.FirstOrDefault();
            if (category != null && category.Icon != null)
            {
                string usageType = type;
                string iconTheme = theme;
                string badge = PlacesIconHelper.CategoryIconBadge;
                if (string.IsNullOrEmpty(iconTheme))
                {
                    iconTheme = PlacesIconHelper.IconThemeMaps;
                }

                // Favourite outranks prime: with handleFavoriteState false, IsFavorite true and
                // IsPrimePlace true, the prime badge is chosen; with neither flag the category
                // badge is kept.
                if (handleFavoriteState && sr.IsFavorite)
                {
                    badge = PlacesIconHelper.FavoriteIconBadge;
                }
                else if (sr.IsPrimePlace)
                {
                    badge = PlacesIconHelper.PrimeIconBadge;
                }

                return await PlacesIconHelper.GetOfflineIconData(category.Icon, usageType, iconTheme, badge, PlacesIconHelper.IconImageFormat, string.Empty, imageTransform);
            }

            var fallbackUri3 = PlacesIconHelper.GetFallbackIconUri(type, handleFavoriteState && sr.IsFavorite);
            return await ImageProvider.Instance.RequestAppResourceFile(fallbackUri3, imageTransform);
        }

        /// <summary>
        /// Asks the engine for the icon in the given usage, theme, badge, format and size (an empty
        /// size keeps the icon's own); the bundled fallback for the usage when the engine has none.
        /// </summary>
        private static async Task<ImageData> GetOfflineIconData(CydeNo.Extensions.ManagedIconInfo iconInfo, string type, string theme, string badge, string format, string size, ImageTransform imageTransform)
        {
            // The passed ManagedIconInfo is changed in place, so callers sharing it see the new
            // usage, theme, badge and format; these are set before IsContentAvailable and
            // StoreState are read.
            iconInfo.Usage = type;
            iconInfo.Theme = theme;
            iconInfo.Badge = badge;
            iconInfo.Format = format;
            if (!string.IsNullOrEmpty(size))
            {
                iconInfo.Size = size;
            }

            if (!iconInfo.IsContentAvailable)
            {
                // A missing icon gives the usage's bundled fallback, using the favourite variant
                // only when the badge is the favourite badge.
                return await ImageProvider.Instance.RequestAppResourceFile(PlacesIconHelper.GetFallbackIconUri(type, badge == PlacesIconHelper.FavoriteIconBadge), imageTransform);
            }

            // The key comes from iconInfo.StoreState() and the bytes from iconInfo.GetContent(),
            // both read after the properties above were set.
            return await ImageProvider.Instance.RequestImageData(iconInfo.StoreState(), new MemoryImageDataProvider(iconInfo.GetContent()), imageTransform);
        }

        /// <summary>
        /// A supplier's icon: the icon of the suppliers group, with no badge.
        /// </summary>
        private static Task<ImageData> GetSupplierIconData(CydeNo.Extensions.ManagedIconInfo iconInfo, string theme, string format, string size, ImageTransform imageTransform)
        {
            // The usage is passed back unchanged as the type, so only the icon group, theme,
            // format and size differ from the info's current state.
            iconInfo.IconGroup = IconGroupSuppliers;
            return GetOfflineIconData(iconInfo, iconInfo.Usage, theme, string.Empty, format, size, imageTransform);
        }

        private static async Task<byte[]> GetTileDataAsync(CydeNo.Services.Entities.Place.ExploreResult er, string type, string badge = null)
        {
            // A null badge becomes an empty string before the request; the tile is not
            // transformed, and the raw bytes of the result, possibly a bundled fallback, are
            // returned.
            var data = await GetOfflineIconData(er.Icon, type, PlacesIconHelper.IconThemeMaps, badge ?? string.Empty, IconImageFormat, string.Empty, new NoTransform());
            return data.Data;
        }

        private static bool IsTileType(string type)
        {
            // True only for the four live tile usage types, normal and AR, small and medium.
            return type == IconTypeLiveTileMedium || type == IconTypeLiveTileSmall || type == IconTypeARLiveTileSmall || type == IconTypeARLiveTileMedium;
        }
    }
}
