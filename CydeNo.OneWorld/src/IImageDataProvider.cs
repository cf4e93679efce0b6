namespace CydeNo.OneWorld
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides interface for binary image data provider.
    /// </summary>
    public interface IImageDataProvider
    {
        /// <summary>
        /// Occurs when image data has changed.
        /// </summary>
        event EventHandler<DataChangedEventArgs> DataChanged;

        /// <summary>
        /// Gets the data associated with this provider.
        /// </summary>
        /// <returns>Binary image data value.</returns>
        Task<byte[]> GetDataAsync();

        /// <summary>
        /// Gets the data associated with this provider.
        /// </summary>
        /// <param name="token">Cancellation token.</param>
        /// <returns>Binary image data value.</returns>
        Task<byte[]> GetDataAsync(CancellationToken token);
    }
}
