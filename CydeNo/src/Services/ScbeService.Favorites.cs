/*
 * Keeps the user's saved places in step with a remote store reached through ScbeClient. It
 * converts between the app's SearchResult and the store's FavoritePlace, and it keeps three
 * in-memory maps in agreement: favoritesDict and unsortedFavoritesDict, both keyed by a result
 * key, and favoritesKeysDict, which maps a favourite's localId back to that key. A sync pulls
 * favourites first, rebuilds those maps and then pulls collections. A shared lastSyncTask lets
 * concurrent callers and waiters join one running sync instead of starting another. The same part
 * also picks the store environment, attaches the user or China account to the client, and stamps
 * collection modification times.
 */
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Entities;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Shell;
using CydeNo.Common.Utils;
using EvvoLor;
using EvvoLor.Async;
using EvvoLor.DataModel;

using CydeNo.Extensions;
using HERE.Account;
using static HERE.Account.Phone.AccountManager;
using CydeNo.OneWorld;

namespace CydeNo.Services
{
    public partial class ScbeService : System.Windows.IApplicationService, System.ComponentModel.INotifyPropertyChanged, IScbeManager, HERE.Account.IScbeService
    {
        // default collections
        public static readonly Entities.Collection UnsortedCollection = new Entities.Collection
        { 
            Id = UnsortedCollectionId, 
            Name = CydeNo.i18n.LocalizedResourceStrings.COLLECTIONS_UNSORTED_TITLE,
            Description = CydeNo.i18n.LocalizedResourceStrings.COLLECTIONS_UNSORTED_DESCRIPTION,
            LastUpdated = SettingsService.Current.ApplicationSettings.UnsortedCollectionLastModificationDate
        };

        /// <summary>
        /// LastUpdated is DateTime.MaxValue, so any comparison of dates ranks this collection as
        /// the newest.
        /// </summary>
        public static readonly Entities.Collection RecentsCollection = new Entities.Collection
        { 
            Id = RecentCollectionId, 
            Name = CydeNo.i18n.LocalizedResourceStrings.COLLECTIONS_RECENT_TITLE,
            Description = CydeNo.i18n.LocalizedResourceStrings.COLLECTIONS_RECENT_DESCRIPTION,
            LastUpdated = DateTime.MaxValue
        };

        /// <summary>
        /// Pushes the store's local copy of the collection back to the server and raises
        /// ScbeBasedCommunicationFinished with the outcome on both the success and failure paths.
        /// On success, the app-side collection takes its LastUpdated from the store object's
        /// modifiedTime.
        /// </summary>
        private async Task<ScbeResultArgs> UpdateCollectionLastModifiedTimeAsync(Entities.Collection collection)
        {
            Guard.ArgumentNotNull(collection, "collection");

            // The result starts flagged as an error and is cleared only after a successful update,
            // so every early failure path reports an error without further work.
            var scbearg = new ScbeResultArgs(CommunicationRequestType.CollectionUpdated, true, null);
            if (ScbeClient == null)
            {
                // Without a client the method returns null and raises no event, so callers must
                // handle a null result.
                return null;
            }

            // The update is sent on the client's local object with the same Id, not on the
            // app-side collection, so its fields are what reach the server.
            var scbeCollection = FetchSCBECollection(collection);

            ScbeResponse response = await scbeClient.UpdateAsync(scbeCollection);

            if (response.Status != ScbeResponseStatus.Success)
            {
                scbearg.ErrorMessage = response.ErrorMessage;
                scbearg.Error = ScbeError.InternalError;
                if (ScbeBasedCommunicationFinished != null)
                {
                    ScbeBasedCommunicationFinished(this, scbearg);
                }
                return scbearg;
            }

            // modifiedTime is read after UpdateAsync returns, so the app-side date matches the
            // store object as it stands after the update.
            collection.LastUpdated = scbeCollection.modifiedTime;

            scbearg.IsError = false;
            if (ScbeBasedCommunicationFinished != null)
            {
                ScbeBasedCommunicationFinished(this, scbearg);
            }

            return scbearg;
        }

