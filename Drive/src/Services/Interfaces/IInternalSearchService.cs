/*
 * Generic search that returns SearchResult<T> for a term around a center point, together with a
 * matching Cancel call.
 */
using System.Device.Location;
using System.Threading.Tasks;

namespace Drive.Services.Interfaces
{
    public interface IInternalSearchService<T> 
    {
        Task<SearchResult<T>> Search (string searchTerm, GeoCoordinate searchCenter, string refererRequestId);

        void Cancel ();
    }
}
