using System.Collections.Generic;
using Nokia.CALTATO;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Custom layer which shows the halo around the marker. This layer
    /// contains all the halos present in the MapOverlay since halo layer
    /// needs to be under the markers layer. The Halo is represented by the Accuracy circle
    /// from the MappositionIndictor and PositionMarker.
    /// </summary>
    internal class HaloLayer : PositionLayer
    {
        private readonly AccuracyHalo markerHalo;

        private readonly List<AccuracyHalo> items = new List<AccuracyHalo>();

        /// <summary>
        /// Initializes a new instance of the <c>HaloLayer</c> class.
        /// </summary>
        /// <param name="positionMarker">Object containing position marker information.</param>
        /// <param name="extension">Map extension object providing custom events.</param>
        /// <param name="locationSource">Object used for observing positioning changes and to get information about location.</param>
        /// <param name="settings">Object that stores positioning settings.</param>
        internal HaloLayer(PositionInfoBubbleData positionMarker, MapExtensionWithGestures extension,
            ILocationSource locationSource, EnablerSettings settings)
            : base(locationSource, settings, false)
        {
            // The halo is created before the base InitializeLayer runs again and before any halos
            // are added.
            markerHalo = new AccuracyHalo(positionMarker, extension, locationSource);
            InitializeLayer();
            AddDefaultHaloMarkers();
            // Halos must not intercept taps meant for markers drawn above them.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// Attach positionMarker to haloMarker child
        /// </summary>
        /// <param name="positionMarker">position marker data which should be attached to markerHalo</param>
        internal void AttachParentToHaloMarker(PositionInfoBubbleData positionMarker)
        {
            markerHalo.Parent = positionMarker;
        }

        /// <summary>
        /// Add custom halo marker to the layer only if it is not yet added.
        /// </summary>
        /// <param name="halo">Halo to be added</param>
        internal void AddHalo(AccuracyHalo halo)
        {
            // Null halos and halos that are already registered are ignored, so their map objects
            // are never added twice.
            if (halo == null || items.Contains(halo))
            {
                return;
            }

            items.Add(halo);

            foreach (var mapObject in halo.MapObjects)
            {
                MapObjects.Add(mapObject);
            }

            // A newly added halo takes on the layer's current visibility straight away, because it
            // missed earlier visibility changes.
            halo.IsDisabled = !IsVisible;
        }

        /// <summary>
        /// Removes custom halo marker from the halo layer
        /// </summary>
        /// <param name="halo">Halo to be removed</param>
        internal void RemoveHalo(AccuracyHalo halo)
        {
            // A halo that was never added is a no-op, so its map objects are left alone.
            if (!items.Remove(halo))
            {
                return;
            }

            foreach (var mapObject in halo.MapObjects)
            {
                MapObjects.Remove(mapObject);
            }
        }

        /// <summary>
        /// Adds default MapOverlay's halo layer markers to halo layer.        
        /// </summary>
        internal void AddDefaultMarkers()
        {
            AddDefaultHaloMarkers();
        }

        /// <summary>
        /// Called when the value of Layer.IsVisible property is changed.
        /// </summary>
        /// <param name="isVisible">Visibility value</param>
        protected override void OnIsVisibleChanged(bool isVisible)
        {
            base.OnIsVisibleChanged(isVisible);
            foreach (var haloMarker in items)
            {
                // Every registered halo follows the layer's visibility, which itself follows
                // positioning availability.
                haloMarker.IsDisabled = !isVisible;
            }
        }

        /// <summary>
        /// Add Default halo markers
        /// </summary>
        private void AddDefaultHaloMarkers()
        {
            AddHalo(markerHalo);
        }
    }
}
