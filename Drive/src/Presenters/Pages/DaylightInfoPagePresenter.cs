/*
 * Gives a debug daylight page the current position. Latitude and Longitude read the positioning
 * service's position on each access and format it with the default ToString, which follows the
 * current culture's number format.
 */
using System;
using Drive.Services;
using Drive.Pages.Debug.Interfaces;
using Drive.Presenters.Pages.Interfaces;
using Drive.Services.Interfaces;
using GeoCoordinate = System.Device.Location.GeoCoordinate;

namespace Drive.Presenters.Pages
{
    public class DaylightInfoPagePresenter : IDaylightInfoPagePresenter
    {
        private readonly IDaylightInfoPage daylightInfoPage;
        private readonly IPositioningService positioningService;

        public DaylightInfoPagePresenter(IDaylightInfoPage page)
        {
            daylightInfoPage = page;
            positioningService = ApplicationContext.Services.Positioning;
        }

        /// <summary>
        /// Reads the live position on every get, so nothing is cached between reads.
        /// </summary>
        public string Latitude { get { return positioningService.Position.Latitude.ToString(); } }

        public string Longitude { get { return positioningService.Position.Longitude.ToString(); } }

        private string showDegrees(double value)
        {
            long degrees = (long)value;
            double minutes = Math.Abs(value - degrees) * 60;
            long minutesLong = (long)minutes;
            long secondsLong = (long)(Math.Abs(minutes - minutesLong) * 60);
            return degrees + ":" + minutesLong + ":" + secondsLong;
        }
    }
}
