using System.Collections.Generic;
using System.Device.Location;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the structure of data required for modeling the level.
    /// </summary>
    [DataContract]
    public class Level
    {
        #region Properties

        /// <summary>
        /// Gets or sets the list of outer areas.
        /// </summary>
        [DataMember(Name = "outerAreas")]
        public List<OuterArea> OuterAreas { get; set; }

        /// <summary>
        /// Gets or sets the list of polylines that represent the outer areas of this level.
        /// </summary>
        public List<Polyline> MapPolylines { get; set; }

        /// <summary>
        /// Gets or sets the center of all the outer areas.
        /// </summary>
        public GeoCoordinate Center { get; set; }

        /// <summary>
        /// Gets or sets the tiles of the level.
        /// </summary>
        [DataMember(Name = "tiles")]
        public List<int[]> Tiles { get; set; }

        /// <summary>
        /// Gets or sets the available quad keys of this level mapped against their zoom level.
        /// </summary>
        /// <remarks>
        /// There can be more than one quad key for a zoom level if the building spans across the anti-meridian.
        /// </remarks>
        public Dictionary<int, List<string>> ZoomLevelQuadKeys { get; set; }

        /// <summary>
        /// Gets the synonym of the level.
        /// </summary>
        public string Synonym => this.OuterAreas != null && this.OuterAreas.Count > 0 ? this.OuterAreas[0].Synonym : string.Empty;

        #endregion // Properties
    }
}
