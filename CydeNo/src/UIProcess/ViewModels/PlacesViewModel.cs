/*
 * View model behind a place details page. Assigning Message builds a Place from the navigation
 * message and loads its details along one of four paths: venue data, ad teaser details, reverse
 * geocoding of a bare location, or a place query. Images, reviews, editorials and recommended or
 * nearby places are then filled from PlaceService and reverse-geocoder events. Requests in flight
 * are tracked by Guid handles, where Guid.Empty means none, and each response is matched against
 * its handle so that results for other requests are ignored. Loading completes only when
 * MinimapLoaded, PlaceResultsReceived and a Place are all present; a two-second progress timer and
 * a request timeout timer drive the indicator and the Loaded event.
 */
using Microsoft.Phone.Shell;
using CydeNo.Annotations;
using CydeNo.i18n;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.Provider;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Dto.Ads;
using CydeNo.Services.Dto.Places;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Requests.Queries;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.Venue.Helpers;
using CydeNo.UIProcess.Commands;
using CydeNo.UIProcess.Events;
using CydeNo.UIProcess.Validators;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Maps.Controls;
using CydeNo.Extensions;
using CydeNo.OneWorld.Venue.Controls;
using CydeNo.OneWorld.Venue.Dto;
using CydeNo.OneWorld.Venue.Service;
using CydeNo.OneWorld.Venue.ViewModels;
using CydeNo.Rendering;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Requests.Queries;
using CydeNo.UIComponents.Ads;
using CydeNo.UIComponents.Helper;
using CydeNo.Extensions;

namespace CydeNo.UIProcess.ViewModels
{
    internal class PlacesViewModel : DependencyViewModelBase, IDisposable
    {
        /// <summary>
        /// Property names raised through OnPropertyChanged whenever the pin, favorite or share
        /// buttons may change state; the getters compute the values, so only the notification is
        /// needed.
        /// </summary>
        private const string IsFavoriteButtonEnabledProperty = "IsFavoriteButtonEnabled";
        private const string IsPinButtonEnabledProperty = "IsPinButtonEnabled";
        private const string IsShareButtonEnabledProperty = "IsShareButtonEnabled";
        /// <summary>
        /// Pagination for one content type stops once this many requests in a row have failed;
        /// CanGetMore requires the count to be below 10, and a successful page resets it to 0.
        /// </summary>
        private const int MaxPaginationFailAttempts = 10;

        /// <summary>
        /// Indicator shown while the page loads; StartProgressTimer and UpdateProgress always
        /// switch its IsVisible and IsIndeterminate together.
        /// </summary>
        private readonly ProgressIndicator pageLoadProgress = new ProgressIndicator();

        /// <summary>
        /// Replaced on each Message assignment; when it ticks, it marks the minimap as loaded so
        /// that loading does not wait on the minimap forever.
        /// </summary>
        private DispatcherTimer timeoutTimer;

        private bool isPinButtonVisible = true;
        private bool isShareButtonVisible = true;
        private bool isFavoriteButtonVisible = true;
        private bool isFavoriteButtonEnabled = true;
        /// <summary>
        /// Message last assigned; many getters read it, and null means the page has no navigation
        /// message.
        /// </summary>
        private PlaceDetailsNavigationMessage navigationMessage;
        /// <summary>
        /// Result title captured when the message overrides the title; PlacePageTitle falls back to
        /// it when the place has no favorite title.
        /// </summary>
        private string customTitle;
        /// <summary>
        /// The ad section starts hidden and is shown only once ad details with a campaign and
        /// actions arrive.
        /// </summary>
        private Visibility isAdVisible = Visibility.Collapsed;

        #region CTor, ccTor

        public PlacesViewModel()
        {
            // Place starts as an empty instance, so getters that read place fields do not meet
            // null before a message is set.
            InitializeObservableCollections();
            InitializeCommands();
            Place = new Place();
            // Clears the backing flag, so the favorite button stays disabled until something sets
            // this property to true again, whatever the state of the place.
            IsFavoriteButtonEnabled = false;
        }

        ~PlacesViewModel()
        {
        }

        #endregion CTor, ccTor

        #region Events

        /// <summary>
        /// Raised from UpdateProgress each time the loaded conditions are met, which can happen
        /// more than once because later calls find the same conditions true.
        /// </summary>
        public event EventHandler Loaded;
        /// <summary>
        /// Raised after recommended or nearby places have replaced PlacesRecommended, with the
        /// place Id as sender and inside the event arguments.
        /// </summary>
        public event RecommendationsHandler RecommendationsLoaded;
        /// <summary>
        /// Raised with null sender and arguments after place details or a reverse-geocode result
        /// have been applied; UnbindEvents drops all subscribers.
        /// </summary>
        public event CommunicationResultHandler DataFetched;

        #endregion Events

        #region Properties
        /// <summary>
        /// The ad text and image properties are filled from the campaign and teaser of the ad
        /// details response, inside the Message setter.
        /// </summary>
        public string AdMainText
        {
            get { return adMainText; }
            set
            {
                adMainText = value;
                OnCurrentPropertyChanged("AdMainText");
            }
        }

        public string AdCampaignTitle
        {
            get { return adCampaignTitle; }
            set
            {
                adCampaignTitle = value;
                OnCurrentPropertyChanged("AdCampaignTitle");
            }
        }

        public string AdTermsText
        {
            get { return adTermsText; }
            set
            {
                adTermsText = value;
                OnCurrentPropertyChanged("AdTermsText");
            }
        }

        public string AdRedeemText
        {
            get { return adRedeemText; }
            set
            {
                adRedeemText = value;
                OnCurrentPropertyChanged("AdRedeemText");
            }
        }

        public string AdImageUri
        {
            get { return adImageUri; }
            set
            {
                adImageUri = value;
                OnCurrentPropertyChanged("AdImageUri");
            }
        }

        /// <summary>
        /// True only when the message result is an AdPlace that carries a non-empty details URI; an
        /// AdPlace without one is handled as an ordinary place.
        /// </summary>
        public bool IsAdContent
        {
            get
            {
                if (navigationMessage == null) return false;
                if (!(navigationMessage.Result is AdPlace)) return false;
                var adPlace = navigationMessage.Result as AdPlace;
                return !string.IsNullOrEmpty(adPlace.AdDetailsUri);
            }
        }

        public Visibility IsAdVisible
        {
            get { return isAdVisible; }
            set
            {
                isAdVisible = value;
                OnCurrentPropertyChanged("IsAdVisible");
            }
        }

        /// <summary>
        /// Command bound to the ad's first teaser action; it is set only when the ad details
        /// include a campaign and at least one action.
        /// </summary>
        public ICommand AdTeaserActionCommand
        {
            get { return adTeaserActionCommand; }
            set
            {
                adTeaserActionCommand = value;
                OnCurrentPropertyChanged("AdTeaserActionCommand");
            }
        }

