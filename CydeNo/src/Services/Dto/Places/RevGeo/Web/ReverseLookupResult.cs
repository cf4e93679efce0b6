using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.RevGeo.Web
{
    /// <summary>
    /// Reverse geocoding result
    /// </summary>
    [DataContract]
    public class ReverseLookupResult
    {
        /// <summary>
        /// Total number of results match
        /// </summary>
        [DataMember(Name = "resultsTotal")]
        public int ResultTotal { get; set; }

        /// <summary>
        /// Result status code
        /// </summary>
        [DataMember(Name = "resultCode")]
        public string ResultCode { get; set; }

        /// <summary>
        /// Result description
        /// </summary>
        [DataMember(Name = "resultDescription")]
        public string ResultDescription { get; set; }
        /// <summary>
        /// Array with all matching pois for the given request
        /// </summary>
        [DataMember(Name = "places")]
        public ReverseLookupPlace[] Places { get; set; }

        /// <summary>
        /// Convert this result in wrapper.Place.Place object
        /// </summary>
        /// <returns></returns>
        public Entities.Place.Place[] GetAsEntity()
        {
            // Never returns null. When Places is null or empty, the result is an empty array.
            var output = new List<Entities.Place.Place>();
            if (this.Places != null)
            {
                // Makes one entity per place, in response order, with no filtering. Elements of
                // Places are expected to be non-null.
                output.AddRange(this.Places.Select(place => place.GetAsEntity()));
            }
            return output.ToArray();
        }
    }
}
