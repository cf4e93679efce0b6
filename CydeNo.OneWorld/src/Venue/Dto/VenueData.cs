/*
 * Carries one venue's name, floor, building id, space id and building bounds for data contract
 * serialization. The bounds are serialized only as a double array; setting either the array or the
 * LocationRectangle goes through MapMathHelper.SetBoundingBoxCoordinates, which is handed both
 * backing fields by reference so it can update the pair together.
 */
using System.Runtime.Serialization;
using Microsoft.Phone.Maps.Controls;

namespace CydeNo.OneWorld.Venue.Dto
{
    [DataContract(Name = "VenueData")]
    public class VenueData
    {
        /// <summary>
        /// Backing fields written by MapMathHelper.SetBoundingBoxCoordinates through ref
        /// parameters, not by the getters.
        /// </summary>
        private double[] boundingCoordinates;
        private LocationRectangle buildingBoundingBox;

        [DataMember(Name = "venueName")]
        public string VenueName { get; set; }

        [DataMember(Name = "floorNumber")]
        public Floor Floor { get; set; }

        [DataMember(Name = "buildingId")]
        public string BuildingId { get; set; }
       
        [IgnoreDataMember]
        public LocationRectangle BuildingBoundingBox
        {
            get
            {
                return buildingBoundingBox;
            }
            set
            {
                // Converts the rectangle to an array and routes it through the array setter, so
                // the rectangle field is not assigned here directly.
                BuildingBoundingCoordinates = MapMathHelper.BoundingBoxToDoubleArray(value);
            }
        }

        [DataMember(Name = "buildingboundingboxcoordinates")]
        public double[] BuildingBoundingCoordinates
        {
            get
            {
                return boundingCoordinates;
            }
            set
            {
                MapMathHelper.SetBoundingBoxCoordinates(value, ref boundingCoordinates, ref buildingBoundingBox);
            }
        }

        [DataMember(Name = "spaceId")]
        public string SpaceId { get; set; }
    }
}
