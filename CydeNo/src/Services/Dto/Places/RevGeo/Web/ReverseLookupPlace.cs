/*
 * Converts one reverse-geocoding result into a Place entity. The title is always copied. A
 * GeoCoordinate is built only when both location and position are present. Address fields are
 * copied only when an address was returned, and street and house number come from the optional
 * thoroughfare. Any missing part leaves the matching Place property unset.
 */
using System.Runtime.Serialization;
using System.Device.Location;
using CydeNo.OneWorld;

namespace CydeNo.Services.Dto.Places.RevGeo.Web
{
    /// <summary>
    /// Reverse geocode place information
    /// </summary>
    [DataContract]
    public class ReverseLookupPlace
    {
        [DataMember(Name = "location")]
        public ReverseLookupLocation Location { get; set; }

        [DataMember(Name = "language")]
        public string Language { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "address")]
        public ReverseLookupAddress Address { get; set; }

        /// <summary>
        /// Convert this entity in wrapper.Place.Place
        /// </summary>
        /// <returns></returns>
        public Entities.Place.Place GetAsEntity()
        {
            var place = new Entities.Place.Place { Title = Title };

            if(this.Location != null && this.Location.Position != null)
            {
                // Latitude and longitude are passed in that order, the order GeoCoordinate's
                // constructor takes.
                place.Location = new GeoCoordinate(this.Location.Position.Latitude, this.Location.Position.Longitude);
            }

            if (this.Address != null)
            {
                var rLAddress = this.Address;
                // CountryName comes from the response's "country" member and City from its "City"
                // member.
                place.Address = new Address()
                                    {
                                        City = rLAddress.City,
                                        CountryCode = rLAddress.CountryCode,
                                        State = rLAddress.State,
                                        CountryName = rLAddress.Country,
                                        District = rLAddress.District,
                                        PostalCode = rLAddress.PostalCode,
                                    };

                // Street and house number stay unset when the response has no thoroughfare.
                if (rLAddress.Thoroughfare != null)
                {
                    place.Address.Street = rLAddress.Thoroughfare.Name;
                    place.Address.HouseNumber = rLAddress.Thoroughfare.Number;
                }
                
            }
            return place;
        }
    }

}
