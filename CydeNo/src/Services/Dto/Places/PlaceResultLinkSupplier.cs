using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;
using CydeNo.Extensions;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Class that represents a Supplier link item in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceResultLinkSupplier")]
    public class PlaceResultLinkSupplier : PlaceResultLink
    {
        /// <summary>
        /// Gets SupplierLink Entity
        /// </summary>
        /// <returns>
        /// PlaceResultLinkSupplier entity
        /// </returns>
        public SupplierLink GetAsEntity()
        {
            // With a null or empty Icon, no icon info is built, and Icon, SmallIcon and BigIcon
            // all stay null.
            PlacesIconInfo iconInfo = !string.IsNullOrEmpty(this.Icon) ? new PlacesIconInfo(this.Icon) : null;
            ManagedIconInfo mii = iconInfo != null ? iconInfo.BuildIconInfo() : null;
            return new SupplierLink
            {
                Title = this.Title,
                Href = this.Href,
                Type = this.Type,
                Icon = mii,
                SmallIcon = !string.IsNullOrEmpty(this.Icon) ? this.Icon + ".wp8_light.small.png" : null,
                BigIcon = !string.IsNullOrEmpty(this.Icon) ? this.Icon + ".wp8_light.large.png" : null,
            };
        }
    }
}
