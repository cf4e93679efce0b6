using System.Threading.Tasks;
namespace HERE.Analytics
{
	/// <summary>
	/// Reverse geocoding service.
	/// </summary>
	public interface IReverseGeocodingService<TGeoCoord>
	{
        /// <summary>
        /// Reverses the geocode location.
        /// </summary>
        /// <returns>
        /// The geocode location.
        /// </returns>
        /// <param name="coordinate">Geo location.</param>
        System.Threading.Tasks.Task<HERE.Analytics.Model.Location> ReverseGeocodeLocationAsync(TGeoCoord coordinate, System.Threading.CancellationToken cancellationToken);
	}
}
