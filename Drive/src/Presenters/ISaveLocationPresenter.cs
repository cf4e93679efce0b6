/*
 * Contract with one call that takes the invoking ApplicationPage and a map centre GeoCoordinate.
 */
using System.Device.Location;
using Drive.FrameworkExtensions;

namespace Drive.Presenters
{
    public interface ISaveLocationPresenter
    {
        void SaveCurrentLocationToFavorites(ApplicationPage invokingPage, GeoCoordinate mapCenter);
    }
}
