/*
 * Carries the values shown on a route menu tile: travel times, destination name, warning level,
 * status flags, and the commute with its last traffic update time, if any.
 */
using System;
using Drive.Common.Controls;
using Nokia.CALTATO;

namespace Drive.Entities
{
    public class MyRouteMenuTileInfo
    {
        public TimeSpan EstimatedTime { get; set; }

        public TimeSpan TravelTime { get; set; }

        public string DestinationName { get; set; }

        public WarningLevel Warning { get; set; }

        public bool IsUserEnabled { get; set; }

        public bool IsOnline { get; set; }

        public bool GPSEnabled { get; set; }

        public bool HasCommute { get; set; }

        public ICommute Commute { get; set; }

        public DateTime? TrafficUpdateTimestamp { get; set; }
    }
}
