using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.Venue.ViewModels;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// Represents modeling the space object.
    /// </summary>
    [DataContract]
    public class Space : SpatialObject, ISpace
    {
        /// <summary>
        /// Represents the place category key.
        /// </summary>
        public const string PlaceCategoryKey = "id";

        private List<List<double[]>> paths;

        private Visibility categoryVisibility;

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        [DataMember(Name = "content")]
        public Content Content { get; set; }

        /// <summary>
        /// Gets or sets the list of paths.
        /// </summary>
        [DataMember(Name = "polygon")]
        public List<double[]> Path
        {
            get
            {
                // Only one polygon is kept: the getter returns the first and the setter replaces
                // any earlier one.
                if (this.paths != null && this.paths.Count > 0)
                {
                    return this.paths[0];
                }

                return null;
            }

            set
            {
                // Assigning null stores a list holding null, so the getter still returns null.
                if (this.paths == null)
                {
                    this.paths = new List<List<double[]>>();
                }
                else
                {
                    this.paths.Clear();
                }

                this.paths.Add(value);
            }
        }

        /// <summary>
        /// Gets and sets the list of accessorRefs in this space.
        /// </summary>
        [DataMember(Name = "accessorRefs")]
        public List<SpatialObject> AccessorRefs { get; set; }

        /// <summary>
        /// Gets or sets the mediareferences of this space.
        /// </summary>
        [DataMember(Name = "mediaRefs")]
        public List<MediaReference> MediaReference { get; set; }

        /// <summary>
        /// Gets or sets the center coordinate of this space.
        /// </summary>
        [DataMember(Name = "center")]
        public System.Device.Location.GeoCoordinate Center { get; set; }

        private LocationRectangle spaceBoundingBox;

        private double[] boundingCoordinates;

        /// <summary>
        /// Gets or sets the Space's BoundingBox.
        /// </summary>
        [IgnoreDataMember]
        public LocationRectangle BoundingBox
        {
            get { return this.spaceBoundingBox; }
            // The box is stored through the coordinate setter, so the rectangle and its array form
            // stay in step.
            set
            {
                this.SpaceBoundingCoordinates = MapMathHelper.BoundingBoxToDoubleArray(value);
            }
        }

        /// <summary>
        /// Gets or sets the Space's BoundingBox coordinate pair.
        /// </summary>
        [DataMember(Name = "spaceboundingboxcoordinates")]
        public double[] SpaceBoundingCoordinates
        {
            get { return this.boundingCoordinates; }
            // The helper sets both the array and the rectangle field, which fills BoundingBox on
            // deserialization.
            set
            {
                MapMathHelper.SetBoundingBoxCoordinates(value, ref this.boundingCoordinates, ref this.spaceBoundingBox);
            }
        }

        /// <summary>
        /// Gets the place category icon url.
        /// </summary>
        public string IconUrl
        {
            get
            {
                if (this.MediaReference != null && this.MediaReference.Count > 0 && !string.IsNullOrEmpty(this.MediaReference[0].IconUrl))
                {
                    // This one icon path is mapped to the "fallback" marker instead of being
                    // returned as a URL.
                    if (this.MediaReference[0].IconUrl == "images/NokiaIcons/default-transparent.png")
                    {
                        return "fallback";
                    }

                    return this.MediaReference[0].IconUrl;
                }

                return null;
            }
        }
        /// <summary>
        /// Change notification is raised only when the value actually changes.
        /// </summary>
        public Visibility CategoryVisibility
        {
            get { return categoryVisibility; }
            set
            {
                if (categoryVisibility != value)
                {
                    categoryVisibility = value;
                    OnPropertyChanged("CategoryVisibility");
                }
            }
        }

        /// <summary>
        /// Gets the name of place.
        /// </summary>
        public string Name => this.Content != null ? this.Content.DefaultName : string.Empty;

        /// <summary>
        /// Gets or sets the floor.
        /// </summary>
        [DataMember(Name = "floor")]
        public Floor Floor { get; set; }

        /// <summary>
        /// Gets or sets the venue name.
        /// </summary>
        [DataMember(Name = "venueName")]
        public string VenueName { get; set; }


        /// <summary>
        /// A blank filter matches every space. The filter is not lowercased here, so callers pass
        /// it in lowercase to match the lowercased names and tags.
        /// </summary>
        public bool IsFilteredSpace(string filter)
        {

            if (string.IsNullOrWhiteSpace(filter))
                return true;

            if (this.Content != null)
            {
                if (this.Content.Names != null)
                {

                    if (this.Content.Names.Keys.ToList().Any(key =>
                        this.Content.Names[key].ToLowerInvariant().Contains(filter)))
                        return true;
                }

                if (this.Content.SearchTags != null)
                {
                    // A tag containing the filter counts only when the filter is longer than 3
                    // characters. A filter containing the tag always counts. For example, "caf"
                    // misses tag "cafe", while "coffee shop" hits tag "coffee". An empty tag
                    // matches any filter.
                    if (this.Content.SearchTags.Any(tag => (filter.Length > 3 && tag.Contains(filter)) ||
                        filter.Contains(tag)))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Updates the category visibility.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        public void UpdateCategoryVisibility(string categoryId)
        {
            // With no category selected, every space is shown.
            if (string.IsNullOrWhiteSpace(categoryId))
            {
                this.CategoryVisibility = Visibility.Visible;
                return;
            }

            // A space without category data is hidden whenever a category is selected.
            if (this.Content == null || this.Content.Category == null)
            {
                this.CategoryVisibility = Visibility.Collapsed;
                return;
            }

            // Ids are matched with exact, case-sensitive string equality.
            this.CategoryVisibility = this.Content.Category.ContainsKey(PlaceCategoryKey) &&
                                      categoryId == this.Content.Category[PlaceCategoryKey]
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        /// <summary>
        /// Returns null when Content is not set, since the Address read needs it.
        /// </summary>
        public VenueObject ToVenueObject(string buildingId, LocationRectangle buildingBoundingBox)
        {
            if (this.Content == null)
            {
                return null;
            }

            return new VenueObject
            {
                Id = this.Id,
                VenueData = new VenueData()
                {
                    BuildingId = buildingId,
                    BuildingBoundingBox = buildingBoundingBox,
                    SpaceId = this.Id,
                    VenueName = this.VenueName,
                    Floor = this.Floor
                },
                Title = this.Name,
                Location = this.Center,
                Address = this.Content.DefaultVenueAddress
            };
        }
    }
}
