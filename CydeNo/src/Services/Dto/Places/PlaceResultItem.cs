using System;
using System.Device.Location;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using CydeNo.Services.Entities.Place;

namespace CydeNo.Services.Dto.Places
{
    /// <summary>
    /// Class that represents a Item in the search data transfer object model
    /// </summary>
    [DataContract(Name = "PlaceResultItem")]
    public class PlaceResultItem : PlaceResultLink
    {
        /// <summary>
        /// Gets or sets position
        /// </summary>
        [DataMember(Name = "position")]
        public double[] Position { get; set; }

        /// <summary>
        /// Gets or sets BoundingBox
        /// </summary>
        [DataMember(Name = "bbox")]
        public double[] BoundingBox { get; set; }
        
        /// <summary>
        /// Gets or sets Distance to center of search in meters
        /// </summary>
        [DataMember(Name = "distance")]
        public int Distance { get; set; }
        
        /// <summary>
        /// Gets or sets average rating
        /// </summary>
        [DataMember(Name = "averageRating")]
        public float AverageRating { get; set; }
        
        /// <summary>
        /// Gets or sets category
        /// </summary>
        [DataMember(Name = "category")]
        public PlaceResultCategory Category { get; set; }
        
        /// <summary>
        /// Gets or sets vicinity
        /// </summary>
        [DataMember(Name = "vicinity")]
        public string Vicinity { get; set; }
        
        /// <summary>
        /// Gets or sets whether result lay outside specified search radius
        /// </summary>
        [DataMember(Name = "distant")]
        public bool Distant { get; set; }

        /// <summary>
        /// Gets or sets capabilities of place
        /// </summary>
        [DataMember(Name = "having")]
        public string[] Having { get; set; }

        /// <summary>
        /// Gets or sets whether or not the subject is sponsored
        /// </summary>
        [DataMember(Name = "sponsored")]
        public bool Sponsored { get; set; }

        /// <summary>
        /// Gets SearchResult Entity
        /// </summary>
        /// <returns>
        /// SearchResult entity
        /// </returns>
        public SearchResult GetAsEntity()
        {
            // Vicinity line breaks become ", ", so "12 Main St\nSpringfield" turns into "12 Main
            // St, Springfield". A null or empty vicinity is passed through as it is.
            SearchResult entity = new SearchResult
            {
                Type = this.Type,
                Distance = this.Distance,
                Distant = this.Distant,
                Having = this.Having,
                Href = this.Href,
                IconBaseUrl = this.Icon,
                Sponsored = this.Sponsored,
                Title = this.Title,
                AddressFormatted = string.IsNullOrEmpty(this.Vicinity) ? this.Vicinity : this.Vicinity.Replace("\n", ", ")
            };

            if (this.Href != null)
            {
                // Removes everything up to the last "places/" and everything from the first ";".
                // For example, "x/places/abc;ctx=1" gives "abc".
                entity.Id = new Regex("(^.*places/|;.*$)").Replace(this.Href, string.Empty);
            }

            if (this.Category != null)
            {
                entity.Categories = new[] { this.Category.GetAsEntity() };
            }

            // A result needs at least two position values. Without them the method returns null
            // and the item is not converted.
            if (this.Position != null && this.Position.Length >= 2)
            {
                try
                {
                    // Index 0 is latitude and index 1 is longitude. GeoCoordinate throws for
                    // latitude outside -90..90 or longitude outside -180..180, and that result
                    // becomes null.
                    entity.Location = new GeoCoordinate { Latitude = this.Position[0], Longitude = this.Position[1] };
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            if (this.BoundingBox != null)
            {
                // The bbox values are passed in the order 3, 0, 1, 2 to match the helper's
                // parameters, so the array must hold four values.
                entity.BoundingBox = Helper.CreateBoundingRectangle(
                    this.BoundingBox[3],
                    this.BoundingBox[0],
                    this.BoundingBox[1],
                    this.BoundingBox[2]);
            }

            // An average of zero or below leaves Ratings null, so a zero average looks the same as
            // no rating.
            if (this.AverageRating > 0)
            {
                entity.Ratings = new Ratings()
                {
                    Average = this.AverageRating
                };
            }

            // -1 marks the result as unranked. The overload below replaces it with a real rank.
            entity.Rank = -1;

            return entity;
        }

        /// <summary>
        /// Gets SearchResult Entity
        /// </summary>
        ///<param name="rank">the rank of the result</param>
        /// <returns>
        /// SearchResult entity
        /// </returns>
        public SearchResult GetAsEntity(int rank)
        {
            // A null result, such as one with no usable position, is returned without setting a
            // rank.
            var entity = this.GetAsEntity();
            if (entity != null)
            {
                entity.Rank = rank;
            }

            return entity;
        }
    }
}
