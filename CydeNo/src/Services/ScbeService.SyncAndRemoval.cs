using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Net.NetworkInformation;
using CydeNo.Services.Entities.Place;
using EvvoLor;
using EvvoLor.DataModel;
using CydeNo.Services.Entities;
using CydeNo.DataHandlers.Dto;
using Nokia.Mapping.Analytics;
using CydeNo.ApplicationInformation;
using CydeNo.DataHandling;
using CydeNo;
using EvvoLor.Async;
using HERE.Account;
using HERE.Account.Phone;
using Collection = CydeNo.Services.Entities.Collection;

namespace CydeNo.Services
{
    /// <summary>SCBE communicator service.</summary>
    public partial class ScbeService : IApplicationService, INotifyPropertyChanged, IScbeManager, IScbeService
    {
        #region Methods

        /// <summary>Begins the sync of favorites.</summary>
        /// <param name="ignoreAutoSyncProperty">Whether the property displaying if the synchronization should be started automaticaly should be ignored.</param>
        public async void BeginSync(bool ignoreAutoSyncProperty)
        {
            // Guards against a second concurrent sync; this method is async void, so callers
            // cannot await it, and a call made while a sync is running is dropped without raising
            // any event.
            if (IsSyncing)
            {
                return;
            }

            IsSyncing = true;
            bool mustSignIn = false;

            var appSettings = SettingsService.Current.ApplicationSettings;
            // Returns only when auto sync is off, the caller did not override it, and the
            // collections first-run flag is also off; any one of the three lets the sync go ahead.
            if (!appSettings.AutoSyncFavoritesEnabled && !ignoreAutoSyncProperty && !appSettings.ShowCollectionsFTU)
            {
                // IsSyncing is reset before the events are raised, so a handler can call BeginSync
                // again. These events report success with UnknownError, which marks a skipped sync
                // rather than a failed one.
                IsSyncing = false;
                if (CollectionsSynchronized != null)
                {
                    CollectionsSynchronized(this, new ScbeResultArgs(CommunicationRequestType.CollectionsSynchronized, false, null, ScbeError.UnknownError));
                }
                if (FavoritesSynchronized != null)
                {
                    FavoritesSynchronized(this, new ScbeResultArgs(CommunicationRequestType.FavoritesSynchronized, false, null, ScbeError.UnknownError));
                }
                if (Synchronized != null)
                {
                    Synchronized(this, new ScbeResultArgs(CommunicationRequestType.Synchronized, false, null, ScbeError.UnknownError));
                }
                return;
            }

            if (!RemoteFavoritesAccessable)
            {
                if (AccountManager.AccountService.SignedInAccount == null)
                {
                    // With no signed-in account the sync cannot run, so all three events report
                    // failure with SyncLoginCancelled.
                    IsSyncing = false;
                    if (CollectionsSynchronized != null)
                    {
                        CollectionsSynchronized(this, new ScbeResultArgs(CommunicationRequestType.CollectionsSynchronized, true, null, ScbeError.SyncLoginCancelled));
                    }
                    if (FavoritesSynchronized != null)
                    {
                        FavoritesSynchronized(this, new ScbeResultArgs(CommunicationRequestType.FavoritesSynchronized, true, null, ScbeError.SyncLoginCancelled));
                    }
                    if (Synchronized != null)
                    {
                        Synchronized(this, new ScbeResultArgs(CommunicationRequestType.Synchronized, true, null, ScbeError.SyncLoginCancelled));
                    }
                    return;
                }
                else
                {
                    // An account exists but remote favorites are not reachable yet, so
                    // SyncWhenReady is asked to sign in first.
                    mustSignIn = true;
                }
            }
            // Stays false if the sync is cancelled, so Synchronized then reports a failure.
            var syncRes = false;
            try
            {
                syncRes = await SyncWhenReady(mustSignIn) == 1;
            }
            catch (TaskCanceledException)
            { }

            // Only Synchronized is raised here; the collection and favorite events are left to the
            // sync itself.
            IsSyncing = false;
            if (Synchronized != null)
            {
                Synchronized(this, new ScbeResultArgs(CommunicationRequestType.Synchronized, !syncRes, null, ScbeError.UnknownError));
            }
        }

        /// <summary>Removes all data saved in the default scope in SCBE.</summary>
        public async Task RemoveAllDataAsync()
        {
            // The delete calls are callback based, so each one is wrapped in a completion source
            // to make it awaitable.
            var removeFavorites = new TaskCompletionSource<bool>();
            var removeCollections = new TaskCompletionSource<bool>();

            ScbeClient.DeleteUserData<FavoritePlace>(response =>
            {
                removeFavorites.SetResult(response.Status == ScbeResponseStatus.Ok);
            }, OperationScope.Default);

            ScbeClient.DeleteUserData<EvvoLor.DataModel.Collection>(response =>
            {
                removeCollections.SetResult(response.Status == ScbeResponseStatus.Ok);
            }, OperationScope.Default);

            // Both callbacks must fire before the local lists are cleared. The lists are cleared
            // whatever status the two deletes returned.
            await Task.WhenAll(removeFavorites.Task, removeCollections.Task);

            // Clear favorites and collections dictionaries
            ClearFavoriteList();
            ClearCollectionList();
        }

