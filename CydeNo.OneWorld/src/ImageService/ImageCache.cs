/*
 * Maps each cache id to its ImageVariants and forwards requests to that entry; it has no locking
 * of its own, so ImageProvider does its check-then-add under its lock.
 */
namespace CydeNo.OneWorld.ImageService
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Transforms;

    internal class ImageCache : IImageCache
    {
        private readonly Dictionary<string, ImageVariants> imageCache = new Dictionary<string, ImageVariants>();

        internal void Add(string cacheId, ImageVariants imageVariants)
        {
            // Dictionary.Add throws on a duplicate id.
            this.imageCache.Add(cacheId, imageVariants);
        }

        internal bool HasImage(string cacheId)
        {
            return this.imageCache.ContainsKey(cacheId);
        }

        public async Task<ImageData> GetImageAsync(string cacheId, ImageTransform transform)
        {
            // An unknown id throws KeyNotFoundException.
            var imageData = await this.imageCache[cacheId].GetImageData(transform);
            return imageData;
        }
    }
}
