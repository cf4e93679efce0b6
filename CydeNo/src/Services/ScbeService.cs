/*
 * Keeps the user's favourite places and their collections in step with a remote store reached
 * through a lazily built client, and reports each outcome through events rather than only through
 * return values. The constructor registers the instance as Current. StartService resets the
 * fetched flags, handles an account that is already signed in on a background task, and starts a
 * sync whenever auto-sync is switched on while signed in. Every remote operation first reads the
 * ScbeClient property; when that yields null, the matching event is raised with an error and the
 * method returns early. The fetched, retrieving and syncing flags raise PropertyChanged so that
 * bindings on IsReady stay current.
 */
namespace CydeNo.Services
{
    using HERE.Account;
    using HERE.Account.Phone;
    using HERE.Common;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Device.Location;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using CydeNo.Common.Analytics;
    using CydeNo.Services.Entities;
    using CydeNo.Services.Entities.Place;
    using CydeNo.Services.Entities.Positioning;
    using EvvoLor;
    using EvvoLor.Async;
    using EvvoLor.DataModel;
    using DataModel = EvvoLor.DataModel;

    /// <summary>
    /// Scbe persistence service.
    /// </summary>
    public partial class ScbeService : IApplicationService, INotifyPropertyChanged, IScbeManager, HERE.Account.IScbeService
    {
        public const int FavoriteNameMaximumLength = 45;
        public const int CollectionNameMaximumLength = 45;        

        private const string LastSuccessfulSyncFile = "LastSuccessfulSyncFile.json";
        private const int Timeout = 30000;
        private const int UnsortedCollectionId = -100;
        private const int RecentCollectionId = -101;
               
        private DateTime lastSuccessfulSync;

        private bool retrievingFavorites = false;
        private bool retrievingCollections = false;

        private bool favoritesFetched = false;
        private bool collectionsFetched = false;

        private bool isSync = false;

        private bool isInitialSignInSyncing = false;

        /// <summary>
        /// Local cache of favourites, keyed by the string that GetSearchResultKey builds from a
        /// search result; ModifyFavorite refreshes entries in place and GetAllFavorites reads its
        /// values.
        /// </summary>
        private readonly Dictionary<string, SearchResult> favoritesDict = new Dictionary<string, SearchResult>();
        private readonly Dictionary<int, string> favoritesKeysDict = new Dictionary<int, string>();

        private readonly Dictionary<string, SearchResult> unsortedFavoritesDict = new Dictionary<string, SearchResult>();

        private readonly Dictionary<int, Entities.Collection> collectionsDict = new Dictionary<int, Entities.Collection>();

        private ScbeClient scbeClient;

        private TaskCompletionSource<ScbeResultArgs> retrieveFavoritesHandle;
        private TaskCompletionSource<ScbeResultArgs> syncFavoritesHandle;

        private TaskCompletionSource<ScbeResultArgs> retrieveCollectionsHandle;
        private TaskCompletionSource<ScbeResultArgs> syncCollectionsHandle;

        /// <summary>
        /// Completion sources let callers await an operation that finishes in a callback; each has
        /// a matching lock object below.
        /// </summary>
        private TaskCompletionSource<bool> syncHandle;

        private readonly object retrieveFavoritesLock = new object();
        private readonly object syncFavoritesLock = new object();

        private readonly object retrieveCollectionsLock = new object();
        private readonly object syncCollectionsLock = new object();

        /// <summary>
        /// Besides its other uses, this lock guards the lazy creation of the client in the
        /// ScbeClient property.
        /// </summary>
        private readonly object syncLock = new object();

        // Held while the favourites or collections lists are rebuilt.
        private readonly SemaphoreSlim rebuildListsLock = new SemaphoreSlim(1);

        /// <summary>
        /// Filled in the constructor from the application resource "AccountServiceName".
        /// </summary>
        private string serviceName = string.Empty;

        private LatestWinsTaskExecutor _silentSignInExecutor = new LatestWinsTaskExecutor();

        /// <summary>
        /// Closed and set to null in StopService, so code that uses it must expect null after the
        /// service stops.
        /// </summary>
        private EventWaitHandle waitForFavoriteToBeAdded = null;
        #region events

        public event EventHandler<ScbeResultArgs> FavoritesRemoved;

