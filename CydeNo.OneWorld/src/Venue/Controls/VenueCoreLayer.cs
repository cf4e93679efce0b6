/*
 * Runs a map layer that shows indoor venue data. Buildings in the current view get pins. A
 * selected building gets outlines for its current floor. A picked space or facility gets a
 * highlighted shape and icon pins. A raster tile source draws the floor tiles. Zoom, center and
 * tap events from the map drive the flow: view changes compute an extended viewport rectangle,
 * search the service's building index on a thread-pool thread and request only buildings not yet
 * loaded, while taps are hit-tested from the selected building outward to facilities, spaces and
 * other buildings. The methods share several pieces of state: the last tap location, the cached
 * query rectangle, the bubble status reported by the bubble layer, and a tile provider and source
 * that are rebuilt whenever the floor or the stacking type changes.
 */
namespace CydeNo.OneWorld.Venue.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Device.Location;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;
    using Microsoft.Phone.Maps.Controls;
    using CydeNo.OneWorld.Venue.Controls.InfoBubbles;
    using CydeNo.OneWorld.Venue.Dto;
    using CydeNo.OneWorld.Venue.Helpers;
    using CydeNo.OneWorld.Venue.Service;
    using CydeNo.OneWorld.Venue.Service.EventArg;
    using CydeNo.OneWorld.Venue.ViewModels;
    using CydeNo.OneWorld.ImageService;
    using CydeNo.OneWorld.ImageService.Transforms;
    using CydeNo.OneWorld.ImageService.DataProvider;
    using Nokia.CALTATO;
    using CydeNo.OneWorld.Venue.Controls.Base;
    using Windows.System.Threading;
    using IMapObject = CydeNo.OneWorld.IMapObject;
    using Map = CydeNo.OneWorld.Map;
    using MapCenterChangedEventArgs = CydeNo.OneWorld.MapCenterChangedEventArgs;
    using MapPolygon = Nokia.CALTATO.MapPolygon;
    using MapPolyline = Nokia.CALTATO.MapPolyline;
    using MapZoomLevelChangedEventArgs = CydeNo.OneWorld.MapZoomLevelChangedEventArgs;
    using Polygon = CydeNo.OneWorld.Polygon;
    using Polyline = CydeNo.OneWorld.Polyline;

    /// <summary>
    /// Manages the calls to <see cref="Microsoft.Phone.Maps.Controls.Map"/> to display the places of interests coming from a service.
    ///  This class is internal and can't be used directly by the API consumers, only through an instance of the better maps editor
    /// <seealso cref="Microsoft.Phone.Maps.Controls.Layer"/>
    /// </summary>
    internal sealed class VenueCoreLayer : Layer
    {
        #region Constant Members
        /// <summary>
        /// Used as a radius in screen pixels. Tap and icon-center points are both converted to
        /// viewport points, and a tap within this distance of a space's or facility's center counts
        /// as a tap on its icon.
        /// </summary>
        public const double IconRadius = 26; // iconGrowRadius + pin's point height
        /// <summary>
        /// Passed with the height below to MapMathHelper.CreateMaxSizeRect when SelectSpace zooms
        /// the map to a space's bounding box.
        /// </summary>
        public static readonly double MaxZoomWidthInDegrees = 0.0012837722897529602;
        public static readonly double MaxZoomHeightInDegrees = 0.0011167209595441818;
        public static readonly Color AccessorsPolylineColor = Color.FromArgb(255, 240, 240, 240);
        /// <summary>
        /// Upper bound in meters, since GeoCoordinate.GetDistanceTo returns meters; ShowDistance
        /// rejects any distance of this value or more.
        /// </summary>
        private const int MaxDistanceToShow = 100000;
        #endregion
        #region Fields
        /// <summary>
        /// Supplies the positioning and landmark settings read here, and is handed to every
        /// building and space bubble this class creates.
        /// </summary>
        private readonly EnablerSettings enablerSettings;
        private readonly BuildingCollection buildingCollection;
        /// <summary>
        /// Extended viewport rectangle of the last building query. Null forces the next
        /// GetBuildings or center change to query again; RectIsOut and RemoveUnusedBuildings
        /// compare against it.
        /// </summary>
        private LocationRectangle rect;
        /// <summary>
        /// Keeps the building being unselected so its category filter, filter and search visibility
        /// can still be cleared after SelectedBuilding has been set to null.
        /// </summary>
        private BuildingViewModel lastSelectedBuilding;

        /// <summary>
        /// Built for one floor index. ResetVenueTileSource replaces it on a floor change, and
        /// ChangeTileSourceType reuses its FloorLevel when only the tile type changes.
        /// </summary>
        private VenueNMAATileProvider tileProvider;
        /// <summary>
        /// Current venue raster source. ResetVenueTileSource and ChangeTileSourceType remove it
        /// from the map before building its replacement.
        /// </summary>
        private RasterTileSource tileSource;
        private bool isEnabled;
        /// <summary>
        /// Last open or closed state reported by the bubble layer or set through
        /// SetInfoBubbleStatus. Tap handling reads it to decide whether a tap opens or hides the
        /// bubble.
        /// </summary>
        private InfoBubbleStatusEventArgs.Status infoBubbleStatus;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="VenueCoreLayer"/> class.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="bubbleLayer">The bubble Layer.</param>
        /// <param name="settings">The enabler settings.</param>
        internal VenueCoreLayer(Map map, BubbleLayer bubbleLayer, EnablerSettings settings)
        {
            // The layer starts hidden; ResetLayerVisibility makes it visible once it is enabled
            // and the map has a MapExtension.
            IsLiveSightEnabled = false;
            IsVisible = false;
            enablerSettings = settings;
            this.Map = map;
            this.VenueService = new VenueService();
            buildingCollection = new BuildingCollection(this);
            // Registers the facility bubble type with the map's template resolver before any
            // facility bubble data is created here.
            this.Map.InfoBubbleTemplateResolver.SetContentTemplate(typeof(FacilityInfoBubbleData));

            // Called with true while tileProvider is still null, so the unchanged-floor early
            // return cannot apply. If the map has no MapExtension yet, nothing is built, and the
            // source is created by a later reset.
            ResetVenueTileSource(true);
            if (bubbleLayer != null)
            {
                // Keeps infoBubbleStatus in step with the bubble layer's open and closed events;
                // with no bubble layer the status only changes through SetInfoBubbleStatus.
                bubbleLayer.InfoBubbleOpenStateChanged += this.OnInfoBubbleOpenStateChanged;
            }

            // The connectivity service is subscribed through a WeakEventListener rather than this
            // method directly. Its lambda receives the layer as i and forwards the event to
            // OnNetworkConectivityChanged.
            WeakEventListener<VenueCoreLayer, object, EventArgs> networkConectivityListener =
                    new WeakEventListener<VenueCoreLayer, object, EventArgs>(this)
                    {
                        OnEventAction = (i, s, e) => i.OnNetworkConectivityChanged(s, e)
                    };

            NetworkConnectivityService.Current.NetworkConnectivityChanged +=
                      networkConectivityListener.OnEvent;

            if (buildingCollection != null)
            {
                // Floor changes made through the collection run FloorLevelChanged, which rebuilds
                // tiles and redraws the building outline.
                buildingCollection.FloorLevelChanged += FloorLevelChanged;
            }
        }
        #endregion Constructors

        #region Delegates and Events
         /// <summary>
        /// Raised when building has been selected
        /// </summary>
        public event EventHandler BuildingSelected;
        #endregion Delegates and Events

        #region Properties
        #region Public Properties

        /// <summary>
        /// Gets the building collection which stores all the building information
        /// </summary>
        public BuildingCollection BuildingCollection
        {
            get { return this.buildingCollection; }
        }

        /// <summary>
        /// Gets the Tile Source
        /// </summary>
        public RasterTileSource TileSource
        {
            get
            {
                return tileSource;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    // Only a real change reaches ResetLayerVisibility, which binds or unbinds map
                    // events and adds or removes the tile source, pins and loaded buildings.
                    this.ResetLayerVisibility();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is activated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is activated; otherwise, <c>false</c>.
        /// </value>
        public bool IsActivated
        {
            get
            {
                // True exactly when a building is selected; SelectBuilding reads it to detect the
                // first selection, which hides landmarks.
                return this.BuildingCollection != null && this.BuildingCollection.SelectedBuilding != null;
            }
        }

        /// <summary>
        /// Gets the current floor index.
        /// </summary>
        public int CurrentFloorIndex
        {
            get
            {
                // With no selected building, the first building in the collection supplies the
                // floor. With an empty collection the index is 0.
                var building = this.BuildingCollection.SelectedBuilding;
                if (building == null)
                {
                    // Enumerated under a lock on the Buildings collection; the loop only takes the
                    // first element and stops.
                    lock (buildingCollection.Buildings)
                    {
                        foreach (var b in this.buildingCollection.Buildings)
                        {
                            building = b;
                            break;
                        }
                    }

                    if (building == null)
                    {
                        return 0;
                    }
                }

                // Reading the index has a side effect: a building with no selected floor gets
                // floor 0 selected, and 0 is returned.
                if (building.SelectedFloor != null)
                {
                    return building.SelectedFloor.Index;
                }
                else
                {
                    building.SelectFloor(0);
                    return 0;
                }
            }
        }
        #endregion Public Properties

        #region Internal Properties

        /// <summary>
        /// Gets the polyline thickness.
        /// </summary>
        internal static double PolylineThickness
        {
            // Static, so one value is shared by every instance. It is refreshed from
            // PathHelper.GetPolylineThickness for the map's zoom before overlays are built.
            get;
            private set;
        }

        /// <summary>
        /// Gets the venue service.
        /// </summary>
        internal VenueService VenueService
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the zoom level.
        /// </summary>
        internal double ZoomLevel
        {
            // Copied from the map in BindMap and updated on every zoom change while the layer is
            // bound.
            get;
            private set;
        }
        #endregion Internal Properties

        #region Public Properties
        /// <summary>
        /// Gets the Map object
        /// </summary>
        internal Map Map
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the map control of the better view
        /// </summary>
        internal MapControl MapControl
        {
            // Null until InitializeMapControl runs. UnselectBuilding, SelectBuilding,
            // ResetLayerVisibility and DrawSpaceSelection use it.
            get;
            private set;
        }

        /// <summary>
        /// Geographic point of the last tap on a building, space marker or layer polygon. The
        /// bubble builders place bubbles there instead of at the object's center; the public
        /// SelectSpace clears it.
        /// </summary>
        private GeoCoordinate LastTapLocation { get; set; }
        #endregion
        #endregion Properties
        #region Methods

        #region Public methods

        /// <summary>
        /// gets a building's pin object
        /// </summary>
        /// <param name="building">The building.</param>
        /// <returns><see cref="IFlippable"/>> building pin</returns>
        public IFlippable GetBuildingInfoBubbleData(Dto.Building building)
        {
            // Falls back to the center of the building's first level when no tap is recorded, for
            // example when SelectBuilding was called with a null location.
            GeoCoordinate location = LastTapLocation ?? building.Levels[0].Center;
            return new BuildingInfoBubbleData(building, this.enablerSettings)
            {
                Location = location,
                Title = building.Content.DefaultName,
                Distance = AssignDistance(location)
            };
        }

        /// <summary>
        /// Gets the space information bubble data.
        /// </summary>
        /// <param name="space">The space.</param>
        /// <param name="buildingId">Building Id.</param>
        /// <returns>
        /// the space info bubble'
        /// </returns>
        public IFlippable GetSpaceInfoBubbleData(Space space, string buildingId)
        {
            if (space == null)
            {
                return null;
            }

            // The tap and the space center are compared in viewport pixels. For a space with an
            // icon and a tap 20 pixels from its center, 20 is within IconRadius of 26, so the
            // bubble moves to the center and is anchored 10 pixels up, above the pin. A tap 40
            // pixels away keeps the tap point with no offset.
            GeoCoordinate location = LastTapLocation ?? space.Center;
            double tapScreenDistance = MapMathHelper.GetDistanceBetweenPoints(
                                                         this.Map.ConvertGeoCoordinateToViewportPoint(
                                                            location),
                                                         this.Map.ConvertGeoCoordinateToViewportPoint(
                                                            space.Center));
            bool tapIsOnIconImage = space.IconUrl != null && tapScreenDistance <= IconRadius;
            location = tapIsOnIconImage ? space.Center : location;

            return new SpaceInfoBubbleData(space, this.enablerSettings, buildingId)
            {
                Location = location,
                AnchorOffset = tapIsOnIconImage ? new Point(0, -10) : new Point(0, 0),
                Distance = AssignDistance(location)
            };
        }

        /// <summary>
        /// Gets the building information bubble data.
        /// </summary>
        /// <param name="facility">The facility.</param>
        /// <returns>
        /// the building info bubble'
        /// </returns>
        public IFlippable GetFacilityInfoBubbleData(ViewModels.Facility facility)
        {
            // Returns null for a null facility. Facility bubbles sit at the facility's center and
            // carry no distance.
            if (facility != null)
            {
                return new FacilityInfoBubbleData(facility)
                {
                    Location = facility.Center,
                    Title = facility.Name
                };
            }

            return null;
        }

        /// <summary>
        /// Unselect the building that has previously been selected
        /// </summary>
        /// <param name="unselectViewModel">Whether or not the building's view model should be unselected</param>
        public void UnselectBuilding(bool unselectViewModel = true)
        {
            // Clears any space selection first, hiding its bubble without animation.
            this.UnselectSpace(false);
            if (this.BuildingCollection.SelectedBuilding != null)
            {
                lastSelectedBuilding = this.BuildingCollection.SelectedBuilding;
                // When false, the caller is about to assign another building (SelectBuilding
                // passes false). The view model selection and the landmark setting are then left
                // as they are.
                if (unselectViewModel)
                {
                    this.BuildingCollection.SelectedBuilding = null;
                    // Landmarks that SelectBuilding hid on the first selection are restored to the
                    // setting's value.
                    this.MapControl.InternalSetLandmarksVisible(this.enablerSettings.AreLandmarksVisible);
                }

                // Removes every overlay except building pins, then resets the old building's
                // filters and hides the floor picker.
                this.RemoveMapOverlays();
                lastSelectedBuilding.CategoryFilter = string.Empty;
                lastSelectedBuilding.Filter = null;
                lastSelectedBuilding.SearchVisibility = Visibility.Collapsed;
                this.BuildingCollection.FloorsVisibility = Visibility.Collapsed;
                // With no building selected, the venue tiles go back to the Base type, under the
                // layer's drawn paths.
                this.MoveTilesOverlay(isOnTop: false);
            }
        }

        /// <summary>
        /// Selects a space.
        /// </summary>
        /// <param name="space">The space.</param>
        public void SelectSpace(ISpace space)
        {
            // Does nothing without a selected building. A space is selected only if it belongs to
            // that building: facilities are looked up in Facilities, everything else in Spaces, by
            // reference equality.
            var building = this.BuildingCollection.SelectedBuilding;
            if (building != null)
            {
                // Cleared so the bubble is placed at the space's center rather than at an earlier
                // tap point.
                this.LastTapLocation = null;

                if (space is Facility)
                {
                    if (building.Facilities.Cast<ISpace>().Any(item => item == space))
                    {
                        this.SelectSpace(space, building);
                    }
                }
                else if (building.Spaces.Cast<ISpace>().Any(item => item == space))
                {
                    this.SelectSpace(space, building);
                }
            }
        }

        /// <summary>
        /// Note: Just for better editor, do not use it for PDP.
        /// Get venue map's outline information by selected venue data.
        /// </summary>
        /// <param name="venueData">The venue data.</param>
        /// <param name="zoom">The zoom.</param>
        /// <returns>List of <see cref="IMapObject"/>.</returns>
        public List<IMapObject> GetVenueMapOutline(VenueData venueData, double zoom)
        {
            // Returns null when no building or geometry matches. A matching space yields one
            // translucent filled polygon; otherwise the building's current level yields black
            // polylines.
            if (buildingCollection == null)
            {
                return null;
            }

            // A SpaceId that is null or matches no space falls through to the level outline.
            // DrawBuildingSelection relies on this to get building outlines.
            var building = buildingCollection.Buildings.FirstOrDefault(b => b.Building.Id == venueData.BuildingId);
            if (building != null)
            {
                var space = building.Spaces.FirstOrDefault(s => s.Id == venueData.SpaceId);
                if (space != null)
                {
                    var centers = PathHelper.GetPath(space.Path);
                    // A fill alpha of 63 out of 255 makes the space shade roughly a quarter
                    // opaque. The outline is transparent with width 0, so only the fill shows.
                    Polygon polygon = new Polygon() { FillColor = Color.FromArgb(63,0,0,0), Points = centers, Attribute = new LineAttribute() { Color = Color.FromArgb(0, 0, 0, 0), Width = 0 } };
                    return new List<IMapObject> { polygon };
                }

                // The floor comes from CurrentFloorIndex, not from venueData.Floor.
                var level = building.GetLevel(this.CurrentFloorIndex);
                if (level != null && level.MapPolylines != null)
                {
                    var polylines = new List<IMapObject>();
                    foreach (var polyline in level.MapPolylines)
                    {
                        // Width comes from PathHelper for the requested zoom. Convert.ToUInt32
                        // rounds it to the nearest whole number for the line attribute.
                        polylines.Add(new Polyline
                        {
                            Points = polyline.Points,
                            Attribute = new LineAttribute() { Color = Color.FromArgb(255, 0, 0, 0), Width = Convert.ToUInt32(PathHelper.GetPolylineThickness(zoom)) }
                        });
                    }

                    return polylines;
                }
            }

            return null;
        }

        /// <summary>
        /// Resets the floor level to the ground floor.
        /// </summary>
        public void ResetFloorLevel()
        {
            // Reading CurrentFloorIndex may itself select floor 0 on a building. If the index is
            // already 0, nothing more happens and no event is raised.
            if (this.CurrentFloorIndex == 0)
            {
                return;
            }

            // Every loaded building goes to floor 0, not only the selected one, so all buildings
            // show the same floor.
            foreach (var building in this.BuildingCollection.Buildings)
            {
                building.SelectFloor(0);
            }

            this.BuildingCollection.UpdateFloorsSource();
            // Called directly rather than through the collection's event, so the tiles and the
            // building outline are redrawn for floor 0.
            this.FloorLevelChanged(this, EventArgs.Empty);
        }
        #endregion Public methods

        #region Internal methods

        /// <summary>
        /// method to call when the coreLayer is set to the MapExtension
        /// </summary>
        /// <param name="mapControl">The map control.</param>
        internal void InitializeMapControl(MapControl mapControl)
        {
            this.MapControl = mapControl;
            // Setting IsEnabled runs ResetLayerVisibility only when the value changes. When the
            // layer was already enabled and stays enabled nothing reloads, so the index request is
            // started here instead.
            var wasEnabled = this.IsEnabled;
            this.IsEnabled = mapControl.AreVenuesEnabled;

            if (this.IsEnabled && wasEnabled)
            {
                this.GetIndexBoundingBoxesData();
            }
        }

        internal void RestoreSpaceSelection(ISpace space)
        {
            var building = this.BuildingCollection.SelectedBuilding;
            if (building != null)
            {
                // The bubble flag is turned off while SelectedSpace is set and drawn, then turned
                // back on, so the view model sees it disabled for the whole restore.
                building.IsInfoBubbleEnable = false;
                building.SelectedSpace = space;
                this.DrawVenueSelection(building);
                building.IsInfoBubbleEnable = true;
            }
        }

        /// <summary>
        /// A tile key is available when, for some building's current level, its ancestor is in the
        /// level's zoom-14 key list and the key itself is in the list for the requested zoom.
        /// </summary>
        internal bool IsQuadKeyAvailable(string quadKey, int zoomLevel)
        {
            foreach (var building in BuildingCollection.Buildings)
            {
                // Uses each building's own selected floor. Levels that are missing for that floor
                // are skipped.
                var level = building.GetLevel(building.SelectedFloor.Index);
                if (level == null)
                {
                    continue;
                }

                var zoomLevelQuadKeys = level.ZoomLevelQuadKeys;
                if (zoomLevelQuadKeys.Keys.Contains(zoomLevel) && 
                    zoomLevelQuadKeys.Keys.Contains(14))
                {
                    var qks = zoomLevelQuadKeys[14];
                    if (qks != null && qks.Count > 0)
                    {
                        // The ancestor is cut to the length of the first zoom-14 key, so all keys
                        // in that list are taken to share one length. For example, a 16-character
                        // key is reduced to a 14-character parent when the stored keys have 14
                        // characters.
                        var qk = TilesHelper.GetParentQuadKey(quadKey, qks[0].Length);
                        // List.BinarySearch needs both key lists in ascending order. A
                        // non-negative result means the key was found.
                        if (qks.BinarySearch(qk) > -1)
                        {
                            var currentQks = zoomLevelQuadKeys[zoomLevel];
                            if (currentQks.BinarySearch(quadKey) > -1)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        internal void ResetVenueTileSource(bool isFloorChanging = false)
        {
            // Holds CurrentFloorIndex, which names the source and is given to the provider.
            var currentZoomLevel = this.CurrentFloorIndex;
            if (isFloorChanging)
            {
                // On a floor change, an existing provider already built for this floor means there
                // is nothing to rebuild.
                if (this.tileProvider != null && currentZoomLevel == this.tileProvider.FloorLevel)
                {
                    return;
                }
            }

            var type = RasterTileType.Base;
            if (this.Map == null || this.Map.MapExtension == null)
            {
                return;
            }

            // The old source's type is carried over, so a source raised to Overlay while a
            // building is selected stays raised after the rebuild.
            if (this.tileSource != null)
            {
                type = tileSource.Type;
                this.Map.RemoveRasterTileSource(tileSource);
            }

            // A new provider is made on first use or on a floor change; a type-only reset reuses
            // the current provider.
            if (this.tileProvider == null || isFloorChanging)
            {
                this.tileProvider = new VenueNMAATileProvider(currentZoomLevel, this);
            }

            this.SetTileSource(currentZoomLevel, type);
            // The new source is added only while enabled; otherwise ResetLayerVisibility adds it
            // when the layer is enabled.
            if (IsEnabled)
            {
                this.Map.AddRasterTileSource(this.tileSource);
            }
        }

        internal void DrawVenueSelection(BuildingViewModel model)
        {
            // A selected space takes precedence; without one the whole building outline is drawn.
            // A null model draws nothing.
            if (model != null)
            {
                if (model.SelectedSpace != null)
                {
                    this.DrawSpaceSelection(model.SelectedSpace);
                }
                else
                {
                    this.DrawBuildingSelection(model);
                }
            }
        }

        internal void SelectBuilding(string buildingId, GeoCoordinate location)
        {
            var buildings = BuildingCollection.Buildings;
            // Ignores unknown ids, and also the building that is already selected, so a repeat tap
            // on its pin does not reset its selection.
            if (buildings.Any(b => b.Building.Id == buildingId))
            {
                if (BuildingCollection.SelectedBuilding != null && BuildingCollection.SelectedBuilding.Building.Id == buildingId)
                {
                    return;
                }

                var model = buildings.FirstOrDefault(b => b.Building.Id == buildingId);
                if (model != null)
                {
                    // Stored before selecting so the building bubble opens at the pin's location
                    // instead of the level center.
                    this.LastTapLocation = location;
                    this.SelectBuilding(model);
                }
            }
        }

        internal void ChangeBuildingPinVisibility(BuildingInfoBubbleData pin, bool isVisible)
        {
            // Both branches look up the native icon for the pin and set its visibility. A pin with
            // no native icon is ignored.
            if (isVisible)
            {
                var pinObj = MapObjects.GetMapIcon(pin);
                if (pinObj != null)
                {
                    pinObj.put_Visible(true);
                }
            }
            else
            {
                var pinObj = MapObjects.GetMapIcon(pin);
                if (pinObj != null)
                {
                    pinObj.put_Visible(false);
                }
            }
        }

        internal BuildingInfoBubbleData AddBuildingPin(Building building)
        {
	        // The pin sits at the center of the first entry in Levels, whatever floor is selected.
	        GeoCoordinate location = building.Levels[0].Center;
            var data = new BuildingInfoBubbleData(building, this.enablerSettings)
                {
                    Location = location,
                    Title = building.Content.DefaultName,
                    Distance = this.AssignDistance(location)
                };
            // Building pins are the one object type that RemoveMapOverlays leaves on the map.
            this.MapObjects.Add(data);
            return data;
        }

        internal async Task CloseInfoBubble()
        {
            // Closing means hiding through the bubble layer without animation.
            await HideInfoBubble(false);
        }

        internal async Task HideInfoBubble(bool useAnimation = true)
        {
            await this.Map.Layers.BubbleLayer.HideInfoBubble(useAnimation);
        }

        internal void RemoveBuildingPin(BuildingViewModel buildingViewModel)
        {
            if (buildingViewModel != null && buildingViewModel.BuildingPin != null)
            {
                this.MapObjects.Remove(buildingViewModel.BuildingPin);
            }
        }

        internal int AssignDistance(GeoCoordinate location)
        {
	        // -1 means no distance. It is returned for an unknown target, for no current position,
	        // and for a distance ShowDistance rejects. For example, a point 250.7 m away gives 250
	        // after the int cast truncates it, while 150000 m gives -1.
	        if (location == null || location.IsUnknown)
	        {
		        return -1;
	        }

	        var ls = this.Map.LocationSource;
	        if (ls == null || ls.Location == null || ls.Location.IsUnknown)
	        {
		        return -1;
	        }

            int distance = (int)location.GetDistanceTo(ls.Location);
            
            if (!this.ShowDistance(distance, true))
	        {
		        return -1;
	        }
	        
			return distance;
        }

        internal bool ShowDistance(int distance, bool considerGpsType)
        {
            bool canShowDistanceForCurretGpsState = !considerGpsType;
            if (considerGpsType)
            {
                // A distance is only shown with positioning enabled in the settings and a location
                // source reporting Ready. With considerGpsType false, only the distance bounds
                // apply.
                canShowDistanceForCurretGpsState = this.Map != null && this.Map.LocationSource != null
                  && this.enablerSettings.IsPositioningEnabled && this.Map.LocationSource.Status == LocationStatus.Ready;
            }

            // Zero is rejected along with negatives, so a distance truncated to 0 is hidden. The
            // upper bound is exclusive: 99999 can show and 100000 cannot.
            if (distance > 0 && distance < MaxDistanceToShow)
            {
                return canShowDistanceForCurretGpsState;
            }
            else
            {
                return false;
            }
        }

        internal void SetInfoBubbleStatus(InfoBubbleStatusEventArgs.Status status)
        {
            infoBubbleStatus = status;
        }
        #endregion Internal methods

        #region Private Methods

        #region venue costumization methods

        /// <summary>
        /// Changes the location of the Venue tiles overlay depending in the parameter passed
        /// in the current Map.MapExtension context
        /// </summary>
        /// <param name="isOnTop">if set to true set the tiles over the Layers paths.</param>
        private void MoveTilesOverlay(bool isOnTop)
        {
            // Overlay puts the venue tiles above the layer's paths while a building is selected;
            // Base puts them back under.
            this.ChangeTileSourceType(isOnTop ? RasterTileType.Overlay : RasterTileType.Base);
        }

        /// <summary>
        /// Changes the type of the tile source.
        /// </summary>
        /// <param name="type">The type.</param>
        private void ChangeTileSourceType(RasterTileType type)
        {
            if (this.tileSource != null && this.Map != null && this.Map.MapExtension != null)
            {
                // The source is removed, rebuilt for the provider's current floor with the
                // requested type, and added back only while enabled. Nothing happens without a
                // source, map or extension.
                this.Map.RemoveRasterTileSource(tileSource);
                this.SetTileSource(this.tileProvider.FloorLevel, type);

                if (this.IsEnabled)
                {
                    this.Map.AddRasterTileSource(this.tileSource);
                }
            }
        }

        /// <summary>
        /// Gets the index bounding boxes data.
        /// </summary>
        private void GetIndexBoundingBoxesData()
        {
            // Subscribes before starting the request so a quick completion still reaches the
            // handler. The handler detaches itself on completion.
            this.VenueService.GetIndexBoundingBoxFileCompleted += this.OnGetIndexBoundingBoxFileCompleted;
            this.VenueService.BeginGetIndexBoundingBoxes();
        }

        /// <summary>
        /// Called when [building selection].
        /// </summary>
        private void OnBuildingSelection()
        {
            // Shows the floor picker and raises the tiles before notifying listeners, so handlers
            // see the building-selected state.
            this.BuildingCollection.FloorsVisibility = Visibility.Visible;
            this.MoveTilesOverlay(isOnTop: true);
            if (this.BuildingSelected != null)
            {
                // Raised with null event args.
                this.BuildingSelected(this, null);
            }
        }
        
        /// <summary>
        /// Updates the buildings if needed
        /// </summary>
        private void UpdateBuildings()
        {
            // Posted to the dispatcher, so GetBuildings runs on the UI thread after the current
            // event handler returns.
            Deployment.Current.Dispatcher.BeginInvoke(this.GetBuildings);
        }

        /// <summary>
        /// Called when [zoom changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MapZoomLevelChangedEventArgs"/> instance containing the event data.</param>
        private void OnZoomChanged(object sender, MapZoomLevelChangedEventArgs e)
        {
            this.ZoomLevel = e.Zoom;

            // Below zoom 14, where GetBuildings and taps do nothing, the building selection is
            // dropped and all floors go back to 0.
            if (e.Zoom < 14)
            {
                this.UnselectBuilding(true);
                this.ResetFloorLevel();
            }

            // Pin visibility and line widths follow the new zoom before the viewport query is
            // queued.
            this.BuildingCollection.UpdateBuildingPinsVisibility(e.Zoom);
            this.UpdatePolylineThickness(e.Zoom);

            this.UpdateBuildings();
        }

        /// <summary>
        /// Updates the polyline thickness.
        /// </summary>
        /// <param name="zoom">The zoom.</param>
        private void UpdatePolylineThickness(double zoom)
        {
            // Walks the native map icons and rewrites only the widths that differ. An icon is
            // checked as a polyline first and as a polygon otherwise.
            var width = Convert.ToUInt32(PathHelper.GetPolylineThickness(zoom));
            var mapIcons = this.MapObjects.MapIcons;
            foreach (var mapIcon in mapIcons)
            {
                var polyline = mapIcon as MapPolyline;
                if (polyline != null && polyline.LineAttributes.Width != width)
                {
                    polyline.LineAttributes.put_Width(width);
                }
                else
                {
                    var polygon = mapIcon as MapPolygon;
                    if (polygon != null && polygon.LineAttributes.Width != width)
                    {
                        polygon.LineAttributes.put_Width(width);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a pin to the center of a space.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="space">The space.</param>
        private void AddPin(GeoCoordinate center, ISpace space)
        {
            // The composed pin image is cached under the icon URL plus "_pin". A cache hit skips
            // both the download wait and the rendering.
            var pinImageKey = space.IconUrl + "_pin";
            if (ImageProvider.Instance.DataCache.HasImage(pinImageKey))
            {
                var pinData = ImageProvider.Instance.DataCache.GetImage(pinImageKey, new NoTransform());
                this.AddPinMarker(pinData.Data, center, space);
                return;
            }

            // The handler waits for this space's icon URL, detaches itself and builds the pin. It
            // is declared before being assigned so the lambda can unsubscribe itself.
            EventHandler<string> action = null;
            action = (o, s) =>
                {
                    if (s == space.IconUrl)
                    {
                        IconsHelper.Current.GetOnlineIconCompleted -= action;
                        
                        this.AddPin(center, space, IconsHelper.Current.GetIcon(space.IconUrl));
                    }
                };

            // Subscribed before GetIcon is called, so a download that completes during that call
            // is still seen.
            IconsHelper.Current.GetOnlineIconCompleted += action;

            // A non-null bitmap means the icon is available at once, so the handler is removed and
            // the pin is built immediately.
            var bitmap = IconsHelper.Current.GetIcon(space.IconUrl);
            if (bitmap != null)
            {
                IconsHelper.Current.GetOnlineIconCompleted -= action;
                
                this.AddPin(center, space, bitmap);
            }
        }

        /// <summary>
        /// Adds a pin to the center of a space.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="space">The space.</param>
        /// <param name="bitmap">The bitmap.</param>
        private void AddPin(GeoCoordinate center, ISpace space, BitmapImage bitmap)
        {
            var pinImageKey = space.IconUrl + "_pin";
            // Spaces get a black disc at alpha 102 of 255; facilities and any other ISpace get an
            // opaque black disc.
            var backGround = new SolidColorBrush((space as Space) != null ?
                Color.FromArgb(102, 0, 0, 0) : Colors.Black);

            // A 52 by 52 circle with a white 2-pixel stroke. The 44-pixel icon inside has a
            // 4-pixel margin, so 4 + 44 + 4 = 52 and the icon is centered.
            var ellipse = new Ellipse()
                {
                    Height = 52,
                    Width = 52,
                    Fill = backGround,
                    StrokeThickness = 2,
                    Stroke = new SolidColorBrush(Colors.White)
                };
            var image = new Image()
                {
                    Source = bitmap,
                    Height = 44,
                    Width = 44,
                    Margin = new Thickness(4)
                };
            var grid = new Grid();
            grid.Children.Add(ellipse);
            grid.Children.Add(image);

            // The grid is rendered to bytes and cached under the pin key, so later AddPin calls
            // for this icon take the cache path.
            var buffer = MediaManipulationHelper.ToBitmapBytes(grid);

            ImageProvider.Instance.DataCache.Add(pinImageKey, buffer);

            this.AddPinMarker(buffer, center, space);
        }

        private void AddPinMarker(byte[] iconData, GeoCoordinate center, ISpace space)
        {
            // Facilities get a facility bubble marker. Spaces get a space bubble marker with a
            // 10-pixel upward anchor and a distance. Any other ISpace adds nothing.
            IMarker marker = null;
            var facility = space as Facility;
            var subSpace = space as Space;
            if (facility != null)
            {
                marker = new FacilityInfoBubbleData(facility)
                    {
                        Location = center,
                        Title = facility.Name
                    };
            }
            else if (subSpace != null)
            {
                // An empty building id is used when no building, or no building data, is selected.
                var buildingId = this.BuildingCollection == null || this.BuildingCollection.SelectedBuilding == null ||
                    this.BuildingCollection.SelectedBuilding.Building == null ? string.Empty : this.BuildingCollection.SelectedBuilding.Building.Id;

                marker = new SpaceInfoBubbleData(subSpace, this.enablerSettings, buildingId)
                    {
                        Location = center,
                        AnchorOffset = new Point(0, -10),
                        Distance = this.AssignDistance(center)
                    };
            }

            if (marker == null)
            {
                return;
            }

            // The 48 by 48 size goes through ScreenHelper.WxgaToWvga before the raster buffer is
            // sized and filled.
            var pinSize = new Size(48, 48);
            var screenSize = ScreenHelper.WxgaToWvga(pinSize);
            var pinData = new RasterImageData(screenSize);
            pinData.SetData(iconData);

            marker.MarkerImage.ImageData = pinData;
            // Centering the transform origin makes any transform of the marker image act about its
            // middle.
            marker.MarkerImage.RenderTransformOrigin = new Point(0.5, 0.5);

            this.MapObjects.Add(marker);
        }
        #endregion venue costumization methods

        #region venue service calls methods

        /// <summary>
        /// Resets the layer visibility.
        /// </summary>
        private void ResetLayerVisibility()
        {
            // Clearing rect makes the next GetBuildings treat the view as new, even if the map has
            // not moved.
            this.rect = null;

            // Without a map extension the method stops here, so visibility and event bindings stay
            // as they were.
            if (this.Map == null || this.Map.MapExtension == null)
            {
                return;
            }

            if (this.IsEnabled)
            {
                // Unbinding first keeps a repeated call from attaching each map handler twice.
                this.UnbindMap();
                this.BindMap();

                // Once the index is loaded, buildings are queried at once; otherwise the index is
                // requested and its completion handler queries them.
                if (this.VenueService.IndexManager.IsInitialized)
                {
                    this.GetBuildings();
                }
                else
                {
                    GetIndexBoundingBoxesData();
                }

                if (this.tileSource != null)
                {
                    this.Map.AddRasterTileSource(tileSource);
                }

                this.IsVisible = true;
            }
            else
            {
                this.IsVisible = false;
                this.UnbindMap();

                // Disabling drops the selection, every map object including building pins, and all
                // loaded buildings, so re-enabling reloads them from the index.
                this.UnselectBuilding(true);
                this.MapObjects.Clear();
                this.BuildingCollection.RemoveAllBuildings();

                // Only bubbles showing venue data are closed; other content on the shared bubble
                // layer stays open.
                var data = this.MapControl.Layers.BubbleLayer.InfoBubble == null ? null : this.MapControl.Layers.BubbleLayer.InfoBubble.Data;
                if (data is FacilityInfoBubbleData ||
                    data is BuildingInfoBubbleData ||
                    data is SpaceInfoBubbleData)
                {
                    data.Close(false); 
                }

                if (this.tileSource != null)
                {
                    this.Map.RemoveRasterTileSource(tileSource);
                }
            }
        }

        /// <summary>
        /// Binds the map.
        /// </summary>
        private void BindMap()
        {
            if (this.Map != null)
            {
                // Zoom and line thickness are taken from the map before the handlers attach, since
                // no zoom event arrives until the map zooms again.
                this.ZoomLevel = this.Map.ZoomLevel;
                PolylineThickness = PathHelper.GetPolylineThickness(this.Map.ZoomLevel);

                this.Map.ZoomLevelChanged += this.OnZoomChanged;
                this.Map.CenterChanged += this.OnMapCenterChanged;
                this.Map.ObjectTap += this.OnMapObjectTap;
                this.Map.Tap += this.OnMapTap;
            }
        }

        /// <summary>
        /// Unbinds the map.
        /// </summary>
        private void UnbindMap()
        {
            if (this.Map != null)
            {
                this.Map.ZoomLevelChanged -= this.OnZoomChanged;
                this.Map.CenterChanged -= this.OnMapCenterChanged;
                this.Map.ObjectTap -= this.OnMapObjectTap;
                this.Map.Tap -= this.OnMapTap;
            }
        }
        #endregion venue service calls methods

        #region map events

        private void OnInfoBubbleOpenStateChanged(object sender, InfoBubbleStatusEventArgs e)
        {
            infoBubbleStatus = e.Action;
        }

        /// <summary>
        /// Called when [map object tap].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="MapObjectTappedEventArgs"/> instance containing the event data.</param>
        private void OnMapObjectTap(object sender, MapObjectTappedEventArgs args)
        {
            // Tapped objects are tested in this order: building pin, facility marker, space
            // marker, then a polygon held by this layer. The first match handles the tap.
            var buildingInfoBubbleData = args.MapObject as BuildingInfoBubbleData;
            if (buildingInfoBubbleData != null)
            {
                this.SelectBuilding(buildingInfoBubbleData.Building.Id, buildingInfoBubbleData.Location);
                return;
            }

            var facilityInfoBubbleData = args.MapObject as FacilityInfoBubbleData;
            if (facilityInfoBubbleData != null)
            {
                var facility = facilityInfoBubbleData.Facility;
                // A marker placed away from the facility's center selects the facility space
                // nearest that marker and shows the bubble. A marker at the center toggles the
                // bubble instead.
                if (facilityInfoBubbleData.Location != facility.Center)
                {
                    facility.SelectNearestSpace(facilityInfoBubbleData.Location);
                    this.BuildingCollection.SelectedBuilding.ShowInfoBubble();
                }
                else
                {
                    this.ShowOrHideInfoBubble();
                }

                return;
            }

            var spaceInfoBubbleData = args.MapObject as SpaceInfoBubbleData;
            if (spaceInfoBubbleData != null)
            {
                // Recorded so the bubble is placed at the tapped marker.
                this.LastTapLocation = spaceInfoBubbleData.Location;
                this.ShowOrHideInfoBubble();
                return;
            }

            var polygon = args.MapObject as Polygon;
            if (polygon != null && MapObjects.Contains(polygon))
            {
                var tapLocation = Map.ConvertViewportPointToGeoCoordinate(args.Position);
                if (tapLocation == null || tapLocation.IsUnknown)
                {
                    return;
                }

                this.LastTapLocation = tapLocation;
                this.ShowOrHideInfoBubble();
                // The polygon tap is then replayed as a map tap at the same viewport point, so
                // building, facility and space hit testing also run.
                this.OnMapTap(sender, new MapGestureEventArgs(null, args, args.Position));
            }
        }

        private void ShowOrHideInfoBubble()
        {
            // A Closed status opens the selected building's bubble; any other status hides the
            // bubble with animation. The hide task is not awaited.
            if (infoBubbleStatus == InfoBubbleStatusEventArgs.Status.Closed)
            {
                this.BuildingCollection.SelectedBuilding.ShowInfoBubble();
            }
            else
            {
                this.HideInfoBubble();
            }
        }

        /// <summary>
        /// Called when [network conectivity changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnNetworkConectivityChanged(object sender, EventArgs e)
        {
            // Acts only on going online while enabled. A missing index is requested again;
            // otherwise the whole layer is refreshed on the UI thread.
            if (NetworkConnectivityService.Current.CurrentNetworkMode ==
                        NetworkConnectivityService.NetworkMode.Online &&
                        this.IsEnabled)
            {
                if (!this.VenueService.IndexManager.IsInitialized)
                {
                    this.VenueService.BeginGetIndexBoundingBoxes();
                }
                else
                {
                    Deployment.Current.Dispatcher.BeginInvoke(this.ResetLayerVisibility);
                }
            }
        }

        /// <summary>
        /// Called when [get index bounding box file completed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnGetIndexBoundingBoxFileCompleted(object sender, EventArgs e)
        {
            // Unsubscribes first. On failure, GetIndexBoundingBoxesData subscribes again and
            // restarts the request, so each failed load starts another one.
            this.VenueService.GetIndexBoundingBoxFileCompleted -= this.OnGetIndexBoundingBoxFileCompleted;
            if (this.VenueService.IndexManager.IsInitialized)
            {
                // rect is cleared so the first query after the index loads is not skipped as
                // unchanged.
                this.rect = null;
                Deployment.Current.Dispatcher.BeginInvoke(this.GetBuildings);
            }
            else
            {
                this.GetIndexBoundingBoxesData();
            }
        }

        /// <summary>
        /// Called when [center changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="MapCenterChangedEventArgs"/> instance containing the event data.</param>
        private void OnMapCenterChanged(object sender, MapCenterChangedEventArgs eventArgs)
        {
            // Only a center outside the last queried rectangle queues a refresh; panning inside
            // the extended rectangle causes no query.
            if (this.rect == null || !MapMathHelper.WithinGeoBounds(this.rect, eventArgs.Center))
            {
                this.UpdateBuildings();
            }
        }
        
        /// <summary>
        /// Removes the unused buildings according to the current viewport.
        /// </summary>
        private void RemoveUnusedBuildings()
        {
            // Pruning runs only at zoom 14 to 16 inclusive. Buildings whose bounding box misses
            // the queried rectangle are removed along with their pins, but the selected building
            // is always kept.
            if (this.Map != null && this.rect != null
                && this.Map.ZoomLevel >= 14
                && this.Map.ZoomLevel <= 16)
            {
                var rect = this.rect;
                var height = rect.HeightInDegrees;
                var width = rect.WidthInDegrees;
                // A rectangle with zero height or zero width stops pruning.
                if (height.Equals(0) || width.Equals(0))
                {
                    return;
                }

                foreach (var buildingViewModel in this.BuildingCollection.Buildings)
                {
                    if (!rect.Intersects(buildingViewModel.Building.BoundingBox) && this.BuildingCollection.SelectedBuilding != buildingViewModel)
                    {
                        this.RemoveBuildingPin(buildingViewModel);
                        this.BuildingCollection.RemoveBuilding(buildingViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the buildings that are in the current view.
        /// </summary>
        private void GetBuildings()
        {
            // The service receives the map center on every call, even when no query follows.
            this.VenueService.MapCenter = this.Map.Center;
            if (this.IsEnabled && this.Map != null && this.Map.ZoomLevel >= 14)
            {
                var rect = this.Map.GetViewGeoBounds();
                // A query runs only for a valid view that differs from, and reaches outside, the
                // last queried rectangle. The stored rectangle is the view extended by
                // GetExtendedViewGeoBounds with argument 1, so small pans inside it cause no
                // further queries.
                if (MapMathHelper.IsLocationRectangleValid(rect) && !rect.Equals(this.rect) && this.RectIsOut(rect))
                {
                    rect = MapMathHelper.GetExtendedViewGeoBounds(this.Map, 1);
                    if (MapMathHelper.IsLocationRectangleValid(rect))
                    {
                        this.rect = rect;
                        // Pruning uses the new rectangle before the search, so buildings that left
                        // the view are removed before new ones are requested.
                        this.RemoveUnusedBuildings();
                        this.BuildingBinarySearchAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Run the building binary search for the BuildingIndexManager in a different thread.
        /// </summary>
        private void BuildingBinarySearchAsync()
        {
            if (this.rect != null)
            {
                // The index search and the comparison with already loaded buildings run on a
                // thread-pool thread. rect is read again inside because the UI thread can clear it
                // in the meantime.
                ThreadPool.RunAsync(operation =>
                {
                    if (this.rect != null)
                    {
                        var buildings = this.VenueService.IndexManager.BuildingsBinarySearch(this.rect.Northeast, this.rect.Southwest);

                        if (buildings != null)
                        {
                            // Only buildings not yet in the collection are requested from the
                            // service.
                            var newBuildings = this.BuildingCollection.GetNewBuildings(buildings);
                            this.VenueService.BeginGetBuildings(newBuildings);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Checks whether the new rectangle reaches outside the current one.
        /// </summary>
        /// <param name="newRect">The new rectangle.</param>
        /// <returns>true if the new rectangle is not contained in the current one</returns>
        private bool RectIsOut(LocationRectangle newRect)
        {
            if (this.rect == null || newRect == null)
            {
                return true;
            }

            // True when any edge of the new rectangle lies beyond the stored one. For example, a
            // stored west edge of -0.10 and a new west edge of -0.11 counts as out, while a
            // rectangle wholly inside returns false. A null on either side also counts as out.
            return newRect.West < this.rect.West || newRect.East > this.rect.East
                || newRect.North > this.rect.North || newRect.South < this.rect.South;
        }

        /// <summary>
        /// Handles the floor level changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event Args</param>
        private void FloorLevelChanged(object sender, EventArgs e)
        {
            // After the floor switch, the building outline is redrawn only when no space is
            // selected. A facility that was reselected on the new floor has already been drawn by
            // ChangeFloor.
            this.ChangeFloor();
            if (buildingCollection.SelectedBuilding != null &&
                buildingCollection.SelectedBuilding.SelectedSpace == null)
            {
                this.DrawBuildingSelection(buildingCollection.SelectedBuilding);
            }
        }

        /// <summary>
        /// Changes the floor of the displayed building.
        /// </summary>
        /// <param name="infoBubbleAnimation">Whether or not to animate the info bubble if any</param>
        private void ChangeFloor(bool infoBubbleAnimation = false)
        {
            // status holds the building's bubble flag so it can be restored once the floor has
            // switched.
            bool status = true;
            Facility facilityChecked = null;

            if (this.MapControl != null && BuildingCollection.SelectedBuilding != null && BuildingCollection.SelectedBuilding.SelectedSpace != null)
            {
                status = BuildingCollection.SelectedBuilding.IsInfoBubbleEnable;
                facilityChecked = BuildingCollection.SelectedBuilding.SelectedSpace as Facility;
                // During the switch, the flag stays on only if it was on and the open bubble shows
                // facility data.
                BuildingCollection.SelectedBuilding.IsInfoBubbleEnable = status && this.Map.Layers.BubbleLayer.InfoBubble != null && this.Map.Layers.BubbleLayer.InfoBubble.Data as FacilityInfoBubbleData != null;
            }

            // The space selection is cleared and the tiles are rebuilt for the new floor before
            // any facility is reselected.
            this.UnselectSpace(infoBubbleAnimation);
            this.ResetVenueTileSource(isFloorChanging: true);

            if (facilityChecked != null)
            {
                var space = facilityChecked.SelectedSpace;
                // A facility present on the new floor is reselected at the instance nearest its
                // previous space, using the building's connectors, and redrawn. Otherwise it stays
                // unselected.
                if (facilityChecked.TrySelectFloor(this.CurrentFloorIndex))
                {
                    if (this.BuildingCollection.SelectedBuilding.Building != null)
                    {
                        facilityChecked.SelectNearestSpace(space, this.BuildingCollection.SelectedBuilding.Building.Connectors);
                    }

                    this.BuildingCollection.SelectedBuilding.SelectedSpace = facilityChecked;
                    this.DrawSpaceSelection(facilityChecked);
                }
            }

            if (this.BuildingCollection.SelectedBuilding != null)
            {
                this.BuildingCollection.SelectedBuilding.IsInfoBubbleEnable = status;
            }
        }
        
        /// <summary>
        /// Called when [tap].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="MapGestureEventArgs"/> instance containing the event data.</param>
        private void OnMapTap(object sender, MapGestureEventArgs args)
        {
            // Ignored while disabled, below zoom 14, or without a map, event args or collection.
            if (!this.IsEnabled || this.Map == null || this.Map.ZoomLevel < 14 ||
                args == null || this.buildingCollection == null)
            {
                return;
            }

            GeoCoordinate location = this.Map.ConvertViewportPointToGeoCoordinate(args.Position);
            if (location == null || location.IsUnknown)
            {
                return;
            }

            if (BuildingCollection.SelectedBuilding != null)
            {
                // With a building selected, a tap on it is marked handled. A tap elsewhere while
                // its bubble is open only drops the space selection, leaves the tap unhandled, and
                // goes no further.
                var infoBubbleIsOpen = infoBubbleStatus == InfoBubbleStatusEventArgs.Status.Opened;
                var tapOnCurrentSelectedBuilding = this.TryTapOnBuilding(BuildingCollection.SelectedBuilding, location);
                if (tapOnCurrentSelectedBuilding || infoBubbleIsOpen)
                {
                    args.Handled = tapOnCurrentSelectedBuilding;
                    if (!tapOnCurrentSelectedBuilding)
                    {
                        this.UnselectSpaceAndSelectBuilding();
                    }

                    return;
                }
            }

            // Otherwise every other loaded building is hit-tested, and the first hit marks the tap
            // handled.
            foreach (var building in this.BuildingCollection.Buildings)
            {
                if (building != this.BuildingCollection.SelectedBuilding && this.TryTapOnBuilding(building, location))
                {
                    args.Handled = true;
                    return;
                }
            }

            // A tap on no building first steps back from a selected space to its building; with no
            // space selected, the building itself is unselected.
            var changedSelectedSpaceToBuilding = this.UnselectSpaceAndSelectBuilding();
            if (!changedSelectedSpaceToBuilding)
            {
                this.UnselectBuilding(true);
            }
        }

        /// <summary>
        /// Unselects the space and selects the building.
        /// </summary>
        private bool UnselectSpaceAndSelectBuilding()
        {
            // Returns true only when a space was selected. The building outline then replaces the
            // space highlight.
            if (buildingCollection.SelectedBuilding != null && buildingCollection.SelectedBuilding.SelectedSpace != null)
            {
                this.UnselectSpace();
                this.DrawBuildingSelection(this.BuildingCollection.SelectedBuilding);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the tap on building.
        /// </summary>
        /// <param name="buildingViewModel">The building view model.</param>
        /// <param name="coord">The coord.</param>
        private bool TryTapOnBuilding(BuildingViewModel buildingViewModel, GeoCoordinate coord)
        {
            // The tap is tested against the bounding box first, then against each outer area's
            // paths on the building's selected floor.
            var level = buildingViewModel.GetLevel(buildingViewModel.SelectedFloor.Index);
            if (level != null && MapMathHelper.IsInside(buildingViewModel.Building.BoundingBox, coord))
            {
                foreach (var outerArea in level.OuterAreas)
                {
                    if (PathHelper.CheckPointIsInsidePath(outerArea.Paths, coord))
                    {
                        this.LastTapLocation = coord;
                        var isOtherBuildingSelection = BuildingCollection.SelectedBuilding != buildingViewModel;
                        // Space-level picking happens at zoom 16 or more on the already selected
                        // building, or at zoom 18 or more on any building. For example, a first
                        // tap at zoom 17 on another building only selects it and opens its bubble.
                        var showInfoBuble = (!isOtherBuildingSelection && this.Map.ZoomLevel >= 16) || this.Map.ZoomLevel >= 18;
                        if (isOtherBuildingSelection)
                        {
                            // The bubble argument is inverted: a building selected without space
                            // picking shows its bubble right away.
                            this.SelectBuilding(buildingViewModel, !showInfoBuble);
                        }

                        if (showInfoBuble)
                        {
                            if (buildingViewModel.SpacesNotInitialized)
                            {
                                buildingViewModel.InitializeSpaces();
                            }

                            // Facilities are tried before spaces, and the first success ends the
                            // tap. A tap inside the building but on no space drops the current
                            // space selection.
                            if (this.TrySelectFacility(coord))
                            {
                                return true;
                            }

                            if (this.TrySelectSpace(coord, outerArea))
                            {
                                return true;
                            }

                            bool unselectedSpace = this.UnselectSpaceAndSelectBuilding();
                            if (unselectedSpace)
                            {
                                return true;
                            }
                        }

                        // Reached when no facility or space was picked. The building bubble opens
                        // if it is currently closed.
                        if (infoBubbleStatus == InfoBubbleStatusEventArgs.Status.Closed)
                        {
                            this.BuildingCollection.SelectedBuilding.ShowInfoBubble();
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Selects the specified building
        /// </summary>
        /// <param name="buildingViewModel">The building to select.</param>
        /// <param name="showInfoBubble">Shows the building infoBuble if set to true, set the infoBuble to be shown on tap if set to false.</param>
        private void SelectBuilding(BuildingViewModel buildingViewModel, bool showInfoBuble = false)
        {
            // Read before SelectedBuilding is reassigned. Only the first selection hides
            // landmarks, which UnselectBuilding later restores.
            var firstSelection = !this.IsActivated;

            // Passing false keeps the view model and landmarks, and only clears the previous
            // building's overlays, filters and tile order.
            this.UnselectBuilding(false);
            this.BuildingCollection.SelectedBuilding = buildingViewModel;
            if (firstSelection)
            {
                this.MapControl.InternalSetLandmarksVisible(false);
            }

            this.OnBuildingSelection();
            // ChangeFloor clears any space selection and rebuilds the tile source for the new
            // building's floor.
            this.ChangeFloor();
            
            if (showInfoBuble)
            {
                this.BuildingCollection.SelectedBuilding.ShowInfoBubble();
            }


            if (BuildingCollection.SelectedBuilding != null)
            {
                DrawBuildingSelection(BuildingCollection.SelectedBuilding);
            }
        }

        /// <summary>
        /// Tries to select a venue space.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="area">The area.</param>
        /// <returns>
        /// true if a space was selected
        /// </returns>
        private bool TrySelectSpace(GeoCoordinate location, OuterArea area)
        {
            // Candidates are spaces whose icon lies within IconRadius pixels of the tap, or whose
            // path contains the tap. The one whose center is nearest in pixels wins; for example,
            // a tap 10 px from one icon and inside a room whose center is 60 px away picks the
            // icon.
            Space result = null;
            var minDist = double.MaxValue;
            var tapPoint = this.Map.ConvertGeoCoordinateToViewportPoint(location);
            foreach (var space in area.Spaces)
            {
                var currentDist = MapMathHelper.GetDistanceBetweenPoints(tapPoint, 
                        this.Map.ConvertGeoCoordinateToViewportPoint(space.Center));

                if (space.IconUrl != null && currentDist <= IconRadius
                    || PathHelper.CheckPointIsInsidePath(space.Path, location))
                {
                    if (result == null || currentDist < minDist)
                    {
                        result = space;
                        minDist = currentDist;
                    }
                }
            }

            if (result != null)
            {
                // The selected building may map the space to a facility through TrySelectFacility,
                // and that result is what gets drawn and selected.
                var space = BuildingCollection.SelectedBuilding.TrySelectFacility(result);
                // The selection is redrawn only when it changes, so tapping the same space again
                // keeps its overlay.
                if (BuildingCollection.SelectedBuilding.SelectedSpace != space)
                {
                    this.DrawSpaceSelection(space);
                }

                BuildingCollection.SelectedBuilding.SelectedSpace = space;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries the select facility.
        /// </summary>
        /// <param name="tapPoint">Tap Point</param>
        /// <returns>true if it is able to select a facility</returns>
        private bool TrySelectFacility(GeoCoordinate tapPoint)
        {
            // Finds, over all facilities of the selected building, the center on the current floor
            // that is nearest the tap in viewport pixels.
            double minDist = double.MaxValue;
            ViewModels.Facility result = null;

            if (this.Map != null)
            {
                var tapPointViewport = this.Map.ConvertGeoCoordinateToViewportPoint(tapPoint);

                foreach (var facility in BuildingCollection.SelectedBuilding.Facilities)
                {
                    var centers = facility.GetCenters(this.CurrentFloorIndex);
                    if (centers != null)
                    {
                        foreach (var center in centers)
                        {
                            var currentDist = MapMathHelper.GetDistanceBetweenPoints(tapPointViewport, 
                                            this.Map.ConvertGeoCoordinateToViewportPoint(center));
                            if (currentDist < minDist)
                            {
                                minDist = currentDist;
                                result = facility;
                            }
                        }
                    }
                }

                // Returns true when the nearest center is within IconRadius. With no centers,
                // minDist stays MaxValue and the result is false.
                if (minDist <= IconRadius)
                {
                    if (result != null)
                    {
                        // The facility is moved to the current floor and its instance nearest the
                        // tap is chosen before drawing.
                        result.TrySelectFloor(this.CurrentFloorIndex);
                        result.SelectNearestSpace(tapPoint);
                        if (BuildingCollection.SelectedBuilding.SelectedSpace != result)
                        {
                            DrawSpaceSelection(result);
                        }

                        BuildingCollection.SelectedBuilding.SelectedSpace = result;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unselects the current selected space.
        /// </summary>
        /// <param name="animate">If set to true the info bubble if any will be hided with the use of an animation</param>
        private void UnselectSpace(bool animate = true)
        {
            var building = this.BuildingCollection.SelectedBuilding;

            if (building != null)
            {
                // Overlays and the bubble are touched only when a space was selected. The hide
                // task is not awaited.
                if (building.SelectedSpace != null)
                {
                    this.RemoveMapOverlays();
                    this.HideInfoBubble(animate);
                }

                building.SelectedSpace = null;
            }
        }

        /// <summary>
        /// Selects the space.
        /// </summary>
        /// <param name="space">The space.</param>
        /// <param name="building">The building.</param>
        private void SelectSpace(ISpace space, BuildingViewModel building)
        {
            var facility = space as Facility;
            if (facility != null)
            {
                // For a facility, the bubble is disabled and closed without animation before
                // selecting, and re-enabled afterwards.
                building.IsInfoBubbleEnable = false;
                this.CloseInfoBubble();
            }

            var floor = space.Floor.Index;
            // Moving to the space's floor sets every loaded building to that floor, rebuilds tiles
            // through ChangeFloor and refreshes the floor list.
            if (floor != building.SelectedFloor.Index)
            {
                foreach (var model in this.buildingCollection.Buildings)
                {
                    model.SelectFloor(floor);
                }

                this.ChangeFloor();
                this.BuildingCollection.UpdateFloorsSource();
            }

            if (building.SelectedSpace != space)
            {
                DrawSpaceSelection(space);
            }

            building.SelectedSpace = space;
            building.IsInfoBubbleEnable = true;

            if (this.Map != null)
            {
                // Zooms linearly to the space's bounding box, sized through CreateMaxSizeRect with
                // the two MaxZoom constants. The margins are 50 on the left and top, 200 on the
                // right and 20 at the bottom.
                this.Map.SetView(
                    MapAnimationKind.Linear,
                    MapMathHelper.CreateMaxSizeRect(
                        space.BoundingBox,
                        VenueCoreLayer.MaxZoomWidthInDegrees,
                        VenueCoreLayer.MaxZoomHeightInDegrees),
                    new Thickness(50, 50, 200, 20));
            }
        }

        /// <summary>
        /// Draws the selection for a NMAA building.
        /// </summary>
        /// <param name="buildingViewModel">The building view model container.</param>
        private void DrawBuildingSelection(BuildingViewModel buildingViewModel)
        {
            // Overlays other than building pins are cleared first, so the previous highlight is
            // gone before the new outline is drawn.
            this.RemoveMapOverlays();
            var level = buildingViewModel.GetLevel(this.CurrentFloorIndex);
            if (level != null)
            {
                // Building overlay geometry is created on the first draw of a level, using a
                // thickness refreshed for the current zoom.
                if (level.MapPolylines.Count == 0)
                {
                    PolylineThickness = PathHelper.GetPolylineThickness(this.Map.ZoomLevel);
                    buildingViewModel.CreateBuildingOverlay();
                }

                // A disabled layer stops after preparing the geometry and adds no map objects.
                if (!IsEnabled)
                {
                    return;
                }

                // No SpaceId is set, so GetVenueMapOutline returns the polylines of the level for
                // the current floor.
                var venueData = new VenueData()
                    {
                        BuildingId = buildingViewModel.Building.Id,
                        Floor = buildingViewModel.SelectedFloor
                    };

                var nmaaOutlines = this.GetVenueMapOutline(venueData, this.Map.ZoomLevel);
                foreach (var mapObject in nmaaOutlines)
                {
                    this.MapObjects.Add(mapObject);
                }
            }
        }

        /// <summary>
        /// Draws the selection for a ISpace Object.
        /// </summary>
        /// <param name="spaceObject">A space data container. It could be a space or a facility.</param>
        private void DrawSpaceSelection(ISpace spaceObject)
        {
            this.RemoveMapOverlays();
            PolylineThickness = PathHelper.GetPolylineThickness(this.Map.ZoomLevel);

            var facility = spaceObject as Facility;
            var subSpace = spaceObject as Space;
            // A space gets its translucent shape and, if it has an icon, one pin. A facility gets
            // a pin at each of its centers, and only once MapControl is set.
            if (subSpace != null)
            {
                if (!IsEnabled)
                {
                    return;
                }

                // Setting SpaceId selects the filled-polygon branch of GetVenueMapOutline.
                var venueData = new VenueData()
                {
                    BuildingId = BuildingCollection.SelectedBuilding.Building.Id,
                    BuildingBoundingBox = BuildingCollection.SelectedBuilding.Building.BoundingBox,
                    SpaceId = subSpace.Id,
                    Floor = subSpace.Floor
                };

                var nmaaOutlines = this.GetVenueMapOutline(venueData, this.Map.ZoomLevel);
                foreach (var mapObject in nmaaOutlines)
                {
                    this.MapObjects.Add(mapObject);
                }

                if (subSpace.IconUrl != null)
                {
                    this.AddPin(subSpace.Center, subSpace);
                }
            }
            else if (facility != null && this.MapControl != null)
            {
                foreach (var center in facility.Centers)
                {
                    this.AddPin(center, facility);
                }
            }
        }

        /// <summary>
        /// Removes the map overlays.
        /// </summary>
        private void RemoveMapOverlays()
        {
            // ToList takes a snapshot of the matches so MapObjects can be changed inside the loop.
            var overlays = MapObjects.Where(m => !(m is BuildingInfoBubbleData)).ToList();
            foreach (var overlay in overlays)
            {
                this.MapObjects.Remove(overlay);
            }
        }

        /// <summary>
        /// Sets the type of the tile source.
        /// </summary>
        /// <param name="floorLevel">The floor level.</param>
        /// <param name="currentType">Type of the current.</param>
        private void SetTileSource(int floorLevel, RasterTileType currentType)
        {
            // The source is named after the floor (floor 2 gives "Venue2") and draws from the
            // current tile provider with the given type.
            this.tileSource = new RasterTileSource("Venue" + floorLevel, this.tileProvider)
            {
                Type = currentType,
                CacheTime = 31557600
            };


            // Venue tiles are requested only within the 14 to 20 zoom range set here.
            this.tileSource.SetZoomLevelRange(14, 20);
        }

        #endregion map events

        #endregion private Methods
        #endregion Methods
    }
}
