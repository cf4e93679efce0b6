using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using EvvoLor;
using EvvoLor.Async;
using EvvoLor.DataModel;
using System.Linq;
using HERE.Account;
using static HERE.Account.Phone.AccountManager;
using HERE.Common;
using CydeNo.Services.Entities.Place;


namespace CydeNo.Services
{
    public partial class ScbeService : IApplicationService, IScbeManager, INotifyPropertyChanged, IScbeService
    {
        /// <summary>
        /// Collapses overlapping requests into one server round trip: a caller arriving while a
        /// retrieval is in flight awaits the same handle and gets the same result object. A
        /// finished handle is replaced, so each later call fetches again.
        /// </summary>
        public async Task<ScbeResultArgs> RetrieveCollectionsAsync()
        {
            bool shouldWait;

            // Get into lock to check the handle
            bool lockTaken = false;
            try
            {
                Monitor.Enter(retrieveCollectionsLock, ref lockTaken);
                shouldWait = retrieveCollectionsHandle != null && !retrieveCollectionsHandle.Task.IsCompleted;
                if (!shouldWait)
                {
                    retrieveCollectionsHandle = new TaskCompletionSource<ScbeResultArgs>();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(retrieveCollectionsLock);
                }
            }

            // If there is another retrieval running, wait for it and return its result
            if (shouldWait)
            {
                return await retrieveCollectionsHandle.Task;
            }

            ScbeService.Current.IsRetrievingCollections = true;

            // Update the dictionary
            ScbeResultArgs sra;
            try
            {
                ScbeListResponse<EvvoLor.DataModel.Collection> response = await ScbeClient.RetrieveAllAsync<EvvoLor.DataModel.Collection>();

                // The handle may have been cancelled elsewhere while the request was in flight;
                // the response is then dropped and reported as an account conflict instead of
                // being written into the dictionary.
                if (retrieveCollectionsHandle.Task.IsCanceled)
                {
                    sra = new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, true, string.Empty, ScbeError.AccountConflict);
                }
                else if (response.Status == ScbeResponseStatus.Ok)
                {
                    List<EvvoLor.DataModel.Collection> collections = response.Data;
                    if (collections != null)
                    {
                        // A null data list leaves the dictionary untouched but still marks
                        // collections as fetched.
                        collectionsDict.Clear(); // Don't preserve them. The server decides about their existence.
                        foreach (var collection in collections)
                        {
                            var nokiaCollection = collection.ToMapsCollection(); // update local dictionary in any case
                            collectionsDict.AddOrUpdate(nokiaCollection.Id, nokiaCollection);
                        }
                    }
                    CollectionsFetched = true;

                    CommunicationRequestType requestType = CommunicationRequestType.CollectionsUpdated;
                    bool failed = false;

                    // The result carries the dictionary contents after the refresh, not the raw
                    // server list.
                    IList<Entities.Collection> result = await GetAllCollectionsAsync();
                    sra = new ScbeResultArgs(requestType,
                        failed,
                        result,
                        ScbeError.UnknownError);
                }
                else
                {
                    sra = new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, true, "Error in background thread: Collections list", ScbeError.SyncFailed);
                }
            }
            catch (Exception)
            {
                sra = new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, true, "Error in background thread: Collections list", ScbeError.InternalError);
            }

            ScbeService.Current.IsRetrievingCollections = false;
            // Listeners hear about every outcome, including failures, before waiting callers are
            // released.
            if (CollectionsUpdated != null)
            {
                CollectionsUpdated(this, sra);
            }
            // Guards against setting a handle that is already finished, for example when it was
            // cancelled, since SetResult on a completed source throws.
            if (!retrieveCollectionsHandle.Task.IsCompleted)
            {
                retrieveCollectionsHandle.SetResult(sra);
            }
            return sra;
        }

        // A repeat of RenameCollectionAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
        async Task<ScbeResultArgs> RenameCollectionAsync(Entities.Collection collection)
        {
            // Only collections already known locally can be renamed; unknown ids fail without
            // contacting the server.
            if (!(collectionsDict.ContainsKey(collection.Id)))
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionRenamed, true, collection,  ScbeError.NotInList);
            }

            // The stamp is taken once so the server copy and the local LastUpdated carry the
            // identical moment.
            EvvoLor.DataModel.Collection scbeCollection = FetchSCBECollection(collection);
            DateTime updatedTime = DateTime.UtcNow;
            scbeCollection.updatedTime = updatedTime.DateTimeToScbeTimestamp();

            var response = await ScbeClient.UpdateAsync<EvvoLor.DataModel.Collection>(scbeCollection);
            if (response.Status == ScbeResponseStatus.Ok)                
            {
                //on rename success update the collection in the dictionary
                collection.LastUpdated = updatedTime;
                // The local entry changes only after the server accepts the update, so a failed
                // rename leaves the dictionary as it was.
                collectionsDict.AddOrUpdate(collection.Id, collection);
                return new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, collection, ScbeError.UnknownError);
            }
            else
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, true, response.ErrorMessage,ScbeError.UnknownError);
            }    
        }
