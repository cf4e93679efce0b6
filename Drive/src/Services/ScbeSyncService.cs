namespace Drive.Services
{
    using Drive.FrameworkExtensions;
    using HERE.Account;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Places (favorites) sync service,
    /// </summary>
    public class ScbeSyncService : IScbeService
    {
        /// <summary>
        /// Synchronize places.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that performs the operation.</returns>
        public async Task SynchronizeAsync(CancellationToken cancellationToken)
        {
            // The completion source exists only to finish when cancellation is requested; it never
            // carries a result.
            var tcs = new TaskCompletionSource<object>();

            // Disposing the registration after the wait stops a later cancellation from touching
            // this source.
            using (cancellationToken.Register(tcs.SetCanceled))
            {
                // Cancellation only stops the wait; the favourites sync keeps running, and because
                // WhenAny is not unwrapped, no cancellation or sync error is thrown here.
                await Task.WhenAny(ApplicationContext.Services.FavoritesService.Syncronize(), tcs.Task);
            }
        }

        /// <summary>
        /// Called whenever we changed account. Need to retrieve all places.
        /// </summary>
        public void ResetLastSyncTime()
        {
            ApplicationContext.Services.FavoritesService.ResetLastSyncTime();
        }

        /// <summary>
        /// Wait for ongoing sync to complete.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task that performs the operation.</returns>
        public Task WaitOngoingSynchronizationCompletedAsync(CancellationToken cancellationToken)
        {
            // The cancellation token is not passed on, so this wait cannot be cancelled.
            return ApplicationContext.Services.FavoritesService.WaitOngoingSynchronizationCompleted();
        }
    }
}
