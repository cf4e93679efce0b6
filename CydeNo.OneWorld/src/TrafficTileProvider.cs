/*
 * Builds the URL for each traffic flow map tile requested by x, y and zoom level. The app ID,
 * token and tile host are read once per instance when it is constructed. The zoom range and cache
 * timeout are static, so every instance shares them; the static constructor seeds them from the
 * default constants. Each ProvideTileUrl call also moves a per-instance counter that picks one of
 * four numbered subdomains.
 */
namespace CydeNo.OneWorld
{
    using System;
    using System.Globalization;
    using System.Windows;
    using Nokia.CALTATO;
    using Nokia.OneWorld.Extensions;
    using global::OneWorld.Lib.PalApi.Common;

    internal class TrafficTileProvider : IRasterTileUrlProvider
    {
        #region Constants

        public const uint DefaultTrafficMinZoomlevel = 7;

        public const uint DefaultTrafficMaxZoomlevel = 20;

        public const uint DefaultCacheTimeout = 300;

        private const string TrafficTileHostKey = "CydeNo.OneWorld.TrafficTileHost";

        #endregion

        #region Fields

        private readonly string appId;
        private readonly string appToken;
        private readonly string tileHost;

        /// <summary>
        /// Holds the subdomain number used by the last ProvideTileUrl call on this instance. It is
        /// 0 only before the first call.
        /// </summary>
        private int loadBalancerPrefix;

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Runs once, before first use of the type. A value later assigned through the static
        /// setters replaces the default for all instances.
        /// </summary>
        static TrafficTileProvider()
        {
            TrafficMinZoomlevel = DefaultTrafficMinZoomlevel;
            TrafficMaxZoomlevel = DefaultTrafficMaxZoomlevel;
            CacheTimeout = DefaultCacheTimeout;
        }

        public TrafficTileProvider()
        {
            // Falls back to "0" when the resource is absent.
            appId = Application.Current.Resources.GetResource<string>("AppID", "0");
            appToken = Application.Current.Resources.GetResource<string>("AppToken", "0");
            tileHost = "traffic.maps.api.here.com";
            if (ChinaConfiguration.IsChinaVariant)
            {
                tileHost = "traffic.maps.api.heremaps.cn";
            }

            // A host given in application resources overrides both the default and the China host.
            if (Application.Current.Resources.Contains(TrafficTileHostKey))
            {
                tileHost = Application.Current.Resources[TrafficTileHostKey].ToString();
            }
        }

        #endregion

        #region Public Properties

        public static uint TrafficMinZoomlevel { get; set; }

        public static uint TrafficMaxZoomlevel { get; set; }

        public static uint CacheTimeout { get; set; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The tile numbers and zoom level go into the URL unchanged. For example, x=10, y=20, zoom
        /// 12 on the first call gives subdomain 1 and the path 12/10/20/256.
        /// </summary>
        public string ProvideTileUrl(uint x, uint y, uint zoomLevel)
        {
            // Cycles 1, 2, 3, 4, 1, … starting at 1. This spreads successive tiles across four
            // numbered subdomains.
            loadBalancerPrefix = (loadBalancerPrefix % 4) + 1;

            // Invariant culture keeps the numbers free of locale formatting. {4} is the tile size,
            // 256.
            string tileUrlFormat =
                String.Format(
                CultureInfo.InvariantCulture,
                "http://{0}." + tileHost + "/maptile/2.1/flowtile/newest/normal.day/{1}/{2}/{3}/{4}/png?token={5}&app_id={6}&tprof={7}",
                loadBalancerPrefix,
                zoomLevel,
                x,
                y,
                "256",
                appToken,
                appId,
                "MdNokWP");

            return tileUrlFormat;
        }

        #endregion
    }
}
