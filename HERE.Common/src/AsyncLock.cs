using System;
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Common
{
    /// <summary>
    /// A lock that can be awaited: <c>using (await _lock.LockAsync()) { ... }</c>. It is not
    /// reentrant.
    /// </summary>
    public class AsyncLock
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Completes once the lock is held; disposing the result releases it.
        /// </summary>
        public async Task<IDisposable> LockAsync()
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            return new Releaser(_semaphore);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim _semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                _semaphore = semaphore;
            }

            public void Dispose()
            {
                // Releases once, however often the holder disposes.
                Interlocked.Exchange(ref _semaphore, null)?.Release();
            }
        }
    }
}
