using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.OneWorld.Venue.Dto
{
    /// <summary>
    /// A building as read from the venue service, with its levels, accessors, connectors and
    /// bounding box.
    /// </summary>
    [DataContract]
    public class Building : SpatialObject
    {
        #region Properties

        /// <summary>
        /// Gets or sets the ground floor of the building.
        /// </summary>
        [DataMember(Name = "groundLevel")]
        public int GroundFloor { get; set; }

        /// <summary>
        /// Gets or sets the content data of the building.
        /// </summary>
        [DataMember(Name = "content")]
        public Content Content { get; set; }

        /// <summary>
        /// Gets or sets the list of levels in this building.
        /// </summary>
        [DataMember(Name = "levels")]
        public List<Level> Levels { get; set; }

        /// <summary>
        /// Gets or sets the list of accessors in this building.
        /// </summary>
        [DataMember(Name = "accessors")]
        public List<Accessor> Accessors { get; set; }

        /// <summary>
        /// Gets or sets the center coordinate of this building.
        /// </summary>
        [DataMember(Name = "center")]
        public System.Device.Location.GeoCoordinate Center { get; set; }

        /// <summary>
        /// Gets or sets the Building's BoundingBox.
        /// </summary>
        [IgnoreDataMember]
        public LocationRectangle BoundingBox
        {
            get { return this.boundingBox; }
            // The box is stored through the coordinate setter, so the rectangle and its array form
            // are always set together.
            set
            {
                this.BoundingCoordinates = MapMathHelper.BoundingBoxToDoubleArray(value);
            }
        }

        private LocationRectangle boundingBox;

        private double[] boundingCoordinates;

        /// <summary>
        /// Gets or sets the Building's BoundingBox coordinate pair.
        /// </summary>
        [DataMember(Name = "buildingboundingboxcoordinates")]
        public double[] BoundingCoordinates
        {
            get { return this.boundingCoordinates; }
            // The helper updates both the array and the rectangle field, keeping BoundingBox in
            // step when this is deserialized.
            set
            {
                MapMathHelper.SetBoundingBoxCoordinates(value, ref this.boundingCoordinates, ref this.boundingBox);
            }
        }

        /// <summary>
        /// Gets or sets the list of connectors in this building.
        /// </summary>
        [DataMember(Name = "connectors")]
        public List<Connector> Connectors { get; set; }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Converts this building to the <see cref="ViewModels.VenueObject"/> class.
        /// </summary>
        /// <returns>An instance of the <see cref="ViewModels.VenueObject"/> class representing this building.</returns>
        public ViewModels.VenueObject ToVenueObject()
        {
            // Content must be set and Levels must hold at least one level. Location comes from the
            // first level's Center, which is not deserialized and must be filled in beforehand.
            return new ViewModels.VenueObject
            {
                Id = this.Id,
                VenueData = new VenueData()
                {
                    BuildingId = Id,
                    BuildingBoundingBox = BoundingBox
                },
                Title = this.Content.DefaultName,
                Location = this.Levels[0].Center,
                Address = this.Content.DefaultVenueAddress
            };
        }
        #endregion // Methods
    }
}
