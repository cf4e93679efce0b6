using HERE.Account;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using EvvoLor;
using EvvoLor.Async;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace CydeNo.Services
{
	public partial class ScbeService : IApplicationService, INotifyPropertyChanged, IScbeManager, HERE.Account.IScbeService
	{
		// A repeat of RemoveAllUserDataAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
		public async Task<bool> RemoveAllUserDataAsync()
		{
			if (ScbeClient == null)
			{
				return false;
			}
			// Both removals start before either is awaited, so they run together; a single false
			// makes the whole result false, but the other removal is not rolled back.
			bool[] results = await Task.WhenAll<bool>(new Task<bool>[] { RemoveAllUserFavoritesAsync(), RemoveAllUserCollectionsAsync() });
			return results.All(x => x);
		}
#endif

		/// <summary>
		/// async void, so exceptions other than cancellation are not caught here and are not seen
		/// by any caller.
		/// </summary>
		private async void OnAccountSignedIn(IAccount account)
		{
			if (ScbeClient == null)
			{
				return;
			}
			try
			{
				ScbeClient.UserId = account.UserId;
				if (SettingsService.Current.ApplicationSettings.AutoSyncFavoritesEnabled)
				{
					await SyncWhenReady(true);
					IsInitialSignInSyncing = false;
				}
				else
				{
					// Clearing the fetched flags before refreshing the dictionaries makes them
					// load again for the new user.
					FavoritesFetched = false;
					CollectionsFetched = false;
					await UpdateCollectionsDictAsync();
					await UpdateFavoritesDictAsync();
				}
			}
			catch (TaskCanceledException)
			{
			}
		}

		/// <summary>
		/// Items are added one at a time in order; a failed item does not stop the rest, and
		/// resultsList keeps only the ones that succeeded.
		/// </summary>
		public async Task<ScbeResultArgs> AddFavoritesToCollectionAsync(Collection collection, IEnumerable<SearchResult> searchResults)
		{
			ScbeResultArgs scbeResult;
			List<KeyValuePair<Collection, SearchResult>> resultsList = new List<KeyValuePair<Collection, SearchResult>>();
			bool anyError = false;
			foreach (SearchResult sr in searchResults)
			{
				ScbeResultArgs addResult = await DoAddFavoriteToCollectionAsync(collection, sr);
				if (addResult == null || addResult.Failed)
				{
					anyError = true;
				}
				else
				{
					resultsList.Add((KeyValuePair<Collection, SearchResult>)addResult.Data);
					sr.Collections = GetAllCollectionsForFavorite(sr);
					HandleUnsortedState(sr, false);
				}
			}
			if (!anyError)
			{
				HandleSignInAndSync();
				await UpdateCollectionLastModifiedTimeAsync(collection);
				// Success is flagged by false; UnknownError is only filler for the error field
				// here.
				scbeResult = new ScbeResultArgs(CommunicationRequestType.AddedToCollections, false, resultsList, ScbeError.UnknownError);
			}
			else
			{
				scbeResult = new ScbeResultArgs(CommunicationRequestType.AddedToCollections, true, resultsList, ScbeError.InternalError);
			}
			// Both events fire even on partial failure, carrying whatever items did get added.
			if (AddedToCollections != null)
			{
				AddedToCollections(this, scbeResult);
			}
			if (CollectionContentChanged != null)
			{
				CollectionContentChanged(this, scbeResult);
			}
			return scbeResult;
		}

		// A repeat of DoAddFavoriteAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
		/// <summary>
		/// Every path except a missing client raises FavoriteAdded, so listeners hear about
		/// duplicates and failures too; with no client it returns null without notifying.
		/// </summary>
		private async Task<ScbeResultArgs> DoAddFavoriteAsync(SearchResult searchResult, bool handleUnsorted)
		{
			if (ScbeClient == null)
			{
				return null;
			}
			ScbeResultArgs scbeResult;
			if (searchResult == null)
			{
				scbeResult = new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true, null, ScbeError.InternalError);
				if (FavoriteAdded != null)
				{
					FavoriteAdded(this, scbeResult);
				}
				return scbeResult;
			}
			string sKey = GetSearchResultKey(searchResult);
			// A place already saved counts as a failure with AlreadyInList, but the caller's copy
			// still gets the stored FavoriteId so it can be used as the saved favourite.
			if (IsInFavoritesDict(searchResult, default(int?)))
			{
				SearchResult existing;
				favoritesDict.TryGetValue(sKey, out existing);
				if (existing != null)
				{
					searchResult.FavoriteId = existing.FavoriteId;
				}
				scbeResult = new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true, searchResult, ScbeError.AlreadyInList);
				if (FavoriteAdded != null)
				{
					FavoriteAdded(this, scbeResult);
				}
				return scbeResult;
			}
			EvvoLor.DataModel.FavoritePlace newFavPlace = ToFavoritePlace(searchResult, null);
			ScbeResponse<EvvoLor.DataModel.FavoritePlace> response = await ScbeClient.RegisterAsync<EvvoLor.DataModel.FavoritePlace>(newFavPlace);
			if (response.Status == ScbeResponseStatus.Success)
			{
				// This is checked again after the await, because another add may have stored the
				// same key meanwhile; the existing entry is then updated in place and the result
				// reports AlreadyInList.
				bool alreadyInDict = favoritesDict.ContainsKey(sKey);
				searchResult.FavoriteId = newFavPlace.localId;
				searchResult.FavoriteTitle = newFavPlace.name;
				if (alreadyInDict)
				{
					SearchResult fav = favoritesDict[sKey];
					fav.FavoriteId = newFavPlace.localId;
					fav.FavoriteTitle = newFavPlace.name;
				}
				else
				{
					favoritesDict.Add(sKey, searchResult);
					// Both maps must stay in step: favoritesDict goes from place key to result,
					// favoritesKeysDict from FavoriteId back to that key.
					favoritesKeysDict.Add(searchResult.FavoriteId, sKey);
					if (handleUnsorted)
					{
						HandleUnsortedState(searchResult, true);
					}
				}
				scbeResult = alreadyInDict
					? new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true, searchResult, ScbeError.AlreadyInList)
					: new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, false, searchResult, ScbeError.UnknownError);
				HandleSignInAndSync();
			}
			else
			{
				scbeResult = new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true, response.ErrorMessage, ScbeError.InternalError);
			}
			if (FavoriteAdded != null)
			{
				FavoriteAdded(this, scbeResult);
			}
			return scbeResult;
		}
