using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Class that represents a Link in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceResultLink")]
    public class PlaceResultLink
    {
        /// <summary>
        /// Gets or sets URL of the link
        /// </summary>
        [DataMember(Name = "href")]
        public string Href { get; set; }

        /// <summary>
        /// Gets or sets Content type
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets Title of link
        /// </summary>
        [DataMember(Name = "title")]
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets Identifier of object the link is pointing to
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets URL to image of link
        /// </summary>
        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Gets Link Entity
        /// </summary>
        /// <returns>
        /// Link entity
        /// </returns>
        public Link GetAsEntity()
        {
            // Icon is exposed as IconUrl. Null fields stay null. PlaceResultItem and
            // PlaceResultLinkSupplier derive from this class, so these JSON keys are read for them
            // too.
            return new Link
            {
                Type = this.Type,
                Href = this.Href,
                Title = this.Title,
                Id = this.Id,
                IconUrl = this.Icon
            };
        }
    }
}
