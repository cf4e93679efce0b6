/*
 * Extends the simple positioning service with GPS readiness and loss time, road, motorway and
 * tunnel details, speed limit and map matching state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Drive.Services.Interfaces
{
    public interface IPositioningService : ISimplePositioningService
    {
        DateTime GpsLostTime { get; }

        bool GpsReady { get; }

        bool DeviceLocationSettingEnabled { get; }

        bool IsOnMotorway { get; }

        bool PositionWithinTunnel { get; }

        string RouteName { get; }

        string RoadName { get; }

        double SpeedLimit { get; }

        bool IsPositionMapMatched { get; }

        bool Enabled { get; }

        void Suspend(IDictionary<string, object> state);

        /// <summary>
        /// comingFromTombstoning tells Resume whether the app is returning after its process was
        /// terminated rather than after plain deactivation.
        /// </summary>
        void Resume(IDictionary<string, object> state, bool comingFromTombstoning);

        Task<System.Device.Location.GeoCoordinate> GetPositionAsync();
    }
}
