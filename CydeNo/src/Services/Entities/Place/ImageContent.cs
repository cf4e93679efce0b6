namespace CydeNo.Services.Entities.Place
{
    public class ImageContent
    {
        /// <summary>
        /// Content URL of the image
        /// </summary>
        public string Href { get; set; }

        /// <summary>
        /// How to attribute for the information
        /// </summary>
        public string Attribution { get; set; }

        /// <summary>
        /// Image supplier information
        /// </summary>
        public SupplierLink Supplier { get; set; }

        /// <summary>
        /// User information
        /// </summary>
        public Link User { get; set; }

        /// <summary>
        /// Link the image came through
        /// </summary>
        public Link Via { get; set; }

        /// <summary>
        /// Holds the thumbnail and fullscreen sizes as untyped objects. Readers must know the
        /// stored runtime type.
        /// </summary>
        public ImageDimensions Dimensions { get; set; }

        /// <summary>
        /// Image ID
        /// </summary>
        public string Id { get; set; }
    }
}
