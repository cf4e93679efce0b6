/*
 * Runs the place details page. On navigation it gets a PlaceDetailsNavigationMessage from the
 * shared NavigationMessage.Current slot, from tombstone storage, or by parsing the page URI. It
 * hands that message to a PlacesViewModel, sets the model as DataContext, and listens to the
 * model's fetch, load and recommendations events. Photos, reviews and guides pivot items are
 * created only after the page's Loaded event and only when the place has content for them, and a
 * nearby pivot is appended when recommendations arrive, limited by a static depth counter. On
 * leaving, the page cancels requests, syncs the map info bubble and favorite state with the place,
 * and saves the pivot index and scroll offsets. Removal from the journal detaches handlers and
 * disposes the model.
 */
namespace CydeNo.UIProcess
{
    using CydeNo.OneWorld;
    using CydeNo.Services;
    using CydeNo.Services.Entities.Place;
    using CydeNo.UIComponents;
    using CydeNo.UIComponents.Helper;
    using CydeNo.UIComponents.InfoBubble.Data;
    using static CydeNo.UIComponents.MapEngines.NMAA.AppLayers;
    using CydeNo.UIComponents.Routes;
    using CydeNo.UIProcess.Events;
    using CydeNo.UIProcess.ViewModels;
    using CydeNo.Navigation;
    using CydeNo.i18n;
    using CydeNo.Navigation.Mapper;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Navigation;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using MapControl = CydeNo.UIComponents.MapControl;
    using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

    /// <summary>
    /// Implements Place details page.
    /// </summary>
    public partial class PlaceDetails : PhoneApplicationPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Tombstone storage keys. The pivot index and the reviews, photos and guides scroll
        /// offsets are stored under these fixed keys. The navigation message key gets the page's
        /// tombstoneId query value appended, so each page instance keeps its own message (see
        /// SaveTombstone).
        /// </summary>
        internal const string StoragePlacePivotIndex = "StoragePlacePivotIndex";
        internal const string StorageReviewPageScroller = "StorageReviewPageScroller";
        internal const string StoragePhotoPageScroller = "StoragePhotoPageScroller";
        internal const string StorageGuidePageScroller = "StorageGuidePageScroller";
        internal const string StorageNavigationMessage = "StoragePlaceNavigationMessage";
        internal const string LastStoredNavigationMessage = "LastTombstoneId";
        internal const string PageUrl = "/CydeNo;component/UIProcess/PlaceDetailsPage.xaml";
        /// <summary>
        /// Limit on nested nearby pages. OnRecommendationsLoaded adds a nearby pivot only while
        /// RecommendedPageCounter + 1 is below this value. With 5, counter values 0 to 3 allow it
        /// (3 + 1 = 4 &lt; 5) and 4 stops it (4 + 1 = 5).
        /// </summary>
        private const int MaxNearbyDeepLength = 5;
        /// <summary>
        /// Created in the constructor and recreated in OnNavigatedTo when missing. CleanupMemory
        /// sets it to null after disposing it, which is why nearly every handler checks it for null
        /// first.
        /// </summary>
        private PlacesViewModel placesModel;
        /// <summary>
        /// Navigation mode of the latest OnNavigatedTo. OnPlaceLoaded restores tombstone state only
        /// when it was Back, and OnNavigatedFrom checks for New before handing a marker to the map.
        /// </summary>
        private NavigationMode navigationMode;
        /// <summary>
        /// Dynamically created pivot items. Each is null until AddDynamicPivotPages finds content
        /// for it, and UnbindPaginations resets it to null. A non-null value makes
        /// HasRichContentForPivot return false, so a second copy is never created.
        /// </summary>
        private PivotItem guidesPivot;
        private PivotItem photosPivot;
        private PivotItem reviewsPivot;
        /// <summary>
        /// Set by AddNearbyPage. While it is non-null, OnRecommendationsLoaded adds no second
        /// nearby pivot.
        /// </summary>
        private PivotItem nearbyPivot;
        /// <summary>
        /// Set by CheckFavoriteStatus when the stored favorite's icon base URL or address differs
        /// from the place. OnNavigatedFrom then writes the place back through
        /// ScbeService.ModifyFavorite.
        /// </summary>
        private bool autoModifyFavorite;
        /// <summary>
        /// The request this page shows. It comes from NavigationMessage.Current, tombstone storage
        /// or the URI query, and gets updated with results returned from the collections page.
        /// </summary>
        private PlaceDetailsNavigationMessage navigationMessage;
        /// <summary>
        /// True between OnNavigatingFrom and OnNavigatedFrom. During that window CleanupMemory
        /// waits for Unloaded before disposing the model instead of disposing it at once.
        /// </summary>
        private bool isNavigatingFrom;
        /// <summary>
        /// Gate for AddDynamicPivotPages, set in OnPageLoaded, so pivot items are never added
        /// before the page has loaded.
        /// </summary>
        private bool pageIsLoaded;
        /// <summary>
        /// Tracks whether the page is currently loaded (between Loaded and Unloaded). While it is,
        /// CleanupMemory sets doRemovePivotsOnUnloaded so the dynamic pivots are removed later in
        /// OnPlaceDetailsUnloaded rather than at once.
        /// </summary>
        private bool isPlaceDetailsLoaded;
        private bool doRemovePivotsOnUnloaded;

        /// <summary>
        /// Favorite button icon
        /// </summary>
        private static readonly Uri AddFavoriteIconUri = new Uri("Images/icons/appbar.favs.addto.rest.png", UriKind.Relative);
        
