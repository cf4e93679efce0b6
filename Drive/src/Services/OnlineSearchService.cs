/*
 * Searches a web endpoint by filling a URI pattern with language, coordinates, encoded query,
 * result cap and map data version. The response is downloaded with a WebClient and the stream is
 * handed to a parser supplied by the caller. Each Search first cancels any busy earlier download,
 * creates a new client and adds analytics headers. It returns a result that carries the request id
 * sent in those headers. An exception during download or parsing is reported as a connection error
 * with an empty result array.
 */
using System;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Drive.Utils;

namespace Drive.Services
{
	public class OnlineSearchService<T> : IInternalSearchService<T>
	{
		private readonly uint maxItemsCount;
		private readonly string uriPattern;
		private readonly string mapDataVersion;
		private readonly Func<System.IO.Stream, T[]> parser;
		private WebClient client;

		public OnlineSearchService(string uriPattern, uint maxItemsCount, Func<System.IO.Stream, T[]> parser, string mapDataVersion)
		{
			this.mapDataVersion = mapDataVersion;
			this.uriPattern = uriPattern;
			this.maxItemsCount = maxItemsCount;
			this.parser = parser;
		}

		public async Task<SearchResult<T>> Search(string searchTerm, GeoCoordinate searchCenter, string refererRequestId)
		{
			// The client field is replaced below, so a busy earlier download is cancelled first
			// rather than left running without a reference.
			Cancel();

			var uri = CreateUri(searchTerm, searchCenter);

			client = new WebClient();
			var result = new SearchResult<T>
			{
				RequestId = PrepareAnalyticsHeaders(client, searchCenter, refererRequestId),
				Query = searchTerm,
				SearchResults = new T[0],
			};

			try
			{
				var args =  await client.DownloadStreamTaskAsync(uri);
				// A cancelled download leaves the empty array in place and Error unset, so callers
				// see no results rather than a failure.
				if (!args.Cancelled) 
				{
					result.SearchResults = this.parser.Invoke(args.Result);
				} 
			}
			catch (Exception)
			{
				result.Error = SearchDoneError.ConnectionError;
			}

			return result;
		}

		public void Cancel()
		{
			if (client != null && client.IsBusy)
			{
				client.CancelAsync();
			}
		}

		static string FormatUrl(string url, string language, GeoCoordinate position, string query, uint maxCount, string mapDataVersion)
		{
			var lat = position.Latitude.ToString(CultureInfo.InvariantCulture);
			var lon = position.Longitude.ToString(CultureInfo.InvariantCulture);

			// The placeholders are filled in this order: {0} language, {1} latitude, {2}
			// longitude, {3} query, {4} count, {5} map data version. Invariant culture keeps a
			// decimal point, so 52.5 is never written as "52,5".
			return string.Format(url, language, lat, lon, query, maxCount, mapDataVersion);
		}

		static string GetSearchLanguageCode()
		{
			var langCode = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			var culture = CultureInfo.CurrentUICulture.Name;
			// When the two-letter code is listed as unsupported, the parent culture's name is used
			// instead, so a name such as fr-CA would become fr.
			if (LanguageISOCodes.UnsupportedLangCodes.Contains(langCode))
			{
				culture = CultureInfo.CurrentUICulture.Parent.Name;
			}
			return culture;
		}

		private Uri CreateUri(string searchTerm, GeoCoordinate searchCenter)
		{
			searchTerm = HttpUtility.UrlEncode(searchTerm);
			string culture = GetSearchLanguageCode();
			var requestId = Drive.Utils.AnalyticsIdHelper.GetRequestId();
			var uriString = FormatUrl(uriPattern, culture, searchCenter, searchTerm, maxItemsCount, mapDataVersion);
			var uri = new Uri(uriString);
			return uri;
		}

		private string PrepareAnalyticsHeaders(WebClient request, GeoCoordinate searchCenter, string refererRequestId = null)
		{
			// Headers to measure impressions
			var userId = AnalyticsIdHelper.GetUserId();
			request.Headers["X-NoSE-Client-UserID"] = userId;
			var requestId = AnalyticsIdHelper.GetRequestId();
			request.Headers["X-NoSE-Client-RequestID"] = requestId;

			if (searchCenter != null)
			{
				var lat = searchCenter.Latitude.ToString(CultureInfo.InvariantCulture);
				var lon = searchCenter.Longitude.ToString(CultureInfo.InvariantCulture);
				// For example, a center of 52.5, 13.4 with an accuracy of 20 gives
				// "geo:52.5,13.4;u=20". A NaN accuracy drops the ";u=" part.
				var geo = string.Format("geo:{0},{1}", lat, lon);
				if (!double.IsNaN(searchCenter.HorizontalAccuracy))
				{
					geo += ";u=" + searchCenter.HorizontalAccuracy.ToString(CultureInfo.InvariantCulture);
				}
				request.Headers["geolocation"] = geo;
			}

			if (refererRequestId != null)
			{
				request.Headers["X-NoSE-Referer"] = refererRequestId;
			}

			// This is the same id sent in the request-id header. A caller can pass it back as
			// refererRequestId on a follow-up search.
			return requestId;
		}
	}
}