        /// <summary>
        /// Updates the last update date of the object Unsorted Collection
        /// </summary>
        private void UpdateUnsortedCollectionLastModifiedDate()
        {
            // The in-memory value and the persisted setting are written together, because the
            // UnsortedCollection initializer reads this setting when the class is first used.
            UnsortedCollection.LastUpdated = DateTime.UtcNow;
            SettingsService.Current.ApplicationSettings.UnsortedCollectionLastModificationDate =
                UnsortedCollection.LastUpdated;
        }

        /// <summary>
        /// Checks if a SearchResult is part of the favorites dictionary
        /// </summary>
        /// <param name="sr">the search result</param>
        /// <returns>true if the search result is in the Favorites dictionary (with the given FavoriteId, if one is specified)</returns>
        private bool IsInFavoritesDict(SearchResult sr, int? favoriteId = null)
        {
            // A null result has a null key and yields false. When favoriteId is given, the stored
            // entry must also carry that id: a key stored with FavoriteId 5 gives true for null or
            // 5 and false for 7.
            var isInFavDict = false;
            var resKey = GetSearchResultKey(sr);

            if (resKey != null)
            {
                isInFavDict = favoritesDict.ContainsKey(resKey) &&
                    (favoriteId.HasValue ? favoritesDict[resKey].FavoriteId == favoriteId.Value : true);
            }

            return isInFavDict;
        }
        /// <summary>
        /// Checks if a FavoritePlace is part of the favorites dictionary
        /// </summary>
        /// <param name="favorite">the favorite place</param>
        /// <returns>true if the FavPlace LID is in the favorites dictionary</returns>
        private bool IsInFavoritesDict(FavoritePlace favorite)
        {
            // A localId of zero or less counts as not stored, so such a favourite is never looked
            // up in the map.
            return favorite.localId > 0 && favoritesKeysDict.ContainsKey(favorite.localId);
        }
        /// <summary>
        /// Gets the key of the specified Favorite Place, if the Favorite Place is in the favorites dictionary
        /// </summary>
        /// <param name="favorite">the Favorite Place object</param>
        /// <returns>the Favorite Place key if in the favorites dictionary, or String.Empty</returns>
        private string GetFavoritePlaceKey(FavoritePlace favorite)
        {
            // Returns an empty string instead of null so callers can compare or check it with
            // IsNullOrEmpty without a null test.
            if (!IsInFavoritesDict(favorite))
                return string.Empty;
            return favoritesKeysDict[favorite.localId];
        }
        
        /// <summary>
        /// All three maps are cleared together. The key-indexed maps use the result key, and
        /// favoritesKeysDict uses FavoriteId, which holds the favourite's localId.
        /// </summary>
        private void RemoveFromFavoritesDict(SearchResult sr)
        {
            var resKey = GetSearchResultKey(sr);

            favoritesDict.Remove(resKey);
            favoritesKeysDict.Remove(sr.FavoriteId);
            unsortedFavoritesDict.Remove(resKey);
        }

        /// <summary>
        /// The stored key is read through favoritesKeysDict before that mapping is removed.
        /// Reversing the order would lose the key and leave entries behind in the two key-indexed
        /// maps. The localId mapping is dropped even when no key was stored.
        /// </summary>
        private void RemoveFavoritePlaceFromDicts(FavoritePlace favorite)
        {
            var storedKey = GetFavoritePlaceKey(favorite);
            if (!string.IsNullOrEmpty(storedKey))
            {
                favoritesDict.Remove(storedKey);
                unsortedFavoritesDict.Remove(storedKey);
            }
            favoritesKeysDict.Remove(favorite.localId);
        }

        /// <summary>
        /// Returns null for a null result, so such a result can never be matched in the maps.
        /// </summary>
        private string GetSearchResultKey(SearchResult sr)
        {
            string resKey = null;
            if (sr != null)
            {
                if (!string.IsNullOrEmpty(sr.Id))
                {
                    resKey = sr.Id;
                }
                else
                {
                    // Without a places id the key falls back to the hash code of the result as the
                    // store reads it back (named as the favourite is stored), so a favourite given
                    // its own name keeps the key it was added under.
                    resKey = (ToSearchResult(ToFavoritePlace(sr)) ?? sr).GetHashCode().ToString(CultureInfo.InvariantCulture);
                }
            }
            return resKey;
        }
        /// <summary>
        /// Bounds are inclusive, so latitude 90 with longitude -180 passes and latitude 90.5 fails.
        /// NaN fails every comparison and is rejected.
        /// </summary>
        private bool AreValidCoordinates(double lat, double lon)
        {
            return (lat >= -90.0 && lat <= 90.0) && (lon >= -180 && lon <= 180);
        }

