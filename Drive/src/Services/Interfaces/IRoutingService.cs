/*
 * Computes routes asynchronously, either directly or through one stopover, with optional addresses
 * for the start and end points.
 */
using Drive.Entities;
using System.Device.Location;
using System.Threading.Tasks;

namespace Drive.Services.Interfaces
{
    public interface IRoutingService
    {
        Task<RoutingArgs> CalculateRoute(GeoCoordinate startPoint, GeoCoordinate endPoint, Address startPointAddress = null, Address endPointAddress = null);

        /// <summary>
        /// Matches the two-point overload, with a stopover coordinate placed between start and end.
        /// </summary>
        Task<RoutingArgs> CalculateRoute(GeoCoordinate startPoint, GeoCoordinate stopover, GeoCoordinate endPoint, Address startPointAddress = null, Address endPointAddress = null);

        void CancelCalculation();
    }
}
