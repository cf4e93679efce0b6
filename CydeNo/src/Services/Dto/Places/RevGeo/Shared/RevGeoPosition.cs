using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places.RevGeo.Shared
{
    /// <summary>
    /// Position of a given poi
    /// </summary>
    [DataContract]
    public class RevGeoPosition
    {
        /// <summary>
        /// Latitude part
        /// </summary>
        [DataMember(Name = "latitude")]
        public double Latitude { get; set; }

        /// <summary>
        /// Longitude part
        /// </summary>
        [DataMember(Name = "longitude")]
        public double Longitude { get; set; }
    }
}