        /// <summary>
        /// Returns null when there is no location or the built result reports IsInvalid. Otherwise
        /// it fills Id from placesId, FavoriteId from localId, and both titles from the stored
        /// name.
        /// </summary>
        private SearchResult ToSearchResult(FavoritePlace favPlace)
        {
            if (favPlace == null || favPlace.location == null)
                return null;

            var searchRes = new SearchResult
            {
                Id = favPlace.placesId,
                FavoriteId = favPlace.localId,
                FavoriteTitle = favPlace.name,
                Title = favPlace.name
            };

            if (favPlace.location != null)
            {
                if (favPlace.location.address != null)
                {
                    searchRes.Address =
                        new CydeNo.OneWorld.Address
                        {
                            City = favPlace.location.address.city,
                            CountryName = favPlace.location.address.country,
                            District = favPlace.location.address.district,
                            County = favPlace.location.address.county,
                            Street = favPlace.location.address.street,
                            HouseNumber = favPlace.location.address.house,
                            CountryCode = favPlace.location.address.countryCode,
                            State = favPlace.location.address.state,
                            PostalCode = favPlace.location.address.postalCode
                        };
                }

                // A bounding box is set only when both corners exist. A half-filled box would give
                // CreateBoundingRectangle no usable corner.
                if (favPlace.location.boundingBox != null &&
                    favPlace.location.boundingBox.topLeft != null &&
                    favPlace.location.boundingBox.bottomRight != null)
                {
                    searchRes.BoundingBox = Helper.CreateBoundingRectangle(
                            favPlace.location.boundingBox.topLeft.latitude,
                            favPlace.location.boundingBox.topLeft.longitude,
                            favPlace.location.boundingBox.bottomRight.latitude,
                            favPlace.location.boundingBox.bottomRight.longitude);
                }

                // Positions out of range leave Location unset, because the GeoCoordinate
                // constructor throws for latitudes or longitudes outside the valid range.
                if (favPlace.location.position != null &&
                    AreValidCoordinates(favPlace.location.position.latitude, favPlace.location.position.longitude))
                {
                    searchRes.Location = new System.Device.Location.GeoCoordinate(favPlace.location.position.latitude,
                        favPlace.location.position.longitude);
                }
            }

            if (favPlace.categories != null && favPlace.categories.Count > 0)
            {
                // Entries that are null or have an empty categoryId are skipped. When
                // PlaceService.Current exists, ids go through CategoryById and any that resolve to
                // null are dropped; otherwise a bare Category carrying only the Id is built. From
                // [null, "", "x"], only "x" is considered.
                var resCategoryList =
                        favPlace.categories.Where(favCat => favCat != null && !String.IsNullOrEmpty(favCat.categoryId))
                                    .Select(favCat => PlaceService.Current == null
                                            ? new CydeNo.Services.Entities.Place.Category { Id = favCat.categoryId }
                                            : PlaceService.Current.CategoryById(favCat.categoryId))
                                    .Where(resCat => resCat != null).ToList();

                // If nothing survives the filtering, Categories is left untouched rather than set
                // to an empty array.
                if (resCategoryList.Any())
                {
                    searchRes.Categories = resCategoryList.ToArray();
                }
            }

            return searchRes.IsInvalid ? null : searchRes;
        }

