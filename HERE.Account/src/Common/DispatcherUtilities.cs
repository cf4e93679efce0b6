using System;
using System.Threading;
using System.Threading.Tasks;

namespace HERE.Account.Common
{
    /// <summary>
    /// Dispatcher utilities
    /// </summary>
    internal static class DispatcherUtilities
    {
        /// <summary>
        /// Extension on a SynchronizationContext; the returned task completes only after the action
        /// has run there, and it rethrows any exception from the action.
        /// </summary>
        internal static async Task RunAsync(this SynchronizationContext runInContext, Action action)
        {
            // If we are requested to run in this context and we are already in this context, execute the action immediately.
            if (runInContext == SynchronizationContext.Current)
            {
                // Running inline here avoids posting to the current context and awaiting it, which
                // would stall until the context processes its queue.
                action();
            }
            else
            {
                var tcs = new TaskCompletionSource<object>();
                // A null context fails here with NullReferenceException, because Current is
                // normally non-null only on UI threads.
                runInContext.Post(_ =>
                {
                    try
                    {
                        action();
                        tcs.SetResult(null);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                }, null);
                await tcs.Task;
            }
        }

        /// <summary>
        /// Same as the Action overload, but the task completes only after the asynchronous action's
        /// task has finished.
        /// </summary>
        internal static async Task RunAsync(this SynchronizationContext runInContext, Func<Task> action)
        {
            // If we are requested to run in this context and we are already in this context, execute the action immediately.
            if (runInContext == SynchronizationContext.Current)
            {
                await action();
            }
            else
            {
                var tcs = new TaskCompletionSource<object>();
                // The posted delegate is async void; exceptions are caught and handed to tcs, so
                // none escape onto the target context.
                runInContext.Post(async _ =>
                {
                    try
                    {
                        await action();
                        tcs.SetResult(null);
                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                }, null);
                await tcs.Task;
            }
        }
    }
}
