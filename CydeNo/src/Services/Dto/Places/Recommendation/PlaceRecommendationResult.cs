/*
 * Turns a recommendation response into SearchResult entities, keeping only items that are
 * non-null, have a position and whose type contains the place URN.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Linq;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places.Recommendation
{
    /// <summary>
    /// Recommendation result
    /// </summary>
    [DataContract(Name = "PlaceRecommendationResult")]
    public class PlaceRecommendationResult
    {
        [DataMember(Name = "items")]
        public PlaceResultItem[] Items { get; set; }

        public SearchResult[] GetAsEntities()
        {
            if (this.Items != null)
            {
                List<SearchResult> items = new List<SearchResult>();
                for (int index = 0; index < this.Items.Length; index++)
                {
                    PlaceResultItem resultItem = this.Items[index];
                    if (resultItem != null && resultItem.Position != null && resultItem.Type.Contains("urn:nlp-types:place"))
                    {
                        // The index is the item's position in the full Items array, not in the
                        // filtered list: with Items [place, null, place], the second entity gets
                        // index 2.
                        items.Add(resultItem.GetAsEntity(index));
                    }
                }
                return items.ToArray();
            }
            // Returns null, not an empty array, when the response carried no items.
            return null;
        }
    }
}
