/*
 * Reads a paginated place search response and turns its items into two kinds of entities.
 * GetAsEntities keeps positioned items whose type contains the place URN and builds SearchResult
 * objects. GetExploreAsEntities keeps items whose type contains the search URN and builds
 * ExploreResult objects.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Search
{
    /// <summary>
    /// Single search result
    /// </summary>
    [DataContract(Name = "PlaceSearchResult")]
    public class PlaceSearchResult
    {
        [DataMember(Name = "results")]
        public PlaceResultPaginableCollection<PlaceResultExploreItem> Results { get; set; }

        public SearchResult[] GetAsEntities()
        {
            if (this.Results.Items != null)
            {
                List<SearchResult> items = new List<SearchResult>();
                for (int index = 0; index < this.Results.Items.Length; index++)
                {
                    PlaceResultItem resultItem = this.Results.Items[index];
                    if (resultItem != null && resultItem.Position != null && resultItem.Type.Contains("urn:nlp-types:place"))
                    {
                        // The index passed on is the position in the unfiltered Items array, so
                        // skipped items leave gaps: with [place, null, place], the entities get 0
                        // and 2.
                        items.Add(resultItem.GetAsEntity(index));
                    }

                }
                return items.ToArray();
            }
            // A missing item array throws here, whereas GetExploreAsEntities returns null in the
            // same case.
            throw new System.Exception();
        }

        public ExploreResult[] GetExploreAsEntities()
        {
            if (Results.Items != null)
            {
                // Items in this branch need no position, unlike those kept by GetAsEntities.
                return Results.Items
                    .Where(item => item != null && item.Type.Contains("urn:nlp-types:search"))
                    .Select(item => item.GetAsEntity())
                    .ToArray();
            }

            return null;
        }
    }
}
