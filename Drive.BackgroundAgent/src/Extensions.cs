using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Drive.BackgroundAgent
{
    public static class Extensions
    {
        /// <summary>
        /// Extension method for Dispatcher - invokes the specified function on UI thread and waits for its result.
        /// </summary>
        /// <typeparam name="T">Type of the return value.</typeparam>
        /// <param name="dispatcher">Dispatcher instance.</param>
        /// <param name="a">Function that should be executed on the UI thread.</param>
        /// <returns>Result of the <paramref name="a"/> invocation.</returns>
        public static T Invoke<T>(this Dispatcher dispatcher, Func<T> a)
        {
            // On the dispatcher thread the function runs directly; queuing it and then blocking
            // for the result would deadlock that thread.
            if (dispatcher.CheckAccess())
            {
                return a();
            }

            var threadCallTcs = new TaskCompletionSource<T>();
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    var res = a();
                    threadCallTcs.SetResult(res);
                }
                catch (Exception e)
                {
                    threadCallTcs.SetException(e);
                }
            });

            // Blocks the calling thread until the dispatcher has run the function. An exception
            // thrown there is rethrown here to the caller.
            return threadCallTcs.Task.GetAwaiter().GetResult();
        }
    }
}
