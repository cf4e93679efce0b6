using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the structure of data required for modeling the accessors.
    /// </summary>
    [DataContract]
    public class Accessor : SpatialObject
    {
        #region Properties

        /// <summary>
        /// Gets or sets the list of paths in which each path contains array of coordinates i.e. latitude and longitude.
        /// </summary>
        [DataMember(Name = "polygon")]
        public List<double[]> Paths { get; set; }

        #endregion // Properties
    }
}