        /// <summary>
        /// When an existing fav is passed, it is updated in place and keeps its placesId. Only a
        /// newly created FavoritePlace takes placesId from the result's Id.
        /// </summary>
        private FavoritePlace ToFavoritePlace(SearchResult searchRes, FavoritePlace fav = null)
        {
            if (searchRes == null)
                return null;
            fav = fav ?? new FavoritePlace()
            {
                placesId = searchRes.Id
            };

            // A user-given FavoriteTitle wins. Otherwise the place's own PlaceTitle becomes the
            // stored name.
            fav.name = string.IsNullOrEmpty(searchRes.FavoriteTitle)
                            ? searchRes.PlaceTitle : searchRes.FavoriteTitle;

            if (searchRes.Categories != null && searchRes.Categories.Length > 0)
            {
                // Categories are replaced only when the result has some, so a passed-in fav keeps
                // its old list when the result has none. Entries with an empty Id are skipped, so
                // the new list can be shorter than the source or empty.
                fav.categories = new List<EvvoLor.DataModel.Category>(searchRes.Categories.Length);
                foreach (var cat in searchRes.Categories)
                {
                    if (!string.IsNullOrEmpty(cat.Id))
                    {
                        fav.categories.Add(new EvvoLor.DataModel.Category
                                              {
                                                  categoryId = cat.Id
                                              });
                    }
                }
            }

            // The location is always replaced by a new one, so any address, position or box on a
            // passed-in fav that the result lacks is dropped.
            fav.location = new EvvoLor.DataModel.Location();
            if (searchRes.Address != null)
            {
                fav.location.address = 
                    new EvvoLor.DataModel.Address
                    {
                        city = searchRes.Address.City,
                        country = searchRes.Address.CountryName,
                        district = searchRes.Address.District,
                        county = searchRes.Address.County,
                        street = searchRes.Address.Street,
                        house = searchRes.Address.HouseNumber,
                        countryCode = searchRes.Address.CountryCode,
                        state = searchRes.Address.State,
                        postalCode = searchRes.Address.PostalCode
                    };
            }

            if (searchRes.Location != null)
            {
                fav.location.position =
                    new EvvoLor.DataModel.GeoCoordinate
                    {
                        latitude = searchRes.Location.Latitude,
                        longitude = searchRes.Location.Longitude
                    };

                // Each stored position is tagged "china" or "none" depending on whether
                // ChinaConfiguration treats the coordinate as shifted.
                bool isChina = ChinaConfiguration.IsShiftedCoordinate(searchRes.Location);
                fav.location.position.shift = isChina ? "china" : "none";

            }

            if (searchRes.IsBoundingBoxValid)
            {
                // South/East becomes bottomRight and North/West becomes topLeft, which
                // ToSearchResult reads back in the same corner order through
                // CreateBoundingRectangle.
                fav.location.boundingBox =
                    new EvvoLor.DataModel.BoundingBox
                    {
                        bottomRight =
                            new EvvoLor.DataModel.GeoCoordinate
                            {
                                latitude = searchRes.BoundingBox.South,
                                longitude = searchRes.BoundingBox.East
                            },
                        topLeft =
                            new EvvoLor.DataModel.GeoCoordinate
                            {
                                latitude = searchRes.BoundingBox.North,
                                longitude = searchRes.BoundingBox.West
                            }
                    };
            }
            return fav;
        }

        /// <summary>
        /// The local store object is looked up by FavoriteId, which is the favourite's localId in
        /// the store.
        /// </summary>
        private FavoritePlace FetchSCBEFavorite(SearchResult searchResult)
        {
            return ScbeClient.LocalScbeObject<FavoritePlace>(searchResult.FavoriteId);
        }
        
        /// <summary>
        /// The collection's Id is used as the local store id, the same id
        /// UpdateCollectionLastModifiedTimeAsync sends back through UpdateAsync.
        /// </summary>
        private EvvoLor.DataModel.Collection FetchSCBECollection(Entities.Collection collection)
        {
            return ScbeClient.LocalScbeObject<EvvoLor.DataModel.Collection>(collection.Id);
        }

        /// <summary>
        /// If a sync is already running, the caller awaits that same task instead of starting a
        /// second one, and gets 0 for failure or 1 for success. Only the caller that started the
        /// sync raises ScbeOngoingSynchronizationCompleted, passing true for success.
        /// </summary>
        private async Task<int> SyncWhenReady(bool forceListUpdate = false)
        {
            if (lastSyncTask != null)
                return await lastSyncTask ? 0 : 1;

            // Sync answers true when it failed; callers get 1 for a successful sync.
            lastSyncTask = Sync(forceListUpdate);
            bool failed = await lastSyncTask;
            // Cleared here as well as in Sync's finally block. If Sync finishes before returning
            // its task, that finally runs before the assignment above, which would otherwise leave
            // a completed task stored.
            lastSyncTask = null;
            var completed = ScbeOngoingSynchronizationCompleted;
            if (completed != null)
            {
                completed(this, !failed);
            }
            return failed ? 0 : 1;
        }

