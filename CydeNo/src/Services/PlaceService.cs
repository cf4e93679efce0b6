using System;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using CydeNo.Extensions;
using CydeNo.i18n;
using CydeNo.OneWorld;
using CydeNo.Placebox;
using CydeNo.Services.Dto.Places;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Requests.Places;
using Place = CydeNo.Services.Entities.Place.Place;

namespace CydeNo.Services
{
	/// <summary>
	/// Service for handling all requests related to CydeNo Places API.
	/// </summary>
	public class PlaceService : BaseService, IApplicationService
	{
		/// <summary>
		/// The timeout for the request.
		/// </summary>
		public const int PlacesApiRequestTimeout = 10;

		/// <summary>
		/// The timeout before the request is retried again.
		/// </summary>
		public const int PlacesApiRequestRetryTimeout = 10;

		/// <summary>
		/// Default desired results count which are used when the desired resutl count parameter
		/// is missing from the request
		/// </summary>
		public const int PlacesApiDefaultDesiredResultsCount = 25;

		/// <summary>
		/// Default desired results count which are used when the desired resutl count parameter
		/// is missing from the request with type of GetAroundMe
		/// </summary>
		public const int PlacesApiArroundDesiredResultsCount = 40;

		/// <summary>
		/// Default desired results count which are used when the desired resutl count parameter
		/// is missing from the request with type of GetAroundMe on the low memory devices
		/// </summary>
		public const int PlacesApiLowMemoryArroundDesiredResultsCount = 25;

		/// <summary>
		/// The incomplete photo upload key
		/// </summary>
		public const string StorageIncompletePhotoUploadTombstoneKey = "StorageIncompletePhotoUploadTombstoneKey";

		/// <summary>
		/// The incomplete review upload key
		/// </summary>
		public const string StorageIncompleteReviewUploadTombstoneKey = "StorageIncompleteReviewUploadTombstoneKey";

		/// <summary>
		/// The type of the place search request
		/// </summary>
		public const string PlaceType = "urn:nlp-types:place";

		/// <summary>
		/// The type of the search request
		/// </summary>
		public const string SearchType = "urn:nlp-types:search";

		/// <summary>
		/// The category id of the popular category
		/// </summary>
		public const string PopularCategoryId = "popular";

		/// <summary>
		/// Name of the file where the recent places list is saved
		/// </summary>
		private const string RecentPlacesListFile = "RecentPlacesList.json";

		/// <summary>
		/// The key for place service cache saving
		/// </summary>
		private const string StoragePlaceServiceCachedPlace = "StoragePlaceServiceCachedPlace";

		/// <summary>
		/// Cache of places requested
		/// </summary>
		private Dictionary<string, Place> cachedPlaces;

		/// <summary>
		/// Cache of nearby requests
		/// </summary>
		private Dictionary<string, SearchResult[]> cachedNearby;

		/// <summary>
		/// Cache of nearby requests
		/// </summary>
		private Dictionary<string, ExploreResult[]> cachedNearbyExplore;

		/// <summary>
		/// Stores the current places API requests by a unique handle identifier
		/// </summary>
		private readonly Dictionary<Guid, PlacesRequestData> placesApiRequests = new Dictionary<Guid, PlacesRequestData>();

		/// <summary>
		/// Stores the value that describes if the recent list save operation is currently ongoing or not
		/// </summary>
		private bool recentSaveOperationOngoing = false;

		/// <summary>
		/// Stores the result handler for the recent places list changes
		/// </summary>
		private CommunicationResultHandler recentListChanged;

		/// <summary>
		/// Stores the recent places list
		/// </summary>
		private List<SearchResult> recentPlacesList = new List<SearchResult>();

		/// <summary>
		/// Stores the recent places list backup
		/// </summary>
		private List<SearchResult> recentPlacesListBackup = new List<SearchResult>();

		/// <summary>
		/// Locker for the handling of the recent places list storage operations
		/// </summary>
		private readonly object recentPlacesStorageLock = new object();

		/// <summary>
		/// Contains a text suggestion request that can be resused when doing multiple place suggestion requests
		/// </summary>
		private ManagedTextSuggestionRequest placesApiSuggestionsRequest = null;

		/// <summary>
		/// Locker for the handling of the update object instance.
		/// </summary>
		private readonly object updateSyncRoot = new object();

		/// <summary>
		/// Indicates whether places have been loaded from storage yet
		/// </summary>
		private bool recentHasLoaded = false;

		/// <summary>
		/// The cookie support mode used for the tracking cookies
		/// </summary>
		private ManagedCookieSupport trackingCookieMode = ManagedCookieSupport.Disabled;

		/// <summary>
		/// Initializes a new instance of the <see cref="PlaceService"/> class.
		/// </summary>
		public PlaceService()
		{
			this.IsInitializationInProgress = true;
		}

		/// <summary>
		/// This event is raised when places service has been loaded successfuly.
		/// </summary>
		public static event EventHandler Ready = delegate { };

		/// <summary>
		/// Occurs when the recent places list has changed
		/// </summary>
		public event CommunicationResultHandler RecentListChanged
		{
			add
			{
				recentListChanged += value;
			}
			remove
			{
				recentListChanged -= value;
			}
		}

		/// <summary>
		/// Occurs when initialization of the place service has been completed.
		/// </summary>
		public event EventHandler InitializationCompleted;

		/// <summary>
		/// Gets the service instance.
		/// </summary>
		public static PlaceService Current { get; private set; }

		/// <summary>
		/// Gets the search cache.
		/// </summary>
		/// <value>The search cache.</value>
		public static SearchCache SearchCache { get; private set; }

		/// <summary>
		/// Gets the search history.
		/// </summary>
		/// <value>The search history.</value>
		public static SearchHistory SearchHistory { get; private set; }

		/// <summary>
		/// Gets the cache for Places details information data.
		/// </summary>
		public static PlaceCache PlaceCache { get; private set; }

		/// <summary>
		/// Gets the places API object
		/// </summary>
		public ManagedPlacesApi PlacesApi { get; private set; }

		/// <summary>
		/// Gets or sets the update manager used to check for and install data update packages.
		/// </summary>
		public ManagedUpdateManager UpdateManager { get; set; }

		/// <summary>
		/// Gets the places services installer
		/// </summary>
		public PlacesAssetsInstaller PlacesAssetsInstaller { get; private set; }

