namespace CydeNo.OneWorld.ImageService
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Downloads a file once and hands out fallback bytes, or the resource at FalbackUri, when the
    /// download returns null.
    /// </summary>
    [Obsolete("Use InternetFileImageDataProvider instead")]
    internal class InternetFile : FileSource
    {
        private readonly byte[] fallbackData;
        private byte[] downloadedData;

        /// <summary>
        /// Initializes a new instance of the <see cref="InternetFile"/> class.
        /// </summary>
        /// <param name="uri">The URI Of the internet file.</param>
        /// <param name="fallback">The fallback data if the actual download fails.</param>
        public InternetFile(Uri uri, byte[] fallback)
            : this(uri)
        {
            this.fallbackData = fallback;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternetFile"/> class.
        /// </summary>
        /// <param name="uri">The URI of the internet file.</param>
        /// <param name="fallback">The URI of the fallback file out of the apps' application resource file, if the internet file could not be retrieved.</param>
        public InternetFile(Uri uri, Uri fallback)
            : this(uri)
        {
            this.FalbackUri = fallback;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InternetFile"/> class.
        /// </summary>
        /// <param name="uri">The URI of the internet file.</param>
        private InternetFile(Uri uri)
        {
            this.Uri = uri;
            // The default timeout value is 5000.
            this.Timeout = 5000;
        }

        /// <summary>
        /// Gets the URI of the internet file.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Gets the URI of the fallback file out of the apps' application resource file, if the internet file could not be retrieved.
        /// </summary>
        public Uri FalbackUri { get; private set; }

        /// <summary>
        /// Gets or sets the timeout after which the request will be interrupted.
        /// </summary>
        public uint Timeout { get; set; }

        /// <summary>
        /// Gets the actual data of the file.
        /// </summary>
        public override byte[] Data
        {
            get
            {
                return this.downloadedData;
            }
        }

        /// <summary>
        /// Triggers an asynchronous request to download the actual internet file.
        /// </summary>
        /// <remarks>
        /// Upon successful download, an event is raised which can be handled to retrieve the data once available.
        /// </remarks>
        public async override void RequestData()
        {
            var client = new HttpClient();
            client.Uri = this.Uri;
            client.Timeout = this.Timeout;
            var bytes = await client.DownloadDataAsync();
            this.DownloadCompleted(bytes);
        }

        /// <summary>
        /// Gets a string representation of the internet file.
        /// </summary>
        /// <returns>The string representation of the file.</returns>
        public override string ToString()
        {
            return string.Format("InternetFile: cacheId {0}", this.Uri.OriginalString);
        }

        private void DownloadCompleted(byte[] data)
        {
            if (data != null)
            {
                this.downloadedData = data;
            }
            else
            {
                // Byte fallback wins over the URI fallback. With the URI constructor, fallbackData
                // is null, so the resource is read.
                this.downloadedData = this.fallbackData != null ? this.fallbackData : AppResourceFile.GetResourceData(this.FalbackUri);
            }

            this.RaiseDataChanged(this.downloadedData);
        }
    }
}
