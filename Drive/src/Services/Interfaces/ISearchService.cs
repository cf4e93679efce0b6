/*
 * Searches destinations around a center, online or not, and fetches string suggestions; each of
 * these has its own stop call.
 */
using Drive.Entities;
using System.Device.Location;
using System.Threading.Tasks;

namespace Drive.Services.Interfaces
{
    public interface ISearchService
    {
        Task<SearchResult<Destination>> Search(string searchTerm, GeoCoordinate searchCenter, bool online, string refererRequestId = null);

        void CancelSearch();

        Task<SearchResult<string>> GetSuggestions(string searchTerm, GeoCoordinate searchCenter);

        void StopSuggestions();
    }
}
