using System;

namespace CydeNo.OneWorld
{
    using System.Device.Location;

    /// <summary>
    /// Represents a location source.
    /// </summary>
    public interface ILocationSource : IDisposable
    {
        /// <summary>
        /// Occurs when location changes.
        /// </summary>
        event EventHandler<GeoCoordinate> LocationChanged;

        /// <summary>
        /// Occurs when status changes.
        /// </summary>
        event EventHandler<LocationStatus> StatusChanged;

        /// <summary>
        /// Gets the location.
        /// </summary>
        GeoCoordinate Location { get; }

        /// <summary>
        /// Gets the status.
        /// </summary>
        LocationStatus Status { get; }

        /// <summary>
        /// Gets or sets the update time interval.
        /// </summary>
        TimeSpan UpdateTimeInterval { get; set; }

        /// <summary>
        /// Gets or sets update distance threshold.
        /// </summary>
        double UpdateDistanceThreshold { get; set; }

        /// <summary>
        /// Starts the location source.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the location source.
        /// </summary>
        void Stop();
    }
}
