using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Class that represents a location in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceResultLocation")]
    public class PlaceResultLocation
    {
        /// <summary>
        /// Gets or sets position
        /// </summary>
        [DataMember(Name = "displayPosition")]
        public double[] Position { get; set; }

        /// <summary>
        /// Gets or sets boundingBox
        /// </summary>
        [DataMember(Name = "bbox")]
        public double[] BoundingBox { get; set; }

        /// <summary>
        /// Gets or sets title
        /// </summary>
        [DataMember(Name = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets address
        /// </summary>
        [DataMember(Name = "address")]
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets moved
        /// </summary>
        [DataMember(Name = "moved")]
        public bool Moved { get; set; }
    }
}
