/*
 * Contract for a store of favorite places and named collections that synchronizes with a server.
 * Changes go through Task methods that return ScbeResultArgs, and a parallel set of events carries
 * ScbeResultArgs for the same kinds of change. Reads come in blocking and Task-returning forms.
 * Status flags report whether favorites and collections were fetched and whether a sync or
 * retrieval is running. Synchronize, CancelSync and CancelRequests control the exchange with the
 * server.
 */
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CydeNo.Services
{
    /// <summary>
    /// This delegate has the same parameters as EventHandler&lt;ScbeResultArgs&gt; but is a
    /// distinct delegate type, so an instance of one can't be assigned to the other without
    /// wrapping. A method group binds to either.
    /// </summary>
    public delegate void ScbeResultHandler(object sender, ScbeResultArgs e);

    public interface IScbeManager
    {
        /// <summary>
        /// This event and CollectionsRemoved use EventHandler&lt;ScbeResultArgs&gt; rather than
        /// ScbeResultHandler. The handler signature is the same.
        /// </summary>
        event EventHandler<ScbeResultArgs> FavoritesRemoved;
        event ScbeResultHandler FavoriteAdded;
        event ScbeResultHandler FavoriteRemoved;
        event ScbeResultHandler FavoriteRenamed;
        event ScbeResultHandler FavoritesUpdated;
        event ScbeResultHandler FavoritesSynchronized;

        event ScbeResultHandler CollectionAdded;
        event ScbeResultHandler CollectionRemoved;
        event ScbeResultHandler CollectionRenamed;
        event ScbeResultHandler CollectionChanged;
        event ScbeResultHandler CollectionsUpdated;
        event ScbeResultHandler CollectionsSynchronized;


        event ScbeResultHandler AddedToCollection;
        event ScbeResultHandler AddedToCollections;

        event ScbeResultHandler RemovedFromCollection;
        event ScbeResultHandler RemovedFromCollections;
        event ScbeResultHandler RemovedFromAllCollections;
        event EventHandler<ScbeResultArgs> CollectionsRemoved;


        event ScbeResultHandler Synchronized;

        /// <summary>
        /// No change notification is declared for these flags, so a caller sees their value only at
        /// the moment it reads them.
        /// </summary>
        bool FavoritesFetched { get; }
        bool CollectionsFetched { get; }
        bool IsSyncing { get; }
        bool IsInitialSignInSyncing { get; }
        bool IsRetrieving { get; }
        bool RemoteFavoritesAccessable { get; }
        bool IsReady { get; }

        /// <summary>
        /// Add a new record to the list of Scbe records if it doesn't exist yet.
        /// </summary>
        Task<ScbeResultArgs> AddFavoriteAsync(SearchResult searchResult);

        /// <summary>
        /// Remove the record from the list of Scbe Records with the same content as specified.
        /// </summary>
        Task<ScbeResultArgs> RemoveFavoriteAsync(SearchResult searchResult, bool forceSync = true);

        /// <summary>
        /// Modify a favorite record.
        /// </summary>
        void ModifyFavorite(SearchResult searchResult, bool forceLogin = true);
        /// <summary>
        /// Returns the list directly, and GetAllFavoritesAsync gives the same element type through
        /// a Task.
        /// </summary>
        IList<SearchResult> GetAllFavorites();
        Task<IList<SearchResult>> GetAllFavoritesAsync();

        /// <summary>
        /// Check the status of the favorite.
        /// </summary>
        Task<ScbeResultArgs> CheckFavoriteStatusAsync(SearchResult result);

        /// <summary>
        /// Upload new records to server and retrieve from server if any changes to be synchronized.
        /// </summary>
        void Synchronize();
        /// <summary>
        /// The bool overload lets the caller pass ignoreAutoSyncProperty, while the parameterless
        /// overload takes no such argument.
        /// </summary>
        void Synchronize(bool ignoreAutoSyncProperty);
        /// <summary>
        /// The return type is a plain DateTime, not a nullable one, so the signature gives no
        /// separate value for a store that has never synced.
        /// </summary>
        DateTime GetLastSuccessfulSyncTime();

        /// <summary>
        /// Stop all remaining unfinished requests of synchronization.
        /// </summary>
        void CancelSync();
        /// <summary>
        /// Both cancel methods return void, so a caller can't learn from the call itself when
        /// cancellation is complete.
        /// </summary>
        void CancelRequests();

        #region Collections

        /// <summary>
        /// Get all collections.
        /// </summary>
        IList<Collection> GetAllCollections();

        Task<IList<Collection>> GetAllCollectionsAsync();

        /// <summary>
        /// The name is matched as a String, and the result arrives through a Task.
        /// </summary>
        Task<Collection> GetCollectionByNameAsync(String name);

        /// <summary>
        /// These are the Task-returning and blocking forms of the same registration check.
        /// </summary>
        Task<bool> IsCollectionRegisteredAsync(Collection collection);
        bool IsCollectionRegistered(Collection collection);

        /// <summary>
        /// forceSync defaults to true here and in the other methods that take it, so callers that
        /// omit it pass true.
        /// </summary>
        Task<ScbeResultArgs> AddCollectionAsync(Collection collection, bool forceSync = true);

        Task<ScbeResultArgs> RemoveCollectionAsync(Collection collection, bool forceSync = true);


        /// <summary>
        /// Takes the same parameters as RemoveCollectionAsync, so callers choose between the two by
        /// which method they call.
        /// </summary>
        Task<ScbeResultArgs> RemoveCollectionAndHandleFavoritesAsync(Collection collection, bool forceSync = true);

        Task<ScbeResultArgs> RenameCollectionAsync(Collection collection);

        Task<ScbeResultArgs> AddToCollectionAsync(Collection collection, SearchResult searchResult);

        /// <summary>
        /// The plural forms apply one SearchResult to a List&lt;Collection&gt; in a single call and
        /// return one ScbeResultArgs.
        /// </summary>
        Task<ScbeResultArgs> AddToCollectionsAsync(List<Collection> collections, SearchResult searchResult);


        Task<ScbeResultArgs> RemoveFromCollectionAsync(Collection collection, SearchResult searchResult);

        Task<ScbeResultArgs> RemoveFromCollectionsAsync(List<Collection> collections, SearchResult searchResult);

        /// <summary>
        /// These synchronous lookups cover both directions of the favorite–collection relation, and
        /// each returns a List, not an IList.
        /// </summary>
        List<Collection> GetAllCollectionsForFavorite(SearchResult searchResult);

        List<SearchResult> GetAllFavoritesForCollection(Collection collection);

        /// <summary>
        /// Returns nothing, so its outcome is visible only through later reads or events.
        /// </summary>
        void MigrateFavsToCollection(Collection collection);

        #endregion
    }
}
