#region Using directives

using System;
using System.Threading.Tasks;
using Drive.Entities;
using Nokia.CALTATO;

#endregion

namespace Drive.Utils
{
    /// <summary>
    /// Provides extension methods for the IMyRoute class.
    /// </summary>
    public static class MyRouteExtensions
    {
        /// <summary>
        /// Pulls the latest commute data for the given IMyRoute instance from
        /// the remote service.
        /// </summary>
        public static async Task<MyRouteError> PullAsync(this IMyRoute myRoute)
        {
            // Wraps the event-based Pull/PullCompleted pair in a task; the handler is attached
            // before Pull is called and detached afterwards, and the first result ends it, a
            // result other than MyRouteError.None being a failure the caller handles.
            return await AsyncHelper.ExecuteAsync<MyRouteError>(
                () => myRoute.Pull(),
                handler => myRoute.PullCompleted += handler,
                handler => myRoute.PullCompleted -= handler);
        }

        /// <summary>
        /// Pushes the updated commute data of the given IMyRoute instance to the
        /// remote service.
        /// </summary>
        public static async Task<MyRouteError> PushAsync(this IMyRoute myRoute)
        {
            return await AsyncHelper.ExecuteAsync<MyRouteError>(
                () => myRoute.Push(),
                handler => myRoute.PushCompleted += handler,
                handler => myRoute.PushCompleted -= handler);
        }

        /// <summary>
        /// Pushes the deletion of the given IMyRoute instance to the remote service.
        /// </summary>
        public static async Task<MyRouteError> DeleteRemoteDataAsync(this IMyRoute myRoute)
        {
            return await AsyncHelper.ExecuteAsync<MyRouteError>(
                () => myRoute.DeleteRemoteData(),
                handler => myRoute.DeleteRemoteDataCompleted += handler,
                handler => myRoute.DeleteRemoteDataCompleted -= handler);
        }

        /// <summary>
        /// Cancels the current Push or Pull request.
        /// </summary>
        public static async Task<MyRouteError> CancelSynchronizeAsync(this IMyRoute myRoute)
        {
            // The predicate is inverted compared with the other calls here, so for a cancel the
            // completion counts as a success only when the error is not MyRouteError.None.
            return await AsyncHelper.ExecuteAsync<MyRouteError>(
                error => error != MyRouteError.None,
                () => myRoute.CancelSynchronize(),
                handler => myRoute.SynchronizeCanceled += handler,
                handler => myRoute.SynchronizeCanceled -= handler);
        }

        /// <summary>
        /// Create commute data
        /// </summary>
        public static async Task<ICommuteCreatedArgs> CreateCommuteAsync(this IMyRoute myRoute, IMyPlace startPlace, IMyPlace endPlace, long startTime)
        {
            // Success here is judged by UserCreatedCommute on the event args rather than by an
            // error code.
            return await AsyncHelper.ExecuteAsync<ICommuteCreatedArgs>(
                args => args.UserCreatedCommute,
                () => myRoute.CreateCommute(startPlace, endPlace, startTime),
                handler => myRoute.CommuteCreated += handler,
                handler => myRoute.CommuteCreated -= handler);
        }

        /// <summary>
        /// Converts the IAddress to an Address.
        /// </summary>
        /// <param name="input">The IAddress instance.</param>
        /// <returns>An equivalent Address.</returns>
        public static Drive.Entities.Address ToDriveAddress(this IAddress input)
        {
            var address = new Drive.Entities.Address
            {
                City = input.City,
                Country = input.Country,
                CountryCode = string.IsNullOrEmpty(input.CountryCode) ? null : input.CountryCode,
                County = input.County,
                District = input.District,
                HouseNumber = input.House,
                PostCode = input.PostalCode,
                StateCode = input.StateCode,
                StreetName = input.Street,
                Township = input.Neighborhood
            };

            return address;
        }

        /// <summary>
        /// Converts the IMyPlace to a Destination.
        /// </summary>
        /// <param name="iMyPlace">The IMyPlace instance.</param>
        /// <returns>An equivalent Destination.</returns>
        public static Drive.Entities.Destination ToDriveDestination(this IMyPlace iMyPlace)
        {
            var destination = new Drive.Entities.Destination();
            destination.Position = iMyPlace.Coordinates.ToSystemCoordinates();
            destination.Address = iMyPlace.Address.ToDriveAddress();
            // Without a saved name the destination falls back to the favorites service's
            // undefined-favorite title and is typed "Unknown".
            var hasMyPlaceName = !string.IsNullOrEmpty(iMyPlace.Name);
            destination.CustomTitle = hasMyPlaceName ? iMyPlace.Name : FavoritesHelper.GetUndefinedFavoriteTitle(ApplicationContext.Services.FavoritesService);
            if (!hasMyPlaceName)
            {
                destination.Type = "Unknown";
            }

            return destination;
        }
    }
}
