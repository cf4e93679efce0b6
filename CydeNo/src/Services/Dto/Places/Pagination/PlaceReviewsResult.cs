/*
 * Converts a deserialized page of place reviews into a PaginableCollection of ReviewContent
 * entities. Offset, Total and Next are copied, but Create is not. Each non-null review is mapped
 * field by field, and Supplier and Via are converted through their own GetAsEntity methods when
 * present.
 */
using System.Linq;
using System.Runtime.Serialization;
using CydeNo.Services.Dto.Places.Place;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Pagination
{
    /// <summary>
    /// Class that represents place reviews in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceReviewsResult")]
    public class PlaceReviewsResult : PlaceResultPaginableCollection<PlaceDetailsResultReview>
    {
        /// <summary>
        /// Gets a PaginableCollection&lt;Place.ReviewContent&gt; from nested datatypes
        /// </summary>
        /// <returns>Collection with reviews</returns>
        public PaginableCollection<ReviewContent> GetAsEntity()
        {
            PlaceResultPaginableCollection<PlaceDetailsResultReview> response = this;
            PaginableCollection<ReviewContent> list = new PaginableCollection<ReviewContent>
            {
                Offset = response.Offset,
                Total = response.Total,
                Next = response.Next
            };

            // A null Items array raises no exception; the returned collection then holds only the
            // paging values.
            if (response.Items != null) {
                // User is always set to a new Link, even when the review has no user. In that case
                // its Id and Title are empty strings rather than null, so callers can read User
                // without a null check.
                list.Items = response.Items
                    .Where(item => item != null)
                    .Select(item => new ReviewContent
                    {
                        Attribution = item.Attribution,
                        Date = item.Date,
                        Description = item.Description,
                        Rating = item.Rating,
                        Supplier = item.Supplier != null ? item.Supplier.GetAsEntity() : null,
                        Title = item.Title,
                        User = new Link
                        {
                            Id = item.User != null ? item.User.Id : string.Empty,
                            Title = item.User != null ? item.User.Title : string.Empty
                        },
                        Via = item.Via != null ? item.Via.GetAsEntity() : null
                    })
                    .ToArray();
            }

            return list;
        }
    }
}
