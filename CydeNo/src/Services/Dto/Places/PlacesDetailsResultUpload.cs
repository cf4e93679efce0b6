using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// A upload object result
    /// </summary>
    [DataContract(Name = "PlacesDetailsResultUpload")]
    public class PlacesDetailsResultUpload  {

        /// <summary>
        /// Gets or sets the informationto upload
        /// </summary>
        public PlaceUploadMetaData MetaData { get; set; }

        /// <summary>
        /// Gets or sets the imageId
        /// </summary>
        [DataMember(Name = "imageId")]
        public string ImageId { get; set; }

        /// <summary>
        /// Gets or sets ReviewId
        /// </summary>
        [DataMember(Name = "reviewId")]
        public string ReviewId { get; set; }
    }
}
