/*
 * Holds the spaces of one facility on one floor and tracks which of them is selected. The space
 * passed to the constructor sets Id, Floor, IconUrl and the selection, and seeds Centers and
 * BoundingBox. AddSpace appends further spaces with their centers and bounding boxes. The
 * selection moves by matching a space, by nearest center, or through a connector to a given space,
 * and ToVenueObject exports the current selection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.Venue.Dto;
using Space = CydeNo.OneWorld.Venue.Dto.Space;

namespace CydeNo.OneWorld.Venue.ViewModels
{
    [DataContract]
    public class FloorFacility : ISpace, INotifyPropertyChanged
    {
        /// <summary>
        /// Every space added to this floor. All selection methods search only this list.
        /// </summary>
        private readonly List<Space> spaces;

        public FloorFacility(string id, Space space)
        {
            Initialize(id, space);
            this.spaces                 = new List<Space> { space };
        }

        // ReSharper disable once EventNeverSubscribedTo.Local
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }

        public string Name
        {
            get { return SelectedSpace == null ? null : SelectedSpace.Name; }
        }

        public string IconUrl { get; private set; }

        public Space SelectedSpace { get; private set; }

        public Floor Floor { get; set; }

        public GeoCoordinate Center
        {
            get { return SelectedSpace == null ? null : SelectedSpace.Center; }
        }

        public LocationRectangle BoundingBox { get; set; }

        public List<GeoCoordinate> Centers { get; set; }

        public bool TrySelectSpace(Space space)
        {
            // The first entry equal to space under == becomes selected. If there is no match, the
            // selection is left unchanged and false is returned.
            foreach (Space item in this.spaces.Where(item => item == space))
            {
                SelectedSpace           = item;
                return true;
            }
            return false;
        }

        public void AddSpace(string id, Space space)
        {
            // The facility is re-initialized from this space only when Id is still empty.
            if (string.IsNullOrEmpty(Id))
            {
                Initialize(id, space);
            }
            Centers.Add(space.Center);
            this.spaces.Add(space);
            MapMathHelper.Add(this.BoundingBox, space.BoundingBox);
        }

        public VenueObject ToVenueObject(string buildingId, LocationRectangle buildingBoundingBox)
        {
            // Title and Location come from the selected space, so the object describes whichever
            // space is selected when this is called.
            return new VenueObject
            {
                Id                  = Id,
                Title               = Name,
                Location            = Center,
                VenueData           = new VenueData
                {
                    Floor               = Floor,
                    BuildingId          = buildingId,
                    BuildingBoundingBox = buildingBoundingBox
                }
            };
        }

        internal void SelectNearestSpace(GeoCoordinate geoCoordinate)
        {
            // A linear scan keeps the closest center, and ties keep the earlier space. For
            // example, distances 40, 15 and 15 select the second space. An empty list leaves the
            // selection unchanged.
            double minimumDistance          = double.MaxValue;
            foreach (Space space in this.spaces)
            {
                double distance             = MapMathHelper.GetDistanceBetweenGeoCoordinates(geoCoordinate, space.Center);
                if (distance < minimumDistance)
                {
                    minimumDistance         = distance;
                    SelectedSpace           = space;
                }
            }
        }

        internal void SelectNearestSpace(Space space, List<Connector> connectors)
        {
            if (space == null)
            {
                return;
            }
            if (connectors != null)
            {
                // Prefers a space joined to the given one by a connector in either direction,
                // matching Destination1 and Destination2 against the two Ids. The first such space
                // in list order is selected.
                foreach (Space item in this.spaces.Where(item => item != null).Where(item => connectors.Any(connector => ((connector.Destination1 == space.Id && connector.Destination2 == item.Id)) || ((connector.Destination2 == space.Id && connector.Destination1 == item.Id)))))
                {
                    SelectedSpace       = item;
                    return;
                }
            }
            // When no connected space exists, falls back to the space nearest the given space's
            // center.
            SelectNearestSpace(space.Center);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if ((PropertyChanged != null) && (!string.IsNullOrEmpty(propertyName)))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Centers starts with only this space's center; AddSpace appends the rest.
        /// </summary>
        private void Initialize(string id, Space space)
        {
            Id                          = id;
            Floor                       = space.Floor;
            SelectedSpace               = space;
            Centers                     = new List<GeoCoordinate> { space.Center };
            BoundingBox                 = space.BoundingBox;
            IconUrl                     = space.IconUrl;
        }
    }
}
