/*
 * Pairs a position with its timestamp, so one GPS fix is kept as one value.
 */
using Nokia.CALTATO;
using System;
using Geo = System.Device.Location;

namespace Drive.Services.Debug
{
    public struct GpsFixInfo
    {
        public IGeoCoordinates Position;
        public DateTime TimeStamp;
    }
}