        public event ScbeResultHandler FavoriteAdded;
        public event ScbeResultHandler FavoriteRemoved;
        public event ScbeResultHandler FavoriteRenamed;
        public event ScbeResultHandler FavoritesUpdated;
        public event ScbeResultHandler FavoritesSynchronized;

        public event ScbeResultHandler CollectionAdded;
        public event ScbeResultHandler CollectionRemoved;
        public event ScbeResultHandler CollectionRenamed;
        public event ScbeResultHandler CollectionChanged;
        public event ScbeResultHandler CollectionsUpdated;
        public event ScbeResultHandler CollectionsSynchronized;

        public event ScbeResultHandler AddedToCollection;
        public event ScbeResultHandler AddedToCollections;
        public event ScbeResultHandler RemovedFromCollection;
        public event ScbeResultHandler RemovedFromCollections;
        public event ScbeResultHandler RemovedFromAllCollections;

        public event EventHandler<ScbeResultArgs> CollectionsRemoved;
        public event ScbeResultHandler Synchronized;

        public event PropertyChangedEventHandler PropertyChanged;

        // The decompiled pieces read the events' delegates under these names.
        private ScbeResultHandler favoritesRetrievedAction { get { return FavoritesUpdated; } }
        private ScbeResultHandler collectionsUpdatedAction { get { return CollectionsUpdated; } }
        /// <summary>
        /// Some aliases point at the same event: raising CollectionContentChanged or
        /// CollectionsChanged reaches CollectionChanged subscribers, and collectionsUpdatedAction
        /// and UpdateCollectionsCompleted both reach CollectionsUpdated. Each alias returns the
        /// delegate as it is at read time, so it is null when nobody is subscribed and must be
        /// null-checked before invoking.
        /// </summary>
        private ScbeResultHandler CollectionContentChanged { get { return CollectionChanged; } }
        private ScbeResultHandler CollectionsChanged { get { return CollectionChanged; } }
        private ScbeResultHandler RenameCollectionCompleted { get { return CollectionRenamed; } }
        private ScbeResultHandler AddToCollectionCompleted { get { return AddedToCollection; } }
        private ScbeResultHandler UpdateCollectionsCompleted { get { return CollectionsUpdated; } }
        private ScbeResultHandler RemoveFromCollectionCompleted { get { return RemovedFromCollection; } }

        #endregion

        #region Properties

        /// <summary>
        /// Assigned in the constructor, so it holds whichever instance was constructed last.
        /// </summary>
        public static ScbeService Current { get; private set; }

        /// <summary>
        /// True once favourites have been loaded into the cache. GetAllFavoritesAsync then serves
        /// the cache instead of fetching. The setter notifies only on a real change.
        /// </summary>
        public virtual bool FavoritesFetched
        {
            get
            {
                return favoritesFetched;
            }

            private set
            {
                if (favoritesFetched == value)
                {
                    return;
                }

                favoritesFetched = value;
                OnPropertyChanged("FavoritesFetched");
            }
        }

        /// <summary>
        /// Same pattern as FavoritesFetched; StartService and the auto-sync handler reset both
        /// flags together.
        /// </summary>
        public virtual bool CollectionsFetched
        {
            get
            {
               return collectionsFetched;
            }

            private set
            {
                if (collectionsFetched == value)
                {
                    return;
                }

                collectionsFetched = value;
                OnPropertyChanged("CollectionsFetched");
            }
        }        

        /// <summary>
        /// IsReady is derived from this flag, so the setter raises change notifications for both
        /// names.
        /// </summary>
        public bool IsSyncing
        {
            get
            {
                return isSync;
            }

            private set
            {
                if (isSync == value)
                {
                    return;
                }

                isSync = value;
                OnPropertyChanged("IsSyncing");
                OnPropertyChanged("IsReady");
            }
        }

        /// <summary>
        /// Computed from the two protected flags and has no backing field; its change notifications
        /// come from their setters.
        /// </summary>
        public bool IsRetrieving
        {
            get
            {
                return IsRetrievingCollections || IsRetrievingFavorites;
            }
        }

        /// <summary>
        /// Both conditions must hold: a signed-in account and the auto-sync setting switched on.
        /// </summary>
        public bool RemoteFavoritesAccessable
        {
            get
            {
                return AccountManager.AccountService.SignedInAccount != null && SettingsService.Current.ApplicationSettings.AutoSyncFavoritesEnabled;
            }
        }

