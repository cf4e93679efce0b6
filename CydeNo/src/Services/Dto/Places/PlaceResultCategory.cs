using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Result item category 
    /// </summary>
    [DataContract(Name = "PlaceResultCategory")]
    public class PlaceResultCategory
    {
        /// <summary>
        /// Gets or sets Id
        /// </summary>
        [DataMember(Name = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets Title
        /// </summary>
        [DataMember(Name = "title")]
        public string Title { get; set; }
        
        /// <summary>
        /// Gets or sets IconBaseUrl
        /// </summary>
        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets Href
        /// </summary>
        [DataMember(Name = "href")]
        public string Href { get; set; }

        /// <summary>
        /// Gets or sets Type
        /// </summary>
        [DataMember(Name = "type")]
        public string Type { get; set; }
        
        /// <summary>
        /// Convert dto member to entity member
        /// </summary>
        /// <returns>
        /// Category entity
        /// </returns>
        public Category GetAsEntity()
        {
			// IconUrl keeps the raw icon string, while SetIcon below also attaches the icon info
			// built from that same string.
			Category category = new Category
            {
                Id = this.Id,
                Title = this.Title,
                IconUrl = this.Icon,
                Href = this.Href,
                Type = this.Type
            };

            // This runs even when Icon is null or empty, so the icon info is always built and set.
            PlacesIconInfo iconInfo = new PlacesIconInfo(this.Icon);
            CydeNo.Extensions.ManagedIconInfo ii = iconInfo.BuildIconInfo();
            category.SetIcon(ii);

            return category;
        }
    }
}
