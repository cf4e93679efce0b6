using System;
using System.Device.Location;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Event data carrying the new map centre; the value can only be set through the constructor.
    /// </summary>
    public class MapCenterChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the MapCenterChangedEventArgs class.
        /// </summary>
        /// <param name="center">Map center.</param>
        public MapCenterChangedEventArgs(GeoCoordinate center)
        {
            Center = center;
        }

        /// <summary>
        /// Gets the information about the map center.
        /// </summary>
        public GeoCoordinate Center { get; private set; }
    }
}
