/*
 * Small helpers: a blocking call onto a UI dispatcher that returns a value, a pairwise scan over a
 * sequence, and methods that accept a task or async operation and do nothing with it.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using Windows.Foundation;

namespace Drive.Utils
{
   public static class Extensions
    {
        /// <summary>
        /// Runs func directly when already on the dispatcher thread, since queuing it and then
        /// blocking there would wait forever. Otherwise it queues func and blocks the caller until
        /// it finishes; GetResult rethrows any exception func raised on the caller's thread.
        /// </summary>
        public static T Invoke<T>(this Dispatcher dispatcher, Func<T> func)
        {
            if (dispatcher.CheckAccess())
            {
                return func();
            }
            TaskCompletionSource<T> threadCallTcs = new TaskCompletionSource<T>();
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    T result = func();
                    threadCallTcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    threadCallTcs.SetException(ex);
                }
            });
            return threadCallTcs.Task.GetAwaiter().GetResult();
       }

       /// <summary>
       /// Yields selector(previous, current) for each adjacent pair, so [1, 2, 4] with (a, b) =&gt;
       /// b - a gives 1 then 2. Empty or single-item input yields nothing.
       /// </summary>
       public static IEnumerable<OUT> Scan<OUT, IN>(this IEnumerable<IN> self, Func<IN, IN, OUT> selector)
        {
            bool first = false;
            IN prev = default(IN);
            foreach (var x in self)
            {
                if (first)
                    yield return selector(prev, x);
                else
                    first = true;
                prev = x;
            }
        }

        public static void FireAndForget(this Task task)
        {
            // throw away the task
        }

        public static void FireAndForget<T>(this IAsyncOperation<T> operation)
        {   // throw away the task
        }
    }
}
