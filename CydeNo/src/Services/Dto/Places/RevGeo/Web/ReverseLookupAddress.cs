using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places.RevGeo.Web
{
    /// <summary>
    /// Reverse geocoding address attributes
    /// </summary>
    [DataContract]
    public class ReverseLookupAddress
    {
        /// <summary>
        /// Thoroughfare information
        /// </summary>
        [DataMember(Name = "thoroughfare")]
        public ReverseLookupThoroughfare Thoroughfare { get; set; }
        /// <summary>
        /// Postal code like city zip code
        /// </summary>
        [DataMember(Name = "postCode")]
        public string PostalCode { get; set; }
        /// <summary>
        /// District name
        /// </summary>
        [DataMember(Name = "district")]
        public string District { get; set; }
        /// <summary>
        /// Name of the city
        /// </summary>
        [DataMember(Name = "City")]
        public string City { get; set; }

        /// <summary>
        /// Country code
        /// </summary>
        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }

        /// <summary>
        /// State
        /// </summary>
        [DataMember(Name = "state")]
        public string State { get; set; }

        /// <summary>
        /// Country
        /// </summary>
        [DataMember(Name = "country")]
        public string Country { get; set; }
    }
}
