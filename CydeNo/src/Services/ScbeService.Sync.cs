using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CydeNo.Services.Entities.Place;
using EvvoLor.DataModel;

namespace CydeNo.Services
{
    /// <summary>
    /// The members the service's other pieces use under these names.
    /// </summary>
    public partial class ScbeService
    {
        /// <summary>
        /// Raised with the outcome of a change sent to the sync backend.
        /// </summary>
        public event ScbeResultHandler ScbeBasedCommunicationFinished;

        /// <summary>
        /// Raised when a running synchronization ends, with whether it succeeded.
        /// </summary>
        private event EventHandler<bool> ScbeOngoingSynchronizationCompleted;

        /// <summary>
        /// Raised when a change of the collections is about to be synchronized.
        /// </summary>
        public event ScbeResultHandler CollectionsSynchronizing;

        private Task<bool> lastSyncTask;
        private bool ignoreAutoSyncProperty;
        /// <summary>
        /// The store's newest collection time when the lists were last rebuilt; none read yet is a time no store holds.
        /// </summary>
        private DateTime collectionListTimeStamp = DateTime.MaxValue;

        /// <summary>
        /// Set when the China account is to be signed in again at the end of the next sync.
        /// </summary>
        private bool TryRefreshChinaAccount { get; set; }

        /// <summary>
        /// Reads the favourites from the store into the lists, after a sync with the server when asked.
        /// </summary>
        private async Task<ScbeResultArgs> RetrieveAllFavoritesTask(bool synchronizeFirst)
        {
            if (synchronizeFirst)
            {
                await SyncWhenReady(true).ConfigureAwait(false);
            }
            return await UpdateFavoritesDictAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The last step of Synchronize: joins the sync under way (with the caller's auto-sync override) and then
        /// raises Synchronized; the favourites were read just before.
        /// </summary>
        private void RetrieveAllFavorites(bool synchronizeFirst)
        {
            BeginSync(ignoreAutoSyncProperty);
        }

        private Task<ScbeResultArgs> RetrieveAllCollections(bool forceUpdate)
        {
            return SynchronizeCollectionsDictAsync(forceUpdate);
        }

        /// <summary>
        /// Synchronizes the collections with the server and rebuilds the collection list; true on success.
        /// </summary>
        private async Task<bool> SynchronizeListsFromScbeAsync()
        {
            var response = await SynchronizeFromScbe<EvvoLor.DataModel.Collection>(true);
            if (response.IsError)
            {
                return false;
            }
            await UpdateCollectionsDictAsync().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// True when one of the members is a favourite sorted into a collection (not only unsorted).
        /// </summary>
        private bool IsInNonUnsortedCollection(List<FavoritePlace> members)
        {
            return members != null && members.Any(member => member != null && !unsortedFavoritesDict.ContainsKey(GetFavoritePlaceKey(member)));
        }

        /// <summary>
        /// The key without the ".&lt;guid&gt;" that a copy of a favourite carries, e.g. "p-1.3f2b…" gives "p-1".
        /// </summary>
        private string RemoveClientIdFromSearchResultKey(string key)
        {
            Guid clientId;
            int dot = key == null ? -1 : key.LastIndexOf('.');
            return dot >= 0 && Guid.TryParse(key.Substring(dot + 1), out clientId) ? key.Substring(0, dot) : key;
        }

        /// <summary>
        /// Tells the listeners the favourite state of the result read from the store.
        /// </summary>
        private void SendNotificationsState(SearchResult searchResult)
        {
            var synchronized = FavoritesSynchronized;
            if (synchronized != null)
            {
                synchronized(this, new ScbeResultArgs(CommunicationRequestType.CheckFavoriteStatus, false, searchResult, ScbeError.OK));
            }
        }

        /// <summary>
        /// Points the sync client at the signed-in user, then runs the given update.
        /// </summary>
        private void UpdateScbeClient(string bearerToken, string userId, Action updated)
        {
            if (ScbeClient == null)
            {
                return;
            }
            ScbeClient.BearerToken = bearerToken;
            ScbeClient.UserId = userId;
            if (updated != null)
            {
                updated();
            }
        }

        /// <summary>
        /// The stored sync times belong to the previous user: the next sync fetches everything.
        /// </summary>
        private void valuesUpdateCallback()
        {
            ResetLastSyncTime();
        }

        /// <summary>
        /// Converts between the app's favourites and collections and the sync library's objects (through the running service).
        /// </summary>
        private static class ScbeConvert
        {
            public static FavoritePlace Convert(SearchResult searchResult)
            {
                return Current.ToFavoritePlace(searchResult);
            }

            public static SearchResult Convert(FavoritePlace favoritePlace)
            {
                return Current.ToSearchResult(favoritePlace);
            }

            public static EvvoLor.DataModel.Collection Convert(Entities.Collection collection)
            {
                return new EvvoLor.DataModel.Collection { name = collection.Name, description = collection.Description };
            }
        }
    }
}
