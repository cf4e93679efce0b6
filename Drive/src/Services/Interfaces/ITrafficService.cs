using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Device.Location;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Values are not in declaration order. ERROR is 0, so default(TrafficRequestState) is ERROR,
    /// not IDLE.
    /// </summary>
    public enum TrafficRequestState : uint
    {
        /// <summary>
        /// The request was finally successful.
        /// </summary>
        DONE = 2,

        /// <summary>
        /// The request was started.
        /// </summary>
        REQUESTING = 5,

        /// <summary>
        /// The content is being decoded.
        /// </summary>
        DECODING = 4,

        /// <summary>
        /// Not finished decoding, still rendering multiple tiles.
        /// </summary>
        BUSY = 3,

        /// <summary>
        /// No request is QUEUE or active.
        /// </summary>
        IDLE = 1,

        /// <summary>
        /// A distinct error value for when traffic is not available. Its numeric value is 6.
        /// </summary>
        ERROR_NOT_AVAILABLE = 6,

        /// <summary>
        /// An non-recoverable error occurred.
        /// </summary>
        ERROR = 0,

        /// <summary>
        /// The request itself failed.
        /// </summary>
        ERROR_REQUEST = 7,

        /// <summary>
        /// Traffic is asked for online.
        /// </summary>
        OnlineRequested = 8,

        /// <summary>
        /// Offline: traffic is not asked for.
        /// </summary>
        OfflineForced = 9
    };

    public enum TrafficErrors
    {
        DriveOffline,
        PhoneOffline,
        NoInternet,
        /// <summary>
        /// No traffic data because the app is offline (the traffic presenter's name for DriveOffline).
        /// </summary>
        NoData = DriveOffline
    };

    /// <summary>
    /// Invoked with the final state, together with the route that was requested.
    /// </summary>
    public delegate void RouteRequestCompleteCallback(
        TrafficRequestState state,
        IRoute route);

    public interface ITrafficService
    {
        event EventHandler<TrafficRequestState> RequestStateChanged;

        /// <summary>
        /// Set-only, so the value cannot be read back through this interface.
        /// </summary>
        bool IsTemporaryOnline { set; }

        TrafficRequestState State { get; }

        ITraffic trafficEngine { get; }

        IEnumerable<ITrafficEvent> RelevantTrafficEvents(IRoadElement roadElement, DrivingDirection direction);

        /// <summary>
        /// When discardPreviouseRequests is true, requests already pending are superseded by this
        /// one.
        /// </summary>
        void RequestTraffic(
            IRoute route,
            GeoCoordinate positionOnRoute,
            bool discardPreviouseRequests,
            RouteRequestCompleteCallback callback);

        /// <summary>
        /// The radius is an unsigned value around the centre coordinate.
        /// </summary>
        void RequestTraffic(
            GeoCoordinate center,
            uint radius,
            bool discardPreviouseRequests);

        IDictionary<string, double> CalculateDelays(IRoute route, IRoadElement roadElement, double distance);
    }
}
