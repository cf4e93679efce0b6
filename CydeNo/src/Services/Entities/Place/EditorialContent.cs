namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Base class of ReviewContent. PlaceDetailsResultReview.GetAsEntity fills it through
    /// ApplyValues before setting the review fields.
    /// </summary>
    public class EditorialContent
    {
        /// <summary>
        /// The content of the review
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Language in which the review is made
        /// </summary>
        public string Language { get; set; }

        /// <summary>
        /// How to attribute for the information
        /// </summary>
        public string Attribution { get; set; }

        /// <summary>
        /// Editorial description supplier
        /// </summary>
        public SupplierLink Supplier { get; set; }

        public Link Via { get; set; }
    }
}
