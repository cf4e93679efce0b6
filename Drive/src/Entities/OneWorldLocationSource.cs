/*
 * Adapts the sensors positioning service taken from ApplicationContext into an ILocationSource.
 * Location and Status are read from the service on every access, with status values mapped to
 * LocationStatus. The service's position and status events are re-raised as LocationChanged and
 * StatusChanged, but only between Start and Stop; Dispose removes the same two handlers that Stop
 * does.
 */
using System;
using System.Device.Location;
using Drive.Services;
using Drive.Services.Interfaces;
using CydeNo.OneWorld;
using Nokia.CALTATO;
using Drive.FrameworkExtensions;

namespace Drive.Entities
{
    public class OneWorldLocationSource : ILocationSource, IDisposable
    {
        #region .ctor

        private readonly ISimplePositioningService _positioning;

        public OneWorldLocationSource()
        {
            // The service is fetched once and held; Start, Stop and Dispose all work against this
            // instance.
            _positioning = ApplicationContext.Services.SensorsPositionService;
        }

        #endregion

        #region Location

        public GeoCoordinate Location
        {
            get { return _positioning.Position; }
        }
        #endregion

        #region LocationChanged

        /// <summary>
        /// List of location observers.
        /// </summary>
        public event EventHandler<GeoCoordinate> LocationChanged;

        /// <summary>
        /// Handles <code>PositioningService.PositionChanged</code>.
        /// Channels this event to the interested parties.
        /// </summary>
        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            // Skips forwarding when nobody listens; the sender passed on is the positioning
            // service, not this object.
            if (LocationChanged != null)
            {
                LocationChanged(sender, e.Value);
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Accepts <code>PositioningStatus</code> as parameter and converts it to correspondent <code>LocationStatus</code>.
        /// </summary>
        private LocationStatus PositioningToLocationStatus(PositioningStatus positionStatus)
        {
            // NotAvailable maps to OutOfService, Searching to AcquiringPosition, Ready to
            // Available, and every other value to TemporarilyUnavailable.
            switch (positionStatus)
            {
                case PositioningStatus.NotAvailable :
                    return LocationStatus.OutOfService;
                case PositioningStatus.Searching:
                    return LocationStatus.AcquiringPosition;
                case PositioningStatus.Ready:
                    return LocationStatus.Available;
                default:
                    return LocationStatus.TemporarilyUnavailable;
            }
            
        }

        public LocationStatus Status
        {
            get { return PositioningToLocationStatus(_positioning.Status); }
        }

        public event EventHandler<LocationStatus> StatusChanged;

        private void OnStatusChanged(object sender, EventArgs<PositioningStatus> e)
        {
            if (StatusChanged != null)
            {
                StatusChanged(sender, PositioningToLocationStatus(e.Value));
            }
        }

        #endregion

        #region Start / Stop

        /// <summary>
        /// Each call adds one more subscription, so pair it with Stop or Dispose; removing a
        /// handler that was never added has no effect, so calling Stop before Start is harmless.
        /// </summary>
        public void Start()
        {
            _positioning.PositionChanged += OnPositionChanged;
            _positioning.StatusChanged += OnStatusChanged;
        }

        public void Stop()
        {
            _positioning.PositionChanged -= OnPositionChanged;
            _positioning.StatusChanged -= OnStatusChanged;
        }
        #endregion

        #region ActualLocationSource

        /// <summary>
        /// Returns itself, since this source wraps no further source.
        /// </summary>
        public ILocationSource ActualLocationSource
        {
            get { return this; }
        }
        #endregion

        #region UpdateDistanceThreshold

        /// <summary>
        /// Fixed at 1; assigned values are discarded.
        /// </summary>
        public double UpdateDistanceThreshold
        {
            get
            {
                return 1;
            }
            set
            {
            }
        }

        #endregion

        #region UpdateTimeInterval

        /// <summary>
        /// Fixed at one second; the setter discards assigned values, and nothing here passes an
        /// interval to the service.
        /// </summary>
        public TimeSpan UpdateTimeInterval
        {
            get
            {
                return TimeSpan.FromSeconds(1);
            }
            set
            {
            }
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Performs the same unsubscription as Stop, so disposing after Stop is harmless.
        /// </summary>
        public void Dispose()
        {
            _positioning.PositionChanged -= OnPositionChanged;
            _positioning.StatusChanged -= OnStatusChanged;
        }

        #endregion
    }
}
