namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Provider information
    /// </summary>
    public class SupplierLink : Link
    {
        /// <summary>
        /// Url to the small representation of the supplier logo
        /// </summary>
        public string SmallIcon { get; set; }

        /// <summary>
        /// Url to the large representation of the supplier logo
        /// </summary>
        public string BigIcon { get; set; }
    }
}
