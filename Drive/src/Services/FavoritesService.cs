/*
 * Keeps an observable, in-memory list of favourite destinations in step with an IScbeClient,
 * converting between the client's FavoritePlace records and Destination entities. Construction
 * binds the client to the current user, or to a saved id when signed out, and loads the list;
 * every account change repeats this on the UI thread. Add, Update and Remove each send one change
 * to the client and patch the list, Update and Add only from a successful callback, while
 * RetrieveFavorites rebuilds the whole list. Syncronize runs one synchronization at a time,
 * retries once after a silent sign-in when the server answers 401, reloads the list on success and
 * raises SynchronizeCompleted. Client responses that are not successful are sent to analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Drive.Utils;
using HERE.Account;
using EvvoLor;
using EvvoLor.DataModel;
using System.Device.Location;
using System.Collections.ObjectModel;
using Drive.Services.EventArguments;
using HERE.Account.Phone;
using HERE.Account.Phone.AccountSelector;
using Location = EvvoLor.DataModel.Location;

namespace Drive.Services
{
    public class FavoritesService : IFavoritesService
    {
        /// <summary>
        /// Only the parameterless constructor uses this to build its own client; the other
        /// constructor uses whatever client it is handed.
        /// </summary>
        private const ScbeEnvironment ScbeEnv = ScbeEnvironment.Production;

        private readonly IScbeClient scbeClient;
        private readonly IAnalyticsService analytics;
        private readonly IAccountService accountService;
        private readonly IAppSettingsService appSettings;

        /// <summary>
        /// Kept sorted by AddressTitle, by the OrderBy in RetrieveFavorites and the insert index in
        /// RegisterDestination. Favorites hands out this same instance, so readers see every later
        /// change.
        /// </summary>
        private readonly ObservableCollection<Destination> favorites = new ObservableCollection<Destination>();

        /// <summary>
        /// Non-null only while Syncronize is awaiting a run; IsSynchronizing and
        /// WaitOngoingSynchronizationCompleted both read it.
        /// </summary>
        private Task<FavoriteSyncronizedResponse> synchronizationTask;

        public event EventHandler<FavoriteSyncronizedResponse> SynchronizeCompleted;

        public IEnumerable<Destination> Favorites
        {
            get
            {
                return favorites;
            }
        }

        public FavoritesService() : 
            this(new ScbeClient(ScbeEnv), 
                ApplicationContext.Services.Analytics, 
                ApplicationContext.Services.HereAccount,
                ApplicationContext.Services.AppSettings)
        {
        }

        public FavoritesService(IScbeClient scbeClient, 
                                IAnalyticsService analytics,
                                IAccountService accountService,
                                IAppSettingsService appSettings)
        {
            this.analytics = analytics;
            this.accountService = accountService;
            this.appSettings = appSettings;
            this.scbeClient = scbeClient;

            // Each account change rebinds the client's user and reloads the list, marshalled to
            // the UI thread so the collection changes there.
            accountService.AccountChanged += (s, e) =>
            {
                FwUtils.RunInUiThread(SetupAccount);
            };

            // Runs once here so the list is loaded for whatever account is present at
            // construction, before any AccountChanged event.
            SetupAccount();
        }
        #region Api

        /// <summary>
        /// With no synchronization running this returns an already completed task whose result is
        /// null, so callers must allow for a null response.
        /// </summary>
        public Task<FavoriteSyncronizedResponse> WaitOngoingSynchronizationCompleted()
        {
            return synchronizationTask ?? Task.FromResult<FavoriteSyncronizedResponse>(null);
        }

        /// <summary>
        /// Casts to the concrete ScbeClient, so an injected IScbeClient of another type makes this
        /// throw InvalidCastException.
        /// </summary>
        public void ResetLastSyncTime()
        {
            ((ScbeClient)scbeClient).UpdateLastSyncTimeLocal<FavoritePlace>(0);
            ((ScbeClient)scbeClient).UpdateLastSyncTimeLocal<Collection>(0);
        }

        public void Update(Destination destination)
        {
            if (!this.IsFavorite(destination))
            {
                return;
            }

            // The id comes from GetFavoriteId and the record is read from the client's local copy;
            // only name and attribution are overwritten before the update is sent.
            int favoriteId = this.GetFavoriteId(destination);
            var favoritePlace = scbeClient.LocalScbeObject<FavoritePlace>(favoriteId);

            favoritePlace.name = destination.CustomTitle;
            favoritePlace.attribution = destination.Type;

            scbeClient.Update(favoritePlace, response =>
            {
                if (response.Status == ScbeResponseStatus.Successful)
                {
                    // The index is raised before the comparison, so index - 1 is the matching
                    // position: a match on the third entry leaves index at 3 and replaces
                    // favorites[2]. Breaking straight after the assignment stops the foreach from
                    // enumerating the collection it just changed.
                    int index = 0;
                    foreach (var destination1 in favorites)
                    {
                        index++;
                        if (destination1.FavoriteId == favoriteId)
                        {
                            favorites[index - 1] = destination;
                            break;
                        }
                    }
                }

                LogScbeStatus(response, "updateFavorites");
            });

            // Logged as soon as the update is sent, so the event is counted even when the client
            // later reports a failure.
            analytics.LogEvent("Fav_edited", 0, "param", "menu setting");
        }

        public async Task<bool> RemoveAllAsync()
        {
            var favoriteOperation = new TaskCompletionSource<bool>();
            var collectionOperation = new TaskCompletionSource<bool>();

            // Snapshot taken before either delete is sent, so only entries present now are
            // dropped; anything added while the deletes run stays in the list.
            var destinationsTemp = new List<Destination>(Favorites);

            scbeClient.DeleteUserData<FavoritePlace>(scbeResponse =>
            {
                favoriteOperation.SetResult(scbeResponse.Status == ScbeResponseStatus.Successful);
                LogScbeStatus(scbeResponse, "deleteUserDataFavorites");
            });

            scbeClient.DeleteUserData<Collection>(scbeResponse =>
            {
                collectionOperation.SetResult(scbeResponse.Status == ScbeResponseStatus.Successful);
                LogScbeStatus(scbeResponse, "deleteUserDataCollections");
            });

            // Each callback completes its own TaskCompletionSource; the method resumes only once
            // both have answered, and if either callback never runs it never returns.
            bool[] result = await Task.WhenAll(favoriteOperation.Task, collectionOperation.Task);

            // The list is emptied only when both the favourite and the collection deletes
            // succeeded; if either fails the list is left as it was and false is returned.
            if (result.All(x => x))
            {
                Destination destination;
                // Each pass removes the snapshot's first entry from both lists, so the loop ends
                // with every snapshot entry removed from favorites through Destination equality.
                while (destinationsTemp.Any())
                {
                    destination = destinationsTemp.First();
                    favorites.Remove(destination);
                    destinationsTemp.Remove(destination);
                }
                analytics.LogEvent("Fav_deleted", 0);
                return true;
            }
            return false;
        }

        public void Remove(Destination destination)
        {
            if (!this.IsFavorite(destination))
            {
                return;
            }

            // The resolved id is written back onto the caller's destination before the local
            // record is looked up with it.
            destination.FavoriteId = this.GetFavoriteId(destination);
            FavoritePlace favoritePlace = scbeClient.LocalScbeObject<FavoritePlace>(destination.FavoriteId);

            // The client takes the favourite out of its store at once but answers only after the
            // server, so the list follows the store now and callers find it gone on return.
            favorites.Remove(destination);
            scbeClient.Delete(favoritePlace, response =>
            {
                LogScbeStatus(response, "deleteFavorite");
            });

            // Logged whatever the server answers; a failed delete is only reported through
            // LogScbeStatus and the entry is not put back.
            analytics.LogEvent("Fav_deleted", 0);
        }

        public void RetrieveFavorites()
        {
            scbeClient.RetrieveAll<FavoritePlace>(response =>
            {
                LogScbeStatus(response, "retrieveAllFavorites");

                // On any failure the current list is left untouched.
                if (response.Status != ScbeResponseStatus.Successful)
                {
                    return;
                }

                // Records without a location, a position or a valid latitude and longitude pair
                // are dropped before conversion, then the rest are sorted by AddressTitle.
                var favoriteDestination = response.Data.Where(x => x.location != null && 
                    x.location.position != null &&
                    GeoHelper.IsValidCoordinatePair(x.location.position.latitude, x.location.position.longitude))
                    .Select(x => FavoritePlaceToDestination(x))
                    .Where(x => x.Position != null)                                       
                    .OrderBy(x => x.AddressTitle);

                // The query is lazy, so Except and the loop below each run the conversion again
                // and get new Destination objects.
                var toRemove = favorites.Except(favoriteDestination).ToList();
                foreach (var destination in toRemove)
                {
                    favorites.Remove(destination);
                }
                favorites.Clear();
                foreach (var destination in favoriteDestination)
                {
                    // The list ends up holding exactly the converted records, in title order.
                    favorites.Add(destination);
                }
            });
        }

        public void Add(Destination destination)
        {
            // A blank or whitespace title falls back to AddressTitle, so the stored name is never
            // left empty from here.
            if (string.IsNullOrWhiteSpace(destination.CustomTitle))
            {
                destination.CustomTitle = destination.AddressTitle;
            }

            RegisterDestination(destination);
            // Logged even when RegisterDestination does nothing because the destination is already
            // a favourite or has no position.
            analytics.LogEvent("Fav_added", 0);
        }

        /// <summary>
        /// Reads the static AccountManager.AccountService, not the injected accountService. When
        /// there is no valid token it opens the sign-in flow, telling it whether an account is
        /// already present, swallows any error from that, and returns false.
        /// </summary>
        public bool CheckAndHandleAccountSynchronizationPossible()
        {
            // Report not signed in to user but try to sync.
            if (!AccountManager.AccountService.IsSignedInWithValidToken)
            {
                try
                {
                    AccountManager.ShowSignIn(AccountManager.AccountService.SignedInAccount != null,
                        NavigationHelper.NavigationService);
                }
                catch (Exception)
                {
                }
                return false;
            }

            return true;
        }

        public async Task<FavoriteSyncronizedResponse> Syncronize()
        {
            // A caller arriving during a run awaits the same task and gets the same response, so
            // only one synchronization is in flight through this method.
            if (IsSynchronizing)
            {
                return await synchronizationTask;
            }

            synchronizationTask = SyncronizeWithSilentSignInRetry();
            
            try
            {
                return await synchronizationTask;
            }
            finally
            {
                // Cleared in finally so IsSynchronizing turns false whether the run returns or
                // throws.
                synchronizationTask = null;
            }
        }

        /// <summary>
        /// Calling this directly leaves synchronizationTask unset, so IsSynchronizing stays false
        /// for that run.
        /// </summary>
        public async Task<FavoriteSyncronizedResponse> SyncronizeWithSilentSignInRetry()
        {
            var response = await SyncronizeScbe();

            // Anything but an authentication error, success or failure, is returned without trying
            // to sign in.
            if(!response.IsAuthenticationError)
            {
                return response;
            }

            // attempt silent sign in
            bool silentLoginWasSuccessful = false;
            try
            {
                // Any exception here means no retry; the first authentication-error response is
                // returned.
                await AccountManager.AccountService.SilentSignInAsync(CancellationToken.None);
                silentLoginWasSuccessful = true;
            }
            catch (Exception)
            {
                // ignored, will just not sync now
           }

            // retry synchronization for the previously authentication error triggering this. 
            if(!silentLoginWasSuccessful)
            {
                return response;
            }

            // Only one retry is made; its response is returned as it is, even if it is another
            // authentication error.
            response = await SyncronizeScbe();

            return response;
        }

        private async Task<FavoriteSyncronizedResponse> SyncronizeScbe()
        {
            var tcs = new TaskCompletionSource<FavoriteSyncronizedResponse>();

            // The China variant returns at once as cancelled, without calling the client or
            // raising SynchronizeCompleted.
            var china = ApplicationService.IsChinaVariant;
            if (china)
            {
                return new FavoriteSyncronizedResponse
                {
                    Succeeded = false,
                    Cancelled = true,
                };
            }

            // This early return is flagged as an authentication error, which makes
            // SyncronizeWithSilentSignInRetry try a silent sign-in.
            if (!accountService.IsSignedInWithValidToken)
            {
                return new FavoriteSyncronizedResponse
                {
                    Succeeded = false,
                    Cancelled = false,
                    IsAuthenticationError = true,
                };
            }

            // Credentials are copied onto the client right before every synchronization, so a
            // token refreshed by a silent sign-in is used on the retry.
            scbeClient.UserId = accountService.SignedInAccount.UserId;
            scbeClient.BearerToken = accountService.SignedInAccount.Token;
            scbeClient.UserCountry = accountService.SignedInAccount.UserCountry;

            scbeClient.Synchronize<FavoritePlace>(scbeResponse =>
            {
                // Once the awaiting code has set tcs to null, later callback calls are ignored
                // instead of completing the finished task again.
                if (tcs == null)
                {
                    return;
                }

                // Any status other than Failure, OperationInProgress or Cancelled counts as
                // success. Only a Failure carrying HTTP 401 is an authentication error, which is
                // what triggers the silent sign-in retry.
                var response = new FavoriteSyncronizedResponse
                {
                    Succeeded = scbeResponse.Status != ScbeResponseStatus.Failure &&
                        scbeResponse.Status != ScbeResponseStatus.OperationInProgress &&
                        scbeResponse.Status != ScbeResponseStatus.Cancelled,
                    Cancelled = scbeResponse.Status == ScbeResponseStatus.Cancelled,
                    IsAuthenticationError = scbeResponse.Status == ScbeResponseStatus.Failure && scbeResponse.HttpStatusCode == 401,
                };

                LogScbeStatus(scbeResponse, "syncFavorites");

                if (!response.Succeeded)
                {
                    response.ErrorMessage = scbeResponse.ErrorMessage;
                }
                else
                {
                    // Starts a reload of the list; the result below is set without waiting for
                    // that reload's callback.
                    RetrieveFavorites();
                }

                tcs.SetResult(response);
            });

            var result = await tcs.Task;
            tcs = null;

            // Copying the handler to a local keeps an unsubscribe between the null check and the
            // call from leaving it null. The event is raised for successful and failed client
            // responses alike.
            var handler = SynchronizeCompleted;
            if (handler != null)
            {
                handler(this, result);
            }

            return result;
        }

        public bool IsSynchronizing
        {
            get { return synchronizationTask != null; }
        }

        #endregion

        #region Privates

        private void RegisterDestination(Destination destination)
        {
            if (this.IsFavorite(destination))
            {
                // An already-favourite destination takes the ids of the equal list entry and
                // nothing is registered.
                Destination favoriteDestination = Favorites.FirstOrDefault(x => x.Equals(destination));
                destination.FavoriteId = favoriteDestination.FavoriteId;
                destination.RemoteId = favoriteDestination.RemoteId;
                return;
            }
            // Without a position nothing is registered and the list is unchanged.
            if (destination.Position == null)
            {
                return;
            }

            FavoritePlace favoritePlace = DestinationToFavoritePlace(destination);

            scbeClient.Register(favoritePlace, response =>
            {
                if (response.Status == ScbeResponseStatus.Successful)
                {
                    // Only the local id is taken from the response; RemoteId stays as it was on
                    // the destination.
                    destination.FavoriteId = response.Data.localId;
                    // Counts entries whose AddressTitle sorts at or before the new one, which
                    // keeps the list ordered: in [A, C, E] adding D gives 2 and [A, C, D, E], and
                    // an equal title goes after the existing ones.
                    var insertIndex = favorites.Count(x => destination.AddressTitle.CompareTo(x.AddressTitle) >= 0);
                    favorites.Insert(insertIndex, destination);
                }

                LogScbeStatus(response, "registerFavorite");
            });
        }

        #region Scbe Transformations

        /// <summary>
        /// Location is always created and exactly one category is written, holding CategoryId as a
        /// string; address and position are filled only when the destination has them.
        /// </summary>
        private static FavoritePlace DestinationToFavoritePlace(Destination destination)
        {
            FavoritePlace favoritePlace = new FavoritePlace()
            {
                name = destination.CustomTitle,
                attribution = destination.Type,
                location = new Location(),
                placesId = destination.PlaceId,
                categories = new List<Category>() { new Category { categoryId = destination.CategoryId.ToString() } }
            };

            if (destination.Address != null)
            {
                favoritePlace.location.address = new EvvoLor.DataModel.Address
                {
                    city = destination.Address.City,
                    country = destination.Address.Country,
                    countryCode = destination.Address.CountryCode,
                    district = destination.Address.District,
                    house = destination.Address.HouseNumber,
                    postalCode = destination.Address.PostCode,
                    street = destination.Address.StreetName,
                    state = destination.Address.StateCode,
                    county = destination.Address.County
                };
            }

            if (destination.Position != null)
            {
                favoritePlace.location.position = new EvvoLor.DataModel.GeoCoordinate()
                {
                    latitude = destination.Position.Latitude,
                    longitude = destination.Position.Longitude
                };
            }

            return favoritePlace;
        }

        /// <summary>
        /// The stored name fills both CustomTitle and Title. Only the first category is read: a
        /// numeric id such as "7" becomes 7, any other string goes through ConvertNewToOldCategory,
        /// and no categories gives -1.
        /// </summary>
        private static Destination FavoritePlaceToDestination(FavoritePlace favoritePlace)
        {
            Destination destination = new Destination()
            {
                CustomTitle = favoritePlace.name,
                Title = favoritePlace.name,
                Type = favoritePlace.attribution,
                FavoriteId = favoritePlace.localId,
                PlaceId = favoritePlace.placesId,
                RemoteId = favoritePlace.id
            };

            if (favoritePlace.categories != null && favoritePlace.categories.Any())
            {
                var newCategoryId = favoritePlace.categories.First().categoryId;
                int oldCategoryId;
                if (Int32.TryParse(newCategoryId, out oldCategoryId))
                {
                    destination.CategoryId = oldCategoryId;
                }
                else
                {
                    destination.CategoryId = CategoryImageHelper.ConvertNewToOldCategory(newCategoryId);
                }
            }
            else
            {
                destination.CategoryId = -1;
            }

            if (favoritePlace.location != null)
            {
                if (favoritePlace.location.address != null)
                {
                    destination.Address = new Drive.Entities.Address
                    {
                        City = favoritePlace.location.address.city,
                        Country = favoritePlace.location.address.country,
                        CountryCode = favoritePlace.location.address.countryCode,
                        District = favoritePlace.location.address.district,
                        HouseNumber = favoritePlace.location.address.house,
                        PostCode = favoritePlace.location.address.postalCode,
                        StreetName = favoritePlace.location.address.street,
                        StateCode = favoritePlace.location.address.state,
                        County = favoritePlace.location.address.county
                    };
                }

                if (favoritePlace.location.position != null)
                {
                    destination.Position = new System.Device.Location.GeoCoordinate
                    {
                        Latitude = favoritePlace.location.position.latitude,
                        Longitude = favoritePlace.location.position.longitude
                    };
                }
            }

            return destination;
        }

        #endregion

        /// <summary>
        /// Binds the client's user and reloads the list; the bearer token is set only later, in
        /// SyncronizeScbe.
        /// </summary>
        private void SetupAccount()
        {
            if (ApplicationService.IsChinaVariant)
            {
                SetupChinaAccount();
            }
            else
            {
                // A signed-in user's id is both used and saved as SavedSignedOutAccountId. When
                // signed out, that saved id is used, falling back to SavedAccountId when it is
                // empty, so after signing out the client keeps reading the last signed-in user's
                // favourites.
                scbeClient.UserId = accountService.SignedInAccount != null
                    ? appSettings.SavedSignedOutAccountId = accountService.SignedInAccount.UserId
                    : (string.IsNullOrEmpty(appSettings.SavedSignedOutAccountId)
                        ? appSettings.SavedAccountId
                        : appSettings.SavedSignedOutAccountId);
                RetrieveFavorites();
            }
        }

        /// <summary>
        /// Declared async void, so SetupAccount returns before the offline account is known and the
        /// caller never sees an exception from this method.
        /// </summary>
        private async void SetupChinaAccount()
        {
            var chinaAccount = await AccountManager.GetChinaOfflineUserAccount();

            if (chinaAccount == null)
            {
                // Clearing the user with no offline account stops favourites of a previous user
                // being read; the list is emptied rather than reloaded in that case.
                scbeClient.UserId = null;
                scbeClient.UserCountry = null;
                favorites.Clear();
            }
            else
            {
                scbeClient.UserId = chinaAccount.UserId;
                scbeClient.UserCountry = chinaAccount.UserCountry;
                RetrieveFavorites();
            }
        }

        /// <summary>
        /// Only non-successful responses reach analytics; successes are not logged.
        /// </summary>
        private void LogScbeStatus(ScbeResponseBase response, string scbeOperation)
        {
            if (response.Status != ScbeResponseStatus.Successful)
            {
                LogScbeError(response, scbeOperation);
            }
        }

        private void LogScbeError(ScbeResponseBase response, string scbeOperation)
        {
            // Records the response status, messages, HTTP and server error codes and the operation
            // name given by the caller.
            var errorMap = new Dictionary<string, string>
                {
                    {"Status", response.Status.ToString()},
                    {"ErrorMessage", response.ErrorMessage},
                    {"HttpStatusCode", response.HttpStatusCode.ToString()},
                    {"ServerErrorCode", response.ServerErrorCode},
                    {"ServerErrorMessage", response.ServerErrorMessage},
                    {"Operation", scbeOperation}
                };

            // Exception text is added only when the response carries one, so the map may lack an
            // ErrorException key.
            if (response.ErrorException != null)
            {
                errorMap.Add("ErrorException", response.ErrorException.ToString());
            }

            analytics.LogEvent("ScbeError", 1, errorMap);
        }
        #endregion
    }
}
