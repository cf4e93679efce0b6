/*
 * Wraps the platform GeoCoordinateWatcher behind the simple positioning interface. Start attaches
 * handlers and starts the watcher; each reading updates Position and is forwarded as
 * PositionChanged only when it has a location. Watcher status values are translated into the app's
 * PositioningStatus, both on demand and in StatusChanged.
 */
using System;
using System.Device.Location;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Nokia.CALTATO;

namespace Drive.Services
{
    /// <summary>
    /// Provides basic methods for getting positions using .Net GeoWatcher
    /// </summary>
    public class GeoWatcherPositionService : ISimplePositioningService
    {
        /// <summary>
        /// Created once in the constructor with the watcher's default settings.
        /// </summary>
        private readonly IGeoPositionWatcher<GeoCoordinate> watcher;

        public GeoWatcherPositionService()
        {
            watcher = new GeoCoordinateWatcher();
        }

        public event EventHandler<EventArgs<GeoCoordinate>> PositionChanged;
        /// <summary>
        /// Provides information about status of the positioning service
        /// </summary>
        public event EventHandler<EventArgs<PositioningStatus>> StatusChanged;

        /// <summary>
        /// Gets latest positioning information
        /// </summary>
        public GeoCoordinate Position { get; private set; }

        /// <summary>
        /// Provides information about DriveApp's current operational status
        /// </summary>
        public PositioningStatus Status
        {
            get
            {
                if (watcher != null)
                    return ConvertToNMAAStatus(watcher.Status);
                else 
                    return PositioningStatus.Unknown;
            }
        }

        /// <summary>
        /// Connects to device's positioning provider asynchroniously
        /// </summary>
        public void Start()
        {
            watcher.PositionChanged += OnPositionChanged;
            watcher.StatusChanged += OnStatusChanged;
            // Starting is asynchronous; positions and status arrive later through the attached
            // handlers.
            watcher.Start();
        }

        /// <summary>
        /// Disconnects from device's positioning provider
        /// </summary>
        public void Stop()
        {
            if (watcher != null)
            {
                watcher.Stop();
                watcher.PositionChanged -= OnPositionChanged;
            }
        }

        private void OnPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // Position is updated even when the location is null, but subscribers are only told
            // about non-null locations.
            Position = e.Position.Location;
            if (Position != null && PositionChanged != null)
                PositionChanged(this, new EventArgs<GeoCoordinate>(Position));
        }

        private void OnStatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            if (StatusChanged != null)
                StatusChanged(this, new EventArgs<PositioningStatus>(ConvertToNMAAStatus(e.Status)));
        }

        /// <summary>
        /// Ready maps to Valid, NoData to NotAvailable and Initializing to Initializing; every
        /// other status, such as Disabled, maps to Disabled.
        /// </summary>
        private static PositioningStatus ConvertToNMAAStatus(GeoPositionStatus status)
        {
            switch(status)
            {
                case GeoPositionStatus.Ready:
                    return PositioningStatus.Valid;
                case GeoPositionStatus.NoData:
                    return PositioningStatus.NotAvailable;
                case GeoPositionStatus.Initializing:
                    return PositioningStatus.Initializing;
                default:
                    return PositioningStatus.Disabled;
            }
        }
    }
}