        /// <summary>
        /// Assigning a message restarts the whole load: it rebuilds Place, subscribes to the
        /// services, picks one load path and restarts the timeout timer. Assigning null yields an
        /// empty Place, no nearby data and no map marker.
        /// </summary>
        public PlaceDetailsNavigationMessage Message
        {
            get { return navigationMessage; }
            set
            {
                navigationMessage = value;
                // Started before any request so the indicator can appear after two seconds; it
                // does nothing when no network is available or a timer already exists.
                StartProgressTimer();
                NearbyPageResultKey = value == null ? null : value.NearbyKey;
                NearbyTitle = value == null ? null : value.NearbyTitle;
                NearbyPlaceResults = value == null ? null : value.NearbyPlaces;
                // A marker is shown unless the message says otherwise: HasMarker null or true
                // gives true, false gives false, and a null message gives false.
                HasMapMarker = value != null && (!value.HasMarker.HasValue || value.HasMarker.Value);
                customTitle = value != null && value.IsTitleOverriden ? value.Result.Title : null;

                if (value != null)
                {
                    // An ad place with a details URI is kept as the same object so its ad fields
                    // survive; other results are copied into a fresh Place.
                    if (IsAdContent && value.Result is AdPlace)
                    {
                        Place = (AdPlace)value.Result;
                    }
                    else
                    {
                        Place = new Place().CopySearchResultInfo(value.Result);
                    }
                }
                else
                {
                    Place = new Place();
                }
                // The lookup uses the backing field, which the Place setter has just updated, so
                // it reads the place built above.
                Place.Collections = ScbeService.Current.GetAllCollectionsForFavorite(place);
                // The phone and website commands are rebuilt because they are constructed with the
                // Place instance they act on.
                VisitWebsite = new NavigateWebsiteCommand(Place);
                CallPhone = new CallPhoneCommand(Place);

                if (value != null)
                {
                    Place.HasOverridenTitle = value.IsTitleOverriden;
                }

                // Subscribes the PlaceService, reverse-geocoder and location-source handlers that
                // receive the results of the requests started below.
                BindEvents();

                // The ad section is hidden until ad details arrive that contain a campaign with
                // actions.
                this.IsAdVisible = Visibility.Collapsed;

                var adPlace = navigationMessage == null ? null : navigationMessage.Result as AdPlace;
                // Exactly one load path runs: venue data first, then an ad with a details URI,
                // then a bare location with no id, serialized request or href, and otherwise a
                // place query.
                if (Place.VenueData != null)
                {
                    SetVenueData();
                }
                else if (adPlace != null && !string.IsNullOrEmpty(adPlace.AdDetailsUri))
                {
                    // Ad details are fetched through Dispatcher.BeginInvoke, so the rest of the
                    // setter, including the timeout timer setup, runs before the fetch completes.
                    Dispatcher.BeginInvoke(async () =>
                    {
                        var adPlaceDetails = new AdService(MapService.Current.MapControl.MapTeaser, MapService.Current.MapControl);
                        try
                        {
                            TeaserDetailResponse tdr;

                            // Details already stored on the message are reused only when they
                            // belong to the same ad place id, which avoids a second network
                            // request.
                            if (navigationMessage.TeaserDetails != null && navigationMessage.TeaserDetails.Place != null && !String.IsNullOrEmpty(navigationMessage.TeaserDetails.Place.Id) && navigationMessage.TeaserDetails.Place.Id == adPlace.Id)
                            {
                                tdr = navigationMessage.TeaserDetails;
                            }
                            else
                            {
                                tdr = await adPlaceDetails.GetDetailsAsync(adPlace.AdDetailsUri);
                            }

                            // The detailed entity stands in for the ad place but keeps the
                            // info-bubble data of the original.
                            var detailedAdPlace = tdr.Place.GetAsEntity();
                            detailedAdPlace.InfoBubbleData = adPlace.InfoBubbleData;

                            // The teaser UI is filled only when there is a campaign and at least
                            // one action; only the first action supplies both the label and the
                            // command.
                            if (tdr.Campaign != null && tdr.Teaser.Actions.Any())
                            {
                                System.Action teaserAction = null;
                                {
                                    this.AdImageUri = tdr.Campaign.Image;
                                    this.AdMainText = tdr.Campaign.DetailText;
                                    if (tdr.Campaign.Terms != null)
                                        this.AdTermsText = tdr.Campaign.Terms.RedeemText;

                                    // The attribution falls back to the localized "from the owner"
                                    // caption when the teaser has no provider or its attribution
                                    // is empty.
                                    if (tdr.Teaser.Provider == null || string.IsNullOrEmpty(tdr.Teaser.Provider.Attribution))
                                        this.AdCampaignTitle = CydeNo.i18n.AppResources.PLACE_PIVOT_ABOUT_FROMTHEOWNER;
                                    else
                                        this.AdCampaignTitle = tdr.Teaser.Provider.Attribution;

                                    this.AdRedeemText = tdr.Teaser.Actions.First().Label;
                                    var action = AdAction.Create(tdr.Teaser.Actions.First(), tdr.Teaser.Header.BusinessName);
                                    AdTeaserActionCommand = new GenericCommand(() => action.Execute(AdActionPlacement.PageTeaser));
                                    // For a directions action, GoDirections is replaced by a
                                    // command that runs the same ad action, so the directions
                                    // button goes through the ad action instead of the normal
                                    // directions command.
                                    if (action is GetDirectionsAdAction)
                                    {
                                        this.GoDirections = new GenericCommand(teaserAction ?? (teaserAction = () => action.Execute(AdActionPlacement.PageTeaser)));
                                    }
                                }
                                IsAdVisible = Visibility.Visible;
                            }

                            // Stored on the message so that a later assignment of the same message
                            // can skip the network fetch.
                            navigationMessage.TeaserDetails = tdr;

                            // Completion reuses the query-completed handler, so ad details take
                            // the same path as a place query result with status OK.
                            OnPlaceQueryCompleted(this, new QueryCompletedEventArgs(detailedAdPlace, HttpStatusCode.OK, false, CommunicationFailReason.None));
                        }
                        catch (Exception)
                        {
                            // On any failure, the cached details are dropped, the error is logged
                            // with the details URI, a failed ads navigation message is published,
                            // an error box is shown and the app navigates back.
                            navigationMessage.TeaserDetails = null;
                            var adPlace1 = this.navigationMessage.Result as AdPlace;
                            if (adPlace1 != null)
                            {
                                adPlaceDetails.LogError(AnalyticsService.AdErrorType.Details, adPlace1.AdDetailsUri);

                                NavigationMessage.Current = new AdsNavigationMessage
                                {
                                    IsFailed = true,
                                    AdDetailsUri = this.navigationMessage == null ? null : adPlace1.AdDetailsUri
                                };
                            }
                            MessageBox.Show(LocalizedResourceStrings.COMMUNICATION_GENERAL_ERROR_MESSAGE,
                                LocalizedResourceStrings.COMMUNICATION_GENERAL_ERROR_CAPTION,
                                MessageBoxButton.OK);
                            Application.Current.GoBack();
                        }
                    });
                }
                else if (String.IsNullOrEmpty(Place.Id) &&
                    String.IsNullOrEmpty(Place.SerializedRequest) &&
                    String.IsNullOrEmpty(Place.Href) &&
                    Place.Location != null)
                {
                    // With no identifier of any kind, the place is resolved by reverse geocoding
                    // its location; OnLookupResultReady handles the answer.
                    StartReverseGeocoding(Place.Location);
                }
                else
                {
                    // New handle for the details request; OnPlaceServiceResultReceived matches
                    // GetExtendedPlaceInformation results against it.
                    placeDetailsHandle = Guid.NewGuid();
                    // The query source is chosen by priority: serialized request first, then id,
                    // then href; with none of them, no query starts.
                    if (!String.IsNullOrEmpty(Place.SerializedRequest))
                    {
                        placeQuery = PlaceQuery.CreateBySerializedRequest(Place.SerializedRequest);
                    }
                    else if (!String.IsNullOrEmpty(Place.Id))
                    {
                        placeQuery = PlaceQuery.CreateById(Place.Id);
                    }
                    else if (!String.IsNullOrEmpty(Place.Href))
                    {
                        // Href must be an absolute URI, because the Uri constructor throws for
                        // anything else with UriKind.Absolute.
                        placeQuery = PlaceQuery.CreateByHref(new Uri(Place.Href, UriKind.Absolute));
                    }
                    else
                    {
                        placeQuery = null;
                    }
                    if (placeQuery != null)
                    {
                        placeQuery.QueryCompleted += OnPlaceQueryCompleted;
                        // Analytics content is passed only when an analytics service exists;
                        // otherwise the query starts with null.
                        placeQuery.StartAsync(AnalyticsService.Current == null ? null : AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetExtendedPlaceInformation, Place));

                    }
                }

                // A timer left from an earlier message is stopped before it is replaced, so its
                // tick cannot fire during the new load.
                if (timeoutTimer != null && timeoutTimer.IsEnabled)
                {
                    timeoutTimer.Stop();
                }
                timeoutTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(Application.Current.Resources.GetResource("CommunicationRequestDefaultTimeout", 30))
                };
                timeoutTimer.Tick += (s, o) =>
                {
                    // When the timeout elapses, the minimap is treated as loaded; UpdateProgress
                    // then finishes loading only if place results have also arrived.
                    MinimapLoaded = true;
                    UpdateProgress();

                    if (timeoutTimer.IsEnabled)
                    {
                        timeoutTimer.Stop();
                    }
                };
                timeoutTimer.Start();
            }
        }

        /// <summary>
        /// Fixed values: the map is never dimmed, and account services always report enabled, so
        /// the AreAccountServicesEnabled checks below always pass.
        /// </summary>
        public bool MapDimmed
        {
            get { return false; }
        }

        public bool AreAccountServicesEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Review upload is offered only for a place with an id and a review-create href, and only
        /// when the account region is supported.
        /// </summary>
        public Visibility UploadingReviewVisibility
        {
            get
            {
                var hasReviewHref = place.Reviews != null
                                    && place.Reviews.Create != null
                                    && !String.IsNullOrEmpty(place.Reviews.Create.Href);
                var isRestricted = HERE.Account.Phone.AccountManager.AccountService.IsUnsupportedRegion;
                if ((!AreAccountServicesEnabled || String.IsNullOrEmpty(place.Id)) || !hasReviewHref || isRestricted)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Same rule as for reviews, but using the images create href.
        /// </summary>
        public Visibility UploadingPhotoVisibility
        {
            get
            {
                var hasImagesHref = place.Images != null
                                    && place.Images.Create != null
                                    && !String.IsNullOrEmpty(place.Images.Create.Href);
                var isRestricted = HERE.Account.Phone.AccountManager.AccountService.IsUnsupportedRegion;
                if ((!AreAccountServicesEnabled || String.IsNullOrEmpty(place.Id)) || !hasImagesHref || isRestricted)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Copied from the navigation message on each assignment; NearbyKey, in contrast, is
        /// computed from the box built for nearby requests.
        /// </summary>
        public string NearbyPageResultKey { get; set; }

        public SearchResult[] NearbyPlaceResults { get; set; }

        public string NearbyKey { get; private set; }

        public string NearbyTitle { get; set; }

        public LocationRectangle ViewBounds { get; private set; }

        /// <summary>
        /// An overridden title prefers the favorite title and falls back to the captured message
        /// title. Otherwise the place title is used; when it is empty and an address exists, the
        /// first line of the formatted address is used with newlines replaced by spaces. A null
        /// Place gives an empty string.
        /// </summary>
        public string PlacePageTitle
        {
            get
            {
                if (IsTitleOverriden)
                {
                    if (place == null || string.IsNullOrEmpty(place.FavoriteTitle))
                    {
                        return customTitle;
                    }
                    return place.FavoriteTitle;
                }

                String result;
                if (Place == null)
                {
                    result = String.Empty;
                }
                else if (String.IsNullOrEmpty(Place.PlaceTitle)
                    && Place.Address != null)
                {
                    result = AddressHelper.CleanupFormattedAddress(OneWorld.Address.GetFormattedAddress(Place.Address, "PlacesHeaderAddress")[0]).Replace('\n', ' ');
                }
                else
                {
                    result = Place.PlaceTitle;
                }
                return result;
            }
        }

        public SearchResult DirectionsOrigin
        {
            get
            {
                // Without a message, directions start from the current-position result.
                return navigationMessage != null ? navigationMessage.DirectionsOrigin : MapsLocationWatcher.GetMyPositionResult();
            }
        }

        public SearchResult DirectionsDestination
        {
            get
            {
                return navigationMessage != null ? navigationMessage.DirectionsDestination : null;
            }
        }

        /// <summary>
        /// Uses the "my position" label unless the map's location source has an invalid status or
        /// an invalid location, in which case the "another location" label is passed to PlaceName.
        /// </summary>
        public string DirectionsOriginPlaceName
        {
            get
            {
                SearchResult directionsOrigin = DirectionsOrigin;
                ILocationSource locationSource = MapService.Current.MapControl.LocationSource;
                String anotherPosition = LocalizedResourceStrings.DIRECTIONS_MYPOSITION;
                if (locationSource != null && (locationSource.Status == LocationStatus.InValid || LocationHelper.IsLocationInvalid(locationSource.Location)))
                {
                    anotherPosition = LocalizedResourceStrings.DIRECTIONS_ANOTHER_LOCATION;
                }
                return String.Format(LocalizedResourceStrings.PLACE_PIVOT_ABOUT_DIRECTIONS_FROM_THIS_ORIGIN_TEMPLATE,
                             PlacesHelper.PlaceName(directionsOrigin, anotherPosition));
            }
        }

        public string DirectionsDestinationPlaceName
        {
            get
            {
                return LocalizedResourceStrings.PLACE_PIVOT_ABOUT_DIRECTIONS_FROM_THIS_ADDRESS;
            }
        }

        /// <summary>
        /// Indicates whether or not the app bar should be visible.
        /// </summary>
        public bool IsAppBarVisible
        {
            // Hidden only for ad content that has no PlaceId yet; PlaceId is set when extended
            // details are applied.
            get
            {
                return !IsAdContent || !String.IsNullOrEmpty(PlaceId);
            }
        }

        public bool IsPinButtonVisible
        {
            get
            {
                return this.isPinButtonVisible;
            }

            set
            {
                this.isPinButtonVisible = value;
                OnPropertyChanged("IsPinButtonVisible");
            }
        }

        /// <summary>
        /// Enabled only after loading finishes with a valid place that is not already pinned.
        /// </summary>
        public bool IsPinButtonEnabled
        {
            get
            {
                return IsNotPinned && HasValidPlace;
            }
        }

        public bool IsShareButtonVisible
        {
            get { return isShareButtonVisible; }
            set { isShareButtonVisible = value; OnPropertyChanged("IsShareButtonVisible"); }
        }

        /// <summary>
        /// Disabled until loading finishes with a valid place; the two ChinaConfiguration flags
        /// then decide. With both flags on the result is true, and with both off it stays false.
        /// </summary>
        public bool IsShareButtonEnabled
        {
            get
            {
                if (!IsLoaded || !HasValidPlace)
                {
                    return false;
                }
                // Default behavior for International is to allow sending everything
                bool result = ChinaConfiguration.IsSharePlaceAllowed && ChinaConfiguration.IsShareLocationAllowed;
                // Back to default: Only place ids are allowed to be sent in place of geo coordinates. No place id, no share
                if (ChinaConfiguration.IsSharePlaceAllowed && !ChinaConfiguration.IsShareLocationAllowed)
                {
                    // With place sharing only, the share link must exist and must carry no geo
                    // coordinates.
                    result = Place != null && !String.IsNullOrEmpty(Place.ShareLink) && !PlacesHelper.LinkContainsGeoCoordinates(Place.ShareLink);
                }
                else if (!ChinaConfiguration.IsSharePlaceAllowed && ChinaConfiguration.IsShareLocationAllowed)
                {
                    // With location sharing only, the share link must not carry a place id.
                    result = Place != null && !PlacesHelper.LinkContainsPlaceId(Place.ShareLink);
                }
                return result;
            }
        }

        /// <summary>
        /// Visibility also requires account services, which are always enabled here.
        /// </summary>
        public bool IsFavoriteButtonVisible
        {
            get
            {
                return this.isFavoriteButtonVisible && this.AreAccountServicesEnabled;
            }

            set
            {
                this.isFavoriteButtonVisible = value;
                OnPropertyChanged("IsFavoriteButtonVisible");
            }
        }

        /// <summary>
        /// Venues cannot become favorites; the button also needs a valid place and the backing flag
        /// to be true.
        /// </summary>
        public bool IsFavoriteButtonEnabled
        {
            get
            {
                return this.isFavoriteButtonEnabled && !Place.IsVenue && HasValidPlace;
            }

            set
            {
                this.isFavoriteButtonEnabled = value;
                OnPropertyChanged(IsFavoriteButtonEnabledProperty);
            }
        }

        /// <summary>
        /// Set only by UpdateProgress: true once the minimap, place results and Place are all
        /// present, and false on every other call.
        /// </summary>
        public bool IsLoaded { get; private set; }

        public ObservableCollection<SearchResult> PlacesRecommended
        {
            get { return placesRecommended; }
            set { placesRecommended = value; OnPropertyChanged("PlacesRecommended"); }
        }

        public ProgressIndicator PageLoadProgress
        {
            get { return pageLoadProgress; }
        }

        /// <summary>
        /// Assigning the same reference does nothing. The old place's handler is removed before the
        /// switch, and the handler is removed before being added to the new place, so a place is
        /// never subscribed twice. The notifications refresh the getters that read the place.
        /// </summary>
        public Place Place
        {
            get { return place; }
            set
            {
                if (this.place == value)
                {
                    return;
                }
                if (this.place != null)
                {
                    this.place.PropertyChanged -= this.OnPlacePropertyChanged;
                }
                this.place = value;
                OnPropertyChanged("Place");
                OnPropertyChanged(IsPinButtonEnabledProperty);
                OnPropertyChanged(IsFavoriteButtonEnabledProperty);
                OnPropertyChanged(IsShareButtonEnabledProperty);
                OnPropertyChanged("PlacePageTitle");
                OnPropertyChanged("IsPanAndScanPlace");
                OnPropertyChanged("IsFavoriteButtonVisible");
                OnPropertyChanged("Collections");
                if (this.place != null)
                {
                    this.place.PropertyChanged -= this.OnPlacePropertyChanged;
                    this.place.PropertyChanged += this.OnPlacePropertyChanged;
                }
            }
        }

        /// <summary>
        /// True when forced through the setter, or when the map is in pan-and-scan info-bubble mode
        /// and the Place is an info-bubble result. The setter notifies only the two address
        /// variants that depend on this value.
        /// </summary>
        public bool IsPanAndScanPlace
        {
            get
            {
                return forcePanAndScanPlace || (MapService.Current.MapControl.InfoBubbleMode == InfoBubbleMode.PanAndScan && PlacesHelper.IsInfoBubbleResult(this.Place));
            }
            set
            {
                forcePanAndScanPlace = value;
                OnPropertyChanged("IsPanAndScanAddress");
                OnPropertyChanged("IsPanAndScanFavoriteAddress");
            }
        }

        /// <summary>
        /// The two pan-and-scan address variants split on IsFavorite, so at most one of them is
        /// true for a place with a non-empty address.
        /// </summary>
        public bool IsPanAndScanAddress
        {
            get
            {
                return this.IsPanAndScanPlace
                       && this.Place != null
                       && !OneWorld.Address.IsNullOrEmpty(this.Place.Address)
                       && !this.Place.IsFavorite;
            }
        }

        public bool IsPanAndScanFavoriteAddress
        {
            get
            {
                return this.IsPanAndScanPlace
                       && this.Place != null
                       && !OneWorld.Address.IsNullOrEmpty(this.Place.Address)
                       && this.Place.IsFavorite;
            }
        }

        public EditorialContent TeaserContent
        {
            get { return teaser; }
            protected set { teaser = value; OnPropertyChanged("TeaserContent"); }
        }

        /// <summary>
        /// A supplier with a small icon gets a leading newline before its title in the template;
        /// without a supplier title, the string is empty.
        /// </summary>
        public string TeaserSeeMoreString
        {
            get
            {
                if (TeaserContent != null
                    && TeaserContent.Supplier != null
                    && !String.IsNullOrEmpty(TeaserContent.Supplier.Title))
                {
                    string smallIconPad = String.IsNullOrEmpty(TeaserContent.Supplier.SmallIcon) ? String.Empty : "\n";
                    string supplier = smallIconPad + TeaserContent.Supplier.Title;
                    return Helper.Template(LocalizedResourceStrings.PLACE_PIVOT_ABOUT_SEEMORE, supplier);
                }
                return string.Empty;
            }
        }

        public bool TeaserByOwner { get; private set; }

        /// <summary>
        /// Set once details, a reverse-geocode answer or a fallback have been handled;
        /// UpdateProgress needs it to finish loading.
        /// </summary>
        public bool PlaceResultsReceived
        {
            get { return placeResultsReceived; }
            protected set { placeResultsReceived = value; OnPropertyChanged("PlaceResultsReceived"); }
        }

        public int SelectedPage
        {
            get { return selectedPage; }
            set { selectedPage = value; OnPropertyChanged("SelectedPage"); }
        }

        public ObservableCollection<ImageContent> Images { get; private set; }

        public ObservableCollection<ReviewContent> Reviews { get; private set; }

        public ObservableCollection<EditorialContent> Editorials { get; set; }

        /// <summary>
        /// Null for places that are not favorites. A favorite with no collections gets an empty
        /// list while favorites are still unfetched, and the unsorted collection once they are
        /// fetched.
        /// </summary>
        public IList<Collection> Collections
        {
            get
            {
                if (place == null || !place.IsFavorite)
                {
                    return null;
                }
                var col = place.Collections;
                if (col == null || !col.Any())
                {
                    if (!ScbeService.Current.FavoritesFetched)
                    {
                        return new List<Collection>();
                    }
                    return new List<Collection>() { ScbeService.UnsortedCollection };
                }
                return col;
            }
        }

        /// <summary>
        /// True while a pagination request for this content type is in flight. It is set from the
        /// return value of GetMorePlaceDetails and cleared when the response or failure arrives, or
        /// by UnbindEvents.
        /// </summary>
        public bool FetchingImages
        {
            get
            {
                return fetchingImages;
            }
            set
            {
                fetchingImages = value;
                OnPropertyChanged("FetchingImages");
            }
        }

        public bool FetchingReviews
        {
            get
            {
                return fetchingReviews;
            }
            set
            {
                fetchingReviews = value;
                OnPropertyChanged("FetchingReviews");
            }
        }

        public bool FetchingEditorials
        {
            get
            {
                return fetchingEditorials;
            }
            set
            {
                fetchingEditorials = value;
                OnPropertyChanged("FetchingEditorials");
            }
        }
        #endregion Properties

        #region Commands

        public ICommand CallPhone
        {
            get { return callPhoneCommand; }
            set { callPhoneCommand = value; OnCurrentPropertyChanged("CallPhone"); }
        }

        /// <summary>
        /// The command objects read below are created anew on each read, bound to the current Place
        /// or to this view model.
        /// </summary>
        public ICommand SendEmail
        {
            get { return new ComposeEmailCommand(Place); }
        }

        public ICommand VisitWebsite
        {
            get { return visitWebsiteCommand; }
            set { visitWebsiteCommand = value; OnCurrentPropertyChanged("VisitWebsite"); }
        }

        /// <summary>
        /// Starts directions from the current position by default; the Message setter can swap it
        /// for an ad action.
        /// </summary>
        public ICommand GoDirections
        {
            get { return directionsCommand; }
            set { directionsCommand = value; OnPropertyChanged("GoDirections"); }
        }

        public ICommand GoDirectionsFromHere
        {
            get { return directionsFromHereCommand; }
            set { directionsFromHereCommand = value; OnPropertyChanged("GoDirectionsFromHere"); }
        }

        public ICommand GoDirectionsToHere
        {
            get { return directionsToHereCommand; }
            set { directionsToHereCommand = value; OnPropertyChanged("GoDirectionsToHere"); }
        }

        public ICommand ViewTeaser
        {
            get { return new ViewFullTeaser(this); }
        }

        public ICommand ViewAllImages
        {
            get { return new ViewFullScreenImageReviews(this); }
        }

        public ICommand ViewImage
        {
            get { return new ViewFullScreenImage(this); }
        }

        public ICommand MapCommand
        {
            get { return mapCommand; }
            set { mapCommand = value; OnPropertyChanged("MapCommand"); }
        }

        public ICommand NavigateToPlace
        {
            get { return new NavigateToPlaceCommand(AnalyticsService.ActionContext.list, this, true, true); }
        }

        public ICommand PinToStartCommand
        {
            get { return pinToStartCommand; }
            set { pinToStartCommand = value; OnPropertyChanged("PinToStartCommand"); }
        }

        public ICommand AddPhotoOrReview
        {
            get { return new AddPhotoOrReviewCommand(this); }
        }

        public ICommand SharePlaceCommand
        {
            get { return new SharePlaceCommand(this); }
        }
        #endregion Commands

        /// <summary>
        /// A place counts as pinned only when both checks pass. With no PlaceId, the id check
        /// counts as pinned, so the location tile alone decides. For example, a place with an id
        /// and a location tile but no id tile is still not pinned. Loading must also have finished
        /// and the place must be valid.
        /// </summary>
        public bool IsNotPinned
        {
            get
            {
                var anyPlace = HasValidPlace;
                var finishedLoading = IsLoaded && MinimapLoaded;

                var pinnedById = string.IsNullOrEmpty(PlaceId) || ShellTileHelper.HasPinnedTile(PlaceId, false);
                var pinnedByLocation = anyPlace && ShellTileHelper.HasPinnedTile(place.Location, false);

                var pinned = pinnedById && pinnedByLocation;
                return anyPlace && finishedLoading && !pinned;
            }
        }

        /// <summary>
        /// Setting this refreshes the pin button and re-runs UpdateProgress, which may complete
        /// loading.
        /// </summary>
        public bool MinimapLoaded
        {
            get { return minimapLoaded; }
            set { minimapLoaded = value; OnPropertyChanged("MinimapLoaded"); OnPropertyChanged(IsPinButtonEnabledProperty); UpdateProgress(); }
        }

        public bool HasMapMarker
        {
            get;
            private set;
        }

        /// <summary>
        /// Valid means a known location or a valid bounding box, plus either a non-empty address or
        /// a category whose id is administrative-region.
        /// </summary>
        private bool HasValidPlace
        {
            get
            {
                bool hasValidAddress = !OneWorld.Address.IsNullOrEmpty(this.place.Address);

                if (!hasValidAddress && this.place.Categories != null && this.place.Categories.Any())
                {
                    // In rare case we get administrative-regions that does not have address but is a valid place (use rules here)
                    if (this.place.Categories.Where(category => category != null && !string.IsNullOrEmpty(category.Id)).
                        Any(category => category.Id == "administrative-region"))
                    {
                        hasValidAddress = true;
                    }
                }
                return (this.place != null) && (((this.place.Location != null) && (!this.place.Location.IsUnknown)) || (this.place.IsBoundingBoxValid)) && hasValidAddress;
            }
        }

        /// <summary>
        /// Taken from the first extended details applied; it keys the locally stored uploads for
        /// this place.
        /// </summary>
        private string PlaceId { get; set; }

        /// <summary>
        /// True only while the message asks for the override and the place has a non-empty title.
        /// </summary>
        private bool IsTitleOverriden
        {
            get
            {
                return navigationMessage != null && Place != null && !String.IsNullOrEmpty(Place.Title) && navigationMessage.IsTitleOverriden;
            }
        }

        /// <summary>
        /// Requests are cancelled before the handlers are detached; the place query is disposed
        /// only when it implements IDisposable.
        /// </summary>
        public void Dispose()
        {
            CancelAllRequests();
            UnbindEvents();
            var disposableQuery = this.placeQuery as IDisposable;
            if (disposableQuery != null)
            {
                disposableQuery.Dispose();
            }
            this.placeQuery = null;
            placesRecommended = null;
        }

        /// <summary>
        /// Notify that Place.PlaceTitle was changed likely by the geo coordinate fallback.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The PropertyChangedEventArgs; if null it will just use the existing title.</param>
        public void NotifyPlaceTitlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both a null argument and a PlaceTitle change refresh PlacePageTitle; other property
            // names are ignored.
            if (e == null)
            {
                OnPropertyChanged("PlacePageTitle");
            }
            else
            {
                if (e.PropertyName.Equals("PlaceTitle"))
                {
                    OnPropertyChanged("PlacePageTitle");
                }
            }
        }

        /// <summary>
        /// Fetch more content.
        /// </summary>
        /// <param name="type">The type.</param>
        public void GetMoreContent(Type type)
        {
            // Each content type may request another page only when no request of that type is in
            // flight, its collection has a next-page request, and fewer than ten requests in a row
            // have failed. The service writes the new ticket into the handle through ref, and its
            // return value becomes the fetching flag.
            if ((type == typeof(ReviewContent)) && this.CanGetMore(place.Reviews, reviewRequestHandle, failCountPaginationReviews))
            {
                FetchingReviews = PlaceService.Current.GetMorePlaceDetails(type, ref reviewRequestHandle, place.Reviews.SerializedNextRequest);
            }
            else if ((type == typeof(EditorialContent)) && this.CanGetMore(place.Editorials, editorialRequestHandle, failCountPaginationGuides))
            {
                FetchingEditorials = PlaceService.Current.GetMorePlaceDetails(type, ref editorialRequestHandle, place.Editorials.SerializedNextRequest);
            }
            else if ((type == typeof(ImageContent)) && this.CanGetMore(place.Images, imageRequestHandle, failCountPaginationImages))
            {
                FetchingImages = PlaceService.Current.GetMorePlaceDetails(type, ref imageRequestHandle, place.Images.SerializedNextRequest);
            }
        }

        #region Request handling
        /// <summary>
        /// Cancels all requests.
        /// </summary>
        public void CancelAllRequests()
        {
            // Stops the timeout, cancels an active reverse lookup and the place query, then
            // cancels every PlaceService request. Each handle ends as Guid.Empty, so CanGetMore
            // and the recommendation checks see nothing in flight.
            if (this.timeoutTimer != null && this.timeoutTimer.IsEnabled)
            {
                this.timeoutTimer.Stop();
            }
            RevGeoCoderService revgeocoder = MapService.Current.RevGeoCoderService;
            if (revgeoRequestHandle != Guid.Empty && revgeocoder != null)
            {
                revgeocoder.CancelReverseLookup(revgeoRequestHandle);
                revgeoRequestHandle = Guid.Empty;
            }

            if (placeQuery != null)
            {
                placeQuery.CancelAsync();
            }

            CancelPlaceRequest(ref placeDetailsHandle);
            CancelPlaceRequest(ref editorialRequestHandle);
            CancelPlaceRequest(ref imageRequestHandle);
            CancelPlaceRequest(ref recommendedPlacesHandle);
            CancelPlaceRequest(ref reviewRequestHandle);
        }

        public void PinPlace(PlaceMiniMap miniMap)
        {
            // Pins only through a PinPlaceCommand and only while the place is not yet pinned; an
            // overridden title is first written onto the minimap result so the tile shows the page
            // title.
            if (IsNotPinned && PinToStartCommand is PinPlaceCommand)
            {
                if (miniMap.Result != null && IsTitleOverriden)
                {
                    miniMap.Result.Title = PlacePageTitle;
                }
                this.pinToStartCommand.Execute(miniMap);
            }
        }

        public void UpdatePinState()
        {
            OnPropertyChanged(IsPinButtonEnabledProperty);
        }

        public void SaveAsRecent()
        {
            // Does nothing when there is no place service.
            if (PlaceService.Current == null)
            {
                return;
            }
            // Position of this place among the recent places, or -1 when it is absent.
            int existingRecentPlaceIndex = PlaceService.Current.GetRecentPlaceIndex(this.Place);
            // Snapshot of the current place, stored with rank -1.
            var searchResult = new SearchResult
            {
                Id = Place.Id,
                FavoriteId = Place.FavoriteId,
                FavoriteTitle = Place.FavoriteTitle,
                Location = Place.Location,
                BoundingBox = Place.BoundingBox,
                Address = Place.Address,
                AddressFormatted = Place.AddressFormatted,
                Distance = Place.Distance,
                Ratings = Place.Ratings,
                Title = Place.Title,
                Categories = Place.Categories,
                IconBaseUrl = Place.IconBaseUrl,
                Distant = Place.Distant,
                Type = Place.Type,
                Rank = -1,
                Href = Place.Href,
                SerializedRequest = Place.SerializedRequest,
                SerializedIcon = Place.SerializedIcon,
                VenueData = Place.VenueData,
            };
            // Places without a title, and the user's own position, are titled with the first line
            // of the formatted address when an address exists.
            if (String.IsNullOrEmpty(searchResult.Title) || Place.IsMyPosition)
            {
                if (searchResult.Address != null)
                {
                    searchResult.Title = AddressHelper.CleanupFormattedAddress(OneWorld.Address.GetFormattedAddress(searchResult.Address,
                        "PlacesHeaderAddress")[0]).Replace('\n', ' ');
                }
            }
            // Because && binds tighter than ||, the place is added when absent, or when the
            // message allows adding to recents and the place is not already first; otherwise the
            // existing entry is updated in place. For example, index 3 with AddToRecents true
            // adds, index 0 updates, and index 3 with AddToRecents false updates.
            if (existingRecentPlaceIndex == -1 ||
                (navigationMessage == null || navigationMessage.AddToRecents) && existingRecentPlaceIndex != 0)
            {
                PlaceService.Current.AddRecentPlace(searchResult);
            }
            else
            {
                PlaceService.Current.UpdateRecentPlace(searchResult, existingRecentPlaceIndex);
            }
        }

        internal void UpdateShareButtonEnableState()
        {
            this.OnPropertyChanged(IsShareButtonEnabledProperty);
        }
        #endregion Requests

        /// <summary>
        /// An empty handle means there is nothing to cancel; after cancelling, the caller's handle
        /// is reset through ref.
        /// </summary>
        protected void CancelPlaceRequest(ref Guid guid)
        {
            if (guid == Guid.Empty)
            {
                return;
            }
            PlaceService.Current.CancelRequest(guid);
            guid = Guid.Empty;
        }

        /// <summary>
        /// Progress stays hidden for the first two seconds; only then is it shown and
        /// UpdateProgress called, which hides it again if loading has finished. At most one timer
        /// exists until UnbindEvents clears it.
        /// </summary>
        protected void StartProgressTimer()
        {
            if (CommunicationHelper.CheckNetworkAvailability(true) != CommunicationFailReason.None)
            {
                return;
            }
            if (this.progressTimer != null)
            {
                return;
            }
            pageLoadProgress.IsVisible = false;
            pageLoadProgress.IsIndeterminate = false;

            this.progressTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            this.progressTimer.Tick += (s, e) =>
            {
                // The tick can arrive after UnbindEvents has set the timer to null.
                if (this.progressTimer == null)
                {
                    return;
                }
                if (this.progressTimer.IsEnabled)
                {
                    this.progressTimer.Stop();
                }
                this.pageLoadProgress.IsVisible = true;
                this.pageLoadProgress.IsIndeterminate = true;
                this.UpdateProgress();
            };

            if (!this.progressTimer.IsEnabled)
            {
                this.progressTimer.Start();
            }
        }

        protected void UpdateProgress()
        {
            if (this.pageLoadProgress == null)
            {
                return;
            }
            // All three are needed: minimap loaded, place results received, and a Place.
            if (MinimapLoaded && placeResultsReceived && Place != null)
            {
                if (this.progressTimer != null && this.progressTimer.IsEnabled)
                {
                    this.progressTimer.Stop();
                }

                if (this.timeoutTimer != null && this.timeoutTimer.IsEnabled)
                {
                    this.timeoutTimer.Stop();
                }
                pageLoadProgress.IsVisible = false;
                pageLoadProgress.IsIndeterminate = false;
                IsLoaded = true;
                OnPropertyChanged(IsPinButtonEnabledProperty);
                OnPropertyChanged(IsShareButtonEnabledProperty);

                if (this.Loaded != null)
                {
                    this.Loaded(this, EventArgs.Empty);
                }
            }
            else
            {
                // While still loading, the indicator is shown only when a network is available.
                bool hasNetwork = CommunicationHelper.CheckNetworkAvailability(true) == CommunicationFailReason.None;
                pageLoadProgress.IsVisible = hasNetwork;
                pageLoadProgress.IsIndeterminate = hasNetwork;
                this.IsLoaded = false;
            }
        }

        /// <summary>
        /// Appends a received page. The new items are added to the observable collection, the
        /// stored items become old plus new, and the next-page request is replaced so the following
        /// call asks for the next page. For example, 10 stored items and a page of 5 leave 15
        /// stored items and 5 additions. Returns false and changes nothing when the page is null.
        /// </summary>
        protected bool AddToCollection<T>(PaginableCollection<T> items, PaginableCollection<T> existingItems, ObservableCollection<T> collection)
        {
            if (items != null)
            {
                var newItems = new List<T>();

                if (existingItems == null)
                {
                    existingItems = new PaginableCollection<T>();
                }

                if (existingItems.Items != null)
                {
                    newItems.AddRange(existingItems.Items);
                }

                if (items.Items != null)
                {
                    newItems.AddRange(items.Items);
                }
                if (items.Items != null)
                {
                    foreach (var item in items.Items)
                    {
                        collection.Add(item);
                    }
                }

                existingItems.SerializedNextRequest = items.SerializedNextRequest;
                existingItems.Items = newItems.ToArray();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Detaches the handlers that BindEvents attached and clears DataFetched subscribers. The
        /// place is dropped through the field, so no change notifications fire. The progress timer
        /// is stopped and dropped, and the fetching flags are reset.
        /// </summary>
        protected void UnbindEvents()
        {
            if (MapService.Current.MapControl.LocationSource != null)
            {
                MapService.Current.MapControl.LocationSource.StatusChanged -= this.OnLocationServiceStatusChanged;
            }
            if (PlaceService.Current != null)
            {
                PlaceService.Current.ResultReceived -= this.OnPlaceServiceResultReceived;
            }
            if (MapService.Current.RevGeoCoderService != null)
            {
                MapService.Current.RevGeoCoderService.LookupResultReady -= this.OnLookupResultReady;
            }
            if (this.place != null)
            {
                this.place.PropertyChanged -= this.OnPlacePropertyChanged;
            }
            this.DataFetched = null;
            this.place = null;
            if (this.progressTimer != null && this.progressTimer.IsEnabled)
            {
                this.progressTimer.Stop();
            }
            this.progressTimer = null;
            FetchingImages = false;
            FetchingEditorials = false;
            FetchingReviews = false;
        }

        /// <summary>
        /// Attaches handlers for place service results, reverse-geocode lookups and location status
        /// changes; each service that is null is skipped.
        /// </summary>
        protected void BindEvents()
        {
            if (PlaceService.Current != null)
            {
                PlaceService.Current.ResultReceived += this.OnPlaceServiceResultReceived;
            }
            if (MapService.Current.RevGeoCoderService != null)
            {
                MapService.Current.RevGeoCoderService.LookupResultReady += this.OnLookupResultReady;
            }
            if (MapService.Current.MapControl.LocationSource != null)
            {
                MapService.Current.MapControl.LocationSource.StatusChanged += this.OnLocationServiceStatusChanged;
            }
        }

        protected void InitializeObservableCollections()
        {
            Images = new ObservableCollection<ImageContent>();
            Reviews = new ObservableCollection<ReviewContent>();
            Editorials = new ObservableCollection<EditorialContent>();
        }

        /// <summary>
        /// Ad pages get no teaser. For a sponsored place with an owner description, the teaser is
        /// built from that description, with a supplier found among the images or one titled with
        /// the description label. Otherwise, the first editorial becomes the teaser.
        /// </summary>
        protected void SetTeaserContent()
        {
            if (Place == null || IsAdContent)
            {
                return;
            }

            // Sort of hack. Check if the teaser content is by the owner.
            // If so, generate a EditorialContent for the teaser content.
            TeaserByOwner = Place.Sponsored && Place.OwnerDescription != null;

            if (TeaserByOwner)
            {
                SupplierLink supplierLink = null;
                // The supplier icon will be part of images array.
                // Could not find any better way.
                if (Place.Images != null && Place.Images.Items != null)
                {
                    // The loop stops at the first image whose supplier type contains
                    // types/supplier, compared ordinally.
                    for (int i = 0; i < Place.Images.Items.Length && supplierLink == null; i++)
                    {
                        ImageContent image = Place.Images.Items[i];
                        if (image.Supplier.Type.IndexOf("types/supplier", StringComparison.Ordinal) != -1)
                        {
                            supplierLink = image.Supplier;
                        }
                    }
                }
                var ownerDescription = Place.OwnerDescription;
                if (ownerDescription != null)
                {
                    TeaserContent = new EditorialContent
                    {
                        Description = ownerDescription.Text,
                        Supplier = supplierLink ?? new SupplierLink { Title = ownerDescription.Label },
                    };
                }
            }
            else if (Place.Editorials != null && Place.Editorials.Items != null && Place.Editorials.Items.Length > 0)
            {
                TeaserContent = Place.Editorials.Items[0];
            }
        }

        // Updates all data besides ViewScreenshot (the ViewScreenshot is done before fetching the place)
        private void UpdatePlaceDataFromExtendedPlaceData(Place p, bool additionalRevGeoRequest = true)
        {
            // PlaceId is taken only from the first place applied and is not overwritten
            // afterwards.
            if (String.IsNullOrEmpty(PlaceId))
            {
                PlaceId = p.Id;
            }

            // Images, reviews and editorials are appended to the bound collections; locally
            // uploaded content is merged after the reviews, once PlaceId is known.
            if (p.Images != null && p.Images.Items != null)
            {
                foreach (var image in p.Images.Items)
                {
                    Images.Add(image);
                }
            }
            if (p.Reviews != null && p.Reviews.Items != null)
            {
                foreach (ReviewContent review in p.Reviews.Items)
                {
                    Reviews.Add(review);
                }
            }
            MergeUploadedIsolatedStorageContent();

            if (p.Editorials != null && p.Editorials.Items != null)
            {
                foreach (EditorialContent editorial in p.Editorials.Items)
                {
                    Editorials.Add(editorial);
                }
            }
            if (p.OpeningHours != null)
            {
                // Opening-hours notes take the text value.
                p.OpeningHours.Notes = p.OpeningHours.Text;
            }

            // Fields known only to the current Place are carried onto the new one: its title when
            // the new one has none, the offline flag, the serialized request when missing, a
            // non-empty href, a valid bounding box when the new one lacks one, the title override,
            // and the favorite data unless the new place is itself a favorite.
            if (Place != null)
            {
                //Place is already favorite should not be updated.
                p.Title = p.Title ?? Place.Title;
                p.IsOffline = Place.IsOffline;
                if (String.IsNullOrEmpty(p.SerializedRequest))
                {
                    p.SerializedRequest = Place.SerializedRequest ?? p.SerializedRequest;
                }
                if (!String.IsNullOrEmpty(Place.Href))
                {
                    p.Href = Place.Href;
                }
                if (!MapMathHelper.IsLocationRectangleValid(p.BoundingBox) && MapMathHelper.IsLocationRectangleValid(Place.BoundingBox))
                {
                    p.BoundingBox = Place.BoundingBox;
                }
                p.HasOverridenTitle = Place.HasOverridenTitle;
                if (!p.IsFavorite)
                {
                    p.FavoriteId = Place.FavoriteId;
                    p.FavoriteTitle = Place.FavoriteTitle;
                    p.Collections = Place.Collections;
                }
            }

            // A non-empty address gets its full formatted form. Without an address but with a
            // location, a reverse lookup starts unless the caller disabled it, as
            // OnLookupResultReady does to avoid starting another lookup.
            if (!OneWorld.Address.IsNullOrEmpty(p.Address))
            {
                p.Address.AddressFormatted = AddressHelper.FormatAsFullAddress(p.Address);
            }
            else if (p.Location != null)
            {
                if (additionalRevGeoRequest)
                {
                    StartReverseGeocoding(p.Location);
                }
            }
            // Assigned through the setter so the dependent properties are notified.
            Place = p;
            // Recommendations are requested only when none is in flight, not for ads, and only
            // when the message allows nearby results. A serialized recommendation request is used
            // when the app is online; otherwise a nearby search runs for a non-venue place with a
            // location. If neither applies, the handle is reset.
            if (!IsAdContent && recommendedPlacesHandle == Guid.Empty && (navigationMessage == null || navigationMessage.ShowNearby))
            {
                recommendedPlacesHandle = Guid.NewGuid();
                if (!String.IsNullOrEmpty(Place.SerializedRecommendedRequest) && NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.Online)
                {
                    PlaceService.Current.GetRecommendedPlaces(recommendedPlacesHandle, Place, AnalyticsService.Current == null ? null : AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetRecommendedPlaces, Place));
                }
                else if (!Place.IsVenue && Place.Location != null && (navigationMessage == null || navigationMessage.ShowNearby))
                {
                    // The box extends 0.002 degrees each way, so latitude 52.500 gives 52.498 to
                    // 52.502; its escaped text becomes NearbyKey.
                    LocationRectangle boundingRectangle = Helper.CreateBoundingRectangle(Place.Location.Latitude - 0.002,
                                                                                   Place.Location.Longitude - 0.002,
                                                                                   Place.Location.Latitude + 0.002,
                                                                                   Place.Location.Longitude + 0.002);
                    NearbyKey = Uri.EscapeDataString(boundingRectangle.ToString());
                    PlaceService.Current.GetNearbyPlaces(recommendedPlacesHandle, Place.Location, boundingRectangle, string.Empty, string.Empty, AnalyticsService.Current == null ? null : AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetPlacesNearby, null));
                }
                else
                {
                    recommendedPlacesHandle = Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Runs on the UI dispatcher. With a reverse geocoder and a known location, it starts a
        /// lookup. Otherwise it finishes with what it has: results are marked received, a missing
        /// Id is filled from PlaceId, and progress is updated.
        /// </summary>
        private void HandleReverseGeoCoding()
        {
            ((Deployment)Deployment.Current).Dispatcher.BeginInvoke(() =>
            {
                RevGeoCoderService revGeoCoderService = MapService.Current.RevGeoCoderService;
                if (revGeoCoderService != null && Place != null && Place.Location != null && !Place.Location.IsUnknown)
                {
                    StartReverseGeocoding(Place.Location);
                }
                else
                {
                    PlaceResultsReceived = true;
                    if (Place != null)
                    {
                        Place.Id = Place.Id ?? PlaceId;
                    }
                    UpdateProgress();
                }
            });
        }

        /// <summary>
        /// Place query results and ad details both end in HandlePlaceDetailsReceived; a result that
        /// is not a Place arrives there as null.
        /// </summary>
        private void OnPlaceQueryCompleted(object sender, QueryCompletedEventArgs e)
        {
            this.HandlePlaceDetailsReceived(e.Result as Place);
        }

        /// <summary>
        /// A location status change can switch the origin label between "my position" and "another
        /// location".
        /// </summary>
        private void OnLocationServiceStatusChanged(object sender, LocationStatus status)
        {
            OnPropertyChanged("DirectionsOriginPlaceName");
        }

        /// <summary>
        /// Runs on the UI thread. A failure for a matching ticket clears the fetching flag, counts
        /// the failure and frees the handle. A success for a matching ticket and result type merges
        /// the page and resets the failure count. Tickets that match no handle are ignored.
        /// </summary>
        private void HandlePaginationReceived(Guid ticket, bool failed, object result)
        {
            OneWorld.Extensions.EnsureSync(((Deployment)Deployment.Current).Dispatcher, () =>
            {
                if (failed)
                {
                    if (ticket == imageRequestHandle)
                    {
                        FetchingImages = false;
                        failCountPaginationImages++;
                        imageRequestHandle = Guid.Empty;
                    }
                    else if (ticket == reviewRequestHandle)
                    {
                        FetchingReviews = false;
                        failCountPaginationReviews++;
                        reviewRequestHandle = Guid.Empty;
                    }
                    if (ticket == editorialRequestHandle)
                    {
                        FetchingEditorials = false;
                        failCountPaginationGuides++;
                        editorialRequestHandle = Guid.Empty;
                    }
                }
                else
                {
                    // Nothing is merged once the place has been dropped, as UnbindEvents does.
                    if (place == null)
                        return;
                    var type = result.GetType();

                    if (type == typeof(PaginableCollection<ImageContent>) && ticket == imageRequestHandle)
                    {
                        imageRequestHandle = Guid.Empty;
                        AddToCollection(result as PaginableCollection<ImageContent>, place.Images, Images);
                        FetchingImages = false;
                        failCountPaginationImages = 0;
                    }
                    else if (type == typeof(PaginableCollection<ReviewContent>) && ticket == reviewRequestHandle)
                    {
                        reviewRequestHandle = Guid.Empty;
                        AddToCollection(result as PaginableCollection<ReviewContent>, place.Reviews, Reviews);
                        FetchingReviews = false;
                        failCountPaginationReviews = 0;
                    }
                    else if (type == typeof(PaginableCollection<EditorialContent>) && ticket == editorialRequestHandle)
                    {
                        editorialRequestHandle = Guid.Empty;
                        AddToCollection(result as PaginableCollection<EditorialContent>, place.Editorials, Editorials);
                        FetchingEditorials = false;
                        failCountPaginationGuides = 0;
                    }
                }
            });
        }

        /// <summary>
        /// Only responses with status 201 Created are applied. A photo needs its storage key, and a
        /// review needs both the review and its id.
        /// </summary>
        private void HandleContentUploadedReceived(PlacesDetailsResultUpload result, HttpStatusCode statusCode)
        {
            if (result == null || HttpStatusCode.Created != statusCode)
                return;
            var metaData = result.MetaData;
            // Check if metaData and result are valid
            if (metaData != null
                && metaData.ContentType != null
                && ((metaData.ContentType == "photo" && !string.IsNullOrEmpty(metaData.IsolatedStorageKey))
                    || (metaData.ContentType == "review" && metaData.Review != null && !String.IsNullOrEmpty(result.ReviewId))))
            {
                OneWorld.Extensions.EnsureSync(((Deployment)Deployment.Current).Dispatcher, () =>
                {
                    switch (metaData.ContentType)
                    {
                        case "photo":

                            // A photo is added only if this place has not already stored that
                            // image id; the stored record keeps the byte length returned by
                            // AddUploadedImageToCollection.
                            if (!Storage.PlaceContainsStoredId(this.PlaceId, result.ImageId, Storage.UploadedType.Image))
                            {
                                var bytesOffset = AddUploadedImageToCollection(result.MetaData.IsolatedStorageKey);
                                Storage.SaveUploadedContentToPlaceList(this.PlaceId, result.ImageId, result.MetaData.IsolatedStorageKey, bytesOffset);
                            }
                            break;

                        case "review":
                            if (this.Reviews == null)
                            {
                                this.Reviews = new ObservableCollection<ReviewContent>();
                            }
                            // The uploaded review goes to the top of the list and is saved to
                            // storage.
                            this.MergeReviews(metaData.Review, true);
                            break;


                    }
                });
            }
        }

        /// <summary>
        /// Results are marked received and progress is updated before the data is applied; then the
        /// teaser is set, the place is saved to recents and listeners are told. A null place
        /// reapplies the current Place.
        /// </summary>
        private void HandlePlaceDetailsReceived(Place p)
        {
            OneWorld.Extensions.EnsureSync(((Deployment)Deployment.Current).Dispatcher, () =>
            {
                PlaceResultsReceived = true;
                UpdateProgress();
                UpdatePlaceDataFromExtendedPlaceData(p ?? Place);
                SetTeaserContent();
                SaveAsRecent();
                if (DataFetched != null)
                {
                    DataFetched(null, null);
                }
            });
        }

        /// <summary>
        /// Only the lookup started by this view model is handled. Applying the place again with
        /// false avoids starting another reverse lookup from the merge.
        /// </summary>
        private void OnLookupResultReady(object sender, RevGeoEntityEventArgs e)
        {
            if (e.RequestId == revgeoRequestHandle)
            {
                revgeoRequestHandle = Guid.Empty;
                this.HandleRevGeoReceived(Helper.LocationToPlace(e.RevGeoEntity));
                this.UpdatePlaceDataFromExtendedPlaceData(Place, false);
                if (DataFetched != null)
                {
                    DataFetched(null, null);
                }
            }
        }

        /// <summary>
        /// Routes each service result by request type. Details and recommendation results must
        /// match their current handle; pagination is matched inside HandlePaginationReceived, and
        /// upload results are applied without a handle check.
        /// </summary>
        private void OnPlaceServiceResultReceived(object sender, CommunicationResultArgs e)
        {
            if (e == null)
            {
                return;
            }

            switch (e.RequestType)
            {
                case CommunicationRequestType.GetExtendedPlaceInformation:
                    if (e.RequestTicket == placeDetailsHandle)
                    {
                        placeDetailsHandle = Guid.Empty;
                        if (e.Failed)
                        {
                            //In case of previously found place no result is received from place query servive. We do again the revgeocode to get address data
                            this.HandleReverseGeoCoding();
                        }
                        else
                        {
                            this.HandlePlaceDetailsReceived(e.Result as Place);
                        }
                    }
                    break;
                case CommunicationRequestType.GetMorePlacePaginationCollection:

                    this.HandlePaginationReceived(e.RequestTicket, e.Failed, e.Result);

                    break;
                case CommunicationRequestType.UploadPhoto:
                case CommunicationRequestType.UploadReview:
                    this.HandleContentUploadedReceived(e.Result as PlacesDetailsResultUpload, e.StatusCode);
                    break;
                case CommunicationRequestType.GetPlacesNearby:
                case CommunicationRequestType.GetRecommendedPlaces:
                    // The handle is cleared after the results are handled, which allows a later
                    // recommendation request.
                    if (e.RequestTicket == recommendedPlacesHandle)
                    {
                        this.HandleRecommendedPlacesReceived(e.Result as SearchResult[]);
                        recommendedPlacesHandle = Guid.Empty;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Distances are set in meters from the place location, truncated to int, only where both
        /// locations exist. Favorite info is updated on the results, and PlacesRecommended is
        /// replaced by the results for which CompareTo against the Place returns 1.
        /// </summary>
        private void HandleRecommendedPlacesReceived(SearchResult[] recommendations)
        {
            if (recommendations == null)
            {
                return;
            }

            foreach (SearchResult t in recommendations.Where(t => place.Location != null && t.Location != null))
            {
                t.Distance = (int)place.Location.GetDistanceTo(t.Location);
            }

            PlacesHelper.UpdateFavoriteInfoToResults(recommendations, null);

            OneWorld.Extensions.EnsureSync(((Deployment)Deployment.Current).Dispatcher, () =>
            {
                var newPlacesRecommended =
                    recommendations.Where(result => ApplicationExtensions.CompareTo(result, Place) == 1);
                PlacesRecommended = new ObservableCollection<SearchResult>(newPlacesRecommended);
                if (Place != null && RecommendationsLoaded != null)
                {
                    RecommendationsLoaded(Place.Id,
                                              new PlaceRecommendedEventArgs(
                                                  Place.Id,
                                                  CydeNo.UIProcess.Events.OperationStatus.OK));
                }
            });
        }

        /// <summary>
        /// Merges a reverse-geocode answer into the page. With a message present, the answer's
        /// address is first copied into the current place's address. Then every readable and
        /// writable property of the current place that is non-null, and non-empty for strings, is
        /// copied onto the answer, so existing values win. A null answer becomes an unknown place
        /// at the current location.
        /// </summary>
        private void HandleRevGeoReceived(Place result)
        {
            OneWorld.Extensions.EnsureSync(((Deployment)Deployment.Current).Dispatcher, () =>
            {
                if (result != null)
                {
                    if (this.navigationMessage != null)
                    {
                        var orig = Place;
                        // Copy all not-null values from orig overwriting any existing value in result.
                        if (orig != null && result != null)
                        {
                            if (!OneWorld.Address.IsNullOrEmpty(result.Address))
                            {
                                if (orig.Address == null)
                                {
                                    orig.Address = new OneWorld.Address();
                                }

                                // Keep floor information for venues
                                var origAddress = orig.Address;
                                result.Address.CopyTo(orig.Address);
                                // Venue addresses get a prefix made of the venue name, the
                                // localized floor text and a newline; other addresses are
                                // reformatted in full.
                                if (orig.IsVenue && !String.IsNullOrEmpty(orig.VenueData.VenueName))
                                {
                                    string floorInfo = String.Format("{0}{1}{2}", orig.VenueData.VenueName, String.Format(LocalizedResourceStrings.VENUE_FLOOR, "\u200E" + orig.VenueData.Floor.Name), Environment.NewLine);
                                    origAddress.AddressFormatted = floorInfo + origAddress.AddressFormatted;
                                }
                                else
                                {
                                     origAddress.AddressFormatted = AddressHelper.FormatAsFullAddress(origAddress);
                                }
                            }
                            // Properties of the shared runtime type are copied when both objects
                            // have the same type; otherwise only SearchResult properties are
                            // copied.
                            Type runtimeType = orig.GetType() == result.GetType() ? orig.GetType() : typeof(SearchResult);
                            System.Collections.Generic.IEnumerable<System.Reflection.PropertyInfo> copyableProps =
                                runtimeType.GetProperties().
                                Where(prop => prop.CanRead && prop.CanWrite);
                            foreach (var propInfo in copyableProps)
                            {
                                var origProp = propInfo.GetValue(orig, null);
                                if (origProp != null &&
                                    (propInfo.PropertyType != string.Empty.GetType() ||
                                    !String.IsNullOrEmpty((string)origProp)))
                                {
                                    propInfo.SetValue(result, origProp, null);
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = new Place
                    {
                        Title = LocalizedResourceStrings.PLACE_UNKNOWN_PLACE,
                        Location = Place != null ? Place.Location : null
                    };
                }

                Place = result;
                const char revGeoNewLine = '\n';
                // A result without a title is named from the first line of its formatted address.
                if (Place != null && string.IsNullOrEmpty(Place.Title) && Place.Address != null)
                {
                    Place.Title = AddressHelper.CleanupFormattedAddress(CydeNo.OneWorld.Address.GetFormattedAddress(Place.Address, "PlacesHeaderAddress")[0]).Replace(revGeoNewLine, ' ');
                }
                PlaceResultsReceived = true;
                UpdateProgress();
                // Same recommendation start as in UpdatePlaceDataFromExtendedPlaceData, except
                // that a serialized request is used without a connectivity check and venues are
                // not excluded from the nearby search.
                if (!IsAdContent && PlaceService.Current != null && recommendedPlacesHandle == Guid.Empty)
                {
                    recommendedPlacesHandle = Guid.NewGuid();
                    if (!String.IsNullOrEmpty(Place.SerializedRecommendedRequest))
                    {
                        PlaceService.Current.GetRecommendedPlaces(recommendedPlacesHandle, Place, AnalyticsService.Current == null ? null : AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetRecommendedPlaces, null));
                    }
                    else if (Place.Location != null && (navigationMessage == null || navigationMessage.ShowNearby))
                    {
                        LocationRectangle boundingRectangle = Helper.CreateBoundingRectangle(Place.Location.Latitude - 0.002,
                                                                                       Place.Location.Longitude - 0.002,
                                                                                       Place.Location.Latitude + 0.002,
                                                                                       Place.Location.Longitude + 0.002);
                        NearbyKey = Uri.EscapeDataString(boundingRectangle.ToString());
                        PlaceService.Current.GetNearbyPlaces(recommendedPlacesHandle, Place.Location, boundingRectangle, string.Empty, string.Empty, AnalyticsService.Current == null ? null : AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetPlacesNearby, null));
                    }
                    else
                    {
                        recommendedPlacesHandle = Guid.Empty;
                    }
                }
                // The merged place is stored in recents last.
                SaveAsRecent();
            }
            );
        }

        /// <summary>
        /// The selection is checked against the selected building, but the handler always ends by
        /// reverse geocoding or by finishing the load.
        /// </summary>
        private void OnVenueSelected(object sender, VenueSelectedEventArgs e)
        {
            if (e != null && !e.SelectionFailed && MapService.Current.MapControl.Layers.VenueLayer.BuildingCollection.SelectedBuilding.Building.Id == e.BuildingId)
            {
                var wholeBuildingResult = MapService.Current.MapControl.Layers.VenueLayer.BuildingCollection.SelectedBuilding.Building.ToSearchResult();
                if (!String.IsNullOrEmpty(e.SpaceId) && e.BuildingBoundingBox != null)
                {
                    var space = MapService.Current.MapControl.Layers.VenueLayer.BuildingCollection.SelectedBuilding.SelectedSpace as Space;
                    if (space != null)
                    {
                        var searchResult = space.ToSearchResult(e.BuildingId, e.BuildingBoundingBox);
                    }
                }
            }
            HandleReverseGeoCoding();
        }

        /// <summary>
        /// Forwards place changes to the view-model properties derived from favorite state,
        /// collections and address.
        /// </summary>
        private void OnPlacePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFavorite" || e.PropertyName == "Collections")
            {
                this.OnPropertyChanged("Collections");
                this.OnPropertyChanged("PlacePageTitle");
                this.OnPropertyChanged("IsPanAndScanAddress");
                this.OnPropertyChanged("IsPanAndScanFavoriteAddress");
            }
            if (e.PropertyName == "Address")
            {
                this.OnPropertyChanged("IsPanAndScanAddress");
                this.OnPropertyChanged("IsPanAndScanFavoriteAddress");
            }
        }

        /// <summary>
        /// For each locally stored image, the local record is removed if the server list already
        /// has that image; otherwise the local copy is inserted at index i, which keeps stored
        /// images at the top in their order. The last stored review is then merged.
        /// </summary>
        private void MergeUploadedIsolatedStorageContent()
        {
            if (String.IsNullOrEmpty(this.PlaceId))
            {
                return;
            }
            var info = Storage.LoadStoredPlaceInfo(this.PlaceId);
            var uploadedImages = info.ImagesInfo;
            if (uploadedImages != null)
            {
                for (int i = 0; i < uploadedImages.Count; i++)
                {
                    if (Storage.PlaceContainsStoredId(PlaceId, uploadedImages[i].ImageId, Storage.UploadedType.Image) && this.IsStoredImageInList(uploadedImages[i]))
                    {
                        Storage.RemoveContentFromPlace(PlaceId, uploadedImages[i].ImageId, Storage.UploadedType.Image);
                    }
                    else
                    {
                        AddUploadedImageToCollection(uploadedImages[i].FileName, i);
                    }
                }
            }
            if (info.LastReview != null)
            {
                MergeReviews(info.LastReview);
            }
        }

        /// <summary>
        /// Any review with the same id or description is removed, its stored copy is deleted, and
        /// the new one is placed first; with saveToStorage it is stored again under its id.
        /// </summary>
        private void MergeReviews(ReviewContent newReview, bool saveToStorage = false)
        {
            if (newReview == null)
            {
                return;
            }

            var lastReviewIndex = IsStoredReviewInList(newReview);
            if (lastReviewIndex != -1)
            {
                Reviews.RemoveAt(lastReviewIndex);
            }
            Storage.RemoveContentFromPlace(PlaceId, newReview.Id, Storage.UploadedType.Review);
            Reviews.Insert(0, newReview);

            if (saveToStorage)
            {
                Storage.SaveUploadedContentToPlaceList(PlaceId, newReview.Id, newReview);
            }
        }

        /// <summary>
        /// Returns the index of the first review with the same non-empty id or an equal
        /// description, or -1.
        /// </summary>
        private int IsStoredReviewInList(ReviewContent uploadedReview)
        {
            for (int i = 0; Reviews != null && i < Reviews.Count; i++)
            {
                if (Reviews[i] != null)
                {
                    if ((!String.IsNullOrEmpty(Reviews[i].Id) && Reviews[i].Id == uploadedReview.Id)
                        || (Reviews[i].Description != null && Reviews[i].Description.Equals(uploadedReview.Description)))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private bool IsStoredImageInList(Storage.UploadedImageInfo uploadedImage)
        {
            for (int i = 0; Images != null && i < Images.Count; i++)
            {
                if (Images[i] != null && !String.IsNullOrEmpty(Images[i].Id) && Images[i].Id == uploadedImage.ImageId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Loads the stored image into one BitmapImage used for both thumbnail and full screen,
        /// inserts it at indexOffset, and returns the stream length in bytes; when no stream is
        /// found, it adds nothing and returns 0.
        /// </summary>
        private long AddUploadedImageToCollection(string storageKey, int indexOffset = 0)
        {
            if (Images == null)
            {
                Images = new ObservableCollection<ImageContent>();
            }
            var isoFileStream = Storage.ReadImage(storageKey);
            if (isoFileStream != null)
            {
                // BitmapImage used for both - Thumbnail and in full-screen view
                var image = new BitmapImage();
                var bytesLength = isoFileStream.Length;
                image.SetSource(isoFileStream);
                isoFileStream.Close();

                var profileUploadedImage = new ImageContent
                {
                    Attribution = LocalizedResourceStrings.ADDPHOTO_CUSTOM_ATTRIBUTION,
                    Href = storageKey,
                    Dimensions = new ImageDimensions
                    {
                        Thumbnail = image,
                        Fullscreen = image
                    }
                };
                Images.Insert(indexOffset, profileUploadedImage);
                return bytesLength;
            }
            return 0;
        }

        /// <summary>
        /// The handle returned by the geocoder is stored so OnLookupResultReady can match the
        /// answer; without a geocoder, nothing starts.
        /// </summary>
        private void StartReverseGeocoding(GeoCoordinate geoPosition)
        {
            RevGeoCoderService revGeoCoderService = MapService.Current.RevGeoCoderService;
            if (revGeoCoderService == null)
            {
                return;
            }

            revgeoRequestHandle = revGeoCoderService.GetReverseLookup(geoPosition);
        }

        /// <summary>
        /// Guid.Empty means no request of this type is in flight.
        /// </summary>
        private bool CanGetMore<T>(PaginableCollection<T> items, Guid guid, int failedAttempts)
        {
            return guid == Guid.Empty && items != null && failedAttempts < MaxPaginationFailAttempts && !string.IsNullOrEmpty(items.SerializedNextRequest);
        }

        /// <summary>
        /// Turns the event-based building lookup into a Task: the handler ignores completions for
        /// other buildings and detaches itself once the requested id arrives.
        /// </summary>
        private Task<OneWorld.Venue.Dto.Building> GetVenue(string buildingId)
        {
            TaskCompletionSource<Building> completionSource = new TaskCompletionSource<Building>();
            var venueService = MapService.Current.MapControl.Layers.VenueLayer.VenueService;
            EventHandler handler = null;
            handler = (s, e) =>
            {
                var result = s as Building;
                if (result != null && result.Id == buildingId)
                {
                    venueService.GetBuildingByIdCompleted -= handler;
                    completionSource.SetResult(result);
                }
            };
            venueService.GetBuildingByIdCompleted += handler;
            venueService.GetBuildingById(new BuildingBox { Id = buildingId });
            return completionSource.Task;
        }
        /// <summary>
        /// First, a venue without a location gets its location, title, venue data and phone from
        /// its building, plus the building bounds when no space is set. Then, if a building is
        /// already selected, the place has no building id, or no buildings are loaded, the address
        /// is resolved by reverse geocoding; otherwise the venue is selected on the layer.
        /// </summary>
        private async Task SetVenueData()
        {
            if (this.Place.IsVenue && this.Place.Location == null)
            {
                var building = await GetVenue(this.Place.VenueData.BuildingId);
                var venueBuildingViewModel = building.ToVenueObject();
                venueBuildingViewModel.VenueData.SpaceId = this.Place.VenueData.SpaceId;
                this.Place.Location = venueBuildingViewModel.Location;
                if (this.Place.VenueData.SpaceId == null)
                {
                    // BoundingCoordinates are read as two corners: entries 0 and 1, then entries 2
                    // and 3.
                    this.Place.BoundingBox = new LocationRectangle(new GeoCoordinate(building.BoundingCoordinates[0], building.BoundingCoordinates[1]),
                               new GeoCoordinate(building.BoundingCoordinates[2], building.BoundingCoordinates[3]));
                }
                this.Place.VenueData = venueBuildingViewModel.VenueData;
                this.Place.Title = venueBuildingViewModel.Title;
                if (building.Content != null && !String.IsNullOrEmpty(building.Content.PhoneNumber))
                {
                    this.Place.Phone = new String[] { building.Content.PhoneNumber };
                }
            }
            if (this.Place.IsVenue && this.Place.Location != null)
            {
                var venueLayer = MapService.Current.MapControl.Layers.VenueLayer;
                var isSelected = venueLayer.BuildingCollection.SelectedBuilding != null;
                var placeBuildingId = this.Place.VenueData.BuildingId;
                if (isSelected || placeBuildingId == null || !venueLayer.BuildingCollection.Buildings.Any())
                {
                    this.StartReverseGeocoding(this.Place.Location);
                    return;
                }
                var bounds = this.Place.VenueData.BuildingBoundingBox;
                var spaceId = this.Place.VenueData.SpaceId;
                if (venueLayer.BuildingCollection.Buildings.Any() && bounds != null)
                {
                    // Removing the handler before adding it keeps a single OnVenueSelected
                    // subscription across repeated calls.
                    venueLayer.BuildingCollection.VenueSelected -= this.OnVenueSelected;
                    venueLayer.BuildingCollection.VenueSelected += this.OnVenueSelected;
                    venueLayer.BuildingCollection.SelectVenue(new VenueObject { VenueData = new OneWorld.Venue.Dto.VenueData { BuildingId = placeBuildingId, BuildingBoundingBox = bounds, SpaceId = spaceId } });
                    // With a space id, the location, bounds, contacts, categories and title come
                    // from the selected space.
                    if (spaceId != null)
                    {
                        this.Place.Location = venueLayer.BuildingCollection.SelectedBuilding.SelectedSpace.Center;
                        this.Place.BoundingBox = venueLayer.BuildingCollection.SelectedBuilding.SelectedSpace.BoundingBox;
                        var result = venueLayer.BuildingCollection.SelectedBuilding.SelectedSpace.ToSearchResult(placeBuildingId, bounds);
                        var place = this.Place;
                        var space = venueLayer.BuildingCollection.SelectedBuilding.SelectedSpace as Space;
                        if (space != null && space.Content != null)
                        {
                            if (!String.IsNullOrEmpty(space.Content.PhoneNumber))
                            {
                                place.Phone = new String[] { space.Content.PhoneNumber };
                            }
                            if (!String.IsNullOrEmpty(space.Content.WebSite))
                            {
                                place.Website = new String[] { space.Content.WebSite };
                            }
                        }
                        place.Categories = result.Categories;
                        this.Place = place;
                        this.Place.Title = venueLayer.BuildingCollection.SelectedBuilding.SelectedSpace.Name;
                    }
                }
            }
        }
    
        #region Command populating Methods

        /// <summary>
        /// The three directions commands differ only by action type, and all use no analytics
        /// context.
        /// </summary>
        private void InitializeCommands()
        {
            MapCommand = new MapCommand(this);
            GoDirections = new DirectionsCommand(AnalyticsService.ActionContext.none, this, ActionType.DirectionsDestinationFromMyPosition);
            GoDirectionsFromHere = new DirectionsCommand(AnalyticsService.ActionContext.none, this, ActionType.DirectionsOrigin);
            GoDirectionsToHere = new DirectionsCommand(AnalyticsService.ActionContext.none, this, ActionType.DirectionsDestination);
            PinToStartCommand = new PinPlaceCommand();
        }

        #endregion
        #region Fields
        /// <summary>
        /// Backing field for Place; UnbindEvents assigns it directly, which skips change
        /// notifications.
        /// </summary>
        private Place place;
        private EditorialContent teaser;
        private int selectedPage;
        private bool minimapLoaded;
        private bool placeResultsReceived;
        private bool fetchingImages;
        private bool fetchingReviews;
        private bool fetchingEditorials;
        private DispatcherTimer progressTimer;
        /// <summary>
        /// Request handles: Guid.Empty means no request in flight, and responses are matched
        /// against these values.
        /// </summary>
        private Guid imageRequestHandle = Guid.Empty;
        private Guid reviewRequestHandle = Guid.Empty;
        private Guid editorialRequestHandle = Guid.Empty;
        private Guid recommendedPlacesHandle = Guid.Empty;
        private Guid placeDetailsHandle = Guid.Empty;
        private Guid revgeoRequestHandle = Guid.Empty;

        /// <summary>
        /// Consecutive pagination failures per content type, compared with
        /// MaxPaginationFailAttempts.
        /// </summary>
        private int failCountPaginationImages = 0;
        private int failCountPaginationGuides = 0;
        private int failCountPaginationReviews = 0;

        private ObservableCollection<CydeNo.Services.Entities.Place.SearchResult> placesRecommended;
        private IPlaceQuery placeQuery;
        private bool forcePanAndScanPlace;

        private string adMainText;
        private string adCampaignTitle;
        private string adTermsText;
        private string adRedeemText;
        private string adImageUri;

        private ICommand directionsCommand;
        private ICommand visitWebsiteCommand;
        private ICommand callPhoneCommand;
        private ICommand directionsFromHereCommand;
        private ICommand directionsToHereCommand;
        private ICommand mapCommand;
        private ICommand pinToStartCommand;
        private ICommand adTeaserActionCommand;
        #endregion Fields
    }
}
