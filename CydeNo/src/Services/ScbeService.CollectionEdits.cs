/*
 * Handles collection edits for the SCBE-backed favorites service: renaming a collection, adding a
 * favorite to one or several collections, removing it from them, putting every favorite into one
 * collection, and deleting all collections or favorites on the server. The public methods pass
 * per-collection work to the DoAddFavoriteToCollectionAsync and DoRemoveFromCollectionAsync
 * helpers. On success they call HandleSignInAndSync, recompute the favorite's Collections from
 * service state and adjust its unsorted state. They then raise CollectionsChanged followed by an
 * operation-specific completed event. The shared local state is collectionsDict and
 * unsortedFavoritesDict. The two private delete helpers turn the client's callback API into
 * awaitable tasks bounded by Timeout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using HERE.Account;
using CydeNo.Config;
using CydeNo.OneWorld;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using CydeNo.Settings;
using CydeNo.SettingsApi;
using CydeNo.Utils;
using EvvoLor;
using EvvoLor.Async;
using EvvoLor.DataModel;

namespace CydeNo.Services
{
    public partial class ScbeService : IApplicationService, INotifyPropertyChanged, IScbeManager, IScbeService
    {
        #region IScbeManager Implementation

        /// <summary>
        /// Renames a collection
        /// </summary>
        /// <param name="collection"></param>
        /// <returns>scbe result with the renamed collection if operation succeeds</returns>
        public async Task<ScbeResultArgs> RenameCollection(CydeNo.Services.Entities.Collection collection)
        {
            // Without a client the method returns null instead of a result object and raises no
            // events, so callers must handle a null result.
            if(this.ScbeClient == null)
            {
                return null;
            }

            ScbeResultArgs result;

            // An id missing from collectionsDict yields a failed NotInList result with no server
            // call, but both events below are still raised with it.
            if(!this.collectionsDict.ContainsKey(collection.Id))
            {
                result = new ScbeResultArgs(CommunicationRequestType.CollectionRenamed, true, collection, ScbeError.NotInList);
            }
            else
            {
                EvvoLor.DataModel.Collection scbeCollection = this.FetchSCBECollection(collection);
                scbeCollection.name = collection.Name;
                // One timestamp is captured and used for both the server copy and, on success, the
                // local LastUpdated, so the two agree.
                DateTime updatedTime = DateTime.UtcNow;
                scbeCollection.updatedTime = ApplicationExtensions.DateTimeToScbeTimestamp(updatedTime);

                // The local dictionary is only updated after the server reports Success; a failed
                // update leaves local state untouched.
                ScbeResponse<EvvoLor.DataModel.Collection> response = await this.ScbeClient.UpdateAsync<EvvoLor.DataModel.Collection>(scbeCollection);

                if(response.Status == ScbeResponseStatus.Success)
                {
                    collection.LastUpdated = updatedTime;
                    this.collectionsDict.AddOrUpdate(collection.Id, collection);
                    // Success results still carry ScbeError.UnknownError with the failed flag
                    // false, so consumers must read the failed flag before the error value.
                    result = new ScbeResultArgs(CommunicationRequestType.CollectionRenamed, false, collection, ScbeError.UnknownError);
                    this.HandleSignInAndSync();
                }
                else
                {
                    // On failure the result's data is the server's error message rather than the
                    // collection.
                    result = new ScbeResultArgs(CommunicationRequestType.CollectionRenamed, true, response.ErrorMessage, ScbeError.UnknownError);
                }
            }

            // CollectionsChanged is always raised before RenameCollectionCompleted on every path
            // past the null-client check.
            if(this.CollectionsChanged != null)
            {
                this.CollectionsChanged(this, result);
            }

            if(this.RenameCollectionCompleted != null)
            {
                this.RenameCollectionCompleted(this, result);
            }

            return result;
        }

        public async Task<ScbeResultArgs> AddToCollection(CydeNo.Services.Entities.Collection collection, SearchResult searchResult)
        {
            var result = await DoAddFavoriteToCollectionAsync(collection, searchResult);

            // Sync, membership refresh and the last-modified update only run when the helper
            // reports success; a failed result is still broadcast and returned unchanged.
            if(!result.Failed)
            {
                this.HandleSignInAndSync();
                searchResult.Collections = this.GetAllCollectionsForFavorite(searchResult);
                // Passes false here, while both removal methods pass true.
                this.HandleUnsortedState(searchResult, false);

                // Awaited before the events fire, so listeners see the collection with its new
                // modification time.
                await this.UpdateCollectionLastModifiedTimeAsync(collection);
            }

            if(this.CollectionsChanged != null)
            {
                this.CollectionsChanged(this, result);
            }

            if(this.AddToCollectionCompleted != null)
            {
                this.AddToCollectionCompleted(this, result);
            }

            return result;
        }

        public async Task<ScbeResultArgs> AddToCollections(List<CydeNo.Services.Entities.Collection> collections, SearchResult searchResult)
        {
            var resultList = new List<KeyValuePair<CydeNo.Services.Entities.Collection, CydeNo.Services.Entities.Place.SearchResult>>();

            var hasError = false;

            // avoid updating for each collection
            ScbeResultArgs result;
            // Collections are processed one at a time and a failure does not stop the loop. For
            // example, with three collections where the second fails, resultList holds two pairs,
            // hasError is true and the final result is failed with InternalError.
            foreach(var collection in collections)
            {
                result = await DoAddFavoriteToCollectionAsync(collection, searchResult);

                if(result.Failed)
                {
                    hasError = true;
                    continue;
                }
                // This cast requires the helper's Data on success to be a collection/favorite
                // KeyValuePair.
                resultList.Add((KeyValuePair<CydeNo.Services.Entities.Collection, CydeNo.Services.Entities.Place.SearchResult>)result.Data);

                await this.UpdateCollectionLastModifiedTimeAsync(collection);
            }

            // Sync and the membership refresh run only when every collection succeeded. An empty
            // list never enters the loop, so it reaches this branch and reports success with an
            // empty list.
            if(!hasError)
            {
                this.HandleSignInAndSync();
                searchResult.Collections = this.GetAllCollectionsForFavorite(searchResult);
                // we need to sort unsorted folder when add the favorite
                this.HandleUnsortedState(searchResult, false);

                result = new ScbeResultArgs(CommunicationRequestType.AddedToCollections, false, resultList, ScbeError.UnknownError);
            }
            else
            {
                result = new ScbeResultArgs(CommunicationRequestType.AddedToCollections, true, resultList, ScbeError.InternalError);
            }

            if(this.CollectionsChanged != null)
            {
                this.CollectionsChanged(this, result);
            }

            if(this.UpdateCollectionsCompleted != null)
            {
                this.UpdateCollectionsCompleted(this, result);
            }

            return result;
        }

        public async Task<ScbeResultArgs> RemoveFromCollection(CydeNo.Services.Entities.Collection collection, SearchResult searchResult)
        {
            if(this.ScbeClient == null)
            {
                return null;
            }

            // The pair is built up front so that a successful result reports the collection and
            // favorite instead of whatever the helper put in its data.
            var keyValuePairResult = new KeyValuePair<CydeNo.Services.Entities.Collection, CydeNo.Services.Entities.Place.SearchResult>(collection, searchResult);

            var result = await this.DoRemoveFromCollectionAsync(collection, searchResult, true);

            // On failure the helper's own result is raised and returned as is.
            if(!result.Failed)
            {
                // Remove from collections if the favorite is actually removed from scbe.
                this.HandleSignInAndSync();
                searchResult.Collections = this.GetAllCollectionsForFavorite(searchResult);
                this.HandleUnsortedState(searchResult, true);

                result = new ScbeResultArgs(CommunicationRequestType.RemovedFromCollection, false, keyValuePairResult, ScbeError.UnknownError);
            }

            if(this.CollectionsChanged != null)
            {
                this.CollectionsChanged(this, result);
            }

            if(this.RemoveFromCollectionCompleted != null)
            {
                this.RemoveFromCollectionCompleted(this, result);
            }

            return result;
        }

        public async Task<ScbeResultArgs> RemoveFromCollections(List<CydeNo.Services.Entities.Collection> collections, SearchResult searchResult)
        {
            var resultList = new List<KeyValuePair<CydeNo.Services.Entities.Collection, CydeNo.Services.Entities.Place.SearchResult>>();

            var hasError = false;

            // avoid updating for each collection
            ScbeResultArgs result;
            // Same sequential, continue-on-failure pattern as AddToCollections, but without
            // updating each collection's last-modified time.
            foreach(var collection in collections)
            {
                result = await this.DoRemoveFromCollectionAsync(collection, searchResult, true);

                if(result.Failed)
                {
                    hasError = true;
                    continue;
                }

                resultList.Add((KeyValuePair<CydeNo.Services.Entities.Collection, CydeNo.Services.Entities.Place.SearchResult>)result.Data);
            }

            if(!hasError)
            {
                // Remove from collections if the favorite is actually removed from scbe.
                this.HandleSignInAndSync();
                searchResult.Collections = this.GetAllCollectionsForFavorite(searchResult);
                this.HandleUnsortedState(searchResult, true);

                result = new ScbeResultArgs(CommunicationRequestType.RemovedFromCollections, false, resultList, ScbeError.UnknownError);
            }
            else
            {
                result = new ScbeResultArgs(CommunicationRequestType.RemovedFromCollections, true, resultList, ScbeError.InternalError);
            }

            if(this.CollectionsChanged != null)
            {
                this.CollectionsChanged(this, result);
            }

            // Both batch methods report completion through UpdateCollectionsCompleted rather than
            // per-operation events.
            if(this.UpdateCollectionsCompleted != null)
            {
                this.UpdateCollectionsCompleted(this, result);
            }

            return result;
        }

        /// <summary>
        /// Being async void, callers cannot await this or observe its exceptions. It silently does
        /// nothing until favorites have been fetched or when collection is null.
        /// </summary>
        public async void AddAllFavoritesToCollection(CydeNo.Services.Entities.Collection collection)
        {
            if(!this.FavoritesFetched || collection == null)
            {
                return;
            }

            var allFavorites = this.GetAllFavorites();

            if(allFavorites.Count > 0)
            {
                foreach(var favorite in allFavorites)
                {
                    // Local membership is changed and events are raised before the server call
                    // below, so listeners see the new state even though the server has not
                    // confirmed it.
                    favorite.Collections.Add(collection);
                }

                // Cleared because every favorite now belongs to at least one collection.
                this.unsortedFavoritesDict.Clear();

                if(this.AddToCollectionCompleted != null)
                {
                    this.AddToCollectionCompleted(this, new ScbeResultArgs(CommunicationRequestType.AddedToCollection, false, null, ScbeError.UnknownError));
                }

                if(this.CollectionsChanged != null)
                {
                    // Only the first favorite is sent in the event data, as a representative of
                    // the whole batch.
                    this.CollectionsChanged(this, new ScbeResultArgs(CommunicationRequestType.AddedToCollection, false, new KeyValuePair<CydeNo.Services.Entities.Collection, CydeNo.Services.Entities.Place.SearchResult>(collection, allFavorites[0]), ScbeError.UnknownError));
                }

                // The server-side add runs last and its outcome is not checked or reported here.
                await this.AddToCollectionAsync(collection, allFavorites.ToList());
            }
        }

        private async Task<bool> DeleteAllCollectionsAsyncInternal()
        {
            if(this.ScbeClient == null)
            {
                return false;
            }

            // The TaskCompletionSource turns the callback into an awaitable task. The IsCompleted
            // guard stops a second callback from calling SetResult on an already-completed task.
            var taskCompletionSource = new TaskCompletionSource<bool>(false);

            this.ScbeClient.DeleteUserData<EvvoLor.DataModel.Collection>(response =>
            {
                if(!taskCompletionSource.Task.IsCompleted)
                {
                    // Yields true only for a Success status; any other status completes the task
                    // with false.
                    taskCompletionSource.SetResult(response.Status == ScbeResponseStatus.Success);
                }
            }, OperationScope.All);

            // The wait is bounded by Timeout milliseconds through the WithTimeout extension.
            return await taskCompletionSource.Task.WithTimeout(TimeSpan.FromMilliseconds(Timeout));
        }

        private async Task<bool> DeleteAllFavoritesAsyncInternal()
        {
            if(this.ScbeClient == null)
            {
                return false;
            }

            var taskCompletionSource = new TaskCompletionSource<bool>(false);

            // Same callback-to-task pattern as DeleteAllCollectionsAsyncInternal, applied to
            // FavoritePlace data across OperationScope.All.
            this.ScbeClient.DeleteUserData<FavoritePlace>(response =>
            {
                if(!taskCompletionSource.Task.IsCompleted)
                {
                    taskCompletionSource.SetResult(response.Status == ScbeResponseStatus.Success);
                }
            }, OperationScope.All);

            return await taskCompletionSource.Task.WithTimeout(TimeSpan.FromMilliseconds(Timeout));
        }

        #endregion IScbeManager Implementation
    }
}
