using System;
using System.Device.Location;
using System.Linq;
using System.Windows;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Custom user layer which shows the current position of the user on the map with custom UI.
    /// The existence of PositionLayer is recommended so the user will always see their position 
    /// even when the map is panned away.
    /// </summary>
    internal class PositionLayer : Layer
    {
        /// <summary>
        /// View cone marker showing the viewing direction.
        /// </summary>
        private readonly ViewConeMarker coneMarker;

        /// <summary>
        /// enabler settings
        /// </summary>
        private readonly EnablerSettings enablerSettings;

        /// <summary>
        /// tilt of map
        /// </summary>
        private double mapPitch;

        /// <summary>
        /// position marker added event
        /// </summary>
        private EventHandler positionMarkerAdded = (sender, args) => { };

        /// <summary>
        /// Initializes a new instance of the <c>PositionLayer</c> class.
        /// </summary>
        /// <param name="locationSource">Object used for observing positioning changes and to get information about location.</param>
        /// <param name="enablerSettings">Object that stores positioning settings.</param>
        /// <param name="addDefaultMarkers">Determines wether to initialize default PositionLayer markers</param>
        /// <remarks>
        /// This layer can be added to map and will retrieve its position when it is available.
        /// By adding it to map it becomes visible, but won't show any maker. Default marker intentionally is not added in constructor
        /// because it needs additional information about objects that are not created yet. If default markers should be created, 
        /// it can be done afterwards wherever it is needed, but before applying layer to the map (IMap.AddLayer function).
        /// </remarks>
        public PositionLayer(ILocationSource locationSource, EnablerSettings enablerSettings, bool addDefaultMarkers = true)
        {
            // LiveSight is turned off for the position layer, unlike the default of true.
            IsLiveSightEnabled = false;
            LocationSource = locationSource;
            this.enablerSettings = enablerSettings;
            InitializeLayer();

            if (addDefaultMarkers)
            {
                // The position marker has ZIndex 1 so it draws above the view cone at ZIndex 0.
                PositionMarker = new MyPositionInfoBubbleData(LocationSource, this.enablerSettings)
                {
                    ZIndex = 1
                };

                coneMarker = new ViewConeMarker(LocationSource)
                {
                    IsVisible = false,
                    ZIndex = 0
                };
                AddPositionLayerMarker(PositionMarker);
                AddPositionLayerMarker(coneMarker);
            }

            // A weak listener is used so the location source subscription does not keep this layer
            // alive.
            var weakEventListener = new WeakEventListener<PositionLayer, object, LocationStatus>(this)
                           {
                               OnEventAction = (i, s, e) => { i.OnLocationSourceStatusChanged(); }
                           };
            LocationSource.StatusChanged += weakEventListener.OnEvent;

            // The layer starts visible only when the location source is available and positioning
            // is enabled.
            IsVisible = IsPositioningAllowed();
        }

        /// <summary>
        /// Occurs when the position marker is added to the MapObject collection
        /// </summary>
        internal event EventHandler PositionMarkerAdded
        {
            add
            {
                EventHandler positionMarkerAddedHandlerOld;
                EventHandler positionMarkerAddedHandlerCurrent = positionMarkerAdded;

                do
                {
                    positionMarkerAddedHandlerOld = positionMarkerAddedHandlerCurrent;
                    EventHandler positionMarkerAddedHandlerNew = (EventHandler)Delegate.Combine(positionMarkerAddedHandlerOld, value);
                    positionMarkerAddedHandlerCurrent = System.Threading.Interlocked.CompareExchange(ref positionMarkerAdded, positionMarkerAddedHandlerNew, positionMarkerAddedHandlerOld);
                } while (positionMarkerAddedHandlerCurrent != positionMarkerAddedHandlerOld);
            }

            remove
            {
                EventHandler positionMarkerAddedHandlerOld;
                EventHandler positionMarkerAddedHandlerCurrent = positionMarkerAdded;

                do
                {
                    positionMarkerAddedHandlerOld = positionMarkerAddedHandlerCurrent;
                    EventHandler positionMarkerAddedHandlerNew = (EventHandler)Delegate.Remove(positionMarkerAddedHandlerOld, value);
                    positionMarkerAddedHandlerCurrent = System.Threading.Interlocked.CompareExchange(ref positionMarkerAdded, positionMarkerAddedHandlerNew, positionMarkerAddedHandlerOld);
                } while (positionMarkerAddedHandlerCurrent != positionMarkerAddedHandlerOld);
            }
        }

        /// <summary>
        /// Gets or sets the value indicating the map tilted view 
        /// </summary>
        public double MapPitch
        {
            get
            {
                return mapPitch;
            }

            set
            {
                if (mapPitch.Equals(value))
                {
                    return;
                }

                // Pitch is stored in degrees, and markers are scaled by its cosine. For example,
                // 60 degrees gives 0.5, and 0 degrees gives 1.
                var pitchModifier = Math.Cos(MapMathHelper.DegreeToRadian(value));
                if (PositionMarker != null)
                {
                    PositionMarker.UpdatePitch(pitchModifier, false);
                }

                if (coneMarker != null)
                {
                    coneMarker.UpdatePitch(pitchModifier, false);
                }

                // The new pitch is stored only after both markers are updated. A repeated value
                // returns early above.
                mapPitch = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to display a view cone representing viewing direction.
        /// </summary>
        public bool IsConeVisible
        {
            get
            {
                return coneMarker != null && coneMarker.IsVisible;
            }

            set
            {
                if (coneMarker == null)
                {
                    return;
                }

                coneMarker.IsVisible = value;
            }
        }

        /// <summary>
        /// Gets location source object used by layer to show the position of a user
        /// </summary>
        internal ILocationSource LocationSource { get; private set; }

        /// <summary>
        /// Gets or sets user's position marker
        /// </summary>
        internal MyPositionInfoBubbleData PositionMarker { get; set; }

        /// <summary>
        ///     Initialize the layer.
        /// </summary>
        internal void InitializeLayer()
        {
            // This subscribes without unsubscribing first, so each call adds another handler.
            // HaloLayer calls it again after the base constructor has already called it.
            enablerSettings.IsPositioningEnabledChanged += OnIsPositioningEnabledChanged;
        }

        /// <summary>
        /// OnIsPositioningEnabledChanged event handler
        /// </summary>
        /// <param name="sender">The object that raises the event</param>
        /// <param name="e">Arguments for the event</param>
        private void OnIsPositioningEnabledChanged(object sender, EventArgs e)
        {
            IsVisible = IsPositioningAllowed();
        }

        /// <summary>
        /// Checks whether positioning is allowed by checking the location source status and positioning flag from the enabler settings
        /// </summary>
        private bool IsPositioningAllowed()
        {
            return LocationSource.Status != LocationStatus.Unavailable
                   && enablerSettings.IsPositioningEnabled;
        }

        /// <summary>
        /// Add a position layer marker only if it has location and it is currently not in the MapObject collection
        /// </summary>
        /// <param name="marker">Marker to be added</param>
        private void AddPositionLayerMarker(IMarker marker)
        {
            if (marker == null || MapObjects.Contains(marker))
            {
                return;
            }

            // A marker with no known location is not added yet. It is deferred until its first
            // valid LocationChanged event.
            if (marker.Location == null || marker.Location.IsUnknown)
            {
                marker.LocationChanged += OnMarkerLocationChanged;
            }
            else
            {
                MapObjects.Add(marker);
                if (marker == PositionMarker)
                {
                    // This event is raised only for the position marker, and only when it is
                    // actually added to the collection.
                    positionMarkerAdded(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// OnLocationChanged event handler
        /// </summary>
        /// <param name="sender">The object that raises the event</param>
        /// <param name="e">Arguments for the event</param>
        private void OnMarkerLocationChanged(object sender, LocationChangedEventArgs e)
        {
            var marker = sender as IMarker;

            // Only this layer's own markers are accepted, and only once they have a known
            // location.
            if (marker == null || (marker != PositionMarker && marker != coneMarker) ||
                (e.Location == null || e.Location.IsUnknown))
            {
                return;
            }

            // The handler detaches itself, so each deferred marker is added at most once.
            marker.LocationChanged -= OnMarkerLocationChanged;

            if (MapObjects.Contains(marker))
                return;

            // disable visible momentarily in order to trigger proper visual state of marker, it usually doesn't have proper state if 
            // it was created without proper geocoordinate
            IsVisible = !(marker == coneMarker) && IsPositioningAllowed();
            MapObjects.Add(marker);
            // Visibility is restored to the real positioning state after the add. The toggle above
            // hides the layer during the add when the marker is the cone.
            IsVisible = IsPositioningAllowed();
            if (marker == PositionMarker)
            {
                positionMarkerAdded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// OnLocationSourceStatusChanged event handler
        /// </summary>
        private void OnLocationSourceStatusChanged()
        {
            IsVisible = IsPositioningAllowed();
        }
    }
}