        /// <summary>
        /// Collections are synchronized only after the favourites sync succeeds. The China account
        /// refresh runs afterwards whatever the outcome. The finally block clears lastSyncTask even
        /// when a step throws.
        /// </summary>
        private async Task<bool> Sync(bool forceListUpdate)
        {
            try
            {                
                var favoritesSyncResult = await SynchronizeFavoritesDictAsync(forceListUpdate);
                bool listsSynced;

                if (favoritesSyncResult.IsError == false)
                    listsSynced = await SynchronizeListsFromScbeAsync();
                else
                    listsSynced = false;

                // Runs only when a refresh was requested through TryRefreshChinaAccount.
                if (true == TryRefreshChinaAccount)
                {
                    // A held China account with an empty token sends InitChinaVariantScbe down its
                    // silent sign-in branch, which replaces the account and the client's user id.
                    if (null != ChinaLocalAccount && string.IsNullOrEmpty(ChinaLocalAccount.Token))
                    {
                        await InitChinaVariantScbe();
                    }
                    // The request flag is cleared even when no refresh was needed, so one request
                    // leads to at most one attempt.
                    TryRefreshChinaAccount = false;
                }

                // The value is favoritesSyncResult.IsError, so true means the favourite sync failed; the
                // collections result listsSynced does not affect it.
                return favoritesSyncResult.IsError;
            }
            finally
            {
                lastSyncTask = null;
            }

        }

        /// <summary>
        /// Exceptions from SynchronizeAsync do not propagate. They are written to the console, and
        /// the caller receives a response constructed with null content, which it inspects like any
        /// other.
        /// </summary>
        private async Task<ScbeSynchronizeResponse<T>> SynchronizeFromScbe<T>(bool refreshAccessTokenIfNeeded) where T : ScbeObject, new()
        {
            ScbeSynchronizeResponse<T> res;

            try
            {
                res = await ScbeClient.SynchronizeAsync<T>(refreshAccessTokenIfNeeded);
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR SynchronizeFromScbe {0}", typeof(T));
                Console.WriteLine("ZZZZ {0}", e.InnerException);
                Console.WriteLine(e);

                res = new ScbeSynchronizeResponse<T>(this, null);
            }

            return res;
        }

        /// <summary>
        /// Every result is tagged FavoriteAdded whatever happened. An error response with no listed
        /// errors falls through and is processed like a normal response.
        /// </summary>
        private async Task<ScbeResultArgs> SynchronizeFavoritesDictAsync(bool forceListUpdate = false, bool refreshAccessTokenIfNeeded = true)
        {
            EvvoLor.ScbeSynchronizeResponse<FavoritePlace> fr;

            fr = await SynchronizeFromScbe<FavoritePlace>(refreshAccessTokenIfNeeded);

            // if there is an error while synchronizing it means a number of things:
            // our SCBE account is in an invalid state (the user changed his MS account)
            // or a connection error
            // before return display an error message
            // in case of local database corruption  try to recreate the database and reset the last sync time
            if (fr.IsError && fr.ResponseErrors.Count > 0)
            {
                var responseErr = fr.ResponseErrors.ElementAt(0);
                // Only the first reported error is inspected. A DataException from the local store
                // resets the favourites sync time and sets TryRecreateDatabase so the caller can
                // rebuild the database.
                if (responseErr.Exception is System.Data.DataException)
                {
                    System.Diagnostics.Debug.WriteLine("SCBE: failed to synchronize Favorites from SCBE");
                    ScbeClient.ResetSyncTime<FavoritePlace>();
                    return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true,
                        fr.LastErrorMessage, ScbeError.InternalError) { TryRecreateDatabase = true };
                }
                return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true, fr.LastErrorMessage, ScbeError.InternalError);
            }

