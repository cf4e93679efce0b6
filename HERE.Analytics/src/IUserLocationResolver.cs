using System.Threading;
using System.Threading.Tasks;
using HERE.Analytics.Model;

namespace HERE.Analytics
{
    /// <summary>
    /// User location serivce.
    /// </summary>
    public interface IUserLocationResolver
    {
        /// <summary>
        /// whether or not the resolver is running 
        /// </summary>
        bool Running { get; set; }

        /// <summary>
        /// Gets the current user location and returns a Location (geo coordinates + reverse geocodess)
        /// Must deal with cancellationToken when locks are involved. 
        /// </summary>
        /// <returns>The current user location.</returns>
        Task<Location> RetrieveUserLocationAsync(CancellationToken cancellationToken);
    }

    /// <summary>
    /// User location serivce generic Base class, handle all generic logic
    /// </summary>
    public interface IUserLocationService<TGeoCoord> where TGeoCoord : class
    {

        /// <summary>
        /// Gets the current location.
        /// </summary>
        /// <returns>
        /// The current location.
        /// </returns>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task<TGeoCoord> GetCurrentLocationAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Calculates the distance between 2 geo positions.
        /// </summary>
        /// <returns>
        /// The distance in meters.
        /// </returns>
        /// <param name="startPoint">Start point.</param>
        /// <param name="endPoint">End point.</param>
        double CalculateDistanceMeters(TGeoCoord startPoint, TGeoCoord endPoint);
    }
}
