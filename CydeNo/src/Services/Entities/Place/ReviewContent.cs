namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Built by PlaceDetailsResultReview.GetAsEntity. Date is kept as the raw response string and
    /// is not parsed.
    /// </summary>
    public class ReviewContent : EditorialContent
    {
        /// <summary>
        /// The created data of the review
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Title of the review
        /// </summary>
        public string Title { get; set; }
		
        /// <summary>
        /// Rating of the review
        /// </summary>
        public double Rating { get; set; }

        /// <summary>
        /// User information for current review
        /// </summary>
        public Link User { get; set; }

        /// <summary>
        /// ID of the review
        /// </summary>
        public string Id { get; set; }
    }
}
