/*
 * Shows the user's collections and lets them choose which ones a place from the navigation message
 * belongs to. OnNavigatedTo either sends the user to sign-in or seeds the selection with the
 * place's current collections, and then UpdateCollections loads the list and picks the control's
 * visual state. Service events subscribed in the constructor rerun UpdateCollections until Cleanup
 * unsubscribes them. On save, the selection is compared with the place's current membership, the
 * additions and removals are sent to the service, and the outcome is passed back through
 * NavigationMessage.Current. For tombstoning, GetStateMessage stores the visual state and
 * selection in the message, and RestoreTombstone reloads the list from them.
 */
namespace CydeNo.UIProcess
{
    using CydeNo.Common;
    using CydeNo.i18n;
    using CydeNo.Navigation;
    using CydeNo.OneWorld;
    using CydeNo.Services;
    using CydeNo.Services.Entities;
    using CydeNo.UIComponents;
    using Microsoft.Phone.Controls;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;
    using UITools;
    using CydeNo.Services.Entities.Place;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides list with favorites or collections depending on selected tab.
    /// </summary>
    public partial class CollectionsListPage : AppBasePage
    {
        #region Constants and Enums
        /// <summary>
        /// Relative component URI that PageUri reports to the base page.
        /// </summary>
        internal const string PageUrl = "/CydeNo;component/UIProcess/CollectionsListPage.xaml";
        #endregion Constants and Enums

        #region Static Variables
        /// <summary>
        /// Identifies the <see cref="CollectionsListPage.Collections"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CollectionsProperty =
            DependencyProperty.Register(
            "Collections",
            typeof(IList<Collection>),
            typeof(CollectionsListPage),
            null);

        /// <summary>
        /// Identifies the <see cref="CollectionsListPage.VisualState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty =
            DependencyProperty.Register(
            "VisualState",
            typeof(CollectionListControl.VisualState),
            typeof(CollectionsListPage),
            new PropertyMetadata(CollectionListControl.VisualState.Loading));

        /// <summary>
        /// Identifies the <see cref="CollectionsListPage.AreButtonsEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AreButtonsEnabledProperty =
            DependencyProperty.Register(
            "AreButtonsEnabled",
            typeof(bool),
            typeof(CollectionsListPage),
            new PropertyMetadata(true));
        #endregion Static Variables

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref = "CollectionsListPage" /> class.
        /// </summary>
        public CollectionsListPage()
        {
            InitializeComponent();
            // The page itself is the binding source, so the XAML binds straight to Collections,
            // VisualState and AreButtonsEnabled.
            this.LayoutRoot.DataContext = this;

            ScbeService scbeService = ScbeService.Current;
            // The ScbeService singleton keeps these handlers, and so this page, until Cleanup
            // removes them.
            scbeService.FavoritesSynchronized += this.OnFavoritesSynchronized;
            scbeService.CollectionsUpdated += this.OnCollectionsUpdated;
        }
        #endregion Constructors and Destructors

