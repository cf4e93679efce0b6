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
        /// must call it exactly once with the result, or the returned task never completes.
        /// </summary>
        private static async Task<T> RunSequentialOperationAsync<T>(Action<Action<T>> action)
        {
            if (MelsanorClient.asyncTask != null)
                await MelsanorClient.asyncTask.ConfigureAwait(continueOnCapturedContext: false);
            var tcs = new TaskCompletionSource<T>();
            // The stored task is the Task.Run task, so a later caller waits until the client
            // method has returned and the action has finished.
            MelsanorClient.asyncTask = Task.Run(() => action(response =>
            {
                // Cleared before SetResult, so code resumed by the result that starts the next
                // operation finds no pending task to wait on.
                MelsanorClient.asyncTask = null;
                tcs.SetResult(response);
            }));
            await tcs.Task.ConfigureAwait(false);
            // The task has already completed at this point, so reading Result does not block.
            return tcs.Task.Result;
        }

        public static async Task<MelsanorResponse<T>> RegisterAsync<T>(this MelsanorClient client,
            T localObject) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorResponse<T>>(callback =>
                client.Register(localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorMultiCreateResponse<T>> RegisterAsync<T>(this MelsanorClient client,
            System.Collections.Generic.List<T> localObjects) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorMultiCreateResponse<T>>(callback =>
                client.Register(localObjects, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorListResponse<T>> RetrieveAllAsync<T>(this MelsanorClient client) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorListResponse<T>>(callback => 
                client.RetrieveAll<T>(callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorResponse<T>> RetrieveByIdAsync<T>(this MelsanorClient client,
            string id) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorResponse<T>>(callback => 
                client.RetrieveById<T>(id, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorResponse<T>> UpdateAsync<T>(this MelsanorClient client,
            T localObject) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorResponse<T>>(callback =>
                client.Update(localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorResponse> DeleteAsync<T>(this MelsanorClient client,
            T localObject) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorResponse>(callback =>
                client.Delete(localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorResponse> DeleteUserDataAsync<T>(this MelsanorClient client) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorResponse>(callback =>
                client.DeleteUserData<T>(callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorResponse<T>> AddToCollectionAsync<T>(this MelsanorClient client,
            Collection collection, T localObject) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorResponse<T>>(callback =>
                client.AddToCollection(collection, localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorResponse<T>> RemoveFromCollectionAsync<T>(this MelsanorClient client,
            Collection collection, T localObject) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorResponse<T>>(callback =>
                client.RemoveFromCollection(collection, localObject, callback, OperationScope.LocalScope)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorSynchronizeResponse<T>> SynchronizeAsync<T>(this MelsanorClient client) where T : MelsanorObject, new()
        {
            var response = await RunSequentialOperationAsync<MelsanorSynchronizeResponse<T>>(callback => 
                client.Synchronize<T>(callback)).ConfigureAwait(false);
            return response;
        }

        public static async Task<MelsanorNotificationResponse> RequestNotificationsAsync(this MelsanorClient client,
            string appChannelName, string emailAddress, string language, string phone)
        {
            var response = await RunSequentialOperationAsync<MelsanorNotificationResponse>(callback =>
                client.RequestNotifications(appChannelName, emailAddress, language, phone, callback)).ConfigureAwait(false);
            return response;
        }
    }
}