            foreach (var part in fr.ScbeDictionary.Values)
            {
                // A part counts as deleted through its deleted flag or status 1. It is removed
                // only when its stored key is present; deletions of favourites never seen here are
                // ignored.
                if ((part.deleted || part.status == 1/*deleted*/) &&
                    favoritesDict.ContainsKey(GetFavoritePlaceKey(part)))
                {
                    RemoveFavoritePlaceFromDicts(part);
                }
                else if (!(part.deleted || part.status == 1 /*deleted*/))
                {
                    // A live part is converted and re-keyed. If its key changed, for example when
                    // localId 7 was stored under a hash key and now carries a places id, the old
                    // entries are dropped before the new ones are written.
                    var searchRes = ToSearchResult(part);
                    var resKey = GetSearchResultKey(searchRes);

                    // An unstored localId gives an empty stored key, and an invalid conversion
                    // gives a null key. Either differs from the other key, so the old mappings are
                    // cleared, and an invalid favourite is not re-added.
                    if (String.Compare(resKey, GetFavoritePlaceKey(part), StringComparison.Ordinal) != 0)
                        RemoveFavoritePlaceFromDicts(part);

                    if (searchRes != null)
                    {
                        // Every live favourite is written to all three maps, including
                        // unsortedFavoritesDict, and existing entries under the same key are
                        // overwritten.
                        favoritesDict[resKey] = searchRes;
                        favoritesKeysDict[part.localId] = resKey;
                        unsortedFavoritesDict[resKey] = searchRes;
                    }

                }
            }

