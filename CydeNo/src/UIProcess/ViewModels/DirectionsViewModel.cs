using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CydeNo.Extensions;
using CydeNo.Navigation.Mapper;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Requests.Queries;
using CydeNo.UIComponents;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble;
using CydeNo.UIComponents.MapEngines.Layers;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIComponents.Routes;
using CydeNo.UIComponents.Routes.Commands;
using CydeNo.UIComponents.Routes.RouteEngines;
using CydeNo.UIComponents.Routes.RouteEngines.NMAA;
using CydeNo.UIProcess.Commands;
using CydeNo.UIProcess.Converters;
using CydeNo.i18n;

namespace CydeNo.UIProcess.ViewModels
{
    /// <summary>
    /// View model for the map directions page.
    /// </summary>
    internal class DirectionsViewModel : SearchViewModelBase
    {
        private DirectionsState visualState;

        private bool showTransportToggle;

        private string startNavigationLabel;

        // Contains the route data from a previously calculated route.
        private RouteProvider.TransportMode previousMode;
        private SearchResult previousStart;
        private SearchResult previousEnd;

        private Guid waypointRequestGuid;
        private BackgroundWorker parseManeuversWorker;
        private bool waitingForGpsFix;
        private List<UIManeuver> maneuvers;

        private SearchResult initialEnd;
        private SearchResult initialStart;
        private bool hasNewRouteCalculated;
        private bool useSmartRouting;

        private bool ptDistancesChecked;

        private readonly Dictionary<RouteProvider.TransportMode, bool> modeCalculated = new Dictionary<RouteProvider.TransportMode, bool>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectionsViewModel"/> class.
        /// </summary>
        public DirectionsViewModel()
        {
            // We only initialize the route provider once because we don't use a Singleton.
            IsLiveSightDisabled = true;
            RouteProvider = new NMAARouteProvider();
            Maneuvers = new List<UIManeuver>();
            UseSmartRouting = true;
            ShowTransportToggle = true;
            ShouldHandleLocationError = false;

            SetAllModesEnabled(true);
            SetAllModesCalculated(true);

            PreserveOldMyPosition = false;
            BindEvents();
        }

        /// <summary>
        /// Gets or sets an event handler called when new route is calculated.
        /// </summary>
        public event RouteHandler RouteCalculated;

        /// <summary>
        /// Gets or sets an event handler called when waited for gps fix and could not receive gps fix
        /// </summary>
        public event EventHandler GpsTimeout;

        /// <summary>
        /// Available visual states
        /// </summary>
        public enum DirectionsState
        {
            Route = 0,
            PickerSearch = 1,
            PickerResults = 2,
            NoResults = 3,
            PickerResultsLoading = 4
        }

