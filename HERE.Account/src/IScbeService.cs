/*
 * Waits for a running sync, resets the last sync time, or starts a sync, with cancellation tokens
 * on the async calls.
 */
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Account
{
    public interface IScbeService
    {
        Task WaitOngoingSynchronizationCompletedAsync(CancellationToken cancellationToken);
        void ResetLastSyncTime();
        Task SynchronizeAsync(CancellationToken cancellationToken);
    }
}
