/*
 * Shows a saved place as a map marker with a distance, using either one shared star image or, in
 * POI mode, an icon built from the place's first category. Category icons are kept in a static
 * dictionary keyed by category id, so bubbles of the same category share one marker image. That
 * image loads asynchronously. The constructor computes the distance once from the map's location
 * source and picks the image. Changing PoiMode later picks it again through the UI dispatcher, but
 * only once a map service exists.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using CydeNo.OneWorld;
using CydeNo.OneWorld.ImageService.Transforms;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents.Helper;

namespace CydeNo.UIComponents.InfoBubble.Data
{
    [InfoBubbleType(typeof (PlaceBubble))]
    [DataContract(Name = "FavoriteInfoBubbleData")]
    internal class FavoriteInfoBubbleData : PlaceInfoBubbleData
    {
        private static readonly Uri StarUri = new Uri("/CydeNo;component/Images/icons/favStar_marker.png", UriKind.Relative);

        /// <summary>
        /// Built once in the static constructor and shared by every instance.
        /// </summary>
        private static readonly MarkerImage StarMarkerImage;

        /// <summary>
        /// Static and private, and only added to here. The key is the first category's id, or the
        /// empty string when the place has no category.
        /// </summary>
        private static readonly Dictionary<string, MarkerImage> PoiImageCache = new Dictionary<string, MarkerImage>();

        /// <summary>
        /// Once set, it is reused on later updates, so the category lookup runs only for the first
        /// POI image of this instance.
        /// </summary>
        private MarkerImage poiMarkerImage;

        private bool poiMode;

        static FavoriteInfoBubbleData()
        {
            // Math.Ceiling(54d) is 54, so the star asks for 54 by 54 and passes that size through
            // ScreenHelper.WxgaToWvga.
            var size = ScreenHelper.WxgaToWvga(new Size(Math.Ceiling(54d), Math.Ceiling(54d)));
            var imageData = new RasterImageData(size);
            StarMarkerImage = new MarkerImage {ImageData = imageData, RenderTransformOrigin = new Point(0.5, 0.5)};
            // Loading starts asynchronously. The marker image exists immediately and receives its
            // pixels later.
            imageData.SetDataAsync(new AppResourceImageDataProvider(StarUri));
        }

        public FavoriteInfoBubbleData()
        {
        }

        public FavoriteInfoBubbleData(string placeId, SearchResult data, IMapSettings settings, bool poiMode = false) : base(placeId, data, settings)
        {
            // When SearchResult has a location, this dereferences MapService.Current.MapControl,
            // so a map service must exist at construction.
            AssignDistance();
            // Sets the field, not the property, so the image update below runs directly on the
            // calling thread.
            this.poiMode = poiMode;
            UpdateImageData();
        }

        public bool PoiMode
        {
            get
            {
                return poiMode;
            }
            set
            {
                if (value == poiMode)
                {
                    return;
                }

                poiMode = value;

                // Without a map service, the new mode is stored but the marker image is left as
                // is.
                if (MapService.Current == null)
                {
                    return;
                }

                SetImageData();
            }
        }

        protected override void SetImageData()
        {
            // Runs UpdateImageData through the deployment's dispatcher using the EnsureSync
            // helper.
            Deployment.Current.Dispatcher.EnsureSync(UpdateImageData);
        }


        private void UpdateImageData()
        {
            if (PoiMode)
            {
                var markerImageData = poiMarkerImage != null ? poiMarkerImage.ImageData as RasterImageData : null;

                var category = SearchResult.Categories != null ? SearchResult.Categories.FirstOrDefault() : null;
                var categoryId = category == null ? string.Empty : category.Id;
                
                // Assign new image data if necessary.
                if (markerImageData == null)
                {
                    // The first place seen for a category supplies the icon provider, and every
                    // later bubble of that category reuses that icon.
                    if (!PoiImageCache.ContainsKey(categoryId))
                    {
                        markerImageData = new PlaceMarkerImageData();

                        var markerImage = new MarkerImage
                        {
                            RenderTransformOrigin = PlacesIconHelper.DefaultIconRenderOrigin,
                            ImageData = markerImageData
                        };

                        var dataProvider = PlacesIconHelper.GetMapIconDataProvider(SearchResult, new NoTransform(), true);
                        markerImageData.SetDataAsync(dataProvider);

                        PoiImageCache.AddOrUpdate(categoryId, markerImage);
                    }

                    poiMarkerImage = PoiImageCache[categoryId];
                }

                MarkerImage = poiMarkerImage;
            }
            else
            {
                MarkerImage = StarMarkerImage;
            }
        }


        private void AssignDistance()
        {
            // -1 stands for no distance to show.
            var distance = -1;
            if (SearchResult != null && SearchResult.Location != null && MapService.Current.MapControl.LocationSource != null)
            {
                if (MapService.Current.MapControl.LocationSource.Status == LocationStatus.Ready)
                {
                    // GeoCoordinate.GetDistanceTo returns meters as a double, and the int cast
                    // truncates it, for example 1234.9 becomes 1234.
                    var tmpDistance = (int)MapService.Current.MapControl.LocationSource.Location.GetDistanceTo(SearchResult.Location);
                    // If UIHelpers.ShowDistance rejects the value, the distance stays -1.
                    distance = UIHelpers.ShowDistance(tmpDistance, true) ? tmpDistance : -1;
                }
            }
            Distance = distance;
        }
    }
}
