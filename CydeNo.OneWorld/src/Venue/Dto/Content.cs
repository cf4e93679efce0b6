using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Descriptive content of a building or space: names, category, contact data, addresses and
    /// search tags.
    /// </summary>
    [DataContract]
    public class Content
    {
        #region Fields

        private List<string> searchTags;

        private Dictionary<string, string> category;

        #endregion // Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the collection of names.
        /// </summary>
        [DataMember(Name = "names")]
        public Dictionary<string, string> Names { get; set; }

        /// <summary>
        /// Gets or sets the id of place.
        /// </summary>
        [DataMember(Name = "placeId")]
        public String PlaceId { get; set; }

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        [DataMember(Name = "category")]
        public Dictionary<string, string> Category
        {
            get { return this.category; }
            // PlaceCategoryId changes only when the new dictionary has an "id" key. Setting null,
            // or a dictionary without that key, keeps the previous id.
            set
            {
                if (value != this.category)
                {
                    this.category = value;
                    if (this.category != null && this.category.ContainsKey("id"))
                    {
                        this.PlaceCategoryId = this.category["id"];
                    }
                }
            }
        }

        /// <summary>
        /// Gets the place category id of place.
        /// </summary>
        public String PlaceCategoryId { get; private set; }

        /// <summary>
        /// Gets or sets the phone number of place.
        /// </summary>
        [DataMember(Name = "phoneNumber")]
        public String PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the web site url of place.
        /// </summary>
        [DataMember(Name = "website")]
        public string WebSite { get; set; }

        /// <summary>
        /// Gets or sets the collection of place addresses.
        /// </summary>
        [DataMember(Name = "addresses")]
        public Dictionary<string, VenueAddress> Addresses { get; set; }

        /// <summary>
        /// Gets or sets search tags.
        /// </summary>
        [DataMember(Name = "searchTags")]
        public List<string> SearchTags 
        {
            get
            {
                return this.searchTags;
            }

            // Tags are stored lowercased in a new list, so Space.IsFilteredSpace can match them
            // against a lowercase filter. An empty or null list is stored as given. A null tag
            // inside the list would throw.
            set
            {
                this.searchTags = value != null && value.Count > 0 ?
                    new List<string>(value.Select(tag => tag.ToLowerInvariant()))
                    : value;
            }
        }

        /// <summary>
        /// Gets or sets the type of space.
        /// </summary>
        [DataMember(Name = "type")]
        public SpaceType Type { get; set; }

        /// <summary>
        /// Gets the name of a venue.
        /// </summary>
        public string DefaultName => this.Names != null && this.Names.Values.Count > 0 ? this.Names.Values.First() : string.Empty;

        /// <summary>
        /// Gets the venue address of a venue.
        /// </summary>
        public VenueAddress DefaultVenueAddress => this.Addresses != null && this.Addresses.Values.Count > 0 ? this.Addresses.Values.First() : null;

        #endregion // Public Properties
    }
}
