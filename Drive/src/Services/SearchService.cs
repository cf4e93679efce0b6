using System;
using System.Device.Location;
using System.Linq;
using System.Threading.Tasks;
using Drive.Services.Interfaces;
using Drive.Entities;
using Drive.Utils;

namespace Drive.Services
{
    /// <summary>
    /// The host for the search services. Abstracts all the internals about who's providing the results
    /// All caller code is expected to run asynchronously
    /// </summary>
    public class SearchService : ISearchService
    {
        /// <summary>
        /// Used unless ApplicationService.IsChinaVariant is true, which picks the URL below
        /// instead.
        /// </summary>
        private const string SEARCH_SERVER_URL = "https://search.example";
        private const string SEARCH_SERVER_URL_CN = "http://search-cn.example";
        /// <summary>
        /// Composite format with six slots; the search clients fill them, so the order la, lat,
        /// lon, q, to, mapsVersion must match what they pass.
        /// </summary>
        private const string SEARCH_PATH = "/NOSe/json?vi=where&re=1&la={0}&dv=wp7Drive&of=0&lat={1}&lon={2}&q={3}&to={4}&mapsVersion=nlp-hybrid:{5}";
        /// <summary>
        /// Appended after the full search path, so suggestions hit the same endpoint and query as
        /// searches plus this one flag.
        /// </summary>
        private const string SUGGESTION_PATH_PARAM = "&lh=1";

        private const int MAX_SEARCH_RESULTS_COUNT = 20;
        private const int MAX_SUGGESTIONS_COUNT = 10;
        /// <summary>
        /// Only the offline client takes a radius; online searches are bounded by the server.
        /// </summary>
        private const int OFFLINE_SEARCH_RADIOUS_METERS = 20000;

        private IAnalyticsService analytics;
        private IInternalSearchService<string> suggestionsClient;
        private IInternalSearchService<Destination> onlineSearchClient;
        private IInternalSearchService<Destination> offlineSearchClient;

        /// <summary>
        /// Reads ApplicationContext.Services, so building this from inside the factory's Search
        /// getter also creates Analytics there if it does not exist yet.
        /// </summary>
        public SearchService()
        {
            string baseUrl = ApplicationService.IsChinaVariant ? SEARCH_SERVER_URL_CN : SEARCH_SERVER_URL;
            string searchUrl = baseUrl + SEARCH_PATH;
            // Suggestions differ from full search only by the extra query parameter and their
            // lower result cap of 10 instead of 20.
            string suggestionsUrl = searchUrl + SUGGESTION_PATH_PARAM;

            this.suggestionsClient = new OnlineSearchService<string>(suggestionsUrl, MAX_SUGGESTIONS_COUNT, SearchResultsParser.ParseSuggestions, ApplicationService.NmaaRuntime.MapVersion);
            this.onlineSearchClient = new OnlineSearchService<Destination>(searchUrl, MAX_SEARCH_RESULTS_COUNT, SearchResultsParser.ParseSearchResults, ApplicationService.NmaaRuntime.MapVersion);
            this.offlineSearchClient = new OfflineSearchService(MAX_SEARCH_RESULTS_COUNT, OFFLINE_SEARCH_RADIOUS_METERS, ApplicationContext.Nmaa, ApplicationContext.Services);
            this.analytics = ApplicationContext.Services.Analytics;
        }


        /// <summary>
        /// Cancels ongoing search operation.
        /// </summary>
        public void CancelSearch()
        {
            // Both clients are cancelled because the caller may not know which one the last Search
            // call used; the suggestions client is left alone and has its own StopSuggestions.
            this.onlineSearchClient.Cancel();
            this.offlineSearchClient.Cancel();
        }

        /// <summary>
        /// Get all suggestions from the search API
        /// </summary>
        /// <param name="searchTerm">The term to search for</param>
        /// <param name="searchCenter">Coordinates bounding the request</param>
        public async Task<SearchResult<string>> GetSuggestions(string searchTerm, GeoCoordinate searchCenter)
        {
            // Suggestions never pass a referer request id.
            return await this.suggestionsClient.Search(searchTerm, searchCenter, null);
        }

        /// <summary>
        /// Cancels ongoing suggestions request
        /// </summary>
        public void StopSuggestions()
        {
            this.suggestionsClient.Cancel();
        }

        /// <summary>
        /// Gets the search result from API.
        /// </summary>
        /// <param name="searchTerm">The search term user used to search.</param>
        /// <param name="searchCenter">Center position to be used for searching.</param>
        /// <param name="online">Indicates if searching should be executed online.</param>
        /// <param name="refererRequestId">Referer search request id to be passed as header.</param>
        /// <returns>Returns the parsed result from Search API</returns>
        public async Task<SearchResult<Destination>> Search(string searchTerm,
                                                            GeoCoordinate searchCenter,
                                                            bool online,
                                                            string refererRequestId = null)
        {
            // Offline results are returned without an analytics event; only online queries are
            // logged.
            if(!online)
            {
                return await this.offlineSearchClient.Search(searchTerm, searchCenter, refererRequestId);
            }

            var searchResult = await this.onlineSearchClient.Search(searchTerm, searchCenter, refererRequestId);
            // Logged after the await, so a search that throws or is cancelled with an exception
            // records no event.
            this.analytics.LogEvent("SearchQuery", Constants.ParamProperties.OTHER,
                "X-NoSE-Client-RequestID", searchResult.RequestId);
            return searchResult;
        }
    }
}
