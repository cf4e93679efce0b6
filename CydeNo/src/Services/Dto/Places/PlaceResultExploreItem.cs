using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Class that represents a explore category item in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceResultExploreItem")]
    public class PlaceResultExploreItem : PlaceResultItem
    {
        /// <summary>
        /// Gets or sets The href value
        /// </summary>
        [DataMember(Name = "places")]
        public string Places { get; set; }

        /// <summary>
        /// Gets or sets The weight value
        /// </summary>
        [DataMember(Name = "weight")]
        public double Weight { get; set; }

        /// <summary>
        /// Gets ExploreResult Entity
        /// </summary>
        /// <returns>
        /// ExploreResult entity
        /// </returns>
        public ExploreResult GetAsEntity()
        {
            // This method hides the base GetAsEntity. Calls through a PlaceResultItem reference
            // still get a SearchResult.
            ExploreResult exploreResult = new ExploreResult
            {
                Type = this.Type,
                Title = this.Title,
                IconBaseUrl = this.Icon,
                IconUrl = this.Icon + ".wp8.filter.png",
                Href = this.Places,
                Weight = this.Weight,
            };

            return exploreResult;
        }
    }
}
