/*
 * Finds the current country code by taking the device position and reverse geocoding it offline.
 * The code is stored in ApplicationModel, and CountryCodeRecieved is raised so listeners can read
 * CurrentCountryCode.
 */
namespace Drive.Services
{
    using System;
    using System.Device.Location;
    
    using Drive.Services.Interfaces;
    using Drive.Model;

    public class CountryCodeService : ICountryCodeService
    {
        private readonly IPositioningService positioning;

        public event EventHandler CountryCodeRecieved;
        
        public CountryCodeService()
        {
            this.positioning = ApplicationContext.Services.Positioning;
        }

        public string CurrentCountryCode { get { return ApplicationModel.Instance.CurrentCountryCode; } }
       
        /// <summary>
        /// Callers cannot await this method and learn of completion only through
        /// CountryCodeRecieved.
        /// </summary>
        public async void DetermineCountryCode()
        {
            var position = await this.positioning.GetPositionAsync();
            var geoCode = ApplicationContext.Services.CreateReverseGeoCoder();
            var result = await geoCode.ReverseGeoCode(position, ReverseGeocodingMode.Offline, 10000);
            // When geocoding finds no destination, the stored code stays as it was and no event is
            // raised.
            if (result.Destination != null)
            {
                ApplicationModel.Instance.CurrentCountryCode = result.Destination.Address.CountryCode;
                if (CountryCodeRecieved != null)
                {
                    CountryCodeRecieved(this, new EventArgs());
                }
            }
        }
    }
}
