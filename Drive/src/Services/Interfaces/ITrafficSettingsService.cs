/*
 * Traffic settings exposed through INotifyPropertyChanged: zoom thresholds, cache timeout, polling
 * radius and interval, plus flags to enable traffic and to hide it outside the route.
 */
using System.ComponentModel;

namespace Drive.Services.Interfaces
{
    public interface ITrafficSettingsService : INotifyPropertyChanged
    {
        uint MinZoomLevelRasterTraffic { get; set; }

        uint MinZoomLevelVectorTraffic { get; set; }

        uint RasterCacheTimeout { get; set; }

        uint PollingRadius { get; set; }

        long PollingInterval { get; set; }

        bool TrafficEnabled { get; set; }

        bool HideTrafficOutsideRoute { get; set; }
    }
}
