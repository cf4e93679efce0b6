/*
 * Serializable description of a map object, with its location, address, title, type and optional
 * venue data.
 */
using System.Device.Location;
using System.Runtime.Serialization;
using CydeNo.OneWorld.Venue.Dto;

namespace CydeNo.OneWorld.Venue.ViewModels
{
    [DataContract]
    public class VenueObject
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public VenueData VenueData { get; set; }

        [DataMember]
        public GeoCoordinate Location { get; set; }

        [DataMember]
        public VenueAddress Address { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public SpaceType Type { get; set; }

        public bool IsVenue
        {
            // Counts as a venue only when its venue data names a building id.
            get { return VenueData != null && !string.IsNullOrEmpty(VenueData.BuildingId); }
        }
    }
}
