/*
 * Pulls favorite-place changes from the server and merges them into the in-memory favorites
 * dictionaries, then reports the outcome as a result object. Concurrent sync requests share one
 * TaskCompletionSource guarded by a lock, so overlapping callers receive the same result instead
 * of starting a second merge. A successful merge records the sync time and packs the added,
 * removed and updated entries into a ScbeSyncedInfo. Helper methods refresh collection and
 * favorite dictionaries once both are fetched, and wait for any pending retrieval and sync tasks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using HERE.Account;
using HERE.Account.Phone;
using Microsoft.Phone.Shell;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using EvvoLor;
using EvvoLor.DataModel;
using Collection = CydeNo.Services.Entities.Collection;

namespace CydeNo.Services
{
    public partial class ScbeService : IApplicationService, INotifyPropertyChanged, IScbeManager, IScbeService
    {
        /// <summary>
        /// Returns a failure result for authorization, account or operation errors, an
        /// account-conflict result if the shared handle was cancelled while the server call ran,
        /// and otherwise the merged changes.
        /// </summary>
        private async Task<ScbeResultArgs> SyncFavoritesAsync(bool forceListUpdate, bool refreshAccessTokenIfNeeded)
        {
            var alreadySyncing = false;

            // The check and the creation of the handle happen under one lock, so only one caller
            // can become the caller that actually runs the sync.
            lock (this.syncFavoritesLock)
            {
                if (this.syncFavoritesHandle != null && !this.syncFavoritesHandle.Task.IsCompleted)
                {
                    alreadySyncing = true;
                }
                else
                {
                    this.syncFavoritesHandle = new TaskCompletionSource<ScbeResultArgs>();
                }
            }

            if (alreadySyncing)
            {
                // A caller that arrives mid-sync does no work of its own and gets the same
                // ScbeResultArgs as the running sync.
                return await this.syncFavoritesHandle.Task;
            }

            ScbeSynchronizeResponse<FavoritePlace> response = await this.SynchronizeFromScbe<FavoritePlace>(refreshAccessTokenIfNeeded);
            ScbeResultArgs result;

            if (response.Status == ScbeResponseStatus.Unauthorized || response.Status == ScbeResponseStatus.AccountUnavailable || response.Status == ScbeResponseStatus.InvalidOperation)
            {
                result = new ScbeResultArgs(CommunicationRequestType.CollectionsSynchronized, true, response.ErrorMessage, response.Status == ScbeResponseStatus.AccountUnavailable ? ScbeError.AccountUnavailable : response.Status == ScbeResponseStatus.InvalidOperation ? ScbeError.InvalidOperation : ScbeError.Unauthorized);
            }
            else if (this.syncFavoritesHandle.Task.IsCanceled)
            {
                // Cancellation of the shared handle during the awaited server call is reported as
                // an account conflict with an empty message.
                result = new ScbeResultArgs(CommunicationRequestType.CollectionsSynchronized, true, string.Empty, ScbeError.AccountConflict);
            }
            else if (response.Status == ScbeResponseStatus.Success)
            {
                this.SaveLastSuccessfulSync(DateTime.Now);

                List<SearchResult> itemsAdded = new List<SearchResult>();
                List<SearchResult> itemsRemoved = new List<SearchResult>();
                List<SearchResult> itemsUpdated = new List<SearchResult>();

                // Deletions for places not held locally are ignored. A held entry is removed from
                // all three dictionaries; favoritesKeysDict is keyed by FavoriteId, so it is
                // removed through the stored entry's id.
                foreach (FavoritePlace deletedFavoritePlace in response.Deleted)
                {
                    if (this.IsInFavoritesDict(deletedFavoritePlace))
                    {
                        var favoritePlaceKey = this.GetFavoritePlaceKey(deletedFavoritePlace);
                        SearchResult searchResult = this.favoritesDict[favoritePlaceKey];
                        this.favoritesKeysDict.Remove(searchResult.FavoriteId);
                        this.favoritesDict.Remove(favoritePlaceKey);
                        this.unsortedFavoritesDict.Remove(favoritePlaceKey);
                        itemsRemoved.Add(searchResult);
                    }
                }

                foreach (FavoritePlace scbeFavoritePlace in response.New)
                {
                    SearchResult searchResult = this.ToSearchResult(scbeFavoritePlace);
                    if (searchResult != null)
                    {
                        // New entries are skipped when the conversion returns null, the place is
                        // already held, or FavoriteId is zero or negative; this keeps the
                        // FavoriteId-to-key map free of duplicate or unset ids.
                        if (!IsInFavoritesDict(searchResult) && searchResult.FavoriteId > 0)
                        {
                            // Collections are assigned before the entry is added, so
                            // HandleUnsortedState sees its final membership.
                            searchResult.Collections = this.GetAllCollectionsForFavorite(searchResult);
                            this.favoritesDict.Add(GetSearchResultKey(searchResult), searchResult);
                            this.favoritesKeysDict.Add(searchResult.FavoriteId, GetSearchResultKey(searchResult));
                            this.HandleUnsortedState(searchResult, true);
                            itemsAdded.Add(searchResult);
                        }
                    }
                }

                foreach (FavoritePlace updatedFavoritePlace in response.Updated)
                {
                    if (this.IsInFavoritesDict(updatedFavoritePlace))
                    {
                        var favoritePlaceKey = this.GetFavoritePlaceKey(updatedFavoritePlace);
                        SearchResult searchResult = this.favoritesDict[favoritePlaceKey];

                        IList<Collection> scbeCollections = this.GetAllCollectionsForFavorite(searchResult);
                        // True only when the entry had at least one collection before this update
                        // and now has none. For example, with old collections {A} and new ones
                        // empty, it is true; with old {A} and new {B}, it is false.
                        var hadNoCollectionsInUnsortedBefore = searchResult.Collections != null && searchResult.Collections.Any() && (scbeCollections == null || !scbeCollections.Any());

                        searchResult.Collections = scbeCollections;
                        searchResult.FavoriteTitle = updatedFavoritePlace.name;
                        this.HandleUnsortedState(searchResult, hadNoCollectionsInUnsortedBefore);
                        itemsUpdated.Add(searchResult);
                    }
                }

                if (forceListUpdate)
                {
                    // The refresh is not awaited, so this method can return its result before the
                    // refresh finishes.
                    this.UpdateFavoritesDictAsync();
                }

                // The second argument is false here and true in every failure branch. The error
                // value travels with it, but the success payload is the three change lists.
                result = new ScbeResultArgs(CommunicationRequestType.FavoritesSynchronized, false, new ScbeSyncedInfo<SearchResult>(itemsAdded, itemsRemoved, itemsUpdated), ScbeError.UnknownError);
            }
            else
            {
                result = new ScbeResultArgs(CommunicationRequestType.FavoritesSynchronized, true, response.ErrorMessage, ScbeError.UnknownError);
            }

            // The handle may already be completed by cancellation, and SetResult on a completed
            // TaskCompletionSource throws, so the result is only set while the task is still open.
            if (!this.syncFavoritesHandle.Task.IsCompleted)
            {
                this.syncFavoritesHandle.SetResult(result);
            }

            return result;
        }

        /// <summary>
        /// This is async void, so callers cannot await it. Nothing happens until both favorites and
        /// collections have been fetched, and collections are refreshed before favorites.
        /// </summary>
        private async void SyncFavoriteCollections()
        {
            if (this.FavoritesFetched && this.CollectionsFetched)
            {
                try
                {
                    await this.UpdateCollectionsDictAsync();
                    await this.UpdateFavoritesDictAsync();
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        private async Task SetChinaLocalAccount()
        {
            this.ChinaLocalAccount = await AccountManager.GetChinaOfflineUserAccount();
        }

        private async Task WaitForTasks()
        {
            Task<ScbeResultArgs> retrieveCollectionsAndFavoritesTask;
            Task<ScbeResultArgs> retrieveFavoritesTask;
            Task<bool> syncTask;
            // Each handle is read under its own lock. A null handle is replaced by an already
            // completed task, so the awaits below return at once when nothing is pending.
            lock (this.retrieveCollectionsLock)
            {
                retrieveCollectionsAndFavoritesTask = this.retrieveCollectionsHandle == null ? Task.FromResult<ScbeResultArgs>(null) : this.retrieveCollectionsHandle.Task;
            }

            lock (this.retrieveFavoritesLock)
            {
                retrieveFavoritesTask = this.retrieveFavoritesHandle == null ? Task.FromResult<ScbeResultArgs>(null) : this.retrieveFavoritesHandle.Task;
            }

            lock (this.syncLock)
            {
                syncTask = this.syncHandle == null ? Task.FromResult<bool>(true) : this.syncHandle.Task;
            }

            // Both retrievals are awaited before the sync task. A fault in any of the three is
            // rethrown to the caller.
            await Task.WhenAll(retrieveCollectionsAndFavoritesTask, retrieveFavoritesTask);
            await syncTask;
        }
    }

    /// <summary>
    /// Represents data that was obsoleted, was added or was changed (as a result of a synchronization with SCBE).
    /// </summary>
    /// <typeparam name="T">Type of the underlying data.</typeparam>
    public class ScbeSyncedInfo<T>
    {
        #region Constructors

        /// <summary>
        /// Constructs a new instance of <see cref="ScbeSyncedInfo{T}"/> class taking collection of added, removed and updated items as parameters.
        /// </summary>
        /// <param name="itemsAdded">List of added items.</param>
        /// <param name="itemsRemoved">List of removed items.</param>
        /// <param name="itemsUpdated">List of updated items.</param>
        public ScbeSyncedInfo(IList<T> itemsAdded, IList<T> itemsRemoved, IList<T> itemsUpdated)
        {
            // Null arguments become empty lists, so consumers can enumerate all three properties
            // without null checks.
            this.ItemsAdded = itemsAdded ?? new List<T>();
            this.ItemsRemoved = itemsRemoved ?? new List<T>();
            this.ItemsUpdated = itemsUpdated ?? new List<T>();
        }
        #endregion Constructors

        #region Properties

        /// <summary>
        /// Collection of added items.
        /// </summary>
        public IList<T> ItemsAdded { get; private set; }

        /// <summary>
        /// Collection of removed items.
        /// </summary>
        public IList<T> ItemsRemoved { get; private set; }

        /// <summary>
        /// Collection of updated items.
        /// </summary>
        public IList<T> ItemsUpdated { get; private set; }
        #endregion Properties
    }
}
