/*
 * Supplies image bytes from a FileSource. When the source already holds Data, that is returned at
 * once; otherwise every caller gets one shared pending task, which the next DataChanged from the
 * source completes. Once that task is completed, later changes are passed on through
 * RaiseDataChanged instead. syncRoot guards both the Data check and the pending task.
 */
using System.Threading;
using System.Threading.Tasks;
using CydeNo.OneWorld.ImageService;

namespace CydeNo.OneWorld
{
    internal class FileImageDataProvider : ImageDataProviderBase
    {
        private readonly FileSource fileSource;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Non-null only while at least one caller is waiting; all such callers share it.
        /// </summary>
        private TaskCompletionSource<byte[]> taskCompletionSource;

        public FileImageDataProvider(FileSource source)
        {
            fileSource = source;
            // Subscribed before RequestData so that data raised during the request still reaches
            // the handler.
            fileSource.DataChanged += OnFileDataChanged;
            fileSource.RequestData();
        }

        public override Task<byte[]> GetDataAsync()
        {
            lock (syncRoot)
            {
                if (fileSource.Data != null)
                {
                    return Task.FromResult(fileSource.Data);
                }

                if (taskCompletionSource == null)
                {
                    taskCompletionSource = new TaskCompletionSource<byte[]>();
                }

                return taskCompletionSource.Task;
            }
        }

        /// <summary>
        /// Returns the same task as the parameterless overload; the token is not observed.
        /// </summary>
        public override Task<byte[]> GetDataAsync(CancellationToken token)
        {
            return GetDataAsync();
        }

        private void OnFileDataChanged(object sender, byte[] bytes)
        {
            lock (syncRoot)
            {
                if (taskCompletionSource != null)
                {
                    var tcs = taskCompletionSource;
                    // Cleared before SetResult, so a later call made while Data is still null
                    // creates a fresh task instead of getting the completed one.
                    taskCompletionSource = null;
                    tcs.SetResult(bytes);
                }
                else
                {
                    // With no caller waiting, the bytes go to DataChanged subscribers instead of
                    // to a task.
                    RaiseDataChanged(bytes);
                }
            }
        }
    }
}