#endif

		// A repeat of DoAddFavoriteToCollectionAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
		private async Task<ScbeResultArgs> DoAddFavoriteToCollectionAsync(Collection collection, SearchResult searchResult)
		{
			if (collection == null || searchResult == null)
			{
				return new ScbeResultArgs(CommunicationRequestType.FavoriteAdded, true, null, ScbeError.InternalError);
			}
			if (ScbeClient == null)
			{
				return null;
			}
			KeyValuePair<Collection, SearchResult> keyPair = new KeyValuePair<Collection, SearchResult>(collection, searchResult);
			EvvoLor.DataModel.FavoritePlace sfp = null;
			ScbeResultArgs scbeResult = null;
			if (!collectionsDict.ContainsKey(collection.Id))
			{
				return new ScbeResultArgs(CommunicationRequestType.AddedToCollection, true, keyPair, ScbeError.NotInList);
			}
			SearchResult fav;
			if (favoritesDict.TryGetValue(GetSearchResultKey(searchResult), out fav))
			{
				sfp = FetchSCBEFavorite(fav);
				if (sfp == null)
				{
					return new ScbeResultArgs(CommunicationRequestType.AddedToCollection, true, keyPair, ScbeError.InternalError);
				}
			}
			else
			{
				// A place that is not yet a favourite is saved first; handleUnsorted is false
				// because the caller updates the unsorted state once the collection add succeeds.
				scbeResult = await DoAddFavoriteAsync(searchResult, false);
				// A FavoriteId of -1 or lower means the place never got a local id, so it cannot
				// be looked up as a service favourite.
				if (scbeResult != null && !scbeResult.Failed && searchResult.FavoriteId > -1)
				{
					sfp = FetchSCBEFavorite(searchResult);
				}
			}
			if (sfp == null)
			{
				// When the favourite could not be made, this passes on the add's own result, which
				// may be null.
				if (scbeResult != null && !scbeResult.Failed)
				{
					return new ScbeResultArgs(CommunicationRequestType.AddedToCollection, true, keyPair, ScbeError.InternalError);
				}
				return scbeResult;
			}
			ScbeResponse response = await ScbeClient.AddToCollectionAsync<EvvoLor.DataModel.FavoritePlace>(FetchSCBECollection(collection), sfp);
			// fav is set only when the place was already a favourite; a newly added one has its
			// collections refreshed by the caller instead.
			if (fav != null)
			{
				fav.Collections = GetAllCollectionsForFavorite(fav);
			}
			return response.Status == ScbeResponseStatus.Success
				? new ScbeResultArgs(CommunicationRequestType.AddedToCollection, false, keyPair, ScbeError.UnknownError)
				: new ScbeResultArgs(CommunicationRequestType.AddedToCollection, true, response.ErrorMessage, ScbeError.UnknownError);
		}
#endif

		// A repeat of DoRemoveCollectionAsync in ScbeService.Collections.cs: kept out of the build.
#if SCBE_REPEAT
		private async Task<ScbeResultArgs> DoRemoveCollectionAsync(Collection collection)
		{
			if (ScbeClient == null)
			{
				return null;
			}
			ScbeResultArgs scbeResult;
			if (!collectionsDict.ContainsKey(collection.Id))
			{
				scbeResult = new ScbeResultArgs(CommunicationRequestType.CollectionRemoved, true, collection, ScbeError.NotInList);
			}
			else
			{
				ScbeResponse response = await ScbeClient.DeleteAsync(FetchSCBECollection(collection));
				if (response.Status == ScbeResponseStatus.Success)
				{
					// The local entry is removed only after the service confirms the delete, so a
					// failed delete leaves it in place.
					collectionsDict.Remove(collection.Id);
					scbeResult = new ScbeResultArgs(CommunicationRequestType.CollectionRemoved, false, collection, ScbeError.UnknownError);
				}
				else
				{
					scbeResult = new ScbeResultArgs(CommunicationRequestType.CollectionRemoved, true, response.ErrorMessage, ScbeError.UnknownError);
				}
			}
			return scbeResult;
		}
#endif
	}
}