        /// <summary>
        /// Unfavorite button icon
        /// </summary>
        private static readonly Uri RemoveFavoriteIconUri = new Uri("Images/icons/appbar.favs.remove.rest.png", UriKind.Relative);

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaceDetails" /> class.
        /// </summary>
        public PlaceDetails()
        {
            this.InitializeComponent();

            // Copies the flow direction from ScreenHelper so the layout follows the app-wide
            // direction setting.
            LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;

            // Hooks TeaserText.LayoutUpdated before the first layout pass so the teaser is trimmed
            // as soon as it has been measured.
            this.TrimTeaserText();

            // Created eagerly so OnNavigatedTo has a model to attach to. CleanupMemory may later
            // null it, and OnNavigatedTo then builds a new one.
            placesModel = new PlacesViewModel();

            // These two handlers track whether the page is loaded, for deferred pivot removal.
            // UnbindEvents does not detach them, unlike the navigation-time handlers.
            this.Loaded += this.OnPlaceDetailsLoaded;
            this.Unloaded += this.OnPlaceDetailsUnloaded;
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Gets or sets a value indicating the current recommended place page counter for UI purposes
        /// </summary>
        public static int RecommendedPageCounter
        {
            // Static, so it is shared by every PlaceDetails instance. A page increments it when it
            // adds its nearby pivot, and CleanupMemory decrements it (never below 0), so it counts
            // nested pages that show a nearby pivot.
            get;
            set;
        }

        /// <summary>
        /// OnNavigatedTo event-handling method
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Captured before NavigationMessage.Current is cleared below. It is reused later to
            // decide whether the marker is hidden for protocol or tile entry.
            bool isMessage = NavigationMessage.Current is PlaceDetailsNavigationMessage;

            // With no fresh message and none in memory, the page instance is new after
            // tombstoning. The message is reloaded from storage under the tombstoneId query key.
            if (!isMessage && this.navigationMessage == null)
            {
                // restore state after tombstoning
                this.RestoreTombstoneNavigationMessage();
            }

            // On Back, the shared slot may hold the result returned by the collections or edit
            // page that this page navigated to.
            CollectionsListNavigationMessage messageFromCollectionsPage = NavigationMessage.Current as CollectionsListNavigationMessage;
            EditPlaceNavigationMessage messageFromEditPage = NavigationMessage.Current as EditPlaceNavigationMessage;
            if (e.NavigationMode == NavigationMode.Back)
            {
                // update the page to use the new breadcrumbs returned from the editor page
                if (messageFromCollectionsPage != null && messageFromCollectionsPage.Result != null && !messageFromCollectionsPage.IsFailed)
                {
                    // The collections page returns a place object that must keep the location
                    // already shown here. When both results are AdPlace, the returned one gets the
                    // current Location before it replaces navigationMessage.Result.
                    AdPlace searchResult = messageFromCollectionsPage.Result as AdPlace;
                    AdPlace currentResult = this.navigationMessage.Result as AdPlace;
                    if (currentResult != null && searchResult != null)
                    {
                        //update location
                        searchResult.Location = currentResult.Location;
                    }
                    
                    this.navigationMessage.Result = messageFromCollectionsPage.Result;

                    if (this.placesModel == null)
                    {
                        this.placesModel = new PlacesViewModel();
                    }

                    //a null placeofinterest in CollectionListMessage doesn't mean it has not changed;
                    //but if placeofinterest is not null in CollectionListMessage it means it has been updated
                    //by choosing a collection in SelectCollection
                    this.placesModel.Place = messageFromCollectionsPage.Result as Place ?? this.placesModel.Place;
                }
                else if (messageFromEditPage != null && messageFromEditPage.Result != null)
                {
                    if (this.placesModel == null)
                    {
                        // A new model is built from the edited place only when none exists. An
                        // existing model keeps its Place, and only the title notification below
                        // runs.
                        this.placesModel = new PlacesViewModel() { Place = messageFromEditPage.Result as Place };
                    }

                    // Passes a null sender and null arguments to the model's
                    // NotifyPlaceTitlePropertyChanged, so the model is notified after returning
                    // from the editor.
                    this.OnPlacePropertyChanged(null, null);
                }

                // Every return to this page via Back records the place as recent again, whether or
                // not a child page returned a result.
                this.placesModel.SaveAsRecent();
            }
            else
            {
                // For any mode other than Back, a fresh message in the shared slot wins. Otherwise
                // the message already held by this instance is kept.
                navigationMessage = NavigationMessage.Current as PlaceDetailsNavigationMessage ?? this.navigationMessage;
            }
            
            //legacy fixup
            NavigationMessage.Current = null;
            // The shared slot was cleared just above so the next page does not consume a stale
            // message. The mode is stored for OnPlaceLoaded and OnNavigatedFrom, which run later.
            this.navigationMode = e.NavigationMode;

            base.OnNavigatedTo(e);
            
            MapService mapService = MapService.Current;

            //disable long-press while on details page
            if (mapService.MapControl != null)
            {
                // Long-press on the shared map control is turned off while details are shown and
                // turned back on in OnNavigatedFrom.
                MapService.Current.MapControl.IsLongPressEnabled = false;
            }

            // Each subscription here is removed before it is added, so repeated navigations to the
            // same instance never attach a handler twice.
            PlaceService.Current.ResultReceived -= this.OnPlacesResultReceived;
            PlaceService.Current.ResultReceived += this.OnPlacesResultReceived;
            this.Loaded -= this.OnPageLoaded;
            this.Loaded += this.OnPageLoaded;

            if (this.placesModel == null)
            {
                this.placesModel = new PlacesViewModel();
            }

            if (this.placesModel != null)
            {
                this.placesModel.DataFetched -= this.OnPlaceLoaded;
                this.placesModel.DataFetched += this.OnPlaceLoaded;

                this.placesModel.RecommendationsLoaded -= this.OnRecommendationsLoaded;
                this.placesModel.RecommendationsLoaded += this.OnRecommendationsLoaded;
                
                // Recommendations may have arrived before this subscription, for example when
                // returning to a kept instance. In that case the handler is run once by hand so
                // the nearby pivot is still added.
                if (this.placesModel != null && this.placesModel.PlacesRecommended != null && this.placesModel.PlacesRecommended.Any())
                {
                    this.OnRecommendationsLoaded(null, null);
                }
            
                // Sets the model's MinimapLoaded flag right away, without waiting for the mini
                // map's Completed event. The subscription below only repeats it on later
                // completions.
                this.OnMiniMapCompleted(this.MiniMap, EventArgs.Empty);

                this.MiniMap.Completed -= this.OnMiniMapCompleted;
                this.MiniMap.Completed += this.OnMiniMapCompleted;
            }
            
            // A model that is not yet loaded gets the navigation message and pivot building
            // starts. An already loaded model, as on a return to a kept page, only needs its place
            // bindings, screen info and pin state refreshed in the else branch.
            if (this.placesModel == null || !this.placesModel.IsLoaded)
            {
                if (this.navigationMessage == null)
                {
                    // Last fallback: the message is parsed from the page URI when neither the
                    // shared slot nor tombstone storage supplied one.
                    this.navigationMessage = new PlaceDetailsUriMapper().HandleQueryString(e.Uri);
                }

                if (this.placesModel != null)
                {
                    if (!this.placesModel.IsLoaded)
                    {
                        // One-shot subscription; OnPlaceModelLoaded detaches itself on its first
                        // call.
                        this.placesModel.Loaded -= this.OnPlaceModelLoaded;
                        this.placesModel.Loaded += this.OnPlaceModelLoaded;
                    }
                }

                if (this.navigationMessage != null)
                {
                    if (this.placesModel != null)
                    {
                        // if we are coming from protocols or tiles, the minimap should be hidden
                        // always if the place is new, favorits are handled by the view model
                        if (NokiaUriMapper.EntryPoint == AppEntrypoint.Protocol || NokiaUriMapper.EntryPoint == AppEntrypoint.Tile)
                        {
                            // The marker is suppressed only when the navigation was not started by
                            // the app itself and a fresh message arrived. Messages restored from
                            // storage or from the URI keep HasMarker.
                            if (!e.IsNavigationInitiator && isMessage)
                            {
                                this.navigationMessage.HasMarker = false;
                            }
                        }

                        // The model receives the message before it becomes the DataContext, so
                        // bindings first see a model that already has its request.
                        this.placesModel.Message = this.navigationMessage;
                    }

                    base.DataContext = this.placesModel;
                    // Has no effect until OnPageLoaded sets pageIsLoaded. It is called again from
                    // there and after each data fetch, and it adds only missing pivots.
                    this.AddDynamicPivotPages();
                }
            }
            else
            {
                // The loaded place is re-subscribed so title changes keep reaching the model. The
                // handler is detached again in OnNavigatedFrom.
                this.placesModel.Place.PropertyChanged -= this.OnPlacePropertyChanged;
                this.placesModel.Place.PropertyChanged += this.OnPlacePropertyChanged;

                this.UpdateScreenInfo();
                this.placesModel.UpdatePinState();
            }

            if (this.PlacePivot != null)
            {
                // The pivot is locked while an item loads and unlocked once it has loaded, so the
                // selection cannot move in between. These handlers are attached only while the
                // page is navigated to.
                this.PlacePivot.LoadingPivotItem -= this.OnPlacePivotLoadingPivotItem;
                this.PlacePivot.LoadedPivotItem -= this.OnPlacePivotLoadedPivotItem;
                this.PlacePivot.LoadingPivotItem += this.OnPlacePivotLoadingPivotItem;
                this.PlacePivot.LoadedPivotItem += this.OnPlacePivotLoadedPivotItem;
            }
        }

