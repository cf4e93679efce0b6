#region

using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Maps.Controls;
using CydeNo.i18n;
using CydeNo.Navigation.Mapper;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Ads;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Ads;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIProcess.Commands;
using CydeNo.UIProcess.Pages;
using MapResolveCompletedEventArgs = CydeNo.OneWorld.MapResolveCompletedEventArgs;
using MapControl = CydeNo.UIComponents.MapControl;

#endregion

namespace CydeNo.UIProcess.ViewModels
{
    /// <summary>
    /// This view model handles all nearby and explore activities on the map
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Nearby is handling a lot of use cases due to the fact that it's the central search point")]
    internal class NearbyViewModel : LiveSightViewModelBase
    {
        /// <summary>
        /// Time until a pending nearby search will be canceled
        /// </summary>
        private const int TimeOutLength = 2000;

        /// <summary>
        /// Index of the default category, at the first position in the list
        /// </summary>
        private const int DefaultCategoryIndex = 0;

        /// <summary>
        /// Current nearby sub-view
        /// </summary>
        private NearbyView currentNearbyView;

        /// <summary>
        /// Controls the Explore request
        /// </summary>
        private Guid exploreHandle;

        /// <summary>
        /// Current reverse lookup request handle
        /// </summary>
        private Guid getReverseLookupHandle;

        /// <summary>
        /// Defines whether the loading of nearby and similar categories is finished
        /// </summary>
        private bool finishedLoading;

        /// <summary>
        /// Describes whether some text is shown within the Loading* sub-view
        /// </summary>
        private string loadingText;

        /// <summary>
        /// Defines whether a nearby search request has already been made or not
        /// </summary>
        private bool searchRequested;

        /// <summary>
        /// Backing field of OpenCategory
        /// </summary>
        private ExploreResult exploreCategory;

        /// <summary>
        /// List of the best matching nearby categories
        /// </summary>
        private ExploreResult[] exploreResults;

        /// <summary>
        /// A timer for canceling pending nearby searches
        /// </summary>
        private Timer noResultsTimeoutTimer;

        /// <summary>
        /// Defines the search origin for nearby search
        /// </summary>
        private Place searchOrigin;

        private string previousNearbyHeaderText;

        private ExploreResult previousExploreCategory;

        private ExploreResult[] previousExploreResults;

        /// <summary>
        /// Previously shown ad
        /// </summary>
        private TeaserOfferResponse previousAd;

        /// <summary>
        /// Defines whether the impression tracking of the previous ad was already sent
        /// </summary>
        private bool previousAdImpressionSent;

        /// <summary>
        /// Handles all ad requests
        /// </summary>
        private AdService adService;

        /// <summary>
        /// Defines whether the AR first attempt to find nearby places was made
        /// </summary>
        private bool firstNearbyAttempt = true;

        /// <summary>
        /// Handles all nearby service requests
        /// </summary>
        private PlaceService placeRequestService;

        /// <summary>
        /// Reverse Lookup eventlistener
        /// </summary>
        private WeakEventListener<NearbyViewModel, object, RevGeoEntityEventArgs> lookupResultReadyListener;

        public NearbyViewModel()
            : base()
        {
            // A weak listener is used, so the long-lived reverse geocoder service does not keep
            // this view model alive.
            lookupResultReadyListener = new WeakEventListener<NearbyViewModel, object, RevGeoEntityEventArgs>(this)
            {
                OnEventAction = (i, s, e) => i.OnLookupResultReady(s, e)
            };

            placeRequestService = PlaceService.Current;
            InitDefaultCategory();
            ClearPreviousCachedNearby();
            // The default category must exist before ExploreCategory is set, because its getter
            // and its notifications depend on it.
            ExploreCategory = DefaultCategory;
            RefreshNearbyContent = new RefreshNearbyContentCommand(this);
            BindEvents();
            PropertyChanged += OnPropertyChanged;
            LiveSight.IsVisibleChanged += OnLiveSightIsVisibleChanged;
            // The ad service is created after events are bound, so RemoveAd and the open-state
            // handlers find it once they can run.
            adService = new AdService(MapControl.MapTeaser, MapControl);
            this.ListTeaserContext = new CydeNo.UIComponents.Ads.ListTeaserContext();
        }

        ~NearbyViewModel()
        {
        }

        /// <summary>
        /// This event will be raised as soon as a nearby request for getting new places will be raised
        /// </summary>
        public event EventHandler StartingNearbyPlacesRequest;

        public event CommunicationResultHandler PlacesResultsReceived;

        /// <summary>
        /// Sub-views of the nearby view
        /// </summary>
        public enum NearbyView
        {
            NormalView = 0,
            FilterView = 1,
            LoadingNewView = 2,
            NoResultsView = 3
        }

        /// <summary>
        /// Current nearby sub-view
        /// </summary>
        public NearbyView CurrentNearbyView
        {
            get
            {
                return this.currentNearbyView;
            }

            set
            {
                if (this.currentNearbyView == value)
                {
                    return;
                }

                this.currentNearbyView = value;
                this.OnPropertyChanged(IsMapDimmedPropertyName);
                this.OnPropertyChanged("CurrentNearbyView");
            }
        }

        /// <summary>
        /// Holds the default "Nearby" category
        /// </summary>
        public ExploreResult DefaultCategory { get; protected set; }

        /// <summary>
        /// Spawned by a 'More results' marker and stores information
        /// about available explore categories nearby
        /// e.g.: no spam, cafe, restaurant etc.
        /// </summary>
        public ExploreResult ExploreCategory
        {
            get
            {
                // in this case, the exploreResult shown in the category picker is DefaultCategory
                return this.exploreCategory ?? this.DefaultCategory;
            }

            set
            {
                if (this.exploreCategory == value) return;
                this.exploreCategory = value;
                this.OnPropertyChanged("ExploreCategory");
                this.OnPropertyChanged("CanPinCategory");
                this.OnPropertyChanged("LoadingText");
                this.OnPropertyChanged("FilterCategoryButtonCaption");
            }
        }

        /// <summary>
        /// Gets or sets the current explore suggestions
        /// </summary>
        public ExploreResult[] ExploreResults
        {
            get
            {
                return exploreResults;
            }
            set
            {
                exploreResults = ParseExploreResults(value);
                this.OnPropertyChanged("ExploreResults");
            }
        }

        /// <summary>
        /// Gets the caption of the current nearby category button
        /// </summary>
        public string FilterCategoryButtonCaption
        {
            get
            {
                if (this.IsExploreCategoryDefaultCategory(this.ExploreCategory) || string.IsNullOrEmpty(this.ExploreCategory.Title))
                {
                    return AppResources.FILTER_SHOW_CATEGORIES;
                }
                return this.ExploreCategory.Title;
            }
        }

        /// <summary>
        /// Gets the command used to filter the specified results
        /// </summary>
        public ICommand FilterCategoryCommand
        {
            get
            {
                return new GenericCommand(() => this.CurrentNearbyView = NearbyView.FilterView);
            }
        }

        /// <summary>
        /// Gets the text that shows up when no results are available
        /// </summary>
        public override string NoResultsText
        {
            get
            {
                return AppResources.NEARBY_NORESULTSFORCATEGORY;
            }
        }

        /// <summary>
        /// Gets the text that is shown during a loading state
        /// </summary>
        public string LoadingText
        {
            get
            {
                string resultLoadingText = loadingText ?? base.LoadingText;

                if (CurrentLiveSightView == ArView.LiveSightPlacesView)
                {
                    if (!IsExploreCategoryDefaultCategory(ExploreCategory))
                    {
                        return Helper.Template(LocalizedResourceStrings.LIVESIGHT_PLACES_HEADER_LOADING_TEXT, this.ExploreCategory.Title);
                    }
                    return LocalizedResourceStrings.LIVESIGHT_GENERIC_HEADER_LOADING_TEXT;
                }
                else
                {
                    if (!string.IsNullOrEmpty(resultLoadingText))
                    {
                        return resultLoadingText;
                    }

                    if (!IsExploreCategoryDefaultCategory(ExploreCategory))
                    {
                        return Helper.Template(LocalizedResourceStrings.NEARBY_LOADING_HEADER, ExploreCategory.Title);
                    }
                    return Helper.Template(LocalizedResourceStrings.SEARCH_HEADER_LOADING_TEXT, ExploreCategory.Title);
                }
            }
            set
            {
                loadingText = value;
                OnCurrentPropertyChanged("LoadingText");
            }
        }

