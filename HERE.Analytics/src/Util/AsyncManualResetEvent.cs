/*
 * Lets async code wait until a flag is set; each generation of the flag is one
 * TaskCompletionSource whose task all waiters share, completed by Set.
 */
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Analytics.Util
{
    internal class AsyncManualResetEvent
    {
        private volatile TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        public AsyncManualResetEvent(bool initialValue)
        {
            if (initialValue)
            {
                Set();
            }
        }

        public Task WaitAsync()
        {
            return WaitAsync(CancellationToken.None);
        }

        public Task WaitAsync(CancellationToken ct)
        {
            var tcs = _tcs;
            // The token cancels the shared source itself, so all waiters holding its task see the
            // cancellation.
            ct.Register(() => tcs.TrySetCanceled());
            return tcs.Task;
        }

        public void Set()
        {
            _tcs.TrySetResult(true);
        }

        public void Reset()
        {
            while (true)
            {
                var tcs = _tcs;
                // An uncompleted source is kept as is; otherwise the exchange installs a new one
                // only if no other thread replaced it meanwhile, else the loop retries.
                if (!tcs.Task.IsCompleted ||
                    Interlocked.CompareExchange(ref _tcs,
                        new TaskCompletionSource<bool>(), tcs) == tcs)
                    return;
            }
        }
    }
}