        /// <summary>
        /// Gets or sets the visual state of the page.
        /// </summary>
        public DirectionsState VisualState
        {
            get
            {
                return this.visualState;
            }

            set
            {
                if (this.visualState != value)
                {
                    this.visualState = value;

                    this.OnPropertyChanged("VisualState");

                    this.OnPropertyChanged(IsMapDimmedPropertyName);
                    this.OnPropertyChanged("IsExpandable");

                    // Coming back to the route view rebuilds the header and maneuvers from the
                    // cached route of the current mode without notifying anyone. Because this is
                    // marked as an internal call, the calculated flag is not touched.
                    if (this.visualState == DirectionsState.Route)
                    {
                        this.HeaderText = string.Empty;
                        this.HeaderSubText = string.Empty;
                        this.HandleRouteProviderResultReceived(this, this.CurrentMode, false, false);
                    }
                }

                // This runs even when the state is unchanged, so the shared secondary action flag
                // follows whichever page instance last set its state.
                DirectionsSecondaryActionBehavior.IsEnabled = this.visualState == DirectionsState.Route;

                this.OnPropertyChanged("ShowRouteContent");
                this.OnPropertyChanged("ShowSearchResultContent");

                this.OnPropertyChanged("ShowTransportToggle");
                this.OnPropertyChanged("PageTitleText");
                this.OnPropertyChanged("ShowAppBar");

                this.OnPropertyChanged("LoadingText");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the transport mode toggle should be shown.
        /// Does not take visual state into account.
        /// </summary>
        public bool ShowTransportToggle
        {
            get
            {
                return this.showTransportToggle && this.VisualState == DirectionsState.Route;
            }

            set
            {
                this.showTransportToggle = value;
                this.OnPropertyChanged("ShowTransportToggle");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the transport mode toggle should be shown.
        /// Also takes visual state into account.
        /// </summary>
        public bool ShowTransportToggleSelection
        {
            get
            {
                return this.HasRouteManeuvers || !this.UseSmartRouting;
            }
        }

        /// <summary>
        /// Gets the page title text.
        /// </summary>
        public string PageTitleText
        {
            get
            {
                return this.VisualState == DirectionsState.Route
                    ? LocalizedResourceStrings.DIRECTIONS_PIVOT_DIRECTIONS_ITEM_TITLE
                    : LocalizedResourceStrings.SEARCH_TITLE;
            }
        }

        /// <summary>
        /// Gets a value indicating whether route content should be shown.
        /// </summary>
        public bool ShowRouteContent
        {
            get
            {
                return this.VisualState == DirectionsState.Route;
            }
        }

        /// <summary>
        /// Gets a value indicating whether search result content should be shown.
        /// </summary>
        public bool ShowSearchResultContent
        {
            get
            {
                return this.visualState == DirectionsState.PickerResults;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the application bar is visible.
        /// </summary>
        public bool ShowAppBar
        {
            get
            {
                return (this.ShowRouteContent && this.CanShareRoute) || this.ShowSearchResultContent;
            }
        }

        /// <summary>
        /// Gets a value indicating whether public transport mode is enabled.
        /// </summary>
        public bool PtModeEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether walk mode is enabled.
        /// </summary>
        public bool WalkModeEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the vehicle mode is enabled.
        /// </summary>
        public bool DriveModeEnabled { get; private set; }

        /// <summary>
        /// Gets the route provider.
        /// </summary>
        public RouteProvider RouteProvider { get; private set; }

        /// <summary>
        /// Sets/gets a value saying whether or not the 'best' route should be calculated.
        /// </summary>
        public bool UseSmartRouting
        {
            get
            {
                return this.useSmartRouting;
            }

            set
            {
                this.useSmartRouting = value;
                this.OnPropertyChanged("ShowTransportToggleSelection");
            }
        }

        /// <summary>
        /// Gets or sets the label for start navigation command
        /// </summary>
        public string StartNavigationLabel
        {
            get
            {
                return this.startNavigationLabel;
            }

            set
            {
                this.startNavigationLabel = value;
                this.OnPropertyChanged("StartNavigationLabel");
            }
        }

        /// <summary>
        /// Gets or sets the current transport mode.
        /// </summary>
        public RouteProvider.TransportMode CurrentMode
        {
            get
            {
                return this.RouteProvider.CurrentMode;
            }

            set
            {
                // The early return needs a label that is already set. The first assignment of a
                // mode therefore always sets the navigation label, even when the mode is the same.
                if (this.RouteProvider.CurrentMode == value && !string.IsNullOrEmpty(this.StartNavigationLabel))
                {
                    return;
                }

                this.RouteProvider.CurrentMode = value;
                switch (value)
                {
                    case RouteProvider.TransportMode.Car:
                    case RouteProvider.TransportMode.Walk:
                        this.StartNavigationLabel = LocalizedResourceStrings.DIRECTIONS_PIVOT_ROUTE_ITEM_START_NAVIGATION;
                        break;

                    case RouteProvider.TransportMode.Pt:
                        this.StartNavigationLabel = LocalizedResourceStrings.DIRECTIONS_OPENPT_BTN;
                        break;
                }

                this.OnPropertyChanged("CurrentMode");
                this.OnPropertyChanged("CanNavigate");
            }
        }

        /// <summary>
        /// Gets or sets the start point of route.
        /// </summary>
        public SearchResult Start
        {
            get
            {
                return this.RouteProvider.Start;
            }

            set
            {
                if (value != null)
                {
                    // A start without a name or address is looked up before the equality check, so
                    // setting the same object again still starts a lookup.
                    if (string.IsNullOrEmpty(value.AddressFormatted) || string.IsNullOrEmpty(value.Title))
                    {
                        this.RequestPlaceName(value, false);
                    }
                }

                // Handlers are swapped and the calculated modes reset only when the start object
                // really changes.
                if (this.RouteProvider.Start == value)
                {
                    return;
                }

                var oldValue = value;

                if (this.RouteProvider.Start != null)
                {
                    this.RouteProvider.Start.PropertyChanged -= this.OnStartResultChanged;
                }

                if (value != null)
                {
                    value.PropertyChanged += this.OnStartResultChanged;
                }

                // Same location, new object: the waypoint is replaced without resetting the
                // calculated modes, so the cached routes are kept.
                if (this.RouteProvider.Start != null && value != null && this.RouteProvider.Start.Location == value.Location)
                {
                    this.RouteProvider.Start = value;
                    this.OnPropertyChanged("Start");
                    if (string.IsNullOrEmpty(this.RouteProvider.Start.AddressFormatted) && !oldValue.IsMyPosition)
                    {
                        this.RequestPlaceName(value, false);
                    }
                    return;
                }

                this.RouteProvider.Start = value;
                // With a missing or unknown endpoint nothing can be routed, so every mode counts
                // as calculated and the map is not dimmed. A complete pair marks every mode as
                // pending.
                this.SetAllModesCalculated(value == null || this.End == null ||
                    value.Location == GeoCoordinate.Unknown || this.End.Location == GeoCoordinate.Unknown);
                this.OnPropertyChanged("Start");
                this.OnPropertyChanged(IsMapDimmedPropertyName);
                this.OnPropertyChanged("CanNavigate");
                ptDistancesChecked = false;
            }
        }

        /// <summary>
        /// Gets or sets the end point of route.
        /// </summary>
        public SearchResult End
        {
            get
            {
                return this.RouteProvider.End;
            }

            set
            {
                if (this.RouteProvider.End == value)
                {
                    return;
                }

                // Unlike Start, a new end object at the same location is ignored altogether, so
                // its newer title or address never reaches the provider.
                if (this.RouteProvider.End != null && value != null && this.RouteProvider.End.Location == value.Location)
                {
                    return;
                }

                if (this.RouteProvider.End != null)
                {
                    this.RouteProvider.End.PropertyChanged -= this.OnEndResultChanged;
                }

                if (value != null)
                {
                    value.PropertyChanged += this.OnEndResultChanged;
                }

                this.RouteProvider.End = value;
                this.SetAllModesCalculated(this.Start == null || value == null ||
                    this.Start.Location == GeoCoordinate.Unknown || value.Location == GeoCoordinate.Unknown);
                this.RequestPlaceName(value, true);
                this.OnPropertyChanged("End");
                this.OnPropertyChanged(IsMapDimmedPropertyName);
                ptDistancesChecked = false;
            }
        }

        /// <summary>
        /// Gets or sets the maneuver list.
        /// </summary>
        public List<UIManeuver> Maneuvers
        {
            get
            {
                return this.maneuvers;
            }

            private set
            {
                this.maneuvers = value;

                this.OnPropertyChanged("Maneuvers");
                this.OnPropertyChanged("HasRouteManeuvers");
                this.OnPropertyChanged("ShowTransportToggleSelection");
            }
        }

        /// <summary>
        /// Gets a value indicating whether current route has maneuvers.
        /// </summary>
        public bool HasRouteManeuvers
        {
            get
            {
                return this.Maneuvers != null && this.Maneuvers.Any();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the map should appear dimmed.
        /// </summary>
        public override bool IsMapDimmed
        {
            get
            {
                // In the route state the map stays dimmed until every mode has reported and no GPS
                // wait is pending.
                return (this.VisualState == DirectionsState.Route && (!this.AllRoutesCalculated || this.waitingForGpsFix))
                    || (this.VisualState == DirectionsState.PickerResults && (this.PlacesResults == null || this.PlacesResults.Length == 0))
                    || this.VisualState == DirectionsState.PickerSearch
                    || this.VisualState == DirectionsState.NoResults
                    || this.VisualState == DirectionsState.PickerResultsLoading;
            }
        }

        /// <summary>
        /// Gets a value indicating whether map view optimizations should be used.
        /// </summary>
        public override bool IsExpandable
        {
            get
            {
                return this.VisualState != DirectionsState.PickerResultsLoading && base.IsExpandable;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current route can be pinned.
        /// </summary>
        public bool CanPinRoute
        {
            get
            {
                // Check if we have a pinned tile for this
                if (End == null || ShellTileHelper.HasPinnedTile(End.Location, true) || ShellTileHelper.HasPinnedTile(End.Id, true))
                {
                    return false;
                }

                return this.HasRouteManeuvers && (this.Start != null && this.Start.IsMyPosition);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current route can be shared.
        /// </summary>
        public bool CanShareRoute
        {
            get
            {
                return this.HasRouteManeuvers;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current route can be refreshed.
        /// </summary>
        public bool CanRefreshRoute
        {
            get
            {
                return this.HasRouteManeuvers && ((this.End != null && this.End.IsMyPosition) || (this.Start != null && this.Start.IsMyPosition));
            }
        }

        /// <summary>
        /// Gets the forced suggestions based on location source state.
        /// </summary>
        public string[] ForcedSuggestions
        {
            get
            {
                if (MapService.Current.MapControl.LocationSource.Status == LocationStatus.Disabled)
                {
                    return null;
                }

                if (MapService.Current.MapControl.LocationSource.Status == LocationStatus.SearchingSatellite)
                {
                    return new[] { LocalizedResourceStrings.DIRECTIONS_MYPOSITION };
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the transport mode change command.
        /// </summary>
        public ICommand TransportModeChangeCommand
        {
            get
            {
                return new TransportModeCommand(delegate(object s, TransportModeChangedEventArgs e)
                {
                    // A hand-picked mode turns smart routing off, so a failure of that mode is
                    // reported to the user.
                    this.UseSmartRouting = false;
                    if (this.CurrentMode != e.TransportMode)
                    {
                        this.CurrentMode = e.TransportMode;
                        this.Maneuvers = new List<UIManeuver>();

                        MapService.Current.CloseInfoBubble(false);

                        RequestRoute(Start, End, this.CurrentMode);
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the picker action.
        /// </summary>
        public ActionType PickerAction { get; private set; }

        /// <summary>
        /// Gets the command that should be attached to the From and To buttons.
        /// </summary>
        public ICommand ToFromButtonCommand
        {
            get
            {
                return new GenericCommand<string>(p =>
                {
                    var from = p == "from";
                    this.PickerAction = from ? ActionType.DirectionsOrigin : ActionType.DirectionsDestination;
                    var s = from ? this.Start : this.End;
                    this.PrefilledString = s != null && s.IsMyPosition
                        ? string.Empty
                        : PlacesHelper.PlaceName(s, null);
                    CancelRouteCalculation(false);
                    this.VisualState = DirectionsState.PickerSearch;
                });
            }
        }

        /// <summary>
        /// Gets the command that should be attached to the search result buttons.
        /// </summary>
        public ICommand ChooseSearchResultCommand
        {
            get
            {
                return new DirectionsCommand(AnalyticsService.ActionContext.list, this, PickerAction);
            }
        }

        /// <summary>
        /// Gets the command that should be attached to the search result buttons when they are clicked from the map.
        /// </summary>
        public ICommand ChooseSearchResultMapCommand
        {
            get
            {
                return new DirectionsCommand(AnalyticsService.ActionContext.map, this, PickerAction);
            }
        }

        /// <summary>
        /// Gets the command that should be attached to navigate info bubble buttons.
        /// </summary>
        public ICommand DirectionsInfoBubbleCommand
        {
            get
            {
                return new NavigateToPlaceCommand(AnalyticsService.ActionContext.map, this, false, true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not guidance can be started.
        /// </summary>
        public bool CanNavigate
        {
            get
            {
                // Car and walk guidance need a live, not preserved, my-position start. Transit
                // hands off with any start.
                if (CurrentMode != RouteProvider.TransportMode.Pt)
                {
                    if (this.Start == null || !this.Start.IsMyPosition || this.Start.IsPreserved)
                    {
                        return false;
                    }
                }

                var hasCarRoute = (CurrentMode == RouteProvider.TransportMode.Car) && RouteProvider.GetRoute(RouteProvider.TransportMode.Car) != null;
                var hasWalkRoute = (CurrentMode == RouteProvider.TransportMode.Walk) && RouteProvider.GetRoute(RouteProvider.TransportMode.Walk) != null;
                var hasPtRoute = (CurrentMode == RouteProvider.TransportMode.Pt) && RouteProvider.GetRoute(RouteProvider.TransportMode.Pt) != null;

                return hasCarRoute
                    || (LocationHelper.IsPositioningEnabled && hasWalkRoute)
                    || hasPtRoute;
            }
        }

        /// <summary>
        /// Gets the pin route command.
        /// </summary>
        public ICommand PinRouteCommand
        {
            get
            {
                return new PinRouteCommand(this);
            }
        }

        /// <summary>
        /// Gets the share route command.
        /// </summary>
        public ICommand ShareRouteCommand
        {
            get
            {
                return new ShareRouteCommand(this);
            }
        }

        /// <summary>
        /// Gets the refresh route command.
        /// </summary>
        public ICommand RefreshRouteCommand
        {
            get
            {
                return new GenericCommand(delegate
                {
                    this.PreserveOldMyPosition = false;
                    this.Maneuvers = new List<UIManeuver>();
                    RestoreMyPosition();
                    this.HeaderState = ExpCompHeaderControl.HeaderState.Empty;
                    RouteLayer layer = AppLayers.RouteLayer;
                    if (layer != null)
                        layer.Route = null;

                    this.UpdateProperties(true);
                    this.RequestRoute(this.Start, this.End, this.CurrentMode, false);
                });
            }
        }

        /// <summary>
        /// Gets the Start navigation command.
        /// </summary>
        public ICommand StartNavigationCommand
        {
            get
            {
                return new UIProcess.Commands.StartGuidanceCommand(this);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the search box toolbar should be visible.
        /// </summary>
        public bool ShowToAndFromButtons
        {
            get
            {
                return PlaceService.Current != null;
            }
        }

        /// <summary>
        /// Gets the loading text which is displayed while loading. 
        /// Message depends on what state we are currently at the moment of calling.
        /// </summary>
        public string LoadingText
        {
            get
            {
                if (VisualState != DirectionsState.Route)
                {
                    return LocalizedResourceStrings.SEARCH_HEADER_LOADING_TEXT;
                }

                if (!waitingForGpsFix) 
                {
                    return LocalizedResourceStrings.DIRECTIONS_HEADER_LOADING_TEXT;
                }

                return LocalizedResourceStrings.DIRECTIONS_HEADER_GPS_LOADING_TEXT;
            }
        }

        /// <summary>
        /// Gets a value indicating whether routes for all transport modes are calculated.
        /// </summary>
        public bool AllRoutesCalculated
        {
            get
            {
                // A mode with no entry in the dictionary counts as not calculated.
                return Enum.GetValues(typeof(RouteProvider.TransportMode)).Cast<RouteProvider.TransportMode>().All(delegate(RouteProvider.TransportMode m)
                    {
                        return this.modeCalculated.ContainsKey(m) && this.modeCalculated[m];
                    });
            }
        }

        /// <summary>
        /// Gets a value indicating whether routes for all the transport modes failed.
        /// </summary>
        public bool AllRoutesFailed
        {
            get
            {
                return Enum.GetValues(typeof(RouteProvider.TransportMode)).Cast<RouteProvider.TransportMode>().All(delegate(RouteProvider.TransportMode m)
                {
                    return RouteProvider.GetRoute(m) == null;
                });
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether location not available error should be handled in the UI.
        /// </summary>
        public bool ShouldHandleLocationError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to keep the previous myPosition object.
        /// </summary>
        public bool PreserveOldMyPosition { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a new route is calculated.
        /// </summary>
        public bool HasNewRouteCalculated
        {
            set
            {
                this.hasNewRouteCalculated = value;
            }

            get
            {
                // The && binds tighter than ||, so a set hasNewRouteCalculated alone makes this
                // true. Otherwise a saved route is needed, plus an endpoint whose object and
                // location both differ from the first full calculation.
                return (this.hasNewRouteCalculated 
                    || this.HasPreviousRoute 
                    && ((this.End != null && this.initialEnd != null && this.End != this.initialEnd && this.End.Location != this.initialEnd.Location)
                    || (this.Start != null && this.initialStart != null && this.Start != this.initialStart && this.Start.Location != this.initialStart.Location)));
            }
        }

        internal bool HasPreviousRoute
        {
            get
            {
                return this.previousStart != null && this.previousEnd != null && this.RouteProvider.GetRoute(this.previousMode) != null;
            }
        }

         /// <summary>
        /// Restores Start and End to contain myPosition if they contained it before canceling
        /// </summary>
        public void RestoreMyPosition()
        {
            if (Start != null && Start.IsMyPosition)
            {
                Start = MapsLocationWatcher.GetMyPositionResult();
                // Reset Title for preserved result (so the backend result is notmingled with if it uses a distance-based cache).
                if (Start.IsPreserved)
                {
                    Start.Title = null;
                }
            }

            if (End != null && End.IsMyPosition)
            {
                End = MapsLocationWatcher.GetMyPositionResult();
                // Reset Title for preserved result (so the backend result is not mingled with if it uses a distance-based cache).
                if (End.IsPreserved)
                {
                    End.Title = null;
                }
            }
        }

        /// <summary>
        /// Called to request the route for the specified start- and
        /// end point for the specified mode of transport.
        /// </summary>
        /// <param name="start">The start point of search</param>
        /// <param name="end">The end point of search</param>
        /// <param name="mode">The mode of transport</param>
        /// <returns>True if route could be calculated, false if not</returns>
        public async Task<bool> RequestRoute(SearchResult start, SearchResult end, RouteProvider.TransportMode mode)
        {
            return await RequestRoute(start, end, mode, PreserveOldMyPosition);
        }

        /// <summary>
        /// Called to request the route for the specified start- and
        /// end point for the specified mode of transport and while specifying the acceptance of preserved locations.
        /// </summary>
        /// <param name="start">The start point of search</param>
        /// <param name="end">The end point of search</param>
        /// <param name="mode">The mode of transport</param>
        /// <param name="acceptPreservedLocation">Whether or not preserved locations are acceptable</param>
        /// <returns>True if route could be calculated, false if not</returns>
        public async Task<bool> RequestRoute(SearchResult start, SearchResult end, RouteProvider.TransportMode mode, bool acceptPreservedLocation)
        {
            this.VisualState = DirectionsState.Route;
            bool? canRoute = DirectionsHelper.CanRoute(start, end, acceptPreservedLocation);
            // CanRoute has three results. False refuses the request. Null means a GPS fix is
            // needed first. True routes at once.
            if (canRoute == false && canRoute != null)
            {
                // An error header from a total failure is left showing and not replaced by an
                // empty one.
                if (this.HeaderState != ExpCompHeaderControl.HeaderState.Error)
                {
                    this.HeaderText = string.Empty;
                    this.HeaderSubText = string.Empty;

                    this.SetAllModesEnabled(true);
                    this.SetAllModesCalculated(true);

                    this.HeaderState = ExpCompHeaderControl.HeaderState.Empty;
                }

                return false;
            }

            // The mode is set before the waypoints so the navigation label and CanNavigate match
            // the new request.
            CurrentMode = mode;
            Start = start;
            End = end;
            // The request in flight is cancelled before the GPS wait so its late results cannot
            // mix with the new waypoints.
            RouteProvider.CancelRouteCalculation();
            this.HeaderState = ExpCompHeaderControl.HeaderState.Loading;
            if (canRoute == null && await WaitForValidLocation(Start, End) == false)
            {
                return false;
            }

            // Every mode is marked pending before calculating. Results then clear the flags one
            // mode at a time, and the map stays dimmed until all have reported.
            this.SetAllModesCalculated(false);
            // With smart routing the provider is given the guessed best mode, not the one
            // requested.
            this.RouteProvider.CalculateRoutes((this.UseSmartRouting) ? DirectionsHelper.GetSmartMode(start, end, true, true) : mode);

            return true;
        }

        /// <summary>
        /// Cancels route calculation if one is ongoing.
        /// </summary>
        /// <param name="loadPreviousRoute">Load previously search route.</param>
        /// <returns>True, if a new route is waited for.</returns>
        public bool CancelRouteCalculation(bool loadPreviousRoute)
        {
            var requested = false;

            this.RouteProvider.CancelRouteCalculation();
            this.HeaderState = ExpCompHeaderControl.HeaderState.Ready;

            // A waypoint counts as changed when it is missing, or when it has moved more than the
            // tolerance given by 3 from the saved one. Two my-position points are never counted as
            // changed.
            var startShouldBeChanged = this.Start == null || (this.previousStart != null && (!this.previousStart.IsMyPosition || !this.Start.IsMyPosition) && !MapMathHelper.ComparePositions(this.previousStart.Location, this.Start.Location, 3));
            var endShouldBeChanged = this.End == null || (this.previousEnd != null && (!this.previousEnd.IsMyPosition || !this.End.IsMyPosition) && !MapMathHelper.ComparePositions(this.previousEnd.Location, this.End.Location, 3));

            if (loadPreviousRoute && this.previousStart != null && this.previousEnd != null && (startShouldBeChanged || endShouldBeChanged))
            {
                this.Start = this.previousStart;
                this.End = this.previousEnd;
                this.CurrentMode = this.previousMode;

                this.previousStart = null;
                this.previousEnd = null;

                // The return value says whether a real calculation is now pending, that is,
                // whether the restored mode has no cached route.
                requested = this.RouteProvider.GetRoute(this.CurrentMode) == null;

                // Re-request the current route which is already in the RouteProvider, and thus causing it to present on the map
                this.RequestRoute(this.Start, this.End, this.CurrentMode, false);
            }
            else
            {
                this.SetAllModesCalculated(true);
            }
            //For re-rendering the button state and toggling visibility of route bubble
            this.OnPropertyChanged(IsMapDimmedPropertyName);

            return requested;
        }

        /// <summary>
        /// Restore saved form(if exist), if not clear out
        /// </summary>
        public bool ResorePreviousRouteData()
        {
            // The cache flag is cleared on both paths, including when there is nothing to restore.
            this.RouteProvider.ClearCacheFlag = false;
            if (!this.HasPreviousRoute)
            {
                return false;
            }

            this.Start = this.previousStart;
            this.End = this.previousEnd;
            this.CurrentMode = this.previousMode;

            this.previousStart = null;
            this.previousEnd = null;

            this.RouteProvider.ClearCacheFlag = false;

            return true;
        }

        /// <summary>
        /// Disposes the resources.
        /// </summary>
        public override void Dispose()
        {
            this.UnbindEvents();

            // A by-id place lookup still running is cancelled so its callback does not reach a
            // disposed model.
            if (this.waypointRequestGuid != Guid.Empty)
            {
                MapService.Current.RevGeoCoderService.CancelReverseLookup(this.waypointRequestGuid);
            }

            base.Dispose();
        }

        /// <summary>
        /// Sets all modes to calculated or not calculated.
        /// </summary>
        /// <param name="isCalculated">True if calculated</param>
        public void SetAllModesCalculated(bool isCalculated)
        {
            foreach (RouteProvider.TransportMode mode in Enum.GetValues(typeof(RouteProvider.TransportMode)))
            {
                Helper.AddOrUpdate(this.modeCalculated, mode, isCalculated);
            }

            this.UpdateProperties();
        }

        /// <summary>
        /// Update properties and buttons when the route data is changed.
        /// </summary>
        /// <param name="updateWaypoints">Whether the wayponts need to be updated. False by default.</param>
        public void UpdateProperties(bool updateWaypoints = false)
        {
            this.OnPropertyChanged(IsMapDimmedPropertyName);
            this.OnPropertyChanged("CanNavigate");
            this.OnPropertyChanged("CanPinRoute");
            this.OnPropertyChanged("CanShareRoute");
            this.OnPropertyChanged("CanRefreshRoute");
            this.OnPropertyChanged("ForcedSuggestions");
            this.OnPropertyChanged("Maneuvers");

            if (updateWaypoints)
            {
                this.OnPropertyChanged("Start");
                this.OnPropertyChanged("End");
            }
        }

        public void ClearManeuverList()
        {
            this.Maneuvers = new List<UIManeuver>();
        }

        /// <summary>
        /// Binds all the events.
        /// </summary>
        protected sealed override void BindEvents()
        {
            base.BindEvents();

            this.RouteProvider.ResultReceivedEvent += this.OnRouteProviderResultReceived;
            ((BasicMapSettings)SettingsService.Current.SdkSettings).RegionUnitsChanged += this.OnRegionUnitsChanged;
            GpsTimeout += OnWaitForGpsTimeout;
        }

        /// <summary>
        /// Unbinds all events that were previously bound.
        /// </summary>
        protected override void UnbindEvents()
        {
            base.UnbindEvents();

            this.RouteProvider.ResultReceivedEvent -= this.OnRouteProviderResultReceived;
            ((BasicMapSettings)SettingsService.Current.SdkSettings).RegionUnitsChanged -= this.OnRegionUnitsChanged;
            GpsTimeout -= OnWaitForGpsTimeout;
        }

        /// <summary>
        /// Called when new search results are received.
        /// </summary>
        protected override void OnSearchRequestReceived(object sender, CommunicationResultArgs e)
        {
            // Results for superseded searches are dropped by matching the request ticket.
            if (e == null || this.PlacesRequestHandle != e.RequestTicket)
            {
                return;
            }

            base.OnSearchRequestReceived(sender, e);

            // Using dispatcher here because OnSearchRequestReceived may have been called on a non-UI thread, which could
            // cause changes to UI properties to crash the application.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                this.VisualState = DirectionsState.PickerResults;
                if (this.PlacesResults != null && this.PlacesResults.Length > 0)
                {
                    this.HeaderSubText = this.PickerAction == ActionType.DirectionsOrigin ?
                        LocalizedResourceStrings.DIRECTIONS_SEARCH_SELECT_AS_FROM_LOWERCASE :
                        LocalizedResourceStrings.DIRECTIONS_SEARCH_SELECT_AS_TO_LOWERCASE;
                }
                else
                {
                    this.VisualState = DirectionsState.NoResults;

                    // Zero results with a communication error show the error and close the
                    // request. Zero results without an error only show the empty state.
                    if (this.CommunicationFailure != null)
                    {
                        ErrorHelper.ShowErrorMessage(this.CommunicationFailure, null);
                        CancelPlacesRequest();
                    }
                }
            });
        }

        /// <summary>
        /// Called when router results are received.
        /// </summary>
        private void OnRouteProviderResultReceived(object sender, RouteProvider.TransportMode mode, bool failed = false)
        {
            this.HandleRouteProviderResultReceived(sender, mode, failed);
        }

        /// <summary>
        /// Called when router results are received.
        /// </summary>
        private void HandleRouteProviderResultReceived(object sender, RouteProvider.TransportMode mode, bool failed = false, bool notify = true)
        {
            // There are some unneeded callbacks from RouteProvider for ERR_OK if nothing has changed.
            if (this.modeCalculated[mode])
            {
                if (failed && !IsModeEnabled(mode))
                {
                    return;
                }
            }

            this.VisualState = DirectionsState.Route;

            // If HandleRouteProviderResultReceived is called from the route provider internal, modeCalculated is 
            // not updated yet, so we need to do this now. Otherwise modeCalculated would be updated twice, which is redundant
            // but at least it isn't a huge deal performance-wise.
            if (sender != this)
            {
                // A result from the provider arrives before its mode is marked calculated, so it
                // is marked here. Calls made by this class have already set the flag or don't need
                // it.
                this.modeCalculated[mode] = true;
            }

            var route = this.RouteProvider.GetRoute(mode) as ManagedRoute;

            // This sets the failed flag for example if the RouteProvider didn't have a matching cache for the Start/End.
            if (!failed && route != null)
            {
                // A route object can be present and still unusable (fenced endpoints, or transit
                // without a ride). Such a route is removed from the provider so the mode counts as
                // failed from here on.
                failed = !IsValidRoute(route, mode);

                if (failed)
                {
                    route = null;
                    this.RouteProvider.RemoveRoute(mode);
                }

                // The first full set of results fixes initialStart and initialEnd.
                // HasNewRouteCalculated compares later waypoints against these.
                if (this.AllRoutesCalculated && this.initialStart == null && this.initialEnd == null)
                {
                    this.initialStart = this.Start;
                    this.initialEnd = this.End;
                }
            }

            // Only a failure of the mode on screen changes the selection. A failure in a
            // background mode merely disables its toggle further down.
            if (failed && mode == this.CurrentMode)
            {
                // The failure popup shows only when the user picked the mode by hand. Smart
                // routing is then switched back on and notify cleared, so later steps show no
                // second message.
                if (notify && !this.UseSmartRouting)
                {
                    // Show the user it failed - only notify when a non-smart mode failed.
                    this.ShowErrorForFailedMode(mode);
                    this.UseSmartRouting = true;
                    notify = false; // All notifications are handled now.
                }

                // The mode that just failed is excluded from the smart choice by passing false for
                // its own flag. Car is never excluded, so a failed car mode can be chosen again,
                // and the check below then tries the previous route.
                this.CurrentMode = DirectionsHelper.GetSmartMode(this.Start, this.End, (mode != RouteProvider.TransportMode.Pt && this.PtModeEnabled), (mode != RouteProvider.TransportMode.Walk && this.WalkModeEnabled));

                if (mode == this.CurrentMode)
                {
                    // GetSmartMode returned the failed mode again. Going back to the last good
                    // start and end is the fallback, and when that request goes out the rest of
                    // this call is skipped.
                    if (this.RequestPreviousRouteIfRouteDataIsSet(notify))
                    {
                        return;
                    }
                }
                else
                {
                    // A different mode was chosen and is already calculated. Its cached route is
                    // reused at once rather than requested again.
                    if (this.modeCalculated[this.CurrentMode] && this.HasPreviousRoute)
                    {
                        this.SetRouteDataAsPreviousRouteData((ManagedRoute)this.RouteProvider.GetRoute(this.CurrentMode), this.CurrentMode);

                        if (this.RouteCalculated != null)
                        {
                            this.RouteCalculated(this.RouteProvider, this.CurrentMode, false);
                        }
                    }
                }
            }

            if (route != null)
            {
                this.SetRouteDataAsPreviousRouteData(route, mode);
            }

            // A disabled mode greys out its toggle. The repeat check at the top of this method
            // relies on this flag.
            this.SetModeEnabled(mode, !failed);

            this.TryUpdateHeader(route);

            // This runs once per start/end pair, since the Start and End setters clear
            // ptDistancesChecked. The shared distance cache is cleared first so no old values stay
            // behind.
            if (this.AllRoutesCalculated && !this.ptDistancesChecked)
            {
                this.ptDistancesChecked = true;
                ManeuverDistanceConverter.RouteElementsDistances.Clear();

                ManagedRoute walkRoute = this.RouteProvider.GetRoute(RouteProvider.TransportMode.Walk) as ManagedRoute;
                ManagedRoute ptRoute = this.RouteProvider.GetRoute(RouteProvider.TransportMode.Pt) as ManagedRoute;
                if (walkRoute != null && ptRoute != null)
                {
                    double bikingDistance = 0;

                    foreach (ManagedRouteElement element in ptRoute.RouteElements)
                    {
                        if (element.ElementType == ManagedRouteElementType.Biking)
                        {
                            bikingDistance += DirectionsHelper.GetDistanceFromGeometry(element.Geometry.ToList());
                        }
                    }

                    // A transit route that cycles farther than the whole walking route is dropped
                    // as pointless. For example, 1.8 km of biking legs against a 1.2 km walk
                    // disables transit.
                    if (bikingDistance > walkRoute.Length)
                    {
                        this.RouteProvider.RemoveRoute(RouteProvider.TransportMode.Pt);
                        this.SetModeEnabled(RouteProvider.TransportMode.Pt, false);
                    }
                }
            }

            // Only once every mode has reported is a failure final. Either everything is reset, or
            // the user is moved to a mode that has a route.
            if (failed && this.AllRoutesCalculated)
            {
                if (this.AllRoutesFailed)
                {
                    this.HandleAllRoutesFailed(notify);
                }
                else
                {
                    if (this.RouteProvider.GetRoute(this.CurrentMode) == null)
                    {
                        // Picks a fallback other than both the current mode and the failed mode,
                        // in the order walk, then transit, then car. For example, if car is
                        // current and transit failed, the choice is walk.
                        this.RequestRoute(this.Start, this.End, this.CurrentMode != RouteProvider.TransportMode.Walk && mode != RouteProvider.TransportMode.Walk ? RouteProvider.TransportMode.Walk : (this.CurrentMode != RouteProvider.TransportMode.Pt && mode != RouteProvider.TransportMode.Pt ? RouteProvider.TransportMode.Pt : RouteProvider.TransportMode.Car), false);
                    }
                    else
                    {
                        if (this.CurrentMode != mode)
                        {
                            // The current mode already has a route. Re-running this handler for it
                            // refreshes the maneuvers and header with notify passed on.
                            this.HandleRouteProviderResultReceived(sender, this.CurrentMode, false, notify);
                        }
                    }
                }
            }

            // Listeners hear about the mode that reported, even if the current mode changed above.
            if (notify && this.RouteCalculated != null)
            {
                this.RouteCalculated(this.RouteProvider, mode, failed);
            }
            // Bound commands and flags depend on the state just changed, so they are raised again
            // on every result.
            this.UpdateProperties();
        }

        /// <summary>
        /// Show native mesage box toast depending on which mode of transport was involved.
        /// </summary>
        /// <param name="mode">The transport mode.</param>
        private void ShowErrorForFailedMode(RouteProvider.TransportMode mode)
        {
            var message = LocalizedResourceStrings.DIRECTIONS_HEADER_ERROR_TEXT;
            var caption = LocalizedResourceStrings.DIRECTIONS_ERROR_NO_ROUTE_CAPTION;
            switch (mode)
            {
                case RouteProvider.TransportMode.Pt:
                    message = LocalizedResourceStrings.DIRECTIONS_ERROR_NO_PT_IN_ROUTE_MESSAGE;
                    caption = LocalizedResourceStrings.DIRECTIONS_ERROR_NO_PT_IN_ROUTE_CAPTION;
                    break;
                case RouteProvider.TransportMode.Walk:
                    message = LocalizedResourceStrings.DIRECTIONS_ERROR_NO_PEDESTRIAN_ROUTE_MESSAGE;
                    caption = LocalizedResourceStrings.DIRECTIONS_ERROR_NO_PEDESTRIAN_ROUTE_CAPTION;
                    break;
            }

            MessageBox.Show(message, caption, MessageBoxButton.OK);
        }

        /// <summary>
        /// Request a previous route if the route data is set.
        /// </summary>
        private bool RequestPreviousRouteIfRouteDataIsSet(bool notify)
        {
            // No saved route, or the saved waypoints are the same as the ones that just failed.
            // Asking again would only fail again.
            if (!this.HasPreviousRoute || (this.previousStart.Equals(this.Start) && this.previousEnd.Equals(this.End)))
            {
                return false;
            }

            if (notify)
            {
                // Show the user it failed for all modes.
                MessageBox.Show(LocalizedResourceStrings.DIRECTIONS_ERROR_NO_ROUTE_MESSAGE, LocalizedResourceStrings.DIRECTIONS_ERROR_NO_ROUTE_CAPTION, MessageBoxButton.OK);
            }

            // Preserved locations are accepted only when a saved waypoint is itself preserved, so
            // restoring it is not refused by CanRoute.
            this.RequestRoute(this.previousStart, this.previousEnd, this.previousMode, this.previousStart.IsPreserved || this.previousEnd.IsPreserved);
            // The saved route is used up here. Clearing it stops a second failure from restoring
            // it again in a loop.
            this.previousStart = null;
            this.previousEnd = null;
            return true;
        }

        /// <summary>
        /// Sets the route data to contain information about
        /// the route which can be recalled later if nescessary.
        /// </summary>
        private void SetRouteDataAsPreviousRouteData(ManagedRoute route, RouteProvider.TransportMode mode)
        {
            // Apps launched through a protocol link keep the toggle hidden, so it is never turned
            // back on for them.
            if (NokiaUriMapper.EntryPoint != AppEntrypoint.Protocol)
            {
                this.ShowTransportToggle = true;
            }

            // The waypoints are saved for every mode that arrives, but maneuvers are parsed only
            // for the mode on screen.
            this.previousStart = this.Start;
            this.previousEnd = this.End;
            this.previousMode = mode;

            if (this.RouteProvider.CurrentMode != mode)
            {
                return;
            }

            // Parse the maneuvers once route arrives
            ParseManeuvers(route);
            this.PlacesResults = null;
        }

        /// <summary>
        /// Trys to update the header.
        /// </summary>
        private void TryUpdateHeader(ManagedRoute route)
        {
            var managedRoute = this.RouteProvider.GetRoute(this.CurrentMode) as ManagedRoute;

            // The header shows duration and length only for the route of the current mode. Routes
            // for background modes leave it as it is.
            if (route != null && route == managedRoute)
            {
                this.HeaderText = DirectionsHelper.GetLocalizedBaseTime(Convert.ToInt32(route.Duration), true);
                // The transfer count is 0 here. ParseManeuvers fills in the real count later, once
                // transit maneuvers have been counted.
                this.HeaderSubText = DirectionsHelper.GetLocalizedInfo(0, Convert.ToInt32(route.Length));
            }

            // The loading header stays until every mode has reported.
            if (this.AllRoutesCalculated)
            {
                this.HeaderState = ExpCompHeaderControl.HeaderState.Ready;
            }
        }

        /// <summary>
        /// Handles the case that all routes are failed.
        /// </summary>
        private void HandleAllRoutesFailed(bool notify)
        {
            if (notify)
            {
                MessageBox.Show(LocalizedResourceStrings.DIRECTIONS_ERROR_NO_ROUTE_MESSAGE, LocalizedResourceStrings.DIRECTIONS_ERROR_NO_ROUTE_CAPTION, MessageBoxButton.OK);
                this.OnPropertyChanged("AllRoutesFailed");
            }

            this.HeaderText = StringHelper.ToUpper(LocalizedResourceStrings.DIRECTIONS_HEADER_ERROR_TEXT);
            this.HeaderState = ExpCompHeaderControl.HeaderState.Error;
            this.Maneuvers = new List<UIManeuver>();
            // Start goes back to the user's position and End is cleared, so the page opens empty
            // after a total failure.
            Start = MapsLocationWatcher.GetMyPositionResult();
            End = null;
            this.SetAllModesCalculated(true);

            // The offline tip is shown at most once. The flag is saved to settings right away so
            // it stays set after a restart.
            if (NetworkConnectivityService.Current.CurrentNetworkMode != NetworkConnectivityService.NetworkMode.Online
                && !SettingsService.Current.ApplicationSettings.OfflineDataTravelTipShown)
            {
                MessageBox.Show(LocalizedResourceStrings.DIALOG_OFFLINE_DIRECTIONS_FAILED_MESSAGE, LocalizedResourceStrings.DIALOG_OFFLINE_DIRECTIONS_FAILED_TITLE, MessageBoxButton.OK);

                SettingsService.Current.ApplicationSettings.OfflineDataTravelTipShown = true;
                SettingsService.Current.Save();
            }
        }

        /// <summary>
        /// Checks whether a route is valid.
        /// </summary>
        /// <param name="route">The route to check for validity</param>
        /// <param name="mode">The mode of transport</param>
        /// <returns>True if route is valid, false if not</returns>
        private bool IsValidRoute(ManagedRoute route, RouteProvider.TransportMode mode)
        {
            if (route != null)
            {
                // A route with no maneuvers counts as valid here. Only the shape of the first and
                // last maneuver, and for transit the presence of a ride, are checked.
                if (route.Maneuvers != null && route.Maneuvers.Any())
                {
                    List<ManagedManeuver> maneuverList = route.Maneuvers.ToList();

                    // API fails to consider a start/end behind a fence, should simply be set to same place
                    // Check if the first or last maneuver is null - meaning start-end are within fencing -> should not be valid. 
                    if (maneuverList[0] == null || maneuverList[maneuverList.Count - 1] == null)
                    {
                        return false;
                    }

                    if (mode == RouteProvider.TransportMode.Pt)
                    {
                        // A transit route with only walking legs is rejected, so the mode is
                        // disabled and never offered as transit.
                        return maneuverList.Any(x => x.ActionId == ManagedActionId.PTRide);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sets a certain transport mode to enabled or not.
        /// </summary>
        /// <param name="mode">The transport mode</param>
        /// <param name="enabled">True if enabled, false if not</param>
        private void SetModeEnabled(RouteProvider.TransportMode mode, bool enabled)
        {
            string property;
            switch (mode)
            {
                case RouteProvider.TransportMode.Walk:
                    this.WalkModeEnabled = enabled;
                    property = "WalkModeEnabled";
                    break;
                case RouteProvider.TransportMode.Pt:
                    this.PtModeEnabled = enabled;
                    property = "PtModeEnabled";
                    break;
                // Any mode other than walk or transit, car included, sets the drive flag.
                default:
                    this.DriveModeEnabled = enabled;
                    property = "DriveModeEnabled";
                    break;
            }

            this.OnPropertyChanged(property);
        }

        /// <summary>
        /// Gets a value indicating whether a certain transport mode is enabled.
        /// </summary>
        /// <param name="mode">The transport mode</param>
        /// <returns>True if enabled, false if not</returns>
        private bool IsModeEnabled(RouteProvider.TransportMode mode)
        {
            switch (mode)
            {
                case RouteProvider.TransportMode.Walk:
                    return this.WalkModeEnabled;
                case RouteProvider.TransportMode.Pt:
                    return this.PtModeEnabled;
                case RouteProvider.TransportMode.Car:
                    return this.DriveModeEnabled;
            }

            // Unknown modes count as disabled.
            return false;
        }

        /// <summary>
        /// Sets all modes to be enabled or not.
        /// </summary>
        /// <param name="isEnabled">True if enabled, false if not</param>
        private void SetAllModesEnabled(bool isEnabled)
        {
            foreach (RouteProvider.TransportMode mode in Enum.GetValues(typeof(RouteProvider.TransportMode)))
            {
                this.SetModeEnabled(mode, isEnabled);
            }
        }

        /// <summary>
        /// Called when user changes RegionUnits in settings
        /// </summary>
        private void OnRegionUnitsChanged(object sender, System.EventArgs e)
        {
            if (this.VisualState != DirectionsState.Route || this.RouteProvider.GetRoute(this.CurrentMode) == null)
            {
                return;
            }

            // Changing units re-formats the header and maneuvers from the cached route without
            // notifying anyone. Passing the provider as sender also marks the mode as calculated.
            this.HandleRouteProviderResultReceived(this.RouteProvider, CurrentMode, false, false);
        }

        /// <summary>
        /// Parses the maneuvers from the routing result in a BackgroundWorker.
        /// </summary>
        /// <param name="route">The route we want the maneuvers from</param>
        private void ParseManeuvers(ManagedRoute route)
        {
            // The old list is cleared at once so stale steps never show while the new ones are
            // being parsed.
            this.Maneuvers = new List<UIManeuver>();

            if (this.parseManeuversWorker == null)
            {
                this.parseManeuversWorker = new BackgroundWorker()
                {
                    WorkerSupportsCancellation = true
                };

                this.parseManeuversWorker.DoWork += this.OnParseManeuversWorkerDoWork;
            }

            // Cancelling is only a request. The worker may still be running below, so it is
            // restarted from its completed handler and not started twice.
            if (this.parseManeuversWorker.IsBusy)
            {
                this.parseManeuversWorker.CancelAsync();
            }

            if (route == null || route.Maneuvers == null)
            {
                return;
            }

            if (this.parseManeuversWorker.IsBusy)
            {
                RunWorkerCompletedEventHandler handler = null;
                handler = (s, e) => 
                {
                    // RunWorkerCompleted fires while the worker is still busy, and it then returns
                    // at once. The restart is retried on a later completion.
                    if (this.parseManeuversWorker.IsBusy)
                    {
                        return;
                    }

                    this.parseManeuversWorker.RunWorkerCompleted -= handler;
                    this.parseManeuversWorker.RunWorkerAsync(route);
                };

                this.parseManeuversWorker.RunWorkerCompleted += handler;
            }
            else
            {
                this.parseManeuversWorker.RunWorkerAsync(route);
            }
        }

        /// <summary>
        /// Parses a route into maneuvers.
        /// </summary>
        private void OnParseManeuversWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;
            var route = e.Argument as ManagedRoute;
            // The first transit boarding counts as a step, so starting at -1 leaves only the real
            // transfers. For example, three boardings give 2 transfers.
            var numTransfers = -1; // Don't count first PT RideAction as transfer

            if (worker == null || route == null)
            {
                return;
            }

            var mans = new List<UIManeuver>();
            var maneuverList = route.Maneuvers.ToList();
            for (var i = 0; i < maneuverList.Count; i++)
            {
                // On demand cancel
                if (this.parseManeuversWorker.CancellationPending || this.End == null)
                {
                    e.Cancel = true;
                    break;
                }

                var next = (i + 1 < maneuverList.Count) ? maneuverList[i + 1] : null;
                // The check is i - 1 > 0, so both index 0 and index 1 get a null previous
                // maneuver.
                var prev = (i - 1 > 0) ? maneuverList[i - 1] : null;
                var address = (maneuverList[i] != null && maneuverList[i].ActionId == ManagedActionId.Arrive) ? End.AddressFormatted : null;
                var coordinates = (maneuverList[i] != null && maneuverList[i].ActionId == ManagedActionId.Arrive) ? End.Location : null;
                var endPtManeuver = DirectionsHelper.IsEndPtManeuver(maneuverList[i], prev);

                numTransfers += (DirectionsHelper.IsStartPtManeuver(maneuverList[i], prev) || DirectionsHelper.IsTransferManeuver(maneuverList[i], prev)) ? 1 : 0;

                mans.Add(new UIManeuver
                {
                    Route = route,
                    PreviousManeuver = prev,
                    CurrentManeuver = maneuverList[i],
                    NextManeuver = next,
                    DestinationAddress = endPtManeuver ? null : address,
                    DestinationCoordinates = endPtManeuver ? null : coordinates,
                });

                // Getting off transit produces two entries from one maneuver. The first has no
                // destination. The second has no previous maneuver and carries the destination.
                if (endPtManeuver)
                {
                    mans.Add(new UIManeuver
                        {
                            Route = route,
                            PreviousManeuver = null,
                            CurrentManeuver = maneuverList[i],
                            NextManeuver = next,
                            DestinationAddress = address,
                            DestinationCoordinates = coordinates,
                        });
                }
            }

            if (!e.Cancel)
            {
                // The mode is read at the end of parsing. If the user switched modes before the
                // dispatch runs, the result is thrown away.
                var mode = this.CurrentMode;
                Deployment.Current.Dispatcher.EnsureSync(() =>
                    {
                        if (this.CurrentMode == mode)
                        {
                            // Every list ends on the destination address, even when the last
                            // maneuver was not an Arrive.
                            if (mans.Any() && string.IsNullOrEmpty(mans.Last().DestinationAddress))
                            {
                                mans.Last().DestinationAddress = this.End.AddressFormatted;
                            }

                            this.Maneuvers = mans;
                            // Transfers appear in the subtext only when there is at least one,
                            // which leaves car and walk headers as they were.
                            if (numTransfers > 0)
                            {
                                this.HeaderSubText = DirectionsHelper.GetLocalizedInfo(numTransfers, Convert.ToInt32(route.Length));
                            }
                            this.UpdateProperties();
                            this.OnPropertyChanged("ShowAppBar");
                        }
                    });
            }
        }

        /// <summary>
        /// Called to request the place name for a start or end point.
        /// </summary>
        private void RequestPlaceName(SearchResult result, bool isDestination)
        {
            var updateAddressOnly = false;
            var converter = new PlaceNameConverter();

            // The lookup is skipped for a missing or unknown location and for preserved results.
            // It is also skipped when the place already has a display name and a full address. A
            // named place with no address is looked up only to fill in that address, and
            // updateAddressOnly is set as a side effect of this condition.
            if (result == null
                || result.Location == null
                || result.Location == GeoCoordinate.Unknown
                || result.IsPreserved
                || (!string.IsNullOrEmpty(converter.Convert(result, null, null, null) as string)
                    && !(updateAddressOnly = result.Address == null
                                             || string.IsNullOrEmpty(result.Address.AddressFormatted)
                                             || string.IsNullOrEmpty(result.AddressFormatted))))
            {
                return;
            }

            Action<SearchResult> modifyResult = x =>
            {
                if (x == null)
                {
                    return;
                }

                // The looked-up entity takes the original location and id. The route therefore
                // stays at the same point even when the backend returns a slightly different
                // position.
                x.Location = result.Location;
                x.Id = string.IsNullOrEmpty(result.Id) ? x.Id : result.Id;

                PlacesHelper.UpdateFavoriteInfoToResults(new[] { x }, results =>
                    Deployment.Current.Dispatcher.EnsureSync(() =>
                    {
                        if (isDestination)
                        {
                            if (updateAddressOnly)
                            {
                                if (this.RouteProvider.End != null)
                                {
                                    this.RouteProvider.End.AddressFormatted = x.AddressFormatted;
                                }
                            }
                            else
                            {
                                if (this.RouteProvider.End != null)
                                {
                                    // A replacement keeps the my-position flag, so CanNavigate and
                                    // RestoreMyPosition still treat it as the user's position.
                                    x.IsMyPosition = this.RouteProvider.End.IsMyPosition;
                                }

                                // The provider is written directly, skipping the property setter.
                                // That avoids another name lookup, the re-subscription and the
                                // reset of calculated modes.
                                this.RouteProvider.End = x;
                                this.OnPropertyChanged("End");
                            }
                        }
                        else
                        {
                            if (updateAddressOnly)
                            {
                                if (this.RouteProvider.Start != null)
                                {
                                    this.RouteProvider.Start.AddressFormatted = x.AddressFormatted;
                                }
                            }
                            else
                            {
                                if (this.RouteProvider.Start != null)
                                {
                                    x.IsMyPosition = this.RouteProvider.Start.IsMyPosition;
                                }

                                this.RouteProvider.Start = x;
                                this.OnPropertyChanged("Start");
                            }
                        }
                    }));
            };

            // A place without an id, a venue, or no usable network falls back to a reverse geocode
            // of the coordinates. Only a place with an id is looked up by id.
            if (string.IsNullOrEmpty(result.Id) || result.IsVenue
                || CommunicationHelper.CheckNetworkAvailability(true) != CommunicationFailReason.None)
            {
                // The saved guid is only set on the by-id path, so this can cancel a by-id lookup
                // still running. The reverse lookup started below is never saved there.
                if (this.waypointRequestGuid != Guid.Empty)
                {
                    MapService.Current.RevGeoCoderService.CancelReverseLookup(this.waypointRequestGuid);
                }

                Guid waypointReqGuid = Guid.Empty;

                EventHandler<RevGeoEntityEventArgs> handler = null;

                handler = (s, e) =>
                {
                    // The handler is shared by every reverse lookup on the service, so results for
                    // other requests are skipped.
                    if (e.RequestId != waypointReqGuid)
                    {
                        return;
                    }

                    MapService.Current.RevGeoCoderService.LookupResultReady -= handler;

                    var place = Helper.LocationToPlace(e.RevGeoEntity);

                    if (place != null)
                    {
                        modifyResult(place);
                    }
                };

                MapService.Current.RevGeoCoderService.LookupResultReady += handler;
                // The handler is attached before the request starts so a fast result is not
                // missed. A result arriving before this assignment sees Guid.Empty and is ignored.
                waypointReqGuid = MapService.Current.RevGeoCoderService.GetReverseLookup(result.Location);
            }
            else
            {
                this.waypointRequestGuid = Guid.NewGuid();

                IPlaceQuery placeQuery = PlaceQuery.CreateById(result.Id);
                placeQuery.RequestStateHandle = this.waypointRequestGuid;
                EventHandler<QueryCompletedEventArgs> handler = null;
                handler = (s, e) =>
                {
                    // Each query removes its own handler on completion, so no handlers build up
                    // over repeated lookups.
                    placeQuery.QueryCompleted -= handler;

                    this.waypointRequestGuid = Guid.Empty;

                    if (e.Fail || e.Result == null)
                    {
                        return;
                    }

                    modifyResult(e.Result);
                };
                placeQuery.QueryCompleted += handler;

                placeQuery.StartAsync(AnalyticsService.Current == null ? null : AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetExtendedPlaceInformation, result));
            }
        }

        /// <summary>
        /// Waits for valid GPS location.
        /// </summary>
        /// <returns>True if could fix the location, false if not</returns>
        private async Task<bool> WaitForValidLocation(SearchResult start, SearchResult end)
        {
            bool couldFix = true;

            // At least current is using GPS.
            if ((start != null && end != null) && (start.IsMyPosition || end.IsMyPosition))
            {
                // With positioning off the spinner is taken down, but the wait below still runs
                // and will most likely time out.
                if (!LocationHelper.IsPositioningEnabled)
                {
                    //Take loading text off if position not enabled
                    this.HeaderState = ExpCompHeaderControl.HeaderState.Ready;
                }

                this.waitingForGpsFix = true;
                this.OnPropertyChanged("LoadingText");
                this.OnPropertyChanged("IsMapDimmed");
                couldFix = await MapsLocationWatcher.WaitForGpsFix();
                this.waitingForGpsFix = false;
                this.OnPropertyChanged("LoadingText");
                this.OnPropertyChanged("IsMapDimmed");
            }

            // A timeout raises GpsTimeout. The handler in this class shows a message and clears
            // any my-position waypoints.
            if (!couldFix)
            {
                if (this.GpsTimeout != null)
                {
                    this.GpsTimeout(this, System.EventArgs.Empty);
                }
            }
            else
            {
                // After a fix the waypoints are raised again so bindings pick up the new position.
                this.OnPropertyChanged("Start");
                this.OnPropertyChanged("End");
            }

            return couldFix;
        }

        private void OnWaitForGpsTimeout(object sender, EventArgs args)
        {
            MessageBox.Show(LocalizedResourceStrings.DIRECTIONS_ERROR_GPS_FAILED_MESSAGE, LocalizedResourceStrings.DIRECTIONS_ERROR_GPS_FAILED_CAPTION, MessageBoxButton.OK);
            this.SetAllModesEnabled(true);
            this.HeaderState = ExpCompHeaderControl.HeaderState.Empty;
            if (Start != null && Start.IsMyPosition)
            {
                // The setter already raises Start, so this is a second change notification for the
                // same value.
                Start = null;
                this.OnPropertyChanged("Start");
            }
            if (End != null && End.IsMyPosition)
            {
                End = null;
                this.OnPropertyChanged("End");
            }
            this.Maneuvers = new List<UIManeuver>();
        }

        /// <summary>
        /// Called to notify about the change of the Start property.
        /// </summary>
        private void OnStartResultChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only address changes are passed on, which lets the formatted address show once a
            // lookup fills it in later.
            if (args != null && !string.IsNullOrEmpty(args.PropertyName) && args.PropertyName == "AddressFormatted")
            {
                this.OnPropertyChanged("Start");
            }
        }

        /// <summary>
        /// Called to notify about the change of the End property.
        /// </summary>
        private void OnEndResultChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args != null && !string.IsNullOrEmpty(args.PropertyName) && args.PropertyName == "AddressFormatted")
            {
                this.OnPropertyChanged("End");
            }
        }
    }
}