        /// <summary>
        /// Gets or sets the current header state
        /// </summary>
        public override ExpCompHeaderControl.HeaderState HeaderState
        {
            get
            {
                return base.HeaderState;
            }
            set
            {
                base.HeaderState = value;

                if (value == ExpCompHeaderControl.HeaderState.Loading)
                {
                    this.UpdateLoadingStatus();
                }

                this.OnPropertyChanged("IsExpandable");
            }
        }

        /// <summary>
        /// Gets the title text of the Nearby Search
        /// </summary>
        public override string TitleText
        {
            get
            {
                return AppResources.NEARBY_EXPLORE_PANO_TITLE;
            }
        }

        /// <summary>
        /// Gets or sets the origin of the search request
        /// </summary>
        public Place Origin
        {
            get
            {
                return this.searchOrigin;
            }
            set
            {
                if (value == null)
                {
                    this.searchOrigin = null;
                    this.OnCurrentPropertyChanged("Origin");
                    return;
                }

                // The origin is only replaced, and the change raised, when its location changes. A
                // reverse lookup is still started whenever the stored origin has no address.
                if (this.searchOrigin == null || this.searchOrigin.Location != value.Location)
                {
                    this.searchOrigin = value;
                    this.OnCurrentPropertyChanged("Origin");
                }

                // The null check is on the stored origin, not the new value. With the same
                // location, an incoming origin that has an address does not stop the lookup.
                if (this.searchOrigin.Address == null)
                {
                    this.RefreshRevGeo(value.Location);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the view finished loading
        /// </summary>
        public bool FinishedLoading
        {
            get
            {
                return this.finishedLoading;
            }
            set
            {
                if (this.finishedLoading == value)
                {
                    return;
                }
                this.finishedLoading = value;
                this.OnCurrentPropertyChanged("FinishedLoading");
                this.OnPropertyChanged(IsNoResultsTextVisiblePropertyName);
                this.OnPropertyChanged(IsMapDimmedPropertyName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether other sub-views are above the map control
        /// </summary>
        public override bool LockMap
        {
            get
            {
                return this.InArMapMode;
            }
        }

        /// <summary>
        /// Gets a value indicating if application bar should be shown
        /// </summary>
        public override bool ShowApplicationBar
        {
            get
            {
                return true; // nearby should display app bar in any mode.
            }
        }

        /// <summary>
        /// Gets or sets the results of the latest Nearby Search
        /// </summary>
        public override SearchResult[] PlacesResults
        {
            get
            {
                return base.PlacesResults;
            }
            set
            {
                base.PlacesResults = value;
                // The no-results text only appears after loading has finished and the results are
                // null or empty.
                this.IsNoResultsTextVisible = this.FinishedLoading && (value == null || value.Length == 0);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating, if an explore category/what-to-search view can be shown above amount of results view
        /// </summary>
        public override bool InArMapMode
        {
            get
            {
                return base.InArMapMode;
            }
            protected set
            {
                // The header is only rebuilt when the mode actually changes, because the header
                // depends on the mode.
                bool valueChanged = !(base.InArMapMode == value);
                base.InArMapMode = value;

                if (valueChanged)
                {
                    this.SetHeaderStrings();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this view model is expandable
        /// </summary>
        public override bool IsExpandable
        {
            get
            {
                return this.InArMapMode && base.IsExpandable || !this.InArMapMode && this.FinishedLoading && this.HasPlacesResults;
            }
        }

        /// <summary>
        /// Gets a value indicating, whether the map shall be dimmed out
        /// or not
        /// </summary>
        public override bool IsMapDimmed
        {
            get
            {
                return !SuppressDimmer && (this.InArMapMode && base.IsMapDimmed || !this.InArMapMode && (!this.FinishedLoading || !this.HasPlacesResults));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the category is already pinned
        /// </summary>
        public bool CanPinCategory
        {
            get
            {
                bool retval = this.ExploreCategory.Icon != null;
                if (retval && this.ExploreCategory.Category != null && !string.IsNullOrEmpty(ExploreCategory.Category.Id))
                {
                    // A category counts as pinnable only while no tile exists for either its
                    // category id or its own id. The ids are escaped the same way the pin lookup
                    // does.
                    retval = !ShellTileHelper.HasPinnedExploreTile(Uri.EscapeDataString(this.ExploreCategory.Category.Id), string.Empty, this.InArMapMode);
                }
                if (retval && !string.IsNullOrEmpty(ExploreCategory.Id))
                {
                    retval = !ShellTileHelper.HasPinnedExploreTile(string.Empty, Uri.EscapeDataString(this.ExploreCategory.Id), this.InArMapMode);
                }
                return retval;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the refresh is enabled
        /// </summary>
        public bool CanRefresh
        {
            get
            {
                // In AR mode, this depends on the availability of valid sensors
                // In Map mode and in AR mode in playback mode, a refresh command is always possible
                return !InArMapMode || MapService.Current.MapControl.LocationSource.Status == LocationStatus.ValidSensors || IsArInPlaybackMode;
            }
        }

        /// <summary>
        /// Gets a command that fires the Refresh-nearby action
        /// </summary>
        public RefreshNearbyContentCommand RefreshNearbyContent { get; private set; }

        /// <summary>
        /// Gets ICommand that can be bound to pin the category 
        /// </summary>
        public ICommand PinToStartCommand
        {
            get
            {
                return new GenericCommand<ExploreResult>(
                    async (ExploreResult exploreResult) =>
                    {
                        ExploreResult exploreCat = ExploreCategory;
                        await this.PinToStart(exploreCat);

                        //Analytics - PinToStart
                        if (AnalyticsService.Current != null && exploreCat != null)
                        {
                            // Analytics prefers the category id and falls back to the result's own
                            // id.
                            string cat = exploreCat.Category != null && !string.IsNullOrEmpty(exploreCat.Category.Id) ? exploreCat.Category.Id : exploreCat.Id;

                            var content = new Dictionary<object, object>();
                            content.Add(AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.PinToStart);
                            content.Add(AnalyticsService.HACLogParameters.Type, "Category");
                            content.Add(this.InArMapMode ? AnalyticsService.HACLogParameters.PinnedTileAR : AnalyticsService.HACLogParameters.PinnedTileMap, cat);
                            AnalyticsService.Current.FireAnalyticsEvent(this, new Services.Events.AnalyticsEventArgs(content));
                        }
                    });
            }
        }

        /// <summary>
        /// Gets the generic command for the tab on the loading grid that will update the ui with already loaded data
        /// This will be useful when a nearby fails on back navigation
        /// </summary>
        public ICommand LoadingGridTapCommand
        {
            get
            {
                return new GenericCommand(() =>
                    {
                        // Cancel currently running requests
                        this.CancelAllRequests();
                        //Set loading finished to hide loading grid
                        this.FinishedLoading = true;
                        // Restore previous states and results
                        this.RestorePreviousResults();
                        // Update the map content
                        this.ShowResultsOnMap();
                        // Remove any ads in place
                        this.RemoveAd();
                        // Apply previous ad if available
                        this.ApplyPreviousAd();
                        // Restore header
                        this.SetHeaderStrings();
                        // Set current nearby state back to normal view
                        this.CurrentNearbyView = NearbyView.NormalView;
                    });
            }
        }

        /// <summary>
        /// Gets the ad service
        /// </summary>
        public AdService AdService
        {
            get
            {
                return this.adService;
            }
        }

        /// <summary>
        /// Gets the teaser state when in map mode
        /// </summary>
        internal MapTeaserState MapTeaserState
        {
            get
            {
                return this.adService != null ? this.adService.MapTeaserState : MapTeaserState.Closed;
            }
        }

        /// <summary>
        /// Gets the current ad shown in map mode 
        /// </summary>
        internal TeaserOfferResponse AdvertisementData
        {
            get
            {
                return this.previousAd ?? (this.adService != null ? this.adService.CurrentAd : null);
            }
        }

        /// <summary>
        /// Manually triggers adding the nearby search results as AR markers
        /// </summary>
        public void AddNearbyArMarkers()
        {
            if (!HasPlacesResults)
            {
                return;
            }

            if (this.IsLiveSightStarted)
            {
                this.CurrentLiveSightView = ArView.LiveSightView;
            }
            else
            {
                this.ActivateLiveSight(true);
            }

            this.UnbindSearchEvent(CommunicationRequestType.GetPlacesNearby);
        }

        /// <summary>
        /// Cancels all current AR requests
        /// </summary>
        public void CancelArRequests()
        {
            PlaceService.Current.ResultReceived -= OnAroundMeRequestReceived;
            this.CancelAroundMeRequest();
            this.CancelReverseGeocodingRequest();
        }

        /// <summary>
        /// Loads the nearby places in respect to the given bounding box
        /// </summary>
        /// <param name="bbox">Current bounding box to search at</param>
        public void LoadNearby(LocationRectangle bbox)
        {
            // The first header text is kept before any reload, so it can be restored when the user
            // backs out. It is cleared again when new results arrive.
            this.previousNearbyHeaderText = this.previousNearbyHeaderText ?? this.HeaderText;

            // Pending requests are cancelled before new ones are issued, so replies from an
            // earlier location cannot overwrite the new search.
            this.CancelAllRequests();
            this.RefreshRevGeo(bbox.Center);

            // Suggestions are only fetched here for a non-default category when none are loaded
            // yet. For the default category, LoadPlacesNearby binds the explore reply itself.
            if (!this.IsExploreCategoryDefaultCategory(this.ExploreCategory))
            {
                if (this.ExploreResults == null || !this.ExploreResults.Any())
                {
                    this.LoadActiveCategories(bbox);
                }
            }

            this.LoadPlacesNearby(this.ExploreCategory, bbox);

            if (this.StartingNearbyPlacesRequest != null)
            {
                this.StartingNearbyPlacesRequest(this, EventArgs.Empty);
            }

            this.SetHeaderStrings();
        }

        /// <summary>
        /// Requests all active categories for the current location
        /// </summary>
        /// <param name="bbox">Current bounding box</param>
        public void LoadActiveCategories(LocationRectangle bbox)
        {
            // Any previous explore request is cancelled and a new handle is issued before the
            // request goes out. Replies to the old handle no longer match.
            this.placeRequestService.CancelRequest(this.exploreHandle);
            this.exploreHandle = Guid.Empty;
            this.BindSearchEvent(CommunicationRequestType.GetExplorePlaces);
            this.exploreHandle = Guid.NewGuid();
            GeoCoordinate coordinate = this.ArLocation;

            AnalyticsContent analyticContent = (AnalyticsService.Current != null) ? AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetExplorePlaces, null) : null;

            if (this.InArMapMode)
            {
                this.placeRequestService.GetAroundMeCategories(this.exploreHandle, coordinate, bbox, analyticContent);
            }
            else
            {
                this.placeRequestService.GetExploreCategories(this.exploreHandle, coordinate, bbox, analyticContent);
            }
        }

        /// <summary>
        /// Restores all service requests associated with the map mode to normal
        /// </summary>
        public override void RestoreNormalMap()
        {
            this.SetDefaultCategoryTitle();

            // find active categories again, if AR had no results
            if (this.PreviousLiveSightView != ArView.NoResultsView)
            {
                this.LoadActiveCategories(this.GetArBoundingBox());
            }

            base.RestoreNormalMap();
        }

        /// <summary>
        /// Cancels all the OW request currently known
        /// </summary>
        public void CancelAllRequests()
        {
            this.CancelPlacesRequest();

            if (this.exploreHandle != Guid.Empty)
            {
                this.placeRequestService.CancelRequest(this.exploreHandle);
                this.exploreHandle = Guid.Empty;
            }

            this.CancelRevGeoRequest();
        }

        /// <summary>
        /// Cancels the reverse geocoding functionality
        /// </summary>
        public void CancelRevGeoRequest()
        {
            this.CancelReverseGeocodingRequest();
        }

        /// <summary>
        /// Restores the amount of results and current explore category to its members of last request
        /// </summary>
        public void RestorePreviousResults()
        {
            // Return if no previous values cached
            if (this.previousExploreCategory == null) return;

            // Apply values cached from previous requests
            this.ApplyPreviousNearby();
            this.ClearPreviousCachedNearby();
        }

        /// <summary>
        /// Display currently shown results on the map
        /// </summary>
        public void ShowResultsOnMap()
        {
            // Check which view is currently shown on the map
            if (this.InArMapMode)
            {
                this.AddNearbyArMarkers();
                return;
            }

            // Add results to explore mode map
            this.AddNearbySearchResults();
        }

        /// <summary>
        /// Caches previous nearby values
        /// </summary>
        /// <param name="previousCategory">Previous explore category</param>
        public void CachePreviousNearby(ExploreResult previousCategory)
        {
            this.previousExploreCategory = previousCategory;
            this.PreviousResults = this.BaseResults;

            // Cache ad
            this.previousAd = this.adService == null ? null : this.adService.CurrentAd;
        }

        /// <summary>
        /// Caches previous explore results
        /// </summary>
        public void CachePreviousExploreResults()
        {
            this.previousExploreResults = this.ExploreResults;
        }

        /// <summary>
        /// Clears all previous cached nearby values
        /// </summary>
        public void ClearPreviousCachedNearby()
        {
            this.previousExploreResults = null;
            this.previousExploreCategory = null;
            this.PreviousResults = null;
        }

        /// <summary>
        /// Updates the current header strings
        /// </summary>
        /// <param name="zoom">Current zoom level, defaults to the zoom level of the current map</param>
        /// <param name="headerTitle">Header title</param>
        public void SetHeaderStrings(double zoom = -1, string headerTitle = null)
        {
            // using default values doesn't work here, because default explicitly does NOT count as "changed"
            // but the value could have changed nevertheless
            zoom = (zoom.Equals(-1)) ? MapService.Current.MapControl.ZoomLevel : zoom;

            if (this.FinishedLoading && !this.HasPlacesResults)
            {
                // In map mode the no-results header appears only after a search was actually
                // requested. In AR mode it always appears. The flag is consumed here either way.
                if (!this.InArMapMode && this.searchRequested || this.InArMapMode)
                {
                    this.HeaderState = ExpCompHeaderControl.HeaderState.Error;
                    this.HeaderText = LocalizedResourceStrings.NEARBY_HEADER_NO_RESULTS;
                    this.HeaderSubText = string.Empty;
                    this.searchRequested = false;
                    return;
                }
            }

            // While loading, only the loading state is set. The header text stays as it was until
            // loading finishes.
            if (!this.FinishedLoading)
            {
                this.HeaderState = ExpCompHeaderControl.HeaderState.Loading;
                this.OnPropertyChanged("HeaderState");
                return;
            }

            this.HeaderState = ExpCompHeaderControl.HeaderState.Ready;
            this.searchRequested = false;

            if (string.IsNullOrEmpty(headerTitle) && this.Origin != null)
            {
                headerTitle = this.GetHeaderByZoomLevel(this.Origin.Address, zoom);
            }

            this.HeaderText = StringHelper.ToUpper(headerTitle);

            this.previousNearbyHeaderText = this.previousNearbyHeaderText ?? this.HeaderText;
        }

        /// <summary>
        /// Adds nearby search results to the map
        /// </summary>
        /// <param name="animate">Indicates whether the PinLayer shall be animated or not</param>
        /// <param name="updateHeader">Update the page header or not</param>
        /// <param name="zoomToResults">All search results shall be focused</param>
        public async void AddNearbySearchResults(bool animate = true, bool updateHeader = true, bool zoomToResults = true)
        {
            // Place pins on the map
            if (this.PlacesResults != null)
            {
                // A nearby search might return several places with the same position
                // to ensure, that the temporary markers of those places are properly overlapped
                // we need to store favourite information in places POIs
                UIComponents.Helper.PlacesHelper.UpdateFavoriteInfoToResults(this.PlacesResults);

                await PlacesHelper.ShowSearchResultsOnMap(this.PlacesResults, false, false, false, animate, ActionType.OpenPlacePage);
                PlacesHelper.SearchResultsReceived(string.Empty, this.PlacesResults);

                if (zoomToResults && this.PlacesResults.Length > 0)
                {
                    MapControl map = MapService.Current.MapControl;
                    GeoCoordinate furthestLocation = null;
                    double bestDistance = 0.0;

                    List<GeoCoordinate> menuItemLocations = new List<GeoCoordinate>();

                    // Make sure the default location is always in the between the furhtest locations
                    GeoCoordinate center = map.Center;
                    if (NokiaUriMapper.EntryPoint == Navigation.Mapper.AppEntrypoint.Main)
                    {
                        menuItemLocations.Add(center);
                    }

                    // Cache the configured locations of the places to iterate over them
                    // Find out the bounding box for the locations and the furthest location from the map center
                    foreach (SearchResult placeResult in this.PlacesResults.Where(sr => sr.Location != null && !sr.Location.IsUnknown))
                    {
                        menuItemLocations.Add(placeResult.Location);
                        double distance = MapMathHelper.GetDistanceBetweenGeoCoordinates(placeResult.Location, center);

                        if (furthestLocation == null || distance > bestDistance)
                        {
                            furthestLocation = placeResult.Location;
                            bestDistance = distance;
                        }
                    }

                    if (furthestLocation != null)
                    {
                        // Need to zoom?
                        // Yes: If furthestLocation is not in view bounds or
                        //      If furthestLocation distance from center is less than threshold
                        if (!MapMathHelper.WithinGeoBounds(map.GetViewGeoBounds(), furthestLocation) ||
                            bestDistance / center.GetDistanceTo(map.GetViewGeoBounds().Northeast) < 0.20)
                        {
                            var boundingBox = LocationRectangle.CreateBoundingRectangle(menuItemLocations);

                            if (Helper.IsLocationRectangleValid(boundingBox))
                            {
                                double zoomLevel = MapMathHelper.GetBestFitZoomLevel(boundingBox.Northwest, boundingBox.Southeast, map.RenderSize.Height, map.RenderSize.Width);
                                // The fitted zoom never goes past the LiveSight default map zoom,
                                // so a tight cluster of results does not zoom the map in too far.
                                zoomLevel = Math.Min(MapService.Current.MapControl.LiveSight.Settings.LiveSightMapDefaultZoomLevel, zoomLevel);

                                // Equals(-1) is the value treated as "no usable zoom", and the
                                // view is left unchanged.
                                if (!zoomLevel.Equals(-1))
                                {
                                    map.SetView(MapAnimationKind.Linear, boundingBox.Center, zoomLevel);
                                }
                            }
                        }
                    }
                }
            }

            // This always runs, even when PlacesResults is null, so the places handle is cleared
            // and the loading state is recomputed.
            this.UnbindSearchEvent(CommunicationRequestType.GetPlacesNearby, updateHeader);
        }

        /// <summary>
        /// Updates the <see cref="CanPinCategory" /> property
        /// </summary>
        public void UpdatePinCategoryState()
        {
            this.OnPropertyChanged("CanPinCategory");
        }

        /// <summary>
        /// Updates the <see cref="CanRefresh"/> property
        /// </summary>
        public void UpdateRefreshButtonState()
        {
            this.OnPropertyChanged("CanRefresh");
        }

        /// <summary>
        /// Cleans up this view model
        /// </summary>
        public override void Dispose()
        {
            this.UnbindEvents();

            if (this.noResultsTimeoutTimer != null)
            {
                this.noResultsTimeoutTimer.Dispose();
                this.noResultsTimeoutTimer = null;
            }

            this.CancelArRequests();

            this.PropertyChanged -= this.OnPropertyChanged;
            this.LiveSight.IsVisibleChanged -= this.OnLiveSightIsVisibleChanged;
            PlaceService.Current.ResultReceived -= this.OnPlacesSearchResultReceived;

            this.RemoveAd();

            base.Dispose();
        }

        /// <summary>
        /// Updates the content of the nearby view
        /// </summary>
        public void UpdateContent()
        {
            UIComponents.Helper.PlacesHelper.UpdateFavoriteInfoToResults(this.PlacesResults);
            ILayer pinLayer = AppLayers.PinLayer;

            if (!pinLayer.MapObjects.Any())
            {
                PlacesHelper.ShowSearchResultsOnMap(this.PlacesResults, false, false, true, false, ActionType.OpenPlacePage);
                RestoreAd(this.AdvertisementData, this.MapTeaserState, false);
            }

            if (!InArMapMode && (ExploreResults == null || !ExploreResults.Any()))
            {
                LoadActiveCategories(MapService.Current.MapControl.GetViewGeoBounds());
            }

            this.UpdatePinCategoryState();
            this.CurrentNearbyView = NearbyView.NormalView;
        }

        /// <summary>
        /// Removes the current ad preview
        /// </summary>
        public void RemoveAd()
        {
            if (this.adService == null)
            {
                return;
            }

            this.adService.RemoveAd();
            this.AdListTeaserVisibility = System.Windows.Visibility.Collapsed;
            this.ListTeaserContext.Clear();
        }

        /// <summary>
        /// Restores the ad 
        /// </summary>
        /// <param name="ad">Ad to be shown</param>
        /// <param name="teaserState">Map/list teaser state to be shown</param>
        /// <param name="impressionTrackingToSend">Indicates whether the impression tracker should be send or not</param>
        public async void RestoreAd(TeaserOfferResponse ad, MapTeaserState teaserState, bool impressionTrackingToSend)
        {
            // If an ad is previously set
            if (this.adService != null && ad != null && CommunicationHelper.CheckNetworkAvailability(true) == 0)
            {
                // In AR map mode the ad is only stored for later. The stored flag says whether the
                // impression was already sent, so ApplyPreviousAd sends it at most once.
                if (this.InArMapMode)
                {
                    this.previousAd = ad;
                    this.previousAdImpressionSent = !impressionTrackingToSend;
                }
                else
                {
                    // Restore the ad and when expandable panel is closed always show small teaser
                    await this.adService.ShowAdAsync(ad, (teaserState == MapTeaserState.Hidden && !this.ExpandableComponent.IsOpen) ? MapTeaserState.Opened : teaserState, impressionTrackingToSend);

                    // Restore list teaser as well if it was visible previously
                    await this.ShowListTeaser(ad, this.adService, true);
                    this.UpdateDistances();
                }
            }
        }

        /// <summary>
        /// Cancels all place requests of the current view model
        /// </summary>
        public override void CancelPlacesHandling()
        {
            this.CancelArRequests();
            this.CancelAllRequests();
            base.CancelPlacesHandling();
        }

        /// <summary>
        /// Requests LiveSight places
        /// </summary>
        public override void RequestLiveSightPlaces()
        {
            if (this.InArMapMode)
            {
                // Only with suggestions already loaded are explore and reverse-geocoding requests
                // cancelled too. Otherwise only the AR requests are cancelled, so the explore
                // request still running can still deliver suggestions.
                if (this.ExploreResults != null && this.ExploreResults.Any())
                {
                    this.CancelAllRequests();
                }
                else
                {
                    this.CancelArRequests();
                }

                this.RefreshRevGeo(this.ArLocation);

                if (this.IsExploreCategoryDefaultCategory(this.ExploreCategory))
                {
                    this.BindSearchEvent(CommunicationRequestType.GetExplorePlaces);
                }

                // Mirrors LoadPlacesNearby for AR mode: a request that is not an around request is
                // rebuilt as a discovery request from the category id, or leads straight to no
                // results when there is none.
                if (this.ExploreCategory.SerializedRequest != null && !this.ExploreCategory.SerializedRequest.Contains("around"))
                {
                    if (this.ExploreCategory.Category != null)
                    {
                        this.ExploreCategory = PlaceService.Current.CreateDiscoveryExploreResultFromCategoryId(this.ExploreCategory.Category.Id);
                    }
                    else
                    {
                        this.PlacesResults = null;
                        this.TriggerNoNearbyResults();
                        return;
                    }
                }

                PlaceService.Current.ResultReceived += this.OnAroundMeRequestReceived;

                this.PlacesRequestHandle = Guid.NewGuid();

                //set LiveSight to LoadingView within the returning callback method, since this callback-result will be triggered from a background thread
                this.FinishedLoading = false;

                GeoCoordinate coordinate = this.ArLocation;
                PlaceService.Current.GetAroundMePlaces(this.PlacesRequestHandle, coordinate, GetArBoundingBox(), this.ExploreCategory.SerializedRequest, this.ExploreCategory.Title, AnalyticsService.Current == null ? null : AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetAroundMePlaces, null));
                this.SetHeaderStrings();
            }
            else
            {
                this.LoadNearby(this.GetArBoundingBox());
            }
        }

        internal override void HandleNoResults(object sender = null, EventArgs e = null)
        {
            // With cached results, the earlier screen is restored without animation, zoom or a
            // header update. Without them, listeners are told only outside a running LiveSight.
            if (this.HasPreviousResults)
            {
                // Restore everything as it was before
                this.RestorePreviousResults();

                this.AddNearbySearchResults(false, false, false);
                this.HeaderState = ExpCompHeaderControl.HeaderState.Ready;
                this.CurrentNearbyView = NearbyView.NormalView;
            }
            else if (!this.InArMapMode || !this.IsLiveSightStarted)
            {
                if (this.PlacesResultsReceived != null)
                {
                    this.PlacesResultsReceived(this, null);
                }
            }

            this.FinishedLoading = true;
            this.SetHeaderStrings();

            base.HandleNoResults(sender, e);
        }

        protected override void HandlePlacesLoadingFinished()
        {
            base.HandlePlacesLoadingFinished();
            this.UpdateRefreshButtonState();
        }

        protected override void HandleLiveSightPlacesView(bool refresh = false)
        {
            this.SetDefaultCategoryTitle();
            this.LoadActiveCategories(this.GetArBoundingBox());
            base.HandleLiveSightPlacesView(refresh);
        }

        /// <summary>
        /// Shows the LiveSight-places view, where places around the current position will be displayed in a list and above the camera-view
        /// </summary>
        protected override void HandleLiveSightView()
        {
            base.HandleLiveSightView();
            this.SetHeaderStrings(MapControl.ZoomLevel);
        }

        /// <summary>
        /// Handles the case where nothing needs to be displayed
        /// </summary>
        protected override void HandleNoneView()
        {
            ILocationSource locationSource = MapControl.LocationSource;

            if (locationSource != null)
            {
                if (locationSource.Status == LocationStatus.NoSensors || locationSource.Status == LocationStatus.SensorsforPositionNotAvailable)
                {
                    // Without sensors and with nothing to show, the AR page is left instead of
                    // sitting on an empty view.
                    if (!HasPlacesResults && !HasPreviousResults)
                    {
                        this.HeaderState = ExpCompHeaderControl.HeaderState.Error;
                        this.Dispatcher.EnsureSync(ArPage.GoBack);
                    }
                }
            }

            base.HandleNoneView();
        }

        /// <summary>
        /// Displays the no results view 
        /// </summary>
        protected override void HandleNoResultsView()
        {
            if (!this.HasPreviousResults)
            {
                this.CurrentNearbyView = NearbyView.NoResultsView;
            }
            base.HandleNoResultsView();
        }

        protected override void SetArViewNoneHeader()
        {
            if (PreviousLiveSightView == ArView.CenterPositionView)
            {
                // Returning from the centre-position view puts back the header that was there
                // before the search.
                HeaderText = previousNearbyHeaderText;
            }
            else
            {
                SetHeaderStrings();
            }

            base.SetArViewNoneHeader();
        }

        /// <summary>
        /// Binds all nearby view UI events
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "OnSizeChanged is virtual only due to internal dependencies")]
        protected sealed override void BindEvents()
        {
            base.BindEvents();
            this.RefreshNearbyContent.Executed += this.OnRefreshNearbyCommandExecuted;
        }

        /// <summary>
        /// Unbind all nearby view UI events
        /// </summary>
        protected sealed override void UnbindEvents()
        {
            base.UnbindEvents();
            this.RefreshNearbyContent.Executed -= this.OnRefreshNearbyCommandExecuted;
        }

        /// <summary>
        /// Called when OpenState changes.
        /// </summary>
        /// <param name="newState">New value.</param>
        /// <param name="oldState">Old value.</param>
        protected override void OnOpenStateChanged(OpenState newState, OpenState oldState)
        {
            base.OnOpenStateChanged(newState, oldState);

            if (this.adService == null)
            {
                return;
            }

            if (newState != oldState)
            {
                // While the expandable panel is open, no map teaser appears. Closing it dismisses
                // the teaser.
                this.adService.PreventTeaserShow = newState == OpenState.Open;

                if (newState == OpenState.Closed)
                {
                    this.adService.DismissMapTeaser();
                }
            }

            // The impression for a visible list teaser is sent when the panel closes.
            if (newState == OpenState.Closed && this.AdListTeaserVisibility == System.Windows.Visibility.Visible)
            {
                this.adService.TryToSendImpressionTracking();
            }
        }

        private bool IsExploreCategoryDefaultCategory(ExploreResult category)
        {
            if (category == null || this.DefaultCategory == null)
            {
                return false;
            }

            // Two categories are compared by their category ids when both have one. Otherwise they
            // are compared by title, which assumes category.Title is not null.
            if (category.Category != null && !string.IsNullOrEmpty(category.Category.Id) && this.DefaultCategory.Category != null && !string.IsNullOrEmpty(this.DefaultCategory.Category.Id))
            {
                return category.Category.Id.Equals(this.DefaultCategory.Category.Id);
            }

            return category.Title.Equals(this.DefaultCategory.Title);
        }

        /// <summary>
        /// On some newer environments (OS 8.2), there is no "Popular" category, so filter it out and insert our own version
        /// </summary>
        /// <param name="expResults">Raw explore result given from PlaceService</param>
        /// <returns>Cleaned up explore result array</returns>
        private ExploreResult[] ParseExploreResults(ExploreResult[] expResults)
        {
            List<ExploreResult> parsedResults = new List<ExploreResult>();

            if (expResults != null && expResults.Length > 0)
            {
                // Entries without a title are dropped. A null or empty input returns an empty
                // array, and in that case the default category is not inserted.
                parsedResults.AddRange(expResults.Where(t => !string.IsNullOrEmpty(t.Title)));

                // The default category is always kept at index 0. It is inserted when the first
                // titled entry has a different title, so a list with only untitled entries becomes
                // just the default category.
                if (parsedResults.Count == 0 || parsedResults[DefaultCategoryIndex].Title != this.DefaultCategory.Title)
                {
                    parsedResults.Insert(DefaultCategoryIndex, this.DefaultCategory);
                }
            }

            return parsedResults.ToArray();
        }

        /// <summary>
        /// UI logic: applies previously cached nearby values to this viewmodel instance
        /// </summary>
        private void ApplyPreviousNearby()
        {
            // Nothing is applied unless both a cached category and cached results exist.
            if (this.previousExploreCategory == null || !this.HasPreviousResults)
            {
                return;
            }

            this.HeaderText = this.previousNearbyHeaderText ?? this.HeaderText;
            // ExploreResults is set before ExploreCategory, so the category is applied against the
            // restored list.
            this.ExploreResults = this.previousExploreResults;
            this.ExploreCategory = this.previousExploreCategory;
            this.PlacesResults = this.PreviousResults;
        }

        /// <summary>
        /// UI logic: applies previously cached ad to this viewmodel instance
        /// </summary>
        [SuppressMessage("naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "closed", Justification="No different word found to switch between closed and open advertisement")]
        private async void ApplyPreviousAd()
        {
            if (this.previousAd != null)
            {
                if (this.adService != null)
                {
                    // Restore only small teaser not the ad itself
                    // closed -> this will not call restore the map to its original state, keeping it as AR map
                    await this.adService.ShowAdAsync(this.previousAd, MapTeaserState.Closed, !this.previousAdImpressionSent);

                    // Restore list teaser as well if it was visible previously
                    await this.ShowListTeaser(this.previousAd, this.adService, true);
                }

                // The cached ad is used only once and cleared afterwards, even when there is no ad
                // service.
                this.previousAd = null;
            }
        }

        /// <summary>
        /// Updates the header based on the Reverse-Geocoded [Address]
        /// </summary>
        /// <param name="address">Address to be parsed</param>
        private void UpdateHeaderToRevGeoAddressforAr(Address address)
        {
            // Only an AR header that is still loading is replaced by the address. The text is set
            // on the UI thread because this can be reached from a service callback.
            if (!this.InArMapMode || this.HeaderState != ExpCompHeaderControl.HeaderState.Loading)
            {
                return;
            }

            string newHeaderText = LocalizedResourceStrings.PLACE_UNKNOWN_PLACE;

            if (!Address.IsNullOrEmpty(address))
            {
                newHeaderText = this.GetHeaderByZoomLevel(address, MapService.Current.MapControl.ZoomLevel);
            }

            Deployment.Current.Dispatcher.EnsureSync(() =>
                {
                    this.HeaderText = StringHelper.ToUpper(newHeaderText);
                });
        }

        /// <summary>
        /// Retrieves the header text with respect to the specified zoom level
        /// </summary>
        /// <param name="address">Address attributes holding address itself</param>
        /// <param name="zoom">Zoom level</param>
        /// <returns>Localized header text</returns>
        private string GetHeaderByZoomLevel(Address address, double zoom)
        {
            // The header gets more detailed as the zoom goes up. For example, zoom 16 or more with
            // a street shows the street, 13 to 16 the district, 11 to 13 the city alone, 9 to 11
            // the city with the "around" template, 6 to 9 the country, and 5 to 6 the country with
            // the template. Anything else, including zoom 2 or less, shows the world text.
            if (zoom > 2 && address != null)
            {
                if (zoom >= 16 && !string.IsNullOrEmpty(address.Street))
                {
                    return string.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.NEARBY_HEADER_PLACE_AND_AROUND, address.Street);
                } 
                
                if (zoom >= 13 && !string.IsNullOrEmpty(address.District))
                {
                    return string.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.NEARBY_HEADER_PLACE_AND_AROUND, address.District);
                }
                
                if (zoom >= 9 && !string.IsNullOrEmpty(address.City))
                {
                    if (zoom >= 11)
                    {
                        return address.City;
                    }
                    else
                    {
                        return string.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.NEARBY_HEADER_PLACE_AND_AROUND, address.City);
                    }
                }
                
                if (zoom >= 5 && !string.IsNullOrEmpty(address.CountryName))
                {
                    if (zoom >= 6)
                    {
                        return address.CountryName;
                    }
                    else
                    {
                        return string.Format(CultureInfo.InvariantCulture, LocalizedResourceStrings.NEARBY_HEADER_PLACE_AND_AROUND, address.CountryName);
                    }
                }
            }

            return LocalizedResourceStrings.NEARBY_DISTANCE_STRING_PLACE_WORLD;
        }

        /// <summary>
        /// Cancels AroundMe request
        /// </summary>
        private void CancelAroundMeRequest()
        {
            if (this.PlacesRequestHandle == Guid.Empty)
            {
                return;
            }

            PlaceService.Current.CancelRequest(this.PlacesRequestHandle);
            this.PlacesRequestHandle = Guid.Empty;
        }

        private void SetDefaultCategoryTitle()
        {
            if (this.DefaultCategory == null)
            {
                return;
            }

            // The default category's title depends on the mode and is rewritten every time the
            // mode switches.
            this.DefaultCategory.Title = this.InArMapMode ? LocalizedResourceStrings.CATEGORY_NEARBY : LocalizedResourceStrings.NEARBY_POPULAR_CATEGORY_UPPERCASE;
        }

        /// <summary>
        /// Pins a search category to the shell
        /// </summary>
        /// <param name="exploreResult">Search category to be pinned to the start</param>
        private async Task PinToStart(ExploreResult exploreResult)
        {
            await ShellTileHelper.CreateExploreTile(exploreResult, this.InArMapMode);
        }

        /// <summary>
        /// Initiates the property default category to hold an explore category instance representing the "default nearby mode"
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Default (nearby) category has no ID")]
        private void InitDefaultCategory()
        {
            // "popular" is the default category id. RequestAd turns this id into an empty
            // user-selected category.
            this.DefaultCategory = PlaceService.Current.CreateExploreResultFromCategoryId("popular");
            this.SetDefaultCategoryTitle();
        }

        /// <summary>
        /// Request the places in the currently viewed bounding box
        /// </summary>
        /// <param name="browseExploreCategory">Explore Search explore result container</param>
        /// <param name="bbox">Current view bounding box</param>
        private void LoadPlacesNearby(ExploreResult browseExploreCategory, LocationRectangle bbox)
        {
            // A category whose serialized request is not an explore request is rebuilt from its
            // category id. Without an id, nothing can be searched, so the method goes straight to
            // the no-results path.
            if (this.ExploreCategory.SerializedRequest != null && !this.ExploreCategory.SerializedRequest.Contains("explore"))
            {
                if (this.ExploreCategory.Category != null)
                {
                    browseExploreCategory = PlaceService.Current.CreateExploreResultFromCategoryId(this.ExploreCategory.Category.Id);
                }
                else
                {
                    this.CancelRevGeoRequest();
                    this.PlacesResults = null;
                    this.TriggerNoNearbyResults();
                    return;
                }
            }

            // Loading starts before ExploreCategory changes, so the property notifications raised
            // by that change already see FinishedLoading as false.
            this.FinishedLoading = false;
            this.ExploreCategory = browseExploreCategory;

            // Cancel pending request if any
            this.CancelPlacesRequest();

            // Subscribed before the request is sent, so a reply that arrives quickly is not
            // missed. OnPlacesSearchResultReceived removes it again.
            PlaceService.Current.ResultReceived -= this.OnPlacesSearchResultReceived;
            PlaceService.Current.ResultReceived += this.OnPlacesSearchResultReceived;
            
            // Set a flag that we have requested a nearby search. This will be useful in determining the right header state in the header text
            this.searchRequested = true;

            if (this.IsExploreCategoryDefaultCategory(browseExploreCategory))
            {
                this.BindSearchEvent(CommunicationRequestType.GetExplorePlaces);
            }

            this.PlacesRequestHandle = Guid.NewGuid();

            this.placeRequestService.GetNearbyPlaces(
                this.PlacesRequestHandle,
                MapService.Current.MapControl.LocationSource.Location,
                bbox,
                browseExploreCategory.SerializedRequest,
                browseExploreCategory.Title,
                (AnalyticsService.Current != null) ? AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetPlacesNearby, null) : null);
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e != null && e.PropertyName == "InArMapMode")
            {
                this.CancelArRequests();
            }
        }

        private void OnLiveSightIsVisibleChanged(object sender, LiveSightIsVisibleEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.IsVisible)
            {
                // Store ad and (optionallly) remove it, otherwise it would be shown in LiveSight
                this.previousAd = this.adService.CurrentAd;
                this.RemoveAd();
            }
            else if (this.previousAd != null)
            {
                this.ApplyPreviousAd();
            }
        }

        private void OnPlacesSearchResultReceived(object sender, CommunicationResultArgs e)
        {
            if (e == null || e.RequestType != CommunicationRequestType.GetPlacesNearby || e.Failed)
            {
                return;
            }

            // This handler unsubscribes itself only on a successful nearby reply. Failed or
            // unrelated replies leave it attached, so it keeps waiting for this request.
            PlaceService.Current.ResultReceived -= this.OnPlacesSearchResultReceived;

            SearchResult[] results = e.Result as SearchResult[];

            // The handle reset and the view updates are queued to the UI thread, but
            // PlacesResultsReceived below is raised right away on the calling thread, before those
            // updates have run.
            if (results != null && results.Any())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    this.PlacesRequestHandle = Guid.Empty;

                    // Bug fix scooter_BUG_VALIDATION_NEARBY_WHILE_NO_RESULT - if we setup PlaceResult first time. We need to clear it.
                    if (this.FinishedLoading)
                    {
                        return;
                    }

                    this.previousNearbyHeaderText = null;
                    
                    // Results are available!
                    this.ClearPreviousCachedNearby();
                    this.PlacesResults = results;

                    // Cache values
                    this.CachePreviousNearby(this.ExploreCategory);

                    // Add pins to the map
                    this.ShowResultsOnMap();

                    // Remove ad (if available)
                    this.previousAd = null;
                    // Ads are kept only in map mode and only when at least one result is online.
                    SearchResult onlineSearchResult = results.FirstOrDefault(r => !r.IsOffline);

                    if (onlineSearchResult == null || this.InArMapMode)
                    {
                        this.RemoveAd();
                    }
                    else
                    {
                        this.RequestAd(onlineSearchResult, this.ExploreCategory == null || this.ExploreCategory.Category == null ? null : this.ExploreCategory.Category.Id);
                    }

                    // Update UI
                    this.CurrentNearbyView = NearbyView.NormalView;
                });

                if (this.PlacesResultsReceived != null)
                {
                    PlacesResultsReceived(this, e);
                }
            }
            else
            {
                // No results available, trying again (if valid)
                this.PlacesRequestHandle = Guid.Empty;

                // If zoom level mismatch happens, then reset the zoom level and fetch the details
                if (this.firstNearbyAttempt && !this.InArMapMode)
                {
                    this.firstNearbyAttempt = false;

                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        this.CurrentNearbyView = NearbyView.NormalView;

                        int currentZoom = (int)MapService.Current.MapControl.ZoomLevel;
                        // Retry one step wider: drop two zoom levels, clamped to the map's zoom
                        // range. For example, zoom 15.7 truncates to 15, so the retry uses 13; if
                        // the clamp leaves the zoom unchanged, nothing wider can be tried and the
                        // no-results path runs instead.
                        int newZoom = (int)MapMathHelper.Cut(currentZoom - 2, OneWorld.Map.MinimumZoom, OneWorld.Map.MaximumZoom);

                        // Return if there is no difference in zoom, means we are at Map.MaximumZoom
                        if (newZoom == currentZoom)
                        {
                            this.TriggerNoNearbyResults(e);
                            return;
                        }

                        GeoCoordinate currentCenter = MapService.Current.MapControl.Center;
                        Point mercatorCenter = MapMathHelper.GeoCoordinateToWorldPoint(currentCenter, newZoom);

                        double viewportWidth = MapService.Current.MapControl.ActualWidth;
                        // The box height uses the map height minus HiddenMapMarginBottom, so the
                        // rebuilt bounding box only spans the part of the map that this
                        // calculation treats as visible, not the full control.
                        double currentHiddenMapMarginBottom = MapService.Current.MapControl.ActualHeight - MapService.Current.MapControl.HiddenMapMarginBottom;

                        // The corners are half the viewport away from the centre in world pixels
                        // at the new zoom. For example, a 480 px wide view puts the west edge 240
                        // px left of the centre.
                        Point pointNW = new Point()
                        {
                            X = mercatorCenter.X - (viewportWidth / 2),
                            Y = mercatorCenter.Y + (currentHiddenMapMarginBottom / 2)
                        };

                        Point pointSE = new Point()
                        {
                            X = mercatorCenter.X + (viewportWidth / 2),
                            Y = mercatorCenter.Y - (currentHiddenMapMarginBottom / 2)
                        };

                        GeoCoordinate nw = MapMathHelper.PointToGeoCoordinate(pointNW, newZoom);
                        GeoCoordinate se = MapMathHelper.PointToGeoCoordinate(pointSE, newZoom);
                        LocationRectangle newBbox = LocationRectangle.CreateBoundingRectangle(new GeoCoordinate[] { nw, se });

                        MapControl map = MapService.Current.MapControl;

                        // A retry issued while the map is still animating would be overridden by
                        // that animation, so the zoom-out and the reload wait for the next
                        // ResolveCompleted and the handler removes itself first, so it only runs
                        // once.
                        if (map.IsViewChanging)
                        {
                            EventHandler<MapResolveCompletedEventArgs> handler = null;
                            handler = (s, args) =>
                            {
                                map.ResolveCompleted -= handler;
                                MapService.Current.MapControl.SetView(MapAnimationKind.Linear, MapService.Current.MapControl.Center, newZoom);
                                this.LoadNearby(newBbox);
                            };

                            map.ResolveCompleted += handler;
                        }
                        else
                        {
                            MapService.Current.MapControl.SetView(MapAnimationKind.Linear, MapService.Current.MapControl.Center, newZoom);
                            this.LoadNearby(newBbox);
                        }
                    });
                }
                else
                {
                    this.TriggerNoNearbyResults(e);
                }
            }
        }

        /// <summary>
        /// Requests an ad for the category of the selected search result
        /// </summary>
        /// <param name="result">Selected search result item</param>
        /// <param name="userSelectedCategory">Selected item from Nearby custom explore</param>
        private async void RequestAd(SearchResult result, string userSelectedCategory)
        {
            if (!this.InArMapMode && result != null && result.Categories != null)
            {
                var category = result.Categories.FirstOrDefault();

                if (category != null)
                {
                    if (string.Equals(userSelectedCategory, "popular", StringComparison.InvariantCultureIgnoreCase))
                    {
                        userSelectedCategory = String.Empty;
                    }

                    await this.RequestAd(category.Id, userSelectedCategory);
                }
            }
        }

        /// <summary>
        /// Requests an ad for the selected place category
        /// </summary>
        /// <param name="placeCategoryId">Place category selected in Nearby</param>
        /// <param name="userSelectedCategory">Selected item from Nearby custom explore</param>
        private async Task RequestAd(string placeCategoryId = "", string userSelectedCategory = "")
        {
            try
            {
                AdService adService = this.adService;
                // The ad's bounding box is the viewport minus a 120 px top margin and the bottom
                // controls margin.
                AdContext adContext = new AdContext()
                {
                    Position = MapService.Current.MapControl.LocationSource.Location,
                    BoundingBox = MapService.Current.MapControl.GetViewportWithMargin(new Thickness(0, 120, 0, MapService.Current.MapControl.ControlsMargin.Bottom)),
                    PlaceCategory = placeCategoryId,
                    UserSelectedCategory = userSelectedCategory,
                    SearchType = SearchType.NearbySearch
                };

                await adService.ShowAdAsync(adContext);

                if (this.adService != null && this.adService.CurrentAd != null)
                {
                    bool showTeaser = await this.ShowListTeaser(this.adService.CurrentAd, this.adService, false);

                    if (!showTeaser)
                    {
                        this.AdListTeaserVisibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    this.AdListTeaserVisibility = System.Windows.Visibility.Collapsed;
                }
            }
            catch (Exception ex) //if any exception happens like analytics, mapview or denspond
            {
                this.adService.LogError(AnalyticsService.AdErrorType.Teaser, ex.Message);
            }
        }

        /// <summary>
        /// Indicates that there are no REAL nearby results available
        /// </summary>
        /// <param name="e">Optional event data, containg additional information</param>
        private void TriggerNoNearbyResults(CommunicationResultArgs e = null)
        {
            // Two-stage timer. After TimeOutLength ms the first callback replaces itself with a
            // second one-shot timer, which calls OnTimedOut another TimeOutLength ms later, so the
            // restore happens about 4 s after no results.
            TimerCallback timeoutCallback = (object state) =>
            {
                // Dispose timer at first
                if (this.noResultsTimeoutTimer != null)
                {
                    this.noResultsTimeoutTimer.Dispose();
                    this.noResultsTimeoutTimer = null;
                }

                this.noResultsTimeoutTimer = new Timer(this.OnTimedOut, e, TimeOutLength, 0);
            };

            // A period of -1 makes this first timer fire once. The field is overwritten inside the
            // callback, so only the latest timer stays reachable for Dispose.
            this.noResultsTimeoutTimer = new Timer(timeoutCallback, null, TimeOutLength, -1);

            this.Dispatcher.EnsureSync(() =>
                {
                    // Store previous values
                    if (!this.InArMapMode)
                    {
                        // In map mode the current category and results are cached before
                        // PlacesResults is cleared, so OnTimedOut and HandleNoResults can put them
                        // back.
                        this.CachePreviousNearby(this.ExploreCategory);
                    }

                    this.PlacesResults = null;

                    this.CancelRevGeoRequest();
                    this.AddNearbySearchResults();
                    this.CurrentNearbyView = NearbyView.NoResultsView;
                });
        }

        private void OnTimedOut(object state)
        {
            CommunicationResultArgs e = state as CommunicationResultArgs;

            // Timer callbacks run on a thread-pool thread, so all UI and state work is marshalled
            // through the dispatcher. The timer is only disposed on the branch where previous
            // results exist.
            if (this.HasPreviousResults) // Valid previous search results are available
            {
                this.Dispatcher.EnsureSync(() =>
                    {
                        if (this.InArMapMode)
                        {
                            this.StopLiveSight(true);
                        }
                        else
                        {
                            // Restore everything as it was before
                            this.RestorePreviousResults();

                            // Update the map content
                            this.AddNearbySearchResults(true, false);

                            //This should not call RefreshHeaders as this is wrongly making the distance as 0
                            this.ApplyPreviousAd();
                            this.HeaderState = ExpCompHeaderControl.HeaderState.Ready;
                            this.CurrentNearbyView = NearbyView.NormalView;
                        }

                        // The timer is disposed on the dispatcher after the restore has finished,
                        // so a new TriggerNoNearbyResults can safely create the next one.
                        this.noResultsTimeoutTimer.Dispose();
                        this.noResultsTimeoutTimer = null;
                    });
            }

            if (this.PlacesResultsReceived != null)
            {
                this.PlacesResultsReceived(this, e);
            }
        }

        private void OnRefreshNearbyCommandExecuted(object sender, EventArgs e)
        {
            this.firstNearbyAttempt = true;
            this.CurrentNearbyView = NearbyView.LoadingNewView;
        }

        private void OnAroundMeRequestReceived(object sender, CommunicationResultArgs e)
        {
            if (e.RequestType != CommunicationRequestType.GetAroundMePlaces)
            {
                return;
            }

            // AroundMe results are matched by ticket. Replies to cancelled or superseded requests
            // are ignored and leave the subscription in place.
            if (e.RequestTicket != this.PlacesRequestHandle)
            {
                return;
            }

            this.CommunicationFailure = e.Failed ? new CommunicationFailure(e.FailReason, false) : null;
            this.PlacesRequestHandle = Guid.Empty;

            PlaceService.Current.ResultReceived -= this.OnAroundMeRequestReceived;

            // The handle is cleared and the handler detached before this check, so a reply that
            // arrives after leaving AR map mode still ends the request but changes nothing on
            // screen.
            if (!this.InArMapMode)
            {
                // Discard any results of LiveSight if we are no more in the map mode
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                SearchResult[] results = e.Result as SearchResult[];

                // Empty AR results cache the current category and explore results before
                // PlacesResults is set to null, so the previous state can be restored.
                if (results == null || !results.Any())
                {
                    this.CachePreviousNearby(this.ExploreCategory);
                    this.CachePreviousExploreResults();
                }

                this.PlacesResults = results;

                if (this.HasPlacesResults)
                {
                    // New results, remove ad
                    this.previousAd = null;
                    this.HandlePlacesLoadingFinished();
                    this.CurrentNearbyView = NearbyView.NormalView;
                }
                else
                {
                    this.CurrentLiveSightView = ArView.NoResultsView;
                }

                this.UpdateLoadingStatus();
                this.SetHeaderStrings();
            });
        }

        /// <summary>
        /// Checks the reply of the lookup
        /// If it was successful updates the header. Ignores otherwise
        /// </summary>
        /// <param name="sender">sender of the event</param>
        /// <param name="e">LookupResultEventArgs</param>
        private void OnLookupResultReady(object sender, RevGeoEntityEventArgs e)
        {
            // Only the reply to the latest lookup is used. RefreshRevGeo replaces the handle on
            // every call, so older replies fall through here.
            if (e == null || e.RequestId != this.getReverseLookupHandle)
            {
                return;
            }
            
            Place position = Helper.LocationToPlace(e.RevGeoEntity);

            if (position != null)
            {
                this.Origin = position;
            }

            // Clean the variables after parsing the address
            MapService.Current.RevGeoCoderService.LookupResultReady -= lookupResultReadyListener.OnEvent;
            this.getReverseLookupHandle = Guid.Empty;
            this.UpdateLoadingStatus();
            this.SetHeaderStrings();
            this.UpdateHeaderToRevGeoAddressforAr(e.RevGeoEntity == null ? new Address() : e.RevGeoEntity.Address);
        }

        private void UpdateLoadingStatus()
        {
            // Loading counts as finished only when neither a reverse lookup nor a places request
            // is pending. Every handler clears its handle to Guid.Empty before calling this.
            this.FinishedLoading = this.getReverseLookupHandle == Guid.Empty && this.PlacesRequestHandle == Guid.Empty;
        }

        /// <summary>
        /// Refreshes the revgeo address with the given coordinate
        /// </summary>
        /// <param name="coordinate">The coordinate to look up. Defaults to the map center</param>
        private void RefreshRevGeo(GeoCoordinate coordinate = null)
        {
            RevGeoCoderService revGeoCoderService = MapService.Current.RevGeoCoderService;

            // Only one reverse lookup is tracked at a time. The listener is detached before
            // cancelling and re-attached once, so the shared listener is never subscribed twice.
            if (this.getReverseLookupHandle != Guid.Empty)
            {
                revGeoCoderService.LookupResultReady -= lookupResultReadyListener.OnEvent;
                revGeoCoderService.CancelReverseLookup(this.getReverseLookupHandle);
            }
            
            MapService.Current.RevGeoCoderService.LookupResultReady += lookupResultReadyListener.OnEvent;
            // A null coordinate falls back to the current map centre.
            this.getReverseLookupHandle = revGeoCoderService.GetReverseLookup(coordinate ?? MapService.Current.MapControl.Center);
        }

        private void CancelReverseGeocodingRequest()
        {
            RevGeoCoderService revGeoCoderService = MapService.Current.RevGeoCoderService;
            
            if (this.getReverseLookupHandle == Guid.Empty || revGeoCoderService == null)
            {
                return; 
            }

            revGeoCoderService.CancelReverseLookup(this.getReverseLookupHandle);
            this.getReverseLookupHandle = Guid.Empty;
        }

        /// <summary>
        /// Both branches subscribe the same handler. Every call adds one more subscription, so each
        /// bind needs its own matching UnbindSearchEvent.
        /// </summary>
        private void BindSearchEvent(CommunicationRequestType requestType = CommunicationRequestType.Unknown)
        {
            // Bind depending on what type the search is. This is useful because we re-use the same nearby view model instance for Nearby and Explore screens
            switch (requestType)
            {
                case CommunicationRequestType.GetExplorePlaces:
                    PlaceService.Current.ResultReceived += new CommunicationResultHandler(this.OnPlacesResultReceived);
                    break;

                default:
                    PlaceService.Current.ResultReceived += new CommunicationResultHandler(this.OnPlacesResultReceived);
                    break;
            }
        }

        /// <summary>
        /// Unbinding GetExplorePlaces clears exploreHandle, while any other type clears
        /// PlacesRequestHandle. Either way the loading status is recomputed before the header is
        /// updated.
        /// </summary>
        private void UnbindSearchEvent(CommunicationRequestType requestType, bool updateHeader = true)
        {
            // Unbind depending on what type the search is. This is useful because we re-use the same nearby view model instance for Nearby and Explore screens
            switch (requestType)
            {
                case CommunicationRequestType.GetExplorePlaces:
                    PlaceService.Current.ResultReceived -= new CommunicationResultHandler(this.OnPlacesResultReceived);
                    this.exploreHandle = Guid.Empty;
                    break;

                default:
                    PlaceService.Current.ResultReceived -= new CommunicationResultHandler(this.OnPlacesResultReceived);
                    this.PlacesRequestHandle = Guid.Empty;
                    break;
            }

            // Refresh the loading status
            this.UpdateLoadingStatus();

            // Update header whenever it is triggered by the caller function
            if (updateHeader)
            {
                this.SetHeaderStrings();
            }
        }

        private void OnPlacesResultReceived(object sender, CommunicationResultArgs e)
        {
            // This handler is shared by the nearby and explore bindings, so it only acts on
            // explore-category replies.
            if (e.RequestType != CommunicationRequestType.GetExplorePlaces)
            {
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // This is a workaround to cover a server side problem that is under investigation
                if (!e.Failed)
                {
                    // Explore category results available
                    this.ExploreResults = (ExploreResult[])e.Result;
                    this.CachePreviousExploreResults();

                    // Once fresh suggestions arrive, the current category is swapped for the
                    // matching entry from the new list. Titles are compared without case; if none
                    // matches, the current category stays.
                    if (this.ExploreResults != null && !string.IsNullOrEmpty(this.ExploreCategory.Title))
                    {
                        this.ExploreCategory = this.ExploreResults.FirstOrDefault(
                            result => !string.IsNullOrEmpty(result.Title) && result.Title.ToLower() == this.ExploreCategory.Title.ToLower())
                            ?? this.ExploreCategory;
                    }

                    this.UpdatePinCategoryState();
                    // On success the header is not refreshed here, because the places request is
                    // still in charge of the header. On failure UnbindSearchEvent refreshes it.
                    this.UnbindSearchEvent(e.RequestType, false);
                }
                else
                {
                    this.UnbindSearchEvent(e.RequestType);
                }
            });
        }
    }
}
