/*
 * Info-bubble data for a place on the map. It wraps a SearchResult and mirrors that result into
 * the base marker's id, title, location, address, rating, distance and icon. Assigning
 * SearchResult moves the property-changed subscription from the old result to the new one, copies
 * its fields and raises SearchResultChanged. Later changes to the result's Distance, IsFavorite or
 * PlaceTitle arrive through the same listener and refresh the matching fields. Distance and icon
 * are refreshed on assignment only when MapService.Current exists, because AssignDistance reads
 * the map's location source. Equality and hashing follow the SearchResult when one is present.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Device.Location;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using UiHelper = CydeNo.UIComponents.Helper.UIHelpers;
using CydeNo.OneWorld.ImageService.Transforms;
using CydeNo.UIComponents.Routes;

namespace CydeNo.UIComponents.InfoBubble.Data
{
    /// <summary>
    /// Provides extra place specific data to be shown in an info bubble.
    /// </summary>
    [DataContract(Name = "UIComponents.PlaceInfoBubbleData")]
    [InfoBubbleType(typeof(PlaceBubble))]
    [KnownType(typeof(PlaceMarkerImageData))]
    [KnownType(typeof(RasterImageData))]
    [KnownType(typeof(SvgImageData))]
    [KnownType(typeof(RouteFlagData))]
    [KnownType(typeof(FavoriteInfoBubbleData))]
    [KnownType(typeof(AdsInfoBubbleData))]
    [KnownType(typeof(DirectionsPickerInfoBubbleData))]
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    internal class PlaceInfoBubbleData : OneWorld.PlaceInfoBubbleData
    {
        public const Double MaxInfoBubbleHeight = 108;
        /// <summary>
        /// Stacking order given to each bubble built through the data constructors.
        /// </summary>
        private const int DefaultPlaceInfoBubbleZIndex = 50;
        /// <summary>
        /// Created on the first non-null assignment and then reused, so unsubscribing an old result
        /// detaches the same handler that was attached.
        /// </summary>
        WeakEventListener<PlaceInfoBubbleData, object, PropertyChangedEventArgs> searchResultPropertyChangedListener;
        private SearchResult result;
        
        public PlaceInfoBubbleData() { }

        public PlaceInfoBubbleData(string placeId, SearchResult data, IMapSettings settings)
            : this(placeId, data, null, settings)
        {
        }

        public PlaceInfoBubbleData(string placeId, SearchResult data, ImageData imageData, IMapSettings settings)
            : base(settings, placeId)
        {
            ZIndex = DefaultPlaceInfoBubbleZIndex;
            SearchResult = data;

            // A supplied image is applied after the SearchResult setter may already have set an
            // icon, so the caller's image wins.
            if (imageData != null)
            {
                MarkerImage.ImageData = imageData;
            }
        }

        public event EventHandler SearchResultChanged;

        [DataMember]
        public SearchResult SearchResult
        {
            get
            {
                return result;
            }

            set
            {
                // Detaches from the previous result first. Setting null clears the field but
                // leaves the mirrored fields as they were and raises no event.
                if (result != null)
                {
                    result.PropertyChanged -= searchResultPropertyChangedListener.OnEvent;
                }
                result = value;
                if (value == null)
                {
                    return;
                }
                if (searchResultPropertyChangedListener == null)
                {
                    searchResultPropertyChangedListener = new WeakEventListener<PlaceInfoBubbleData, object, PropertyChangedEventArgs>(this);
                    searchResultPropertyChangedListener.OnEventAction = (i, s, e) => i.OnPropertyInSearchResultChanged(s, e);
                }
                result.PropertyChanged += searchResultPropertyChangedListener.OnEvent;
                // Reads through the property, which already returns the new value.
                PlaceId = SearchResult.Id;
                Title = SearchResult.PlaceTitle;
                Location = SearchResult.Location;
                Address = SearchResult.Address;
                // Description and its colour are cleared for each new result.
                Description = null;
                DescriptionColor = null;
                UpdateRatings();

                
                if (MapService.Current != null)
                {
                    AssignDistance();
                    SetImageData();
                }

                OnSearchResultChanged();
            }
        }

        /// <summary>
        /// Matches in order: the same instance, then equal search results, then positions within a
        /// tolerance of 10 as MapMathHelper.ComparePositions judges. Otherwise it defers to the
        /// base comparison.
        /// </summary>
        public override bool Equals(IMapObject marker)
        {
            var m = marker as PlaceInfoBubbleData;

            if (m != null)
            {
                if (object.ReferenceEquals(this, marker))
                {
                   return true;
                }

                if (this.SearchResult != null && m.SearchResult != null)
                {
                    return SearchResult.Equals(m.SearchResult);
                }

                // Reached only when at least one side has no search result.
                if (m.Location != GeoCoordinate.Unknown && Location != GeoCoordinate.Unknown)
                {
                    return MapMathHelper.ComparePositions(m.Location, Location, 10);
                }
            }

            return base.Equals(marker);
        }

        /// <summary>
        /// The hash follows SearchResult so that bubbles equal by search result also hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            if (SearchResult != null)
            {
                return SearchResult.GetHashCode();
            }
            return base.GetHashCode();
        }


        /// <summary>
        /// Uses the result's own distance when it is positive. Otherwise it computes meters to the
        /// device location, if the location source is ready and its location is known.
        /// UiHelper.ShowDistance then decides whether to keep the value or store -1. Needs a
        /// non-null SearchResult and MapService.Current.
        /// </summary>
        internal void AssignDistance()
        {
            // If the location is unknown there is nothing we can do.
            if (Location == null || Location.IsUnknown) 
            { 
                return;
            }

            int distance = SearchResult.Distance <= 0 &&
                MapService.Current.MapControl.LocationSource != null &&
                MapService.Current.MapControl.LocationSource.Status == LocationStatus.Ready &&
                !MapService.Current.MapControl.LocationSource.Location.IsUnknown ?
                (int)Location.GetDistanceTo(MapService.Current.MapControl.LocationSource.Location) : SearchResult.Distance;

            Distance = UiHelper.ShowDistance(distance, true) ? distance : -1;
        }

        /// <summary>
        /// Raised at the end of each non-null SearchResult assignment, after all mirrored fields
        /// are updated.
        /// </summary>
        protected void OnSearchResultChanged()
        {
            if (SearchResultChanged != null)
            {
                SearchResultChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Routes result changes by property name. Distance recomputes the distance. IsFavorite
        /// refreshes both the rating and the icon, since both depend on it. PlaceTitle updates the
        /// title. Other names and null args are ignored.
        /// </summary>
        protected virtual void OnPropertyInSearchResultChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.PropertyName == "Distance")
            {
                AssignDistance(); 
            }
            else if (e.PropertyName == "IsFavorite")
            {
                UpdateRatings();
                SetImageData();
            }
            else if (e.PropertyName == "PlaceTitle")
            {
                ((Marker)this).Title = SearchResult.PlaceTitle;
            }
        }

        /// <summary>
        /// Builds a marker image whose data loads from the asynchronous icon task. If the bubble
        /// already has place marker image data, that object is reused: its size is copied from the
        /// fresh instance and it is pointed at the new provider. The existing MarkerImage is then
        /// kept instead of being replaced.
        /// </summary>
        protected virtual void SetImageData()
        {
            Task<ImageData> imageData = PlacesIconHelper.GetMapIconData(SearchResult, new NoTransform(), true);
            var imageProvider = new MemoryImageDataProvider(imageData);
            var placeMarkerImageData = new PlaceMarkerImageData();
            placeMarkerImageData.SetData(imageProvider);
            var markerImageTemp = new MarkerImage
            {
                ImageData = placeMarkerImageData,
                RenderTransformOrigin = PlacesIconHelper.DefaultIconRenderOrigin
            };
            var oldPlaceMarkerImageData = this.MarkerImage != null ? this.MarkerImage.ImageData as PlaceMarkerImageData : null;
            if (oldPlaceMarkerImageData != null)
            {
                oldPlaceMarkerImageData.Size = markerImageTemp.ImageData.Size;
                oldPlaceMarkerImageData.SetData(imageProvider);
            }
            else
            {
                this.MarkerImage = markerImageTemp;
            }
        }

        private void UpdateRatings()
        {
            if (SearchResult == null)
            {
                return;
            }
            // Favorites get no rating (-1), as do results with no ratings or a non-positive
            // average; any other result takes its average.
            Rating = !SearchResult.IsFavorite && SearchResult.Ratings != null && SearchResult.Ratings.Average > 0 ? SearchResult.Ratings.Average : -1;
        }
    }
}
