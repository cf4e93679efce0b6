/*
 * Keeps the route service's places and commutes in step with the user's favorites and account.
 * CreateCommuteAsync turns two destinations into favorites and linked places, then creates one or
 * two commutes, and rolls back what it added if creation fails or is cancelled. Event handlers for
 * favorite changes, favorite sync completion, account changes and automatically created commutes
 * relink places to favorites, by remote id or by distance, and rename them. SynchronizeAsync runs
 * pull, favorite sync, orphan cleanup and push in that order, guarded by IsSynchronizing.
 * AutomaticSync keeps retrying that sync on a deferred timer until one succeeds, then skips
 * further runs for 24 hours.
 */
using System;
using HERE.Account;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Device.Location;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Services
{
    public class MyRouteStorageService : IMyRouteStorageService
    {
        /// <summary>
        /// Delay handed to Deferred.Execute when AutomaticSync reschedules itself after a failed
        /// sync or unmet preconditions.
        /// </summary>
        public const int SYNC_DELAY_TIME = 120000;

        #region Fields

        private readonly IFavoritesService favorites;
        private readonly IMyRoute myRoute;
        private readonly IAccountService accountService;
        private readonly IAppSettingsService appSettings;
        private readonly IAnalyticsService analytics;
        /// <summary>
        /// Reset at the start of every CreateCommuteAsync call and set by CancelCommuteCreation; it
        /// is checked only after the awaited creation calls, so a cancel during an await still
        /// triggers cleanup.
        /// </summary>
        private bool cancelCommuteCreation;

        #endregion Fields 

        #region Constructors (2) 

        public MyRouteStorageService()
            : this(ApplicationContext.Services.FavoritesService, ApplicationContext.Nmaa.GetMyRoute(), ApplicationContext.Services.HereAccount, ApplicationContext.Services.AppSettings, ApplicationContext.Services.Analytics)
        {
        }

        public MyRouteStorageService(IFavoritesService favorites, IMyRoute myRoute, IAccountService accountService, IAppSettingsService appSettings, IAnalyticsService analytics)
        {
            this.favorites = favorites;
            this.myRoute = myRoute;
            this.accountService = accountService;
            this.appSettings = appSettings;
            this.analytics = analytics;
            IsSyncAllowed = true;

            // The handlers below keep places and favorites linked, so the service must live as
            // long as these sources raise events.
            myRoute.CommuteCreatedEvent += OnCommuteCreated;
            accountService.AccountChanged += OnHereAccountChanged;
            favorites.SynchronizeCompleted += OnSynchronizeCompleted;

            // ClearNokiaIdsFromFavorites must run before SetupAccount, because it reads
            // SavedAccountId and SetupAccount overwrites it with the current account id.
            if (accountService.SignedInAccount != null)
            {
                ClearNokiaIdsFromFavorites();
                SetupAccount();
            }
            else
            {
                // With no signed-in account, SavedAccountId and local data are left untouched
                // here; only the endpoint options are set.
                SetScbeOptions();
            }

            // The Remove/Add handling in OnFavoritesChanged only runs when the favorites
            // collection raises change notifications.
            var notifyingFavorites = favorites.Favorites as INotifyCollectionChanged;
            if (notifyingFavorites != null)
            {
                notifyingFavorites.CollectionChanged += OnFavoritesChanged;
            }
        }

        #endregion Constructors 

        #region Properties (2) 

        /// <summary>
        /// Set for the duration of SynchronizeAsync so overlapping calls return at once, and read
        /// by OnFavoritesChanged to tell this service's sync from a favorites-only sync.
        /// </summary>
        public bool IsSynchronizing { get; private set; }

        /// <summary>
        /// Starts true and is only read by AutomaticSync as one of its preconditions.
        /// </summary>
        public bool IsSyncAllowed { get; set; }

        #endregion Properties 

        #region Methods

        // Public Methods

        public async Task<ICommuteCreatedArgs> CreateCommuteAsync(Destination startPoint, Destination endPoint,
            DateTime? toTime, DateTime? backTime)
        {
            // toTime is required: its Value is read unconditionally for the outbound commute,
            // while backTime only adds the return leg when present.
            cancelCommuteCreation = false;
            ICommute commute = null;
            IMyPlace startMyPlace=null,endMyPlace=null;
            Destination startDestination=null,endDestination=null;
            // A destination that was not yet a favorite is added and remembered in
            // startDestination, so the cleanup below can remove it again.
            if (!FavoritesHelper.IsFavorite(favorites, startPoint))
            {
                favorites.Add(startPoint);
                startDestination = startPoint;
            }
            else if (startPoint.FavoriteId <= 0 ||
                     startPoint.FavoriteId.ToString() == startPoint.RemoteId)
            {
                // Potential favourites mismatch - we have favourites which are potentially cloned.
                // Favourites as these are okay to proceed and we do not want favourites which may be cloned 
                // but do not have correct clones
                startPoint = favorites.Favorites.FirstOrDefault(x => x.Equals(startPoint));
            }

            if (!FavoritesHelper.IsFavorite(favorites, endPoint))
            {
                favorites.Add(endPoint);
                endDestination = endPoint;
            }
            else if (endPoint.FavoriteId <= 0 || endPoint.FavoriteId.ToString() == endPoint.RemoteId)
            {
                // Potential favourites mismatch - we have favourites which are potentially cloned.
                // Favourites as these are okay to proceed and we do not want favourites which may be cloned 
                // but do not have correct clones
                endPoint = favorites.Favorites.FirstOrDefault(x => x.Equals(endPoint));
            }

            // Resolution order: a place already linked by remote id, else a newly created place,
            // else the nearest existing place within 10 metres relinked to this favorite. Only a
            // newly created place lands in startMyPlace, so only that one is deleted on failure.
            IMyPlace from = FindPlace(startPoint)
                            ?? (startMyPlace = CreatePlace(startPoint))
                            ?? UpdatePlace(startPoint);
            IMyPlace to = FindPlace(endPoint)
                          ?? (endMyPlace = CreatePlace(endPoint))
                          ?? UpdatePlace(endPoint);

            // Returns the creation result whose Error and Commute decide what happens next; it is
            // also the value this method returns.
            var commuteCreateTask = await myRoute.CreateCommuteAsync(from, to, toTime.Value.ToUnixTimestamp());

            LogNacEvents(commuteCreateTask);

            if (commuteCreateTask.Error == MyRouteError.NoError && !cancelCommuteCreation)
            {
                commute = commuteCreateTask.Commute;
                if (backTime != null)
                {
                    // Wait for 100 milliseconds to ensure commutes get created sequentially:
                    await Task.Run(() => System.Threading.Thread.Sleep(100));

                    var commuteCreateTask2 = await myRoute.CreateCommuteAsync(to, from, backTime.Value.ToUnixTimestamp());

                    LogNacEvents(commuteCreateTask2);

                    if (commuteCreateTask2.Error != MyRouteError.NoError)
                    {
                        // The first commute stays in commute, so a failing return leg makes the
                        // cleanup below delete the outbound one too unless places or favorites
                        // were added.
                        commuteCreateTask = commuteCreateTask2;
                    }
                }
            }

            // Rollback order matters. Removing an added favorite can raise the collection Remove
            // handler, which deletes the place linked to it, so the matching place variable is
            // nulled to avoid deleting it again. Whenever a place or favorite is removed, commute
            // is nulled, so DeleteCommute only runs when both endpoints already existed. Example:
            // both points were existing favorites with linked places and the return leg fails;
            // only the outbound commute is deleted.
            if (commuteCreateTask.Error != MyRouteError.NoError || cancelCommuteCreation) // if cancelled always delete created commutes
            {
                // Cleanup
                if (startDestination != null)
                {
                    startMyPlace = null;
                    commute = null;
                    favorites.Remove(startDestination);
                }

                if (endDestination != null)
                {
                    endMyPlace = null;
                    commute = null;
                    favorites.Remove(endDestination);
                }

                if (startMyPlace != null)
                {
                    commute = null;
                    DeletePlace(startMyPlace);
                }

                if (endMyPlace != null)
                {
                    commute = null;
                    DeletePlace(endMyPlace);
                }

                if (commute != null)
                {
                    DeleteCommute(commute);
                }
            }

            return commuteCreateTask;
        }

        public void CancelCommuteCreation()
        {
            cancelCommuteCreation = true;
            // The flag covers work this method does after an await returns; the route service call
            // stops its own pending creation.
            myRoute.CancelCommuteCreation();
        }

        /// <summary>
        /// Links each commute end to its favorite's remote id and renames the place to the
        /// favorite's title; both helpers skip the call when the value already matches.
        /// </summary>
        public void AssociateFavourites(ICommute commute, Destination startPoint, Destination endPoint)
        {
            SetPlaceFavourite(commute.Start, startPoint.RemoteId);
            SetPlaceFavourite(commute.End, endPoint.RemoteId);
            RenamePlace(commute.Start, startPoint.AddressTitle);
            RenamePlace(commute.End, endPoint.AddressTitle);
        }

        public bool DeleteCommute(ICommute commute)
        {
            var destination = myRoute.DeleteCommute(commute);

            // Always logged as a manual deletion; the count is taken after the deletion, so it
            // reflects the commutes that remain.
            LogNACCommuteDeletedEvent(true);

            return destination;
        }

        public IList<ICommute> GetAllCommutes()
        {
            return myRoute.Commutes;
        }

        public IList<ICommute> GetCommutesAround(GeoCoordinate geoCoordinate)
        {
            // The route service expects its own coordinate type, so the GeoCoordinate is converted
            // first.
            var center = GeoHelper.ToNMAACoordinates(geoCoordinate);

            return myRoute.GetCommutesStartingNear(center);
        }

        public ICommute GetCommuteById(uint commuteId)
        {
            return myRoute.GetCommuteById(commuteId);
        }

        public async Task<MyRouteError> SynchronizeAsync()
        {
            var startTime = DateTime.Now;
            // Stays UnknownError when a sync is already running; the analytics event is still
            // logged in that case.
            var error = MyRouteError.UnknownError;
            if (!IsSynchronizing)
            {
                IsSynchronizing = true;
                try
                {
                    var response = await myRoute.PullAsync();

                    error = response;
                
                    if (error == MyRouteError.NoError)
                    {
                        // Favorites are synced only after a successful pull, and orphan removal
                        // runs only after favorites succeed, so it compares places against the
                        // latest favorite remote ids before the push.
                        var favoriteSyncResponse = await favorites.Syncronize();

                        if (favoriteSyncResponse.Succeeded)
                        {
                            RemoveOrphanCommutes();

                            error = await myRoute.PushAsync();
                        }
                        else
                            error = MyRouteError.WorkerSyncError;
                    }
                }
                finally
                {
                    // This is in a finally block, so an exception from an awaited step still
                    // resets IsSynchronizing.
                    IsSynchronizing = false;
                }
            }

            analytics.LogEvent("MC_Synchronized", 1, new Dictionary<string, string>
                        {
                            {"Error", error.ToString()},
                            {"Time", (DateTime.Now-startTime).TotalMilliseconds.ToString(System.Globalization.CultureInfo.InvariantCulture)}
                        });

            return error;
        }

        public async Task<MyRouteError> CancelSynchronizeAsync()
        {
            var response = await myRoute.CancelSynchronizeAsync();

            return response;
        }
        public Destination GetDestinationForPlace(IMyPlace place)
        {
            // Matches by remote id; returns null when no favorite carries the place's FavouriteId.
            var destination = favorites.Favorites.FirstOrDefault(x => x.RemoteId == place.FavouriteId);

            return destination;
        }

        public async Task<MyRouteError> DeleteUserDataAsync()
        {
            var response = MyRouteError.NoError;
            // When signed out there is no remote data, so response stays NoError and only local
            // data is deleted. If the remote deletion fails, local data is kept.
            if (accountService.SignedInAccount != null)
            {
                response = await myRoute.DeleteRemoteDataAsync();
            }

            if (response == MyRouteError.NoError)
                DeleteLocalData();

            return response;
        }

        //  Private Methods

        private void RemoveOrphanCommutes()
        {
            // A place counts as orphaned only if it has a FavouriteId that no favorite carries as
            // RemoteId; places with an empty FavouriteId are kept so OnSynchronizeCompleted can
            // match them later.
            var places = myRoute.GetPlaces();
            var orphanPlaces = places.Where(place => !String.IsNullOrEmpty(place.FavouriteId) && !favorites.Favorites.Any(favorite => favorite.RemoteId == place.FavouriteId));

            foreach (var place in orphanPlaces)
            {
                DeletePlace(place);
            }
        }

        private void RenamePlace(IMyPlace place, string name)
        {
            // This is important because currently there is a bug in NMAA which allows to rename to the same name, despite it will not synchronize.
            if (place.Name != name)
            {
                myRoute.RenamePlace(place, name);
            }
        }

        private void SetPlaceFavourite(IMyPlace place, string favouriteId)
        {
            // Skips the call when the id is already set, so no needless change is recorded for
            // sync.
            if (place.FavouriteId != favouriteId)
            {
                myRoute.SetPlaceFavourite(place, favouriteId);
            }
        }

        private void OnCommuteCreated(object sender, ICommuteCreatedArgs e)
        {
            // Only commutes the route service created on its own and without error get favorites
            // here; user-created ones are logged by CreateCommuteAsync.
            if (!e.UserCreatedCommute && e.Error == MyRouteError.NoError)
            {
                HandleAutomaticallyCommuteCreation(e.Commute);
                LogNacEvents(e);
            }
        }

        private void HandleAutomaticallyCommuteCreation(ICommute commute)
        {
            // Each end falls back in turn: a favorite linked by remote id, then the nearest
            // favorite within 100 metres, then a new favorite built from the place.
            var start = GetDestinationForPlace(commute.Start)
                ?? FindClosestFavoriteToPlace(commute.Start)
                ?? CreateFavoriteForPlace(commute.Start);

            var destination = GetDestinationForPlace(commute.End)
                              ?? FindClosestFavoriteToPlace(commute.End)
                              ?? CreateFavoriteForPlace(commute.End);

            AssociateFavourites(commute, start, destination);
        }

        private Destination FindClosestFavoriteToPlace(IMyPlace place)
        {
            var placePosition = GeoHelper.ToSystemCoordinates(place.Coordinates);
            // Picks the nearest favorite by distance in metres; an empty favorites list yields
            // null.
            var closestFavorite = favorites.Favorites.OrderBy(x => x.Position.GetDistanceTo(placePosition)).FirstOrDefault();

            // The limit is inclusive: a favorite exactly 100 metres away is kept, one at 100.5
            // metres is rejected.
            if (closestFavorite == null || placePosition.GetDistanceTo(closestFavorite.Position) > 100)
            {
                closestFavorite = null;
            }

            return closestFavorite;
        }

        private Destination CreateFavoriteForPlace(IMyPlace place)
        {
            var destination = place.ToDriveDestination();
            favorites.Add(destination);

            return destination;
        }

        private IMyPlace FindPlace(Destination destination)
        {
            var place = myRoute.GetPlaces().FirstOrDefault(x => x.FavouriteId == destination.RemoteId);

            return place;
        }

        private IMyPlace CreatePlace(Destination destination)
        {
            var center = GeoHelper.ToNMAACoordinates(destination.Position);

            IMyPlace place;
            // The created place comes back through the out parameter and may be null, which lets
            // CreateCommuteAsync fall through to UpdatePlace.
            myRoute.CreatePlace(center, destination.AddressTitle, destination.RemoteId, out place);

            return place;
        }

        private IMyPlace UpdatePlace(Destination destination)
        {
            // Only places strictly closer than 10 metres qualify; the nearest one is relinked to
            // this favorite's remote id.
            var place = ClosestPlace(destination.Position, myRoute.GetPlaces(),
                myPlace => GeoHelper.ToSystemCoordinates(myPlace.Coordinates), 10);

            if (place != null)
            {
                myRoute.SetPlaceFavourite(place, destination.RemoteId);
            }

            return place;
        }

        private void OnFavoritesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    
                    // Places are read once and reused for every new item in this notification.
                    var myPlaces = myRoute.GetPlaces();

                    foreach (Destination destination in e.NewItems.Cast<Destination>())
                    {
                        //Update syncronized items
                        var localId = destination.FavoriteId.ToString();
                        // A favorite whose local id differs from its remote id has been synced,
                        // for example FavoriteId 7 with RemoteId "abc": places still linked to "7"
                        // are moved to "abc".
                        if (localId != destination.RemoteId)
                        {
                            foreach (var place in myPlaces.Where(x => x.FavouriteId == localId && x.FavouriteId != destination.RemoteId))
                            {
                                SetPlaceFavourite(place, destination.RemoteId);
                            }
                        }

                        //Update names
                        foreach (var place in myPlaces.Where(x => x.FavouriteId == destination.RemoteId))
                        {
                            RenamePlace(place, destination.AddressTitle);
                        }
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:

                    //NB If an item has been synced it has a remote assigned to it.
                    //So it is safe just to use this to identify if the favourite is synced to NokiaId

                    if (favorites.IsSynchronizing && !IsSynchronizing)
                        return;

                    var commuteDeletionOccurred = false;
                    foreach (Destination destination in e.OldItems.Cast<Destination>())
                    {
                        // Only the first place linked to each removed favorite is deleted.
                        var place = myRoute.GetPlaces().FirstOrDefault(place1 => place1.FavouriteId == destination.RemoteId);

                        if (place != null)
                        {
                            DeletePlace(place);
                            commuteDeletionOccurred = true;
                        }
                    }

                    // One deletion event is logged per notification, however many places were
                    // removed.
                    if (commuteDeletionOccurred)
                        LogNACCommuteDeletedEvent(false);

                    break;
            }
        }

        private void DeletePlace(IMyPlace place)
        {
            // Failures are caught so callers looping over several places carry on; Debugger.Break
            // only stops an attached debugger.
            try
            {
                myRoute.DeletePlace(place);
            }
            catch (Exception)
            {
                Debugger.Break();
            }
        }

        private void DeleteLocalData()
        {
            myRoute.DeleteLocalData();

        }

        private void LogNACCommuteDeletedEvent(bool manualDeletion)
        {
            var attributes = new Dictionary<string, string>();
            attributes["Manual"] = manualDeletion ? "Yes" : "No";
            // Count is the number of commutes at logging time, after the change being reported.
            attributes["Count"] = GetAllCommutes().Count().ToString();

            analytics.LogEvent("MC_commute_deleted", 0, attributes);
        }

        private void LogNacEvents(ICommuteCreatedArgs e)
        {
            var attributes = new Dictionary<string, string>
            {
                {"Manual", e.UserCreatedCommute ? "Yes" : "No"},
                {"Count", GetAllCommutes().Count().ToString()},
                {"Error", e.Error.ToString()}
            };

            analytics.LogEvent("MC_commute_created", 0, attributes);
        }

        #region Account

        private void OnHereAccountChanged(object sender, IAccount hereAccount)
        {
            // Runs on the calling thread before SetupAccount, so it still sees the previous
            // SavedAccountId.
            ClearNokiaIdsFromFavorites();
            // app settings change needs to be run on ui thread
            FwUtils.RunInUiThread(SetupAccount);
        }

        private void ClearNokiaIdsFromFavorites()
        {           
            if (accountService.SignedInAccount != null)
            {
                // When signed in and the saved account id is empty or lacks the "HERE" prefix,
                // every place is unlinked by setting an empty FavouriteId; OnSynchronizeCompleted
                // relinks them by distance later.
                if (string.IsNullOrEmpty(appSettings.SavedAccountId) || appSettings.SavedAccountId.StartsWith("HERE") == false)
                {
                    foreach (var place in myRoute.GetPlaces())
                    {
                        myRoute.SetPlaceFavourite(place, string.Empty);
                    }
                }
            }
        }

        private void OnSynchronizeCompleted(object sender, FavoriteSyncronizedResponse response)
        {
            if (response.Succeeded)
            {
                //When beginning sync via a new account all places will be missing Ids
                //For matching places we will copy the clones Ids

                var myPlaces = myRoute.GetPlaces().ToList();

                var invalidMyPlaces = myPlaces.Where(myCommutePlace => string.IsNullOrEmpty(myCommutePlace.FavouriteId));
                
                //Not very efficent -  but a one time process to match up favourites clones.
                var matchingPlaces = invalidMyPlaces.Select(invalidPlace => new
                    {
                        MyCommutePlace = invalidPlace, 
                        Favorite = ClosestPlace(GeoHelper.ToSystemCoordinates(invalidPlace.Coordinates), favorites.Favorites, fav => fav.Position, 500)
                    }).Where(myPlaceFavorite => myPlaceFavorite.Favorite != null);

                foreach (var placeToUpdate in matchingPlaces)
                {
                    myRoute.SetPlaceFavourite(placeToUpdate.MyCommutePlace, placeToUpdate.Favorite.RemoteId);
                }
            }
        }

        private static T ClosestPlace<T>(GeoCoordinate myPlace, IEnumerable<T> favoriteList, Func<T, GeoCoordinate> position, double maximalDistance = 500)
        {
            // Generic so it serves both places and favorites; position maps an item to its
            // coordinate. Distances are in metres and the limit is strict, so an item exactly
            // maximalDistance away is excluded.
            var favoritesWithDistance = favoriteList
                .Select(favorite => new { Favorite = favorite, Distance = position(favorite).GetDistanceTo(myPlace) })
                .Where(favoriteWithDistance => favoriteWithDistance.Distance < maximalDistance)
                .OrderBy(favoriteWithDistance => favoriteWithDistance.Distance)
                .Select(favoriteWithDistance => favoriteWithDistance.Favorite);

            return favoritesWithDistance.FirstOrDefault();


        }

        private void SetScbeOptions()
        {
            // The endpoint comes from application resources. Signed in, the user id and "Bearer "
            // plus the token are passed; signed out, an empty user and the bare "Bearer " prefix
            // are passed.
            var scbeEndPoint = (string)Application.Current.Resources["ProductionScbeEndpoint"];

            if (accountService.SignedInAccount != null)
            {
                myRoute.SetScbeOptions(scbeEndPoint, accountService.SignedInAccount.UserId, "Bearer " + accountService.SignedInAccount.Token);
            }
            else
            {
                myRoute.SetScbeOptions(scbeEndPoint, "", "Bearer ");
            }
        }

        private void SetupAccount()
        {
            // Local route data is deleted only if an account was recorded before and now a
            // different account is signed in or no one is. Example: saved "A", signed in "B": data
            // deleted, then "B" saved. Saved empty, signed in "B": data kept, "B" saved.
            if (IsCurrentRouteAssignedToUser())
            {
                if (IsSignedInWithNewAccount() || IsSignedOut())
                {
                    DeleteLocalData();
                }
            }
            
            SetScbeOptions();

            // Recording the current account last keeps the checks above comparing against the
            // previous one; signing out stores an empty id.
            appSettings.SavedAccountId = accountService.SignedInAccount != null ? accountService.SignedInAccount.UserId : string.Empty;
        }

        private bool IsCurrentRouteAssignedToUser()
        {
            return !string.IsNullOrEmpty(appSettings.SavedAccountId);
        }

        private bool IsSignedInWithNewAccount()
        {
            return accountService.SignedInAccount != null && appSettings.SavedAccountId != accountService.SignedInAccount.UserId;
        }

        private bool IsSignedOut()
        {
            return accountService.SignedInAccount == null;
        }
        #endregion Account

        /// <summary>
        /// Fire-and-forget entry point with no task to await; it reschedules itself through
        /// Deferred.Execute until a sync succeeds.
        /// </summary>
        public static async void AutomaticSync()
        {
            var mrs = ApplicationContext.Services.MyRouteStorage;
            var appSettings = ApplicationContext.Services.AppSettings;
            var netInfo = ApplicationContext.Services.NetworkInfo;
            var accountService = ApplicationContext.Services.HereAccount;

            if (appSettings.LastCommuteSync.HasValue)
            {
                var diff = DateTime.Now - appSettings.LastCommuteSync.Value;

                // Returns without rescheduling while the last successful sync is under 24 hours
                // old.
                if (diff.Ticks < TimeSpan.TicksPerMinute*60*24)
                    return;
            }

            if (appSettings.MyRouteUserEnabled && appSettings.IsAutoSyncEnabled && mrs.IsSyncAllowed &&
                 accountService.IsSignedInWithValidToken &&
                appSettings.Online && netInfo.IsConnectionAvaliable() &&
                !(netInfo.IsRoaming() && !netInfo.HasWifiConnection()))
            {
                var error = await mrs.SynchronizeAsync();
                if (error == MyRouteError.NoError)
                {
                    // Only a successful sync updates LastCommuteSync, so the once-a-day check
                    // counts from the last success.
                    appSettings.LastCommuteSync = DateTime.Now;
                }
                else
                {
                    Deferred.Execute(AutomaticSync, SYNC_DELAY_TIME);
                }
            }
            else
            {
                Deferred.Execute(AutomaticSync, SYNC_DELAY_TIME);
            }
        }

        #endregion Methods 
    }
}
