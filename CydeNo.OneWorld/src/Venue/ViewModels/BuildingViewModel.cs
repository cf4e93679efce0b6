/*
 * Models one building on a venue map: it turns the building's levels into floors, gathers its
 * named spaces into a searchable list, groups facility spaces, and drives the info bubble and a
 * loading indicator through the core layer. Setting Building in the constructor computes level
 * centers, builds the floor table and selects floor 0, so floors exist before InitializeSpaces
 * runs; InitializeSpaces looks up floors by index and fills Spaces and the facility dictionary
 * only once. Filter and CategoryFilter work on the Spaces collection that InitializeSpaces filled.
 * UpdateLoadingState and OnLoadingStateTimerTick poll the map once a second until it is no longer
 * invalidated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using CydeNo.OneWorld.Venue.Controls;
using CydeNo.OneWorld.Venue.Controls.InfoBubbles;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.Helpers;

namespace CydeNo.OneWorld.Venue.ViewModels
{
    internal class BuildingViewModel : ViewModelBase
    {
        #region Fields

        public const string SelectedSpacePropertyName = "SelectedSpace";
        public const string SpacesPropertyName = "Spaces";
        public const string SearchVisibilityPropertyName = "SearchVisibility";
        /// <summary>
        /// Guards InitializeSpaces so that concurrent callers cannot fill Spaces and the facility
        /// dictionary twice.
        /// </summary>
        private readonly object locker = new object();
        private readonly VenueCoreLayer layer;
        /// <summary>
        /// Keyed by facility id, so Facilities comes out ordered by key; a facility is only stored
        /// when it has an icon URL.
        /// </summary>
        private readonly SortedDictionary<string, Facility> facilitiesDictionary = new SortedDictionary<string, Facility>();
        private Building building;
        private Floor selectedFloor;
        private Dictionary<int, Floor> floors;
        private ISpace selectedSpace;
        private SpacesViewModel spaces;
        private List<Space> filteredSpaces;
        private string filter;
        /// <summary>
        /// Starts empty, which matches the empty first entry that InitilizeCategoriesList puts in
        /// front of the category list.
        /// </summary>
        private string categoryFilter = string.Empty;
        private List<string> categories;
        private Visibility searchVisibility = Visibility.Collapsed;
        private Visibility categoriesListVisibility = Visibility.Collapsed;
        private Visibility noFilterResultVisibility = Visibility.Collapsed;
        private bool spacesNotInitialized;
        private LoadingState loadingState;
        private DispatcherTimer loadingStateTimer;

        #endregion

        #region Constructors

        public BuildingViewModel(Building building, VenueCoreLayer layer)
        {
            this.layer = layer;
            IsInfoBubbleEnable = true;
            SpacesNotInitialized = true;
            Building = building;
        }

        #endregion

        #region Properties

        public LoadingState LoadingState
        {
            get
            {
                return loadingState;
            }
            set
            {
                if (loadingState != value)
                {
                    loadingState = value;
                    OnPropertyChanged("LoadingState");
                }
            }
        }

        public Building Building
        {
            get
            {
                return building;
            }
            // Spaces and floors are only created when the building has levels; without levels both
            // stay null and SelectFloor(0) selects nothing.
            private set
            {
                if (value != building)
                {
                    building = value;

                    if (value.Levels != null)
                    {
                        Spaces = new SpacesViewModel();
                        floors = new Dictionary<int, Floor>();
                        InitializeFloors();
                    }

                    // Floor 0 is the ground floor, because floor indices are level positions minus
                    // GroundFloor.
                    SelectFloor(0);

                    OnPropertyChanged("Building");
                }
            }
        }

        public bool SpacesNotInitialized
        {
            get
            {
                return spacesNotInitialized;
            }
            private set
            {
                if (spacesNotInitialized != value)
                {
                    spacesNotInitialized = value;
                    OnPropertyChanged("SpacesNotInitialized");
                }
            }
        }

        public ISpace SelectedSpace
        {
            get
            {
                return selectedSpace;
            }
            // The info bubble is shown only for a non-null selection; the task that ShowInfoBubble
            // returns is not awaited here.
            set
            {
                if (value != selectedSpace)
                {
                    selectedSpace = value;

                    if (value != null)
                    {
                        ShowInfoBubble();
                    }

                    OnPropertyChanged(BuildingViewModel.SelectedSpacePropertyName);
                }
            }
        }

        public SpacesViewModel Spaces
        {
            get
            {
                return spaces;
            }
            set
            {
                if (spaces != value)
                {
                    spaces = value;
                    // The full space list doubles as the first filter result until Filter is set.
                    FilteredSpaces = value;
                    OnPropertyChanged(BuildingViewModel.SpacesPropertyName);
                }
            }
        }

        public List<Space> FilteredSpaces
        {
            get
            {
                return filteredSpaces;
            }
            set
            {
                if (filteredSpaces != value)
                {
                    filteredSpaces = value;
                    OnPropertyChanged("FilteredSpaces");
                }
            }
        }

        public List<Facility> Facilities
        {
            get
            {
                // Builds a new list on each read, in the key order of the sorted dictionary.
                return facilitiesDictionary.Values.ToList();
            }
        }

        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                if (filter != value)
                {
                    filter = value;
                    // Spaces must already exist here; it is created only by the Building setter.
                    FilteredSpaces = Spaces.GetFilteredSpaces(filter);
                    CheckForFilterResults();
                    OnPropertyChanged("Filter");
                }
            }
        }

        public List<string> Categories
        {
            get
            {
                return categories;
            }
        }

        public string CategoryFilter
        {
            get
            {
                return categoryFilter;
            }
            set
            {
                // Null is ignored, so clearing the category filter means setting the empty string,
                // which is also the first entry of Categories.
                if (this.categoryFilter != value && value != null)
                {
                    this.categoryFilter = value;
                    // Spaces holds the category filter itself, so SpacesPropertyName is raised as
                    // well to make bindings read the collection again.
                    Spaces.UpdateCategoryIdFilter(value);
                    OnPropertyChanged("CategoryFilter");
                    OnPropertyChanged("FilteredCategoryString");
                    OnPropertyChanged(BuildingViewModel.SpacesPropertyName);
                }
            }
        }

        #region Specific Page State Properties

        public Visibility SearchVisibility
        {
            get
            {
                return searchVisibility;
            }
            set
            {
                if (searchVisibility != value)
                {
                    searchVisibility = value;
                    OnPropertyChanged(BuildingViewModel.SearchVisibilityPropertyName);
                }
            }
        }

        public Visibility CategoriesListVisibility
        {
            get
            {
                return categoriesListVisibility;
            }
            set
            {
                if (categoriesListVisibility != value)
                {
                    categoriesListVisibility = value;

                    // The category list is built lazily, the first time the list becomes visible,
                    // and is not rebuilt afterwards.
                    if (value == Visibility.Visible && categories == null)
                    {
                        InitilizeCategoriesList();
                    }

                    OnPropertyChanged("CategoriesListVisibility");
                }
            }
        }

        public Visibility NoFilterResultVisibility
        {
            get
            {
                return noFilterResultVisibility;
            }
            set
            {
                if (noFilterResultVisibility != value)
                {
                    noFilterResultVisibility = value;
                    OnPropertyChanged("NoFilterResultVisibility");
                }
            }
        }

        #endregion
        #endregion

        #region Internal  and Private Properties

        internal SortedDictionary<string, Facility> FacilitiesDictionary
        {
            get
            {
                return facilitiesDictionary;
            }
        }

        internal BuildingInfoBubbleData BuildingPin
        {
            get;
            private set;
        }

        internal Dictionary<int, Floor> Floors
        {
            get
            {
                return floors;
            }
        }

        internal Floor SelectedFloor
        {
            get
            {
                // Falls back to Floor.ZeroFloor until a floor has been selected, so readers never
                // get null.
                return selectedFloor ?? Floor.ZeroFloor;
            }
            private set
            {
                // The first assignment always applies; later ones apply only when the floor index
                // changes. The change is raised under the name SelectedFloorIndex.
                if (selectedFloor == null || value.Index != selectedFloor.Index)
                {
                    selectedFloor = value;
                    OnPropertyChanged("SelectedFloorIndex");
                }
            }
        }

        internal bool IsInfoBubbleEnable
        {
            get;
            set;
        }

        private bool GroundIsFirstFloor
        {
            get
            {
                // True when the building's default address has country code USA, or when the
                // ground level's first outer area is named "Level 1"; GetFloorNumber then labels
                // the ground floor 1 instead of 0.
                return (Building != null &&
                    ((Building.Content != null &&
                    Building.Content.DefaultVenueAddress != null &&
                    Building.Content.DefaultVenueAddress.CountryCode == "USA") ||
                    (Building.Levels != null &&
                    Building.Levels.Count > Building.GroundFloor &&
                    Building.Levels[Building.GroundFloor].OuterAreas != null &&
                    Building.Levels[Building.GroundFloor].OuterAreas.Count > 0 &&
                    Building.Levels[Building.GroundFloor].OuterAreas[0].DefaultName == "Level 1")));
            }
        }

        #endregion

        #region Public Methods

        public void InitializeSpaces()
        {
            var lockTaken = false;
            try
            {
                // Taking the lock with the ref flag lets the finally block release it only if it
                // was actually acquired.
                Monitor.Enter(locker, ref lockTaken);
                // A caller that waited for the lock finds the flag already cleared and returns
                // without adding spaces a second time.
                if (SpacesNotInitialized)
                {
                    foreach (var level in building.Levels)
                    {
                        foreach (var area in level.OuterAreas)
                        {
                            // Each area's spaces are tagged with the floor whose index comes from
                            // the level's position in the building.
                            InitializeAreaSpaces(area, GetFloorIndex(level));
                        }
                    }
                    // Sorting happens once, after spaces from all levels have been added.
                    Spaces.Sort(new SpaceComparer());
                    // The facility dictionary was filled by InitializeAreaSpaces, so listeners of
                    // Facilities must read it again.
                    OnPropertyChanged("Facilities");
                    SpacesNotInitialized = false;
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(locker);
            }
        }

        public void UpdateLoadingState()
        {
            if (loadingStateTimer == null)
            {
                // Only one timer exists at a time; calls while it is running do nothing. It polls
                // the map every second.
                loadingStateTimer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1)};
                loadingStateTimer.Tick += OnLoadingStateTimerTick;

                loadingStateTimer.Start();

                // Loading is set at once when the map is already invalidated; otherwise the state
                // is left as it is until the first tick.
                if (layer.Map.MapExtension.IsInvalidated)
                {
                    LoadingState = LoadingState.Loading;
                }
            }
        }

        public void ReleaseLoadingStateTimer()
        {
            if (loadingStateTimer != null)
            {
                // Unsubscribing and nulling the field lets a later UpdateLoadingState start a
                // fresh timer.
                loadingStateTimer.Tick -= OnLoadingStateTimerTick;
                if (loadingStateTimer.IsEnabled)
                {
                    loadingStateTimer.Stop();
                }

                loadingStateTimer = null;
            }
        }

        public Level GetLevel(int floorIndex)
        {
            if (building != null && building.Levels != null)
            {
                // Turns a floor index back into a position in Levels; for example with GroundFloor
                // 2, floor -1 is Levels[1] and floor 0 is Levels[2]. Positions outside the list
                // give null.
                var levelIndex = floorIndex + building.GroundFloor;

                if (levelIndex >= 0 && levelIndex < building.Levels.Count)
                {
                    return building.Levels[levelIndex];
                }
            }
            return null;
        }

        #endregion

        #region Internal Methods

        internal static void UpdateLevelCenter(Level level)
        {
            var centers = new List<GeoCoordinate>();

            // Only areas with paths count; each path is checked for closure and its center is
            // stored on the area before being averaged.
            foreach (var area in level.OuterAreas.Where(area => area.Paths != null))
            {
                PathHelper.CheckPathIsClosed(area.Paths);
                area.Center = PathHelper.GetPathCenter(area.Paths);
                centers.Add(area.Center);
            }

            var latitude = 0.0;
            var longitude = 0.0;

            foreach (var area in centers)
            {
                latitude += area.Latitude;
                longitude += area.Longitude;
            }

            // The level center is the plain average of the area centers, for example areas
            // centered at latitudes 10 and 12 give 11.
            level.Center = MapMathHelper.GetValidatedGeoCoordinate(latitude / centers.Count, longitude / centers.Count);
            // The quad keys per zoom level are derived from the level's tiles here as well, so a
            // center update also refreshes them.
            level.ZoomLevelQuadKeys = TilesHelper.GetZoomLevelQuadKeys(level.Tiles);
        }

        internal void SelectFloor(int floorIndex)
        {
            // Indices that are not in the floor table are ignored, leaving the current floor
            // selected.
            if (floors != null && floors.ContainsKey(floorIndex))
            {
                SelectedFloor = floors[floorIndex];
            }
        }

        internal void InitializeBuildingPin()
        {
            if (layer != null)
            {

                BuildingPin = layer.AddBuildingPin(Building);

                // The pin is shown from zoom 15 upward and hidden below that, or when there is no
                // map.
                if (layer.Map != null && layer.Map.ZoomLevel >= 15)
                {
                    layer.ChangeBuildingPinVisibility(BuildingPin, true);
                }
                else
                {
                    layer.ChangeBuildingPinVisibility(BuildingPin, false);
                }
            }
        }

        internal async Task ShowInfoBubble()
        {
            // When bubbles are disabled the selection still changes, but no bubble is shown or
            // hidden.
            if (IsInfoBubbleEnable)
            {
                await TryShowInfoBubble();
            }
        }

        internal ISpace TrySelectFacility(Space space)
        {
            // Falls back to the space itself when it is not a facility, no facility is stored
            // under its name, or that facility rejects it.
            ISpace selectedSpace = space;

            if (space != null && IsFacility(space) && 
                facilitiesDictionary.ContainsKey(space.Name) && 
                facilitiesDictionary[space.Name].TrySelectSpace(space))
            {
                selectedSpace = facilitiesDictionary[space.Name];
            }

            return selectedSpace;
        }

        internal void CreateBuildingOverlay()
        {
            foreach (var level in this.Building.Levels)
            {
                // Rebuilds each level's polylines from scratch, replacing what InitializeFloors
                // left there.
                level.MapPolylines = new List<Polyline>();
                List<Accessor> accessors = Building.Accessors;
                var areasWithAccessorRef = level.OuterAreas.Where(area => area.Paths != null);
                foreach (var area in areasWithAccessorRef)
                {
                    if (area.AccessorRefs != null)
                    {
                        var area1 = area;
                        // The area outline is cut at the accessors that the area references by id,
                        // and each piece becomes its own black polyline.
                        List<List<double[]>> areaPathTuples = PathHelper.Split(area.Paths, accessors.Where(a => area1.AccessorRefs.Any(aRef => aRef.Id == a.Id)));
                        foreach (var path in areaPathTuples)
                        {
                            level.MapPolylines.Add(PathHelper.CreatePolyline(path, Colors.Black, Convert.ToUInt32(VenueCoreLayer.PolylineThickness)));
                        }
                        continue;
                    }

                    // Areas without accessor references are drawn as one polyline over their whole
                    // path.
                    level.MapPolylines.Add(PathHelper.CreatePolyline(area.Paths, Colors.Black, Convert.ToUInt32(VenueCoreLayer.PolylineThickness)));
                }
            }
        }
        #endregion

        #region Private Methods

        private static bool IsFacility(Space space)
        {
            return Facility.IsFacility(space);
        }

        private int GetFloorIndex(Level level)
        {
            if (building != null)
            {
                // The floor index is the level's position relative to the ground level; for
                // example with GroundFloor 2, position 0 is floor -2 and position 3 is floor 1.
                return building.Levels.IndexOf(level) - building.GroundFloor;
            }
            return 0;
        }

        private Floor CreateFloor(Level level, int floorIndex)
        {
            // A level synonym wins over the number; numbers use the invariant culture so the label
            // does not depend on the device culture.
            var floorName = string.IsNullOrEmpty(level.Synonym)
                ? GetFloorNumber(floorIndex).ToString(System.Globalization.CultureInfo.InvariantCulture) 
                : level.Synonym;

            return new Floor(floorIndex, floorName);
        }

        private int GetFloorNumber(int floorIndex)
        {
            // Only floors at or above ground are shifted; with GroundIsFirstFloor true, floor 0
            // becomes "1" and floor -1 stays "-1".
            var floorNumberAdjust = GroundIsFirstFloor && floorIndex >= 0 ? 1 : 0;

            return floorIndex + floorNumberAdjust;
        }

        private void InitilizeCategoriesList()
        {
            var spaceCategories = new List<string>();

            // Collects each distinct place category id of the spaces in Spaces; spaces without
            // content or a category id add nothing.
            foreach (var space in Spaces.Where(space => space.Content != null && space.Content.PlaceCategoryId != null)
                       .Where(space => !spaceCategories.Contains(space.Content.PlaceCategoryId)))
            {
                spaceCategories.Add(space.Content.PlaceCategoryId);
            }

            spaceCategories = spaceCategories.OrderBy(c => c).ToList();
            // The empty first entry stands for no category and equals the starting value of
            // CategoryFilter.
            spaceCategories.Insert(0, string.Empty);

            categories = spaceCategories;

            OnPropertyChanged("Categories");
        }

        private void InitializeFloors()
        {
            foreach (var level in Building.Levels)
            {
                // Existing polylines are kept; a null list is replaced so later code can add to
                // it.
                level.MapPolylines = level.MapPolylines ?? new List<Polyline>();
                UpdateLevelCenter(level);

                var floorIndex = GetFloorIndex(level);
                // Floors are keyed by ground-relative index, which SelectFloor, GetLevel and
                // InitializeAreaSpaces all rely on.
                floors.Add(floorIndex, CreateFloor(level, floorIndex));
            }

            // Runs after all levels are processed, once per Building assignment.
            layer.TileSource.ResetNonExistingTiles();
        }

        private void InitializeAreaSpaces(OuterArea area, int floorIndex)
        {
            var noNameSpaces = new List<Space>();

            foreach (var space in area.Spaces)
            {
                if (string.IsNullOrEmpty(space.Name))
                {
                    // Unnamed spaces are removed after the loop, because the collection is still
                    // being enumerated here.
                    noNameSpaces.Add(space);
                    continue;
                }

                if (space.Center == null)
                {
                    // A missing center comes from the first media reference's center when there is
                    // one, otherwise from the center of the space's own path.
                    if (space.MediaReference != null && space.MediaReference.Count > 0 && space.MediaReference[0].Center != null)
                    {
                        space.Center = MapMathHelper.GetValidatedGeoCoordinate(space.MediaReference[0].Center.Latitude, space.MediaReference[0].Center.Longitude);
                    }
                    else
                    {
                        space.Center = PathHelper.GetPathCenter(space.Path);
                    }
                }

                if (space.BoundingBox == null)
                {
                    space.BoundingBox = PathHelper.GetBoundingBox(space.Path);
                }

                // The floor must already be in the table, so InitializeFloors has to run before
                // this.
                space.Floor = floors[floorIndex];
                space.VenueName = building.Content.DefaultName;

                // Spaces without a category id keep their center, floor and venue name but go into
                // neither Spaces nor the facility dictionary.
                if (space.Content == null || space.Content.Category == null || !space.Content.Category.ContainsKey("id"))
                {
                    continue;
                }

                if (IsFacility(space))
                {
                    var facilityId = Facility.GetId(space);
                    // Later spaces with the same facility id are added to the facility created for
                    // the first one.
                    if (facilitiesDictionary.ContainsKey(facilityId))
                    {
                        facilitiesDictionary[facilityId].AddSpace(space);
                        continue;
                    }

                    var facility = new Facility(space);
                    // A facility without an icon URL is dropped, so later spaces with the same id
                    // create and test a new facility again.
                    if (!string.IsNullOrEmpty(facility.IconUrl))
                    {
                        facilitiesDictionary.Add(facilityId, facility);
                    }

                    continue;
                }

                // Only named, categorized spaces that are not facilities become searchable spaces.
                Spaces.Add(space);
            }

            foreach (var noNameSpace in noNameSpaces)
            {
                area.Spaces.Remove(noNameSpace);
            }
        }

        private void OnLoadingStateTimerTick(object sender, EventArgs e)
        {
            // The map is read here, before the work is queued on the deployment dispatcher.
            var map = layer.Map;

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (map.MapExtension.IsInvalidated)
                {
                    LoadingState = LoadingState.Loading;
                }
                else
                {
                    // Once the map is no longer invalidated the timer is released before the state
                    // becomes Ready, so polling stops after the first settled tick.
                    ReleaseLoadingStateTimer();
                    LoadingState = LoadingState.Ready;
                }
            });
        }

        private async Task TryShowInfoBubble()
        {
            var zoomLevel = layer.Map.ZoomLevel;

            // Below zoom 14 any bubble is hidden, whatever is selected.
            if (zoomLevel < 14)
            {
                await layer.HideInfoBubble(true);
            }
            else
            {
                IFlippable flippable = null;
                // With nothing selected the building's own bubble is shown, but only if the
                // building has a default name.
                if (SelectedSpace == null && Building.Content != null && !string.IsNullOrEmpty(Building.Content.DefaultName))
                {
                    flippable = layer.GetBuildingInfoBubbleData(Building);
                }
                else if (SelectedSpace != null && !string.IsNullOrEmpty(SelectedSpace.Name))
                {
                    // Each cast gives null for the other type, so a Space gets space data and a
                    // Facility falls through to facility data.
                    flippable = layer.GetSpaceInfoBubbleData(SelectedSpace as Space, Building.Id)
                                ?? layer.GetFacilityInfoBubbleData(SelectedSpace as Facility);
                }

                if (flippable != null)
                {
                    await layer.Map.Layers.BubbleLayer.ShowInfoBubble(flippable, true, null);
                }
                else
                {
                    // Hides the bubble when no data could be built, for example for a selected
                    // space without a name.
                    await layer.HideInfoBubble(true);
                }
            }
        }

        #endregion

        private void CheckForFilterResults()
        {
            // A null or empty filter result shows the no-results message; any match hides it.
            bool enableResultMessage = FilteredSpaces != null && FilteredSpaces.Count > 0;
            NoFilterResultVisibility = (enableResultMessage) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
