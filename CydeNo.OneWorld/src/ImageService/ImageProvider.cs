/*
 * Process-wide entry point that registers a data provider per cache id on the first request and
 * hands every request to the shared ImageCache, guarding registration with one lock.
 */
namespace CydeNo.OneWorld.ImageService
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Transforms;

    internal class ImageProvider
    {
        public static readonly ImageProvider Instance = new ImageProvider();
        private readonly object syncRoot = new object(); 

        private ImageProvider()
        {
            this.DataCache = new ImageCache();
        }

        public ImageCache DataCache { get; private set; }

        public async Task<ImageData> RequestAppResourceFile(Uri appResource, ImageTransform transform)
        {
            // The Uri's OriginalString is the cache id, so two Uri objects with the same text
            // share one entry.
            return await this.RequestImageData(
                                appResource.OriginalString,
                                new AppResourceImageDataProvider(appResource),
                                transform);
        }

        public async Task<ImageData> RequestImageData(string cacheId, IImageDataProvider dataProvider, ImageTransform transform)
        {
            Task<ImageData> imageDataRequestTask;
            lock (this.syncRoot)
            {
                // Only the first provider given for a cache id is kept; later calls with the same
                // id ignore theirs.
                if (!this.DataCache.HasImage(cacheId))
                {
                    this.DataCache.Add(cacheId, new ImageVariants(dataProvider));
                }

                imageDataRequestTask = this.DataCache.GetImageAsync(cacheId, transform);
            }

            return await imageDataRequestTask;
        }
    }
}