        /// <summary>
        /// OnNavigatingFrom event-handling method
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Opens the window in which CleanupMemory must not dispose the model synchronously.
            // OnNavigatedFrom closes it.
            this.isNavigatingFrom = true;
            base.OnNavigatingFrom(e);
        }
        
        /// <summary>
        /// OnNavigatedFrom event-handling method
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.isNavigatingFrom = false;
            base.OnNavigatedFrom(e);
            // Detached here in case the first layout pass after Loaded has not run yet.
            this.LayoutUpdated -= this.OnAfterPageLoadedLayoutUpdated;

            if (this.PlacePivot != null)
            {
                this.PlacePivot.LoadingPivotItem -= this.OnPlacePivotLoadingPivotItem;
                this.PlacePivot.LoadedPivotItem -= this.OnPlacePivotLoadedPivotItem;
            }

            //enable long-press again when leaving the details page
            if (MapService.Current.MapControl != null)
            {
                MapService.Current.MapControl.IsLongPressEnabled = true;
            }

            if (this.placesModel != null)
            {
                //reset related flags
                this.placesModel.FetchingEditorials = this.placesModel.FetchingReviews = this.placesModel.FetchingImages = false;
                // Outstanding model requests are cancelled and the fetching flags reset, so a
                // later return does not start from stale in-progress states.
                this.placesModel.CancelAllRequests();

                if (this.placesModel.Place != null)
                {
                    Place place = this.placesModel.Place;
                    MapControl control = MapService.Current.MapControl;

                    place.PropertyChanged -= this.OnPlacePropertyChanged;

                    // Becomes true when the map's open info bubble relates to this place and was
                    // adjusted. The block after the branches then republishes the stored map
                    // message with the updated place.
                    bool replacedMarker = false;
                    //page opened from an external entry point with an empty back stack: hand the marker over to the map
                    if (navigationMode == NavigationMode.New &&
                        NokiaUriMapper.EntryPoint != AppEntrypoint.Main &&
                        !base.NavigationService.BackStack.Any() &&
                        Application.Current is App &&
                        place.IsValid())
                    {
                        // Opened freshly from an entry point other than Main with an empty back
                        // stack and a valid place. A default map message is stored with the
                        // place's location, bounding box and bubble, at the map control's zoom or
                        // the default zoom when there is no control. The bubble is a favorite
                        // bubble or a plain place bubble depending on IsFavorite.
                        BubbleMarker bubbleData = place.IsFavorite
                            ? place.GetFavoriteInfoBubbleData(false)
                            : place.GetPlaceInfoBubbleData();

                        if (this.placesModel.IsPanAndScanPlace)
                        {
                            // A pan-and-scan place's bubble is stored without a marker image.
                            bubbleData.MarkerImage = null;
                        }

                        Storage.SetState(new DefaultMapNavigationMessage(false, control != null ? control.ZoomLevel : OneWorld.Map.DefaultZoom, place.Location, place.BoundingBox, bubbleData));
                    }
                    else
                    {
                        // Back navigation with a bubble open on the map that is not the
                        // my-position bubble. The bubble's marker is adjusted to the place's
                        // current favorite state, unless the shared slot holds a failed ads
                        // message.
                        if (e.NavigationMode == NavigationMode.Back &&
                            control != null && control.IsInfoBubbleOpen &&
                            !(control.InfoBubbleData is MyPositionInfoBubbleData))
                        {
                            // ignore the panAndScan for a failed sync, save as the last one
                            if (!(NavigationMessage.Current is AdsNavigationMessage) ||
                                !((AdsNavigationMessage)NavigationMessage.Current).IsFailed)
                            {
                                // The bubble data open now is captured so the one-shot listener
                                // removes only that object from the pin layer when its bubble
                                // closes. The listener then detaches itself on the first state
                                // change, whatever it is.
                                IFlippable currentInfoBubbleData = control.InfoBubbleData;
                                EventHandler<InfoBubbleStatusEventArgs> listener = null;
                                listener = new EventHandler<InfoBubbleStatusEventArgs>(delegate(object sender, InfoBubbleStatusEventArgs args)
                                {
                                    control.InfoBubbleOpenStateChanging -= listener;
                                    if (args != null &&
                                        args.Action == InfoBubbleStatusEventArgs.Status.Closed &&
                                        args.MapObject == currentInfoBubbleData)
                                    {
                                        PinLayer.MapObjects.Remove((IMapObject)args.MapObject);
                                    }
                                });

                                // The place is no longer a favorite but the bubble is a favorite
                                // bubble: its marker image is dropped and the listener is
                                // attached.
                                if (!place.IsFavorite)
                                {
                                    var bubbleData = control.InfoBubbleData as FavoriteInfoBubbleData;
                                    if (bubbleData != null)
                                    {
                                        bubbleData.MarkerImage = null;
                                        control.InfoBubbleOpenStateChanging += listener;
                                    }
                                }
                                else
                                {
                                    // The place is a favorite but the bubble is a reverse-geocode
                                    // bubble: it gets the same treatment.
                                    var revGeoData = control.InfoBubbleData as RevGeoInfoBubbleData;
                                    if (revGeoData != null)
                                    {
                                        revGeoData.MarkerImage = null;
                                        control.InfoBubbleOpenStateChanging += listener;
                                    }
                                }

                                // Set even when neither bubble type matched, so the route-flag
                                // check below is skipped whenever this branch was entered.
                                replacedMarker = true;
                            }
                        }

                        // A route-flag bubble showing this same place keeps its marker. Only its
                        // favorite id and title are synced when the favorite state differs.
                        if (!replacedMarker &&
                            e.NavigationMode == NavigationMode.Back &&
                            control != null && control.IsInfoBubbleOpen &&
                            control.InfoBubbleData is RouteFlagData &&
                            place.Equals(((RouteFlagData)control.InfoBubbleData).SearchResult))
                        {
                            if (place.IsFavorite != ((RouteFlagData)control.InfoBubbleData).SearchResult.IsFavorite)
                            {
                                RouteFlagData rfd = control.InfoBubbleData as RouteFlagData;
                                rfd.SearchResult.FavoriteId = place.FavoriteId;
                                // The favorite title is cleared when the place is not a favorite.
                                rfd.SearchResult.FavoriteTitle = place.IsFavorite ? place.FavoriteTitle : null;
                            }

                            replacedMarker = true;
                        }
                    }

                    if (replacedMarker)
                    {
                        // If storage holds a map message and the open bubble is a place bubble for
                        // this place, the message is taken out of storage. Its bubble title is
                        // synced and it is republished through NavigationMessage.Current.
                        MapNavigationMessage currentMessage = Storage.GetState() as MapNavigationMessage;
                        PlaceInfoBubbleData currentbubbleData = control.InfoBubbleData as PlaceInfoBubbleData;
                        if (currentMessage != null &&
                            currentbubbleData != null && place.Equals(currentbubbleData.SearchResult))
                        {
                            Storage.SetState(null);

                            // The bubble now references this place instance, so it carries the
                            // latest favorite and title fields.
                            currentbubbleData.SearchResult = place;

                            //if we have the MapNavigationMessage we'll need to also synch the title
                            if (currentMessage.InfoBubbleData != null)
                            {
                                currentMessage.InfoBubbleData.Title = place.PlaceTitle;
                            }
                            NavigationMessage.Current = currentMessage;
                        }
                    }

                    // Pushes the address or icon data that CheckFavoriteStatus found out of date
                    // back to the stored favorite.
                    if (ScbeService.Current != null && this.autoModifyFavorite)
                    {
                        ScbeService.Current.ModifyFavorite(place, false);
                    }
                }
            }

            // State is saved only when navigating forward away from the page. Leaving via Back
            // takes the page out of the journal, and OnRemovedFromJournal clears its state through
            // CleanupMemory.
            if (e.NavigationMode != NavigationMode.Back)
            {
                this.SaveTombstone();
            }
        }

        /// <summary>
        /// Final teardown once the page can no longer be navigated back to. Handlers are detached
        /// first, while placesModel is still set, then the mini map is disposed and CleanupMemory
        /// releases the model and clears stored state.
        /// </summary>
        protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
        {
            base.OnRemovedFromJournal(e);
            this.UnbindEvents();
            this.MiniMap.Dispose();
            this.CleanupMemory();
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);

            bool IsFavorite = this.placesModel.Place.IsFavorite;

            // A favorite that was opened as pan-and-scan leaves a default map message carrying the
            // favorite bubble, so the marker on the map keeps the favorite look after Back.
            if (IsFavorite && navigationMessage != null && navigationMessage.ForceAsPanAndScan)
            {
                // also keep the favorite icon for the marker
                NavigationMessage.Current = new DefaultMapNavigationMessage(false)
                {
                    InfoBubbleData = placesModel.Place.GetFavoriteInfoBubbleData(false)
                };
            }
        }

        protected void DisposeModel()
        {
            // DataContext is cleared before disposal so bindings detach from the model first. The
            // model is disposed only if it implements IDisposable.
            this.DataContext = null;

            var disposable = this.placesModel as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }

        protected void CleanupMemory()
        {
            // The counter is decremented, never below 0, only when FindName on the pivot returns
            // an element named NearbyPivot. For example, 2 becomes 1 and 0 stays 0.
            RecommendedPageCounter = this.PlacePivot.FindName("NearbyPivot") == null ? RecommendedPageCounter : Math.Max(RecommendedPageCounter - 1, 0);

            if (this.PlacePivot != null)
            {
                this.PlacePivot.LoadingPivotItem -= this.OnPlacePivotLoadingPivotItem;
                this.PlacePivot.LoadedPivotItem -= this.OnPlacePivotLoadedPivotItem;
            }

            // While the page is still loaded, pivot removal waits for the Unloaded event.
            // Otherwise the pivots are removed immediately.
            if (isPlaceDetailsLoaded)
            {
                doRemovePivotsOnUnloaded = true;
            }
            else
            {
                this.UnbindPaginations();
            }

            if (this.placesModel == null)
            {
                return;
            }

            this.placesModel.RecommendationsLoaded -= this.OnRecommendationsLoaded;

            // Outside a navigation away, the model is disposed now. During one, disposal waits
            // until the page has unloaded.
            if (!this.isNavigatingFrom)
            {
                this.DisposeModel();
                this.placesModel = null;
            }
            else
            {
                RoutedEventHandler handler = null;
                // One-shot Unloaded handler: it disposes the model once the page leaves the visual
                // tree and then removes itself.
                handler = delegate(object param0, RoutedEventArgs param1)
                {
                    this.DisposeModel();
                    this.placesModel = null;

                    this.Unloaded -= handler;
                };

                this.Unloaded += handler;
            }

            // Removes this page's message key and the fixed pivot and scroll keys.
            ClearTombstone();
        }

        protected void AddNearbyPage()
        {
            // Appends the nearby pivot as the last item, styled by the NearbyPivotTemplate
            // resource. The Name lets CleanupMemory look it up with FindName.
            nearbyPivot = new PivotItem
            {
                Name = "NearbyPivot",
                Header = LocalizedResourceStrings.PLACE_PIVOT_NEARBY_TITLE,
                Style = this.Resources["NearbyPivotTemplate"] as Style
            };

            if (nearbyPivot != null)
            {
                this.PlacePivot.Items.Add(nearbyPivot);
            }
        }

        /// <summary>
        /// Shortens TeaserText until it is at most five line heights tall. On each layout pass that
        /// is still too tall, two characters in front of the closing suffix are removed and layout
        /// is forced again. The handler detaches itself once the text fits.
        /// </summary>
        private void TrimTeaserText()
        {
            EventHandler handler = null;
            handler = delegate(object param0, EventArgs param1)
            {
                // Passes before the text is measured, or with empty text, are skipped. The handler
                // stays attached for later passes.
                if (TeaserText.ActualHeight.Equals(0) || TeaserText.Text.Length.Equals(0))
                {
                    return;
                }

                // A text ending in the two-character …” suffix keeps that suffix; otherwise one
                // trailing character is kept. Example: "abcdef…”" has length 8, so removeIndex = 8
                // - 2 - 2 = 4, and removing 2 characters there drops "ef" to give "abcd…”".
                int quoteStringLength = TeaserText.Text.EndsWith("…”") ? 2 : 1;
                int removeIndex = TeaserText.Text.Length - quoteStringLength - 2;

                // Forcing UpdateLayout raises LayoutUpdated again, which repeats this check until
                // the height fits.
                if (TeaserText.ActualHeight > TeaserText.LineHeight * 5)
                {
                    TeaserText.Text = TeaserText.Text.Remove(removeIndex, 2);
                    TeaserText.UpdateLayout();
                }
                else
                {
                    TeaserText.LayoutUpdated -= handler;
                }
            };

            TeaserText.LayoutUpdated += handler;
        }

        private void OnPlacesResultReceived(object sender, CommunicationResultArgs e)
        {
            // Only review and photo upload results are handled. Other PlaceService results are
            // ignored.
            if (e.RequestType == CommunicationRequestType.UploadReview || e.RequestType == CommunicationRequestType.UploadPhoto)
            {
                this.OnContentUploaded(e);
            }
        }

        /// <summary>
        /// Event handler for mini map is loaded
        /// </summary>
        /// <param name="sender">MiniMap component.</param>
        /// <param name="e">Event arguments.</param>
        private void OnMiniMapCompleted(object sender, EventArgs e)
        {
            if (this.placesModel != null)
            {
                this.placesModel.MinimapLoaded = true;
            }
        }

        /// <summary>
        /// Event handler for loading recommended (nearby) Places
        /// </summary>
        /// <param name="sender">The object that sends the event</param>
        /// <param name="e">Event arguments</param>
        private void OnRecommendationsLoaded(object sender, PlaceRecommendedEventArgs e)
        {
            // Adds at most one nearby pivot per page, and only when recommendations exist and the
            // depth limit allows. Example with the limit 5: at counter 3, 3 + 1 >= 5 is false, so
            // the page is added and the counter becomes 4. On the next nested page, 4 + 1 >= 5
            // stops it.
            if (this.placesModel == null
                || this.placesModel.PlacesRecommended == null
                || this.placesModel.PlacesRecommended.Count < 1
                || RecommendedPageCounter + 1 >= MaxNearbyDeepLength
                || (this.nearbyPivot != null))
            {
                return;
            }

            this.AddNearbyPage();
            RecommendedPageCounter++;
        }

        /// <summary>
        /// Uploaded Review/Rating or Photo event handler
        /// </summary>
        /// <param name="e">Event parameters</param>
        private void OnContentUploaded(CommunicationResultArgs e)
        {
            if (this.placesModel != null)
            {
                // A 202 status means the upload is held for moderation. Instead of waiting for the
                // new item, a notice inside the matching pivot is faded in.
                bool isModerated = 202 == (int)e.StatusCode; // HttpStatusCode.Accepted=202
                // fade-in message dialog after upload success
                if (this.photosPivot != null && e.RequestType == CommunicationRequestType.UploadPhoto)
                {
                    if (isModerated)
                    {
                        this.FadeInPremoderatedText(
                            this.photosPivot, LocalizedResourceStrings.ADDCONTENT_PHOTO_CHINA_MESSAGE);
                    }
                    else if (this.placesModel.Images != null)
                    {
                        // will create one opacity animation at endup of loading items
                        this.placesModel.Images.CollectionChanged -= this.OnViewModelImageCollectionChanged;
                        // Removed before being added so several uploads do not stack handlers. The
                        // image handler also detaches itself on its first call.
                        this.placesModel.Images.CollectionChanged += this.OnViewModelImageCollectionChanged;
                    }
                }
                else if (this.reviewsPivot != null && e.RequestType == CommunicationRequestType.UploadReview)
                {
                    if (isModerated)
                    {
                        this.FadeInPremoderatedText(
                            this.reviewsPivot, LocalizedResourceStrings.ADDCONTENT_REVIEW_CHINA_MESSAGE);
                    }
                    else if (this.placesModel.Reviews != null)
                    {
                        // will create one opacity animation at endup of loading items
                        this.placesModel.Reviews.CollectionChanged -= this.OnViewModelReviewCollectionChanged;
                        // Same re-subscribe pattern. This handler does not detach itself, so it
                        // reacts to each later Add on the reviews collection.
                        this.placesModel.Reviews.CollectionChanged += this.OnViewModelReviewCollectionChanged;
                    }
                }
            }
        }

        private void OnViewModelReviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add events with at least one new item are used, and only the first new item is
            // highlighted.
            if (e.Action != NotifyCollectionChangedAction.Add || e.NewItems.Count <= 0)
            {
                return;
            }

            var reviewsList = CydeNo.UIComponents.Helper.UIHelpers.FindUIElement(
                this.reviewsPivot, typeof(ListBox)) as ListBox;
            // If the new item's text is not in the visual tree yet, the list is hidden until its
            // next Loaded event, then shown, searched again and faded. Otherwise the fade starts
            // right away.
            var lsItem = this.FindReviewListBoxItem(e.NewItems[0] as ReviewContent);
            if (lsItem == null && reviewsList != null)
            {
                reviewsList.Opacity = 0;
                RoutedEventHandler handler = null;
                handler = delegate(object s, RoutedEventArgs args)
                {
                    reviewsList.Loaded -= handler;
                    reviewsList.Opacity = 1;
                    this.FadeTextBlockAccentToNormal(this.FindReviewListBoxItem(e.NewItems[0] as ReviewContent));
                };
                reviewsList.Loaded += handler;
            }
            else
            {
                this.FadeTextBlockAccentToNormal(lsItem);
            }
        }

        /// <summary>
        /// Finds the description TextBlock of the review list item whose Content is the given
        /// review. It walks the ListBoxItem descendants of the reviews list, matching Content by
        /// reference, then the item's TextBlocks, matching Text to the review's Description.
        /// Returns null when the list, the review, the item or the text is not found.
        /// </summary>
        private TextBlock FindReviewListBoxItem(ReviewContent toFind)
        {
            var reviewsList = CydeNo.UIComponents.Helper.UIHelpers.FindUIElement(
                this.reviewsPivot, typeof(ListBox)) as ListBox;
            if (reviewsList != null && toFind != null)
            {
                List<UIElement> items = new List<UIElement>();
                CydeNo.UIComponents.Helper.UIHelpers.GetChildren(reviewsList, typeof(ListBoxItem), ref items);
                for (int i = 0; items != null && i < items.Count; i++)
                {
                    var listBoxItem = items[i] as ListBoxItem;
                    if (listBoxItem != null && listBoxItem.Content == (object)toFind)
                    {
                        List<UIElement> texts = new List<UIElement>();
                        CydeNo.UIComponents.Helper.UIHelpers.GetChildren(listBoxItem, typeof(TextBlock), ref texts);
                        foreach (TextBlock original in texts)
                        {
                            if (original.Text == toFind.Description)
                            {
                                return original;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs on the UI thread through EnsureSync, because upload results can arrive from another
        /// thread. Each TextBlock checked gets wrapping turned on. The first whose text equals the
        /// message is made visible and faded from accent to foreground color, and the search stops
        /// there.
        /// </summary>
        private void FadeInPremoderatedText(UIElement parent, string message)
        {
            // update ui across threads
            this.Dispatcher.EnsureSync(() =>
            {
                List<UIElement> children = new List<UIElement>();
                CydeNo.UIComponents.Helper.UIHelpers.GetChildren(parent, typeof(TextBlock), ref children);

                foreach (var child in children)
                {
                    var textBlock = child as TextBlock;
                    if (textBlock != null)
                    {
                        textBlock.TextWrapping = TextWrapping.Wrap;
                        if (textBlock.Text == message)
                        {
                            textBlock.Visibility = Visibility.Visible;

                            // event coming from uploaded content
                            this.FadeTextBlockAccentToNormal(textBlock);
                            break;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// One-shot: the handler detaches on its first call, whatever the action, so only the first
        /// change after an upload is animated.
        /// </summary>
        private void OnViewModelImageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // make sure we unbind from ViewModel events
            this.placesModel.Images.CollectionChanged -= this.OnViewModelImageCollectionChanged;

            // NewStartingIndex is -1 when no position is given. Only an Add with a real position
            // is animated.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex > -1)
            {
                // just wait for the first query result once we are listening for changes in UI
                ListBox photosList = CydeNo.UIComponents.Helper.UIHelpers.FindUIElement(this.photosPivot, typeof(ListBox)) as ListBox;
                if (photosList != null)
                {
                    // The container of the first new image. If it has not been generated yet,
                    // nothing is animated.
                    ListBoxItem photoListBoxItem = photosList.ItemContainerGenerator.ContainerFromItem(e.NewItems[0]) as ListBoxItem;
                    if (photoListBoxItem != null)
                    {
                        // show opacity animation
                        photoListBoxItem.Opacity = 0;
                        RoutedEventHandler handler = null;
                        // On the list's next Loaded event, the item is shown and its image fades
                        // in on an accent background. Every item's Width and Height bindings are
                        // then set again from their own ParentBinding, which makes them
                        // recalculate.
                        handler = delegate(object s, RoutedEventArgs args)
                        {
                            photoListBoxItem.Opacity = 1;
                            FrameworkElement pd = CydeNo.UIComponents.Helper.UIHelpers.FindDataTemplateRoot(photoListBoxItem);
                            if (pd != null)
                            {
                                this.AnimateNewImage(pd.FindName("ImageBackgroundGrid") as Grid, pd.FindName("ImageSource") as Image);

                                for (int i = 0; i < photosList.Items.Count; i++)
                                {
                                    FrameworkElement itemTemplateRoot = CydeNo.UIComponents.Helper.UIHelpers.FindDataTemplateRoot(photosList.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem);
                                    if (itemTemplateRoot != null)
                                    {
                                        Image itemImage = itemTemplateRoot.FindName("ImageSource") as Image;
                                        if (itemImage != null)
                                        {
                                            // refresh the size bindings of the image
                                            BindingExpression bindingWidth = itemImage.GetBindingExpression(FrameworkElement.WidthProperty);
                                            if (bindingWidth != null)
                                            {
                                                itemImage.SetBinding(FrameworkElement.WidthProperty, bindingWidth.ParentBinding);
                                            }

                                            BindingExpression bindingHeight = itemImage.GetBindingExpression(FrameworkElement.HeightProperty);
                                            if (bindingHeight != null)
                                            {
                                                itemImage.SetBinding(FrameworkElement.HeightProperty, bindingHeight.ParentBinding);
                                            }
                                        }
                                    }
                                }

                                // Detached only when the template root was found. Otherwise the
                                // handler stays for later Loaded events.
                                photosList.Loaded -= handler;
                            }
                        };
                        photosList.Loaded += handler;
                    }
                }
            }
        }

        // fade-out/in message dialog after upload success
        private void FadeTextBlockAccentToNormal(TextBlock textBlock)
        {
            if (textBlock == null)
            {
                return;
            }

            // Five-second fade of the text color from the phone accent color to the normal
            // foreground color. The property path animates the Color of the Foreground brush, so
            // the Foreground must be a SolidColorBrush.
            ColorAnimation fgAnimation = new ColorAnimation
            {
                From = (Color)Application.Current.Resources["PhoneAccentColor"],
                To = (Color)Application.Current.Resources["PhoneForegroundColor"],
                Duration = new Duration(TimeSpan.FromSeconds(5))
            };

            Storyboard storyboard = new Storyboard();
            Storyboard.SetTarget(fgAnimation, textBlock);
            Storyboard.SetTargetProperty(fgAnimation, new PropertyPath("(TextBlock.Foreground).(SolidColorBrush.Color)"));
            storyboard.Children.Add(fgAnimation);

            storyboard.Begin();
        }

        /// <summary>
        /// The grid's accent background stays after the animation. Only the image's opacity
        /// animates, from 0 to 1 over five seconds.
        /// </summary>
        private void AnimateNewImage(Grid g, Image img)
        {
            if (g == null || img == null)
            {
                return;
            }

            // accent background for the newly uploaded image
            SolidColorBrush accentBg = new SolidColorBrush();
            accentBg.Color = (Color)Application.Current.Resources["PhoneAccentColor"];
            g.Background = accentBg;

            Storyboard opacityAnimation = new Storyboard();

            // fade-in the uploaded image
            DoubleAnimation fadeInOpacityAni = new DoubleAnimation
            {
                From = 0.0,
                To = 1.0,
                Duration = new Duration(TimeSpan.FromSeconds(5))
            };
            Storyboard.SetTarget(fadeInOpacityAni, img);
            Storyboard.SetTargetProperty(fadeInOpacityAni, new PropertyPath(UIElement.OpacityProperty));
            opacityAnimation.Children.Add(fadeInOpacityAni);

            opacityAnimation.Begin();
        }

        private void OnPageLoaded(object sender, RoutedEventArgs e)
        {
            // note: the call will stop application from crashing while navigating back to this page
            // seems to be an special case while we mix LayoutUpdated and local storage
            LayoutUpdated -= this.OnAfterPageLoadedLayoutUpdated;
            this.LayoutUpdated += this.OnAfterPageLoadedLayoutUpdated;

            // Pivot pages can be added from now on. Data that arrived before Loaded is picked up
            // by the call below.
            this.pageIsLoaded = true;
            this.AddDynamicPivotPages();
        }

        private void OnAfterPageLoadedLayoutUpdated(object sender, EventArgs e)
        {
            // One-shot: runs on the first layout pass after Loaded and then detaches.
            this.LayoutUpdated -= this.OnAfterPageLoadedLayoutUpdated;
            this.HandleAppBarVisibility();
            // An opacity just below 1 lets page content extend under the system tray while the
            // tray still looks opaque.
            SystemTray.Opacity = 0.9999;
        }

        private void UpdateScreenInfo()
        {
            // also notify all UI controlled bindings
            this.CheckFavoriteStatus();

            PlacesViewModel context = this.placesModel;
            if (context == null)
            {
                return;
            }

            context.UpdateShareButtonEnableState();

            if (context.PlacesRecommended != null)
            {
                // Updated results come back through the callback, which stores them on the model
                // captured above.
                PlacesHelper.UpdateFavoriteInfoToResults(context.PlacesRecommended,
                    (ObservableCollection<SearchResult> results) =>
                    {
                        context.PlacesRecommended = results;
                    });
            }
        }

        private void HandleAppBarVisibility()
        {
            // A missing model counts as visible. The last grid row reserves 72 pixels for the app
            // bar when it is shown and collapses to 0 otherwise.
            this.AppBar.IsVisible = this.placesModel == null || this.placesModel.IsAppBarVisible;
            this.LastRow.Height = this.AppBar.IsVisible ? new GridLength(72) : new GridLength(0);
        }

        private void OnPlaceLoaded(object sender, CommunicationResultArgs e)
        {
            // update ui across threads
            Deployment.Current.Dispatcher.EnsureSync(() =>
            {
                this.AddDynamicPivotPages();

                // Scroll offsets are restored after every fetch, to the stored value or to 0.0
                // when none was stored. The pivot index and the message are restored only when the
                // page was reached via Back.
                this.RestoreScrollsTombstone();

                if (this.navigationMode == NavigationMode.Back)
                {
                    this.RestoreTombstone();
                }

                if (this.placesModel != null)
                {
                    Place p = this.placesModel.Place;

                    // Re-subscribed after each fetch so the current place's title changes reach
                    // the model.
                    p.PropertyChanged -= this.OnPlacePropertyChanged;
                    p.PropertyChanged += this.OnPlacePropertyChanged;

                    this.HandleAppBarVisibility();
                }

                this.UpdateScreenInfo();
            });
        }

        private void OnPlaceDetailsLoaded(object sender, RoutedEventArgs e)
        {
            // Entering the tree cancels any pending deferred pivot removal.
            this.isPlaceDetailsLoaded = true;
            this.doRemovePivotsOnUnloaded = false;
        }

        private void OnPlaceDetailsUnloaded(object sender, RoutedEventArgs e)
        {
            this.isPlaceDetailsLoaded = false;
            if (doRemovePivotsOnUnloaded)
            {
                // Carries out the pivot removal that CleanupMemory deferred while the page was
                // loaded.
                this.UnbindPaginations();
            }
        }

        /// <summary>
        /// Removes each dynamic pivot from the pivot, detaches its pagination handler and nulls the
        /// field so AddDynamicPivotPages could create it again. Removal errors are swallowed so one
        /// failing item does not stop the rest. The nearby pivot has no layout handler to detach.
        /// </summary>
        private void UnbindPaginations()
        {
            if (this.guidesPivot != null)
            {
                try
                {
                    this.PlacePivot.Items.Remove(this.guidesPivot);
                }
                catch
                {
                }

                this.guidesPivot.LayoutUpdated -= this.OnGuidesPivotLayoutUpdated;
                this.guidesPivot = null;
            }

            if (this.photosPivot != null)
            {
                try
                {
                    this.PlacePivot.Items.Remove(this.photosPivot);
                }
                catch
                {
                }

                this.photosPivot.LayoutUpdated -= this.OnPhotosPivotLayoutUpdated;
                this.photosPivot = null;
            }

            if (this.reviewsPivot != null)
            {
                try
                {
                    this.PlacePivot.Items.Remove(this.reviewsPivot);
                }
                catch
                {
                }

                this.reviewsPivot.LayoutUpdated -= this.OnReviewsPivotLayoutUpdated;
                this.reviewsPivot = null;
            }

            if (this.nearbyPivot != null)
            {
                try
                {
                    this.PlacePivot.Items.Remove(this.nearbyPivot);
                }
                catch
                {
                }

                this.nearbyPivot = null;
            }
        }

        private bool DoPagination(ScrollViewer scroller)
        {
            // True when less than half a viewport remains below the visible area. Example: extent
            // 2000 and viewport 800. At offset 900, 900 + 1200 = 2100 > 2000, so more content is
            // requested. At offset 700, 1900 is not greater than 2000.
            return scroller.VerticalOffset + 1.5 * scroller.ViewportHeight > scroller.ExtentHeight;
        }

        private void OnPlacePivotLoadingPivotItem(object sender, PivotItemEventArgs e)
        {
            // Locked here and unlocked in OnPlacePivotLoadedPivotItem.
            this.PlacePivot.IsLocked = true;
        }

        private void OnPlacePivotLoadedPivotItem(object sender, PivotItemEventArgs e)
        {
            this.PlacePivot.IsLocked = false;
        }

        private void AddDynamicPivotPages()
        {
            // Called from OnNavigatedTo, OnPageLoaded and after every fetch. It adds only the
            // pivots still missing, and nothing before Loaded.
            if (this.PlacePivot == null || this.PlacePivot.Items == null || !this.pageIsLoaded)
            {
                return;
            }

            // Contains is false for a null field, but HasRichContentForPivot returns false for any
            // non-null field, so only pivots not yet created can be added.
            bool hasPhotosContent = !this.PlacePivot.Items.Contains(this.photosPivot) && this.HasRichContentForPivot("photos", photosPivot);
            bool hasReviewsContent = !this.PlacePivot.Items.Contains(this.reviewsPivot) && this.HasRichContentForPivot("reviews", reviewsPivot);
            bool hasGuidesContent = !this.PlacePivot.Items.Contains(this.guidesPivot) && this.HasRichContentForPivot("guides", guidesPivot);

            if (hasPhotosContent)
            {
                this.photosPivot = new PivotItem
                {
                    Header = LocalizedResourceStrings.PLACE_PIVOT_PHOTOS_TITLE,
                    Style = (Style)this.Resources["PhotosTemplate"]
                };
            }

            if (hasReviewsContent)
            {
                this.reviewsPivot = new PivotItem()
                {
                    Header = LocalizedResourceStrings.PLACE_PIVOT_REVIEWS_TITLE,
                    Style = (Style)this.Resources["ReviewsPivotTemplate"]
                };
            }

            if (hasGuidesContent)
            {
                this.guidesPivot = new PivotItem
                {
                    Header = LocalizedResourceStrings.PLACE_PIVOT_GUIDES_TITLE,
                    Style = (Style)this.Resources["GuidesPreviewTemplate"]
                };
            }

            // Nothing new to add: returns before the pivot's hit testing is touched.
            if (!(hasPhotosContent || hasReviewsContent || hasGuidesContent))
            {
                return;
            }

            // Hit testing is off during insertion and turned back on afterwards, even when an
            // exception was swallowed.
            this.PlacePivot.IsHitTestVisible = false;
            try
            {
                if (hasPhotosContent)
                {
                    this.PlacePivot.Items.Add(this.photosPivot);
                    this.photosPivot.LayoutUpdated += this.OnPhotosPivotLayoutUpdated;
                    // ApplyTemplate builds the item's visual tree now, so its ScrollViewer can be
                    // found for pagination and scroll restore.
                    this.photosPivot.ApplyTemplate();
                }

                if (hasReviewsContent)
                {
                    this.PlacePivot.Items.Add(this.reviewsPivot);
                    this.reviewsPivot.LayoutUpdated += this.OnReviewsPivotLayoutUpdated;

                    this.reviewsPivot.ApplyTemplate();
                }

                if (hasGuidesContent)
                {
                    this.PlacePivot.Items.Add(this.guidesPivot);
                    this.guidesPivot.LayoutUpdated += this.OnGuidesPivotLayoutUpdated;

                    this.guidesPivot.ApplyTemplate();
                }

                //always keep it at the end if still present
                int nearbyIndx = this.PlacePivot.Items.IndexOf(this.nearbyPivot);
                // Keeps nearby as the last item. Example: items [details, nearby, photos] give
                // nearby index 1 of 3, so it is removed and added again at the end.
                if( nearbyIndx>-1 && nearbyIndx!=this.PlacePivot.Items.Count-1 )
                {
                    this.PlacePivot.Items.RemoveAt(nearbyIndx);
                    this.PlacePivot.Items.Add(this.nearbyPivot);
                }
            }
            catch (Exception)
            {
            }

            this.PlacePivot.IsHitTestVisible = true;
        }

        private bool HasRichContentForPivot(string type, PivotItem pivot)
        {
            // An already created pivot or a missing model or place never counts as having content.
            if (pivot != null || this.placesModel == null || this.placesModel.Place == null)
            {
                return false;
            }

            if (type == "photos")
            {
                PaginableCollection<ImageContent> images = this.placesModel.Place.Images;
                if (images == null)
                {
                    return false;
                }

                // A visible upload indicator counts as content, so the photos pivot appears while
                // a photo is uploading even if the place has no images yet.
                bool hasAtLeast1Image = this.placesModel.UploadingPhotoVisibility == Visibility.Visible;
                bool doShowPhotoPivot = images.Items != null && images.Items.Any();
                return hasAtLeast1Image || doShowPhotoPivot;
            }
            else if (type == "reviews")
            {
                PaginableCollection<ReviewContent> reviews = this.placesModel.Place.Reviews;
                if (reviews == null)
                {
                    return false;
                }

                // Same rule for reviews: a visible review upload indicator or at least one review
                // item.
                bool hasAtLeast1Review = this.placesModel.UploadingReviewVisibility == Visibility.Visible;
                bool doShowReviewPivot = reviews.Items != null && reviews.Items.Any();
                return hasAtLeast1Review || doShowReviewPivot;
            }
            else if (type == "guides")
            {
                // Guides need at least one editorial item. There is no upload case for them.
                return this.placesModel.Place.Editorials != null &&
                       this.placesModel.Place.Editorials.Items != null &&
                       this.placesModel.Place.Editorials.Items.Length > 0;
            }

            // Any other type string has no pivot.
            return false;
        }
        
        #region Save/Restore Tombstone state
        
        /// <summary>
        /// Saves navigation information if the application is tombstoned.
        /// </summary>
        private void SaveTombstone()
        {
            // save tombstone state
            if (this.navigationMessage != null && this.NavigationContext.QueryString.ContainsKey("tombstoneId"))
            {
                // update on tombstonemessage
                // container for forcing pan and scan
                if (this.navigationMessage != null && this.placesModel != null)
                {
                    // The model's pan-and-scan state is copied into the message, so OnBackKeyPress
                    // and a restored page see it.
                    this.navigationMessage.ForceAsPanAndScan = this.placesModel.IsPanAndScanPlace;                   
                }
                Storage.SetTombstoneKey(StorageNavigationMessage + this.NavigationContext.QueryString["tombstoneId"], this.navigationMessage);
            }

            // The pivot index is saved whether or not a tombstoneId is present.
            Storage.SetTombstoneKey(StoragePlacePivotIndex, this.PlacePivot.SelectedIndex);
            
            if (this.guidesPivot != null)
            {
                // A scroll offset is saved only for a pivot that exists and whose ScrollViewer can
                // be found.
                ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.guidesPivot);
                if (scroller != null)
                {
                    Storage.SetTombstoneKey(StorageGuidePageScroller, scroller.VerticalOffset);
                }
            }

            if (this.reviewsPivot != null)
            {
                ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.reviewsPivot);
                if (scroller != null)
                {
                    Storage.SetTombstoneKey(StorageReviewPageScroller, scroller.VerticalOffset);
                }
            }

            if (this.photosPivot != null)
            {
                ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.photosPivot);
                if (scroller != null)
                {
                    Storage.SetTombstoneKey(StoragePhotoPageScroller, scroller.VerticalOffset);
                }
            }
        }
        
        /// <summary>
        /// Restores navigation information if the application is tombstoned.
        /// </summary>
        private void RestoreTombstone()
        {
            try
            {
                // Any exception stops the remaining restore steps and is swallowed. The current
                // SelectedIndex is the default when no index was stored.
                this.RestoreTombstoneNavigationMessage();
                this.PlacePivot.SelectedIndex = Storage.GetTombstoneValue<int>(StoragePlacePivotIndex, this.PlacePivot.SelectedIndex);
                this.RestoreScrollsTombstone();
            }
            catch (Exception)
            {
            }
        }

        private void RestoreTombstoneNavigationMessage()
        {
            try
            {
                if (this.NavigationContext.QueryString.ContainsKey("tombstoneId"))
                {
                    // Reads the message SaveTombstone stored under the same composed key, with
                    // null as the default. Exceptions in this method are swallowed.
                    this.navigationMessage = Storage.GetTombstoneValue(StorageNavigationMessage + this.NavigationContext.QueryString["tombstoneId"], (PlaceDetailsNavigationMessage)null);

                    if (this.navigationMessage.NearbyKey != null || this.navigationMessage.NearbyPlaces != null)
                    {
                        // Stored nearby results are put back into PlaceService's nearby cache
                        // under their key.
                        PlaceService.Current.AddToNearbyCache(this.navigationMessage.NearbyKey, this.navigationMessage.NearbyPlaces);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        private void RestoreScrollsTombstone()
        {
            // Each existing pivot's scroller moves to its stored offset, or to the top (0.0) when
            // none was stored.
            if (this.guidesPivot != null)
            {
                ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.guidesPivot);
                if (scroller != null)
                {
                    scroller.ScrollToVerticalOffset(Storage.GetTombstoneValue(StorageGuidePageScroller, 0.0));
                }
            }

            if (this.reviewsPivot != null)
            {
                ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.reviewsPivot);
                if (scroller != null)
                {
                    scroller.ScrollToVerticalOffset(Storage.GetTombstoneValue(StorageReviewPageScroller, 0.0));
                }
            }

            if (this.photosPivot != null)
            {
                ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.photosPivot);
                if (scroller != null)
                {
                    scroller.ScrollToVerticalOffset(Storage.GetTombstoneValue(StoragePhotoPageScroller, 0.0));
                }
            }
        }

        /// <summary>
        /// Deletes the backing store values saved to support this state management.
        /// </summary>
        private void ClearTombstone()
        {
            if (this.NavigationContext.QueryString.ContainsKey("tombstoneId"))
            {
                // Clears this instance's message key, then the fixed pivot and scroll keys.
                Storage.ClearTombstoneKey(StorageNavigationMessage + this.NavigationContext.QueryString["tombstoneId"]);
            }

            Storage.ClearTombstoneKey(StoragePlacePivotIndex);
            Storage.ClearTombstoneKey(StoragePhotoPageScroller);
            Storage.ClearTombstoneKey(StorageReviewPageScroller);
            Storage.ClearTombstoneKey(StorageGuidePageScroller);
        }

        #endregion
        
        /// <summary>
        /// Tap event-handling method for reviews showmore link
        /// </summary>
        /// <param name="sender">The object that sends the event</param>
        /// <param name="e">Event arguments</param>
        private void OnReviewTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A tap on a review opens its source link in the web browser when the web link is
            // visible. Otherwise it expands the description to full height and hides the show-more
            // link.
            var stack = sender as StackPanel;
            if (stack == null)
            {
                return;
            }

            TextBlock reviewShowMoreInWeb = stack.FindName("reviewShowMoreInWeb") as TextBlock;
            if (reviewShowMoreInWeb == null)
            {
                return;
            }

            if (reviewShowMoreInWeb.Visibility == Visibility.Visible)
            {
                TextBlock src = e.OriginalSource as TextBlock;
                if (src != null)
                {
                    ReviewContent review = src.DataContext as ReviewContent;
                    if (review != null) 
                    {
                        Microsoft.Phone.Tasks.WebBrowserTask task = new Microsoft.Phone.Tasks.WebBrowserTask();
                        task.Uri = new System.Uri(review.Via.Href);
                        task.Show();
                    }
                }
            }
            else
            {
                TextBlock reviewDescription = stack.FindName("reviewDescription") as TextBlock;
                if (reviewDescription == null)
                {
                    return;
                }

                // Removing the height cap shows the whole description.
                reviewDescription.MaxHeight = double.PositiveInfinity;

                TextBlock reviewShowMore = stack.FindName("reviewShowMore") as TextBlock;
                if (reviewShowMore == null)
                {
                    return;
                }

                reviewShowMore.Visibility = Visibility.Collapsed;
            }
        }

        private void OnReviewDescriptionSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var textBlock = sender as TextBlock;
            if (textBlock == null)
            {
                return;
            }

            // The parent is a StackPanel that contains the review's named TextBlocks.
            var grid = textBlock.Parent as StackPanel;
            if (grid == null)
            {
                return;
            }

            // The show-more link is visible only when the description's MaxHeight is below its
            // ActualHeight and the web link is collapsed. A review with a web link never shows it.
            var moreInWeb = grid.FindName("reviewShowMoreInWeb") as TextBlock;
            if (moreInWeb == null)
            {
                return;
            }

            ((TextBlock)grid.FindName("reviewShowMore")).Visibility = textBlock.MaxHeight < textBlock.ActualHeight &&
                                                         moreInWeb.Visibility == Visibility.Collapsed
                                                            ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnReviewsPivotLayoutUpdated(object sender, EventArgs e)
        {
            // Runs on every layout pass of the reviews pivot, so GetMoreContent can be called
            // repeatedly while the view stays near the end.
            if (this.reviewsPivot != null)
            {
                ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.reviewsPivot);
                if (scroller != null && this.DoPagination(scroller) && this.placesModel != null)
                {
                    this.placesModel.GetMoreContent(typeof(ReviewContent));
                }
            }
        }

        private void OnPhotosPivotLayoutUpdated(object sender, EventArgs e)
        {
            // Same pagination rule for photos, requesting ImageContent.
            if (this.photosPivot != null)
            {
                ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.photosPivot);
                if (scroller != null && this.DoPagination(scroller) && this.placesModel != null)
                {
                    this.placesModel.GetMoreContent(typeof(ImageContent));
                }
            }
        }

        private void OnGuidesPivotLayoutUpdated(object sender, EventArgs e)
        {
            // Same pagination rule for guides, requesting EditorialContent.
            ScrollViewer scroller = CydeNo.UIComponents.Helper.UIHelpers.FindScrollViewer(this.guidesPivot);
            if (scroller != null && this.DoPagination(scroller) && this.placesModel != null)
            {
                this.placesModel.GetMoreContent(typeof(EditorialContent));
            }
        }
        
        #region Application toolbar and menu support

        private void OnPinAppBarButtonClick(object sender, EventArgs e)
        {
            // Pins the place; the mini map is passed to the model's PinPlace.
            this.placesModel.PinPlace(this.MiniMap);
        }
       
        private void OnFavoriteAppBarButtonClicked(object sender, EventArgs e)
        {
            // Disabled until the action finishes. The cancel path in RemoveFromFavorites,
            // CheckFavoriteStatus or UpdateFavoriteStatus enables it again.
            this.placesModel.IsFavoriteButtonEnabled = false;

            // The current icon decides the action: the remove icon means the place is already a
            // favorite.
            if (FavoriteAppBarButton.IconUri.Equals(RemoveFavoriteIconUri))
            {
                this.RemoveFromFavorites();
                return;
            }

            this.CollectPlace();
        }

        private async void RemoveFromFavorites()
        {
            // Cancel in the confirmation dialog re-enables the button and changes nothing.
            if (MessageBox.Show(LocalizedResourceStrings.DIALOG_REMOVEPLACE_MESSAGE, LocalizedResourceStrings.DIALOG_REMOVEPLACE_TITLE, MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                this.placesModel.IsFavoriteButtonEnabled = true;
                return;
            }

            // After removal, the status is re-checked without refreshing the mini map icon, the
            // place is recorded as recent and a sync check is triggered, whatever the result.
            ScbeResultArgs response = await ScbeService.Current.RemoveFavoriteAsync(placesModel.Place, true);
            CheckFavoriteStatus(false);
            placesModel.SaveAsRecent();
            ScbeService.Current.CheckIfSyncPossible();
            if (!response.Failed)
            {
                // On success, the open place bubble on the map gets a new MarkerImage.
                var placeBubbleData = MapService.Current.MapControl != null ? MapService.Current.MapControl.InfoBubbleData as PlaceInfoBubbleData : null;
                if (placeBubbleData != null)
                {
                    placeBubbleData.MarkerImage = new MarkerImage();
                }
            }
        }
        
        private void CollectPlace()
        {
            Place place = this.placesModel.Place;
            if (place == null)
            {
                return;
            }

            // Sign-in is flagged on the outgoing message when no account is signed in.
            bool doRequireSignin = HERE.Account.Phone.AccountManager.AccountService.SignedInAccount == null;

            // Counts categories whose Id is not in PlacesHelper.AddressCategories. Null categories
            // or a count of zero send the place to the edit page; otherwise it goes to the
            // collections list. For example, a place whose only category is an address category
            // opens the editor.
            bool hasNoNonAddress = place.Categories == null || place.Categories.Count(c=>!CydeNo.UIComponents.Helper.PlacesHelper.AddressCategories.Contains(c.Id)) == 0;
            if (hasNoNonAddress)
            {
                NavigationMessage.Current = new EditPlaceNavigationMessage(place, true) { IsSignInRequired = doRequireSignin };
                base.NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/EditPlacePage.xaml", UriKind.Relative));
            }
            else
            {
                NavigationMessage.Current = new CollectionsListNavigationMessage(place) { IsSignInRequired = doRequireSignin };
                base.NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/CollectionsListPage.xaml", UriKind.Relative));
            }

        }

        private void OnCollectionsItemTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Opens the collections list for the current place. Its result is picked up by
            // OnNavigatedTo on Back.
            NavigationMessage.Current = new CollectionsListNavigationMessage(placesModel.Place);
            base.NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/CollectionsListPage.xaml", UriKind.Relative));
        }

        private void OnFavoriteEditClicked(object sender, EventArgs e)
        {
            // Opens the editor for the existing favorite. Its result is picked up by OnNavigatedTo
            // on Back.
            NavigationMessage.Current = new EditPlaceNavigationMessage(placesModel.Place, false);
            base.NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/EditPlacePage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Async void, so callers continue before it finishes. It asks ScbeService for the stored
        /// favorite matching the place and applies the answer only if it still equals the current
        /// place.
        /// </summary>
        private async void CheckFavoriteStatus(bool refreshIcon = true)
        {
            ScbeResultArgs result = null;
            if (ScbeService.Current != null)
            {
                if (this.placesModel != null && this.placesModel.Place != null)
                {
                    result = await ScbeService.Current.CheckFavoriteStatusAsync(this.placesModel.Place);
                }
            }

            if (result == null)
            {
                return;
            }
            
            // Re-read after the await, because CleanupMemory may have nulled the model in the
            // meantime.
            Place place = this.placesModel != null ? this.placesModel.Place : null;
            var sResult = result.Data as SearchResult;
            
            if (sResult == null || place == null || !sResult.Equals(place))
            {
                return;
            }

            if (!result.Failed)
            {
                // A place with no location, title or href is filled from the stored favorite.
                if (place.Location == null && string.IsNullOrEmpty(place.Title) && string.IsNullOrEmpty(place.Href) )
                {
                    place.CopySearchResultInfo(sResult);
                }

                bool hasAddress = !Address.IsNullOrEmpty(place.Address);
                // Directions are enabled once the place has an address.
                if (hasAddress && this.GetDirectionsButton != null && !this.GetDirectionsButton.IsEnabled)
                {
                    this.GetDirectionsButton.IsEnabled = true;
                }

                place.FavoriteId = sResult.FavoriteId;
                place.FavoriteTitle = sResult.FavoriteTitle;

                // The collections come from the favorite service, not from the returned result.
                place.Collections = CydeNo.Services.ScbeService.Current.GetAllCollectionsForFavorite(place);

                // updateAddress is true when the place has an icon base URL that differs from the
                // stored one. updateCategories is true when the place has an address that compares
                // unequal to the stored address.
                bool updateAddress = !string.IsNullOrEmpty(place.IconBaseUrl) && place.IconBaseUrl != sResult.IconBaseUrl;
                bool updateCategories = hasAddress && place.Address.CompareTo(sResult.Address) != 0;

                // Either difference makes OnNavigatedFrom write the place back through
                // ModifyFavorite.
                this.autoModifyFavorite = updateAddress ? true : updateCategories;

                if (updateCategories || updateAddress)
                {
                    if (updateCategories)
                    {
                        sResult.Address = place.Address;
                    }

                    if (updateAddress)
                    {
                        sResult.IconBaseUrl = place.IconBaseUrl;

                        // Categories are copied onto the stored result only when it has none and
                        // the place has some.
                        if (place.Categories != null && place.Categories.Length > 0)
                        {
                            if (sResult.Categories == null || sResult.Categories.Length == 0)
                            {
                                sResult.Categories = place.Categories;
                            }
                        }
                    }
                }

                // RemoveFromFavorites passes false here to skip refreshing the mini map icon.
                if (refreshIcon)
                {
                    MiniMap.RefreshIcon();
                }

                this.UpdateFavoriteStatus(sResult.IsFavorite);
            }

            // Re-enabled even when the check failed, but not when one of the early returns above
            // was taken.
            this.placesModel.IsFavoriteButtonEnabled = true;
        }

        /// <summary>
        /// Unbinds Silverlight's associated events
        /// </summary>
        private void UnbindEvents()
        {
            // Detaches the page, mini map, model, place, collection and PlaceService handlers. It
            // runs from OnRemovedFromJournal before CleanupMemory releases the model.
            this.Loaded -= this.OnPageLoaded;
            this.LayoutUpdated -= this.OnAfterPageLoadedLayoutUpdated;
            this.MiniMap.Completed -= this.OnMiniMapCompleted;

            if (this.placesModel != null)
            {
                this.placesModel.Loaded -= this.OnPlaceModelLoaded;
                this.placesModel.RecommendationsLoaded -= this.OnRecommendationsLoaded;

                if (this.placesModel.Images != null)
                {
                    this.placesModel.Images.CollectionChanged -= this.OnViewModelImageCollectionChanged;
                }

                if (this.placesModel.Place != null)
                {
                    this.placesModel.Place.PropertyChanged -= this.OnPlacePropertyChanged;
                }

                if (this.placesModel.Reviews != null)
                {
                    this.placesModel.Reviews.CollectionChanged -= this.OnViewModelReviewCollectionChanged;
                }
            }
            
            PlaceService.Current.ResultReceived -= this.OnPlacesResultReceived;
        }
        
        private void OnPlaceModelLoaded(object sender, EventArgs property)
        {
            if (this.placesModel != null)
            {
                // One-shot: detaches itself, then refreshes the screen info if the model reports
                // loaded with a place.
                this.placesModel.Loaded -= this.OnPlaceModelLoaded;
                Place place = this.placesModel.Place;
                if (this.placesModel.IsLoaded && place != null)
                {
                    this.UpdateScreenInfo();
                }
            }
        }

        private void OnPlacePropertyChanged(object sender, PropertyChangedEventArgs property)
        {
            // Forwards place changes to the model. Once the model is gone, the sending place is
            // unsubscribed from this handler instead.
            if (this.placesModel != null)
            {
                this.placesModel.NotifyPlaceTitlePropertyChanged(sender, property);
            }
            else
            {
                SearchResult place = sender as SearchResult;
                if (place != null)
                {
                    place.PropertyChanged -= this.OnPlacePropertyChanged;
                }
            }
        }

        private void UpdateFavoriteStatus(bool isFavorite)
        {
            // update the ids in the nearby result set
            if (this.placesModel.NearbyPlaceResults != null)
            {
                foreach (var res in this.placesModel.NearbyPlaceResults.Where(res => res.Id == this.placesModel.Place.Id))
                {
                    res.FavoriteId = this.placesModel.Place.FavoriteId;
                    res.FavoriteTitle = this.placesModel.Place.FavoriteTitle;
                    break;
                }
            }

            // The icon and text switch between add and remove. The menu is enabled only for
            // favorites.
            this.FavoriteAppBarButton.IconUri = isFavorite ? RemoveFavoriteIconUri : AddFavoriteIconUri;
            this.AppBar.IsMenuEnabled = isFavorite;
            this.FavoriteAppBarButton.Text = isFavorite ? AppResources.MENU_ITEM_REMFAV : AppResources.MENU_ITEM_ADDFAV;
            this.placesModel.IsFavoriteButtonEnabled = true;
        }
        #endregion
    }
}
