/*
 * Coordinates of a teaser location; the wire names are "lon" and "lat", read as doubles into
 * Longitude and Latitude.
 */
using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Ads
{
    [DataContract(Name = "TeaserPositionResponse")]
    public class TeaserPositionResponse
    {
        [DataMember(Name = "lon")]
        public double Longitude { get; set; }

        [DataMember(Name = "lat")]
        public double Latitude { get; set; }
    }
}
