namespace CydeNo.OneWorld
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// The base class for all
    /// <see cref="CydeNo.OneWorld.IImageDataProvider" />
    /// implementations
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1063:ImplementIDisposableCorrectly", 
        Justification = "This class doesn't use unmanaged resources.")]
    public abstract class ImageDataProviderBase : IImageDataProvider
    {
        /// <summary>
        /// The empty default handler means DataChanged is never null, so RaiseDataChanged can
        /// invoke it without a null check.
        /// </summary>
        public event EventHandler<DataChangedEventArgs> DataChanged = (param0, param1) =>
        {
            return;
        };

        /// <summary>
        /// Gets the data of the image asynchronously.
        /// </summary>
        /// <param name="token">A cancellation token.</param>
        /// <returns>
        /// A Task with an byte array. 
        /// The byte array represents the downloaded content.
        /// </returns>
        public abstract Task<byte[]> GetDataAsync(CancellationToken token);

        /// <summary>
        /// Gets the data of the image asynchronously.
        /// </summary>
        /// <returns>
        /// A Task that returns a byte array representing the downloaded
        /// content
        /// </returns>
        public virtual Task<byte[]> GetDataAsync()
        {
            // This source is never cancelled, so the call behaves as an uncancellable request.
            var cancellationSource = new CancellationTokenSource();

            return this.GetDataAsync(cancellationSource.Token);
        }

        /// <summary>
        /// Raises the <see cref="DataChanged" /> event.
        /// </summary>
        /// <param name="data">The new image data</param>
        protected void RaiseDataChanged(byte[] data)
        {
            // Subscribers receive the same array reference passed in, not a copy.
            this.DataChanged(this, new DataChangedEventArgs(data));
        }
    }
}