		/// <summary>
		/// Indicates whether services is currently initializing
		/// </summary>
		public bool IsInitializationInProgress { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether the tracking cookies should be sent with the service requests
		/// </summary>
		public bool TrackingEnabled
		{
			get
			{
				return this.trackingCookieMode == ManagedCookieSupport.Enabled;
			}
			set
			{
				this.trackingCookieMode = value ? ManagedCookieSupport.Enabled : ManagedCookieSupport.Disabled;
				if (this.PlacesApi != null)
				{
					this.PlacesApi.DefaultRequestParameters.CookieSupport = this.trackingCookieMode;
				}
			}
		}

		private static ILocationSource LocationSource 
		{
			get 
			{
				if (MapService.Current != null && MapService.Current.MapControl != null && MapService.Current.MapControl.LocationSource is CydeNo.OneWorld.LocationProvider) {
					return (MapService.Current.MapControl.LocationSource as CydeNo.OneWorld.LocationProvider).LocationSource;
				}
				else {
					return null;
				}
			}
		}

		#region IApplicationService Members

		/// <summary>
		/// Initializes the service instance.
		/// </summary>
		/// <param name="context">Not used.</param>
		public void StartService(ApplicationServiceContext context)
		{
			Current = this;
			SearchHistory = new SearchHistory();
			SearchCache = new SearchCache();
			this.InitializePlacesApi();
			PlaceCache = new PlaceCache();
			this.cachedPlaces = new Dictionary<string, Place>();
			this.cachedNearby = new Dictionary<string, SearchResult[]>();
			this.cachedNearbyExplore = new Dictionary<string, ExploreResult[]>();

			PhoneApplicationService.Current.Activated += this.OnApplicationActivated;
			PhoneApplicationService.Current.Deactivated += this.OnApplicationDeactivated;
			PhoneApplicationService.Current.Closing += this.OnApplicationClosing;
			NetworkConnectivityService.Current.NetworkConnectivityChanged += this.OnNetworkConnectivityChanged;

			// Raise the Ready event
			PlaceService.Ready(this, EventArgs.Empty);
		}

		/// <summary>
		/// Cleans up resources before service stop.
		/// </summary>
		public void StopService()
		{
			PhoneApplicationService.Current.Activated -= this.OnApplicationActivated;
			PhoneApplicationService.Current.Deactivated -= this.OnApplicationDeactivated;
			PhoneApplicationService.Current.Closing -= this.OnApplicationClosing;
			NetworkConnectivityService.Current.NetworkConnectivityChanged -= this.OnNetworkConnectivityChanged;

			lock (this.placesApiRequests)
			{
				foreach (PlacesRequestData requestData in this.placesApiRequests.Values)
				{
					CancelRequest(requestData);
				}

				this.DoneWithMultiPlaceSuggestions();
				this.placesApiRequests.Clear();
			}
		}

		#endregion IApplicationService Members

		#region Public interface

		/// <summary>
		/// Returns a classic discovery explore result for the given category id
		/// </summary>
		/// <param name="categoryId">The category id</param>
		/// <returns>The explore result</returns>
		public ExploreResult CreateDiscoveryExploreResultFromCategoryId(string categoryId)
		{
			return this.CreateExploreResultFromCategoryId(categoryId, ManagedDiscoveryRequestType.DiscoveryClassicExplore);
		}

		/// <summary>
		/// Returns an explore result for the given category id
		/// </summary>
		/// <param name="categoryId">The category id</param>
		/// <returns>The explore result</returns>
		public ExploreResult CreateExploreResultFromCategoryId(string categoryId)
		{
			return this.CreateExploreResultFromCategoryId(categoryId, ManagedDiscoveryRequestType.Explore);
		}

		/// <summary>
		/// Returns an explore or discovery explore result for the given category id
		/// </summary>
		/// <param name="categoryId">The category id</param>
		/// <param name="requestType">The request type</param>
		/// <returns>The explore result</returns>
		public ExploreResult CreateExploreResultFromCategoryId(string categoryId, ManagedDiscoveryRequestType requestType)
		{
			ExploreResult result = null;
			if (this.PlacesApi == null)
			{
				return null;
			}
			if (categoryId == PopularCategoryId)
			{
				result = new ExploreResult
				{
					Href = string.Empty,
					Weight = 0,
					Category = new Category() { Id = PopularCategoryId },
					Icon = this.PlacesApi.Icons.CreateServiceIconInfo(PopularCategoryId)
				};
				if (result.Icon != null)
				{
					result.SerializedIcon = result.Icon.StoreState();
				}
			}
			else
			{
				ManagedCategory category = this.PlacesApi.Categories.CreateCategory(categoryId);
				if (category != null)
				{
					result = new ExploreResult { Category = PlacesApiHelper.PlacesApiCategoryToCategory(category) };
					result.Title = result.Category.Title;
					result.Href = string.Empty;
					result.Weight = 0;
					if (category.IconInfo != null)
					{
						result.SerializedIcon = category.IconInfo.StoreState();
					}
					ManagedCategoryFilter filter = new ManagedCategoryFilter();
					filter.Add(category);
					ManagedDiscoveryRequest request = this.PlacesApi.CreateExploreRequest(requestType, filter, new ManagedLocationContext());
					if (request != null)
					{
						result.SerializedRequest = request.StoreState();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns an explore result for the given URL
		/// </summary>
		/// <param name="url">The URL that should be used</param>
		/// <returns>The explore result</returns>
		public ExploreResult CreateExploreResultFromUrl(string url)
		{
			if (this.PlacesApi == null || string.IsNullOrEmpty(url))
			{
				return null;
			}
			ExploreResult result = new ExploreResult();
			ManagedDiscoveryRequest request = this.PlacesApi.CreateExploreRequest(url, new ManagedLocationContext());
			if (request != null)
			{
				result.SerializedRequest = request.StoreState();
			}
			return result;
		}

		#region Tombstoning methods

		/// <summary>
		/// Restore the cached search results from isolated storage
		/// </summary>
		public void RestoreTombstone()
		{
			this.cachedPlaces = Storage.GetTombstoneValue(StoragePlaceServiceCachedPlace, new Dictionary<string, Place>());
		}

		/// <summary>
		/// Save the cached search results to isolated storage.
		/// </summary>
		public void SaveTombstone()
		{
			Storage.SetTombstoneKey(StoragePlaceServiceCachedPlace, this.cachedPlaces);
		}

		/// <summary>
		/// Clears the entire tombstone.
		/// </summary>
		public void ClearTombstone()
		{
			Storage.ClearTombstoneKey(StoragePlaceServiceCachedPlace);
		}
		#endregion Tombstoning methods

		/// <summary>
		/// Cancels an existing download request.
		/// </summary>
		/// <param name="requestHandle">The unique identifier of the request to cancel.</param>
		public override void CancelRequest(Guid requestHandle)
		{
			lock (this.placesApiRequests)
			{
				if (!this.placesApiRequests.ContainsKey(requestHandle))
				{
					base.CancelRequest(requestHandle);
					return;
				}
				CancelRequest(this.placesApiRequests[requestHandle]);
				this.placesApiRequests.Remove(requestHandle);
			}
		}

		/// <summary>
		/// Returns All search results from preCaching a page on search request
		/// </summary>
		/// <param name="key">The key to search from the cache</param>
		/// <returns>Search results or null when they are not in the cache</returns>
		public SearchResult[] GetNearbyFromCache(string key)
		{
			if (!this.cachedNearby.ContainsKey(key))
			{
				return null;
			}
			return this.cachedNearby[key];
		}

		/// <summary>
		/// Adds all search results when preCaching a page on search request
		/// </summary>
		/// <param name="key">Nearby key search term</param>
		/// <param name="value">Search results to add</param>
		public void AddToNearbyCache(string key, SearchResult[] value)
		{
			if (!this.cachedNearby.ContainsKey(key))
			{
				this.cachedNearby.Add(key, value);
			}
		}

		/// <summary>
		/// Return the index of the searchResult in recentPlacesList. -1 means it's not in recentPlacesList
		/// </summary>
		/// <param name="searchResult">the place to find</param>
		/// <returns>the index of searchResult. -1 if not found.</returns>
		public int GetRecentPlaceIndex(SearchResult searchResult)
		{
			if (searchResult == null || searchResult.Location == null)
			{
				return -1;
			}
			this.recentPlacesList = this.GetRecentPlaces();
			for (int i = 0; i < this.recentPlacesList.Count; i++)
			{
				if (!string.IsNullOrEmpty(this.recentPlacesList[i].Id) && this.recentPlacesList[i].Id.Equals(searchResult.Id))
				{
					return i;
				}
				if (searchResult.Location.Equals(this.recentPlacesList[i].Location))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Update a place in RecentPlacesList and PlaceCache
		/// </summary>
		/// <param name="searchResult">current searchResult</param>
		/// <param name="index">the index of the place to be updated</param>
		public void UpdateRecentPlace(SearchResult searchResult, int index)
		{
			if (this.recentPlacesList == null || index < 0 || index > this.recentPlacesList.Count - 1)
			{
				return;
			}
			lock (this.recentPlacesStorageLock)
			{
				SearchResult[] backupArray = new SearchResult[this.recentPlacesList.Count];
				this.recentPlacesList.CopyTo(backupArray, 0);
				this.recentPlacesListBackup = new List<SearchResult>(backupArray);
				SearchResult placeBeingChanged = this.recentPlacesList[index];

				searchResult.Copy(placeBeingChanged);

				PlaceCache.AddToCache(searchResult);

				if (this.recentListChanged != null)
				{
					this.recentListChanged(
						this,
						CommunicationResultArgs.GetSuccessArguments(default(Guid), string.Empty, CommunicationRequestType.RecentListChanged, searchResult, HttpStatusCode.OK));
				}
			}
		}

		/// <summary>
		/// Adds a place to the recent places list and saves the changed list to isolated storage.
		/// </summary>
		/// <param name="searchResult">The place.</param>
		public void AddRecentPlace(SearchResult searchResult)
		{
			if (searchResult == null || searchResult.Location == null || this.recentPlacesList == null)
			{
				return;
			}
			lock (this.recentPlacesStorageLock)
			{
				SearchResult[] backupArray = new SearchResult[this.recentPlacesList.Count];
				this.recentPlacesList.CopyTo(backupArray, 0);
				this.recentPlacesListBackup = new List<SearchResult>(backupArray);
				int resultIndex = this.GetRecentPlaceIndex(searchResult);
				if (resultIndex != -1)
				{
					SearchResult currentResult = this.recentPlacesList[resultIndex];
					this.recentPlacesList.RemoveAt(resultIndex);
					searchResult.Copy(currentResult);
					this.recentPlacesList.Insert(0, currentResult);
				}
				else
				{
					this.recentPlacesList.Insert(0, searchResult);
				}

				if (this.recentPlacesList.Count > PlacesApiDefaultDesiredResultsCount)
				{
					this.recentPlacesList.RemoveAt(this.recentPlacesList.Count - 1);
				}
				if (this.recentListChanged != null)
				{
					this.recentListChanged(
						this,
						CommunicationResultArgs.GetSuccessArguments(default(Guid), string.Empty, CommunicationRequestType.RecentAdded, searchResult, HttpStatusCode.OK));
				}
			}
		}

		/// <summary>
		/// Loads the list of locally stored recent places.
		/// </summary>
		/// <returns>The recent places.</returns>
		public List<SearchResult> GetRecentPlaces()
		{
			if (this.recentHasLoaded)
			{
				return this.recentPlacesList;
			}
			bool needsClean = false;
			lock (this.recentPlacesStorageLock)
			{
				// get the list item. if it does not exist, we create a new list
				try
				{
					using (IsolatedStorageFile f = IsolatedStorageFile.GetUserStoreForApplication())
					{
						using (IsolatedStorageFileStream stream = f.OpenFile(RecentPlacesListFile, FileMode.OpenOrCreate))
						{
							var ser = new DataContractJsonSerializer(typeof(SearchResult[]));
							object obj;
							try
							{
								obj = ser.ReadObject(stream);
							}
							catch (InvalidCastException)
							{
								obj = null;
								needsClean = true;
							}
							catch (System.Runtime.Serialization.SerializationException)
							{
								obj = null;
								needsClean = true;
							}
							catch (Exception)
							{
								obj = null;
								needsClean = true;
							}
							if (obj == null)
							{
								this.recentPlacesList = new List<SearchResult>();
							}
							else
							{
								this.recentPlacesList = new List<SearchResult>(obj as SearchResult[]);
								PlaceCache.AddToCache(obj as SearchResult[]);
							}
						}
					}
				}
				catch (Exception)
				{
					this.recentPlacesList = new List<SearchResult>();
				}

				this.recentHasLoaded = true;
			}

			if (needsClean)
			{
				// we delete the file unless we have a backup list stored in memory to back it up
				// if we don't get backup list, we will end up with no recent list
				try
				{
					this.ClearRecentPlacesFromCache();
					if (this.recentPlacesListBackup != null)
					{
						SearchResult[] backupArray = new SearchResult[this.recentPlacesListBackup.Count];
						this.recentPlacesListBackup.CopyTo(backupArray, 0);
						this.recentPlacesList = new List<SearchResult>(backupArray);
					}
				}
				catch (Exception)
				{
				}
			}
			return this.recentPlacesList;
		}

		/// <summary>
		/// Clears the recent places list.
		/// </summary>
		public void ClearRecentPlacesFromCache()
		{
			lock (this.recentPlacesStorageLock)
			{
				this.recentPlacesList = new List<SearchResult>();

				using (IsolatedStorageFile f = IsolatedStorageFile.GetUserStoreForApplication())
				{
					if (f.FileExists(RecentPlacesListFile))
					{
						//bit of delay required here because VERY rarely the deletion proceeds prior to deserialization being complete
						//and in this case it leaves the file inaccesible for future recent list operations.
						//deletion -> file cannot be open if open of the file is happening in parallel.
						Thread.Sleep(50);
						f.DeleteFile(RecentPlacesListFile);
					}
				}

				if (this.recentListChanged != null)
				{
					this.recentListChanged(
						this,
						CommunicationResultArgs.GetSuccessArguments(default(Guid), string.Empty, CommunicationRequestType.RecentListCleared, null, HttpStatusCode.OK));
				}
			}
		}
		#endregion Public interface

		#region Places requests functionality

		/// <summary>
		/// Suggestion for place recommendation
		/// </summary>
		/// <param name="handle">The request handle</param>
		/// <param name="query">The search query</param>
		/// <param name="geoLocation">Current location</param>
		/// <param name="bbox">The map view to bias the request</param>
		/// <param name="maxSuggestions">The amount of expected suggestions that will be pre-fetched.</param>
		/// <param name="analytics"> The additional url parameters for usage reporting</param>
		public void GetPlaceSuggestions(Guid handle, string query, GeoCoordinate geoLocation, LocationRectangle bbox, int maxSuggestions, AnalyticsContent analytics)
		{
			LocationRectangle squaredBbox = new LocationRectangle(bbox.Northwest, bbox.Southeast);
			Helper.CheckAndResetBoundingBox(ref squaredBbox);
			ManagedLocationContext locationContext = CreateLocationContext(geoLocation, squaredBbox);
			ManagedTextSuggestionRequest request = this.PlacesApi.CreateTextSuggestionRequest(query, locationContext);
			request.RequestParameters.DesiredResultCount = maxSuggestions;
			this.AddAnalyticsContentToRequest(request, analytics);
			this.AddRequest(handle, request, this.SuggestionsRequestManagement, null, CommunicationRequestType.GetPlaceSuggestions, query, analytics);
		}

		/// <summary>
		/// Suggestion for place recommendation which deals with multiple requests
		/// by reusing the same suggestion object.
		/// </summary>
		/// <param name="handle">The request handle</param>
		/// <param name="query">The search query</param>
		/// <param name="geoLocation">Current location</param>
		/// <param name="bbox">The map view to bias the request</param>
		/// <param name="maxSuggestions">The amount of expected suggestions that will be pre-fetched.</param>
		/// <param name="analytics"> The additional url parameters for usage reporting</param>
		public void GetMultiPlaceSuggestions(Guid handle, string query, GeoCoordinate geoLocation, LocationRectangle bbox, int maxSuggestions, AnalyticsContent analytics)
		{
			LocationRectangle squaredBbox = new LocationRectangle(bbox.Northwest, bbox.Southeast);
			Helper.CheckAndResetBoundingBox(ref squaredBbox);
			ManagedLocationContext locationContext = CreateLocationContext(geoLocation, squaredBbox);
			if (this.placesApiSuggestionsRequest == null)
			{
				placesApiSuggestionsRequest = this.PlacesApi.CreateTextSuggestionRequest(query, locationContext);
				placesApiSuggestionsRequest.ResultReady += this.OnMultiTextSuggestionsResult;
			}
			else
			{
				lock (this.placesApiRequests)
				{
					Guid requestGuid = this.FindRequestGuid(placesApiSuggestionsRequest);
					if(requestGuid != Guid.Empty)
					{
						placesApiRequests[requestGuid].CancelAndCleanup();
						placesApiRequests.Remove(requestGuid);
					}
					else
					{
						placesApiSuggestionsRequest.Cancel();
					}
				}
				placesApiSuggestionsRequest.QueryString = query;
				placesApiSuggestionsRequest.LocationContext = locationContext;
			}
			
			placesApiSuggestionsRequest.RequestParameters.DesiredResultCount = maxSuggestions;
			this.AddAnalyticsContentToRequest(placesApiSuggestionsRequest, analytics);
			this.AddRequest(handle, placesApiSuggestionsRequest, this.MultiSuggestionsRequestManagement, null, CommunicationRequestType.GetPlaceSuggestions, query, analytics);
		}

		/// <summary>
		/// Searches for places.
		/// </summary>
		/// <param name="handle">The request handle</param>
		/// <param name="query">The search query</param>
		/// <param name="geoLocation">Current location</param>
		/// <param name="bbox">The map view to bias the request</param>
		/// <param name="analytics"> The additional url parameters for usage reporting</param>
		public void GetSearchPlaces(Guid handle, string query, GeoCoordinate geoLocation, LocationRectangle bbox, AnalyticsContent analytics)
		{
			if (string.IsNullOrEmpty(query))
			{
				return;
			}
			LocationRectangle squaredBbox = new LocationRectangle(bbox.Northwest, bbox.Southeast);
			Helper.CheckAndResetBoundingBox(ref squaredBbox);
			ManagedLocationContext locationContext = CreateLocationContext(geoLocation, squaredBbox);
			ManagedDiscoveryRequest request = this.PlacesApi.CreateSearchRequest(query, locationContext);
			this.AddAnalyticsContentToRequest(request, analytics);
			this.AddRequest(handle, request, this.SearchRequestManagement, null, CommunicationRequestType.GetSearchPlaces, query, analytics);
		}

		/// <summary>
		/// Fetches the recommended places for the given place.
		/// </summary>
		/// <param name="handle">The request handle</param>
		/// <param name="place">The place for which the recommended places will be fetched.</param>
		/// <param name="analyticsContent">The additional url parameters for usage reporting</param>
		public void GetRecommendedPlaces(Guid handle, Place place, AnalyticsContent analyticsContent)
		{
			if (place == null)
			{
				throw new NullReferenceException("The place must be set");
			}
			string searchRecommendedKey = System.Uri.EscapeDataString(place.Id);
			// when getting nearby, check the cache to find if we already did this query
			if (!string.IsNullOrEmpty(searchRecommendedKey) && this.cachedNearby.ContainsKey(searchRecommendedKey))
			{
				this.OnSuccessfulResult(handle, searchRecommendedKey, CommunicationRequestType.GetRecommendedPlaces, this.cachedNearby[searchRecommendedKey], HttpStatusCode.OK);
				return;
			}
			ManagedDiscoveryRequest request = this.PlacesApi.RestoreDiscoveryRequest(new ManagedLocationContext(), place.SerializedRecommendedRequest);
			this.AddAnalyticsContentToRequest(request, analyticsContent);
			Dictionary<string, string> fields = new Dictionary<string, string> { { "nearbyKey", searchRecommendedKey } };
			this.AddRequest(handle, request, this.RecommendedRequestManagement, fields, CommunicationRequestType.GetRecommendedPlaces, searchRecommendedKey, analyticsContent);
		}

		/// <summary>
		/// Fetches the explore places categories for the given viewport and location.
		/// </summary>
		/// <param name="handle">The request handle</param>
		/// <param name="geoLocation">Current location</param>
		/// <param name="bbox">The map view to bias the request</param>
		/// <param name="analyticsContent">The additional url parameters for usage reporting</param>
		public void GetExploreCategories(Guid handle, GeoCoordinate geoLocation, LocationRectangle bbox, AnalyticsContent analyticsContent)
		{
			LocationRectangle squaredBbox = new LocationRectangle(bbox.Northwest, bbox.Southeast);
			Helper.CheckAndResetBoundingBox(ref squaredBbox);
			ManagedLocationContext locationContext = CreateLocationContext(geoLocation, squaredBbox);
			ManagedDiscoveryRequest request = this.PlacesApi.CreateExploreRequest(ManagedDiscoveryRequestType.Explore, new ManagedCategoryFilter(), locationContext);
			this.AddAnalyticsContentToRequest(request, analyticsContent);
			this.AddRequest(handle, request, this.ExploreRequestManagement, null, CommunicationRequestType.GetExplorePlaces, string.Empty, analyticsContent);
		}

		/// <summary>
		/// Fetches the aroundme places categories for the given viewport and location
		/// </summary>
		/// <param name="handle">The request handle</param>
		/// <param name="geoLocation">Current location</param>
		/// <param name="bbox">The map view to bias the request</param>
		/// <param name="analyticsContent">The additional url parameters for usage reporting</param>
		public void GetAroundMeCategories(Guid handle, GeoCoordinate geoLocation, LocationRectangle bbox, AnalyticsContent analyticsContent)
		{
			LocationRectangle squaredBbox = new LocationRectangle(bbox.Northwest, bbox.Southeast);
			Helper.CheckAndResetBoundingBox(ref squaredBbox);
			ManagedLocationContext locationContext = CreateLocationContext(geoLocation, squaredBbox);
			ManagedDiscoveryRequest request = this.PlacesApi.CreateExploreRequest(ManagedDiscoveryRequestType.DiscoveryClassicExplore, new ManagedCategoryFilter(), locationContext);
			this.AddAnalyticsContentToRequest(request, analyticsContent);
			this.AddRequest(handle, request, this.ExploreRequestManagement, null, CommunicationRequestType.GetAroundMePlaces, string.Empty, analyticsContent);
		}

		/// <summary>
		/// Gets the places for the around me view.
		/// </summary>
		/// <param name="handle">The request handle</param>
		/// <param name="geoLocation">Current location</param>
		/// <param name="bbox">The map view to bias the request</param>
		/// <param name="serializedAroundExplore">The categories serialized.</param>
		/// <param name="categoryTitle">Title of the category used to display a nice title over the categories list</param>
		/// <param name="analyticsContent">The additional url parameters for usage reporting</param>
		public void GetAroundMePlaces(Guid handle, GeoCoordinate geoLocation, LocationRectangle bbox, string serializedAroundExplore, string categoryTitle, AnalyticsContent analyticsContent)
		{
			ManagedLocationContext locationContext = CreateLocationContext(geoLocation, bbox);
			ManagedDiscoveryRequest request = string.IsNullOrEmpty(serializedAroundExplore) ? this.PlacesApi.CreateExploreRequest(ManagedDiscoveryRequestType.DiscoveryClassicExplore, new ManagedCategoryFilter(), locationContext) : this.PlacesApi.RestoreDiscoveryRequest(locationContext, serializedAroundExplore);
			this.AddAnalyticsContentToRequest(request, analyticsContent);
			request.RequestParameters.DesiredResultCount = Helper.IsLowMemoryDevice() ? PlaceService.PlacesApiLowMemoryArroundDesiredResultsCount : PlaceService.PlacesApiArroundDesiredResultsCount;
			request.AddCustomGetRequestParameter("x", "1");
			request.AddCustomGetRequestParameter("y", "1");
			this.AddRequest(handle, request, this.AroundRequestManagement, null, CommunicationRequestType.GetAroundMePlaces, categoryTitle, analyticsContent);
		}

		/// <summary>
		/// Gets the places for nearby view.
		/// </summary>
		/// <param name="handle">The request handle</param>
		/// <param name="geoLocation">Current location</param>
		/// <param name="bbox">The map view to bias the request</param>
		/// <param name="serializedExplorePlaces">The explore to get nearby serialized.</param>
		/// <param name="exploreTitle">The explore title used for the cache key</param>
		/// <param name="analyticsContent">The additional url parameters for usage reporting</param>
		public void GetNearbyPlaces(Guid handle, GeoCoordinate geoLocation, LocationRectangle bbox, string serializedExplorePlaces, string exploreTitle, AnalyticsContent analyticsContent)
		{
			LocationRectangle squaredBbox = new LocationRectangle(bbox.Northwest, bbox.Southeast);
			Helper.CheckAndResetBoundingBox(ref squaredBbox);
			// Build the key : explore category title + bbox
			string nearbyKey = Uri.EscapeDataString(exploreTitle) + "/" + Uri.EscapeDataString(squaredBbox.ToString());
			// when getting nearby, check the cache to find if we already did this query
			if (this.cachedNearby.ContainsKey(nearbyKey))
			{
				this.OnSuccessfulResult(handle, exploreTitle, CommunicationRequestType.GetPlacesNearby, this.cachedNearby[nearbyKey], HttpStatusCode.OK);
				if (this.cachedNearbyExplore.ContainsKey(nearbyKey))
				{
					this.OnSuccessfulResult(handle, exploreTitle, CommunicationRequestType.GetExplorePlaces, this.cachedNearbyExplore[nearbyKey], HttpStatusCode.OK);
				}
				return;
			}
			ManagedLocationContext locationContext = CreateLocationContext(geoLocation, squaredBbox);
			ManagedDiscoveryRequest request = string.IsNullOrEmpty(serializedExplorePlaces) ? this.PlacesApi.CreateExploreRequest(ManagedDiscoveryRequestType.Explore, new ManagedCategoryFilter(), locationContext) : this.PlacesApi.RestoreDiscoveryRequest(locationContext, serializedExplorePlaces);
			this.AddAnalyticsContentToRequest(request, analyticsContent);
			Dictionary<string, string> fields = new Dictionary<string, string> 
			{ 
				{ "title", exploreTitle },
				{ "nearbyKey", nearbyKey },
				{ "genericNearby", string.IsNullOrEmpty(serializedExplorePlaces) ? "true" : "false" }
			};
			this.AddRequest(handle, request, this.NearbyRequestManagement, fields, CommunicationRequestType.GetPlacesNearby, exploreTitle, analyticsContent);
		}

		/// <summary>
		/// Gets the more place details.
		/// </summary>
		/// <param name="type">The type of the detailed information to be fetched.</param>
		/// <param name="handle">The request handle</param>
		/// <param name="serializedNext">The supplemental information to be fetched.</param>
		/// <returns>True when the request is sent</returns>
		public bool GetMorePlaceDetails(Type type, ref Guid handle, string serializedNext)
		{
			if (serializedNext == null)
			{
				throw new ArgumentException("The place next identifier must be set");
			}
			handle = Guid.NewGuid();
			if (type == typeof(ImageContent) || type == typeof(ReviewContent) || type == typeof(EditorialContent))
			{
				ManagedMediaCollectionPageRequest request = this.PlacesApi.RestoreMediaCollectionPageRequest(serializedNext);
				Dictionary<string, string> fields = new Dictionary<string, string> { { "type", type.ToString() } };
				this.AddRequest(handle, request, this.MediaCollectionRequestManagement, fields, CommunicationRequestType.GetMorePlacePaginationCollection, string.Empty);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Does a place image upload request.
		/// </summary>
		/// <param name="handle">The unique identifier of the request.</param>
		/// <param name="urlCreateImage">The url create image string.</param>
		/// <param name="oauthToken">The Oauth token used to authenticate the upload.</param>
		/// <param name="photoStream">The photo stream.</param>
		/// <param name="metaData">The metadata about the photo</param>
		public void UploadPhoto(Guid handle, string urlCreateImage, string oauthToken, Stream photoStream, PlaceUploadMetaData metaData)
		{
			photoStream.Position = 0;

			Storage.SetTombstoneKey(PlaceService.StorageIncompletePhotoUploadTombstoneKey, true);

			PlaceImagesUploadRequest request = new PlaceImagesUploadRequest(urlCreateImage, oauthToken, photoStream, metaData);
			request.ErrorRequest += this.OnRequestError;
			request.SuccessfulRequest += this.OnSuccessfulPhotoUploadResult;
			request.TimedOut += this.OnRequestTimeOut;

			this.QueueRequest(handle, request, CommunicationRequestType.UploadPhoto);
			request.Execute();
		}

		/// <summary>
		/// Does a place review upload request.
		/// </summary>
		/// <param name="handle">The unique identifier of the request.</param>
		/// <param name="urlCreateReview">The url create review string.</param>
		/// <param name="oauthToken">The Oauth token used to authenticate the upload.</param>
		/// <param name="title">The review title</param>
		/// <param name="description">The review description</param>
		/// <param name="rating">The rating</param>
		/// <param name="metaData">The metadata about the review</param>
		public void UploadReview(Guid handle, string urlCreateReview, string oauthToken, string title, string description, int rating, PlaceUploadMetaData metaData)
		{
			Storage.SetTombstoneKey(PlaceService.StorageIncompleteReviewUploadTombstoneKey, true);

			PlacesReviewUploadRequest request = new PlacesReviewUploadRequest(urlCreateReview, oauthToken, title, description, rating, metaData);
			request.ErrorRequest += this.OnRequestError;
			request.SuccessfulRequest += this.OnSuccessfulReviewloadResult;
			request.TimedOut += this.OnRequestTimeOut;

			this.QueueRequest(handle, request, CommunicationRequestType.UploadReview);
			request.Execute();
		}

		/// <summary>
		/// Sends a place information request.
		/// </summary>
		/// <param name="handle">The unique identifier of the request.</param>
		/// <param name="serializedRequest">The serialized version of the place as obtained from a previous search request.</param>
		/// <param name="imageSizes">The image sizes to be fetched.</param>
		/// <param name="count">The amount of results requested.</param>
		/// <param name="textFormat">The format of the text to be returned by the service.</param>
		/// <param name="analyticsContent">The additional url parameters for usage reporting</param>
		/// <exception cref="System.Net.WebException">Thrown when a network error occurs.</exception>
		public void GetPlaceInformationBySerializedRequest(Guid handle, string serializedRequest, List<Requests.Queries.MediaImageSize> imageSizes, int count, Requests.Queries.RichTextFormat textFormat, AnalyticsContent analyticsContent)
		{
			if (string.IsNullOrEmpty(serializedRequest))
			{
				throw new ArgumentException("The serialized place details must be provided", "serializedRequest");
			}
			string cacheKey = Uri.EscapeDataString(serializedRequest);
			// when getting nearby, check the cache to find if we already did this query
			if (this.cachedPlaces.ContainsKey(cacheKey))
			{
				this.OnSuccessfulResult(handle, cacheKey, CommunicationRequestType.GetExtendedPlaceInformation, this.cachedPlaces[cacheKey], HttpStatusCode.OK);
			}
			else
			{
				ManagedPlaceDetailsRequest request = this.PlacesApi.RestorePlaceDetailsRequest(serializedRequest);
				this.AddAnalyticsContentToRequest(request, analyticsContent);
				request.RequestParameters.DesiredResultCount = count;
				request.RequestParameters.TextFormat = textFormat == Requests.Queries.RichTextFormat.PlainText ? ManagedTextFormat.PlainText : ManagedTextFormat.Html;
				foreach (var imageSize in imageSizes)
				{
					request.ImageDimensions.AddDimension(imageSize.Width, imageSize.Height);
				}
				Dictionary<string, string> fields = new Dictionary<string, string> { { "cacheKey", cacheKey } };
				this.AddRequest(handle, request, this.PlaceDetailsRequestManagement, fields, CommunicationRequestType.GetExtendedPlaceInformation, cacheKey, analyticsContent);
			}
		}

		/// <summary>
		/// Sends a place information request
		/// </summary>
		/// <param name="handle">The unique identifier of the request.</param>
		/// <param name="placeId">The place identifier to use in the request</param>
		/// <param name="imageSizes">The image sizes to be fetched.</param>
		/// <param name="count">The amount of results requested.</param>
		/// <param name="textFormat">The format of the text to be returned by the service.</param>
		/// <param name="analyticsContent">The additional url parameters for usage reporting</param>
		/// <exception cref="System.Net.WebException">Thrown when a network error occurs.</exception>
		public void GetPlaceInformationById(Guid handle, string placeId, List<Requests.Queries.MediaImageSize> imageSizes, int count, Requests.Queries.RichTextFormat textFormat, AnalyticsContent analyticsContent)
		{
			if (string.IsNullOrEmpty(placeId))
			{
				throw new ArgumentException("The place id must be provided", "placeId");
			}
			string cacheKey = Uri.EscapeDataString(placeId);
			// when getting nearby, check the cache to find if we already did this query
			if (this.cachedPlaces.ContainsKey(cacheKey))
			{
				this.OnSuccessfulResult(handle, cacheKey, CommunicationRequestType.GetExtendedPlaceInformation, this.cachedPlaces[cacheKey], HttpStatusCode.OK);
			}
			else if (this.PlacesApi.DefaultRequestParameters.ConnectivityMode == ManagedConnectivityMode.Offline)
			{
				OnFailedResult(handle, cacheKey, CommunicationRequestType.GetExtendedPlaceInformation, CommunicationFailReason.CommunicationNoNetwork, HttpStatusCode.NotImplemented);
			}
			else
			{
				ManagedPlaceDetailsRequest request = this.PlacesApi.CreatePlaceDetailsRequest(placeId);
				this.AddAnalyticsContentToRequest(request, analyticsContent);
				request.RequestParameters.DesiredResultCount = count;
				request.RequestParameters.TextFormat = textFormat == Requests.Queries.RichTextFormat.PlainText ? ManagedTextFormat.PlainText : ManagedTextFormat.Html;
				foreach (var imageSize in imageSizes)
				{
					request.ImageDimensions.AddDimension(imageSize.Width, imageSize.Height);
				}
				Dictionary<string, string> fields = new Dictionary<string, string> { { "cacheKey", cacheKey } };
				this.AddRequest(handle, request, this.PlaceDetailsRequestManagement, fields, CommunicationRequestType.GetExtendedPlaceInformation, cacheKey, analyticsContent);
			}
		}

		/// <summary>
		/// Sends a place information request.
		/// </summary>
		/// <param name="handle">The unique identifier of the request.</param>
		/// <param name="placeHref">The href from a previous search query.</param>
		/// <param name="imageSizes">The image sizes to be fetched.</param>
		/// <param name="count">The amount of results requested.</param>
		/// <param name="textFormat">The format of the text to be returned by the service.</param>
		/// <param name="analyticsContent">The additional url parameters for usage reporting</param>
		/// <exception cref="System.Net.WebException">Thrown when a network error occurs.</exception>
		public void GetPlaceInformationByUri(Guid handle, Uri placeHref, List<Requests.Queries.MediaImageSize> imageSizes, int count, Requests.Queries.RichTextFormat textFormat, AnalyticsContent analyticsContent)
		{
			if (placeHref == null || !placeHref.IsAbsoluteUri)
			{
				throw new ArgumentException("The place Uri must be provided", "placeHref");
			}
			string cacheKey = Uri.EscapeDataString(placeHref.OriginalString);
			// when getting nearby, check the cache to find if we already did this query
			if (this.cachedPlaces.ContainsKey(cacheKey))
			{
				this.OnSuccessfulResult(handle, cacheKey, CommunicationRequestType.GetExtendedPlaceInformation, this.cachedPlaces[cacheKey], HttpStatusCode.OK);
			}
			else if (this.PlacesApi.DefaultRequestParameters.ConnectivityMode == ManagedConnectivityMode.Offline)
			{
				this.OnFailedResult(handle, cacheKey, CommunicationRequestType.GetExtendedPlaceInformation, CommunicationFailReason.CommunicationNoNetwork, HttpStatusCode.NotImplemented);
			}
			else
			{
				ManagedPlaceDetailsRequest request = this.PlacesApi.CreatePlaceDetailsRequestFromUrl(placeHref.OriginalString);
				this.AddAnalyticsContentToRequest(request, analyticsContent);
				request.RequestParameters.DesiredResultCount = count;
				request.RequestParameters.TextFormat = textFormat == Requests.Queries.RichTextFormat.PlainText ? ManagedTextFormat.PlainText : ManagedTextFormat.Html;
				foreach (var imageSize in imageSizes)
				{
					request.ImageDimensions.AddDimension(imageSize.Width, imageSize.Height);
				}
				Dictionary<string, string> fields = new Dictionary<string, string> { { "cacheKey", cacheKey } };
				this.AddRequest(handle, request, this.PlaceDetailsRequestManagement, fields, CommunicationRequestType.GetExtendedPlaceInformation, cacheKey, analyticsContent);
			}
		}

		/// <summary>
		/// Get places details from a list of place identifiers.
		/// </summary>
		/// <param name="placeIds">The place identifiers of the places from which details are requested.</param>
		/// <returns>An array of places containing details</returns>
		public async Task<SearchResult[]> GetPlacesDetailsAsync(string[] placeIds)
		{
			var tasks = placeIds.Select(this.GetPlaceDetailsAsync);
			return await Task.WhenAll(tasks.ToList());
		}

		/// <summary>
		/// Gets the details of a specific place identified by a Here unique identifier.
		/// </summary>
		/// <param name="placeId">The Here place identifier which is a valid Here URI stringified.</param>
		/// <returns>The place with details requested.</returns>
		public Task<SearchResult> GetPlaceDetailsAsync(string placeId)
		{
			var taskSource = new TaskCompletionSource<SearchResult>();
			var request = PlacesApi.CreatePlaceDetailsRequest(placeId);
			request.ResultReady += (object s, ManagedPlaceDetailsEventArgs e) =>
			{
				if (e.ResultStatus == ManagedResultStatusCode.Success)
				{
					taskSource.SetResult(PlacesApiHelper.PlacesApiPlaceDetailsToPlace(e.PlaceDetails));
				}
				else
				{
					taskSource.SetException(new Exception(string.Format("Place information fetch failed, id: {0}, timeout{1}", placeId, request.RequestParameters.Timeout)));
				}
			};
			var result = request.BeginRequest();
			if (result != ManagedResultStatusCode.Success)
			{
				taskSource.SetException(new Exception(string.Format("Place information fetch failed, id: {0}, error: {1}", placeId, result)));
			}
			return taskSource.Task;
		}

		/// <summary>
		/// Cancels any existing multiplacesuggestions request
		/// </summary>
		public void DoneWithMultiPlaceSuggestions()
		{
			lock (this.placesApiRequests)
			{
				if (this.placesApiSuggestionsRequest != null)
				{
					this.placesApiSuggestionsRequest.ResultReady -= this.OnMultiTextSuggestionsResult;
					Guid requestGuid = this.FindRequestGuid(this.placesApiSuggestionsRequest);
					if (requestGuid != Guid.Empty)
					{
						placesApiRequests[requestGuid].CancelAndCleanup();
						placesApiRequests.Remove(requestGuid);
					}
					this.placesApiSuggestionsRequest = null;
				}
			}
		}

		/// <summary>
		/// Creates a Category object using the given id
		/// </summary>
		/// <param name="id">The category id</param>
		/// <returns>The Category object</returns>
		public Category CategoryById(string id)
		{
			if (this.PlacesApi != null)
			{
				try
				{
					var category = this.PlacesApi.Categories.CreateCategory(id);
					if (category != null)
					{
						return PlacesApiHelper.PlacesApiCategoryToCategory(category);
					}
				}
				catch (ArgumentException)
				{ }
				catch (InvalidOperationException)
				{ }
			}
			return new Category() { Id = id };
		}
		#endregion Places requests functionality

		internal static void CheckForIncompleteUpload()
		{
			bool incompletePhotoUpload = Storage.GetTombstoneValue(StorageIncompletePhotoUploadTombstoneKey, false);
			bool incompleteReviewUpload = Storage.GetTombstoneValue(StorageIncompleteReviewUploadTombstoneKey, false);
			if (incompletePhotoUpload || incompleteReviewUpload)
			{
				Deployment.Current.Dispatcher.BeginInvoke(
					() =>
					{
						MessageBox.Show(
							LocalizedResourceStrings.ADDCONTENT_INCOMPLETE,
							LocalizedResourceStrings.ADDCONTENT_ERROR_CAPTION,
							MessageBoxButton.OK);
					});
			}
			Storage.SetTombstoneKey(StorageIncompletePhotoUploadTombstoneKey, false);
			Storage.SetTombstoneKey(StorageIncompleteReviewUploadTombstoneKey, false);
		}

		private static void CancelRequest(PlacesRequestData requestData)
		{
			if (requestData == null)
			{
				return;
			}
			requestData.CancelAndCleanup();
		}

		/// <summary>
		/// Creates a location context for the given location and bounding box
		/// </summary>
		/// <param name="coords">Current location coordinates</param>
		/// <param name="bbox">The map viewport</param>
		/// <returns>The created location context</returns>
		private static ManagedLocationContext CreateLocationContext(GeoCoordinate coords, LocationRectangle bbox)
		{
			ManagedLocationContext locationContext = new ManagedLocationContext
			{
				MapView = bbox
			};
			if (coords != null && !coords.IsUnknown)
			{
				ManagedGeoPosition position = PlacesApiHelper.ExtendedGeoCoordinateToPlacesApiGeoPosition(coords);
				if (position != null)
				{
					if (position.CoordinateGenerator == ManagedCoordinateGenerator.GPS)
					{
						locationContext.SearchPosition = position;
					}
					else
					{
						locationContext.UserPosition = position;
					}
				}
			}
			return locationContext;
		}

		#region Saving&restoring recent list on disk

		/**
		 * Saves RecentPlacesList to a temp file and move(overrite original one) it to isolated storage. Use a temp file to avoid crash in writing.
		 */
		private void SaveRecentPlacesList()
		{
			if (this.recentSaveOperationOngoing || !this.recentHasLoaded)
			{
				return;
			}
			this.recentSaveOperationOngoing = true;
			try
			{
				using (IsolatedStorageFile f = IsolatedStorageFile.GetUserStoreForApplication())
				{
					using (IsolatedStorageFileStream stream = f.OpenFile("RecentPlacesList.jsontemp", FileMode.OpenOrCreate))
					{
						try
						{
							var ser = new DataContractJsonSerializer(typeof(List<SearchResult>));
							ser.WriteObject(stream, this.recentPlacesList);
						}
						catch (Exception)
						{
						}
					}
					if (f.FileExists("RecentPlacesList.jsontemp"))
					{
						if (f.FileExists(RecentPlacesListFile))
						{
							f.DeleteFile(RecentPlacesListFile);
						}
						f.MoveFile("RecentPlacesList.jsontemp", RecentPlacesListFile);
					}
				}
			}
			catch (Exception)
			{
			}
			this.recentSaveOperationOngoing = false;
		}
		#endregion Saving&restoring recent list on disk

		#region Callbacks

		/// <summary>
		/// Handles the successful response result which
		/// is when a place photo is successfully uploaded
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The event arguments</param>
		private void OnSuccessfulPhotoUploadResult(object sender, EventArgs e)
		{
			PlaceImagesUploadRequest request = (PlaceImagesUploadRequest)sender;
			HttpStatusCode statusCode = request.Response.StatusCode;
			PlacesDetailsResultUpload detailsResult = new PlacesDetailsResultUpload();
			if (request.Result != null)
			{
				detailsResult = request.Result;
				detailsResult.MetaData = request.MetaData;
			}
			Guid handle = request.Handle;

			CommunicationEntry entry = this.GetEntry(handle);
			if (entry == null || this.ResultHandler == null)
			{
				return;
			}
			this.OnSuccessfulResult(handle, string.Empty, CommunicationRequestType.UploadPhoto, detailsResult, statusCode);
		}

		/// <summary>
		/// Handles the successful response result which
		/// is when a place review is successfully uploaded
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">The event arguments</param>
		private void OnSuccessfulReviewloadResult(object sender, EventArgs e)
		{
			PlacesReviewUploadRequest request = (PlacesReviewUploadRequest)sender;
			HttpStatusCode statusCode = request.Response.StatusCode;
			PlacesDetailsResultUpload detailsResult = new PlacesDetailsResultUpload();
			if (request.Result != null)
			{
				detailsResult = request.Result;
				detailsResult.MetaData = request.MetaData;
				detailsResult.MetaData.Review.Id = detailsResult.ReviewId;
			}
			Guid handle = request.Handle;

			CommunicationEntry entry = this.GetEntry(handle);
			if (entry == null || this.ResultHandler == null)
			{
				return;
			}
			this.OnSuccessfulResult(handle, string.Empty, CommunicationRequestType.UploadReview, detailsResult, statusCode);
		}

		/// <summary>
		/// Response for text suggestions
		/// </summary>
		/// <param name="src">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnTextSuggestionsResult(object src, ManagedTextSuggestionEventArgs args)
		{
			ManagedTextSuggestionRequest request = (ManagedTextSuggestionRequest)src;
			Guid handle;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(request);
				if (handle == Guid.Empty)
				{
					return;
				}
				placesApiRequests[handle].Cleanup();
				placesApiRequests.Remove(handle);
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				this.OnFailedResult(handle, request.QueryString, CommunicationRequestType.GetPlaceSuggestions, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				return;
			}
			this.OnSuccessfulResult(handle, request.QueryString, CommunicationRequestType.GetPlaceSuggestions, args.Results.Select(s => s).ToArray(), HttpStatusCode.OK);
		}

		/// <summary>
		/// Response for text suggestions
		/// </summary>
		/// <param name="src">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnMultiTextSuggestionsResult(object src, ManagedTextSuggestionEventArgs args)
		{
			ManagedTextSuggestionRequest request = (ManagedTextSuggestionRequest)src;
			if (request != this.placesApiSuggestionsRequest)
			{
				return;
			}
			Guid handle;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(request);
				if (handle == Guid.Empty)
				{
					return;
				}
				placesApiRequests[handle].Cleanup();
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				this.OnFailedResult(handle, request.QueryString, CommunicationRequestType.GetPlaceSuggestions, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				return;
			}
			this.OnSuccessfulResult(handle, request.QueryString, CommunicationRequestType.GetPlaceSuggestions, args.Results.Select(s => s).ToArray(), HttpStatusCode.OK);
		}

		/// <summary>
		/// Response to search
		/// </summary>
		/// <param name="s">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnSearchResult(object s, ManagedDiscoveryEventArgs args)
		{
			ManagedDiscoveryRequest request = s as ManagedDiscoveryRequest;
			Guid handle;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(request);
				if (handle == Guid.Empty)
				{
					return;
				}
				placesApiRequests[handle].Cleanup();
				placesApiRequests.Remove(handle);
			}
			if (request == null)
			{
				return;
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				this.OnFailedResult(handle, request.QueryString, CommunicationRequestType.GetSearchPlaces, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				return;
			}
			SearchResult[] results = PlacesApiHelper.PlacesApiSearchResultsToSearchResultArray(args.Results, LocationSource);
			PlaceCache.AddToCache(results);
			this.OnSuccessfulResult(handle, request.QueryString, CommunicationRequestType.GetSearchPlaces, results, HttpStatusCode.OK);
		}

		/// <summary>
		/// When a place details result is completed
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnPlaceDetailsResult(object sender, ManagedPlaceDetailsEventArgs args)
		{
			string cacheKey = string.Empty;
			Guid handle;
			PlacesRequestData data;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(sender as ManagedPlaceDetailsRequest);
				if (handle == Guid.Empty)
				{
					return;
				}
				this.placesApiRequests.TryGetValue(handle, out data);
				if (data != null)
				{
					data.AssociatedFields.TryGetValue("cacheKey", out cacheKey);
					data.Cleanup();
				}
				this.placesApiRequests.Remove(handle);
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				this.OnFailedResult(handle, cacheKey, CommunicationRequestType.GetExtendedPlaceInformation, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				return;
			}
			Place result = PlacesApiHelper.PlacesApiPlaceDetailsToPlace(args.PlaceDetails);
			if (!string.IsNullOrEmpty(cacheKey) && !this.cachedPlaces.ContainsKey(cacheKey))
			{
				this.cachedPlaces.Add(cacheKey, result);
			}
			this.SaveTombstone();
			PlaceCache.AddToCache(result);
			this.OnSuccessfulResult(handle, cacheKey, CommunicationRequestType.GetExtendedPlaceInformation, result, HttpStatusCode.OK);
		}

		/// <summary>
		/// Response for get recommended places
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnRecommendedPlacesResult(object sender, ManagedDiscoveryEventArgs args)
		{
			string nearbyKey = string.Empty;
			Guid handle;
			PlacesRequestData data;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(sender as ManagedDiscoveryRequest);
				if (handle == Guid.Empty)
				{
					return;
				}
				this.placesApiRequests.TryGetValue(handle, out data);
				if (data != null)
				{
					data.AssociatedFields.TryGetValue("nearbyKey", out nearbyKey);
					data.Cleanup();
				}
				this.placesApiRequests.Remove(handle);
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				this.OnFailedResult(handle, nearbyKey, CommunicationRequestType.GetRecommendedPlaces, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				return;
			}
			var results = PlacesApiHelper.PlacesApiSearchResultsToSearchResultArray(args.Results, LocationSource);
			// Store all results in the cache if they are not already in
			if (!string.IsNullOrEmpty(nearbyKey) && !this.cachedNearby.ContainsKey(nearbyKey))
			{
				this.cachedNearby.Add(nearbyKey, results);
			}
			PlaceCache.AddToCache(results);
			this.OnSuccessfulResult(handle, nearbyKey, CommunicationRequestType.GetRecommendedPlaces, results, HttpStatusCode.OK);
		}

		/// <summary>
		/// Response for get nearby places
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnNearbyResult(object sender, ManagedDiscoveryEventArgs args)
		{
			string title = string.Empty;
			string nearbyKey = string.Empty;
			string genericNearby = string.Empty;
			Guid handle;
			PlacesRequestData data;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(sender as ManagedDiscoveryRequest);
				if (handle == Guid.Empty)
				{
					return;
				}
				this.placesApiRequests.TryGetValue(handle, out data);
				if (data != null)
				{
					data.AssociatedFields.TryGetValue("title", out title);
					data.AssociatedFields.TryGetValue("nearbyKey", out nearbyKey);
					data.AssociatedFields.TryGetValue("genericNearby", out genericNearby);
					data.Cleanup();
				}
				this.placesApiRequests.Remove(handle);
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				if (PlacesApiHelper.IsPlaceResultCodeAnOnlineCommunicationError(args.ResultStatus))
				{
					this.OnFailedResult(handle, title, CommunicationRequestType.GetPlacesNearby, CommunicationFailReason.CommunicationNoNetwork, HttpStatusCode.ServiceUnavailable);
				}
				else
				{
					this.OnFailedResult(handle, title, CommunicationRequestType.GetPlacesNearby, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				}
				return;
			}
			SearchResult[] results = PlacesApiHelper.PlacesApiSearchResultsToSearchResultArray(args.Results, LocationSource);
			// Store all results in the cache if they are not already in
			if (!string.IsNullOrEmpty(nearbyKey) && !this.cachedNearby.ContainsKey(nearbyKey))
			{
				this.cachedNearby.Add(nearbyKey, results);
			}
			PlaceCache.AddToCache(results);
			this.OnSuccessfulResult(handle, title, CommunicationRequestType.GetPlacesNearby, results, HttpStatusCode.OK);
			
			if (args.Results.Count != results.Length && genericNearby == "true")
			{
				// lets check also explores results
				ExploreResult[] exploreResults = PlacesApiHelper.PlacesApiSearchResultsToExploreResultArray(args.Results);
				if (exploreResults != null && exploreResults.Length > 0)
				{
					this.cachedNearbyExplore[nearbyKey] = exploreResults;
					this.OnSuccessfulResult(handle, title, CommunicationRequestType.GetExplorePlaces, exploreResults, HttpStatusCode.OK);
				}
			}
		}

		/// <summary>
		/// Response for get around me places
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnAroundResult(object sender, ManagedDiscoveryEventArgs args)
		{

			Guid handle;
			PlacesRequestData data;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(sender as ManagedDiscoveryRequest);
				if (handle == Guid.Empty)
				{
					return;
				}
				this.placesApiRequests.TryGetValue(handle, out data);
				if (data != null)
				{
					data.Cleanup();
				}
				this.placesApiRequests.Remove(handle);
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				this.OnFailedResult(handle, string.Empty, CommunicationRequestType.GetAroundMePlaces, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				return;
			}
			SearchResult[] results = PlacesApiHelper.PlacesApiSearchResultsToSearchResultArray(args.Results, LocationSource);
			PlaceCache.AddToCache(results);
			this.OnSuccessfulResult(handle, string.Empty, CommunicationRequestType.GetAroundMePlaces, results, HttpStatusCode.OK);
			if (args.Results.Count != results.Length)
			{
				// lets check also explores results
				ExploreResult[] exploreResults = PlacesApiHelper.PlacesApiSearchResultsToExploreResultArray(args.Results);
				if (exploreResults != null && exploreResults.Length > 0)
				{
					this.OnSuccessfulResult(handle, string.Empty, CommunicationRequestType.GetExplorePlaces, exploreResults, HttpStatusCode.OK);
				}
			}
		}

		/// <summary>
		/// Response for get explore places
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnExploreResult(object sender, ManagedDiscoveryEventArgs args)
		{
			Guid handle;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(sender as ManagedDiscoveryRequest);
				if (handle == Guid.Empty)
				{
					return;
				}
				placesApiRequests[handle].Cleanup();
				placesApiRequests.Remove(handle);
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				this.OnFailedResult(handle, string.Empty, CommunicationRequestType.GetExplorePlaces, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				return;
			}
			ExploreResult[] results = PlacesApiHelper.PlacesApiSearchResultsToExploreResultArray(args.Results);
			this.OnSuccessfulResult(handle, string.Empty, CommunicationRequestType.GetExplorePlaces, results, HttpStatusCode.OK);
		}

		/// <summary>
		/// Response for more media
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="args">The event arguments</param>
		private void OnMediaCollectionPageResultReady(object sender, ManagedMediaCollectionPageEventArgs args)
		{
			Type type = null;
			Guid handle;
			string typeString;
			lock (this.placesApiRequests)
			{
				handle = this.FindRequestGuid(sender as ManagedMediaCollectionPageRequest);
				if (handle == Guid.Empty)
				{
					return;
				}
				typeString = string.Empty;
				PlacesRequestData data;
				this.placesApiRequests.TryGetValue(handle, out data);
				if (data != null)
				{
					data.AssociatedFields.TryGetValue("type", out typeString);
					data.Cleanup();
				}
				this.placesApiRequests.Remove(handle);
				if (!string.IsNullOrEmpty(typeString))
				{
					type = Type.GetType(typeString);
				}
			}
			if (args.ResultStatus != ManagedResultStatusCode.Success)
			{
				this.OnFailedResult(handle, string.Empty, CommunicationRequestType.GetMorePlacePaginationCollection, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(args.ResultStatus), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(args.ResultStatus));
				return;
			}
			if (type == typeof(ImageContent))
			{
				var results = PlacesApiHelper.PlacesApiImageCollectionToImageContentCollection(args.MediaCollectionPage);
				this.OnSuccessfulResult(handle, string.Empty, CommunicationRequestType.GetMorePlacePaginationCollection, results, HttpStatusCode.OK);
			}
			else if (type == typeof(ReviewContent))
			{
				var results = PlacesApiHelper.PlacesApiReviewCollectionToReviewContentCollection(args.MediaCollectionPage);
				this.OnSuccessfulResult(handle, string.Empty, CommunicationRequestType.GetMorePlacePaginationCollection, results, HttpStatusCode.OK);
			}
			else if (type == typeof(EditorialContent))
			{
				var results = PlacesApiHelper.PlacesApiEditorialCollectionToEditorialContentCollection(args.MediaCollectionPage);
				this.OnSuccessfulResult(handle, string.Empty, CommunicationRequestType.GetMorePlacePaginationCollection, results, HttpStatusCode.OK);
			}
		}

		/// <summary>
		/// Callback from phone restoring system that application is coming to foreground. Restore some service states.
		/// </summary>
		/// <param name="sender">ignore.</param>
		/// <param name="e">ignore</param>
		private void OnApplicationActivated(object sender, ActivatedEventArgs e)
		{
			SearchCache.Restore(null);
			PlaceCache.Restore();
			this.RestoreTombstone();
			if (this.PlacesApi != null)
			{
				this.PlacesApi.DefaultRequestParameters.ConnectivityMode = this.GetSearchConnectivityMode();
			}
		}

		/// <summary>
		/// Callback from phone tombstoning system that application is closing.
		/// </summary>
		/// <param name="sender">ignore.</param>
		/// <param name="e">ignore</param>
		private void OnApplicationClosing(object sender, ClosingEventArgs e)
		{
			this.SaveRecentPlacesList();
		}

		/// <summary>
		/// Callback from phone tombstoning system that application is going to the background. Save some service states
		/// in isolated storage for later resume.
		/// </summary>
		/// <param name="sender">ignore.</param>
		/// <param name="e">ignore</param>
		private void OnApplicationDeactivated(object sender, DeactivatedEventArgs e)
		{
			SearchCache.Tombstone();
			PlaceCache.Tombstone();
			this.SaveTombstone();
			this.SaveRecentPlacesList();
		}

		/// <summary>
		/// Occurs when the network connection state changes, we need to apply the new state to the current places api request
		/// </summary>
		/// <param name="sender">Irrelevant</param>
		/// <param name="e">Irrelevant</param>
		private void OnNetworkConnectivityChanged(object sender, EventArgs e) 
		{
			if (this.PlacesApi != null)
			{
				this.PlacesApi.DefaultRequestParameters.ConnectivityMode = this.GetSearchConnectivityMode();
			}
		}
		#endregion Callbacks

		#region Helpers

		/// <summary>
		/// Initializes the places api.
		/// </summary>
		private void InitializePlacesApi()
		{
			lock (this.updateSyncRoot)
			{
				this.IsInitializationInProgress = true;
			}

			ManagedRequestParameters requestParams = new ManagedRequestParameters()
			{
				ApplicationId = Application.Current.Resources.GetResource("AppID", "0"),
				ApplicationCode = Application.Current.Resources.GetResource("AppToken", "0"),
				ConnectivityMode = this.GetSearchConnectivityMode(),
				TextFormat = ManagedTextFormat.Html, // the service provides its data as html
				DesiredResultCount = PlaceService.PlacesApiDefaultDesiredResultsCount,
				Timeout = PlaceService.PlacesApiRequestTimeout,
				CookieSupport = trackingCookieMode
			};

			this.PlacesApi = new ManagedPlacesApi(requestParams);
			string baseUrl = Helper.GetServer(Application.Current.Resources, "PlacesServiceURL");
			if (!string.IsNullOrEmpty(baseUrl))
			{
				this.PlacesApi.SetPlacesApiServerUrl(baseUrl);
			}
			string iconBaseUrl = Helper.GetServer(Application.Current.Resources, "PlacesIconBaseUrl");
			if (!string.IsNullOrEmpty(iconBaseUrl))
			{
				this.PlacesApi.PlacesAssetsServerUrl = iconBaseUrl;
			}

			this.UpdateManager = this.PlacesApi.CreateUpdateManager();
			this.UpdateManager.AddTheme("wp8_maps");
			this.UpdateManager.AddMappingsPackage("venuemaps-categories");

			this.PlacesAssetsInstaller = new PlacesAssetsInstaller(this.UpdateManager);

			if (this.PlacesAssetsInstaller.IsNewerAssetsPackageReady)
			{
				this.PlacesAssetsInstaller.PackageAssetsInstallationCompleted += (o, status) =>
	            {
	                this.PlacesAssetsInstaller.CheckForUpdatesCompleted += this.OnCheckForUpdatesCompleted;
	                this.PlacesAssetsInstaller.CheckForUpdates();
	            };

	            this.PlacesAssetsInstaller.InstallPackageAssetsAsync();
			}
	        else
	        {
	            this.PlacesAssetsInstaller.CheckForUpdatesCompleted += this.OnCheckForUpdatesCompleted;
	            this.PlacesAssetsInstaller.CheckForUpdates();
	        }
		}

		/// <summary>
		/// Called when the check for update are completed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The event argument.</param>
		private void OnCheckForUpdatesCompleted(object sender, EventArgs e)
		{
			this.PlacesAssetsInstaller.CheckForUpdatesCompleted -= this.OnCheckForUpdatesCompleted;

			lock (this.updateSyncRoot)
			{
				this.IsInitializationInProgress = false;
				this.RaiseInitializationCompleted();
			}
		}

		/// <summary>
		/// Occurs when initialization of the service has been completed.
		/// </summary>
		private void RaiseInitializationCompleted()
		{
			EventHandler handler = this.InitializationCompleted;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		#endregion Helpers

		#region Request Management

		/// <summary>
		/// Adds a Places API request to the Places Service requests collection and starts it using the Places API facilities.
		/// </summary>
		/// <param name="handle">
		/// The Guid handle used for identifying the current request which will be published back in the application callbacks
		/// </param>
		/// <param name="request">
		/// The Places API request used for getting a new result set from the Places API service.
		/// </param>
		/// <param name="query">
		/// The source text which resulted in the creation of the current request.
		/// </param>
		/// <param name="requestType">
		/// The type of Places API request we are trying to queue.
		/// </param>
		/// <param name="stateManagementDelegate">
		/// The function to be called when a request state has been changed.
		/// Request state changes include, creation, retry and cleanup.
		/// </param>
		/// <param name="associatedFields">A bunch of key value pair of data used when the places request completes</param>
		/// <param name="analytics">The analytics tracking details.</param>
		private void AddRequest(Guid handle, ManagedPlacesRequest request, PlacesRequestData.StateManagementDelegate stateManagementDelegate, Dictionary<string, string> associatedFields, CommunicationRequestType requestType, string query, object analytics = null)
		{
			PlacesRequestData data;
			ManagedResultStatusCode result;

			lock (this.placesApiRequests)
			{
				data = new PlacesRequestData(request, stateManagementDelegate) { Type = requestType, QueryString = query };
				if (associatedFields != null)
				{
					foreach (var pair in associatedFields)
					{
						data.AssociatedFields.Add(pair.Key, pair.Value);
					}
				}
				this.placesApiRequests.Add(handle, data);
				result = request.BeginRequest();
				if (result != ManagedResultStatusCode.Success)
				{
					if (result == ManagedResultStatusCode.RetryLaterBackOff)
					{
						data.Retry();
					}
					else
					{
						this.placesApiRequests.Remove(handle);
						this.OnFailedResult(handle, query, requestType, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(result), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(result));
						return;
					}
				}
				FireRequestQueued(this, CommunicationResultArgs.GetStartRequestArguments(handle, query, requestType, analytics));
			}
		}

		/// <summary>
		/// Retries a particular Places API request
		/// </summary>
		/// <param name="request">
		/// The places request to retry.
		/// </param>
		private void RetryRequest(ManagedPlacesRequest request)
		{
			if (request == null)
			{
				return;
			}
			lock (this.placesApiRequests)
			{
				ManagedResultStatusCode result = request.BeginRequest();
				if (result != ManagedResultStatusCode.Success)
				{
					Guid requestOwnerId = this.FindRequestGuid(request);
					if (requestOwnerId != Guid.Empty)
					{
						PlacesRequestData requestData = this.placesApiRequests[requestOwnerId];
						if (requestData != null)
						{
							if (result == ManagedResultStatusCode.RetryLaterBackOff && (DateTime.Now.Subtract(requestData.StartTime).TotalSeconds < PlaceService.PlacesApiRequestRetryTimeout))
							{
								requestData.Retry();
							}
							else
							{
								this.placesApiRequests.Remove(requestOwnerId);
								requestData.Cleanup();
								this.OnFailedResult(requestOwnerId, requestData.QueryString, requestData.Type, PlacesApiHelper.PlaceResultCodeToCommunicationFailReason(result), PlacesApiHelper.PlaceResultCodeToHttpStatusCode(result));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Helper function for determining the owner of a given Places API request
		/// </summary>
		/// <param name="request">
		/// The Places API request instance to search for.
		/// </param>
		/// <returns>
		/// The guid owner of the request or Guid.Emty otherwise.
		/// </returns>
		private Guid FindRequestGuid(ManagedPlacesRequest request)
		{
			return this.placesApiRequests.Cast<KeyValuePair<Guid, PlacesRequestData>>().Where(requestPair => requestPair.Value.Request == request).FirstOrDefault().Key;
		}

		/// <summary>
		/// Adds analytics tracking information to a managed places request object
		/// </summary>
		/// <param name="request">The managed places request object</param>
		/// <param name="analyticsContent">The analytics information to be added to the managed places request object</param>
		private void AddAnalyticsContentToRequest(ManagedPlacesRequest request, AnalyticsContent analyticsContent)
		{
			if (request != null && analyticsContent != null)
			{
				request.RequestParameters.AddCustomHeader("X-NoSE-Client-RequestID", analyticsContent.RequestId);
				request.RequestParameters.AddCustomHeader("X-NoSE-Client-UserID", analyticsContent.UserId);
				request.RequestParameters.AddCustomHeader("X-NoSE-Referer", analyticsContent.Referer);            
			}
		}

		/// <summary>
		/// Returns the correct search connectivity mode to use for Places Requests
		/// </summary>
		/// <returns>The correct search connectivity mode to use for Places Requests</returns>
		private ManagedConnectivityMode GetSearchConnectivityMode() 
		{
			return NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.Online ? ManagedConnectivityMode.Online : ManagedConnectivityMode.Offline;
		}
		#endregion Request Management

		#region Response setup and cleanup for the managed places api

		/// <summary>
		/// Sets or cleans up the event handlers for the given text suggestions request
		/// </summary>
		private void SuggestionsRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedTextSuggestionRequest request = req as ManagedTextSuggestionRequest;
			if (request != null)
			{
				switch (state)
				{
					case PlacesRequestData.State.Created:
						request.ResultReady += this.OnTextSuggestionsResult;
						break;
					case PlacesRequestData.State.Cleanup:
						request.ResultReady -= this.OnTextSuggestionsResult;
						break;
					case PlacesRequestData.State.Retry:
						this.RetryRequest(request);
						break;
				}
			}
		}

		/// <summary>
		/// Multi suggestions request management
		/// </summary>
		private void MultiSuggestionsRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedTextSuggestionRequest request = req as ManagedTextSuggestionRequest;
			if (!object.ReferenceEquals(request, this.placesApiSuggestionsRequest))
			{
				return;
			}

			if (state == PlacesRequestData.State.Retry)
			{
				this.RetryRequest(req);
			}
		}

		/// <summary>
		/// Sets or cleans up the event handlers for the given search request
		/// </summary>
		private void SearchRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedDiscoveryRequest request = req as ManagedDiscoveryRequest;
			if (request != null)
			{
				switch (state)
				{
					case PlacesRequestData.State.Created:
						request.ResultReady += this.OnSearchResult;
						break;
					case PlacesRequestData.State.Cleanup:
						request.ResultReady -= this.OnSearchResult;
						break;
					case PlacesRequestData.State.Retry:
						this.RetryRequest(request);
						break;
				}
			}
		}

		/// <summary>
		/// Sets or cleans up the event handlers for the given recommended request
		/// </summary>
		private void RecommendedRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedDiscoveryRequest request = req as ManagedDiscoveryRequest;
			if (request != null)
			{
				switch (state)
				{
					case PlacesRequestData.State.Created:
						request.ResultReady += this.OnRecommendedPlacesResult;
						break;
					case PlacesRequestData.State.Cleanup:
						request.ResultReady -= this.OnRecommendedPlacesResult;
						break;
					case PlacesRequestData.State.Retry:
						this.RetryRequest(request);
						break;
				}
			}
		}

		/// <summary>
		/// Sets or cleans up the event handlers for the given explore request
		/// </summary>
		private void ExploreRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedDiscoveryRequest request = req as ManagedDiscoveryRequest;
			if (request != null)
			{
				switch (state)
				{
					case PlacesRequestData.State.Created:
						request.ResultReady += this.OnExploreResult;
						break;
					case PlacesRequestData.State.Cleanup:
						request.ResultReady -= this.OnExploreResult;
						break;
					case PlacesRequestData.State.Retry:
						this.RetryRequest(request);
						break;
				}
			}
		}

		/// <summary>
		/// Sets or cleans up the event handlers for the given nearby request
		/// </summary>
		private void NearbyRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedDiscoveryRequest request = req as ManagedDiscoveryRequest;
			if (request != null)
			{
				switch (state)
				{
					case PlacesRequestData.State.Created:
						request.ResultReady += this.OnNearbyResult;
						break;
					case PlacesRequestData.State.Cleanup:
						request.ResultReady -= this.OnNearbyResult;
						break;
					case PlacesRequestData.State.Retry:
						this.RetryRequest(request);
						break;
				}
			}
		}

		/// <summary>
		/// Sets or cleans up the event handlers for the given around request
		/// </summary>
		private void AroundRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedDiscoveryRequest request = req as ManagedDiscoveryRequest;
			if (request != null)
			{
				switch (state)
				{
					case PlacesRequestData.State.Created:
						request.ResultReady += this.OnAroundResult;
						break;
					case PlacesRequestData.State.Cleanup:
						request.ResultReady -= this.OnAroundResult;
						break;
					case PlacesRequestData.State.Retry:
						this.RetryRequest(request);
						break;
				}
			}
		}

		/// <summary>
		/// Sets or cleans up the event handlers for the given media collection request
		/// </summary>
		private void MediaCollectionRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedMediaCollectionPageRequest request = req as ManagedMediaCollectionPageRequest;
			if (request != null)
			{
				switch (state)
				{
					case PlacesRequestData.State.Created:
						request.ResultReady += this.OnMediaCollectionPageResultReady;
						break;
					case PlacesRequestData.State.Cleanup:
						request.ResultReady -= this.OnMediaCollectionPageResultReady;
						break;
					case PlacesRequestData.State.Retry:
						this.RetryRequest(request);
						break;
				}
			}
		}

		/// <summary>
		/// Sets or cleans up the event handlers for the given place details request
		/// </summary>
		private void PlaceDetailsRequestManagement(ManagedPlacesRequest req, PlacesRequestData.State state)
		{
			ManagedPlaceDetailsRequest request = req as ManagedPlaceDetailsRequest;
			if (request != null)
			{
				switch (state)
				{
					case PlacesRequestData.State.Created:
						request.ResultReady += this.OnPlaceDetailsResult;
						break;
					case PlacesRequestData.State.Cleanup:
						request.ResultReady -= this.OnPlaceDetailsResult;
						break;
					case PlacesRequestData.State.Retry:
						this.RetryRequest(request);
						break;
				}
			}
		}
		#endregion Response setup and cleanup for the managed places api
	}
}
