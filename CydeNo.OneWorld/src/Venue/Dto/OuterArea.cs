using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the subgroup space of the area. 
    /// </summary>
    [DataContract]
    public class OuterArea : AreaObject
    {
        #region Properties

        /// <summary>
        /// Gets the synonym of the space.
        /// </summary>
        public string Synonym => this.Synonyms != null && this.Synonyms.Values.Count > 0 ? this.Synonyms.Values.First() : string.Empty;

        /// <summary>
        /// Gets or sets the collection of spynonyms associated with the space.
        /// </summary>
        [DataMember(Name = "synonym")]
        public Dictionary<string, string> Synonyms { get; set; }

        /// <summary>
        /// Gets or sets the list of paths in which each path contains array of coordinates i.e. latitude and longitude.
        /// </summary>
        [DataMember(Name = "polygon")]
        public List<double[]> Paths { get; set; }

        /// <summary>
        /// Gets or sets the list of spaces related to the area spacific to a group.
        /// </summary>
        [DataMember(Name = "spaces")]
        public List<Space> Spaces { get; set; }

        /// <summary>
        /// Gets or sets the center coordinate of this space.
        /// </summary>
        [DataMember(Name = "center")]
        public System.Device.Location.GeoCoordinate Center { get; set; }

        /// <summary>
        /// Gets and sets the list of accessorRefs in this space.
        /// </summary>
        [DataMember(Name = "accessorRefs")]
        public List<SpatialObject> AccessorRefs { get; set; }
        #endregion // Properties
    }
}
