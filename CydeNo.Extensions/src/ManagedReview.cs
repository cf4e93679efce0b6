using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Represents a review written by an end user about a place. Can be used to represent an editorial.
    /// </summary>
    public class ManagedReview : ManagedMedia
    {
        /// <summary>
        /// Kept alongside the base media reference to reach review-only members.
        /// </summary>
        private readonly Nokia.CALTATO.Review review;

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedReview"/> class.
        /// </summary>
        public ManagedReview()
            : this(new Nokia.CALTATO.Review())
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedReview"/> class by wrapping an <see cref="Nokia.NMAA.Review"/> instance.
        /// </summary>
        /// <param name="review"><see cref="Nokia.NMAA.Review"/> instance.</param>
        internal ManagedReview(Nokia.CALTATO.Review review)
            : base(review)
        {
            this.review = review;
        }

        /// <summary>
        /// Gets the original review submission date.
        /// </summary>
        public string Date
        {
            get { return this.review.Date; }
        }

        /// <summary>
        /// Gets a free-form description being review.
        /// </summary>
        public string Description
        {
            get { return this.review.Description; }
        }

        /// <summary>
        /// Gets the language of Title and Description if specified.
        /// </summary>
        public string Language
        {
            get { return this.review.Language; }
        }

        /// <summary>
        /// Gets rating value. May be null if no rating has been provided by individual.
        /// </summary>
        public double? Rating
        {
            // Null means the reviewer gave no rating; it is not zero.
            get { return this.review.Rating; }
        }

        /// <summary>
        /// Gets a free-form title for review.
        /// </summary>
        public string Title
        {
            get { return this.review.Title; }
        }

        /// <summary>
        /// Gets link pointing to the person writing the review.
        /// </summary>
        public ManagedLinkObject User
        {
            // Always returns a wrapper, even when the native user link is null.
            get { return new ManagedLinkObject(this.review.User); }
        }
    }
}
