/*
 * Builds URLs for traffic flow raster tiles. The constructor reads the application id and token
 * from app resources once, and a flag picks one of two hosts. Each online request rotates a
 * numeric subdomain prefix and fills the tile coordinates, zoom, credentials and a fixed profile
 * value into one URL template. Offline, it returns an empty string.
 */
using System;
using System.Globalization;
using Nokia.CALTATO;

namespace Drive.Utils
{
    /// <summary>
    /// Copy&Pasted Nokia.NMAA.UrlProviders.TrafficTileProvider to use chinese server
    /// </summary>
    public class TrafficTileProvider : IRasterTileUrlProvider
    {
        private const string TILE_HOST_INTL = "traffic.maps.api.here.com";
        private const string TILE_HOST_CHINA = "traffic.maps.api.heremaps.cn";

        private readonly string appId;
        private readonly string appToken;
        private readonly string tileHost;

        /// <summary>
        /// Starts at 0, so the first URL uses 1, then 2, 3, 4, and back to 1 because (4 % 4) + 1 =
        /// 1. Offline calls don't advance it.
        /// </summary>
        private int loadBalancerPrefix;

        public TrafficTileProvider(bool useChinaServer)
        {
            appId = FrameworkExtensions.AppResources.Get<string>("MapsSettings.ApplicationId");
            appToken = FrameworkExtensions.AppResources.Get<string>("MapsSettings.AuthToken");

            if (useChinaServer)
            {
                tileHost = TILE_HOST_CHINA;
            }
            else
            {
                tileHost = TILE_HOST_INTL;
            }
        }
    

        public string ProvideTileUrl(uint x, uint y, uint zoomLevel)
        {
            if (!ApplicationContext.Services.AppSettings.Online)
            {
                return String.Empty;
            }

            // load balance between different servers
            this.loadBalancerPrefix = (this.loadBalancerPrefix % 4) + 1;

            // Placeholder {0} is the prefix subdomain, {1} to {3} are zoom, x and y, and {4} is
            // the tile size.
            string urlScheme = "https://{0}." + tileHost + "/maptile/2.1/flowtile/newest/normal.day/{1}/{2}/{3}/{4}/png?token={5}&app_id={6}&tprof={7}";

            // Invariant culture keeps the number formatting independent of the device locale.
            string url = string.Format(
                CultureInfo.InvariantCulture,
                urlScheme,
                this.loadBalancerPrefix,
                zoomLevel,
                x,
                y,
                "256",
                this.appToken,
                this.appId,
                "MdNokWP"
            );
            return url;
        }
    }
}
