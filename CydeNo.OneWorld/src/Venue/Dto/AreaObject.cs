using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Area object of the venue that confirms the space covered by the venue.
    /// </summary>
    [DataContract]
    public class AreaObject : SpatialObject
    {
        #region Properties

        /// <summary>
        /// Gets or sets the collection of names of the venue.
        /// </summary>
        [DataMember(Name = "names")]
        public Dictionary<string, string> Names { get; set; }

        /// <summary>
        /// Gets the name of a venue.
        /// </summary>
        public string DefaultName => this.Names != null && this.Names.Values.Count > 0 ? this.Names.Values.First() : string.Empty;
        #endregion // Properties
    }
}
