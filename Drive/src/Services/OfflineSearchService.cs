/*
 * Runs a place search on an on-device finder and turns its results into destinations. Search
 * builds a geocode request around the given center, waits for the finder's result event that
 * matches that request, then converts each returned location. When a location has no place name,
 * its address is looked up by offline reverse geocoding. Finder error codes are mapped onto search
 * errors. Cancel stops pending work on both the finder and the reverse geocoder.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Drive.Entities;
using Drive.Factories.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;

namespace Drive.Services
{
	public class OfflineSearchService : IInternalSearchService<Destination>
	{
		private readonly uint searchRadius;
		private readonly uint maxItemsCount;
		private readonly IFinder finder;
		private readonly IReverseGeoCoder reverseGeoCoder;

		public OfflineSearchService(uint maxItemsCount, uint searchRadius, INmaaProvider nmaFactroy, IServiceFactory serviceFactory)
		{
			finder = nmaFactroy.CreateFinder();
			reverseGeoCoder = serviceFactory.CreateReverseGeoCoder();
			this.maxItemsCount = maxItemsCount;
			this.searchRadius = searchRadius;
		}

		public async Task<SearchResult<Destination>> Search(string searchTerm, GeoCoordinate searchCenter, string refererRequestId)
		{
			// The radius and the result cap come from the constructor, and the caller's center is
			// converted to the finder's coordinate type.
			var request = new PlaceGeocodeRequest(
				searchType: SearchType.Automatic,
				searchTerm: searchTerm,
				searchCategory: "",
				searchAreaType: PlaceSearchType.User,
				searchAreaCenter: GeoHelper.ToNMAACoordinates(searchCenter),
				searchRadius: searchRadius,
				maxResultsCount: maxItemsCount,
				desiredDetailsData: false,
				sessionID: 0);

			// Only a result whose Id equals this request's Id is accepted, so results for other
			// requests raised on the same finder event are ignored.
			var resultArgs = await AsyncHelper.ExecuteAsync<IFinder, IFinderResultArgs>(
				finderResultArgs => finderResultArgs.Id == request.Id,
				() => finder.DoRequest(request),
				handler => this.finder.ResultAvailableEvent += handler,
				handler => this.finder.ResultAvailableEvent -= handler);

			var searchResult = await CreateResultingDestinations(resultArgs, searchTerm);
			return searchResult;
		}

		public void Cancel()
		{
			finder.CancelAll();
			reverseGeoCoder.CancelAll();
		}

		private async Task<SearchResult<Destination>> CreateResultingDestinations(IFinderResultArgs finderResultArgs, string searchTerm)
		{
			var destinations = new List<Destination>();

			// Locations are converted one after another, with each reverse geocode awaited before
			// the next starts, so destinations keep the finder's order.
			foreach (var location in finderResultArgs.Results)
			{
				var destination = await ConvertToDestination(location, reverseGeoCoder);
				destinations.Add(destination);
			}

			var searchResult = new SearchResult<Destination>
			{
				SearchResults = destinations.ToArray(),
				Query = searchTerm,
				Error = ConvertFinderError(finderResultArgs.ErrorCode)
			};
			return searchResult;
		}

		private static async Task<Destination> ConvertToDestination(ILocation location, IReverseGeoCoder reverseGeoCoder)
		{
			var destination = LocationHelper.ConvertToDestination(location);

			//If the searcher does not come with a place name, we get it from the reverse geocoder
			if (string.IsNullOrEmpty(location.PlaceName))
			{
				var placeCoordinate = GeoHelper.ToSystemCoordinates(location.GeoCoordinate);
				var reverseGeocodeResult = await reverseGeoCoder.ReverseGeoCode(
					placeCoordinate,
					ReverseGeocodingMode.Offline,
					10000);

				// If the lookup yields no destination, the address produced from the finder's
				// location is kept.
				if (reverseGeocodeResult.Destination != null)
				{
					destination.Address = reverseGeocodeResult.Destination.Address;
				}
			}
			return destination;
		}

		private static SearchDoneError ConvertFinderError(FinderError finderError)
		{
			// Any finder error other than NoError or RequestCanceled falls through to
			// ConnectionError.
			SearchDoneError result = SearchDoneError.ConnectionError;

			switch (finderError)
			{
				case FinderError.NoError:
					result = SearchDoneError.NoError;
					break;
				case FinderError.RequestCanceled:
					result = SearchDoneError.UserCancelled;
					break;
			}
			return result;
		}
	}
}
