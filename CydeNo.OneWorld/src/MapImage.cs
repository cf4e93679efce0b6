using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Maps.Controls;
using Nokia.CALTATO;
using NMAA = Nokia.CALTATO;
using CydeNo.OneWorld.Venue;
using CydeNo.OneWorld.Venue.ViewModels;
using CydeNo.OneWorld.Venue.Controls;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CydeNo.OneWorld
{

    /// <summary>
    /// MapImage offers interfaces for creating a map image with a given zoom level/location combination. The control supports setting of a location within a LocationRectangle
    /// </summary>
    public class MapImage : IDisposable
    {
        /// <summary>
        /// Timeout value for map image request.
        /// </summary>
        private const int Timeout = 100;

        /// <summary>
        /// Timeout value for asynchronous map image request.
        /// </summary>
        private const int AsyncTimeout = 3000;

        /// <summary>
        /// how many times should the map provider image request be repeated until notifying the user that map image creation failed.
        /// </summary>
        private const int DefaultAttempts = 2;

        /// <summary>
        /// Map Provider instance used to create a map image for a specific location and zoom level.
        /// </summary>
        private MapProvider mapProvider;

        /// <summary>
        /// The delegate for the image creation event which handles sent sender and MapImageEventArgs result data.
        /// </summary>
        private EventHandler<MapImageEventArgs> resultReturned = new EventHandler<MapImageEventArgs>((sender, args) => { return; });

        /// <summary>
        /// Event handler that is called once a map image was created.
        /// </summary>
        public event EventHandler<MapImageEventArgs> ResultReturned
        {
            // The backing field starts with an empty handler that no subscriber holds, so removing
            // every subscriber still leaves a callable delegate.
            add { this.resultReturned += value; }
            remove { this.resultReturned -= value; }
        }

        /// <summary>
        /// Leverages MapProvider to create a MapImage for given parameters.
        /// </summary>
        /// <param name="imageSize">Size of the image to be created. If this parameter is empty, no request will be issued and handler will return a default image.</param>
        /// <param name="center">GeoCoordinate of centroid. If coordinate is null or unknown, a default image is returned in the response handler.</param>
        /// <param name="zoom">Zoom level to create image for. If zoom is out of bounds of the acceptable operating zoom range, default image is returned in the response handler.</param>
        public void CreateImage(System.Windows.Size imageSize, GeoCoordinate center, double zoom)
        {
            // Defaults to ThemeType.Map and a zero center offset.
            CreateImage(imageSize, center, zoom, ThemeType.Map);
        }

        /// <summary>
        /// Leverages MapProvider to create a MapImage for given parameters.
        /// </summary>
        /// <param name="imageSize">Size of the image to be created. If this parameter is empty, no request will be issued and handler will return a default image.</param>
        /// <param name="center">GeoCoordinate of centroid. If coordinate is null or unknown, a default image is returned in the response handler.</param>
        /// <param name="zoom">Zoom level to create image for. If zoom is out of bounds of the acceptable operating zoom range, default image is returned in the response handler.</param>
        /// <param name="theme">ThemeType.Map - Creates image with a regular map style.<br/>ThemeType.NightMode - Creates image with a night mode style.</param>
        public void CreateImage(System.Windows.Size imageSize, GeoCoordinate center, double zoom, ThemeType theme)
        {
            CreateImage(imageSize, center, zoom, theme, new System.Windows.Point(0.0, 0.0));
        }

        /// <summary>
        /// Leverages MapProvider to create a MapImage for given parameters.
        /// </summary>
        /// <param name="imageSize">Size of the image to be created. If this parameter is empty, no request will be issued and handler will return a default image.</param>
        /// <param name="center">GeoCoordinate of centroid. If coordinate is null or unknown, a default image is returned in the response handler.</param>
        /// <param name="zoom">Zoom level to create image for. If zoom is out of bounds of the acceptable operating zoom range, default image is returned in the response handler.</param>
        /// <param name="centerOffset">Defines the offset of the center in relation to the image if you don't want the coordinate in the center.</param>
        /// <param name="theme">ThemeType.Map - Creates image with a regular map style.<br/>
        /// ThemeType.NightMode - Creates image with a night mode style.<br/>
        /// ThemeType.VenueMapsSatellite - Creates image with a satellite theme. For venue maps only.<br/>
        /// ThemeType.VenueMapsIndoor - Creates image with an indoor theme. For venue maps only.</param>
        public void CreateImage(System.Windows.Size imageSize, GeoCoordinate center, double zoom, ThemeType theme, Point centerOffset)
        {
            // Only Size.Empty is rejected here. A 0 by 0 size still goes on to the map provider.
            if (imageSize == System.Windows.Size.Empty)
            {
                this.RaiseFallbackResultReturned(imageSize);
                return;
            }

            // Both bounds are inclusive, so a zoom equal to Map.MinimumZoom or Map.MaximumZoom is
            // rendered.
            if (zoom > Map.MaximumZoom || zoom < Map.MinimumZoom)
            {
                this.RaiseFallbackResultReturned(imageSize);
                return;
            }

            // Each early return raises ResultReturned with the placeholder instead of throwing.
            if (center == null || center == GeoCoordinate.Unknown)
            {
                this.RaiseFallbackResultReturned(imageSize);
                return;
            }

            // The center is shifted by centerOffset at this zoom before rendering. Starting at
            // attempt 0 with DefaultAttempts of 2 gives up to two synchronous tries of Timeout ms,
            // then one asynchronous try of AsyncTimeout ms.
            RecursiveCreateMap(MapMathHelper.GetAdjustedCoordinate(center, centerOffset, zoom), imageSize, theme, zoom, null, null, DefaultAttempts, 0);
        }

        /// <summary>
        /// Leverages MapProvider to create a MapImage for given parameters.
        /// </summary>
        /// <param name="imageSize">Size of the image to be created. If this parameter is empty, no request will be issued and handler will return a default image.</param>
        /// <param name="locationRectangle">The working reactangle used to center the coordinate and calculate the zoom level with. If null then the default image will be returned to the ResultReturned eventhandler.</param>
        public void CreateImage(System.Windows.Size imageSize, LocationRectangle locationRectangle)
        {
            CreateImage(imageSize, locationRectangle, ThemeType.Map);
        }

        /// <summary>
        /// Leverages MapProvider to create a MapImage for given parameters.
        /// </summary>
        /// <param name="imageSize">Size of the image to be created. If this parameter is empty, no request will be issued and handler will return a default image.</param>
        /// <param name="locationRectangle">The working reactangle used to center the coordinate and calculate the zoom level with. If null then the default image will be returned to the ResultReturned eventhandler.</param>
        /// <param name="theme">ThemeType.Map - Creates image with a regular map style.<br/>
        /// ThemeType.NightMode - Creates image with a night mode style.<br/>
        /// ThemeType.VenueMapsSatellite - Creates image with a satellite theme. For venue maps only.<br/>
        /// ThemeType.VenueMapsIndoor - Creates image with an indoor theme. For venue maps only.</param>
        public void CreateImage(System.Windows.Size imageSize, LocationRectangle locationRectangle, ThemeType theme)
        {
            CreateImage(imageSize, locationRectangle, theme, new System.Windows.Point(0.0, 0.0));
        }

        /// <summary>
        /// Leverages MapProvider to create a MapImage for given parameters.
        /// </summary>
        /// <param name="imageSize">Size of the image to be created. If this parameter is empty, no request will be issued and handler will return a default image.</param>
        /// <param name="locationRectangle">The working reactangle used to center the coordinate and calculate the zoom level with. If null then the default image will be returned to the ResultReturned eventhandler.</param>
        /// <param name="theme">ThemeType.Map - Creates image with a regular map style.<br/>
        /// ThemeType.NightMode - Creates image with a night mode style.<br/>
        /// ThemeType.VenueMapsSatellite - Creates image with a satellite theme. For venue maps only.<br/>
        /// ThemeType.VenueMapsIndoor - Creates image with an indoor theme. For venue maps only.</param>
        /// <param name="centerOffset">Defines the offset of the center in relation to the image if you don't want the coordinate in the center.</param>
        public void CreateImage(System.Windows.Size imageSize, LocationRectangle locationRectangle, ThemeType theme, Point centerOffset)
        {
            // The cast to object forces a reference comparison, so any equality operator on
            // LocationRectangle is bypassed.
            if ((System.Object)locationRectangle == null)
            {
                RaiseFallbackResultReturned(imageSize);
                return;
            }

            // The zoom is fitted to the rectangle with no margin around a middle anchor. A
            // rectangle whose fitted zoom falls outside the zoom range ends in the placeholder
            // through the range check of the other overload.
            CreateImage(imageSize, locationRectangle.Center, MapMathHelper.GetBestFitZoomLevel(locationRectangle, new System.Windows.Thickness(0), imageSize, new System.Windows.Point(0.5, 0.5)), theme, centerOffset);
        }

        /// <summary>
        /// Free resources that are used in MapImage.
        /// </summary>
        public void Dispose()
        {
            // The handler is removed before Cancel, so a late asynchronous result cannot raise
            // ResultReturned on a disposed instance.
            if (this.mapProvider != null)
            {
                // unregister event handler.
                this.mapProvider.ImageReadyEvent -= this.RaiseResultReturned;
                this.mapProvider.Cancel();
            }

            this.mapProvider = null;
        }

        internal void CreateImage(Size imageSize, ThemeType theme, Point centerOffset, LocationRectangle boundingBox, VenueObject venue, MapControl map)
        {
            // Any missing input yields the placeholder, as in the public overloads.
            if (venue == null || map == null || imageSize.IsEmpty || venue.VenueData == null)
            {
                this.RaiseFallbackResultReturned(imageSize);
                return;
            }

            if (map.Layers.VenueLayer.BuildingCollection == null || boundingBox == null)
            {
                this.RaiseFallbackResultReturned(imageSize);
                return;
            }

            GeoCoordinate center = boundingBox.Center;
            // Venue images keep a margin of 35 on each side, unlike the zero margin used for plain
            // rectangles.
            double zoom = MapMathHelper.GetBestFitZoomLevel(boundingBox, new Thickness(35), imageSize, new Point(0.5, 0.5));
            // Declared before assignment so the lambda can unsubscribe itself.
            VenueSelectedEventHandler onVenueSelected = null;

            // if the venue could not be selected yet, wait for the VenueSelected event of the building collection.
            if (!map.Layers.VenueLayer.BuildingCollection.SelectVenue(venue))
            {
                onVenueSelected = (sender, args) =>
                {
                    // Unsubscribing first makes the handler one-shot, so a later venue selection
                    // does not render this image again.
                    map.Layers.VenueLayer.BuildingCollection.VenueSelected -= onVenueSelected;

                    // get this inside the event since the venue should be selected at this point.
                    NMAA.RasterTileSource vectorTileSource = map.Layers.VenueLayer.TileSource;
                    NMAA.IMapUserObject mapUserObj = GetVenueOutline(venue.VenueData, zoom, map.Layers.VenueLayer);

                    // Same render call as the path below where the venue is already selected. Both
                    // start at attempt 0.
                    RecursiveCreateVenueMap(MapMathHelper.GetAdjustedCoordinate(center, centerOffset, zoom), imageSize, theme, zoom, vectorTileSource, mapUserObj, DefaultAttempts, 0);
                };

                map.Layers.VenueLayer.BuildingCollection.VenueSelected += onVenueSelected;
                return;
            }

            // at this point the venue is selected.
            NMAA.RasterTileSource rasterTile = map.Layers.VenueLayer.TileSource;
            NMAA.IMapUserObject mapObject = GetVenueOutline(venue.VenueData, zoom, map.Layers.VenueLayer);

            RecursiveCreateVenueMap(MapMathHelper.GetAdjustedCoordinate(center, centerOffset, zoom), imageSize, theme, zoom, rasterTile, mapObject, DefaultAttempts, 0);
        }

        /// <summary>
        /// Method gets venue map outline from map objects
        /// </summary>
        /// <param name="venueData">Selected venue to get map data from</param>
        /// <param name="zoom">requested zoom level</param>
        /// <param name="layer">Selected layer</param>
        /// <returns>returns NMAA.IMapUserObject</returns>
        private static Nokia.CALTATO.IMapUserObject GetVenueOutline(Venue.Dto.VenueData venueData, double zoom, VenueCoreLayer layer)
        {
            // Without a layer there is no outline object, and the image is rendered without one.
            if (layer == null)
            {
                return null;
            }

            // A layer is returned even when no outline objects exist, so the caller gets an empty
            // layer rather than null.
            Nokia.CALTATO.MapLayer mapLayer = new Nokia.CALTATO.MapLayer();
            List<IMapObject> mapObjects = layer.GetVenueMapOutline(venueData, zoom);
            if (mapObjects != null)
            {
                // Only PolylineBase objects carry over. Any other kind of map object in the
                // outline is dropped.
                foreach (var mapObject in mapObjects.OfType<PolylineBase>())
                {
                    mapLayer.AddMapObject(mapObject.MapUserObject);
                }
            }

            return mapLayer;
        }

        /// <summary>
        /// This recursive user-friendly methods try to fetch map image, until the provided number of attempts have elapsed.
        /// </summary>
        /// <param name="center">GeoCoordinate value in decimal degree units.</param>
        /// <param name="size">Size of the image to be created.</param>
        /// <param name="theme">
        /// ThemeType.Map - Creates image with a regular map style.<br/>
        /// ThemeType.NightMode - Creates image with a night mode style.<br/>
        /// ThemeType.VenueMapsSatellite - Creates image with a satellite theme. For venue maps only.<br/>
        /// ThemeType.VenueMapsIndoor - Creates image with an indoor theme. For venue maps only.
        /// </param>
        /// <param name="zoom">Zoom level to create image for.</param>
        /// <param name="rasterTile">Raster tile source. Used only in case of generating venue maps.</param>
        /// <param name="mapObject">Map object that needs to be added in map layer.</param>
        /// <param name="maxAttempts">how many times should the map provider image request be repeated until notifying the user that map image creation failed.</param>
        /// <param name="numAttempts">Current number of attempts.</param>
        private void RecursiveCreateMap(GeoCoordinate center, Size size, ThemeType theme, double zoom, RasterTileSource rasterTile, IMapUserObject mapObject, int maxAttempts, int numAttempts)
        {
            // Initialize the map provider.
            if (this.mapProvider == null)
            {
                var runtime = NmaaRuntime.Current; // initialize nmaa engine, if not already initialized
                this.mapProvider = new MapProvider();
            }

            // The provider is reused until a result clears it. Retries pass null so the same tile
            // source and object are not added again.
            if (rasterTile != null)
            {
                mapProvider.AddRasterTileSource(rasterTile);
            }

            if (mapObject != null)
            {
                mapProvider.AddMapObject(mapObject);
            }

            mapProvider.Center = new GeoCoordinates(center.Latitude, center.Longitude);
            mapProvider.ZoomLevel = (float)zoom;
            // Landmarks are hidden in every image rendered here.
            mapProvider.LandmarksVisibility = false;
            mapProvider.ViewType = ViewType.FromPositionAndZoomLevel;
            // This is the only place the theme is applied, for venue images as well, since the
            // venue path ends here after its delay.
            mapProvider.ConfigurationScheme = CydeNo.OneWorld.Map.TileTypeToMapScheme(theme);


            var nmaaSize = new Windows.Foundation.Size(size.Width, size.Height);
            bool success;

            // The final attempt is executed asynchronously.
            if (numAttempts >= maxAttempts)
            {
                // unregister event handler.
                this.mapProvider.ImageReadyEvent -= this.RaiseResultReturned;
                // Removing before adding keeps a single subscription when the same provider is
                // reused, so one asynchronous request raises one result.
                this.mapProvider.ImageReadyEvent += this.RaiseResultReturned;

                // The result arrives only through ImageReadyEvent, which RaiseResultReturned hands
                // to the UI dispatcher.
                this.mapProvider.RequestImage(nmaaSize, AsyncTimeout, RenderMode.Refreshed);
            }
            else
            {
                // Timeout is 100 ms, so each synchronous try blocks the calling thread only
                // briefly.
                var mapImage = this.mapProvider.RequestImageSync(nmaaSize, Timeout, out success, RenderMode.Refreshed);

                // A successful call with no image ends in the placeholder and is not retried. Only
                // an unsuccessful call retries.
                if (success == true)
                {
                    if (mapImage == null)
                    {
                        this.RaiseFallbackResultReturned(size);
                    }
                    else
                    {
                        this.RaiseResultReturned(mapImage);
                    }
                }
                else
                {
                    // just repeat request without change in parameters.
                    RecursiveCreateMap(center, size, theme, zoom, null, null, maxAttempts, numAttempts + 1);
                }
            }
        }

        /// <summary>
        /// Prepares the map provider for a venue map image and fetches the image after a delay that lets the venue data load.
        /// </summary>
        /// <param name="center">GeoCoordinate value in decimal degree units.</param>
        /// <param name="size">Size of the image to be created.</param>
        /// <param name="theme">
        /// ThemeType.Map - Creates image with a regular map style.<br/>
        /// ThemeType.NightMode - Creates image with a night mode style.<br/>
        /// ThemeType.VenueMapsSatellite - Creates image with a satellite theme. For venue maps only.<br/>
        /// ThemeType.VenueMapsIndoor - Creates image with an indoor theme. For venue maps only.
        /// </param>
        /// <param name="zoom">Zoom level to create image for.</param>
        /// <param name="rasterTile">Raster tile source. Used only in case of generating venue maps.</param>
        /// <param name="mapObject">Map object that needs to be added in map layer.</param>
        /// <param name="maxAttempts">how many times should the map provider image request be repeated until notifying the user that map image creation failed.</param>
        /// <param name="numAttempts">Current number of attempts.</param>
        private void RecursiveCreateVenueMap(GeoCoordinate center, Size size, ThemeType theme, double zoom, RasterTileSource rasterTile, IMapUserObject mapObject, int maxAttempts, int numAttempts)
        {
            // Initialize the map provider.
            if (this.mapProvider == null)
            {
                this.mapProvider = new MapProvider();
            }

            if (rasterTile != null)
            {
                mapProvider.AddRasterTileSource(rasterTile);
            }

            if (mapObject != null)
            {
                mapProvider.AddMapObject(mapObject);
            }

            // Theme, landmarks and scheme are not set here. They are set on the same provider when
            // the delayed call reaches RecursiveCreateMap.
            mapProvider.Center = new GeoCoordinates(center.Latitude, center.Longitude);
            mapProvider.ZoomLevel = (float)zoom;
            mapProvider.ViewType = ViewType.FromPositionAndZoomLevel;

            var nmaaSize = new Windows.Foundation.Size(size.Width, size.Height);
            bool success;
            // A subscription left from an earlier asynchronous request is dropped before this
            // preparatory request.
            this.mapProvider.ImageReadyEvent -= this.RaiseResultReturned;

            // Fetch map image synchronously
            this.mapProvider.RequestImageSync(nmaaSize, Timeout, out success, RenderMode.Refreshed);

            // wait for vector tile to load
            DispatcherTimer timer = new DispatcherTimer();
            // The image and success flag of the request above are ignored. After a fixed 2000 ms
            // the real render runs, whether or not loading has finished, and receives the same
            // tile source and object again.
            timer.Interval = TimeSpan.FromMilliseconds(2000);
            // Declared as null first so the lambda can remove itself from Tick.
            EventHandler handler = null;
            handler = (s, e) =>
            {
                // Unsubscribing and stopping makes the timer fire only once.
                timer.Tick -= handler;
                timer.Stop();

                // Fetch map image when required vector data is loaded.
                RecursiveCreateMap(center, size, theme, zoom, rasterTile, mapObject, maxAttempts, numAttempts);
            };
            timer.Tick += handler;
            timer.Start();
        }

        /// <summary>
        /// Raises the map image created event from IViewImageProviderArgs result.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Has a reference to IconImage which contains map image.</param>
        private void RaiseResultReturned(object sender, IViewImageProviderArgs args)
        {
            // Only a MapProvider sender is unsubscribed. The result is delivered either way.
            var provider = sender as MapProvider;
            if (provider != null)
            {
                // unregister event handler.
                provider.ImageReadyEvent -= this.RaiseResultReturned;
            }

            // Bitmap conversion and subscriber callbacks run on the UI dispatcher, since a
            // WriteableBitmap in Silverlight belongs to the UI thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                RaiseResultReturned(args.MapImage);
            });
        }

        /// <summary>
        /// Raises the map image created event from IIcon result.
        /// </summary>
        /// <param name="returnedImage">IIcon returned MapImage.</param>
        private void RaiseResultReturned(IIcon returnedImage)
        {
            if (this.resultReturned != null)
            {
                // A null icon or a failed conversion falls back to the placeholder.
                WriteableBitmap resultImage = returnedImage == null ? null : MediaManipulationHelper.ConvertNmaaIcon(returnedImage);

                if (resultImage != null)
                {
                    this.resultReturned(this, new MapImageEventArgs(false, resultImage));
                }
                else
                {
                    // Size.Empty gives the placeholder at its own decoded size, not at the
                    // requested size.
                    this.RaiseFallbackResultReturned(System.Windows.Size.Empty);
                }
            }

            // Clearing the provider makes the next request build a fresh one, without the tile
            // sources and objects that were added to this one.
            this.mapProvider = null;
        }

        /// <summary>
        /// This method raises the image created event with a pre-rendered default image.
        /// </summary>
        private void RaiseFallbackResultReturned(System.Windows.Size size)
        {
            // Both values stay 0 when size is Empty, which selects the direct copy below.
            int height = 0;
            int width = 0;

            BitmapImage basemapImage = new BitmapImage();

            if (size != System.Windows.Size.Empty)
            {
                height = (int)size.Height;
                width = (int)size.Width;

                // Specify the pixel size of the sampled image.
                if (width > height)
                {
                    basemapImage.DecodePixelWidth = width;
                }
                else
                {
                    basemapImage.DecodePixelHeight = height;
                }
            }

            // None loads the picture right away instead of delaying creation, so the
            // WriteableBitmap below can read it.
            basemapImage.CreateOptions = BitmapCreateOptions.None;
            basemapImage.UriSource = new Uri("/CydeNo.OneWorld;component/Images/map.background.tile.png", UriKind.Relative);

            WriteableBitmap resultImage;

            // A square or Empty size copies the decoded picture as it is. Otherwise the picture is
            // drawn into a bitmap of exactly width by height. For example, 400 by 300 decodes at
            // width 400 and is drawn into a 400 by 300 bitmap. Sizes are truncated, so 300.7
            // becomes 300.
            if (height == width || size == System.Windows.Size.Empty)
            {
                resultImage = new WriteableBitmap(basemapImage);
            }
            else
            {
                Image image = new Image { Source = basemapImage };
                resultImage = new WriteableBitmap(width, height);
                // Render only queues the drawing, and Invalidate commits it to the pixels.
                resultImage.Render(image, null);
                resultImage.Invalidate();
            }

            // The first argument is true here and false for a rendered image.
            this.resultReturned(this, new MapImageEventArgs(true, resultImage));
            // Cleared as in RaiseResultReturned, so the next request starts with a new provider.
            this.mapProvider = null;
        }
    }
}
