using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// A category
    /// </summary>
    [DataContract(Name = "PlaceCategoryMediaType")]
    public class PlaceCategoryMediaType
    {
        /// <summary>
        /// Gets or sets Id
        /// </summary>
        [DataMember(Name = "categoryId")]
        public string CategoryId { get; set; }
        
        /// <summary>
        /// Gets or sets Title
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets IconBaseUrl
        /// </summary>
        [DataMember(Name = "icon")]
        public string Icon { get; set; }

        /// <summary>
        /// Convert dto member to entity member
        /// </summary>
        /// <returns>
        /// Category entity
        /// </returns>
        public Category GetAsEntity()
        {
            // Maps categoryId to Id and name to Title. Only the raw icon string is kept as
            // IconUrl, and no icon info is built or attached.
            return new Category
            {
                Id = this.CategoryId,
                Title = this.Name,
                IconUrl = this.Icon
            };
        }
    }
}
