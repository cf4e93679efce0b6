/*
 * Wraps a Nokia.CALTATO MapProvider for managed callers, and each member forwards to it.
 * Coordinates are converted through ToDeviceGeoCoordinate and ToNmaaGeoCoordinate, and enums and
 * numbers are converted by casts. Raster tile sources and map layers are handed over by unwrapping
 * their managed wrappers. An image comes back in one of two ways: RequestImage starts rendering
 * and the ImageReady event delivers the result later, or RequestImageSync blocks up to a time
 * limit and returns it directly.
 */
using System;
using Nokia.CALTATO;
using Windows.Foundation;
using System.Device.Location;
using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    public class ManagedCoreMapProvider
    {
        /// <summary>
        /// Set once in a constructor and read by every member; Provider exposes it to the rest of
        /// the assembly.
        /// </summary>
        private readonly MapProvider mapProvider;
        public ManagedCoreMapProvider()
        {
            mapProvider = new MapProvider();
            mapProvider.ImageReadyEvent += OnImageReadyEvent;
        }

        internal ManagedCoreMapProvider(MapProvider mapProvider)
        {
            this.mapProvider = mapProvider;
        }

        /// <summary>
        /// Starts with an empty handler, so OnImageReadyEvent can raise it without a null check
        /// even when nobody has subscribed.
        /// </summary>
        public event EventHandler<ManagedViewImageProviderEventArgs> ImageReady = (sender, e) => {};

        public GeoCoordinate Center 
        {
            get { return mapProvider.Center.ToDeviceGeoCoordinate(); }
            set { mapProvider.Center = value.ToNmaaGeoCoordinate(); }
        }

        public ManagedViewType ViewType 
        {
            get { return (ManagedViewType)mapProvider.ViewType; }
            set { mapProvider.ViewType = (ViewType)value; }
        }

        public double ZoomLevel 
        {
            get { return mapProvider.ZoomLevel; }
            // The cast to float can drop precision from the double passed in.
            set { mapProvider.ZoomLevel = (float)value; }
         }

        internal MapProvider Provider
        {
            get { return mapProvider; }
        }

        public void AddRasterTileSource(ManagedRasterTileSource source)
        {
            mapProvider.AddRasterTileSource(source.TileSource);
        }
        public void AddMapObject(ManagedMapLayer mapLayer)
        {
            mapProvider.AddMapObject(mapLayer.Layer);
        }
        public void RemoveRasterTileSource(ManagedRasterTileSource source)
        {
            mapProvider.RemoveRasterTileSource(source.TileSource);
        }

        /// <summary>
        /// Returns without the image, which arrives later through ImageReady. The int timeout is
        /// cast to uint, so in the default unchecked context a negative value such as -1 becomes
        /// 4294967295.
        /// </summary>
        public void RequestImage(Size size, int timeout, ManagedRenderMode mode)
        {
            RenderMode nmaaMode = (RenderMode)mode;
            mapProvider.RequestImage(size, (uint)timeout, nmaaMode);
        }

        /// <summary>
        /// Blocks for at most maxBlockingTime. isComplete reports whether the image finished, and
        /// the returned ManagedIcon wraps whatever the provider handed back.
        /// </summary>
        public ManagedIcon RequestImageSync(Size size, int maxBlockingTime, out Boolean isComplete, ManagedRenderMode mode)
        {
            RenderMode nmaaMode = (RenderMode)mode;
            var result = mapProvider.RequestImageSync(size, (uint)maxBlockingTime, out isComplete, nmaaMode);
            return new ManagedIcon(result);
        }

        /// <summary>
        /// Relays the provider's event with this wrapper as sender and the raw arguments wrapped in
        /// managed event data.
        /// </summary>
        protected void OnImageReadyEvent(object sender, IViewImageProviderArgs e)
        {
            ImageReady(this, new ManagedViewImageProviderEventArgs(e));
        }

    }
}