#endif

        private async Task<bool> SynchronizeAsync(bool forceListUpdate)
        {
            try
            {
                IsSyncing = true;
                // Favorites depend on collections, so collections must be loaded before favorites.
                if (!CollectionsFetched) // if collections are not sync then we need to it first due to favorites' dependency
                {
                    await UpdateCollectionsDictAsync();
                }

                if (!FavoritesFetched)
                {
                    await UpdateFavoritesDictAsync();
                }

                return await Sync(forceListUpdate);
            }
            catch (TaskCanceledException)
            {
                // Only cancellation is caught here; other exceptions propagate and leave IsSyncing
                // set.
                IsSyncing = false;
                return false;
            }
        }

        // A repeat of Sync in ScbeService.Favorites.cs: kept out of the build.
#if SCBE_REPEAT
        /// <summary>
        /// Synchronizes the local dictionary with the collection from SCBE.
        /// </summary>
        async Task<bool> Sync(bool forceListUpdate)
        {
            // Same single-flight pattern as collection retrieval: concurrent syncs share one run
            // and its boolean result.
            bool lockTaken = false;
            bool shouldWait;

            // Get into lock to check the handle
            try
            {
                Monitor.Enter(syncLock, ref lockTaken);
                shouldWait = syncHandle != null && !syncHandle.Task.IsCompleted;
                if (!shouldWait)
                {
                    syncHandle = new TaskCompletionSource<bool>();
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncLock);
                }
            }

            // If there is another sync running, wait for it and return its result
            if(shouldWait)
            {
                return await syncHandle.Task;
            }

            // Is ready to sync only if a signed in account is available.
            if (AccountService.SignedInAccount == null || ScbeClient == null)
            {
                IsSyncing = false;
                syncHandle.TrySetResult(false);
                return false;
            }

            // Update SCBE client credentials with the latest ones
            ScbeClient.UserId = AccountService.SignedInAccount.UserId;
            ScbeClient.BearerToken = AccountService.SignedInAccount.Token;
            ScbeClient.UserCountry = AccountService.SignedInAccount.UserCountry;

            // Only the collections pass may renew the sign-in; the favorites pass runs with the
            // credentials it leaves behind.
            ScbeResultArgs collectionsSyncSRA = await SynchronizeCollectionsDictAsync(forceListUpdate, true);

            ScbeResultArgs favoritesSyncSRA = await SynchronizeFavoritesDictAsync(forceListUpdate, false);

            ScbeResultArgs syncSRA = favoritesSyncSRA;

            // Cleared before events fire so handlers see the service as idle.
            IsSyncing = false;

            if (CollectionsSynchronized != null)
            {
                CollectionsSynchronized(this, collectionsSyncSRA);
            }
            if (FavoritesSynchronized != null)
            {
                FavoritesSynchronized(this, syncSRA);
            }

            // The sync counts as successful only if both passes succeeded.
            bool syncOk = syncSRA.Failed == false && collectionsSyncSRA.Failed == false;
            if (!syncHandle.Task.IsCompleted)
            {
                syncHandle.SetResult(syncOk);
            }

            // Raised after waiting callers are released, and only when the favorites sync reports
            // at least one added, removed or updated item.
            if (syncSRA.Failed == false && syncSRA.Data is ScbeSyncedInfo<SearchResult>)
            {
                var syncInfo = syncSRA.Data as ScbeSyncedInfo<SearchResult>;
                if (syncInfo != null && ((syncInfo.ItemsAdded != null && syncInfo.ItemsAdded.Count > 0) ||
                    (syncInfo.ItemsRemoved != null && syncInfo.ItemsRemoved.Count > 0) ||
                    (syncInfo.ItemsUpdated != null && syncInfo.ItemsUpdated.Count > 0)))
                {
                    if (FavoritesChangedOnServer != null)
                    {
                        FavoritesChangedOnServer(this, new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, false, syncInfo, ScbeError.UnknownError));
                    }
                }
            }

            return syncOk;
        }
#endif

        /// <summary>
        /// Retries at most once: on 401 Unauthorized, and only when allowed, a silent sign-in is
        /// attempted and the request repeated. If the sign-in throws, the original 401 response is
        /// returned.
        /// </summary>
        async Task<ScbeSynchronizeResponse<T>> SynchronizeWithAuthRetry<T>(bool refreshAccessTokenIfNeeded = false) where T : ScbeObject, new()
        {
            ScbeSynchronizeResponse<T> syncResponse = await this.scbeClient.SynchronizeAsync<T>();
            
            if ((syncResponse.Status == ScbeResponseStatus.HttpError) && (syncResponse.HttpStatusCode == (int)HttpStatusCode.Unauthorized) && refreshAccessTokenIfNeeded)
            {
                bool silentSignInSuccessful = false;
                try
                {
                    await _silentSignInExecutor.ExecuteAsync((ct) => AccountService.SilentSignInAsync(ct));
                    silentSignInSuccessful = true;
                }
                catch (Exception)
                {
                    Debug.WriteLine("Unable to SilentSignIn, the user will be prompted into SignIn");
                }

                if (silentSignInSuccessful)
                {
                    syncResponse = await this.scbeClient.SynchronizeAsync<T>();
                }
            }
            return syncResponse;
        }
    }
}
