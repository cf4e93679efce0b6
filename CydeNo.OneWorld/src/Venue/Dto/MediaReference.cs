using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the structure of data required for modeling the mediareference.
    /// </summary>
    [DataContract]
    public class MediaReference
    {
        #region Properties

        /// <summary>
        /// Gets or sets the center co-ordinates of mediareference.
        /// </summary>
        [DataMember(Name = "center")]
        public GeoCoordinates Center { get; set; }

        /// <summary>
        /// Gets or sets the default icon url.
        /// </summary>
        [DataMember(Name = "defaultIconUrl")]
        public string IconUrl { get; set; }

        #endregion // Properties
    }
}
