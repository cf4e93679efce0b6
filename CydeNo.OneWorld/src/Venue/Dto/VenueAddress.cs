using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the structure of data required for modeling the address of a venue.
    /// </summary>
    [DataContract]
    public class VenueAddress
    {
        #region Properties

        /// <summary>
        /// Gets or sets the postal code of the venue.
        /// </summary>
        [DataMember(Name = "postalCode")]
        public string PostalCode { get; set; }

        /// <summary>
        /// Gets or sets the country code of the venue.
        /// </summary>
        [DataMember(Name = "countryCode")]
        public string CountryCode { get; set; }

        /// <summary>
        /// Gets or sets the house number of the venue.
        /// </summary>
        [DataMember(Name = "houseNumber")]
        public string HouseNumber { get; set; }

        /// <summary>
        /// Gets or sets the name of the street on which the venue is located.
        /// </summary>
        [DataMember(Name = "streetName")]
        public string StreetName { get; set; }

        /// <summary>
        /// Gets or sets the name of the district where the venue is located.
        /// </summary>
        [DataMember(Name = "district")]
        public string District { get; set; }

        /// <summary>
        /// Gets or sets the name of the city where the venue is located.
        /// </summary>
        [DataMember(Name = "city")]
        public string City { get; set; }

        #endregion // Properties
    }
}