            return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null);
        }

        private void InitializeScbeClient()
        {
            // The store environment comes from the AccountServiceName application resource.
            // WP8Maps maps to Production only for Release or Experimental builds and to Staging
            // otherwise, and unknown names go to Production.
            serviceName = (string)Application.Current.Resources["AccountServiceName"];

            ScbeEnvironment targetEnv;
            switch (serviceName)
            {
                case "MapsWP7ClientIT":
                    targetEnv = ScbeEnvironment.Integration;
                    break;
                case "WP8MapsQA":
                    targetEnv = ScbeEnvironment.Staging;
                    break;
                case "WP8Maps":
                    if (HERE.Common.AppEnvironment.Type == HERE.Common.EnvironmentType.Release || HERE.Common.AppEnvironment.Type == HERE.Common.EnvironmentType.Experimental)
                    {
                        targetEnv = ScbeEnvironment.Production;
                        break;
                    }   
                    targetEnv = ScbeEnvironment.Staging;
                    break;
                default:
                    targetEnv = ScbeEnvironment.Production;
                    break;
            }

            try
            {
                // If the constructor throws, the exception is swallowed and scbeClient keeps its
                // previous value, so the user setup below is skipped when it is null.
                scbeClient = new ScbeClient(targetEnv);
            }
            catch (Exception)
            {
            }

            if (scbeClient != null)
            {
                // A signed-in account always supplies the user id. The China local account is used
                // only in the China variant, and otherwise the client's user id is left as it was.
                if (AccountService.SignedInAccount != null)
                {
                    scbeClient.UserId = AccountService.SignedInAccount.UserId;
                }
                else
                {
                    if (CydeNo.OneWorld.ChinaConfiguration.IsChinaVariant)
                    {
                        scbeClient.UserId = ChinaLocalAccount == null ? null : ChinaLocalAccount.UserId;
                        scbeClient.UserCountry = ChinaLocalAccount == null ? null : ChinaLocalAccount.UserCountry;
                    }
                }
            }
        }

        /// <summary>
        /// The wait ends when a running sync raises its completion event, when the token is
        /// cancelled, or at once if no sync is running. Cancellation completes the wait normally
        /// instead of throwing. TrySetResult lets these paths overlap without error.
        /// </summary>
        public async Task WaitOngoingSynchronizationCompletedAsync(CancellationToken cancellationToken)
        {
            var ongoingSynchronizationFinished = new System.Threading.Tasks.TaskCompletionSource<object>();

            CancellationTokenRegistration cancellationTokenRegistration =
                cancellationToken.Register(() => ongoingSynchronizationFinished.TrySetResult(null));

            void OngoingSynchronizationCompleted(object sender, bool synchronizationSuccessful)
            {
                this.ScbeOngoingSynchronizationCompleted -= OngoingSynchronizationCompleted;
                ongoingSynchronizationFinished.TrySetResult(null);
            }

            // The handler is attached before lastSyncTask is checked, so a sync that finishes
            // between the check and the subscription still ends the wait.
            this.ScbeOngoingSynchronizationCompleted += OngoingSynchronizationCompleted;

            if (this.lastSyncTask == null)
            {
                ongoingSynchronizationFinished.TrySetResult(null);
            }

            await ongoingSynchronizationFinished.Task;
            // The handler is removed again here to cover the cancellation and no-sync paths, where
            // it never ran and so never removed itself.
            this.ScbeOngoingSynchronizationCompleted -= OngoingSynchronizationCompleted;
            cancellationTokenRegistration.Dispose();
        }

        /// <summary>
        /// Clears the last time set for SCBE Example : 2014-07-07T17:45:30.6600000Z 
        /// On next sync, this will force th SCBE client to retrive last data in the server
        /// </summary>
        public void ResetLastSyncTime()
        {
            // With no client nothing is reset, and the fetched flags stay as they were. Otherwise
            // both the favourites and collection sync times go to 0, and both fetched flags are
            // cleared.
            if (ScbeClient != null)
            {
                CollectionsFetched = false;
                FavoritesFetched = false;

                scbeClient.UpdateLastSyncTimeLocal<FavoritePlace>(0);
                scbeClient.UpdateLastSyncTimeLocal<EvvoLor.DataModel.Collection>(0);
            }
        }

        /// <summary>
        /// Keep a local instance of the IAccount of the last login for China account.
        /// It'll be useful when SCBE is not the first one to acquire a token silently
        /// and we have to get the UserID in that case from the local account info.
        /// </summary>
        public IAccount ChinaLocalAccount { private set; get; }

        /// <summary>
        /// Initialize SCBE for the China craft.
        /// </summary>
        public async Task InitChinaVariantScbe()
        {
            // Does nothing outside the China variant. UserId is cleared first, so a silent sign-in
            // that returns no account leaves the client without a user id.
            if (CydeNo.OneWorld.ChinaConfiguration.IsChinaVariant)
            {
                // UserId is for China only
                ScbeClient.UserId = null;
                if (ChinaLocalAccount != null && !string.IsNullOrEmpty(ChinaLocalAccount.Token))
                {
                    // when we have award local account
                    ScbeClient.UserId = ChinaLocalAccount.UserId;
                    ScbeClient.UserCountry = ChinaLocalAccount.UserCountry;
                }
                else
                {
                    // when both the app and SCBE launched, SCBE will pick the UserId first
                    ChinaLocalAccount = await HERE.Account.Phone.AccountManager.AccountService.SilentSignInAsync(CancellationToken.None);
                    if (null != ChinaLocalAccount)
                    {
                        ScbeClient.UserId = ChinaLocalAccount.UserId;
                        ScbeClient.UserCountry = ChinaLocalAccount.UserCountry;
                    }
                    Debug.WriteLine(
                        "China ScbeClient scbeClient.UserId {0} UserId {1} UserCountry {2}",
                        scbeClient.UserId,
                        null == ChinaLocalAccount ? "AccountIsNull" : ChinaLocalAccount.UserId,
                        null == ChinaLocalAccount ? "AccountIsNull" : ChinaLocalAccount.UserCountry);
                }
            }
        }


        /// <summary>
        /// Each activation runs a sync, or joins the one in flight, passing ignoreAutoSyncProperty
        /// as forceListUpdate.
        /// </summary>
        private async void OnApplicationActivated(object sender, ActivatedEventArgs args)
        {
            await this.SyncWhenReady(this.ignoreAutoSyncProperty);
        }

        /// <summary>
        /// Clearing both fetched flags on deactivation makes favourites and collections count as
        /// not yet fetched after the app comes back.
        /// </summary>
        private void OnApplicationDeactivated(object sender, DeactivatedEventArgs args)
        {
            FavoritesFetched = false; 
            CollectionsFetched = false; 
        }
    }
}
