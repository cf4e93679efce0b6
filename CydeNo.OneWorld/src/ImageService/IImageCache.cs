namespace CydeNo.OneWorld.ImageService
{
    using System.Threading.Tasks;
    using Transforms;

    /// <summary>
    /// Provides a local caching facility.
    /// </summary>
    internal interface IImageCache
    {
        /// <summary>
        /// Retrieves the requested image.
        /// </summary>
        /// <param name="cacheId">A unique identifier used to register the image internally.</param>
        /// <param name="transform">The desired variant of the image.</param>
        /// <returns>An asynchronous task returning the image data.</returns>
        Task<ImageData> GetImageAsync(string cacheId, ImageTransform transform);
    }
}
