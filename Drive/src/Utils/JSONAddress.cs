using System;
using System.Runtime.Serialization;


namespace Drive.Utils
{
    /// <summary>
    /// Data contract for one geocoding result. Every field, coordinates included, is kept as a
    /// string, so callers parse latitude and longitude themselves and must expect null for any
    /// member absent from the payload.
    /// </summary>
    [DataContract]
    public class JSONAddress
    {
        /// <summary>
        /// City name
        /// </summary>
        [DataMember] public string addrCityName { get; set; }
        /// <summary>
        /// Township name
        /// </summary>
        [DataMember] public string addrTownshipName { get; set; }

        /// <summary>
        /// Country name
        /// </summary>
        [DataMember] public string addrCountryName { get; set; }

        /// <summary>
        /// County name
        /// </summary>
        [DataMember] public string addrCountyName { get; set; }

        /// <summary>
        /// Country code
        /// </summary>
        [DataMember] public string addrCountryCode { get; set; }

        /// <summary>
        /// State code in USA or Canada
        /// </summary>
        [DataMember] public string addrStateCode { get; set; }

        /// <summary>
        /// District name
        /// </summary>
        [DataMember] public string addrDistrictName { get; set; }

        /// <summary>
        /// Postal code
        /// </summary>
        [DataMember] public string addrPostalCode { get; set; }

        /// <summary>
        /// Street name
        /// </summary>
        [DataMember] public string addrStreetName { get; set; }


        /// <summary>
        /// Street number info
        /// </summary>
        [DataMember] public string addrHouseNumber { get; set; }

        /// <summary>
        /// Title of geocoding result
        /// </summary>
        [DataMember] public string title { get; set; }

        /// <summary>
        /// Type label
        /// </summary>
        [DataMember] public string type { get; set; }

        /// <summary>
        /// Latitude in degree
        /// </summary>
        [DataMember] public string geoLatitude { get; set; }

        /// <summary>
        /// Longitude in degree
        /// </summary>
        [DataMember] public string geoLongitude { get; set; }

        /// <summary>
        /// Id of the place
        /// </summary>
        [DataMember] public string placesId { get; set; }
    }
}
