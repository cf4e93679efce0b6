using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// A review upload object
    /// </summary>
    [DataContract(Name = "PlaceReviewUpload")]
    public class PlaceReviewUpload
    {
        /// <summary>
        /// Gets or sets the rating
        /// </summary>
        [DataMember(Name = "rating")]
        public int Rating { get; set; }

        /// <summary>
        /// Gets or sets the title
        /// </summary>
        [DataMember(Name = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description
        /// </summary>
        [DataMember(Name = "description")]
        public string Description { get; set; }
    }
}
