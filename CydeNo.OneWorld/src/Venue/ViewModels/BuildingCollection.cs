/*
 * Keeps the buildings downloaded from the venue service, the selected building and a looping
 * floor-picker source, and turns venue selection requests into a building and space selection.
 * SelectVenue applies the selection at once when the building is already held, or else records it
 * in venueForSelection and asks the service to download the building. The completion handler adds
 * the building and then, through the dispatcher, sets up its pin and applies the pending
 * selection; the failure handler cancels it. A floor picked in the floor source is pushed to every
 * held building and reported through FloorLevelChanged. The buildings list is only touched under
 * locker, and Buildings hands out a copy.
 */
using Microsoft.Phone.Maps.Controls;
using CydeNo.OneWorld.Venue.Controls;
using CydeNo.OneWorld.Venue.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CydeNo.OneWorld.Venue.ViewModels
{
    internal class BuildingCollection : ViewModelBase
    {
        /// <summary>
        /// Property names passed to OnPropertyChanged; binding code must use the same strings.
        /// </summary>
        public const string SelectedBuildingName = "SelectedBuilding";
        public const string FloorsSourceName = "FloorsSource";
        public const string FloorsVisibilityName = "FloorsVisibility";

        /// <summary>
        /// Shared with each BuildingViewModel this class creates; supplies the venue service, map,
        /// pins and tile sources.
        /// </summary>
        private readonly VenueCoreLayer layer;
        private readonly List<BuildingViewModel> buildings = new List<BuildingViewModel>();
        private BuildingViewModel selectedBuilding;
        private FloorLoopingDataSource floorsSource;
        /// <summary>
        /// Pending venue request: set by SelectVenue, read by ApplyVenueSelection when a download
        /// completes, and cleared once the request is applied or cancelled.
        /// </summary>
        private VenueObject venueForSelection;
        /// <summary>
        /// Requested visibility only; the FloorsVisibility getter also hides the picker while
        /// FloorsSource is null.
        /// </summary>
        private Visibility floorsVisibility = Visibility.Collapsed;
        /// <summary>
        /// Guards the buildings list; service callbacks and UI code both read and change it.
        /// </summary>
        private readonly object locker = new object();
        
        public BuildingCollection(VenueCoreLayer layer)
        {
            this.layer = layer;
            // These handlers run for every GetBuildingById result, including downloads started by
            // CheckBuilding, not only those from SelectVenue.
            this.layer.VenueService.GetBuildingByIdCompleted += OnGetBuildingByIdCompleted;
            this.layer.VenueService.GetBuildingByIdFailed += OnGetBuildingByIdFailed;
        }

        /* Raised when a venue selection is applied or cancelled
        * Contains Id of the building and of the space
        */
        public event VenueSelectedEventHandler VenueSelected;

        /* Indicates that floor level has changed
         * */
        internal event EventHandler FloorLevelChanged;
        /// <summary>
        /// Sender is a VenueObject: the downloaded building's own on success, or the pending venue
        /// on failure.
        /// </summary>
        internal event EventHandler NacVenueDownload;

        public BuildingViewModel SelectedBuilding
        {
            get { return selectedBuilding; }
            set
            {
                // Re-assigning the same building is ignored, so it neither cancels a pending venue
                // nor rebuilds the floor source.
                if (value == selectedBuilding)
                {
                    return;
                }

                // Changing building while a venue request is pending cancels that request and
                // reports it through VenueSelected. ApplyVenueSelection clears venueForSelection
                // before assigning, so its own request is not cancelled here.
                if (venueForSelection != null && venueForSelection.IsVenue)
                {
                    CancelVenueSelection(venueForSelection.VenueData.BuildingId);
                }

                // Must run before selectedBuilding is reassigned, because it reads the old
                // selection to show its pin again.
                ChangeSelectedBuildingPinVisibility(value);

                selectedBuilding = value;
                OnPropertyChanged(SelectedBuildingName);
                if (selectedBuilding != null && selectedBuilding.Building != null)
                {
                    selectedBuilding.SelectedSpace = null;
                    selectedBuilding.UpdateLoadingState();
                }
                // Runs after the assignment because UpdateFloorsSource reads selectedBuilding.
                UpdateFloorsSource();
            }
        }

        public Visibility FloorsVisibility
        {
            // For example, a building with one level gets a null FloorsSource, so the picker stays
            // Collapsed even after FloorsVisibility was set to Visible.
            get { return FloorsSource == null || floorsVisibility != Visibility.Visible ? Visibility.Collapsed : Visibility.Visible; }
            set
            {
                if (floorsVisibility == value)
                {
                    return;
                }
                floorsVisibility = value;
                OnPropertyChanged(FloorsVisibilityName);
            }
        }

        public FloorLoopingDataSource FloorsSource
        {
            get
            {
                return floorsSource;
            }
            set
            {
                if (floorsSource == value)
                {
                    return;
                }

                // Detach from the old source so a replaced picker no longer moves the floors.
                if (floorsSource != null)
                {
                    floorsSource.SelectionChanged -= FloorsSourceSelectionChanged;
                }

                floorsSource = value;

                if (floorsSource != null)
                {
                    floorsSource.SelectionChanged += FloorsSourceSelectionChanged;
                }

                OnPropertyChanged(FloorsSourceName);
                // FloorsVisibility is raised too, because its getter depends on FloorsSource.
                OnPropertyChanged(FloorsVisibilityName);
            }
        }

        public IEnumerable<BuildingViewModel> Buildings
        {
            // The copy is taken under the lock, so callers can enumerate it while buildings are
            // added or removed.
            get { lock (locker) { return new SafeCollection<BuildingViewModel>(buildings); } }
        }

        #region [private class] SafeCollection<T>
        /// <summary>
        /// Enumerates a list copied with ToList at construction, never the collection it was given.
        /// </summary>
        private class SafeCollection<T> : IEnumerable<T>
        {
            private readonly IEnumerable<T> copy;

            public SafeCollection(IEnumerable<T> collection)
            {
                this.copy = collection.ToList();
            }
            
            public IEnumerator<T> GetEnumerator()
            {
                return copy.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.copy.GetEnumerator();
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when the building is already held and the selection was applied here;
        /// returns false for a non-venue or when a download was started, in which case the download
        /// handlers finish or cancel the selection later.
        /// </summary>
        public bool SelectVenue(VenueObject venue)
        {
            if(!venue.IsVenue)
            {
                return false;
            }
            this.venueForSelection = venue;
            // While LiveSight is shown, the map theme is switched to MapView before selecting.
            if (this.layer.Map != null && this.layer.MapControl != null &&
                this.layer.MapControl.LiveSight != null && this.layer.MapControl.LiveSight.IsVisible)
            {
                this.layer.Map.Theme = ThemeType.MapView;
            }

            lock (locker)
            {
                if (buildings.Count > 0)
                {
                    // ApplyVenueSelection runs while locker is held and takes it again; C# lock
                    // allows the same thread to re-enter.
                    var selectedBuilding = buildings.FirstOrDefault(b => b.Building.Id == venue.VenueData.BuildingId);
                    if (selectedBuilding != null)
                    {
                        this.ApplyVenueSelection(selectedBuilding.Building);
                        return true;
                    }
                }
            }
           
            // download new building; a venue named by its building id alone has no box, and the
            // service takes the bounds from the building's levels
            var boundingBox = venue.VenueData.BuildingBoundingBox == null ? new BuildingBox { Id = venue.VenueData.BuildingId } : new BuildingBox(venue.VenueData.BuildingBoundingBox)
            {
                Id = venue.VenueData.BuildingId
            };

            this.layer.TileSource.ResetNonExistingTiles();
            // The box's Id is the building id the completion handler later matches against
            // venueForSelection.
            this.layer.VenueService.GetBuildingById(boundingBox);

            return false;
        }

        public void RemoveBuilding(BuildingViewModel building)
        {
            lock (locker)
            {
                this.buildings.Remove(building);
            }
        }

        /// <summary>
        /// Below zoom 15 every pin is hidden; from 15 up, every pin except the selected building's
        /// is shown. For example, zoom 14.9 hides all pins and zoom 15 shows all but one.
        /// </summary>
        internal void UpdateBuildingPinsVisibility(double zoom)
        {
            lock (locker)
            {
                if (zoom < 15d)
                {
                    foreach (var building in buildings.Where(b => b.BuildingPin != null))
                    {
                        this.layer.ChangeBuildingPinVisibility(building.BuildingPin, false);
                    }
                }
                else
                {
                    // when facilities are visible display pins only for unselected buildings
                    foreach (var building in buildings.Where(b => b != this.SelectedBuilding && b.BuildingPin != null))
                    {
                        this.layer.ChangeBuildingPinVisibility(building.BuildingPin, true);
                    }
                }
            }
        }
        
        /// <summary>
        /// The picker is only offered for a selected building with at least two levels; otherwise a
        /// null source hides it.
        /// </summary>
        internal void UpdateFloorsSource()
        {
            if (selectedBuilding == null || selectedBuilding.Building.Levels.Count < 2)
            {
                FloorsSource = null;
                return;
            }
            
            var curFloor = this.SelectedBuilding.SelectedFloor;
            // Floors are ordered by Index descending, so indexes 0, 1, 2 are listed as 2, 1, 0.
            // The object initializer sets SelectedItem before the setter subscribes to
            // SelectionChanged, so any change made while it is set is not seen.
            this.FloorsSource = new FloorLoopingDataSource()
            {
                Items = SelectedBuilding.Floors.Values.OrderByDescending(f => f.Index).ToList(),
                SelectedItem = curFloor
            };

            // When the new source reports a selected floor other than curFloor, the change is
            // replayed by hand so every building moves to that floor.
            var newSelectedItem = this.FloorsSource.SelectedItem as Floor;
            if (newSelectedItem != null && 
                newSelectedItem != curFloor)
            {
                this.FloorsSourceSelectionChanged(this, new SelectionChangedEventArgs(
                    new List<Floor>() { curFloor }, new List<Floor>() { newSelectedItem }));
            }
        }

        /// <summary>
        /// Starts a download only when no held building has the box's Id, and returns whether it
        /// did.
        /// </summary>
        internal bool CheckBuilding(BuildingBox box)
        {
            bool result;
            lock (locker)
            {
                result = this.buildings.Count == 0 || this.buildings.All(b => b.Building.Id != box.Id);
            }

            if (result)
            {
                layer.VenueService.GetBuildingById(box);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only filters: returns the boxes whose Id matches no held building and starts no
        /// download.
        /// </summary>
        internal List<BuildingBox> GetNewBuildings(List<BuildingBox> boxes)
        {
            List<BuildingBox> result;
            lock (locker)
            {
                result = boxes.Where(box => this.buildings.Count == 0 || this.buildings.All(b => b.Building.Id != box.Id)).ToList();
            }
            return result;
        }

        internal void RemoveAllBuildings()
        {
            lock (locker)
            {
                this.buildings.Clear();
            }
        }

        /// <summary>
        /// Raises VenueSelected with a null bounding box for the pending venue's space, then clears
        /// the request. venueForSelection must be non-null on entry.
        /// </summary>
        private void CancelVenueSelection(string buildingId)
        {
            if (VenueSelected != null && this.venueForSelection.IsVenue)
            {
                // cancel selection
                VenueSelected(this, new VenueSelectedEventArgs(buildingId, null, this.venueForSelection.VenueData.SpaceId, true));
            }

            this.venueForSelection = null;
        }

        /// <summary>
        /// The old building's pin comes back only at zoom 15 or more, matching
        /// UpdateBuildingPinsVisibility; the new building's pin is hidden at any zoom.
        /// </summary>
        private void ChangeSelectedBuildingPinVisibility(BuildingViewModel newBuilding)
        {
            if (this.selectedBuilding != null && this.selectedBuilding.BuildingPin != null &&
                this.layer != null && this.layer.ZoomLevel >= 15d)
            {
                this.layer.ChangeBuildingPinVisibility(this.selectedBuilding.BuildingPin, true);
            }

            if (newBuilding != null && newBuilding.BuildingPin != null && this.layer != null)
            {
                this.layer.ChangeBuildingPinVisibility(newBuilding.BuildingPin, false);
            }
        }

        /// <summary>
        /// Only the first added item is used. Every held building is moved to the same floor Index,
        /// and the Floor itself is the sender of FloorLevelChanged.
        /// </summary>
        private void FloorsSourceSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems == null || e.AddedItems.Count <= 0)
            {
                return;
            }

            Floor selectedFloor;

            lock (locker)
            {
                selectedFloor = (Floor)e.AddedItems[0];

                foreach (var building in buildings)
                {
                    building.SelectFloor(selectedFloor.Index);
                }

                if (this.FloorLevelChanged != null)
                {
                    this.FloorLevelChanged(selectedFloor, new EventArgs());
                }
            }

            // Runs outside the lock once all buildings have switched floor.
            if (selectedBuilding != null)
            {
                selectedBuilding.UpdateLoadingState();
            }
        }

        /// <summary>
        /// The service passes the downloaded Building as sender. A duplicate, or a building with no
        /// levels or no content, is dropped before any pending selection is applied, so that
        /// request stays pending.
        /// </summary>
        private void OnGetBuildingByIdCompleted(object sender, EventArgs e)
        {
            var building = sender as Building;
            if (building == null)
            {
                return;
            }

            lock (locker)
            {
                if (this.buildings.Count != 0 && this.buildings.Any(b => b.Building.Id == building.Id))
                {
                    return;
                }

                // building needs at least one level and content
                // for data consistency, otherwise skip it
                if (building.Levels == null || building.Levels.Count < 1 || building.Content == null)
                {
                    return;
                }
            }

            // add building on UI Thread
            var bvm = this.AddBuilding(building);
            // The event, the pin, the tile reset and the selection all run in this order on the
            // dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (this.NacVenueDownload != null)
                {
                    this.NacVenueDownload(building.ToVenueObject(), new EventArgs());
                }

                if (bvm != null)
                {
                    bvm.InitializeBuildingPin();
                }

                // reset venue tile source if there is no queued downloads
                if (this.layer.VenueService.DownloadingQueueLength == 0 && this.layer != null)
                {
                    this.layer.ResetVenueTileSource(false);
                }

                // if venue was not selected check if is desired one
                this.ApplyVenueSelection(building);
            });
        }

        /// <summary>
        /// The service passes the failed BuildingBox as sender. NacVenueDownload fires for any
        /// failure while a venue is pending, but only a failure whose Id matches the pending
        /// building cancels it; for example, a failed download of another building leaves the
        /// request pending.
        /// </summary>
        private void OnGetBuildingByIdFailed(object sender, EventArgs e)
        {
            var failedVenueBox = sender as BuildingBox;
            if(failedVenueBox == null || this.venueForSelection == null)
            {
                return;
            }
            if (this.NacVenueDownload != null)
            {
                this.NacVenueDownload(this.venueForSelection, new EventArgs());
            }
            if (this.venueForSelection != null && this.venueForSelection.IsVenue && this.venueForSelection.VenueData.BuildingId == failedVenueBox.Id)
            {
                this.CancelVenueSelection(failedVenueBox.Id);
            }
        }
               
        /// <summary>
        /// Selects the building named by the pending venue, picks its space or facility, moves the
        /// floors to match, draws the selection and raises VenueSelected.
        /// </summary>
        private void ApplyVenueSelection(SpatialObject building)
        {
            VenueObject venue = this.venueForSelection;
            // CheckVenueSelection returning true means the venue is already shown; it clears the
            // request and no event is raised.
            if(venue == null || !venue.IsVenue || this.CheckVenueSelection(venue))
            {
                return;
            }

            this.venueForSelection = null;
            BuildingViewModel result;
            lock (locker)
            {
                result = this.buildings.FirstOrDefault(b => b.Building.Id == building.Id);
            }
            if (result != null)
            {
                // The info bubble is turned off while the selection changes and turned back on at
                // the end.
                result.IsInfoBubbleEnable = false;
                SelectedBuilding = result;
                SelectedBuilding.UpdateLoadingState();
                // Spaces are created on first use so the search by SpaceId has something to
                // search.
                if ((SelectedBuilding.Spaces == null || SelectedBuilding.Spaces.Count == 0))
                {
                    SelectedBuilding.InitializeSpaces();
                }
                // A space id is used first, then a facility keyed by the venue's Id; otherwise no
                // space is selected.
                if (venue.VenueData.SpaceId != null)
                {
                    SelectedBuilding.SelectedSpace = SelectedBuilding.Spaces.FirstOrDefault(s => s.Id == venue.VenueData.SpaceId);
                }
                else if (venue.Id != null && SelectedBuilding.FacilitiesDictionary.ContainsKey(venue.Id))
                {
                    var facility = SelectedBuilding.FacilitiesDictionary[venue.Id];
                    //find floor
                    if (facility != null)
                    {
                        facility.TrySelectFloor(venue.VenueData.Floor);
                        facility.SelectNearestSpace(venue.Location);
                    }

                    SelectedBuilding.SelectedSpace = facility;
                }
                else
                {
                    SelectedBuilding.SelectedSpace = null;
                }

                if (SelectedBuilding.SelectedSpace != null)
                {
                    ChangeFloor();
                }

                result.IsInfoBubbleEnable = true;
            }
            // Drawing and the VenueSelected event also happen when the building was not found,
            // using the current SelectedBuilding.
            if (this.layer != null)
            {
                this.layer.DrawVenueSelection(this.SelectedBuilding);
            }
            this.venueForSelection = null;
            this.OnVenueSelected(venue);
        }

        /// <summary>
        /// True when the selected building already shows the venue: the same space Id, no space on
        /// either side, or a space with the same name, centre and floor Index. Clears the pending
        /// request when true.
        /// </summary>
        private bool CheckVenueSelection(VenueObject venue)
        {
            // if building is selected
            if (venue.IsVenue && this.SelectedBuilding != null &&
                this.SelectedBuilding.Building.Id == venue.VenueData.BuildingId)
            {
                var space = this.SelectedBuilding.SelectedSpace as Space; // null if no space is selected
                var namedSpace = this.SelectedBuilding.SelectedSpace as Space;
                // check venue selection
                if ( 
                    (space != null && space.Id == venue.VenueData.SpaceId) ||                                   // space of the venue already selected
                    (venue.VenueData.SpaceId == null && space == null) ||                                       // space not selected, but the venue is inside the building
                     (namedSpace != null && venue.Title == namedSpace.Name &&                       // space name equals venue, 
                     venue.Location == namedSpace.Center && venue.VenueData != null &&              // venue has correct venue data
                     venue.VenueData.Floor.Index == namedSpace.Floor.Index))                                    // venue has correct floor

                {
                    this.venueForSelection = null;
                    return true;
                }
            }
            return false;
        }   

        private void OnVenueSelected(VenueObject venue)
        {
            if (VenueSelected == null)
            {
                return;
            }

            // The selected space's Id is used, or the facility's Name when SelectedSpace is a
            // Facility rather than a Space.
            string selectedSpaceId = null;
            LocationRectangle bBox = null;
            if (SelectedBuilding != null)
            {
                bBox = SelectedBuilding.Building.BoundingBox;
                var facility = SelectedBuilding.SelectedSpace as Facility;
                var space = SelectedBuilding.SelectedSpace as Space;
                if (space != null)
                {
                    selectedSpaceId = space.Id;
                }
                else if (facility != null)
                {
                    selectedSpaceId = facility.Name;
                }
            }

            string venueBuildingId = venue.IsVenue ? venue.VenueData.BuildingId : null;
            string venueSpaceId = venue.IsVenue ? venue.VenueData.SpaceId : null;

            // The view is refitted unless the venue's space id or title equals the selected id.
            // For example, venue SpaceId "A" with selected space Id "A" gives false.
            bool fitView = SelectedBuilding == null
                || !venue.IsVenue || venueBuildingId == null
                || ((venueSpaceId != selectedSpaceId)
                && (venue.Title != selectedSpaceId));

            VenueSelected(
                this,
                new VenueSelectedEventArgs(venueBuildingId, bBox, venueSpaceId, fitView));
        }
        
        // Changes the floor depending on the current space
        private void ChangeFloor()
        {
            // SelectedSpace must be non-null; ApplyVenueSelection checks this before calling.
            var space = this.SelectedBuilding.SelectedSpace;
            int newLevel = space.Floor.Index;
            if (newLevel == this.SelectedBuilding.SelectedFloor.Index)
            {
                return;
            }

            lock (locker)
            {
                foreach (var b in buildings)
                {
                    b.SelectFloor(newLevel);
                }
            }

            // After every building moves to the space's floor, the tile source is reset and the
            // picker is rebuilt on the new SelectedFloor.
            layer.ResetVenueTileSource(true);
            this.UpdateFloorsSource();
        }
                
        private BuildingViewModel AddBuilding(Building building)
        {
            BuildingViewModel result = null;
            if (building != null)
            {
                lock (this.locker)
                {
                    // The Id check is repeated under the lock, so a building is never held twice;
                    // null means it was already present.
                    if (buildings.All(b => b.Building.Id != building.Id))
                    {
                        result = new BuildingViewModel(building, this.layer);
                        buildings.Add(result);
                    }
                }
            }

            return result;
        }
    }
}
