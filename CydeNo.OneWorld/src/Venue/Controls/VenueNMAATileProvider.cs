/*
 * Builds raster tile URLs for one floor from ServiceHelper.TileUriTemplate, asking the venue layer
 * whether each tile exists. Any tile the layer does not cover gets an empty string.
 */
using System;
using System.Globalization;
using CydeNo.OneWorld.Venue.Helpers;
using Nokia.CALTATO;

namespace CydeNo.OneWorld.Venue.Controls
{
    internal class VenueNMAATileProvider : IRasterTileUrlProvider
    {
        /// <summary>
        /// The layer is held weakly so the provider does not keep it alive; once the layer is
        /// collected, every request yields an empty string.
        /// </summary>
        private readonly WeakReference<VenueCoreLayer> venueLayerWeakRef;

        public VenueNMAATileProvider(int floorLevel, VenueCoreLayer layer)
        {
            FloorLevel = floorLevel;
            VenuesUri = ServiceHelper.TileUriTemplate;
            venueLayerWeakRef = new WeakReference<VenueCoreLayer>(layer);
        }

        public string VenuesUri { get; private set; }
        public int FloorLevel { get; private set; }

        public string ProvideTileUrl(uint x, uint y, uint zoomLevel)
        {
            VenueCoreLayer venueLayer;
            if (venueLayerWeakRef == null || !venueLayerWeakRef.TryGetTarget(out venueLayer))
            {
                return string.Empty;
            }

            var quadkey = TilesHelper.TileXYToQuadKey((int)zoomLevel, (int)x, (int)y);
            int flr = FloorLevel;

            var url = string.Empty;

            // Below zoom 14 the layer is not asked. The template receives the floor as {0}, the
            // first four quadkey characters as {1} to {4} and the whole quadkey as {5}.
            if (zoomLevel >= 14 && venueLayer.IsQuadKeyAvailable(quadkey, (int)zoomLevel))
            {
                url = string.Format(CultureInfo.InvariantCulture, VenuesUri, flr, quadkey[0], quadkey[1], quadkey[2], quadkey[3], quadkey);
            }

            return url;
        }
    }
}
