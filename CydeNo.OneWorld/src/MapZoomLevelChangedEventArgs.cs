using System;
using System.Windows;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Event data for a zoom change; only the zoom value is needed.
    /// </summary>
    public class MapZoomLevelChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the MapZoomLevelChangedEventArgs class.
        /// </summary>
        /// <param name="zoom">Map zoom level.</param>
        public MapZoomLevelChangedEventArgs(double zoom)
        {
            // PreviousZoom stays 0 with this constructor, so handlers cannot use it to find the
            // change.
            Zoom = zoom;
        }

        /// <summary>
        /// Initializes a new instance of the MapZoomLevelChangedEventArgs class.
        /// </summary>
        /// <param name="zoom">Map zoom level.</param>
        /// <param name="previousZoom">The previous zoom level.</param>
        [Obsolete("Will be removed in the next version of SDK. Please use MapZoomLevelChangedEventArgs(double zoom) instead.")]
        public MapZoomLevelChangedEventArgs(double zoom, double previousZoom)
        {
            // Only this obsolete overload sets PreviousZoom.
            Zoom = zoom;
            PreviousZoom = previousZoom;
        }

        /// <summary>
        /// Gets the map zoom level.
        /// </summary>
        public double Zoom { get; protected set; }

        /// <summary>
        /// Gets the map zoom level before the event.
        /// </summary>
        [Obsolete("Will be removed in the next version of SDK")]
        public double PreviousZoom { get; protected set; } 
    }
}
