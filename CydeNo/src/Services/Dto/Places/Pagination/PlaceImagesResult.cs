/*
 * Converts a deserialized page of place images into a PaginableCollection of ImageContent
 * entities. Offset, Total, Next and Create are copied as received. An image is kept only if both
 * the item and its Dimensions are present, and its Supplier and Dimensions are built through their
 * own GetAsEntity calls. A missing Items array raises a DataException instead of returning an
 * empty page.
 */
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using CydeNo.Services.Dto.Places.Place;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Pagination
{
    /// <summary>
    /// Class that represents place images in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceImagesResult")]
    public class PlaceImagesResult : PlaceResultPaginableCollection<PlaceDetailsResultImage>
    {
        /// <summary>
        /// Gets a PaginableCollection&lt;ImageContent&gt; from nested datatypes
        /// </summary>
        /// <returns>Collection with images</returns>
        public PaginableCollection<ImageContent> GetAsEntity()
        {
            PlaceResultPaginableCollection<PlaceDetailsResultImage> response = this;
            PaginableCollection<ImageContent> list = new PaginableCollection<ImageContent>
            {
                Offset = response.Offset,
                Total = response.Total,
                Next = response.Next,
                Create = response.Create
            };

            if (response.Items != null) {
                // Items without Dimensions are skipped along with null items. For 3 images where
                // one lacks Dimensions, 2 entities result, while Total keeps the server's figure.
                list.Items = response.Items
                    .Where(item => item != null && item.Dimensions != null)
                    .Select(item => new ImageContent
                    {
                        Attribution = item.Attribution,
                        Href = item.Href,
                        Supplier = item.Supplier != null ? item.Supplier.GetAsEntity() : null,
                        Dimensions = item.Dimensions != null ? item.Dimensions.GetAsEntity() : null,
                        Id = item.Id
                    }).ToArray();
            }
            else {
                throw new System.Data.DataException();
            }

            return list;
        }
    }
}
