namespace CydeNo.OneWorld
{
    using System;
    using System.IO;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Resources;

    /// <summary>
    /// Provides an image using an <see cref="Uri" /> to an embedded resource
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability",
        "CA1063:ImplementIDisposableCorrectly",
        Justification = "This class doesn't use unmanaged resources.")]
    public class AppResourceImageDataProvider : ImageDataProviderBase
    {
        /// <summary>
        /// The uri to the embedded resource
        /// </summary>
        private readonly Uri uri;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="AppResourceImageDataProvider" /> class using an
        /// <see cref="Uri" />
        /// </summary>
        /// <param name="uri">
        /// The <see cref="Uri" /> to the embedded resource
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="uri" /> is null.
        /// </exception>
        [SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings",
            Justification = "For now, keep both overloads for convenience.")]
        public AppResourceImageDataProvider(Uri uri)
        {
            // The resource must be relative and must exist; both are checked here so a bad uri
            // fails at construction rather than on the first read.
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            if (uri.IsAbsoluteUri)
            {
                throw new ArgumentException("The uri has to be relative", "uri");
            }

            // GetResourceStream can return null for a missing resource, which is turned into
            // FileNotFoundException below.
            StreamResourceInfo resourceInfo = Application.GetResourceStream(uri);
            Stream result =
                resourceInfo == null ? null : resourceInfo.Stream;

            if (result == null)
            {
                throw new FileNotFoundException(uri.ToString());
            }

            // The stream is opened only to prove the resource exists; it is closed right away and
            // the bytes are read later in GetDataAsync.
            result.Close();

            this.uri = uri;
        }

        /// <summary>
        /// Gets the resource's bytes asynchronously.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>A task object.</returns>
        public override async Task<byte[]> GetDataAsync(CancellationToken token)
        {
            byte[] buffer = null;

            // Reading runs on a thread pool thread; the token is checked before the read and again
            // after it, since the read itself cannot be interrupted.
            await Task.Run(delegate
            {
                token.ThrowIfCancellationRequested();

                buffer = MediaManipulationHelper.GetResourceBytes(this.uri);
            });

            // A cancellation that arrives while the read is running still discards the result
            // here.
            token.ThrowIfCancellationRequested();

            return buffer;
        }
    }
}
