/*
 * Wraps the position of one reverse-geocoding result, which ReverseLookupPlace reads when it
 * builds a place.
 */
using System.Runtime.Serialization;
using CydeNo.Services.Dto.Places.RevGeo.Shared;

namespace CydeNo.Services.Dto.Places.RevGeo.Web
{
    /// <summary>
    /// Result location
    /// </summary>
    [DataContract]
    public class ReverseLookupLocation
    {
        [DataMember(Name = "position")]
        public RevGeoPosition Position { get; set; }
    }
}
