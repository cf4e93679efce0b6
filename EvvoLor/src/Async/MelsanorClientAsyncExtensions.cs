using System;
using System.Threading.Tasks;
using EvvoLor.DataModel;

namespace EvvoLor.Async
{
    /// <summary>
    /// Task-returning wrappers over the callback methods of MelsanorClient. Each one goes through
    /// RunSequentialOperationAsync, so a call first waits on the work stored in
    /// MelsanorClient.asyncTask.
    /// </summary>
    public static class MelsanorClientAsyncExtensions
    {
        /// <summary>
        /// Turns a callback-style call into a Task. The action receives a completion delegate and
        /// must call it exactly once with the result, or the returned task never completes. If the
        /// action throws, the returned task fails with that exception.
        /// </summary>
        private static async Task<T> RunSequentialOperationAsync<T>(Action<Action<T>> action)
        {
            if (ScbeClient.asyncTask != null)
                await ScbeClient.asyncTask.ConfigureAwait(continueOnCapturedContext: false);
            var tcs = new TaskCompletionSource<T>();
            // The stored task is the Task.Run task, so a later caller waits until the client
            // method has returned and the action has finished. An exception from the action is
            // caught within the stored task, so that task never faults and later calls do not see it.
            ScbeClient.asyncTask = Task.Run(() =>
            {
                try
                {
                    action(response =>
                    {
                        // Cleared before SetResult, so code resumed by the result that starts the next
                        // operation finds no pending task to wait on.
                        ScbeClient.asyncTask = null;
                        tcs.SetResult(response);
                    });
                }
                catch (Exception e)
                {
                    ScbeClient.asyncTask = null;
                    tcs.TrySetException(e);
                }
            });
            await tcs.Task.ConfigureAwait(false);
            // The task has already completed at this point, so reading Result does not block.
            return tcs.Task.Result;
        }

        public static async Task<ScbeResponse<T>> RegisterAsync<T>(this ScbeClient client,
            T localObject) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeResponse<T>>(callback =>
                client.Register(localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeMultiCreateResponse<T>> RegisterAsync<T>(this ScbeClient client,
            System.Collections.Generic.List<T> localObjects) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeMultiCreateResponse<T>>(callback =>
                client.Register(localObjects, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeListResponse<T>> RetrieveAllAsync<T>(this ScbeClient client) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeListResponse<T>>(callback => 
                client.RetrieveAll<T>(callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeResponse<T>> RetrieveByIdAsync<T>(this ScbeClient client,
            string id) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeResponse<T>>(callback => 
                client.RetrieveById<T>(id, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeResponse<T>> UpdateAsync<T>(this ScbeClient client,
            T localObject) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeResponse<T>>(callback =>
                client.Update(localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeResponse> DeleteAsync<T>(this ScbeClient client,
            T localObject) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeResponse>(callback =>
                client.Delete(localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeResponse> DeleteUserDataAsync<T>(this ScbeClient client) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeResponse>(callback =>
                client.DeleteUserData<T>(callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeResponse<T>> AddToCollectionAsync<T>(this ScbeClient client,
            Collection collection, T localObject) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeResponse<T>>(callback =>
                client.AddToCollection(collection, localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeResponse<T>> RemoveFromCollectionAsync<T>(this ScbeClient client,
            Collection collection, T localObject) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeResponse<T>>(callback =>
                client.RemoveFromCollection(collection, localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<ScbeSynchronizeResponse<T>> SynchronizeAsync<T>(this ScbeClient client) where T : ScbeObject, new()
        {
            var response = await RunSequentialOperationAsync<ScbeSynchronizeResponse<T>>(callback => 
                client.Synchronize<T>(callback)).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Synchronizes the objects of type T.
        /// </summary>
        public static Task<ScbeSynchronizeResponse<T>> SynchronizeAsync<T>(this ScbeClient client, bool refreshAccessTokenIfNeeded) where T : ScbeObject, new()
        {
            return client.SynchronizeAsync<T>();
        }

        public static async Task<ScbeNotificationResponse> RequestNotificationsAsync(this ScbeClient client,
            string appChannelName, string emailAddress, string language, string phone)
        {
            var response = await RunSequentialOperationAsync<ScbeNotificationResponse>(callback =>
                client.RequestNotifications(appChannelName, emailAddress, language, phone, callback)).ConfigureAwait(false);
            return response;
        }
    }
}
