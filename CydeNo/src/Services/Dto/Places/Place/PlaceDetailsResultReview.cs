/*
 * Maps one review from the place details response, read through data contract names such as "date"
 * and "rating", into a ReviewContent entity. GetAsEntity first lets the editorial base class fill
 * the shared fields, then copies the review's own fields and turns the nested user into a Link.
 */
using System.Runtime.Serialization;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Place
{
    /// <summary>
    /// Single review returned by Details service
    /// </summary>
    [DataContract(Name = "PlaceDetailsResultReview")]
    public class PlaceDetailsResultReview : PlaceDetailsResultEditorial
    {
        [DataMember(Name = "date")]
        public string Date { get; set; }

        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "rating")]
        public double Rating { get; set; }

        [DataMember(Name = "user")]
        public PlaceDetailsResultUser User { get; set; }
        [DataMember(Name = "id")]
        public string Id { get; set; }

        public ReviewContent GetAsEntity()
        {
            var review = new ReviewContent();
            // Runs first so the EditorialContent part of the review is filled before the
            // review-specific fields are set.
            base.ApplyValues(review);

            review.Date = this.Date;
            review.Rating = this.Rating;
            review.Title = this.Title;
            review.Id = this.Id;
            // With no user in the response, review.User stays null instead of becoming an empty
            // Link.
            if (this.User != null)
            {
                review.User = new Link{Id = this.User.Id, Title = this.User.Title};
            }

            return review;
        }
    }

    /// <summary>
    /// Only the user's id and title are read, and GetAsEntity copies both into a Link.
    /// </summary>
    [DataContract(Name = "PlaceDetailsResultUser")]
    public class PlaceDetailsResultUser
    {
        [DataMember(Name = "id")]
        public string Id { get; set;}

        [DataMember(Name = "title")]
        public string Title { get; set; }
    }


}
