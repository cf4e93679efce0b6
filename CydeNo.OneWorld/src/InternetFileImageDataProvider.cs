/*
 * Downloads the bytes at the given URI on every request, raises DataChanged with them and then
 * returns them. A cancellation token aborts the client's download.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CydeNo.OneWorld
{
    public class InternetFileImageDataProvider : IImageDataProvider
    {
        private readonly HttpClient client = new HttpClient();

        /// <summary>
        ///  Gets invoked when new data is available.
        /// </summary>
        public event EventHandler<DataChangedEventArgs> DataChanged =
            (sender, args) => { };

        public InternetFileImageDataProvider(Uri resourceUri)
        {
            client.Uri = resourceUri;
        }

        public async Task<byte[]> GetDataAsync()
        {
            // ConfigureAwait(true) resumes on the captured context, so DataChanged is raised
            // there.
            byte[] result = await client.DownloadDataAsync().ConfigureAwait(true);
            this.DataChanged(this, new DataChangedEventArgs(result));
            return result;
        }

        public async Task<byte[]> GetDataAsync(CancellationToken token)
        {
            // Cancelling the token at any point calls Abort on the shared client.
            token.Register(AbortDownload);
            return await GetDataAsync().ConfigureAwait(true);
        }

        private void AbortDownload()
        {
            client.Abort();
        }
    }
}