        /// <summary>Gets whether a search result is registered as favorite.</summary>
        /// <param name="result">The search result to be checked.</param>
        /// <returns>The asynchronous task.</returns>
        public async Task<ScbeResultArgs> IsSearchResultRegisteredAsFavoriteAsync(SearchResult result)
        {
            // A fetch cancelled by TaskCanceledException falls through and looks the result up in
            // whatever the dictionaries already hold.
            if (!FavoritesFetched)
            {
                try
                {
                    var res = await UpdateFavoritesDictAsync();
                    if (res.Failed)
                    {
                        return new ScbeResultArgs(CommunicationRequestType.FavoriteExists, true, null, res.ScbeError);
                    }
                }
                catch (TaskCanceledException)
                { }
            }

            SearchResult matchingResult = null;
            if (result != null)
            {
                // The lookup uses the key built from the result first; the favorite id is only a
                // fallback for results whose key has changed.
                favoritesDict.TryGetValue(GetSearchResultKey(result), out matchingResult);

                // If an exact match is not found by searchresult hashkey, try to search by favoriteid
                if (matchingResult == null && result.FavoriteId > 0)
                {
                    string favKey;
                    favoritesKeysDict.TryGetValue(result.FavoriteId, out favKey);
                    if (favKey != null)
                    {
                        favoritesDict.TryGetValue(favKey, out matchingResult);
                    }
                }

                // Reset the favorite fields to a default after FavoritesDict is refreshed but result isn't found, to update incorrect info
                result.FavoriteId = matchingResult == null ? 0 : matchingResult.FavoriteId;
                result.FavoriteTitle = matchingResult == null ? null : matchingResult.FavoriteTitle;
            }

            // Returns the stored favorite when one is found, otherwise the updated input, which is
            // null when the input was null.
            return new ScbeResultArgs(
                CommunicationRequestType.FavoriteExists,
                false,
                matchingResult ?? result);
        }

        // A repeat of GetAllCollectionsAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
        /// <summary>Gets all registered collections.</summary>
        /// <returns>The asynchronous task.</returns>
        public async Task<IList<Collection>> GetAllCollectionsAsync()
        {
            // With no client, an empty list is returned rather than null, so callers can enumerate
            // without checking.
            if (ScbeClient == null)
            {
                return new List<Collection>();
            }

            if (!CollectionsFetched)
            {
                try
                {
                    await UpdateCollectionsDictAsync();
                }
                catch (TaskCanceledException)
                { }
            }

            try
            {
                // Any exception while building the list also gives an empty list.
                return GetAllCollections();
            }
            catch (Exception)
            {
                return new List<Collection>();
            }
        }
#endif

        /// <summary>Gets whether a collection with specified name exists.</summary>
        /// <param name="name">The name of the collection to look for.</param>
        /// <returns>The asynchronous task.</returns>
        public async Task<Collection> FindCollectionByNameAsync(string name)
        {
            if (!CollectionsFetched)
            {
                try
                {
                    await UpdateCollectionsDictAsync();
                }
                catch (TaskCanceledException)
                { }
            }

            // Uses an exact, case-sensitive match. If several collections share a name, which one
            // is returned depends on dictionary order. Returns null when none match.
            return collectionsDict.Values.FirstOrDefault(coll => coll.Name == name);
        }

        // A repeat of IsCollectionRegisteredAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
        /// <summary>Gets whether the collection is already present on the server.</summary>
        /// <param name="collection">The given collection.</param>
        /// <returns>The asynchronous task.</returns>
        public async Task<bool> IsCollectionRegisteredAsync(Collection collection)
        {
            if (!CollectionsFetched)
            {
                try
                {
                    await UpdateCollectionsDictAsync();
                }
                catch (TaskCanceledException)
                { }
            }

            return IsCollectionRegistered(collection);
        }
#endif

