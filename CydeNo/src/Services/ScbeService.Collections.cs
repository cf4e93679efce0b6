using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CydeNo;
using CydeNo.OneWorld;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using EvvoLor;
using EvvoLor.Logging;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Xml.Linq;
using HERE.Analytics;
using HERE.Account;
using HERE.Account.Phone;
using Microsoft.Phone.Controls;
using System.Device.Location;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Concurrent;
using GeoCoordinate = System.Device.Location.GeoCoordinate;
using EvvoLor.DataModel;
using EvvoLor.Core;
using System.Runtime.Serialization.Json;
using System.Text;
using HERE.Common;
using Collection = CydeNo.Services.Entities.Collection;
using Place = CydeNo.Services.Entities.Place.Place;
/* End additional imports*/
 
namespace CydeNo.Services
{
	public partial class ScbeService : IApplicationService, INotifyPropertyChanged, IScbeManager, IScbeService
	{ 
		#region Methods
 
		/// <summary>
		/// Clears favourites and collections, each raising its events with an error result, clears
		/// the client's sync state and stores DateTime.MinValue as the last successful sync, all on
		/// a thread-pool thread. A token cancelled before the start leaves everything untouched.
		/// One cancelled after the lists are cleared but before the second check stops the
		/// timestamp reset, so the lists can be empty while the old time remains. The rebuild
		/// failure paths pass CancellationToken.None, so there it always runs through.
		/// </summary>
		public System.Threading.Tasks.Task ResetLocalDataAsync(CancellationToken token)
		{			
			return Task.Run(()=>
			{
				token.ThrowIfCancellationRequested();
				ClearFavoriteList();
				ClearCollectionList();
			 	ScbeClient.ClearSync();
				token.ThrowIfCancellationRequested();
				// MinValue also makes GetLastSuccessfulSyncTime fall back to the file, which, once
				// written here, holds MinValue as well.
				SaveLastSuccessfulSync(DateTime.MinValue);
				// PropertyChanged listeners bound to the UI expect the dispatcher thread. This
				// body normally runs on a pool thread, so the notification is posted and may be
				// raised after this task has already completed.
				if (Deployment.Current.Dispatcher.CheckAccess())
				{
					this.OnPropertyChanged("LastSuccessfulSync");
				}
				else 
				{
					Deployment.Current.Dispatcher.BeginInvoke(() => { this.OnPropertyChanged("LastSuccessfulSync"); });
				}
			}, token);
		}
		
