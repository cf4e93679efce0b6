using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Represents a raster tile source provided by the raster tile server.
    /// </summary>
    public class ManagedRasterTileSource
    {
        private readonly Nokia.CALTATO.RasterTileSource tileSource;

        /// <summary>
        /// Only internal code can create this wrapper; the public API never builds a tile source
        /// from managed data.
        /// </summary>
        internal ManagedRasterTileSource(Nokia.CALTATO.RasterTileSource tileSource)
        {
            this.tileSource = tileSource;
        }

        internal Nokia.CALTATO.RasterTileSource TileSource
        {
            get { return this.tileSource; }
        }
    }
}
