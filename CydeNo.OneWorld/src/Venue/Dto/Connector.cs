using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents the structure of data required for modeling the connector.
    /// </summary>
    [DataContract]
    public class Connector
    {
        #region Properties

        /// <summary>
        /// Gets or sets the first destination.
        /// </summary>
        [DataMember(Name = "destination1")]
        public string Destination1 { get; set; }

        /// <summary>
        /// Gets or sets the second destination.
        /// </summary>
        [DataMember(Name = "destination2")]
        public string Destination2 { get; set; }

        #endregion // Properties
    }
}
