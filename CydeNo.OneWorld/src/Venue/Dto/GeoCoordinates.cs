using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the structure of data required for modeling the GeoCoordinates.
    /// </summary>
    [DataContract]
    public class GeoCoordinates
    {
        #region Properties

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        [DataMember(Name = "lat")]
        public double Latitude { get; set; }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        [DataMember(Name = "lon")]
        public double Longitude { get; set; }

        #endregion // Properties
    }
}
