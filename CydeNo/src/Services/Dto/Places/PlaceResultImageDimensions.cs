using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Class that represents image dimensions
    /// </summary>
    [DataContract(Name = "PlaceResultImageDimensions")]
    public class PlaceResultImageDimensions
    {
        /// <summary>
        /// Gets or sets thumbnail path
        /// </summary>
        [DataMember(Name = "w99-h99-c")]
        public string Thumbnail { get; set; }

        /// <summary>
        /// Gets or sets fullscreen path
        /// </summary>
        [DataMember(Name = "w800-h800")]
        public string Fullscreen { get; set; }

        /// <summary>
        /// Gets ImageDimensions Entity
        /// </summary>
        /// <returns>
        /// ImageDimensions entity
        /// </returns>
        public ImageDimensions GetAsEntity() {
            // Both paths are copied as read. Each one stays null when its exact JSON key,
            // "w99-h99-c" or "w800-h800", is absent.
            return new ImageDimensions
            {
                Thumbnail = this.Thumbnail,
                Fullscreen = this.Fullscreen
            };
        }
    }
}