        #region Public Properties
        /// <summary>
        /// Gets or sets the collections.
        /// </summary>
        public IList<Collection> Collections
        {
            get
            {
                return (IList<Collection>)this.GetValue(CollectionsProperty);
            }

            set
            {
                this.SetValue(CollectionsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets SelectedCollections.
        /// </summary>
        public IList<Collection> SelectedCollections
        {
            get
            {
                // The selection is not a dependency property of the page; it lives on
                // CollectionsControl, so it is only usable after InitializeComponent.
                return this.CollectionsControl.SelectedItems;
            }

            set
            {
                this.CollectionsControl.SelectedItems = value;
            }
        }

        /// <summary>
        /// Gets or sets VisualState.
        /// </summary>
        public CollectionListControl.VisualState VisualState
        {
            get
            {
                return (CollectionListControl.VisualState)this.GetValue(VisualStateProperty);
            }

            set
            {
                this.SetValue(VisualStateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets AreButtonsEnabled.
        /// </summary>
        public bool AreButtonsEnabled
        {
            get
            {
                return (bool)this.GetValue(AreButtonsEnabledProperty);
            }

            set
            {
                this.SetValue(AreButtonsEnabledProperty, value);
            }
        }
        #endregion Public Properties

        #region Protected Properties
        protected override string PageTombStoneId
        {
            get
            {
                return "CollectionsListPage";
            }
        }

        protected override string PageUri
        {
            get
            {
                return CollectionsListPage.PageUrl;
            }
        }

        #endregion Protected Properties

        #region Public Methods and Operators
        /// <summary>
        /// Invoked when the page is become the active page in a frame.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            IList<Collection> selected = null;

            // A null argument returns before base.OnNavigatedTo runs.
            if (e == null)
            {
                return;
            }

            var editCollectionMessage = NavigationMessage.Current as EditCollectionNavigationMessage;
            // Coming back from the edit-collection page with a collection: the FTU flag stays true
            // only if it was already true and that edit failed, so any successful edit turns it
            // off for good.
            if (editCollectionMessage != null && editCollectionMessage.Collection != null && e.NavigationMode == NavigationMode.Back)
            {
                SettingsService.Current.ApplicationSettings.ShowCollectionsFTU = SettingsService.Current.ApplicationSettings.ShowCollectionsFTU && editCollectionMessage.IsFailed;
                if (this.NavigationMessage == null)
                {
                    // If the page message is gone, restoring it also schedules a deferred
                    // UpdateCollections.
                    this.RestoreTombstone();
                }

                var message = this.NavigationMessage as CollectionsListNavigationMessage;
                if (message != null)
                {
                    // The new collection is added to the message's own list; when RestoreTombstone
                    // has run, its deferred UpdateCollections reads this same list, so the new
                    // collection appears selected.
                    message.SelectedCollections.Add(editCollectionMessage.Collection);
                }

                // Clearing the shared message keeps a later navigation from handling the same edit
                // result again.
                NavigationMessage.Current = null;
            }

            base.OnNavigatedTo(e);

            // Continue only when the page is opened by a new navigation
            if (e.NavigationMode != NavigationMode.New)
            {
                return;
            }

            var collectionsListNavigationMessage = this.NavigationMessage as CollectionsListNavigationMessage;

            // With no place to assign there is nothing to load, and VisualState keeps its
            // registered default, Loading.
            if (collectionsListNavigationMessage == null || collectionsListNavigationMessage.Result == null)
            {
                return;
            }

            var applicationSettings = SettingsService.Current.ApplicationSettings;

            // Sign-in is shown only when all four checks pass: the region is supported, the
            // message asks for it, the network is not off, and either FTU or auto-sync is on. In
            // every other case the list is loaded at once.
            if (!HERE.Account.Phone.AccountManager.AccountService.IsUnsupportedRegion &&
                collectionsListNavigationMessage.IsSignInRequired &&
                NetworkConnectivityService.Current.CurrentNetworkMode != NetworkConnectivityService.NetworkMode.Off &&
                (applicationSettings.ShowCollectionsFTU || applicationSettings.AutoSyncFavoritesEnabled)
                )
            {
                HERE.Account.Phone.AccountManager.NavigateToPage(HERE.Account.AccountPages.SignIn, this.NavigationService);
            }
            else
            {
                // The initial selection is the set of collections the place already belongs to,
                // which SavePlaceToSelectedCollections later diffs against. It is handed to the
                // reload, which sets it again once the list is loaded.
                selected = ScbeService.Current.GetAllCollectionsForFavorite(collectionsListNavigationMessage.Result);
                this.SelectedCollections = selected;
                this.UpdateCollections(selected);
            }
        }

        /// <summary>
        /// Override this method to provide cleanup logic (e.g. Unsubscribe from event).
        /// This method call is guaranteed when leaving this page.
        /// </summary>
        protected override void Cleanup()
        {
            ScbeService scbeService = ScbeService.Current;
            scbeService.FavoritesSynchronized -= this.OnFavoritesSynchronized;
            scbeService.CollectionsUpdated -= this.OnCollectionsUpdated;
        }

        /// <summary>
        /// Gets the data object representing the current page state.
        /// </summary>
        /// <returns>
        /// The data object representing the current page state.
        /// </returns>
        protected override NavigationMessage GetStateMessage()
        {
            // Saves page state into the message before the base class builds the state.
            // IsSignInRequired is reset so a restored page does not send the user to sign-in
            // again, and ToList stores a separate list so later selection changes do not alter the
            // saved copy.
            var message = this.NavigationMessage as CollectionsListNavigationMessage;

            if (message != null)
            {
                message.IsSignInRequired = false;
                message.VisualState = this.VisualState;
                message.SelectedCollections = this.SelectedCollections.ToList();
            }

            return base.GetStateMessage();
        }

        protected override void RestoreTombstone()
        {
            base.RestoreTombstone();

            CollectionsListNavigationMessage msg = this.NavigationMessage as CollectionsListNavigationMessage;

            if (msg != null)
            {
                // The saved state is applied at once so the page does not fall back to Loading
                // while the deferred reload is pending.
                this.VisualState = msg.VisualState;
            }

            // BeginInvoke delays the reload until the current call chain finishes, for example
            // after OnNavigatedTo has added a newly created collection to msg.SelectedCollections.
            // With no message, the control's current selection is used.
            this.Dispatcher.BeginInvoke(
                () =>
                {
                    this.UpdateCollections(msg == null ? null : msg.SelectedCollections);
                });
        }
        #endregion

        #region Methods

        /// <summary>
        /// Clears the page state.
        /// </summary>
        protected override void ClearState()
        {
        }

        private async void UpdateCollections(IList<Collection> selected = null)
        {
            // The selection is captured before Collections is replaced and is applied again only
            // when it is not empty.
            var selectedCollection = selected ?? SelectedCollections;
            // Newest first, ordered by LastUpdated.
            this.Collections = (await ScbeService.Current.GetAllCollectionsAsync()).OrderByDescending(i => i.LastUpdated).ToList();

            if (selectedCollection.Any())
            {

                this.SelectedCollections = selectedCollection;
            }

            // Choice of state: not fetched gives Loading; an empty list gives GetStarted or FTU
            // depending on the FTU flag and on whether favorites exist; a non-empty list gives
            // MultiSelection.
            if (!ScbeService.Current.CollectionsFetched)
            {

                VisualState = CollectionListControl.VisualState.Loading;
            }
            else if (Collections.Count == 0)
            {
                if (SettingsService.Current.ApplicationSettings.ShowCollectionsFTU == false)
                {
                    VisualState = CollectionListControl.VisualState.GetStarted;
                }
                else if (!ScbeService.Current.FavoritesFetched)
                {
                    // The fetch is not awaited; the state stays Loading until a later
                    // UpdateCollections call, such as one from the service events subscribed in
                    // the constructor.
                    ScbeService.Current.GetAllFavoritesAsync();
                    VisualState = CollectionListControl.VisualState.Loading;
                }
                else
                {
                    var favorites = ScbeService.Current.GetAllFavorites();
                    if (favorites.Count > 0)
                    {
                        // The list is empty but favorites exist, so the FTU state is shown; the
                        // add button then creates a collection flagged for favorite migration.
                        VisualState = CollectionListControl.VisualState.FTU;
                    }
                    else
                    {
                        VisualState = CollectionListControl.VisualState.GetStarted;
                        // With no collections and no favorites there is nothing to show as FTU, so
                        // the FTU flag is turned off.
                        SettingsService.Current.ApplicationSettings.ShowCollectionsFTU = false;
                    }
                }
            }
            else
            {
                // Once any collection exists, the FTU flag is turned off permanently.
                SettingsService.Current.ApplicationSettings.ShowCollectionsFTU = false;
                VisualState = CollectionListControl.VisualState.MultiSelection;
            }
        }

        /// <summary>
        /// Compares the selection with the collections the place is in now. Example: the place is
        /// in {A, B} and the user selected {B, C}, so C is added and the place is removed from A.
        /// The result is true only if neither service call failed; an empty addition or removal
        /// list counts as success, and there is no message or place it returns false.
        /// </summary>
        private async Task<bool> SavePlaceToSelectedCollections()
        {
            bool save = false;

            var message = this.NavigationMessage as CollectionsListNavigationMessage;

            if (message==null || message.Result == null)
            {
                return save;
            }

            SearchResult result = message.Result;


            List<Collection> collectionsForFavorite = ScbeService.Current.GetAllCollectionsForFavorite(result);
            // Except is a set difference using Collection's equality, so duplicates collapse.
            List<Collection> addedCollectionsList = this.SelectedCollections.Except(collectionsForFavorite).ToList();
            List<Collection> removedCollectionsList = collectionsForFavorite.Except(this.SelectedCollections).ToList();

            // A place that is not a favorite and gets no new collection is only saved as a
            // favorite, and removals are not processed.
            if (!result.IsFavorite && !addedCollectionsList.Any())
            {
                return !(await ScbeService.Current.AddFavoriteAsync(result)).Failed;
            }

            if (addedCollectionsList.Any())
            {
                var collectionsDownloadAndAddEventArgs = await ScbeService.Current.AddToCollectionsAsync(addedCollectionsList, result);
                save = !collectionsDownloadAndAddEventArgs.Failed;
            }
            else
            {
                save = true;
            }

            // Removal runs even if adding failed; both outcomes are combined below.
            bool isFavoriteRemoved = removedCollectionsList.Any() ? !(await ScbeService.Current.RemoveFromCollectionsAsync(removedCollectionsList, result)).Failed : true;

            save = isFavoriteRemoved && save;
            return save;
        }

        private void OnCollectionsUpdated(object sender, ScbeResultArgs e)
        {
            // Moves the reload onto the page's dispatcher thread, which the dependency property
            // setters need. With no argument, the control's current selection is kept.
            this.Dispatcher.BeginInvoke(() => UpdateCollections());
        }

        private void OnFavoritesSynchronized(object sender, ScbeResultArgs e)
        {
            this.Dispatcher.BeginInvoke(() => UpdateCollections());
        }

        /// <summary>
        /// Saves, removes the EditPlacePage entry if it is directly below this page, passes the
        /// result back in the shared message, and leaves through the service.
        /// </summary>
        private async void OnSaveButtonClicked(object sender, EventArgs e)
        {
            bool isSaved = await this.SavePlaceToSelectedCollections();

            PhoneApplicationFrame mainPage = Application.Current.RootVisual as PhoneApplicationFrame;

            // BackStack lists the most recent entry first, so this is the page that going back
            // would show.
            JournalEntry currentJournalEntry = mainPage != null ? mainPage.BackStack.FirstOrDefault() : null;

            if (currentJournalEntry != null)
            {
                var test = currentJournalEntry.Source.OriginalString.Contains("/CydeNo;component/UIProcess/EditPlacePage.xaml");
                if (test)
                {
                    // Removing the entry makes going back skip the edit-place page.
                    mainPage.RemoveBackEntry();

                }
            }
            var collectionMessage = this.NavigationMessage as CollectionsListNavigationMessage;

            if (collectionMessage != null)
            {
                collectionMessage.IsFailed = !isSaved;
                // IsFailed carries the save outcome to the page shown next.
                NavigationMessage.Current = collectionMessage;
            }

            ScbeService.Current.CheckIfSyncPossibleAndGoBack();
        }

        private void OnAddButtonClicked(object sender, EventArgs e)
        {
            // In the FTU state the new collection gets the default localized name and is flagged
            // for favorite migration; otherwise it starts blank.
            bool isFTU = this.VisualState == CollectionListControl.VisualState.FTU;

            // The message is set before navigating so the edit page can read it; the edit page's
            // EditCollectionNavigationMessage is handled in the back-navigation branch of
            // OnNavigatedTo.
            NavigationMessage.Current = new EditCollectionNavigationMessage(true)
            {
                IsFavoriteMigrationRequired = isFTU,
                InputText = isFTU ? LocalizedResourceStrings.COLLECTIONS_DEFAULTNAME : null
            };
            this.NavigationService.Navigate(
                new Uri("/CydeNo;component/UIProcess/EditCollectionPage.xaml", UriKind.Relative));
        }
        #endregion
    }
}