		/// <summary>
		/// Queued synchronization of all the queued ScbeObjects with the server.
		/// </summary>
		/// <returns>Asynchronous Task</returns> 
		public Task SynchronizeAsync(CancellationToken cancellationToken)
		{
			// The registration is disposed once the returned task completes, so a cancellation
			// that arrives later still completes the returned task. When it does fire, WhenAny
			// completes without cancelling the sync that is still running.
			var cancelationHandle = new TaskCompletionSource<Object>();
			Task task;
			var registration = cancellationToken.Register(cancelationHandle.SetCanceled);
			// The forced sync races the cancellation source. The returned task is the WhenAny
			// task, whose own status never becomes cancelled or faulted, so callers learn the
			// outcome only from the inner task it yields.
			task = Task.WhenAny(SyncWhenReady(true), cancelationHandle.Task);
			task.ContinueWith(t => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
			return task;
		}

		/// <summary>
		/// Check if SearchResult already exists as a Favorite for the currently signed in account.
		/// </summary>
		/// <param name="result">SearchResult to be checked.</param>
		/// <returns>True if the SearchResult already exists. False if it does not, or if no account is signed in.</returns>		
		 
		public System.Threading.Tasks.Task<ScbeResultArgs> CheckFavoriteStatusAsync(SearchResult result)
		{
			if (this.ScbeClient == null)
			{
				// Without a client the check answers LocalError at once.
				return Task.FromResult(new ScbeResultArgs(CommunicationRequestType.CheckFavoriteStatus, false, null, ScbeError.LocalError));
			}

			if (GetSearchResultKey(result) == null)
			{
				return Task.FromResult(new ScbeResultArgs(CommunicationRequestType.CheckFavoriteStatus, false, null, error: ScbeError.InvalidParameter));
			}

			SearchResult favorite;
			// Only the in-memory dictionary is consulted, with no sync and no store access, so the
			// answer reflects the last rebuild. The result's value is the stored favourite
			// instance when its key is found, and the passed result otherwise.
			return Task.FromResult(new ScbeResultArgs(CommunicationRequestType.CheckFavoriteStatus, false, this.favoritesDict.TryGetValue(GetSearchResultKey(result), out favorite) ? favorite : result));
		}
		 /// <summary>
		/// Get all the collections available, from local.
		/// </summary>
		/// <returns>List of all collections.</returns>
		public IList<Collection> GetAllCollections()
		{
			// Returns a read-only wrapper over a fresh copy of the values, so later additions or
			// removals don't show in it. No sync runs, and the order is the dictionary's
			// enumeration order.
			return this.collectionsDict.Values.ToList<Collection>().AsReadOnly();			
		}
		/// <summary>
		/// Get all the collections available, syncing with the Scbe service if needed.
		/// </summary>
		/// <returns>Task with list of all collections.</returns>
		public async Task<IList<Collection>> GetAllCollectionsAsync()
		{
			// A refresh cancelled by sign-out or deactivation falls back to what the dictionary holds.
			try
			{
				// The refresh result carries the collection list; the 'as' cast gives null when
				// the result carries no IList of Collection.
				var ret = await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
				return ret.ReturnValue as IList<Collection>;
			}
			catch (TaskCanceledException)
			{
				// CancelSync cancels syncCollectionsHandle, and a caller awaiting an in-flight
				// refresh through that handle gets this exception.
				return GetAllCollections();
			}
		}
		
		/// <summary>
		/// Get a collection with the given name.
		/// </summary>
		/// <returns>Task with a collection with the given name</returns>
		public async Task<Collection> GetCollectionByNameAsync(string name)
		{
			// The refresh result isn't used. The name is matched afterwards against the
			// dictionary, ordinal and ignoring case, and the first match in dictionary order, or
			// null, is returned. A cancelled refresh is not caught here and reaches the caller as
			// TaskCanceledException.
			var ret = await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
			return (from col in this.collectionsDict.Values
					where string.Equals(col.Name, name, StringComparison.OrdinalIgnoreCase)
					select col).FirstOrDefault<Collection>();
		}
		
				
		 
		/// <summary>
		/// Refreshes the lists first, so a collection added or removed by a sync counts, then
		/// applies the synchronous check.
		/// </summary>
		public async Task<bool> IsCollectionRegisteredAsync(Collection collection)
		{
			await this.SynchronizeCollectionsDictAsync().ConfigureAwait(false);
			return IsCollectionRegistered(collection);
		}
			 		
		/// <summary>
		/// Decides without a refresh. Null is never registered, and the Recents and Unsorted
		/// collections always are, as Collection.Equals judges. Any other collection is registered
		/// only when its Id is a key of collectionsDict, so a collection with a matching name but
		/// another Id is not.
		/// </summary>
		public bool IsCollectionRegistered(Collection collection)
		{
			if (collection == null)
			{
				return false;
			}
			return collection.Equals(RecentsCollection) || collection.Equals(UnsortedCollection) || this.collectionsDict.ContainsKey(collection.Id);
		}
		/// <summary>
		/// Adds a collection to the cloud for the currently signed in account.
		/// </summary>
		/// <param name="collection">Collection to be added.</param>
		/// <returns>Task with the result</returns>
		public async Task<ScbeResultArgs> AddCollectionAsync(Collection collection, bool forceSync = true)
		{
			if (this.ScbeClient == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, null, ScbeError.LocalError);
			}
			if (collection == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly(), ScbeError.InvalidParameter);
			}
			// Duplicates are detected by the collection's Id among the dictionary's keys (a new
			// collection has none yet). The stored record gets only the name and Id -1, and the
			// store's localId is written back into the caller's object.
			var ret = await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
			bool length = this.collectionsDict.ContainsKey(collection.Id);
			if (length)
			{
				return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly(), ScbeError.UnknownError);
			}
			ScbeObject scbcol = ScbeConvert.Convert(new Collection(collection.Name, null, -1));
			// If the store refuses the record, nothing has changed locally, and the current list
			// is returned with UnknownError.
			if (!this.ScbeClient.TryAdd(scbcol))
			{
				return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly(), ScbeError.UnknownError);
			}
			
			collection.Id = scbcol.localId;
			// The dictionary entry holds the caller's own object, so later rebuilds that find this
			// localId reuse it and refill its Favorites list.
			this.collectionsDict.Add(scbcol.localId, collection);
            // With forceSync the method waits for a forced sync. Otherwise a refresh is only
            // started, not awaited, so the method returns before it finishes and its outcome is
            // not observed.
            if (forceSync)
            {
				await this.SyncWhenReady(true).ConfigureAwait(false);
			}
			else
			{
				this.SynchronizeCollectionsDictAsync().ConfigureAwait(false);
			}
			// Signed out the sync rebuilds no lists and raises nothing, so the pages hear of the new
			// collection here.
			ScbeResultHandler collectionsUpdated = CollectionsUpdated;
			if (collectionsUpdated != null)
			{
				collectionsUpdated(this, new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, true));
			}
			// The result's value is the caller's collection, which now carries the store localId
			// as its Id.
			return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, collection);
		}
		/// <summary>
		///  Remove a collection for the currently signed in account.
		/// </summary>
		/// <param name="collection">Collection to be removed.</param>
		/// <returns>Task with the result</returns>
		public async Task<ScbeResultArgs> RemoveCollectionAsync(Collection collection, bool forceSync = true)
		{
            if (ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, null, ScbeError.LocalError);
            }

            if (collection == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly(), ScbeError.InvalidParameter);
			}
			
			// This list is taken before any removal and is returned only when the collection turns
			// out not to be registered.
			var ret = (await SynchronizeCollectionsDictAsync().ConfigureAwait(false)).ReturnValue as IList<Collection>;
			if (IsCollectionRegistered(collection))
			{
				// DoRemoveCollectionAsync deletes every dictionary entry equal to the collection
				// from the store and the dictionary, and raises the collection events. Its own
				// result is not checked, and the second refresh then rebuilds the lists from the
				// store.
				await DoRemoveCollectionAsync(collection).ConfigureAwait(false);
				await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
				if (forceSync)
				{
					await SyncWhenReady(true).ConfigureAwait(false);
				}
				// Success carries a snapshot of the collections left after the removal and the
				// refresh.
				return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, true, this.collectionsDict.Values.ToList<Collection>().AsReadOnly());
			}
			return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, ret);
		}

        /// <summary>
        /// Removes the collection through RemoveCollectionAsync with a forced sync. It then moves
        /// into the unsorted dictionary each favourite from the removal result's FavoritesList that
        /// still has a store record but is no longer in any collection.
        /// </summary>
        public async Task<ScbeResultArgs> RemoveCollectionAndHandleFavoritesAsync(Collection collection, bool forceSync = true)
        {
            if (ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, null, ScbeError.LocalError);
            }

            // The refresh value is cast with 'as'. The failure path carries an array, not a List,
            // so in that case this is null, and the not-registered reply below carries that null.
            List<Collection> availableCollections = (await SynchronizeCollectionsDictAsync().ConfigureAwait(false)).ReturnValue as List<Collection>;

            // A null collection is not registered, so it ends in the reply below rather than
            // failing.
            if (IsCollectionRegistered(collection))
            {
                var ret = await RemoveCollectionAsync(collection, true).ConfigureAwait(false);

                foreach (var fav in ret.FavoritesList)
                {
                    var currentFav = FetchSCBEFavorite(fav);

                    // Favourites without a store record, or still linked to some collection, are
                    // left as they are.
                    if (currentFav == null || ScbeClient.RetrieveCollections(currentFav).Count != 0)
                    {
                        continue;
                    }
                    
                    var unsortedKey = GetSearchResultKey(fav);
                    if (!unsortedFavoritesDict.ContainsKey(unsortedKey))
                    {
                        unsortedFavoritesDict.Add(unsortedKey, fav);
                    }
                }

                // The unsorted timestamp is bumped once after the loop, whether or not any
                // favourite was moved.
                UpdateUnsortedCollectionLastModifiedDate();
                return ret;               
            }
            return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, availableCollections);
        }

        /// <summary>
        ///  Rename a collection for the currently signed in account.
        /// </summary>
        /// <param name="collection">Collection to be renamed.</param>
        /// <returns>Task with the result</returns>
        public async Task<ScbeResultArgs> RenameCollectionAsync(Collection collection)
		{
            if (ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, null, ScbeError.LocalError);
            }

            if (collection == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly(), ScbeError.InvalidParameter);
			}			
			var ret = await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
			if (!this.IsCollectionRegistered(collection))
			{
				return new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly());
			}
			
			// The entries are copied, so the loop runs over a snapshot while the dictionary is
			// assigned. The collection is matched by Equals, not by key, and only the first match
			// is handled because each branch returns.
			var collectionEntries = this.collectionsDict.ToArray();
			for (int i = 0; i < collectionEntries.Length; ++i)
			{
				var element = collectionEntries[i];	
				if (element.Value.Equals(collection))
				{
					// The store record under that key is updated from the caller's collection. On
					// success the dictionary keeps the caller's object as the new value.
					if (this.ScbeClient.TryUpdate(element.Key, ScbeConvert.Convert(collection)))
					{
						this.collectionsDict[element.Key] = collection;
						// The sync is started but not awaited, so Status true reports only the
						// local update. Unlike the other replies, this list is not wrapped
						// read-only.
						this.SyncWhenReady(false);
						return new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, true, this.collectionsDict.Values.ToList<Collection>());
					}
					return new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, this.collectionsDict.Values.ToList<Collection>(), ScbeError.UnknownError);
				}
			}
			// Reached when the collection counts as registered but no dictionary value equals it,
			// as with a built-in collection that the dictionary doesn't hold.
			return new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly(), ScbeError.UnknownError);
		}
		
		
		
		/// <summary>
		/// Add a SearchResult as a Favorite to the given collection for the currently signed in account.
		/// </summary>
		/// <param name="searchResult">The SearchResult to be added.</param>
		/// <returns>Task with the outcome.</returns>
		
		public async Task<ScbeResultArgs> AddToCollectionAsync(Collection collection, SearchResult searchResult)
		{
            if (ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, null, ScbeError.LocalError);
            }

            if (collection == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null, ScbeError.InvalidParameter);
			}
			// Poi results are rejected before anything is stored.
			if (searchResult is CydeNo.Services.Entities.Poi)
			{				
				return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null, ScbeError.TypeOfItemIsNotSupported);
			}
			// DoAddFavoriteAsync reports Status true only when the result was new and its sync
			// returned 1. For a favourite already stored it reports false, which is why the
			// dictionary is checked as well.
			var ret = await this.DoAddFavoriteAsync(searchResult).ConfigureAwait(false);
			if (ret.Status == true || this.IsInFavoritesDict(searchResult))
			{
				// For Unsorted, success requires that the result is in the unsorted dictionary.
				if (collection.Equals(UnsortedCollection))
				{
					SearchResult sr;
					// The stored instance, looked up by the result's key, is returned rather than
					// the passed object.
					if (this.unsortedFavoritesDict.TryGetValue(this.GetSearchResultKey(searchResult), out sr))
					{
						return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true, new[] { sr }.ToList());
					}
					return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null, ScbeError.UnknownError);
				}
				// Every other collection gets a store link through DoAddFavoriteToCollectionAsync.
				return await DoAddFavoriteToCollectionAsync(collection, searchResult).ConfigureAwait(false);
			}
			return ret;
		}
		public async Task<ScbeResultArgs> AddToCollectionsAsync(List<Collection> collections, SearchResult searchResult)
		{
			if (this.ScbeClient == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null, ScbeError.LocalError);
			}
			if (collections == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null, ScbeError.InvalidParameter);
			}
			// ret holds only the outcome for the last collection in the list; an earlier failure
			// is overwritten by a later success.
			// A favourite stored on the phone joins the collections also when its sync fails (signed out).
			var ret = await DoAddFavoriteAsync(searchResult).ConfigureAwait(false);
			if (ret.Status == true || this.IsInFavoritesDict(searchResult))
			{
				foreach (Collection collection in collections)
				{
					// Passing an actual List of SearchResult makes the private overload skip its
					// own DoAddFavoriteAsync call. Each call ends in a forced sync, so three
					// collections cause three syncs.
					ret = await AddToCollectionAsync(collection, new List<SearchResult> { searchResult }).ConfigureAwait(false);
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Remove a SearchResult from the given collection for the currently signed in account.
		/// </summary>
		/// <param name="searchResult">The SearchResult to be removed.</param>
		/// <returns>Task with the outcome.</returns>
		
		public async Task<ScbeResultArgs> RemoveFromCollectionAsync(Collection collection, SearchResult searchResult)
		{
            if (ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, null, ScbeError.LocalError);
            }

            // The refresh result isn't used. DoRemoveFromCollectionAsync answers a null collection
            // with InvalidParameter, runs its own refresh and ends with SyncWhenReady(false).
            var ret = await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
			return await DoRemoveFromCollectionAsync(collection, searchResult).ConfigureAwait(false);
		}
		
		/// <summary>
		/// Removes the result from each collection without a sync per collection, then runs one
		/// forced sync. Status is false if any single removal failed, and the final sync's outcome
		/// does not affect it.
		/// </summary>
		public async Task<ScbeResultArgs> RemoveFromCollectionsAsync(List<Collection> collections, SearchResult searchResult)
		{
            if (ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, null, ScbeError.LocalError);
            }

            if (collections == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null, ScbeError.InvalidParameter);
			}
			
			var ret = await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
			bool hasFailed = false;
			foreach (Collection collection in collections)
			{
				var res = await DoRemoveFromCollectionAsync(collection, searchResult, false).ConfigureAwait(false);
				hasFailed = hasFailed || (res.Status == false);
			}			
			await SyncWhenReady(true).ConfigureAwait(false);
			return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, !hasFailed);
		}

        /// <summary>
        /// Answers from the store's links and the in-memory collections, without a refresh. A
        /// result not marked IsFavorite gets an empty list at once, and store collections whose
        /// localId is not a key of collectionsDict are left out.
        /// </summary>
        public List<Collection> GetAllCollectionsForFavorite(SearchResult searchResult)
        {
            if (!searchResult.IsFavorite)
            {
                return new List<Collection>();
            }

            var retCollections = new List<Collection>();
           
            var fav = FetchSCBEFavorite(searchResult);

			if (fav != null)
			{
				List<EvvoLor.DataModel.Collection> list = this.ScbeClient.RetrieveCollections(fav);
				Collection collection;
				foreach (EvvoLor.DataModel.Collection current in list)
				{
					if (this.collectionsDict.TryGetValue(current.localId, out collection))
					{
						retCollections.Add(collection);
					}
				}
			}		

			return retCollections;
        }

        /// <summary>
        /// Returns null when there is no client or no dictionary value equals the collection, and
        /// an empty list when the collection exists but has no matching members. The Unsorted
        /// collection is served from unsortedFavoritesDict without touching the store.
        /// </summary>
        public List<SearchResult> GetAllFavoritesForCollection(Collection collection)
        {
            if (ScbeClient == null)
			{
				return null;
			}
			if (collection.Equals(UnsortedCollection))
			{
				return unsortedFavoritesDict.Values.ToList();
			}

			if (!collectionsDict.ContainsValue(collection))
			{
				return null;
			}

			var retList = new List<SearchResult>();
			// The store's member records are turned into favoritesDict instances by their key.
			// Members missing from the dictionary are skipped, and an instance already in the list
			// is not added twice.
			var favList = ScbeClient.RetrieveCollectionMembers<FavoritePlace>(FetchSCBECollection(collection));
			if (favList != null)
			{
				string key;
				foreach (var fav in favList)
				{
					key = GetFavoritePlaceKey(fav);
					if (IsInFavoritesDict(fav) && favoritesDict.ContainsKey(key)
						&& !retList.Contains(favoritesDict[key]))
					{
						retList.Add(favoritesDict[key]);
					}
				}
			}
            
            return retList;
        }

        /// <summary>
        /// async void: callers can't await it or see its result, and an exception raised in it goes
        /// to the synchronization context instead of to them. It runs DoAddFavoriteAsync for a new,
        /// empty Place, which starts with a refresh of the lists.
        /// </summary>
        public async void MigrateFavsToCollection(Collection collection)
        {
            await DoAddFavoriteAsync(new Place());
        }
		
		
		
		/// <summary>
		///  Remove all the collections for the currently signed in account.
		/// </summary>
		/// <returns>Task with the outcome.</returns>
		public async Task<bool> RemoveAllUserCollectionsAsync()
		{
			// Without a client nothing is done and false is returned.
			if (this.ScbeClient != null)
			{
				var ret = await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
					// In the store, all collections are deleted and all collection members and
					// favourite memberships unlinked. Then DoAddFavoriteAsync, which first
					// refreshes the lists, runs for an empty Place before collectionsDict is
					// emptied. The Try results are not checked, so true means only that a client
					// existed.
					this.ScbeClient.TryDeleteAllMyCollection();
					this.ScbeClient.TryUnlinkAllCollectionMembers<FavoritePlace>();
					this.ScbeClient.TryUnlinkAllFavoritePlacesMemberships();					
					await DoAddFavoriteAsync(new Place()).ConfigureAwait(false);
					// HandleUnsortedState runs for a placeholder Place at 0,0 with updateTimestamp
					// true. It bumps the Unsorted modified date when that Place is added to the
					// unsorted dictionary.
					this.HandleUnsortedState(new Place("My Place", new GeoCoordinate(0.0, 0.0)), true);
					this.collectionsDict.Clear();
					await this.SyncWhenReady(true).ConfigureAwait(false);
					// After the forced sync, both the removed and the updated collection events
					// are raised, each with request type CollectionsRemoved.
					EventHandler<ScbeResultArgs> collectionsRemoved = this.CollectionsRemoved;
					if (collectionsRemoved != null)
					{
						collectionsRemoved(this, new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, true));
					}
				ScbeResultHandler collectionsUpdated = CollectionsUpdated;
				if (collectionsUpdated != null)
				{
					collectionsUpdated(this, new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, true));
				}
				return true;
			}
			return false;
		}		
		/// <summary>
		///  Remove all the favorites for the currently signed in account.
		/// </summary>
		/// <returns>Task with the outcome.</returns>
		
		public async Task<bool> RemoveAllUserFavoritesAsync()
		{
			if (ScbeClient != null)
			{
				await SynchronizeCollectionsDictAsync().ConfigureAwait(false);				
				// The query is deferred. It is evaluated when DeleteAll enumerates it, over
				// favoritesDict as it is at that moment, mapping each favourite to its store
				// record.
				var fav = (from f in favoritesDict.Values
						   select FetchSCBEFavorite(f));

                ScbeClient.BeginUpdateDataStore();
                ScbeClient.DeleteAll(fav);
                // Between the two delete passes, the placeholder Place goes through
                // HandleUnsortedState with updateTimestamp true, which touches only the unsorted
                // dictionary.
                this.HandleUnsortedState(new Place("My Place", new GeoCoordinate(0.0, 0.0)), true);;
				fav = (from f in favoritesDict.Values
						   select FetchSCBEFavorite(f));
				ScbeClient.BeginUpdateDataStore();
				ScbeClient.DeleteAll(fav);
				// The memberships are unlinked, and favoritesDict and favoritesKeysDict emptied,
				// only after the store deletes, so the queries above can still read the keys.
				ScbeClient.TryUnlinkAllFavoritePlacesMemberships();				
				favoritesDict.Clear();
				favoritesKeysDict.Clear();
				// The empty Place goes through DoAddFavoriteAsync after the dictionaries are
				// cleared, which refreshes the lists from the store before the forced sync.
				await DoAddFavoriteAsync(new Place()).ConfigureAwait(false); 
				await SyncWhenReady(true).ConfigureAwait(false);
				// Both favourite events are raised with request type FavoritesRemoved, and true is
				// returned whenever a client existed.
				if (FavoritesRemoved != null)
				{
					FavoritesRemoved.Invoke(this, new ScbeResultArgs(CommunicationRequestType.FavoritesRemoved, true));
				}
				if (FavoritesUpdated != null)
				{
					FavoritesUpdated.Invoke(this, new ScbeResultArgs(CommunicationRequestType.FavoritesRemoved, true));
				}
				return true;
			}
			return false;
		}		
		/// <summary>
		///  Remove all the SCBE data for the currently signed in account.
		/// </summary>
		/// <returns>Task with the outcome.</returns>
		public async Task<bool> RemoveAllUserDataAsync()
		{
			// Collections are removed first, and favourites only when that step returns true,
			// which it does whenever a client exists. Without a client the result is false and
			// nothing changes.
			if (await RemoveAllUserCollectionsAsync().ConfigureAwait(false) == true)
			{
				return await RemoveAllUserFavoritesAsync().ConfigureAwait(false);
			}
			return false;
		}
		
		/// <summary>
		/// Returns the DateTime of the last successfull sync. DateTime.MinValue if never ocurred.
		/// </summary>
		/// <returns>DateTime of the last successful sync</returns>
		
		public DateTime GetLastSuccessfulSyncTime()
		{
			// A cached time other than MinValue is returned without reading the file. The file's
			// value is not cached, so while the field is MinValue every call reads the file again.
			if (lastSuccessfulSync != DateTime.MinValue)
			{
				return lastSuccessfulSync;
			} 
			
			string jsonString = string.Empty;
			using (var isoStoreFile = IsolatedStorageFile.GetUserStoreForApplication())
			{

				// A missing file leaves the string empty, and the method returns MinValue.
				if (isoStoreFile.FileExists(LastSuccessfulSyncFile))
				{
					using (var isoFileStream = isoStoreFile.OpenFile(LastSuccessfulSyncFile, System.IO.FileMode.Open))
					{
						using (var reader = new StreamReader(isoFileStream))
						{
							jsonString = reader.ReadToEnd();
						}
					}
				}
			}
				
			if (!string.IsNullOrEmpty(jsonString))
			{
				var serializer = new DataContractJsonSerializer(typeof(DateTime));				
				try
				{
					// The file holds a DateTime written by DataContractJsonSerializer in
					// SaveLastSuccessfulSync. Content that fails to deserialize is ignored, and
					// MinValue is returned.
					return (DateTime)serializer.ReadObject(new System.IO.MemoryStream(Encoding.UTF8.GetBytes(jsonString)));
				}
				catch (Exception)
				{
					
				}
			}
			return DateTime.MinValue;
		}
		#endregion Methods
		#region Logging		
		
		/// <summary>
		/// Calls to this method, argument expressions included, are left out unless the
		/// SCBE_LOGGING symbol is defined where the call is made. The body is empty either way.
		/// </summary>
		[Conditional("SCBE_LOGGING")]
		internal static void LogScbeEvent(string message, params object[] args)
		{
		}
		#endregion Logging 
		#region INotifyPropertyChanged
		
		/// <summary>
		/// The handler is copied to a local so it can't become null between the check and the call.
		/// A null or empty name raises nothing, and handlers run on the calling thread.
		/// </summary>
		protected void OnPropertyChanged(string propertyName)
		{
			var propertyChanged = this.PropertyChanged;
			if (propertyChanged != null && !string.IsNullOrEmpty(propertyName))
			{
				propertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion INotifyPropertyChanged
		#region Custom code
		/// <summary>
		/// The field is set before the file is touched, so the in-memory value holds for this
		/// session even when writing fails. Every file error is swallowed.
		/// </summary>
		private void SaveLastSuccessfulSync(DateTime time)
		{
			
			lastSuccessfulSync = time;
			try
			{
				using (var isoStoreFile = IsolatedStorageFile.GetUserStoreForApplication())
				{
					// Any previous file is deleted before the new one is created and written as
					// JSON.
					if (isoStoreFile.FileExists(LastSuccessfulSyncFile))
					{
						isoStoreFile.DeleteFile(LastSuccessfulSyncFile);
					}
					using (var isoFileStream = isoStoreFile.CreateFile(LastSuccessfulSyncFile))
					{
						var serializer = new DataContractJsonSerializer(typeof(DateTime));
						serializer.WriteObject(isoFileStream, time);
					}
				}

			}
			catch (Exception)
			{
			}
		}

        /// <summary>
        /// Starts a non-forced sync only when a network is available, automatic favourite sync is
        /// on and the account has a valid token; otherwise it does nothing.
        /// </summary>
        private void HandleSignInAndSync()
        {
            if (NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.None)
            {
                return;
            }
            if (SettingsService.Current.ApplicationSettings.AutoSyncFavoritesEnabled && AccountManager.AccountService.IsSignedInWithValidToken)
            {
                try
                {
                    // The task is not awaited, so a cancellation it reports later never reaches
                    // this catch. Only a TaskCanceledException thrown while starting the call is
                    // caught.
                    SyncWhenReady(false);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        /// <summary>
        /// Shows the sign in page in case an account is signed in but its
        /// token is not valid, otherwise navigates back.
        /// </summary>
        /// <remarks>Needs to run on UI thread.</remarks>
        public void CheckIfSyncPossibleAndGoBack()
        {
            PhoneApplicationFrame rootFrame = Application.Current.GetRootFrame();
            if (IsSignedinButSyncImpossible)
            {
                // For a signed-in account whose token is invalid, the sign-in page is requested
                // and the newest back-stack entry removed. Otherwise the frame goes back if it
                // can, and does nothing if not.
                AccountManager.ShowSignIn(true, rootFrame);
                rootFrame.RemoveBackEntry();
            }
            else if (rootFrame.CanGoBack)
            {
                rootFrame.GoBack();
            }
        }

        /// <summary>
        /// Shows the sign in page in case an account is signed in but its
        /// token is not valid.
        /// </summary>
        /// <remarks>Needs to run on UI thread.</remarks>
        public void CheckIfSyncPossible()
        {
            if (IsSignedinButSyncImpossible)
            {
                AccountManager.ShowSignIn(true, Application.Current.GetRootFrame());
            }
        }

        /// <summary>
        /// True only when automatic favourite sync is on, an account is signed in and its token is
        /// not valid. With no account it is false, so no sign-in page is shown.
        /// </summary>
        private bool IsSignedinButSyncImpossible
        {
            get
            {
                return SettingsService.Current.ApplicationSettings.AutoSyncFavoritesEnabled
                    && AccountManager.AccountService.SignedInAccount != null
                    && !AccountManager.AccountService.IsSignedInWithValidToken;
            }
        }

        /// <summary>
        /// A null account means sign-out; any other value is handled as a sign-in with that
        /// account.
        /// </summary>
        private void OnAccountChanged(object sender, IAccount account)
        {
            if (account != null)
            {
                HandleSignIn(account);
            }
            else
            {
                HandleSignOut();
            }
        }

        /// <summary>
        /// Work is posted to the UI thread, where a task is registered with the silent sign-in
        /// executor and its execution is requested. The task points the client at the account's
        /// token and user id and starts a forced rebuild.
        /// </summary>
        private void HandleSignIn(IAccount account)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                _silentSignInExecutor.RegisterTask(new Task(() =>
                {
                    try
                    {
	                    UpdateScbeClient(account.Token, account.UserId, valuesUpdateCallback);
	                    // refreshAccessTokenIfNeeded is false, so the rebuild doesn't call
	                    // HandleSignInAndSync. The call is not awaited, so the task may end before
	                    // the rebuild does, and an exception from the async rebuild lands in its
	                    // task, not in the catch below.
	                    SynchronizeCollectionsDictAsync(true, false);
                    }
                    catch (Exception exc)
                    {
	                    SDKEnvironment.Current.Diagnostics.WriteLine(DiagnosticsCategory.Scbe, exc.ToString());
                    }
                    finally
                    {
                        // The property change is posted to the UI thread whether the client update
                        // succeeded or not.
                        Deployment.Current.Dispatcher.BeginInvoke(() => OnPropertyChanged("CurrentScbeService"));
                    }
                }));
                _silentSignInExecutor.RequestExecution();
            });
        }

        private void HandleSignOut()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Nothing happens when no client exists. The blocking Wait on rebuildListsLock
                // holds up the UI thread until a running rebuild releases the lock.
                if (ScbeClient != null)
                {
                    // Not while a rebuild from the signed-in user's data is running: it would fill the lists again.
                    rebuildListsLock.Wait();
                    ClearFavoriteList();
                    ClearCollectionList();
                    // The client's UserId is cleared after the lists are emptied, and the pending
                    // handles are cancelled only after the lock is released.
                    ScbeClient.UserId = null;
                    rebuildListsLock.Release();
                    CancelRequests();
                }
            });
        }
                	
		/// <summary>
		/// Cancels all the pending requests - retrieving favorites, collections and syncing.
		/// </summary>
        		
		public void CancelRequests()
		{
			// Only handles still pending are cancelled, since SetCanceled on a completed source
			// throws. Anyone awaiting them gets a TaskCanceledException.
			if (retrieveFavoritesHandle != null && !retrieveFavoritesHandle.Task.IsCompleted)
			{
				retrieveFavoritesHandle.SetCanceled();
			}
			if (retrieveCollectionsHandle != null && !retrieveCollectionsHandle.Task.IsCompleted)
			{
				retrieveCollectionsHandle.SetCanceled();
			}
			CancelSync();
		}		
		
		/// <summary>
		/// Helper method. Should be used to cancel ongoing sync.
		/// </summary>
		public void CancelSync()
		{
			// isSync is cleared first, then each pending sync handle and the executor's owned task
			// are cancelled. A refresh still running afterwards calls TrySetResult on its
			// cancelled handle, which has no effect, so only those awaiting the handle see the
			// cancellation.
			isSync = false;
			if (syncCollectionsHandle != null && syncCollectionsHandle.Task.IsCompleted == false)
			{
				syncCollectionsHandle.SetCanceled();
			}
			if (syncHandle != null && syncHandle.Task.IsCompleted == false)
			{
				syncHandle.SetCanceled();
			}
			if (syncFavoritesHandle != null && syncFavoritesHandle.Task.IsCompleted == false)
			{
				syncFavoritesHandle.SetCanceled();
			}
			_silentSignInExecutor.CancelOwnedTask();
		}




        /// <summary>
        /// Links each search result to the collection in the store after a refresh, then ends with
        /// one forced sync. The collection's member list is read once, before the loop.
        /// </summary>
        private async Task<ScbeResultArgs> AddToCollectionAsync(Collection collection, IEnumerable<SearchResult> searchResults)
        {
            if (this.ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, null, ScbeError.LocalError);
            }
            if (collection == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, null, ScbeError.InvalidParameter);
            }
            var ret = await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
            if (!this.IsCollectionRegistered(collection))
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly());
            }
            List<FavoritePlace> favList = this.ScbeClient.RetrieveCollectionMembers<FavoritePlace>(this.FetchSCBECollection(collection));
            var searchResultArray = searchResults.ToArray<SearchResult>();
            for (int i = 0; i < searchResultArray.Length; ++i)
            {
                var result = searchResultArray[i];
                FavoritePlace fav = null;
                string searchResultKey = this.GetSearchResultKey(result);
                // This flag is computed from the collection's member list alone, so it is the same
                // for every result in the loop.
                bool isInNonUnsortedCollection = this.IsInNonUnsortedCollection(favList);
                // Only an exact List of SearchResult skips the favourite step. For arrays and
                // other sequences, DoAddFavoriteAsync is started without awaiting, so whether it
                // has stored the favourite by the next check depends on how far it ran
                // synchronously.
                if (!searchResults.GetType().Equals(typeof(List<SearchResult>)))
                {
                    this.DoAddFavoriteAsync(result);
                }
                if (this.IsInFavoritesDict(result))
                {
                    fav = this.FetchSCBEFavorite(this.favoritesDict[searchResultKey]);
                }
                if (fav == null)
                {
                    // A result without a store record ends the loop with TypeOfItemIsNotSupported,
                    // and results handled earlier keep their links.
                    return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly(), ScbeError.TypeOfItemIsNotSupported);
                }
                // In this case the favourite enters the unsorted dictionary and its record is
                // linked to Unsorted. A clone, stored under the key "<key without client id>.<new
                // GUID>", is what gets linked to the target collection, so the two collections
                // hold separate records.
                if (isInNonUnsortedCollection && !this.unsortedFavoritesDict.ContainsKey(searchResultKey))
                {
                    this.unsortedFavoritesDict.Add(searchResultKey, this.favoritesDict[searchResultKey]);
                    this.ScbeClient.InsertObject1N(fav, this.FetchSCBECollection(UnsortedCollection));
                    FavoritePlace unsortedFav = fav;
                    fav = null;
                    fav = (FavoritePlace)unsortedFav.Clone();
                    this.ScbeClient.InsertUpdate<FavoritePlace>(fav, string.Concat(new object[]
                    {
                        this.RemoveClientIdFromSearchResultKey(searchResultKey),
                        ".",
                        Guid.NewGuid().ToString()
                    }), null);
                }
                this.ScbeClient.InsertObject1N(fav, this.FetchSCBECollection(collection));
            }
            // Status is true only when the forced sync returns 1.
            int tmpResult = await this.SyncWhenReady(true).ConfigureAwait(false);
            return new ScbeResultArgs(CommunicationRequestType.CollectionMembersAdded, tmpResult == 1);
        }

        /// <summary>
        /// After a refresh, stores a result as a new favourite, or only updates its unsorted state
        /// if its key is already known.
        /// </summary>
        private async Task<ScbeResultArgs> DoAddFavoriteAsync(SearchResult searchResult, bool handleUnsorted = true)
        {
            await this.SynchronizeCollectionsDictAsync().ConfigureAwait(false);
            // A null or empty key ends the call with InvalidParameter before the store is touched.
            if (string.IsNullOrEmpty(this.GetSearchResultKey(searchResult)))
            {
                return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null, ScbeError.InvalidParameter);
            }
            if (!this.favoritesDict.ContainsKey(this.GetSearchResultKey(searchResult)))
            {
                var favPlace = this.ScbeClient.InsertUpdate<FavoritePlace>(ScbeConvert.Convert(searchResult), this.GetSearchResultKey(searchResult), null);
                // A null record leaves the dictionaries unchanged and reports
                // TypeOfItemIsNotSupported.
                if (favPlace == null)
                {
					return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, null, ScbeError.TypeOfItemIsNotSupported);
                }
                // The two dictionaries stay paired: favoritesDict maps the key to the result, and
                // favoritesKeysDict maps the new localId back to the same key.
                this.favoritesDict.Add(this.GetSearchResultKey(searchResult), searchResult);
                this.favoritesKeysDict.Add(favPlace.localId, this.GetSearchResultKey(searchResult));
                // The caller's result is the favourite now: the place page knows it again by its
                // FavoriteId, as its title may differ from the name the favourite is stored under.
                searchResult.FavoriteId = favPlace.localId;
                if (handleUnsorted)
                {
                    // Without a timestamp bump, the new favourite enters the unsorted dictionary
                    // when its Collections are null or empty.
                    this.HandleUnsortedState(searchResult, false);
                }
                int tmpResult = await this.SyncWhenReady(false).ConfigureAwait(false);
                // FavoritesRemoved listeners get the new favourite with request type
                // FavoriteAdded. Status is true only when the non-forced sync returned 1.
                var favoritesRemoved = this.FavoritesRemoved;
                if (favoritesRemoved != null)
                {
                    favoritesRemoved(this, new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true, new[] { this.favoritesDict[this.GetSearchResultKey(searchResult)] }.ToList()));
                }
                return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, tmpResult == 1);
            }
            // For a favourite already stored, the unsorted state is updated with a timestamp bump
            // and Status is false. AddToCollectionAsync and AddToCollectionsAsync check
            // favoritesDict themselves for this case.
            if (handleUnsorted)
            {
                this.HandleUnsortedState(searchResult, true);
            }
            return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false);
        }

        private async Task<ScbeResultArgs> DoAddFavoriteToCollectionAsync(Collection collection, SearchResult searchResult)
        {
            // For Unsorted the default value of ScbeResultArgs is returned; the public
            // AddToCollectionAsync handles Unsorted before calling here.
            if (collection.Equals(UnsortedCollection))
            {
                return default(ScbeResultArgs);
            }
            string tmpKey = GetSearchResultKey(searchResult);
            await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
            // Only a stored favourite is linked; otherwise Status is false.
            if (favoritesDict.ContainsKey(tmpKey))
            {
                var fav = FetchSCBEFavorite(favoritesDict[tmpKey]);
                List<FavoritePlace> favlist = ScbeClient.RetrieveCollectionMembers<FavoritePlace>(FetchSCBECollection(collection));
				// Same clone scheme as the private AddToCollectionAsync: the original record goes
				// to Unsorted, and a clone under a new GUID-suffixed key goes to the target.
				if (IsInNonUnsortedCollection(favlist) && !unsortedFavoritesDict.ContainsKey(tmpKey))
				{
					unsortedFavoritesDict.Add(tmpKey, favoritesDict[tmpKey]);
					ScbeClient.InsertObject1N(fav, FetchSCBECollection(UnsortedCollection));
					FavoritePlace unsortedFav = fav;
					fav = null;
					fav = (FavoritePlace)unsortedFav.Clone();
					ScbeClient.InsertUpdate(fav, RemoveClientIdFromSearchResultKey(tmpKey) + "." + Guid.NewGuid().ToString());
				}
                ScbeClient.InsertObject1N(fav, FetchSCBECollection(collection));
                // Status is true only when the sync returns 1.
                var tmpResult = await SyncWhenReady().ConfigureAwait(false);
                return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, tmpResult == 1);
            }
            return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false);
        }

        private async Task<ScbeResultArgs> DoRemoveCollectionAsync(Collection collection)
        {
            await SynchronizeCollectionsDictAsync().ConfigureAwait(false);
            // Equality, not the key, decides. A collection not held as a value gives Status false
            // with no store change.
            if (!collectionsDict.ContainsValue(collection))
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false);
            }
            // The entries are copied because the loop removes from the dictionary. Every entry
            // equal to the collection is deleted, not just the first, and TryDelete's result is
            // not checked.
            var collectionEntries = collectionsDict.ToArray();
            for (var i = 0; i < collectionEntries.Length; ++i)
            {
                var element = collectionEntries[i];
                if (element.Value.Equals(collection))
                {
                    ScbeClient.TryDelete(element.Key);
                    collectionsDict.Remove(element.Key);
                }
            }
            // After the deletions both collection events are raised, and Status is true.
            EventHandler<ScbeResultArgs> collectionsRemoved;
            collectionsRemoved = this.CollectionsRemoved;
            if (collectionsRemoved != null)
            {
                collectionsRemoved(this, new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, true));
            }
            ScbeResultHandler collectionsUpdated;
            collectionsUpdated = CollectionsUpdated;
            if (collectionsUpdated != null)
            {
                collectionsUpdated(this, new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, true));
            }
            return new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, true);
        }

        private async Task<ScbeResultArgs> DoRemoveFromCollectionAsync(Collection collection, SearchResult searchResult, bool forceSync = true)
        {
            var tmpFav = FetchSCBEFavorite(searchResult);
            await this.SynchronizeCollectionsDictAsync().ConfigureAwait(false);
            // A missing store record, or a null collection (which is never registered), yields
            // InvalidParameter with the current collections.
            if (tmpFav == null || collection == null && !this.IsCollectionRegistered(collection))
            {
                return new ScbeResultArgs(CommunicationRequestType.CollectionMembersRemoved, false, this.collectionsDict.Values.ToList<Collection>().AsReadOnly(), ScbeError.InvalidParameter);
            }
            var fav = FetchSCBEFavorite(searchResult);
            var coll = FetchSCBECollection(collection);
            // Unsorted is recognised by Id. Removing from it deletes the favourite's store record
            // when one exists; if the store still lists collections for it afterwards, Status
            // false is returned without touching the unsorted dictionary.
            if (collection.Id == UnsortedCollection.Id)
            {
                if (this.ScbeClient.Retrieve(tmpFav.localId) != null)
                {
                    this.ScbeClient.TryDelete(tmpFav.localId);
                }
                if (this.ScbeClient.RetrieveCollections(tmpFav).Count > 0)
                {
                    return new ScbeResultArgs(CommunicationRequestType.CollectionMembersRemoved, false);
                }
                // Otherwise the favourite leaves the unsorted dictionary, and the Unsorted
                // modified date is bumped.
                if (this.unsortedFavoritesDict.ContainsKey(this.GetFavoritePlaceKey(tmpFav)))
                {
                    this.unsortedFavoritesDict.Remove(this.GetFavoritePlaceKey(tmpFav));
                }
                this.UpdateUnsortedCollectionLastModifiedDate();
            }
            else
            {
                // For any other collection only the link is removed. A favourite left in no
                // collection is put into the unsorted dictionary with a timestamp bump.
                this.ScbeClient.TryUnlinkCollectionMember(coll, fav);
                if (this.ScbeClient.RetrieveCollections(tmpFav).Count == 0)
                {
                    this.HandleUnsortedState(searchResult, true);
                }
            }
            // Without forceSync no sync runs, and Status reports the local removal alone.
            int tmpResult = 0;
            if (forceSync)
            {
                tmpResult = await this.SyncWhenReady(false).ConfigureAwait(false);
            }
            // FavoritesRemoved is raised whatever the sync returned.
            var favoritesRemoved = this.FavoritesRemoved;
            if (favoritesRemoved != null)
            {
                favoritesRemoved(this, new ScbeResultArgs(CommunicationRequestType.CollectionMembersRemoved, true));
            }
            return new ScbeResultArgs(CommunicationRequestType.CollectionMembersRemoved, !forceSync || tmpResult == 1);
        }

        /// <summary>
        /// All three favourite dictionaries are emptied, then both favourite events are raised with
        /// Status false, no value and UnknownError.
        /// </summary>
        private void ClearFavoriteList()
        {
            favoritesDict.Clear();
            favoritesKeysDict.Clear();
            unsortedFavoritesDict.Clear();
            if (FavoritesRemoved != null)
            {
                FavoritesRemoved.Invoke(this, new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, false, null, ScbeError.UnknownError));
            }
            if (FavoritesUpdated != null)
            {
                FavoritesUpdated.Invoke(this, new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, false, null, ScbeError.UnknownError));
            }
        }

        /// <summary>
        /// Only collectionsDict is emptied; both collection events then carry Status false and
        /// UnknownError.
        /// </summary>
        private void ClearCollectionList()
        {
            collectionsDict.Clear();
            if (CollectionsRemoved != null)
            {
                CollectionsRemoved.Invoke(this, new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, false, null, ScbeError.UnknownError));
            }
            if (CollectionsUpdated != null)
            {
                CollectionsUpdated.Invoke(this, new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, null, ScbeError.UnknownError));
            }
        }


        private async Task<ScbeResultArgs> UpdateFavoritesDictAsync()
        {
            // One rebuild of the lists at a time: the sync's worker threads and the pages' refreshes
            // call it side by side.
            await rebuildListsLock.WaitAsync().ConfigureAwait(false);
            try
            {
            // A handle left pending is cancelled and dropped, so anyone awaiting it is released
            // before a new one is made.
            if (retrieveFavoritesHandle != null && !retrieveFavoritesHandle.Task.IsCompleted)
            {
                retrieveFavoritesHandle.TrySetCanceled();
                retrieveFavoritesHandle = null;
            }
            // No client gives DataStoreInconsistency, and non-unique favourite keys in the store
            // give InvalidParameter; in both cases the dictionaries keep their old content.
            if (ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, false, null, ScbeError.DataStoreInconsistency);
            }
            if (!ScbeClient.IsFavoritePlaceKeyUnique())
            {
                return new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, false, null, ScbeError.InvalidParameter);
            }
            
            retrieveFavoritesHandle = new TaskCompletionSource<ScbeResultArgs>();
            try
            {				
                var list = ScbeClient.RetrieveAll<FavoritePlace>(false);
                SearchResult searchResult;
                string tmpKey;
                // The three dictionaries are emptied before the loop refills them. Methods reading
                // them without rebuildListsLock can see them empty or partly filled in the
                // meantime.
                favoritesDict.Clear();
                favoritesKeysDict.Clear();
                unsortedFavoritesDict.Clear();

                foreach (var fav in list)
                {
                    searchResult = ScbeConvert.Convert(fav);
                    tmpKey = GetSearchResultKey(searchResult);
                    // Records whose converted result has no key are skipped entirely.
                    if (string.IsNullOrEmpty(tmpKey))
                    {
                        continue;
                    }
                    // The record is handled only when IndexOf finds it in the list, which is a
                    // linear scan for each record.
                    int index = list.IndexOf(fav);
					if(index >= 0)
					{
						// The first record for a key wins. For example, records with localIds 5
						// and 9 that share key k leave favoritesDict[k] holding the first
						// converted result. favoritesKeysDict maps both 5 and 9 to k, and
						// SendNotificationsState runs for both.
						if (!favoritesDict.ContainsKey(tmpKey))
						{
							try
							{
								favoritesDict.Add(tmpKey, searchResult);
							}
							catch (ArgumentException)
							{
							}							
							// A favourite counts as unsorted here when it belongs to no collection.
							if (ScbeClient.RetrieveCollections(fav).Count == 0)
							{
								try
								{
									unsortedFavoritesDict.Add(tmpKey, searchResult);
								}
								catch (ArgumentException)
								{
								}
							}
						}
						SendNotificationsState(searchResult);
						if (!favoritesKeysDict.ContainsKey(fav.localId))
						{
							favoritesKeysDict.Add(fav.localId, tmpKey);
						}
					}
                    
                }
                // Both favourite events carry the full list of favourites, and FavoritesFetched is
                // set only on this success path.
                EventHandler<ScbeResultArgs> favoritesRemoved = FavoritesRemoved;
                if (favoritesRemoved != null)
                {
                    favoritesRemoved(this, new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, favoritesDict.Values.ToList()));
                }
                ScbeResultHandler favoritesUpdated = FavoritesUpdated;
                if (favoritesUpdated != null)
                {
                    favoritesUpdated(this, new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, favoritesDict.Values.ToList()));
                }
                FavoritesFetched = true;
                ScbeResultArgs result = new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, favoritesDict.Values.ToList(), ScbeError.OK);
                retrieveFavoritesHandle.TrySetResult(result);
                return result;
            }
            catch (Exception)
            {
                // Any failure empties the favourites and resets all local data, collections and
                // last sync time included. It reports Status true with an empty list and
                // UnknownError, and the reset runs while rebuildListsLock is still held.
                ClearFavoriteList();
                await ResetLocalDataAsync(CancellationToken.None).ConfigureAwait(false);
                ScbeResultArgs result = new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, new List<SearchResult>(), ScbeError.UnknownError);
                retrieveFavoritesHandle.TrySetResult(result);
                return result;
            }
            }
            finally
            {
                rebuildListsLock.Release();
            }
        }

        /// <summary>
        /// Keeps a result's unsorted membership in line with its own Collections property, not the
        /// store. With a collection it leaves the unsorted dictionary; with null or none it is
        /// added if missing, and only such an add with updateTimestamp true bumps the modified
        /// date. For example, a result with no collections that is already in the dictionary
        /// changes nothing, and so does a result with one collection that is not in it.
        /// </summary>
        private void HandleUnsortedState(SearchResult sr, bool updateTimestamp = false)
        {
            string key = GetSearchResultKey(sr);
            if (unsortedFavoritesDict.ContainsKey(key) && sr.Collections != null && sr.Collections.Any<Collection>())
            {
                unsortedFavoritesDict.Remove(key);
            }
            if (!unsortedFavoritesDict.ContainsKey(key))
            {
                if (sr.Collections == null || sr.Collections.Count == 0)
                {
                    unsortedFavoritesDict.Add(key, sr);
                    if (updateTimestamp)
                    {
                        UpdateUnsortedCollectionLastModifiedDate();
                    }
                }
            }
        }

        private async Task<ScbeResultArgs> SynchronizeCollectionsDictAsync(bool forceUpdate = false, bool refreshAccessTokenIfNeeded = true)
        {
            // When the silent sign-in executor's task yields false and token refresh is allowed, a
            // sign-in-and-sync attempt starts first; it is not waited for.
            if (!await _silentSignInExecutor.ExecutionTask.ConfigureAwait(false) && refreshAccessTokenIfNeeded)
            {
                HandleSignInAndSync();
            }
            // A refresh already in flight is shared: later callers await the same handle and get
            // its result, or a TaskCanceledException if CancelSync cancelled it.
            if (syncCollectionsHandle != null && syncCollectionsHandle.Task.IsCompleted == false)
            {
                return await syncCollectionsHandle.Task.ConfigureAwait(false);
            }
            else
            {
                syncCollectionsHandle = new TaskCompletionSource<ScbeResultArgs>();
            }
            try
            {
                // With no client this throws, and the catch below clears everything and resets the
                // local data.
                var collectionList = ScbeClient.RetrieveAll<EvvoLor.DataModel.Collection>(false);
                List<ScbeResultArgs> results = new List<ScbeResultArgs>();
                // When the store has no collections, favourite memberships are unlinked, the call
                // repeating once per favourite, and the collection list is read again.
                if (!collectionList.Any<EvvoLor.DataModel.Collection>())
                {
                    var favList = ScbeClient.RetrieveAll<FavoritePlace>(false);
                    foreach (FavoritePlace fav in favList)
                    {
                        ScbeClient.TryUnlinkAllFavoritePlacesMemberships();
                    }

                    collectionList = ScbeClient.RetrieveAll<EvvoLor.DataModel.Collection>(false);
                }
                var timeStampRet = ScbeClient.RetrieveLatestTimeStamp<EvvoLor.DataModel.Collection>();
                // The sync runs first on every call, as the left operand. A rebuild follows when
                // it returns 1, when forceUpdate is set, or when the latest collection timestamp
                // differs from the cached one in file-time ticks. For example, a sync result of 0
                // with equal timestamps skips the rebuild and yields SynchronizationPending with
                // the current collections.
                if (await SyncWhenReady().ConfigureAwait(false) == 1 || forceUpdate || timeStampRet.ToFileTime() != collectionListTimeStamp.ToFileTime())
                {
                    collectionListTimeStamp = timeStampRet;
                    if (forceUpdate)
                    {
                        // In both branches favourites are rebuilt before collections, because
                        // collection members are filled from favoritesDict. Only the collections
                        // result is returned and given to the handle.
                        results.Add((await UpdateFavoritesDictAsync().ConfigureAwait(false)));
                        var collectionsResult = await UpdateCollectionsDictAsync().ConfigureAwait(false);
                        syncCollectionsHandle.TrySetResult(collectionsResult);
                        return collectionsResult;
                    }
                    else
                    {
                        results.Add((await UpdateFavoritesDictAsync().ConfigureAwait(false)));
                        results.Add((await UpdateCollectionsDictAsync().ConfigureAwait(false)));
                        syncCollectionsHandle.TrySetResult(results.Last<ScbeResultArgs>());
                        return results.Last<ScbeResultArgs>();
                    }
                }
                var result = new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, collectionsDict.Values.ToList(), ScbeError.SynchronizationPending);
                syncCollectionsHandle.TrySetResult(result);
                return result;
            }
            catch (Exception)
            {
                // Any exception clears both lists, resets local data and returns Status false with
                // an empty array.
                ClearFavoriteList();
                ClearCollectionList();
                await ResetLocalDataAsync(CancellationToken.None).ConfigureAwait(false);
                var result = new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, new Collection[0], ScbeError.UnknownError);
                syncCollectionsHandle.TrySetResult(result);
                return result;
            }
        }

        private async Task<ScbeResultArgs> UpdateCollectionsDictAsync()
        {
            // One rebuild of the lists at a time, as in UpdateFavoritesDictAsync.
            await rebuildListsLock.WaitAsync().ConfigureAwait(false);
            try
            {
            // A pending handle is cancelled with SetCanceled. No client gives InvalidParameter
            // under request type FavoritesUpdated.
            if (retrieveCollectionsHandle != null && !retrieveCollectionsHandle.Task.IsCompleted)
            {
                retrieveCollectionsHandle.SetCanceled();
            }
            if (ScbeClient == null)
            {
                return new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, false, null, ScbeError.InvalidParameter);
            }
            retrieveCollectionsHandle = new TaskCompletionSource<ScbeResultArgs>();
            Collection currentCol;
            try
            {
                var collectionList = ScbeClient.RetrieveAll<EvvoLor.DataModel.Collection>(false);
                // temp starts as a copy of the current entries. Each dictionary collection whose
                // name matches a store collection, by case-sensitive string.Equals, is removed
                // from it using the store's localId, and what remains is reported as removed at
                // the end. For example, entries 3 Food and 7 Bars, with only Food (localId 3) in
                // the store, leave Bars in temp.
                var temp = new Dictionary<int, Collection>(collectionsDict);
                foreach (Collection col in collectionsDict.Values)
                {
                    if (ScbeClient.RetrieveAll<EvvoLor.DataModel.Collection>(false).ToList<EvvoLor.DataModel.Collection>().FirstOrDefault(item => item.name.Equals(col.Name)) != null)
                    {
                        temp.Remove(ScbeClient.RetrieveAll<EvvoLor.DataModel.Collection>(false).ToList<EvvoLor.DataModel.Collection>().FirstOrDefault(item => item.name.Equals(col.Name)).localId);
                    }
                }
                foreach (EvvoLor.DataModel.Collection col in collectionList)
                {
                    // Store collections without a name are skipped and get no dictionary entry.
                    if (string.IsNullOrEmpty(col.name))
                    {
                        continue;
                    }

					// Members with an empty name are unlinked from this collection before the
					// member list is read again, so they don't appear in it.
					var memberArray = ScbeClient.RetrieveCollectionMembers<FavoritePlace>(col).ToArray();
                    for (int i = 0; i < memberArray.Length; ++i)
                    {
                        var fav = memberArray[i];
                        if (fav == null)
                        {
                            continue;
                        }
                        if (string.IsNullOrEmpty(fav.name))
                        {
                            ScbeClient.TryUnlinkCollectionMember(col, fav);
                        }
                    }
                    var favList = ScbeClient.RetrieveCollectionMembers<FavoritePlace>(col);
                    // A fresh Collection with an empty favourite list is the default; an existing
                    // entry for this localId replaces it below.
                    var tmpCol = new Collection(col.name, new List<SearchResult>(), col.localId);
                    currentCol = new Collection(tmpCol.Name, tmpCol.Favorites, tmpCol.Id);

					// An existing Collection object is reused, and the new entry is added under
					// the same localId, so references held by the UI stay valid. Its favourite
					// list is cleared and filled again.
					if (collectionsDict.ContainsKey(col.localId))
					{
						collectionsDict.TryGetValue(col.localId, out currentCol);
						if (currentCol.Favorites != null)
						{
							currentCol.Favorites.Clear();
						}
						collectionsDict.Remove(col.localId);
					}
					
					if (favList != null)
					{
						string key;
						foreach (FavoritePlace fav in favList)
						{
							key = GetFavoritePlaceKey(fav);
							// Only members whose key is in favoritesDict are added, which is why
							// the favourites are rebuilt first. Failures while adding a member are
							// ignored.
							if (IsInFavoritesDict(fav) && favoritesDict.ContainsKey(key))
							{
								try
								{
									currentCol.Favorites.Add(favoritesDict[key]);
								}
								catch (Exception)
								{
									
								}
							}
						}
					}
										
					// Add can collide only when the key was added again since the Remove above, as
					// when two store collections share a localId; such a collision is ignored.
					try
					{
						collectionsDict.Add(col.localId, currentCol);
					}
					catch (Exception)
					{				
						// element already added
					}
				}
                
				// FavoritesRemoved here carries the collections as its value and FavoritesUpdated
				// the favourites; both collection events follow.
				EventHandler<ScbeResultArgs> favoritesRemoved = FavoritesRemoved;
                if (favoritesRemoved != null)
                {
                    favoritesRemoved(this, new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, collectionsDict.Values.ToList()));
                }
                ScbeResultHandler favoritesUpdated = FavoritesUpdated;
                if (favoritesUpdated != null)
                {
                    favoritesUpdated(this, new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, favoritesDict.Values.ToList()));
                }
                EventHandler<ScbeResultArgs> collectionsRemoved = CollectionsRemoved;
                if (collectionsRemoved != null)
                {
                    collectionsRemoved(this, new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, true));
                }
                ScbeResultHandler collectionsUpdated = CollectionsUpdated;
                if (collectionsUpdated != null)
                {
                    collectionsUpdated(this, new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, true));
                }
                // Each collection left in temp gets its own CollectionsRemoved and
                // CollectionsUpdated events carrying just that collection.
                foreach (KeyValuePair<int, Collection> pair in temp)
                {
                    collectionsRemoved = CollectionsRemoved;
                    if (collectionsRemoved != null)
                    {
                        collectionsRemoved(this, new ScbeResultArgs(CommunicationRequestType.CollectionsRemoved, true, new[] { pair.Value }.ToList()));
                    }
                    collectionsUpdated = CollectionsUpdated;
                    if (collectionsUpdated != null)
                    {
                        collectionsUpdated(this, new ScbeResultArgs(CommunicationRequestType.CollectionMembersRemoved, true, new[] { pair.Value }.ToList()));
                    }
                }
                // CollectionsFetched is set only on success, and the result uses request type
                // FavoritesUpdated.
                CollectionsFetched = true;
                ScbeResultArgs result = new ScbeResultArgs(CommunicationRequestType.FavoritesUpdated, true, collectionsDict.Values.ToList());
                retrieveCollectionsHandle.TrySetResult(result);
                return result;
            }
            catch (Exception)
            {
                // Any failure empties collectionsDict and resets all local data, favourites
                // included, then reports Status false with an empty list.
                ClearCollectionList();
                await ResetLocalDataAsync(CancellationToken.None).ConfigureAwait(false);
                ScbeResultArgs result = new ScbeResultArgs(CommunicationRequestType.CollectionsUpdated, false, new List<Collection>(), ScbeError.UnknownError);
                retrieveCollectionsHandle.TrySetResult(result);
                return result;
            }
            }
            finally
            {
                rebuildListsLock.Release();
            }
        }
		#endregion 
	}
}
