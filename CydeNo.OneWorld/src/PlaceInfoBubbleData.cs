using System;
using System.Windows;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents info bubble data for a <see cref="Place"/>.
    /// </summary>
    [DataContract(Name = "PlaceInfoBubbleData")]
    [InfoBubbleType(typeof(PlaceBubble))]
    public class PlaceInfoBubbleData : PositionInfoBubbleData
    {
        /// <summary>
        /// placeholder for a default Rating value (-1d) which suppresses 
        /// ratings display - necessary when the Rating changes dynamically
        /// </summary>
        protected const double DisableRatings = -1;

        /// <summary>
        /// Place rating, set to -1 to suppress showing of Ratings stars
        /// </summary>
        private double rating = DisableRatings;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceInfoBubbleData"/> class.
        /// </summary>
        public PlaceInfoBubbleData()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceInfoBubbleData"/> class.
        /// </summary>
        /// <param name="settings">MapsSDK settings.</param>
        /// <param name="placeId">Place ID.</param>
        public PlaceInfoBubbleData(IMapSettings settings, string placeId)
            : base(settings)
        {
            // The place ID is stored as given; null is not rejected.
            this.PlaceId = placeId;
        }

        /// <summary>
        /// Gets or sets the place id.
        /// </summary>
        [DataMemberAttribute]
        public string PlaceId { get; set; }

        /// <summary>
        /// Gets or sets the rating.
        /// </summary>
        [DataMemberAttribute(Name = "rating")]
        public virtual double Rating
        {
            get
            {
                return this.rating;
            }

            set
            {
                // Setting the same value raises no notifications. RatingVisibility is raised too
                // because it is derived from Rating.
                if (!this.rating.Equals(value))
                {
                    this.rating = value;
                    this.OnPropertyChanged("Rating");
                    this.OnPropertyChanged("RatingVisibility");
                }
            }
        }

        /// <summary>
        /// Gets the rating visibility.
        /// </summary>
        [IgnoreDataMember]
        public Visibility RatingVisibility
        {
            get
            {
                // Any negative rating, including the -1 default, hides the stars.
                return (this.Rating < 0) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
