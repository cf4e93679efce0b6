using Drive.Entities;
using System.Device.Location;
using System.Threading.Tasks;

namespace Drive.Services.Interfaces
{
    public enum ReverseGeocodingMode
    {
        Offline,
        OnlineOffline,
        OfflineOnline
    }

    public interface IReverseGeoCoder
    {
        /// <summary>
        /// The default online timeout is 10 * 1000 = 10000 ms, which is 10 seconds. The mode sets
        /// the order in which offline and online lookup are tried. With a region limit, a place
        /// found farther away than that counts as none found.
        /// </summary>
        Task<ReverseGeoCodeResult> ReverseGeoCode(GeoCoordinate geoCoordinates, ReverseGeocodingMode mode, int onlineTimeoutMs = 10 * 1000, int regionLimitInMeters = 0);

        void CancelAll();
    }
}
