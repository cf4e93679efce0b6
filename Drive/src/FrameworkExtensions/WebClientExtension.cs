/*
 * Wraps WebClient's event-based OpenReadAsync in an awaitable Task. The handler removes itself on
 * first completion, so it is not left attached to the client.
 */
using System.Net;
using System.Threading.Tasks;

namespace Drive.FrameworkExtensions
{
    public static class WebClientExtension
    {
        public static async Task<OpenReadCompletedEventArgs> DownloadStreamTaskAsync(this WebClient client, System.Uri uri)
        {
            var taskSource = new TaskCompletionSource<OpenReadCompletedEventArgs>();
            // Declared as null first so the lambda can refer to itself when unsubscribing.
            OpenReadCompletedEventHandler handler = null;
            handler = (sender, e) =>
            {
                client.OpenReadCompleted -= handler;
                // The task always succeeds, so failures and cancellation appear only in e.Error
                // and e.Cancelled.
                taskSource.SetResult(e);
            };
            client.OpenReadCompleted += handler;
            client.OpenReadAsync(uri);
            return await taskSource.Task;
        }
    }
}
