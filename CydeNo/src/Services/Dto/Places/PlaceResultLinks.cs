using System.Runtime.Serialization;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Class that represents a Links in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceResultLinks")]
    public class PlaceResultLinks
    {
        /// <summary>
        /// Gets or sets Supplier
        /// </summary>
        [DataMember(Name = "supplier")]
        public PlaceResultLinkSupplier Supplier { get; set; }

        /// <summary>
        /// Gets or sets Via
        /// </summary>
        [DataMember(Name = "via")]
        public PlaceResultLink Via { get; set; }
    }
}
