/*
 * Converts a deserialized page of editorial items into a PaginableCollection of EditorialContent
 * entities. Offset, Total and Next are copied as received. Each non-null item is then mapped field
 * by field, and its Supplier and Via links go through their own GetAsEntity methods when present.
 */
using System.Linq;
using System.Runtime.Serialization;
using CydeNo.Services.Dto.Places.Place;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Pagination
{
    /// <summary>
    /// Class that represents place editorials in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceEditorialsResult")]
    public class PlaceEditorialsResult : PlaceResultPaginableCollection<PlaceDetailsResultEditorial>
    {
        /// <summary>
        /// Gets a PaginableCollection&lt;Place.EditorialContent&gt; from nested datatypes
        /// </summary>
        /// <returns>Collection with editorials</returns>
        public PaginableCollection<EditorialContent> GetAsEntity()
        {
            PlaceResultPaginableCollection<PlaceDetailsResultEditorial> response = this;
            PaginableCollection<EditorialContent> list = new PaginableCollection<EditorialContent>
            {
                Offset = response.Offset,
                Total = response.Total,
                Next = response.Next
            };

            // When Items is null, no exception is raised and the result carries only the paging
            // values.
            if (response.Items != null) {
                // Null entries are dropped, so a page of 5 items with one null yields 4 entities
                // while Total still reports the received count.
                list.Items = response.Items
                    .Where(item => item != null)
                    .Select(item => new EditorialContent
                    {
                        Attribution = item.Attribution,
                        Description = item.Description,
                        Supplier = item.Supplier != null ? item.Supplier.GetAsEntity() : null,
                        Via = item.Via != null ? item.Via.GetAsEntity() : null
                    }).ToArray();
            }

            return list;
        }
    }
}
