/*
 * Turns an ILocation into the app's Destination entity and supplies a current position. Conversion
 * copies the address fields, converts the coordinate with GeoHelper, and derives a type and
 * category id from the location. GetCurrentPosition prefers the positioning service's fix and
 * falls back to the model's last known map center.
 */
using System.Device.Location;
using Nokia.CALTATO;
using Drive.Entities;
using Drive.Model;
using Drive.Model.Interfaces;

namespace Drive.Utils
{
    public class LocationHelper
    {
        private static IApplicationModel applicationModel = Drive.Model.ApplicationModel.Instance;

        public static Destination ConvertToDestination(ILocation location)
        {
            return GetDestinationFromFinderResult(location);
        }
        public static GeoCoordinate GetCurrentPosition()
        {
            // Position is null without a fix, and then the last map center is used. The result is
            // null only if both are null.
            var position = (ApplicationContext.Services.Positioning.Position ??
                Drive.Model.ApplicationModel.Instance.LastKnownMapCenter);
            return position;
        }
        private static Destination GetDestinationFromFinderResult(ILocation location)
        {
            GeoCoordinate coordinates = GeoHelper.ToSystemCoordinates(location.GeoCoordinate);

            return new Destination
            {
                Address = new Address
                {
                    City = location.CityName,
                    Country = CountryHelper.GetCountryByCountryCode(location.CountryCode, true),
                    CountryCode = location.CountryCode,
                    StateCode = location.StateCode,
                    District = location.DistrictName,
                    HouseNumber = location.HouseNumber,
                    PostCode = location.PostalCode,
                    StreetName = location.StreetName,
                    Township = location.TownshipName
                },
                Position = coordinates,
                CategoryId = GetCategoryIdByLocation(location),
                Type = GetDestinationTypeByLocation(location),
                Title = location.PlaceName
            };
        }

        /// <summary>
        /// Point locations map to MyCar. A location with neither street nor place name is City when
        /// CityName is set and Country otherwise, and anything else is Street.
        /// </summary>
        private static string GetDestinationTypeByLocation(ILocation location)
        {
            if (location.Type == LocationType.LT_POINT)
                return Entities.Destination.DestinationType.MyCar;

            if (string.IsNullOrEmpty(location.StreetName) && string.IsNullOrEmpty(location.PlaceName))
            {
                if (string.IsNullOrEmpty(location.CityName))
                    return "Country";
                return "City";
            }

            return "Street";
        }

        private static int GetCategoryIdByLocation(ILocation location)
        {
            int placeCategory = 0;
            int defaultCategoryId = 9000284;
            
            // A null, empty or non-numeric id falls back to the default: "123" yields 123, while
            // "abc" yields 9000284.
            if (!int.TryParse(location.PlaceCategoryId, out placeCategory))
            {
                placeCategory = defaultCategoryId;
            }

            return placeCategory;
        }
    }
}
