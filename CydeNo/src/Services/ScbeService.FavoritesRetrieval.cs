using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Windows;
using Microsoft.Phone.Net.NetworkInformation;
using System.ComponentModel;
using System.Windows.Resources;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Threading;

#if WITH_SCBE
using EvvoLor;
using EvvoLor.Async;
using EvvoLor.DataModel;
using EvvoLor.SignInUi;

namespace CydeNo.Services
{
    /// <summary>
    /// ScbeService provides the functionality of synchronizing the favorites and collections with SCBE service.
    /// </summary>
    public partial class ScbeService : IApplicationService, INotifyPropertyChanged, IScbeManager, HERE.Account.IScbeService
    {
        #region Retrieve favorite places from SCBE

        async Task<ScbeResultArgs> RetrieveFavouritesAsync()
        {
            if (ScbeClient != null)
            {
                bool isRetrieving = false;
                lock (this.retrieveFavoritesLock)
                {
                    if (null != this.retrieveFavoritesHandle && false == this.retrieveFavoritesHandle.Task.IsCompleted)
                    {
                        //Already on-going. No need to retrieve again.
                        isRetrieving = true;
                    }
                    else
                    {
                        this.retrieveFavoritesHandle = new TaskCompletionSource<ScbeResultArgs>();
                    }
                }

                if(true == isRetrieving)
                {
                    return await this.retrieveFavoritesHandle.Task;
                }

                //Set isRetrievingFavorites to true so that we know retrieve is on-going.
                ScbeService.Current.IsRetrievingFavorites = true;

                ScbeListResponse<FavoritePlace> response = await ScbeClient.RetrieveAllAsync<FavoritePlace>();

                ScbeResultArgs result = null;

                if (response.Status == ScbeResponseStatus.Abort)
                {
                    result = new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, string.Empty, ScbeError.SyncAborted);
                }
                else if (this.retrieveFavoritesHandle.Task.IsCanceled)
                {
                    result = new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, string.Empty, ScbeError.AccountConflict);
                }
                else if (ScbeResponseStatus.Success == response.Status)
                {
                    if (false == CollectionsFetched)
                    {
                        await this.UpdateCollectionsDictAsync();
                    }

                    //Create the favorite dictionary here.
                    var favorites = from f in response.Data select this.ToSearchResult(f);

                    foreach (CydeNo.Services.Entities.Place.SearchResult searchResult in favorites.Where(sr => null != sr))
                    {
                        searchResult.Collections = this.GetAllCollectionsForFavorite(searchResult);
                        Helper.AddOrUpdate(this.favoritesDict, GetSearchResultKey(searchResult), searchResult);
                        Helper.AddOrUpdate(this.favoritesKeysDict, searchResult.FavoriteId, GetSearchResultKey(searchResult));

                        //Assume correctly updated. There will be items that cannot be converted back to search result.
                        this.HandleUnsortedState(searchResult, false);
                    }

                    this.FavoritesFetched = true;

                    //Update favorites is finished.
                    result = new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, false, null, ScbeError.UnknownError);
                }
                else
                {
                    result = new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, string.Empty, ScbeError.InternalError);
                }

                ScbeService.Current.IsRetrievingFavorites = false;

                if (null != this.favoritesRetrievedAction)
                    this.favoritesRetrievedAction(this, result);

                if (false == this.retrieveFavoritesHandle.Task.IsCompleted)
                    this.retrieveFavoritesHandle.SetResult(result);

                return result;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// (IScbeManager) Update the local collections dictionary from SCBE.
        /// </summary>
        /// <returns>Return when update is complete.</returns>
        public async Task<ScbeResultArgs> SynchronizeCollectionsAsync(bool forceUpdate = false, bool refreshAccessTokenIfNeeded = true)
        {
            bool isSyncing = false;
            lock (this.syncCollectionsLock)
            {
                if (null != this.syncCollectionsHandle && false == this.syncCollectionsHandle.Task.IsCompleted)
                {
                    isSyncing = true;
                }
                else
                {
                    this.syncCollectionsHandle = new TaskCompletionSource<ScbeResultArgs>();
                }
            }

            if(true == isSyncing)
            {
                return await this.syncCollectionsHandle.Task;
            }

            ScbeSynchronizeResponse<EvvoLor.DataModel.Collection> response = await this.SynchronizeFromScbe<EvvoLor.DataModel.Collection>(refreshAccessTokenIfNeeded);
            ScbeResultArgs result = null;
            if (this.syncCollectionsHandle.Task.IsCanceled)
            {
                result = new ScbeResultArgs(CommunicationRequestType.CollectionsSynchronized, true, string.Empty, ScbeError.AccountConflict);
            }
            else
            {
                ScbeError ErrorCode = ScbeError.UnknownError;
                switch (response.Status)
                {
                    case ScbeResponseStatus.Success:
                        bool updated = false;

                        List<CydeNo.Services.Entities.Collection> newCollections = new List<Entities.Collection>();
                        List<CydeNo.Services.Entities.Collection> deletedCollections = new List<Entities.Collection>();
                        List<CydeNo.Services.Entities.Collection> updatedCollections = new List<Entities.Collection>();

                        // apply updates from the server
                        // collections created
                        if (response.New != null && response.New.Count > 0)
                        {
                            foreach (EvvoLor.DataModel.Collection collection in response.New)
                            {
                                CydeNo.Services.Entities.Collection hereCollection = collection.ToMapsCollection();
                                this.collectionsDict.Add(hereCollection.Id, hereCollection);
                                newCollections.Add(hereCollection);
                            }
                            updated = true;
                        }
                        // collections deleted
                        if (response.Deleted != null && response.Deleted.Count > 0)
                        {
                            foreach (EvvoLor.DataModel.Collection collection in response.Deleted)
                            {
                                CydeNo.Services.Entities.Collection hereCollection = collection.ToMapsCollection();
                                this.collectionsDict.Remove(hereCollection.Id);
                                deletedCollections.Add(hereCollection);
                            }
                            updated = true;
                        }
                        // collections modified
                        if (response.Updated != null && response.Updated.Count > 0)
                        {
                            foreach (EvvoLor.DataModel.Collection collection in response.Updated)
                            {
                                CydeNo.Services.Entities.Collection hereCollection = collection.ToMapsCollection();
                                Helper.AddOrUpdate(this.collectionsDict, hereCollection.Id, hereCollection);
                                updatedCollections.Add(hereCollection);
                            }
                            updated = true;
                        }

                        if (forceUpdate)
                        {
                            await UpdateCollectionsDictAsync();
                        }
                        if (updated && this.collectionsUpdatedAction != null)
                        {
                            List<CydeNo.Services.Entities.Collection> allCollection = new List<Entities.Collection>();
                            allCollection.AddRange(newCollections);
                            allCollection.AddRange(deletedCollections);
                            allCollection.AddRange(updatedCollections);

                            this.collectionsUpdatedAction(this, new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, allCollection, ScbeError.UnknownError));
                        }

                        result = new ScbeResultArgs(CommunicationRequestType.CollectionsSynchronized, false, new ScbeSyncedInfo<Entities.Collection>(newCollections, deletedCollections, updatedCollections), ScbeError.UnknownError);
                        break;

                    case ScbeResponseStatus.Timeout:
                        ErrorCode = ScbeError.SyncTimeout;
                        goto default;

                    case ScbeResponseStatus.Abort:
                        ErrorCode = ScbeError.SyncAborted;
                        goto default;

                    case ScbeResponseStatus.Critical:
                        ErrorCode = ScbeError.SyncFailed;
                        goto default;

                    default:
                        result = new ScbeResultArgs(CommunicationRequestType.CollectionsSynchronized, true, response.ErrorMessage, ErrorCode);
                        break;
                }
            }

            if (false == this.syncCollectionsHandle.Task.IsCompleted)
                this.syncCollectionsHandle.SetResult(result);
            return result;
        }

        // A repeat of RemoveFromCollectionAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
        /// <summary>
        /// Remove the searchResult from the specified collection.
        /// </summary>
        /// <param name="collection">The collection to remove from.</param>
        /// <param name="searchResult">The searchResult to remove</param>
        /// <param name="forceSync">Force to do sync if current signed-in to SCBE.</param>
        public async Task<ScbeResultArgs> RemoveFromCollectionAsync(Entities.Collection collection, Entities.Place.SearchResult searchResult, bool forceSync = false)
        {
            if (ScbeClient != null)
            {
                KeyValuePair<Entities.Collection, Entities.Place.SearchResult> parameters = new KeyValuePair<Entities.Collection, Entities.Place.SearchResult>(collection, searchResult);
                ScbeResultArgs result;

                //Validate collection exist
                if (!this.collectionsDict.ContainsKey(collection.Id))
                {
                    result = new ScbeResultArgs(CommunicationRequestType.RemovedFromCollection, true, collection, ScbeError.NotInList);
                }
                else
                    //Check if it is in favorites
                    if (!this.IsInFavoritesDict(searchResult))
                {
                    result = new ScbeResultArgs(CommunicationRequestType.RemovedFromCollection, true, searchResult, ScbeError.NotInList);
                }
                else
                {
                    string searchResultKey = this.GetSearchResultKey(searchResult);
                    Entities.Place.SearchResult dictSearchResult;

                    if (this.favoritesDict.TryGetValue(searchResultKey, out dictSearchResult))
                    {
                        //We will use this favorite object to remove it from the SCBE
                        FavoritePlace favoritePlace = this.FetchSCBEFavorite(dictSearchResult);

                        ScbeResponse response = await this.ScbeClient.RemoveFromCollectionAsync(this.FetchSCBECollection(collection), favoritePlace);

                        if (response.Status == ScbeResponseStatus.Success)
                        {
                            //Force sync here
                            if (forceSync)
                            {
                                this.HandleSignInAndSync();
                            }

                            dictSearchResult.Collections = this.GetAllCollectionsForFavorite(dictSearchResult);
                            result = new ScbeResultArgs(CommunicationRequestType.RemovedFromCollection, false, parameters, ScbeError.UnknownError);
                        }
                        else
                        {
                            result = new ScbeResultArgs(CommunicationRequestType.RemovedFromCollection, true, response.ErrorMessage, ScbeError.UnknownError);
                        }
                    }
                    else
                    {
                        result = new ScbeResultArgs(CommunicationRequestType.RemovedFromCollection, true, parameters, ScbeError.InternalError);
                    }
                }

                return result;
            }

            return null;
        }
#endif
    }
}
#endif
