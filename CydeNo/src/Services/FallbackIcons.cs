/*
 * Supplies bundled fallback icons from the application's resources in two forms: raw bytes through
 * GetResourceData, and BitmapImage objects through GetFallbackIcon. GetFallbackIcon keeps one
 * weakly referenced image per URI, so repeated requests share an image while it is alive but the
 * garbage collector can still reclaim it. The cache dictionary is shared state guarded by a lock.
 * The byte path is static and uses no cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace CydeNo.Services
{
    /// <summary>
    /// Retrieval service for fallback icon resources
    /// </summary>
    internal class FallbackIcons
    {
        /// <summary>
        /// Relative URIs into the CydeNo assembly resources. They must stay relative, because
        /// GetResourceData rejects absolute URIs.
        /// </summary>
        internal static readonly Uri FallbackMapIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.map.png", UriKind.Relative);

        /// <summary>
        /// Each Favorite field names the fallback_01 file with the same suffix as its plain
        /// counterpart, as the map icon and the favourite map icon show.
        /// </summary>
        internal static readonly Uri FallbackMapFavoriteIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback_01.icon.wp8_maps.map.png", UriKind.Relative);

        internal static readonly Uri FallbackListDarkIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.list_dark.png", UriKind.Relative);

        internal static readonly Uri FallbackListFavoriteDarkIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback_01.icon.wp8_maps.list_dark.png", UriKind.Relative);

        internal static readonly Uri FallbackListLightIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.list_light.png", UriKind.Relative);

        internal static readonly Uri FallbackListFavoriteLightIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback_01.icon.wp8_maps.list_light.png", UriKind.Relative);

        internal static readonly Uri FallbackFilterIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.filter.png", UriKind.Relative);

        internal static readonly Uri FallbackTileSmallIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.live_tile_small.png", UriKind.Relative);

        internal static readonly Uri FallbackTileMediumIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.live_tile_medium.png", UriKind.Relative);

        internal static readonly Uri FallbackTileArSmallIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.live_sight_small.png", UriKind.Relative);

        internal static readonly Uri FallbackTileArMediumIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.live_sight_medium.png", UriKind.Relative);

        internal static readonly Uri FallbackArMapIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.ar_map.png", UriKind.Relative);

        internal static readonly Uri FallbackFavoriteArMapIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback_01.icon.wp8_maps.ar_map.png", UriKind.Relative);

        internal static readonly Uri FallbackArViewIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.ar_search.png", UriKind.Relative);

        internal static readonly Uri FallbackFavoriteArViewIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback_01.icon.wp8_maps.ar_search.png", UriKind.Relative);

        internal static readonly Uri FallbackGuidesExpertLargeIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.guides_expert_large.png", UriKind.Relative);

        internal static readonly Uri FallbackGuidesExpertSmallIconUri = new Uri("/CydeNo;component/Services/Assets/Places/fallback/fallback.icon.wp8_maps.guides_expert_small.png", UriKind.Relative);

        /// <summary>
        /// Weak references keep an entry from holding its image alive. The key stays in the
        /// dictionary after its image is collected, and the entry is refilled on the next request.
        /// </summary>
        private readonly Dictionary<Uri, WeakReference<BitmapImage>> iconsCache = new Dictionary<Uri, WeakReference<BitmapImage>>();

        /// <summary>
        /// Dictionary does not support concurrent writes, so every access to iconsCache runs under
        /// this lock.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Gets the content of a resource.
        /// </summary>
        /// <param name="appResourceUri">the URI of an embedded application resource.</param>
        /// <returns>The resource content as a byte array or null if the resource doesn't exist or if the content is empty.</returns>
        internal static byte[] GetResourceData(Uri appResourceUri)
        {
            if (appResourceUri == null)
            {
                throw new System.ArgumentNullException("appResourceUri");
            }

            // This check runs before the lookup, so an absolute URI fails with an
            // ArgumentException rather than reaching GetResourceStream.
            if (appResourceUri.IsAbsoluteUri)
            {
                throw new ArgumentException("The appResourceUri has to be relative", "appResourceUri");
            }

            byte[] content = null;

            // Null when no resource matches the URI, and that case falls through to a null result.
            var resourceData = Application.GetResourceStream(appResourceUri);
            if (resourceData != null && resourceData.Stream != null)
            {
                using (var streamCopy = new MemoryStream())
                {
                    // The whole resource is copied into memory before the array is taken.
                    resourceData.Stream.CopyTo(streamCopy);
                    var data = streamCopy.ToArray();
                    // A zero-length resource is reported as null, the same as a missing one, so
                    // callers need only a null check.
                    if (data.Length > 0)
                    {
                        content = data;
                    }
                }
            }

            return content;
        }
        
        /// <summary>
        /// Gets a fallback icon for a given uri
        /// </summary>
        /// <param name="iconUri">URL to the icon</param>
        /// <returns></returns>
        internal BitmapImage GetFallbackIcon(Uri iconUri)
        {
            // The lock spans both lookup and insert, so two callers asking for the same new URI
            // cannot both call Add, which would throw on the duplicate key.
            lock (syncRoot)
            {
                if (iconsCache.ContainsKey(iconUri))
                {
                    var weakIcon = iconsCache[iconUri];          
                    BitmapImage fallbackIcon;
                    // The image is recreated only when the garbage collector has already reclaimed
                    // it.
                    if (!weakIcon.TryGetTarget(out fallbackIcon))
                    {
                        fallbackIcon = new BitmapImage(iconUri);
                        // The existing weak reference is retargeted rather than replaced, so the
                        // dictionary entry stays in place.
                        weakIcon.SetTarget(fallbackIcon);
                    }
                    return fallbackIcon;
                }
                else
                {
                    // On a miss the image is created and only a weak reference is stored. The
                    // strong reference returned to the caller is what keeps the image alive.
                    var fallackIcon = new BitmapImage(iconUri);
                    var weakIcon = new WeakReference<BitmapImage>(fallackIcon);
                    iconsCache.Add(iconUri, weakIcon);
                    return fallackIcon;
                }
            }
        }

        /// <summary>
        /// Gets the fallback image data
        /// </summary>
        /// <param name="iconUri">URL to the icon</param>
        /// <returns></returns>
        internal byte[] GetFallbackIconData(Uri iconUri)
        {
            // Reads the resource bytes directly and bypasses iconsCache, so each call produces a
            // new array.
            return GetResourceData(iconUri);
        }

    }

}
