using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places.RevGeo.Web
{
    /// <summary>
    /// Thoroughfare information
    /// </summary>
    [DataContract]
    public class ReverseLookupThoroughfare
    {
        /// <summary>
        /// House number
        /// </summary>
        [DataMember(Name = "number")]
        public string Number { get; set; }

        /// <summary>
        /// Street name
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }
    }
}
