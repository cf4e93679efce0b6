using System.Runtime.InteropServices.WindowsRuntime;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Wraps the native rating data for a place; the values are read live from the native object.
    /// </summary>
    public class ManagedRatings
    {
        private readonly Nokia.CALTATO.Ratings ratings;

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedRatings"/> class.
        /// </summary>
        public ManagedRatings()
        {
            this.ratings = new Nokia.CALTATO.Ratings();
        }

        /// <summary>
        /// Constructor. Initializes a new instance of the <see cref="ManagedRatings"/> class by wrapping an <see cref="Nokia.NMAA.Ratings"/> instance.
        /// </summary>
        /// <param name="ratings"><see cref="Nokia.NMAA.Ratings"/> instance.</param>
        internal ManagedRatings(Nokia.CALTATO.Ratings ratings)
        {
            this.ratings = ratings;
        }

        /// <summary>
        /// Gets The average rating value.
        /// </summary>
        public double Average
        {
            get { return this.ratings.Average; }
        }

        /// <summary>
        /// Gets The total number of reviews that were submitted.
        /// </summary>
        public int Count
        {
            // The native count is narrowed to int; a value above int.MaxValue would wrap to a
            // negative number.
            get { return (int)this.ratings.Count; }
        }
    }
}
