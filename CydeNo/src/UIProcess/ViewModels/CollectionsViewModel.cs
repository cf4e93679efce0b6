/*
 * Drives a collections page that lists the user's collections and shows the places inside the one
 * that is open, both as a list and on the map. The list is built from the recent places, the
 * collections and favorites fetched through the scbe manager, and an Unsorted entry. UpdateState
 * then picks the page view from what has been fetched and from the FTU setting. Events from the
 * scbe manager, the recent list, the account and the map theme arrive through handlers that
 * BindEvents attaches in the constructor and UnbindEvents removes in Dispose. Those handlers
 * rebuild the list and refresh the open collection when the change touches it. A progress
 * indicator reports sync activity and then shows the last-synced text, which a 5000 ms timer
 * hides. PageLoaded must run before NavigateToSignIn so that a navigation service is stored.
 */
namespace CydeNo.UIProcess.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Device.Location;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using HERE.Account;
    using HERE.Account.Phone;
    using i18n;
    using Microsoft.Phone.Shell;
    using CydeNo.i18n;
    using OneWorld;
    using Services;
    using Services.Entities;
    using Services.Entities.Place;
    using UIComponents;
    using UIComponents.ExpCompHeaders;
    using UIComponents.Helper;
    using UIComponents.InfoBubble.Data;
    using static UIComponents.MapEngines.NMAA.AppLayers;
    using UIProcess.Commands;
    using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

    /// <summary>
    /// ViewModel for collections.
    /// </summary>
    internal class CollectionsViewModel : LiveSightViewModelBase, ICollectionsViewModel
    {
        #region Constants
        /// <summary>
        /// Property names used when raising change notifications for the page state and the open
        /// collection. They are internal, so other types in the assembly can read them.
        /// </summary>
        internal const string PageStatePropertyName = "PageState";
        internal const string CurrentCollectionPropertyName = "CurrentCollection";
        /// <summary>
        /// ArResultFilter keeps at most this many markers, the nearest ones. It hides every other
        /// marker it was given.
        /// </summary>
        private const int MaxArResults = 25;
        /// <summary>
        /// Interval of syncTimer, in milliseconds. The last-synced text stays visible this long, 5
        /// seconds, before OnSyncTimerFinished hides the indicator.
        /// </summary>
        private const int SyncMessageDelay = 5000;
        /// <summary>
        /// Group headers are shown only when the results are sorted by name and there are at least
        /// this many. For example, 20 results sorted by name show headers, while 19 do not.
        /// </summary>
        private const int MinJumpListItems = 20;
        /// <summary>
        /// Opacity used while the sync indicator shows a message. HideProgressIndicator sets it
        /// back to 0.
        /// </summary>
        private const double ProgressIndicatorActiveOpacity = 0.65;
        private const string IsLoadingTextVisiblePropertyName = "IsLoadingTextVisible";
        #endregion

        #region Fields
        /// <summary>
        /// API for communication with ScbeService.
        /// </summary>
        private readonly IScbeManager scbeManager;

        /// <summary>
        /// The _timer.
        /// </summary>
        private readonly DispatcherTimer syncTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SyncMessageDelay) };

        /// <summary>
        /// The _sync progress indicator.
        /// </summary>
        private readonly ProgressIndicator syncProgressIndicator = new ProgressIndicator();

        /// <summary>
        /// The _navigation service.
        /// </summary>
        private System.Windows.Navigation.NavigationService navigationService;

        /// <summary>
        /// The _areScbeCollectionsAvailable.
        /// </summary>
        private bool areScbeCollectionsAvailable;

        /// <summary>
        /// The _isSyncing.
        /// </summary>
        private bool isSyncing;

        /// <summary>
        /// The _isCurrentCollectionUpdating.
        /// </summary>
        private bool isCurrentCollectionUpdating;

        /// <summary>
        /// The _progressIndicatorOpacity.
        /// </summary>
        private double progressIndicatorOpacity;

        /// <summary>
        /// The _collections.
        /// </summary>
        private IList<Collection> collections;

        /// <summary>
        /// The _currentCollection.
        /// </summary>
        private Collection currentCollection;

        /// <summary>
        /// The page state.
        /// </summary>
        private CollectionsView pageState = CollectionsView.LoadingView;

        /// <summary>
        /// Backing field for GroupHeaderVisibility. It holds the enum default, Visible, until the
        /// PlacesResults setter first assigns it.
        /// </summary>
        private Visibility groupHeaderVisibility;
        
        private readonly IFtuService ftuService;
        /// <summary>
        /// Passed to each new SyncCommand that the SyncCommand getter creates.
        /// </summary>
        private readonly IAccountService accountService;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionsViewModel" /> class.
        /// </summary>
        /// <param name="scbeManager">The scbe manager.</param>
        public CollectionsViewModel(IScbeManager scbeManager, IFtuService ftuService, IAccountService accountService)
        {
            this.scbeManager = scbeManager;
            this.ftuService = ftuService;
            this.accountService = accountService;
            this.HeaderText = LocalizedResourceStrings.COLLECTIONS_TITLE_UPPERCASE;

            // The scbe events are subscribed before the sync or list rebuild below starts. This
            // lets OnScbeEvent receive the completion events those calls raise.
            this.BindEvents();
            this.LiveSight.IsVisibleChanged += this.OnIsLiveSightIsVisibleChanged;

            // The FTU path runs only when the setting is on, some network is available and the
            // region is supported. In that case the list is built later by the sync's events, not
            // directly. In every other case the list is rebuilt at once.
            if (SettingsService.Current.ApplicationSettings.ShowCollectionsFTU &&
                NetworkConnectivityService.Current.CurrentNetworkMode != NetworkConnectivityService.NetworkMode.None &&
                !AccountManager.AccountService.IsUnsupportedRegion)
            {
                if (AccountManager.AccountService.SignedInAccount == null)
                {
                    // A signed-out user sees the sign-in view immediately. The sync below is still
                    // started either way.
                    this.PageState = CollectionsView.SignInView;
                }

                // A successful Synchronized event reaches OnScbeEvent, which calls
                // UpdateCollections. That is how the list gets built on this path.
                this.scbeManager.Synchronize();
            }
            else
            {
                // UpdateCollections is async void, so the constructor returns before the list
                // exists. PageState stays LoadingView until UpdateState runs after the rebuild.
                this.UpdateCollections();
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when current collections is updated.
        /// </summary>
        public event EventHandler CurrentCollectionUpdated;
        #endregion

        #region Properties

        #region Static
        /// <summary>
        /// Gets a data that is collected.
        /// </summary>
        public IList<SearchResult> CollectedItems
        {
            // Dependency-property mirror of PlacesResults. Only the PlacesResults setter assigns
            // it in this class.
            get { return (IList<SearchResult>)this.GetValue(CollectedItemsProperty); }
            set { this.SetValue(CollectedItemsProperty, value); }
        }

        /// <summary>
        /// Gets the groupedcollected items.
        /// </summary>
        public List<AlphaKeyGroup<SearchResult>> GroupedCollectedItems
        {
            // Alphabetic groups built from PlacesResults in its setter. They are rebuilt whenever
            // the results change.
            get { return (List<AlphaKeyGroup<SearchResult>>)this.GetValue(GroupedCollectedItemsProperty); }
            set { this.SetValue(GroupedCollectedItemsProperty, value); }
        }

        /// <summary>
        /// CollectedItems dependency property.
        /// </summary>
        public static readonly DependencyProperty CollectedItemsProperty =
            DependencyProperty.Register("CollectedItems", typeof(IList<SearchResult>), typeof(CollectionsViewModel), null);

        /// <summary>
        /// GroupedCollectedItems dependency property.
        /// </summary>
        public static readonly DependencyProperty GroupedCollectedItemsProperty =
            DependencyProperty.Register("GroupedCollectedItems", typeof(List<AlphaKeyGroup<SearchResult>>), typeof(CollectionsViewModel), null);
        #endregion

        /// <summary>
        /// Gets the sorting selections.
        /// </summary>
        public IEnumerable<CollectionsSortBy> SortingSelections
        {
            get
            {
                // A new array is returned on each read. LastUpdated and LastCollected are not
                // offered, although CollectionSortOrder and UpdatePlacesResults handle them.
                return new[] { CollectionsSortBy.Name, CollectionsSortBy.Distance, CollectionsSortBy.City, CollectionsSortBy.Category };
            }
        }

        /// <summary>
        /// Gets the sortingby string.
        /// </summary>
        public string SortByString
        {
            get
            {
                // The format placeholder is filled with an empty string, so the title carries no
                // sort name.
                return string.Format(AppResources.FAVOURITES_SORT_LIST_TITLE, string.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the collections.
        /// </summary>
        public IList<Collection> Collections
        {
            get
            {
                return this.collections;
            }
            set
            {
                // A non-null list equal element by element under CollectionNameComparer replaces
                // nothing and raises no notification. The first assignment, or assigning null,
                // always goes through.
                if (value != null && this.collections != null && value.SequenceEqual(this.collections, new UIComponents.Helper.CollectionNameComparer()))
                {
                    return;
                }

                this.collections = value;
                this.OnCurrentPropertyChanged("Collections");
            }
        }

        /// <summary>
        /// Gets or sets the current collection.
        /// </summary>
        public Collection CurrentCollection
        {
            get
            {
                return this.currentCollection;
            }
            set
            {
                // Only the same instance is ignored. An equal but distinct Collection still
                // triggers a full refresh.
                if (ReferenceEquals(this.currentCollection, value))
                {
                    return;
                }

                // Set before the refresh starts. UpdateCurrentCollection clears it, either in its
                // dispatched callback or directly when the collection is null.
                // HandleLiveSightPlacesView defers marker work while it is true.
                this.isCurrentCollectionUpdating = true;
                this.currentCollection = value;
                // The title and results are refreshed first. UpdateState then sees the new value
                // and chooses PlacesView when it is non-null.
                this.UpdateCurrentCollection();
                this.UpdateState();

                this.OnCurrentPropertyChanged(CurrentCollectionPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the collections sort order.
        /// </summary>
        public CollectionsSortBy CollectionSortOrder
        {
            get
            {
                // The Recents collection always reports LastUpdated, whatever the saved setting
                // is. UpdatePlacesResults does not re-sort recents in any case.
                if (CurrentCollection != null && CurrentCollection.Equals(ScbeService.RecentsCollection))
                {
                    return CollectionsSortBy.LastUpdated;
                }

                // The sort order is persisted as an int in the application settings, so it
                // survives across sessions.
                return (CollectionsSortBy)SettingsService.Current.ApplicationSettings.SortCollectionsBy;
            }

            set
            {
                // The change is detected before writing. The results are re-sorted and the
                // notification raised only when the stored value actually differs.
                var isUpdated = SettingsService.Current.ApplicationSettings.SortCollectionsBy != (int)value;
                SettingsService.Current.ApplicationSettings.SortCollectionsBy = (int)value;

                if (isUpdated)
                {
                    // Rebuilds the open collection's results with the new order. The PlacesResults
                    // setter then regroups them and recomputes the header visibility.
                    this.PlacesResults = this.UpdatePlacesResults(this.CurrentCollection);
                    this.OnPropertyChanged("CollectionSortOrder");
                }
            }
        }

        /// <summary>
        /// Gets or sets the GroupHeaderVisibility.
        /// </summary>
        public Visibility GroupHeaderVisibility
        {
            get
            {
                return this.groupHeaderVisibility;
            }
            set
            {
                this.groupHeaderVisibility = value;
                this.OnPropertyChanged("GroupHeaderVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the places results.
        /// </summary>
        public override SearchResult[] PlacesResults
        {
            get
            {
                return base.PlacesResults;
            }

            set
            {
                // Reference comparison of arrays. UpdatePlacesResults returns a new array from
                // ToArray on each call, so in practice only null replacing null is skipped.
                if (this.PlacesResults == value)
                {
                    return;
                }

                base.PlacesResults = value;
                // IsNoResultsTextVisible is derived from PlacesResults, so its notification is
                // raised here. The dependent properties are then set from the same value.
                this.OnPropertyChanged(IsNoResultsTextVisiblePropertyName);
                this.CollectedItems = value;
                // Groups are keyed by each result's Key using the current UI culture. The last
                // argument is true only in Name order.
                this.GroupedCollectedItems = AlphaKeyGroup<SearchResult>.CreateGroups(
                    value,
                    System.Threading.Thread.CurrentThread.CurrentUICulture,
                    s => s.Key,
                    this.CollectionSortOrder == CollectionsSortBy.Name);

                // For example, Name order with 25 results gives Visible. Name order with 5
                // results, Distance order with 100 results, or null results all give Collapsed.
                this.GroupHeaderVisibility = (this.CollectionSortOrder == CollectionsSortBy.Name)
                    && value != null 
                    && value.Length >= MinJumpListItems ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        #region View State Methods
        /// <summary>
        /// Gets the page state.
        /// </summary>
        public CollectionsView PageState
        {
            get
            {
                return this.pageState;
            }

            internal set
            {
                // Setting the same state raises nothing and leaves the FTU setting untouched.
                if (this.pageState == value)
                {
                    return;
                }

                // Reaching EmptyView turns the FTU setting off. After that, later constructions
                // skip the FTU sync branch and rebuild the list directly.
                if (value == CollectionsView.EmptyView)
                {
                    SettingsService.Current.ApplicationSettings.ShowCollectionsFTU = false;
                }

                this.pageState = value;
                // These three properties all read PageState, so their notifications are raised
                // through the dispatcher helper each time the state changes.
                this.Dispatcher.EnsureSync(
                    () =>
                    {
                        this.OnPropertyChanged("ProgressIndicatorForeground");
                        this.OnPropertyChanged(PageStatePropertyName);
                        this.OnPropertyChanged("IsAddAppBarButtonEnabled");
                    });
            }
        }

        /// <summary>
        /// Gets a value indicating whether add app bar button is enabled.
        /// </summary>
        public bool IsAddAppBarButtonEnabled
        {
            get
            {
                // The add button stays disabled while the page is loading.
                return this.PageState != CollectionsView.LoadingView;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is loading text to be visible.
        /// </summary>
        public bool IsLoadingTextVisible
        {
            get
            {
                // Null means the results have not been loaded yet. An empty array means they
                // loaded with nothing in them, which IsNoResultsTextVisible reports instead, so
                // the two are never true together.
                return this.PlacesResults == null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is non results text to be visible.
        /// </summary>
        public override bool IsNoResultsTextVisible
        {
            get
            {
                return this.PlacesResults != null && this.PlacesResults.Length == 0;
            }
        }
        #endregion
        #region Section for UpdateManager
        /// <summary>
        /// Gets the current open set title.
        /// </summary>
        public override string TitleText
        {
            get
            {
                // With no collection open, the title is an empty string.
                if (this.CurrentCollection != null)
                {
                    return this.CurrentCollection.Name;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets a message which should be displayed when search gets no results.
        /// </summary>
        public override string NoResultsText
        {
            get
            {
                // Unsorted and Recents have their own empty messages. Any other open collection,
                // or none at all, gets the generic one.
                if (this.CurrentCollection != null)
                {
                    if (this.CurrentCollection.Equals(ScbeService.UnsortedCollection))
                    {
                        return LocalizedResourceStrings.COLLECTIONS_EMPTYUNSORTED_MESSAGE;
                    }

                    if (this.CurrentCollection.Equals(ScbeService.RecentsCollection))
                    {
                        return LocalizedResourceStrings.COLLECTIONS_EMPTYRECENT_MESSAGE;
                    }
                }

                return LocalizedResourceStrings.COLLECTIONS_EMPTYCOLLECTION_MESSAGE;
            }
        }
        #endregion
        /// <summary>
        /// Gets or sets a value indicating whether is syncing.
        /// </summary>
        public bool IsSyncing
        {
            get
            {
                return this.isSyncing;
            }

            set
            {
                // Turning syncing on shows the sync progress at once. Turning it off does not hide
                // anything; OnSyncReady, the timer and PageResumed do the hiding. Notifications
                // are raised even when the value does not change.
                this.isSyncing = value;
                if (this.isSyncing)
                {
                    this.ShowSyncProgress();
                }
                
                this.OnCurrentPropertyChanged("IsSyncing");
                this.OnPropertyChanged("ProgressIndicatorForeground");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is manual sync.
        /// </summary>
        public bool IsManualSync { get; set; }

        /// <summary>
        /// Gets or sets the progress indicator opacity.
        /// </summary>
        public double ProgressIndicatorOpacity
        {
            get
            {
                return this.progressIndicatorOpacity;
            }

            set
            {
                // The foreground depends on the indicator's state, so it is re-notified along with
                // the opacity.
                this.progressIndicatorOpacity = value;
                this.OnCurrentPropertyChanged("ProgressIndicatorOpacity");
                this.OnPropertyChanged("ProgressIndicatorForeground");
            }
        }

        /// <summary>
        /// Gets the progress indicator foreground.
        /// </summary>
        public Color ProgressIndicatorForeground
        {
            get
            {
                // The phone foreground color is used unless the page is loading with no sync
                // indicator visible. Only in that case, for example the first load before any sync
                // message, is the map theme color used.
                if (this.PageState != CollectionsView.LoadingView || this.SyncProgressIndicator.IsVisible)
                {
                    return (Color)Application.Current.Resources["PhoneForegroundColor"];
                }

                return SettingsService.Current.ApplicationSettings.MapThemeColor;
            }
        }

        /// <summary>
        /// Gets the sync progress indicator.
        /// </summary>
        public ProgressIndicator SyncProgressIndicator
        {
            get
            {
                return this.syncProgressIndicator;
            }
        }

        /// <summary>
        /// Gets the sync command.
        /// </summary>
        public ICommand SyncCommand
        {
            get
            {
                // A new command is built on every read. Each one is bound to this view model and
                // the injected account service.
                return new SyncCommand(this, this.accountService);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Call when this page became current page in Navigation Service.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        public void PageLoaded(System.Windows.Navigation.NavigationService navigationService)
        {
            // Stores the navigation service that NavigateToSignIn passes on. The last-synced text
            // is then shown for 5 seconds, if there is one.
            this.navigationService = navigationService;
            this.ShowLastSynced();
        }

        /// <summary>
        /// This method shoud be called when application was resumed from a tombstone but without
        /// hitting the launching or navigation service.  This indicates that the collections 
        /// page was still displayed and therefore required never to be rebuilt.
        /// </summary>
        public void PageResumed()
        {
            // Hides the indicator, cancels any sync in progress and clears the flag. IsSyncing is
            // set to false here, so it does not re-show the progress.
            this.HideProgressIndicator();
            this.scbeManager.CancelSync();
            this.IsSyncing = false;
        }

        /// <summary>
        /// Navigates to sign in page.
        /// </summary>
        public void NavigateToSignIn(bool displayAccountStateError)
        {
            AccountManager.ShowSignIn(displayAccountStateError, this.navigationService);
        }

        /// <summary>
        /// Handles back key press by HW Back key or by UI Back-Button.
        /// </summary>
        /// <returns>True if current page should handle key press, false otherwise.</returns>
        public bool HandleBackKeyPress()
        {
            // Back closes an open collection and returns true so the page handles the key. With no
            // collection open, it returns false and the page does not handle the key.
            var wasCollectionOpen = this.CurrentCollection;

            // Setting null runs the null branch of UpdateCurrentCollection, which clears the map
            // and the results, and UpdateState leaves PlacesView.
            this.CurrentCollection = null;

            return wasCollectionOpen != null;
        }

        /// <summary>
        /// Dispose current session.
        /// </summary>
        public override void Dispose()
        {
            // Stops the last-synced timer and detaches every handler before clearing the favorites
            // layer and the search results. The base class is disposed last.
            this.syncTimer.SafeStop();
            this.UnbindEvents();
            this.LiveSight.IsVisibleChanged -= this.OnIsLiveSightIsVisibleChanged;

            FavoritesLayer.SwitchMode(false);
            PlacesHelper.ClearSearchResults(true);
            
            base.Dispose();
        }

        /// <summary>
        /// If the CurrentCollection is a valid one, the viewmodel will emit the CurrentCollectionChangedEvent.
        /// This should happen after every update to current collection.
        /// </summary>
        /// <param name="updateViewport">if set to <c>true</c> [update viewport].</param>
        internal void UpdateCurrentCollection(bool updateViewport = true)
        {
            // The collection is captured now, so the queued work loads the collection that was
            // current at the time of the call. The map branch below reads CurrentCollection again
            // when that work runs.
            var collection = this.CurrentCollection;
            
            this.OnPropertyChanged("TitleText");
            this.OnPropertyChanged("NoResultsText");

            if (collection != null)
            {
                // Both visibility flags are re-notified before the results arrive, so the UI
                // reflects the new collection's loading state.
                this.OnPropertyChanged(IsLoadingTextVisiblePropertyName);
                this.OnPropertyChanged(IsNoResultsTextVisiblePropertyName);
                // The load is queued on the dispatcher, so PlacesResults changes after this method
                // returns. isCurrentCollectionUpdating stays true until the queued work finishes.
                this.Dispatcher.BeginInvoke(
                    () =>
                    {
                        // Double check if everything is ok, so we would not pass the wrong list of
                        // results to the UI.
                        if (this.scbeManager.FavoritesFetched)
                        {
                            // If favorites are not fetched yet, the previous results stay in
                            // place, for example null, which keeps the loading text visible.
                            this.PlacesResults = this.UpdatePlacesResults(collection);
                        }

                        if (this.HasPlacesResults)
                        {
                            // Distances are refreshed before the results are put on the map.
                            PlacesHelper.UpdateDistanceValues(this.PlacesResults.ToObservable());
                        }

                        if (this.CurrentCollection != null && this.CurrentCollection.Id == ScbeService.RecentsCollection.Id)
                        {
                            // Recents use their own map routine. Every other collection uses the
                            // collection routine, whose last argument is true only for Unsorted.
                            PlacesHelper.AddRecentsToMap(this.PlacesResults);
                        }
                        else
                        {
                            // updateViewport is false when OnScbeEvent refreshes in the
                            // background, so the map view is not moved by an incoming change.
                            PlacesHelper.AddCollectionToMap(
                                this.PlacesResults,
                                updateViewport,
                                this.CurrentCollection != null && this.CurrentCollection.Id == ScbeService.UnsortedCollection.Id);
                        }

                        this.OnPropertyChanged(IsLoadingTextVisiblePropertyName);
                        this.OnPropertyChanged(IsNoResultsTextVisiblePropertyName);
                        // The flag is cleared before the event is raised.
                        // OnCurrentCollectionUpdated then reruns HandleLiveSightPlacesView and
                        // proceeds instead of deferring again.
                        this.isCurrentCollectionUpdating = false;

                        if (this.CurrentCollectionUpdated != null)
                        {
                            this.CurrentCollectionUpdated(this, EventArgs.Empty);
                        }
                    });

                // Returns early so the clearing steps below apply only when no collection is open.
                return;
            }

            // With no collection, the map returns to normal mode with no favorites shown, the same
            // cleanup that Dispose performs.
            FavoritesLayer.SwitchMode(false);
            PlacesHelper.ClearSearchResults(true);

            this.isCurrentCollectionUpdating = false;
            // Setting null makes IsLoadingTextVisible true, collapses the group headers and clears
            // the grouped items.
            this.PlacesResults = null;
        }

        /// <summary>
        /// The update map objects.
        /// </summary>
        internal void UpdateMapObjects()
        {
            // With no results there is nothing to convert on the map.
            if (this.PlacesResults == null || !this.PlacesResults.Any())
            {
                return;
            }

            // move the unsorted favorites from star markers to pins
            if (FavoritesLayer.PoiMode)
            {
                // While the favorites layer is in POI mode, the markers are left as they are.
                return;
            }

            FavoritesLayer.ConvertStarsToPins(this.PlacesResults);
        }
        #endregion

        #region Methods 

        /// <summary>
        /// Updates the information that tells the user last time sync was done.
        /// </summary>
        private void ShowLastSynced()
        {
            // Nothing is shown when no account is signed in, or when the last successful sync time
            // is DateTime.MinValue.
            var lastSync = ScbeService.Current.GetLastSuccessfulSyncTime();
            if (AccountManager.AccountService.SignedInAccount == null || lastSync == DateTime.MinValue)
            {
                return;
            }

            // Shows a static, determinate indicator with the formatted last-sync time at the
            // active opacity.
            this.SyncProgressIndicator.Text = FavoritesHelper.FormatLastSyncedString(lastSync);
            this.ProgressIndicatorOpacity = ProgressIndicatorActiveOpacity;
            this.SyncProgressIndicator.IsVisible = true;
            this.SyncProgressIndicator.IsIndeterminate = false;

            // Removing the handler before adding it keeps exactly one handler attached, however
            // often this runs.
            this.syncTimer.Tick -= this.OnSyncTimerFinished;
            this.syncTimer.Tick += this.OnSyncTimerFinished;
            // The timer fires after 5000 ms and OnSyncTimerFinished hides the text.
            this.syncTimer.SafeStart();
        }

        /// <summary>
        /// Binds the events.
        /// </summary>
        protected sealed override void BindEvents()
        {
            // The base bindings are made first. The six scbe events below all lead into
            // OnScbeEvent, which branches on the request type.
            base.BindEvents();

            this.scbeManager.CollectionsUpdated += this.OnScbeEvent;
            this.scbeManager.CollectionChanged += this.OnScbeEvent;
            this.scbeManager.FavoritesUpdated += this.OnScbeEvent;
            this.scbeManager.FavoriteAdded += this.OnScbeEvent;
            this.scbeManager.FavoriteRenamed += this.OnScbeEvent;
            this.scbeManager.Synchronized += this.OnScbeEvent;
            AccountManager.AccountService.AccountChanged += this.OnAccountChanged;
            PlaceService.Current.RecentListChanged += this.OnRecentListChanged;
            
            MapService.Current.MapControl.ThemeChanged += this.OnMapThemeChanged;
        }

        /// <summary>
        /// Unbinds the events.
        /// </summary>
        protected override void UnbindEvents()
        {
            base.UnbindEvents();

            this.scbeManager.CollectionsUpdated -= this.OnScbeEvent;
            this.scbeManager.CollectionChanged -= this.OnScbeEvent;
            this.scbeManager.FavoritesUpdated -= this.OnScbeEvent;
            this.scbeManager.FavoriteAdded -= this.OnScbeEvent;
            this.scbeManager.FavoriteRenamed -= this.OnScbeEvent;
            this.scbeManager.Synchronized -= this.OnScbeEvent;
            AccountManager.AccountService.AccountChanged -= this.OnAccountChanged;
            PlaceService.Current.RecentListChanged -= this.OnRecentListChanged;
            
            MapService.Current.MapControl.ThemeChanged -= this.OnMapThemeChanged;
            // These two handlers are attached elsewhere, in ShowSyncProgress and ShowLastSynced.
            // They are removed here as well; removing a handler that is not attached has no
            // effect.
            this.scbeManager.Synchronized -= this.OnSyncReady;
            this.syncTimer.Tick -= this.OnSyncTimerFinished;
        }

        /// <summary>
        /// Filters the marker targets.
        /// </summary>
        /// <param name="markers">The markers.</param>
        /// <returns>IEnumerable of markers.</returns>
        protected override IEnumerable<IMarker> ArResultFilter(
            IEnumerable<IMarker> markers)
        {
            // A null input returns null and hides nothing.
            if (markers == null)
            {
                return null;
            }

            // The input is materialized once, so the base filter and the Except below work on the
            // same markers.
            var markerSet = markers as IMarker[] ?? markers.ToArray();
            var result = base.ArResultFilter(markerSet);
            if (result != null)
            {
                // Markers are sorted by distance, and only the first 25 are kept. Missing bubble
                // data or a negative distance sorts last through int.MaxValue. For example, with
                // 30 markers of which 3 have negative distances, the 25 nearest valid ones are
                // kept.
                result = result.OrderBy(m =>
                {
                    var bubbleData = m as PlaceInfoBubbleData;
                    if (bubbleData == null ||
                        bubbleData.SearchResult == null ||
                        bubbleData.SearchResult.Distance < 0)
                    {
                        return int.MaxValue;
                    }

                    return bubbleData.SearchResult.Distance;
                }).Take(MaxArResults);
            }

            // Every marker not kept is hidden, including those the base filter dropped. If the
            // base returns null, all markers are hidden.
            var extra = markerSet.Except(result ?? new IMarker[0]);
            foreach (var markerData in extra)
            {
                markerData.IsVisible = false;
            }

            return result;
        }

        /// <summary>
        /// Handles the live sight for place view.
        /// </summary>
        /// <param name="refresh">If true the handle should refresh
        /// the whole UI and not only position markers.</param>
        protected override void HandleLiveSightPlacesView(bool refresh = false)
        {
            // if the current collection is being reloaded we need to wait for it to end
            // before updating the markers
            if (this.CurrentCollection == null)
            {
                // With no collection open, LiveSight falls back to the None view.
                this.CurrentLiveSightView = ArView.None;
                return;
            }

            if (this.isCurrentCollectionUpdating)
            {
                // The handler is removed and re-added, so exactly one handler is attached. It
                // reruns this method after the update completes, and it stays attached for later
                // updates.
                this.CurrentCollectionUpdated -= this.OnCurrentCollectionUpdated;
                this.CurrentCollectionUpdated += this.OnCurrentCollectionUpdated;
                return;
            }

            if (this.HasPlacesResults)
            {
                // Distances are measured from the LiveSight location here, not the default origin
                // used in UpdateCurrentCollection.
                PlacesHelper.UpdateDistanceValues(this.PlacesResults.ToObservable(), this.ArLocation);
                this.ShowLiveSightMarkers();
            }

            // Runs whether or not there were results, so loading always finishes.
            this.HandlePlacesLoadingFinished();
        }

        /// <summary>
        /// Handles no results in live sight mode.
        /// </summary>
        protected override void HandleNoResultsView()
        {
            // The base handling runs first, then the expandable component is closed if it is open.
            base.HandleNoResultsView();

            // Change collection back to normal mode
            if (this.ExpandableComponent.IsOpen)
            {
                this.ExpandableComponent.SetOpen(false);
            }
        }

        /// <summary>
        /// The handle none view.
        /// </summary>
        protected override void HandleNoneView()
        {
            base.HandleNoneView();
            // Both visibility flags depend on PlacesResults. They are re-notified so the list view
            // updates after leaving LiveSight.
            this.OnPropertyChanged(IsLoadingTextVisiblePropertyName);
            this.OnPropertyChanged(IsNoResultsTextVisiblePropertyName);
        }

        /// <summary>
        /// Sets the AR view no results header.
        /// </summary>
        protected override void SetArViewNoResultsHeader()
        {
            // Error header with the no-favorites text and no sub-text.
            this.HeaderState = ExpCompHeaderControl.HeaderState.Error;
            this.HeaderText = LocalizedResourceStrings.LIVESIGHT_HEADER_NO_FAVOURITES;
            this.HeaderSubText = string.Empty;
        }

        /// <summary>
        /// The set AR view none header.
        /// </summary>
        protected override void SetArViewNoneHeader()
        {
            // Restores the ready header with the collections title, the same text the constructor
            // sets.
            this.HeaderState = ExpCompHeaderControl.HeaderState.Ready;
            this.HeaderText = LocalizedResourceStrings.COLLECTIONS_TITLE_UPPERCASE;
            this.HeaderSubText = string.Empty;
        }

        /// <summary>
        /// Shows the markers layer on the map.
        /// </summary>
        protected override void ShowPinMarkerLayerOnMap()
        {
            // when picking up an unsorted item - position markers are refreshed, they need to be added back from app layer to map layer
            if (this.HasPlacesResults 
                && ScbeService.RecentsCollection.Equals(this.CurrentCollection)
                && PinLayer.MapObjects.Count() != this.PlacesResults.Count())
            {
                // The check applies only to Recents. For example, 5 recents with 3 pins on the
                // layer triggers a reshow of all 5.
                PlacesHelper.ShowSearchResultsOnMap(this.PlacesResults, false, false, true, false, UIComponents.ActionType.OpenPlacePage);
            }

            // The base layer display always runs after any reshow.
            base.ShowPinMarkerLayerOnMap();
        }

        /// <summary>
        /// Ons the is current collection updated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnCurrentCollectionUpdated(object sender, EventArgs e)
        {
            // Reruns the LiveSight handling that HandleLiveSightPlacesView deferred while the
            // collection was updating.
            this.HandleLiveSightPlacesView();
        }

        /// <summary>
        /// Ons the account changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="account">The account.</param>
        private void OnAccountChanged(object sender, IAccount account)
        {
            // A null account is ignored. Any non-null account recomputes the page state.
            if (account != null)
            {
                this.UpdateState();
            }
        }

        /// <summary>
        /// Handles any SCBE event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event data.</param>
        private void OnScbeEvent(object sender, ScbeResultArgs e)
        {
            // Ignore null data, for now all SCOBE events should have data
            if (e == null)
            {
                return;
            }

            // Most failures are ignored. Only AccountConflict, SyncLoginCancelled and UnknownError
            // rebuild the list and recompute the state.
            if (e.Failed)
            {
                if (e.ScbeError == ScbeError.AccountConflict
                    || e.ScbeError == ScbeError.SyncLoginCancelled
                    || e.ScbeError == ScbeError.UnknownError)
                {
                    this.UpdateCollections();
                    this.UpdateState();
                }

                return;
            }
            
            // Every successful event rebuilds the list, even when no collection is open.
            this.UpdateCollections();

            // When the list view is showing, there is no open collection to refresh.
            if (this.CurrentCollection == null)
            {
                return;
            }
            
            // Gathers every collection the event may have changed. Only whether the open
            // collection is among them matters; List.Contains compares with Equals.
            var collectionsToBeUpdated = new List<Collection>();

            switch (e.RequestType)
            {
                case CommunicationRequestType.CollectionRenamed:
                case CommunicationRequestType.CollectionRemoved:
                    // Renamed or removed collections arrive as a single Collection. Other data
                    // types add nothing.
                    if (e.Data is Collection)
                    {
                        collectionsToBeUpdated.Add(e.Data as Collection);
                    }

                    break;
                case CommunicationRequestType.CollectionsUpdated:
                    // An event without data is treated as touching the open collection.
                    if (e.Data == null)
                    {
                        collectionsToBeUpdated.Add(this.CurrentCollection);
                    }
                    else if (e.Data is IList<Collection>)
                    {
                        collectionsToBeUpdated.AddRange(e.Data as IList<Collection>);
                    }

                    break;
                case CommunicationRequestType.CollectionsSynchronized:
                    // Collections added, removed or updated by a sync are all treated as affected.
                    // Any list that is null is skipped.
                    if (e.Data is ScbeSyncedInfo<Collection>)
                    {
                        var syncedInfo = e.Data as ScbeSyncedInfo<Collection>;
                        if (syncedInfo.ItemsAdded != null)
                        {
                            collectionsToBeUpdated.AddRange(syncedInfo.ItemsAdded);
                        }

                        if (syncedInfo.ItemsRemoved != null)
                        {
                            collectionsToBeUpdated.AddRange(syncedInfo.ItemsRemoved);
                        }

                        if (syncedInfo.ItemsUpdated != null)
                        {
                            collectionsToBeUpdated.AddRange(syncedInfo.ItemsUpdated);
                        }
                    }
                    
                    break;
                case CommunicationRequestType.FavoriteAdded:
                    // A new favorite is placed in Unsorted, so only that collection is refreshed.
                    collectionsToBeUpdated.Add(ScbeService.UnsortedCollection);
                    break;
                case CommunicationRequestType.FavoriteRenamed:
                    if (e.Data is SearchResult)
                    {
                        // A renamed favorite refreshes each collection it belongs to. When it
                        // belongs to none, Unsorted is refreshed instead.
                        if ((e.Data as SearchResult).Collections != null && (e.Data as SearchResult).Collections.Count > 0)
                        {
                            collectionsToBeUpdated.AddRange((e.Data as SearchResult).Collections);
                        }
                        else
                        {
                            collectionsToBeUpdated.Add(ScbeService.UnsortedCollection);
                        }
                    }

                    break;
                case CommunicationRequestType.FavoritesUpdated:
                    if (e.Data is ScbeSyncedInfo<SearchResult>)
                    {
                        // Each added, removed or updated favorite contributes its collections, or
                        // marks Unsorted when it has none. Unsorted is appended once at the end.
                        bool addUnsortedCollection = false;
                        var syncedInfo = e.Data as ScbeSyncedInfo<SearchResult>;
                        if (syncedInfo.ItemsAdded != null
                            && syncedInfo.ItemsAdded.Any())
                        {
                            foreach (var s in syncedInfo.ItemsAdded)
                            {
                                if (s.Collections != null && s.Collections.Count > 0)
                                {
                                    collectionsToBeUpdated.AddRange(s.Collections);
                                }
                                else
                                {
                                    addUnsortedCollection = true;
                                }
                            }
                        }

                        if (syncedInfo.ItemsRemoved != null
                            && syncedInfo.ItemsRemoved.Any())
                        {
                            foreach (var s in syncedInfo.ItemsRemoved)
                            {
                                if (s.Collections != null && s.Collections.Count > 0)
                                {
                                    collectionsToBeUpdated.AddRange(s.Collections);
                                }
                                else
                                {
                                    addUnsortedCollection = true;
                                }
                            }
                        }

                        if (syncedInfo.ItemsUpdated != null
                            && syncedInfo.ItemsUpdated.Any())
                        {
                            foreach (var s in syncedInfo.ItemsUpdated)
                            {
                                if (s.Collections != null && s.Collections.Count > 0)
                                {
                                    collectionsToBeUpdated.AddRange(s.Collections);
                                }
                                else
                                {
                                    addUnsortedCollection = true;
                                }

                                // An updated favorite that is currently displayed also adds the
                                // open collection. This covers a change that did not come through
                                // its own collection list.
                                if (this.HasPlacesResults && this.PlacesResults.Contains(s))
                                {
                                    collectionsToBeUpdated.Add(this.CurrentCollection);
                                }
                            }
                        }

                        if (addUnsortedCollection)
                        {
                            collectionsToBeUpdated.Add(ScbeService.UnsortedCollection);
                        }
                    }
                    else
                    {
                        // Data that is not a synced-info object refreshes the open collection.
                        collectionsToBeUpdated.Add(this.CurrentCollection);
                    }

                    break;
                case CommunicationRequestType.AddedToCollection:
                    if (e.Data is KeyValuePair<Collection, SearchResult>)
                    {
                        // The pair arrives boxed, so it is type-checked with is and then unboxed.
                        var keyValue = (KeyValuePair<Collection, SearchResult>)e.Data;
                        collectionsToBeUpdated.Add(keyValue.Key);

                        // Unsorted is refreshed too when the favorite now belongs to exactly one
                        // collection. For example, a count of 1 refreshes the target and Unsorted,
                        // while a count of 2 refreshes only the target.
                        if (keyValue.Value != null && keyValue.Value.Collections != null && keyValue.Value.Collections.Count == 1)
                        {
                            collectionsToBeUpdated.Add(ScbeService.UnsortedCollection);
                        }
                    }

                    break;
                case CommunicationRequestType.RemovedFromCollection:
                    if (e.Data is KeyValuePair<Collection, SearchResult>)
                    {
                        var keyValue = (KeyValuePair<Collection, SearchResult>)e.Data;
                        collectionsToBeUpdated.Add(keyValue.Key);
                        if (keyValue.Value != null)
                        {
                            // After removal, a favorite with no collections left (null or empty)
                            // also refreshes Unsorted.
                            if (keyValue.Value.Collections == null || keyValue.Value.Collections.Count == 0)
                            {
                                collectionsToBeUpdated.Add(ScbeService.UnsortedCollection);
                            }
                        }
                    }

                    break;
                case CommunicationRequestType.AddedToCollections:
                    var addedKeyValue = e.Data as List<KeyValuePair<Collection, SearchResult>>;
                    
                    if (addedKeyValue != null && addedKeyValue.Count > 0)
                    {
                        collectionsToBeUpdated.AddRange(addedKeyValue.Select(keyValuePair => keyValuePair.Key));

                        var singleCollectionSearchResult = addedKeyValue.First();

                        // The list holds only the keys at this point, so this compares the first
                        // favorite's collection count with the number of pairs. For example, 2
                        // pairs and 2 collections add Unsorted, while 2 pairs and 3 collections do
                        // not.
                        if (singleCollectionSearchResult.Value.Collections.Count == collectionsToBeUpdated.Count)
                        {
                            collectionsToBeUpdated.Add(ScbeService.UnsortedCollection);
                        }
                    }

                    break;
                case CommunicationRequestType.RemovedFromCollections:
                    var removedKeyValue = e.Data as List<KeyValuePair<Collection, SearchResult>>;

                    if (removedKeyValue != null && removedKeyValue.Count > 0)
                    {
                        collectionsToBeUpdated.AddRange(removedKeyValue.Select(keyValuePair => keyValuePair.Key));

                        var singleCollectionSearchResult = removedKeyValue.First();

                        if (singleCollectionSearchResult.Value.Collections != null 
                            && singleCollectionSearchResult.Value.Collections.Count > 0)
                        {
                            // Leaves the switch without adding Unsorted while the first favorite
                            // still has collections.
                            break;
                        }
                        
                        collectionsToBeUpdated.Add(ScbeService.UnsortedCollection);
                    }

                    break;
                case CommunicationRequestType.FavoriteRemoved:
                    var deletedKeyValue = e.Data as List<KeyValuePair<Collection, SearchResult>>;

                    // A non-empty list refreshes each key's collection, and an empty list
                    // refreshes Unsorted. Null data adds nothing.
                    if (deletedKeyValue != null)
                    {
                        if (deletedKeyValue.Count > 0)
                        {
                            collectionsToBeUpdated.AddRange(deletedKeyValue.Select(keyValuePair => keyValuePair.Key));
                        }
                        else
                        {
                            collectionsToBeUpdated.Add(ScbeService.UnsortedCollection);
                        }
                    }
                    
                    break;
            }

            // If the open collection is no longer registered, it is closed. The CurrentCollection
            // setter then clears the map and returns the page to a list state.
            if (!scbeManager.IsCollectionRegistered(CurrentCollection))
            {
                CurrentCollection = null;
            }

            if (collectionsToBeUpdated.Contains(this.CurrentCollection))
            {
                // The refresh passes false, so the map viewport is not moved by a background
                // change.
                this.UpdateCurrentCollection(false);
            }
        }

        /// <summary>
        /// Method for handling events from the recent list
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event data</param>
        private void OnRecentListChanged(object sender, CommunicationResultArgs e)
        {
            // The list is rebuilt only for request types other than RecentListChanged. Null event
            // data skips the rebuild.
            if (e != null && e.RequestType != CommunicationRequestType.RecentListChanged)
            {
                this.UpdateCollections();
            }

            if (this.CurrentCollection != null && this.CurrentCollection.Equals(ScbeService.RecentsCollection))
            {
                // The Recents view is reloaded, and re-fitted, whenever the recent list changes
                // while it is open.
                this.UpdateCurrentCollection();
            }
        }

        /// <summary>
        /// Handler for needing to update colors to match the current theme.
        /// </summary>
        /// <param name="sender">The event sender</param>
        /// <param name="e">The event arguments.</param>
        private void OnMapThemeChanged(object sender, EventArgs e)
        {
            // The foreground may use the map theme color, so a theme change re-notifies it.
            this.OnPropertyChanged("ProgressIndicatorForeground");
        }

        /// <summary>
        /// Updates the visibility of layers.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnIsLiveSightIsVisibleChanged(object sender, LiveSightIsVisibleEventArgs e)
        {
            // Only the switch to hidden is handled. Null data and becoming visible are ignored.
            if (e == null || e.IsVisible)
            {
                return;
            }

            // Recents collection will already have the markers on map. Other collections should 'show' on map due to the 
            // Places list controls' created event. Resetting the map here is not ideal.
            if (this.currentCollection != null && this.currentCollection.Equals(ScbeService.RecentsCollection))
            {
                foreach (var mapObject in PinLayer.MapObjects.Where(m => !m.IsVisible))
                {
                    // Pins hidden while LiveSight was showing are made visible again.
                    mapObject.IsVisible = true;
                }
            }
            else
            {
                // Other collections have their results cleared from the map instead.
                PlacesHelper.ClearSearchResults(true);
            }
        }

        /// <summary>
        /// Rebuilds the collections list and then updates the page state.
        /// </summary>
        private async void UpdateCollections()
        {
            // UpdateState runs only after the rebuild completes, so it reads an up-to-date
            // areScbeCollectionsAvailable.
            await this.UpdateList();
            this.UpdateState();
        }

        /// <summary>
        /// Rebuilds the collections list.
        /// </summary>
        /// <returns>The task.</returns>
        private async Task UpdateList()
        {
            // Only the list view switches to loading during a rebuild. Any other state is left as
            // it is.
            if (this.PageState == CollectionsView.CollectionsListView)
            {
                this.PageState = CollectionsView.LoadingView;
            }

            var list = new List<Collection>();
            var recentsList = PlaceService.Current.GetRecentPlaces();
            // The Recents entry is included only when there is at least one recent place.
            if (recentsList != null && recentsList.Any())
            {
                list.Add(ScbeService.RecentsCollection);
            }

            // wait at least one time for scbe to finish retrieving collections before checking if they are empty
            // (only once: signed in, each retrieval syncs, and the sync's list events would rebuild this list again without end)
            var scbeList = this.scbeManager.CollectionsFetched ? this.scbeManager.GetAllCollections() : await this.scbeManager.GetAllCollectionsAsync();
            // Recorded here for UpdateState. It counts only scbe collections, not Recents or
            // Unsorted.
            this.areScbeCollectionsAvailable = scbeList.Any();
            list.AddRange(scbeList);
            if (!this.scbeManager.FavoritesFetched)
            {
                // Favorites must be fetched before asking which ones are unsorted. The Unsorted
                // entry depends on the answer.
                await this.scbeManager.GetAllFavoritesAsync();
            }

            var favoritesList = this.scbeManager.GetAllFavoritesForCollection(ScbeService.UnsortedCollection);
            if (favoritesList != null && favoritesList.Any())
            {
                list.Add(ScbeService.UnsortedCollection);
            }

            // Newest LastUpdated comes first. The Collections setter then skips the notification
            // when the result matches the current list.
            this.Collections = list.OrderByDescending(i => i.LastUpdated).ToList();
        }

        /// <summary>
        /// Updates the page state.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Need to refactor")]
        private void UpdateState()
        {
            // Stays LoadingView unless a branch below chooses otherwise. The branches are checked
            // in order and the first match wins.
            var newState = CollectionsView.LoadingView;

            if (this.CurrentCollection != null)
            {
                newState = CollectionsView.PlacesView;
            }
            else if (!this.scbeManager.CollectionsFetched)
            {
                if (this.scbeManager.IsReady)
                {
                    // Requested only when the manager is ready. The state stays loading until a
                    // later event triggers another update.
                    this.scbeManager.GetAllCollectionsAsync(); // Last resort recents might take a while
                }
            }
            else if (this.areScbeCollectionsAvailable)
            {
                // User clicked sync and has collections or got collections but no favorites - now sync has finalized
                SettingsService.Current.ApplicationSettings.ShowCollectionsFTU = false;
                newState = CollectionsView.CollectionsListView;
            }
            else if (!this.scbeManager.FavoritesFetched)
            {
                // We'll get another update when the favorites are ready
                this.scbeManager.GetAllFavoritesAsync();
            }
            else if (this.scbeManager.IsInitialSignInSyncing && !this.scbeManager.IsReady)
            {
                // If this app is running sync after log in, we should always show sunny progress bar
                newState = CollectionsView.LoadingView;
            }
            else if (!SettingsService.Current.ApplicationSettings.ShowCollectionsFTU)
            {
                // not the first time
                var scbeList = this.scbeManager.GetAllFavorites();
                // With the FTU setting already off, any favorite leads to the list view; none
                // leads to NoPlacesView.
                newState = scbeList.Any() ? CollectionsView.CollectionsListView : CollectionsView.NoPlacesView;
            }
            else if (this.scbeManager.IsReady)
            {
                // maybe first time!
                var scbeList = this.scbeManager.GetAllFavorites();
                // With the FTU setting still on and the manager ready, existing favorites give
                // EmptyView, which also turns the FTU setting off in the PageState setter. No
                // favorites give NoPlacesView.
                newState = scbeList.Any() ? CollectionsView.EmptyView : CollectionsView.NoPlacesView;
            }

            // A settled state other than loading or the places view closes LiveSight.
            if (this.InArMapMode && newState != CollectionsView.LoadingView && newState != CollectionsView.PlacesView)
            {
                // Any state other than loading or places sets the LiveSight view to None.
                this.CurrentLiveSightView = ArView.None;
            }

            // Setting the same state is a no-op in the setter, so repeated calls raise nothing.
            this.PageState = newState;
        }

        /// <summary>
        /// The update places results.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <returns>The collection's content in array of search results.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Just a switch statement")]
        private SearchResult[] UpdatePlacesResults(Collection collection)
        {
            // No collection yields null, which the PlacesResults setter treats as not loaded.
            if (collection == null)
            {
                return null;
            }

            IList<SearchResult> list;
            if (collection.Equals(ScbeService.RecentsCollection))
            {
                // Recents come from the place service in its own order and are never sorted here.
                list = PlaceService.Current != null ? PlaceService.Current.GetRecentPlaces() : null;
            }
            else
            {
                list = this.scbeManager.GetAllFavoritesForCollection(collection);

                if (list != null)
                {
                    // Sorting uses CollectionSortOrder, which is the saved setting for any
                    // collection other than Recents.
                    switch (this.CollectionSortOrder)
                    {
                        case CollectionsSortBy.Distance:
                            // Distance is measured from the device position when the location
                            // source is ready, and from the map center otherwise.
                            var location = MapService.Current.MapControl.LocationSource.Status == LocationStatus.Ready ? 
                                                MapService.Current.MapControl.LocationSource.Location : 
                                                MapService.Current.MapControl.Center;

                            list = list.OrderBy(result => result.Location.GetDistanceTo(location)).ToList();
                            break;
                        case CollectionsSortBy.Category:
                            // Sorts by the first category's Id. Results with no categories use an
                            // empty string and so sort ahead of the rest.
                            list = list.OrderBy(result => (result.Categories != null && result.Categories.Length > 0) ? result.Categories[0].Id : string.Empty).ToList();
                            break;
                        case CollectionsSortBy.City:
                            list = list.OrderBy(result => (result.Address != null && result.Address.City != null) ? result.Address.City : string.Empty).ToList();
                            break;
                        case CollectionsSortBy.LastCollected:
                            // Higher FavoriteId values come first.
                            list = list.OrderByDescending(result => result.FavoriteId).ToList();
                            break;
                        default:
                            // Any other order, including Name, sorts by place title.
                            list = list.OrderBy(result => result.PlaceTitle).ToList();
                            break;
                    }
                }
            }

            // Address formats are updated for the whole list before filtering. The call is made
            // even when the list is null.
            AddressHelper.UpdateAddressFormatForList(list);

            // Results without a Location are dropped. For example, 10 favorites with 2 lacking a
            // location yield 8 results.
            return list != null ? list.Where(result => result.Location != null).ToArray() : null;
        }

        /// <summary>
        /// Creates progress message for sync timer.
        /// </summary>
        private void ShowSyncProgress()
        {
            // The timer is stopped so a pending last-synced timeout cannot hide the sync message
            // partway through.
            this.syncTimer.SafeStop();
            this.SyncProgressIndicator.Text = string.Format(LocalizedResourceStrings.FAVOURITES_SYNCHRONIZING, Application.Current.Resources["AboutURL_MapsWeb"]);
            this.ProgressIndicatorOpacity = ProgressIndicatorActiveOpacity;
            this.SyncProgressIndicator.IsVisible = true;
            // Indeterminate while syncing, unlike the static last-synced display.
            this.SyncProgressIndicator.IsIndeterminate = true;

            // If success call HideProgress. In failure case syncFinished gets called, which starts another timer.
            this.scbeManager.Synchronized -= this.OnSyncReady;
            // Removing the handler before adding it keeps a single OnSyncReady attached.
            // OnSyncReady detaches itself when it fires.
            this.scbeManager.Synchronized += this.OnSyncReady;
        }

        /// <summary>
        /// Called when sync is ready - hide sync indicator.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void OnSyncReady(object sender, ScbeResultArgs e)
        {
            // A one-shot handler: it detaches itself before doing anything else.
            this.scbeManager.Synchronized -= this.OnSyncReady;
            this.IsSyncing = false;

            if (e.Failed)
            {
                // On failure, a message box is shown only for a manual sync that was not cancelled
                // at login. IsManualSync is reset only when the box is shown.
                if (this.IsManualSync && e.ScbeError != ScbeError.SyncLoginCancelled)
                {
                    MessageBox.Show(LocalizedResourceStrings.COMMUNICATION_NO_CONNECTION_MESSAGE, LocalizedResourceStrings.COMMUNICATION_NO_CONNECTION_CAPTION, MessageBoxButton.OK);
                    this.IsManualSync = false;
                }

                this.HideProgressIndicator();
                return;
            }

            // On success, the indicator switches to the last-synced text. Its timer hides it after
            // 5000 ms.
            this.ShowLastSynced();
        }

        /// <summary>
        /// Handles the timer event (success or error).
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event data.</param>
        private void OnSyncTimerFinished(object sender, EventArgs e)
        {
            // The timer is one-shot: it stops and detaches itself before hiding the indicator.
            this.syncTimer.SafeStop();
            this.syncTimer.Tick -= this.OnSyncTimerFinished;
            this.HideProgressIndicator();
        }

        /// <summary>
        /// Resets text, mode, visibility and opacity together. Setting opacity to 0 also
        /// re-notifies the foreground color.
        /// </summary>
        private void HideProgressIndicator()
        {
            this.SyncProgressIndicator.Text = string.Empty;
            this.SyncProgressIndicator.IsIndeterminate = false;
            this.SyncProgressIndicator.IsVisible = false;
            this.ProgressIndicatorOpacity = 0;
        }
        #endregion
    }
}
