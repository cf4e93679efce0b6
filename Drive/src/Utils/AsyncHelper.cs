/*
 * Turns an event-driven operation into an awaitable task. Each overload subscribes a handler that
 * removes itself, starts the operation, and completes the task with the argument of the first
 * event the handler accepts. Because the handler unsubscribes before setting the result, it
 * ignores later events. No overload applies a timeout or cancellation, so the task stays pending
 * until an accepted event arrives.
 */
using System;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Drive.Utils
{
    public static class AsyncHelper
    {
        public static async Task<T> ExecuteAsync<T>(
            Action action,
            Action<EventHandler<T>> subscribeHandler,
            Action<EventHandler<T>> unsubscribeHandler)
        {
            // Accepts every event, so the first one raised completes the task.
            return await ExecuteAsync((T e) => true, action, subscribeHandler, unsubscribeHandler);
        }

        public static async Task<T> ExecuteAsync<T>(
            Func<T, bool> dispatchPredicate,
            Action action,
            Action<EventHandler<T>> subscribeHandler,
            Action<EventHandler<T>> unsubscribeHandler)
        {
            TaskCompletionSource<T> taskSource = new TaskCompletionSource<T>();

            EventHandler<T> handler = null;
            // The handler is declared as null first so the lambda can refer to itself when it
            // unsubscribes.
            handler = (sender, e) =>
            {
                if (dispatchPredicate(e))
                {
                    unsubscribeHandler(handler);
                    taskSource.SetResult(e);
                }
            };

            // Subscribing before calling the action means an event raised synchronously inside the
            // action is still caught.
            subscribeHandler(handler);
            action();

            return await taskSource.Task;
        }

        public static async Task<T> ExecuteAsync<TSender, T>(
            Func<T, bool> dispatchPredicate,
            Action action,
            Action<TypedEventHandler<TSender, T>> subscribeHandler,
            Action<TypedEventHandler<TSender, T>> unsubscribeHandler)
        {
            TaskCompletionSource<T> taskSource = new TaskCompletionSource<T>();

            TypedEventHandler<TSender, T> handler = null;
            // This follows the same pattern as the EventHandler overload, for TypedEventHandler
            // events whose sender type is fixed.
            handler = (sender, e) =>
            {
                if (dispatchPredicate(e))
                {
                    unsubscribeHandler(handler);
                    taskSource.SetResult(e);
                }
            };

            subscribeHandler(handler);
            action();

            return await taskSource.Task;
        }

        public static async Task<T> ExecuteAsync<T>(
            Func<T> function,
            Func<T, bool> predicate,
            Action<EventHandler<T>> subscribeHandler,
            Action<EventHandler<T>> unsubscribeHandler)
        {
            TaskCompletionSource<T> taskSource = new TaskCompletionSource<T>();

            EventHandler<T> handler = null;
            handler = (sender, e) =>
            {
                // we want only last action's results, disregard the result of the function call
                unsubscribeHandler(handler);
                taskSource.SetResult(e);
            };

            subscribeHandler(handler);
            // The predicate decides whether to wait. When it returns false, the function's own
            // result is returned at once. When it returns true, the task instead ends with the
            // argument of the next event, which is not filtered.
            var result = function();
            if (!predicate(result))
            {
                // Avoid unsubscribing when we don't subscribe
                unsubscribeHandler(handler);
                return result;
            }

            return await taskSource.Task;
        }
    }
}