        // A repeat of AddCollectionAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
        /// <summary>Adds the specified collection to the remote server if it is not already there.</summary>
        /// <param name="collection">The specified collection.</param>
        /// <param name="forceSync">Whether the local and remote content should be merged.</param>
        /// <returns>The asynchronous task.</returns>
        public async Task<ScbeResultArgs> AddCollectionAsync(Collection collection, bool forceSync = true)
        {
            if (ScbeClient == null)
            {
                return null;
            }

            // Add the collection on the remote server.
            var scbeCollection = new EvvoLor.DataModel.Collection() { name = collection.Name };
            // The Id set below is read from localId after registration, so scbeCollection has to
            // be the same instance that was passed to RegisterAsync.
            var response = await ScbeClient.RegisterAsync(scbeCollection);
            ScbeResultArgs resultArgs;
            if (response.Status == ScbeResponseStatus.Ok)
            {
                collection.Id = scbeCollection.localId;
                collection.LastUpdated = DateTime.UtcNow;
                // The remote record gets the same timestamp as the local one, so the next merge
                // does not see them as different.
                scbeCollection.updatedTime = collection.LastUpdated.DateTimeToScbeTimestamp();

                // Save the collection in the local dictionary.
                collectionsDict.Add(collection.Id, collection);

                if (forceSync)
                {
                    HandleSignInAndSync();
                }

                // Return the collection with Id, which is set by the SCBE server.
                resultArgs = new ScbeResultArgs(CommunicationRequestType.CollectionAdded, false, collection);
            }
            else
            {
                // On failure the result carries the server error message instead of a collection,
                // and the local dictionary is left unchanged.
                resultArgs = new ScbeResultArgs(CommunicationRequestType.CollectionAdded, true, response.ErrorMessage);
            }

            // Both events are raised on success and on failure; handlers must check Failed.
            if (this.CollectionsSynchronizing != null)
            {
                this.CollectionsSynchronizing(this, resultArgs);
            }
            if (this.CollectionAdded != null)
            {
                this.CollectionAdded(this, resultArgs);
            }

            return resultArgs;
        }
#endif

        // A repeat of RemoveCollectionAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
        /// <summary>Removes the specified collection from the remote server.</summary>
        /// <param name="collection">The specified collection.</param>
        /// <param name="forceSync">Whether the local and remote content should be merged.</param>
        /// <returns>The asynchronous task.</returns>
        public async Task<ScbeResultArgs> RemoveCollectionAsync(Collection collection, bool forceSync = true)
        {
            if (ScbeClient == null)
            {
                return null;
            }

            var resultArgs = await DoRemoveCollectionAsync(collection);

            // A sync is started only when the removal succeeded.
            if (!resultArgs.Failed && forceSync)
            {
                HandleSignInAndSync();
            }

            if (this.CollectionsSynchronizing != null)
            {
                this.CollectionsSynchronizing(this, resultArgs);
            }
            if (this.CollectionRemoved != null)
            {
                this.CollectionRemoved(this, resultArgs);
            }

            return resultArgs;
        }
#endif

        /// <summary>Removes the specified collection from the remote server and remote places.</summary>
        /// <param name="collection">The specified collection.</param>
        /// <param name="forceSync">Whether the local and remote content should be merged.</param>
        /// <returns>The asynchronous task.</returns>
        public async Task<ScbeResultArgs> RemoveCollectionAndFavoritesAsync(Collection collection, bool forceSync = true)
        {
            if (ScbeClient == null)
            {
                return null;
            }

            // A failed removal returns early, so neither the favorites clean-up nor the events
            // below take place.
            var resultArgs = await DoRemoveCollectionAsync(collection);

            if (resultArgs.Failed)
            {
                return resultArgs;
            }

            // remove collection from favorites
            foreach (SearchResult place in favoritesDict.Values.ToList())
            {
                if (place.Collections != null && place.Collections.Contains(collection))
                {
                    // A place whose only collection is this one is deleted. Places that are also
                    // in other collections keep those collections and only lose this one.
                    if (place.Collections.Count == 1 && place.Collections[0].Equals(collection))
                    {
                        // forceSync is false so each deletion does not start its own sync; a
                        // single sync runs after the loop.
                        await RemoveFavoriteAsync(place, false);
                    }
                    else
                    {
                        place.Collections.Remove(collection);
                    }
                }
            }

            if (forceSync)
            {
                HandleSignInAndSync();
            }

            if (this.CollectionsSynchronizing != null)
            {
                this.CollectionsSynchronizing(this, resultArgs);
            }
            if (this.CollectionRemoved != null)
            {
                this.CollectionRemoved(this, resultArgs);
            }
            return resultArgs;

        }

        // A repeat of DoRemoveCollectionAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
        /// <summary>Removes the specified collection from the remote server.</summary>
        /// <param name="collection">The specified collection.</param>
        /// <returns>The asynchronous task.</returns>
        internal async Task<ScbeResultArgs> DoRemoveCollectionAsync(Collection collection)
        {
            if (ScbeClient == null)
            {
                return null;
            }

            // Remove the collection from the remote server.
            var scbeCollection = new EvvoLor.DataModel.Collection
            {
                id = collection.Id,
            };

            // A cancelled delete is swallowed, and the collection is still removed locally below.
            try
            {
                var response = await ScbeClient.DeleteUserDataAsync(scbeCollection);
                if (response.Status != ScbeResponseStatus.Ok)
                {
                    return new ScbeResultArgs(CommunicationRequestType.CollectionRemoved, true, response.ErrorMessage);
                }
            }
            catch (TaskCanceledException)
            { }

            RemoveCollection(collection);

            // Here the result reports success and carries the collection that was passed in.
            var resultArgs = new ScbeResultArgs(CommunicationRequestType.CollectionRemoved, false, collection);
            return resultArgs;
        }
#endif

        #endregion
    }
}