        /// <summary>
        /// False while any retrieval or sync is running; for example, IsRetrievingCollections true
        /// with IsSyncing false still gives false.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return !IsRetrieving && !IsSyncing;
            }
        }

        /// <summary>
        /// Unlike the other flags, this setter raises PropertyChanged even when the value does not
        /// change.
        /// </summary>
        public bool IsInitialSignInSyncing
        {
            get
            {
                return this.isInitialSignInSyncing;
            }

            set
            {
                this.isInitialSignInSyncing = value;
                this.OnPropertyChanged("IsInitialSignInSyncing");
            }
        }
        #endregion

        #region Internal Connection Handling

        /// <summary>
        /// The setter notifies on every assignment, including repeated ones, and always notifies
        /// for IsReady as well.
        /// </summary>
        protected bool IsRetrievingFavorites
        {
            get
            {
                return retrievingFavorites;
            }

            private set
            {
                retrievingFavorites = value;
                OnPropertyChanged("IsRetrieving");
                OnPropertyChanged("IsReady");
            }
        }

        protected bool IsRetrievingCollections
        {
            get
            {
                return retrievingCollections;
            }

            private set
            {
                retrievingCollections = value;
                OnPropertyChanged("IsRetrieving");
                OnPropertyChanged("IsReady");
            }
        }

        /// <summary>
        /// Returns null while the DisableSCBEenabler setting is on, even if a client was already
        /// built, and that null is what makes the public operations take their error paths.
        /// Otherwise the null check and the initializer run under syncLock, so concurrent first
        /// reads do not both start initialization.
        /// </summary>
        private ScbeClient ScbeClient
        {
            get
            {
                if (SettingsService.Current.ApplicationSettings.DisableSCBEenabler)
                {
                    return null;
                }

                lock (syncLock)
                {
                    if (scbeClient == null)
                    {
                        InitializeScbeClient();
                    }
                }

                return scbeClient;
            }
        }

        #endregion

        #region Service Initialization
        public ScbeService()
        {
            Current = this;           
            this.serviceName = (string)Application.Current.Resources["AccountServiceName"];
        }

        /// <summary>
        /// Both fetched flags are cleared first, so the first read after start goes to the remote
        /// store.
        /// </summary>
        public void StartService(ApplicationServiceContext context)
        {
            this.FavoritesFetched = false;
            this.CollectionsFetched = false;

            // Runs on a worker thread, so StartService returns before any sign-in handling is
            // done.
            Task.Run(() => { OnAccountServiceInitialized(); });
            SettingsService.Current.ApplicationSettings.PropertyChanged += (s, e) =>
            {
                // RemoteFavoritesAccessable also checks the new setting value, so this reacts only
                // when auto-sync is turned on while signed in; turning it off does nothing here.
                if (e.PropertyName == "AutoSyncFavoritesEnabled" && RemoteFavoritesAccessable)
                {
                    // Clearing the flags makes later reads fetch again instead of serving a cache
                    // built under the old setting.
                    this.FavoritesFetched = false;
                    this.CollectionsFetched = false;
                    SyncWhenReady(false);
                }
            };

            Microsoft.Phone.Shell.PhoneApplicationService.Current.Activated += OnApplicationActivated;
            Microsoft.Phone.Shell.PhoneApplicationService.Current.Deactivated += OnApplicationDeactivated;
        }

        /// <summary>
        /// A current account is handled before the AccountChanged subscription, so an account
        /// already present at start is seen by HandleSignIn.
        /// </summary>
        private void OnAccountServiceInitialized()
        {
            if (AccountManager.AccountService.SignedInAccount != null)
            {
                HandleSignIn(AccountManager.AccountService.SignedInAccount);
            }
            AccountManager.AccountService.AccountChanged += OnAccountChanged;
        }

        /// <summary>
        /// Undoes the lifecycle subscriptions that StartService added and releases the wait handle.
        /// </summary>
        public void StopService()
        {
            if (waitForFavoriteToBeAdded != null)
            {
                waitForFavoriteToBeAdded.Close();
                waitForFavoriteToBeAdded = null;
            }

            Microsoft.Phone.Shell.PhoneApplicationService.Current.Activated -= OnApplicationActivated;
            Microsoft.Phone.Shell.PhoneApplicationService.Current.Deactivated -= OnApplicationDeactivated;
        }
        #endregion Service Initialization

        #region Favorites Synchronization

        /// <summary>
        /// Passes true as the second argument of the shared add routine.
        /// </summary>
        public Task<ScbeResultArgs> AddFavoriteAsync(SearchResult searchResult)
        {
            return DoAddFavoriteAsync(searchResult, true);
        }

        /// <summary>
        /// Deletes the remote copy of a favourite. The outcome goes both to the caller and to the
        /// FavoriteRemoved and FavoritesRemoved events, which are raised on every path through this
        /// method.
        /// </summary>
        public async Task<ScbeResultArgs> RemoveFavoriteAsync(SearchResult searchResult, bool forceSync = true)
        {
            // fallback
            if (ScbeClient == null)
            {
                // With no client, this result carries UnknownError and a false success flag.
                ScbeResultArgs args = new ScbeResultArgs(CommunicationRequestType.FavoriteRemoved, false, searchResult, ScbeError.UnknownError);

                // call events
                if (this.FavoriteRemoved != null)
                {
                    this.FavoriteRemoved(this, args);
                }

                if (this.FavoritesRemoved != null)
                {
                    this.FavoritesRemoved(this, args);
                }

                return args;
            }

            try
            {
                // retrieve SCBE favorite from database
                FavoritePlace favoritePlace = FetchSCBEFavorite(searchResult);

                // exception if not found
                if (favoritePlace == null)
                {
                    // Thrown so the ScbeResultException handler below reports ItemNotFound through
                    // the events.
                    throw new ScbeResultException(ScbeError.ItemNotFound);
                }

                // delete SCBE object
                ScbeResponse response = await this.ScbeClient.DeleteAsync(favoritePlace);

                // error or exception
                this.ValidateResponse(response);

                // call events
                if (this.FavoriteRemoved != null)
                {
                    this.FavoriteRemoved(this, new ScbeResultArgs(CommunicationRequestType.FavoriteRemoved, true, searchResult));
                }

                if (this.FavoritesRemoved != null)
                {
                    this.FavoritesRemoved(this, new ScbeResultArgs(CommunicationRequestType.FavoriteRemoved, true, searchResult));
                }
            }
            catch (ScbeResultException sre)
            {
                // This error result is built with the success flag set to true, unlike the
                // no-client case above.
                ScbeResultArgs args = new ScbeResultArgs(CommunicationRequestType.FavoriteRemoved, true, searchResult, sre.Error);

                // call events
                if (this.FavoriteRemoved != null)
                {
                    this.FavoriteRemoved(this, args);
                }

                if (this.FavoritesRemoved != null)
                {
                    this.FavoritesRemoved(this, args);
                }

                // In case of legacy favorites, sync again on Auth Challenge
                if (sre.Error == ScbeError.AuthenticationChallenge && searchResult.FavoriteId < 0)
                {
                    // The retry uses the default forceSync value, whatever value was passed in.
                    return await this.RemoveFavoriteAsync(searchResult);
                }

                return args;
            }
            catch (Exception e)
            {
                // Any other exception is turned into an ScbeError by TranslateException before the
                // events are raised.
                ScbeResultArgs args = new ScbeResultArgs(CommunicationRequestType.FavoriteRemoved, true, searchResult, this.TranslateException(e));
                if (this.FavoriteRemoved != null)
                {
                    this.FavoriteRemoved(this, args);
                }

                if (this.FavoritesRemoved != null)
                {
                    this.FavoritesRemoved(this, args);
                }

                return args;
            }

            // Reached only when the try block ran without throwing; the events have already fired.
            return new ScbeResultArgs(CommunicationRequestType.FavoriteRemoved, true, searchResult);
        }

        /// <summary>
        /// Returns right away, and the result comes later through FavoriteRenamed from the update
        /// callback. Without a client the method does nothing and raises no event.
        /// </summary>
        public void ModifyFavorite(SearchResult searchResult, bool forceLogin = true)
        {
            if (ScbeClient == null)
            {
                return;
            }

            // A null result, or a FavoriteId of zero or below, skips the lookup. For example,
            // FavoriteId 0 leads to the InternalError event and nothing is sent.
            FavoritePlace remoteFavorite = searchResult == null || searchResult.FavoriteId <= 0 ? null : FetchSCBEFavorite(searchResult);

            if (remoteFavorite == null)
            {
                if (this.FavoriteRenamed != null)
                {
                    this.FavoriteRenamed(this, new ScbeResultArgs(CommunicationRequestType.FavoriteRenamed, true, searchResult, ScbeError.InternalError));
                }

                return;
            }

            // Merges the local search result into the remote object before it is sent.
            remoteFavorite = this.ToFavoritePlace(searchResult, remoteFavorite);

            string key = this.GetSearchResultKey(searchResult);
            // The entry is replaced only if the key is already cached. Remove followed by Add
            // makes the dictionary hold the new instance, and an uncached favourite is not added.
            if (this.favoritesDict.Remove(key))
            {
                this.favoritesDict.Add(key, searchResult);
            }

            ScbeClient.Update(remoteFavorite, response =>
            {
                if (response.Status == ScbeResponseStatus.Error)
                {
                    if (this.FavoriteRenamed != null)
                    {
                        this.FavoriteRenamed(this, new ScbeResultArgs(CommunicationRequestType.FavoriteRenamed, false, searchResult, ScbeError.UnknownError));
                    }

                    // if requested update autosync: relogin and synchronise
                    if (forceLogin)
                    {
                        // With forceLogin set, an update error triggers a fresh sign-in followed
                        // by a sync.
                        HandleSignInAndSync();
                    }
                }
                else
                {
                    if (this.FavoriteRenamed != null)
                    {
                        this.FavoriteRenamed(this, new ScbeResultArgs(CommunicationRequestType.FavoriteRenamed, false, searchResult));
                    }
                }
            }, EvvoLor.OperationScope.Synchronized);
        }

        /// <summary>
        /// Returns a read-only copy of the cached values, so later cache changes do not affect the
        /// caller's list. If the copy throws, a plain empty List is returned.
        /// </summary>
        public virtual IList<SearchResult> GetAllFavorites()
        {
            try
            {
                return Enumerable.ToList(this.favoritesDict.Values).AsReadOnly();
            }
            catch (System.Exception)
            {
                return new List<SearchResult>();
            }
        }

        public virtual async Task<IList<SearchResult>> GetAllFavoritesAsync()
        {
            List<SearchResult> returnCollection = new List<SearchResult>();

            try
            {
                // A fetched cache answers directly; otherwise the call waits for a full retrieval,
                // passing true.
                if (this.FavoritesFetched)
                {
                    returnCollection = Enumerable.ToList(this.favoritesDict.Values);
                }
                else
                {
                    IList<SearchResult> list = (await this.RetrieveAllFavoritesTask(true)).ReturnValue as IList<SearchResult>;
                    // If ReturnValue is not a List, the cast throws and the catch below falls back
                    // to the empty list.
                    returnCollection = (List<SearchResult>)list;
                }
            }
            catch (Exception)
            {
                // skip exceptions in case of timeout, return empty list
            }

            return returnCollection.AsReadOnly();
        }
        #endregion

        #region Collections Synchronization

        public void Synchronize()
        {
            Synchronize(false);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; they learn the outcome only through the
        /// Synchronized event.
        /// </summary>
        public async void Synchronize(bool ignoreAutoSyncProperty)
        {
            // Stored in a field so that later steps can read it outside this call.
            this.ignoreAutoSyncProperty = ignoreAutoSyncProperty;
            // fallback
            if (ScbeClient == null)
            {
                // call event
                if (this.Synchronized != null)
                {
                    this.Synchronized(this, new ScbeResultArgs(CommunicationRequestType.Unknown, true, ScbeError.UnknownError));
                }

                return;
            }

            // shared logic of autosync switch and general button
            if (AccountManager.AccountService.SignedInAccount == null || !SettingsService.Current.ApplicationSettings.AutoSyncFavoritesEnabled && !ignoreAutoSyncProperty)
            {
                // call event
                if (this.Synchronized != null)
                {
                    this.Synchronized(this, new ScbeResultArgs(CommunicationRequestType.Unknown, true, ScbeError.AuthenticationNeeded));
                }

                return;                
            }

            // favorites always synchronized, collections after fetching
            Task<ScbeResultArgs> task = this.RetrieveAllFavoritesTask(false);
            ScbeResultArgs args = await task;
            
            // exception occured
            if (args.Error != ScbeError.OK)
            {
                // call event
                if (this.Synchronized != null)
                {
                    this.Synchronized(this, args);
                }

                return;
            }            

            // Neither retrieval is awaited, so this method returns before collections and
            // favourites finish loading.
            this.RetrieveAllCollections(false);
            this.RetrieveAllFavorites(false);
        }

        #endregion
    }
}
