/*
 * Holds the transformed versions of one source image, keyed by transform, and makes concurrent
 * requests for the same transform share a single fetch-and-transform run. Finished results are
 * kept only through weak references, so a variant stays cached only while some caller still holds
 * its ImageData; once it is collected, the next request fetches and transforms again. Pending runs
 * are tracked as TaskCompletionSource entries that ToImageData completes, and both dictionaries
 * are read and written only under imageDataSyncRoot.
 */
namespace CydeNo.OneWorld.ImageService
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows;
    using Transforms;

    internal class ImageVariants
    {
        private readonly IImageDataProvider original;
        private readonly object imageDataSyncRoot = new object();
        /// <summary>
        /// Entries may point to collected data; a dead entry is kept and later revived with
        /// SetTarget.
        /// </summary>
        private readonly Dictionary<ImageTransform, WeakReference<ImageData>> transformedBuffers = new Dictionary<ImageTransform, WeakReference<ImageData>>();
        /// <summary>
        /// An entry exists while a run for that transform is in progress and is removed when
        /// ToImageData finishes, whether it succeeds or fails.
        /// </summary>
        private readonly Dictionary<ImageTransform, TaskCompletionSource<ImageData>> requestedTransforms = new Dictionary<ImageTransform, TaskCompletionSource<ImageData>>();

        public ImageVariants(IImageDataProvider imageSourceData)
        {
            this.original = imageSourceData;
        }

        /// <summary>
        /// Linear scan of all cached variants; entries whose target was collected never match.
        /// </summary>
        internal bool ContainsImagData(ImageData imageData)
        {
            lock (this.imageDataSyncRoot)
            {
                foreach (var entry in this.transformedBuffers)
                {
                    ImageData target;
                    if (entry.Value.TryGetTarget(out target) && target == imageData)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        internal async Task<ImageData> GetImageData(ImageTransform transform)
        {
            // instead of a simple WaitNotify mechanism I used the TaskCompletionSource Mechanism as alternative.
            // A use case where multiple map tiles are scheduled for the same thumbnail images, we would
            // create an overhead, that all downloads are performed again while they are running.
            Task<ImageData> task;
            lock (this.imageDataSyncRoot)
            {
                // A live cached variant returns at once, a pending run is shared, and otherwise a
                // completion source is registered and a new run is started. Example: three tiles
                // request one thumbnail; the first starts ToImageData and awaits it directly, the
                // other two await the registered Task, and all three get the same ImageData
                // instance.
                if (transformedBuffers.ContainsKey(transform))
                {
                    var reference = transformedBuffers[transform];
                    ImageData alreadyTransformedResult;
                    if (!reference.TryGetTarget(out alreadyTransformedResult))
                    {
                        if (this.requestedTransforms.ContainsKey(transform))
                        {
                            task = this.requestedTransforms[transform].Task;
                        }
                        else
                        {
                            var transformTask = new TaskCompletionSource<ImageData>();
                            this.requestedTransforms.Add(transform, transformTask);
                            // The caller that starts the run awaits the run itself, not the
                            // completion source; it still receives the same ImageData.
                            task = ToImageData(original, transform);
                        }
                    }
                    else
                    {
                        task = Task.FromResult(alreadyTransformedResult);
                    }
                }
                else if (this.requestedTransforms.ContainsKey(transform))
                {
                    task = this.requestedTransforms[transform].Task;
                }
                else
                {
                    var transformTask = new TaskCompletionSource<ImageData>();
                    this.requestedTransforms.Add(transform, transformTask);
                    task = ToImageData(original, transform);
                }
            }

            return await task;
        }

        /// <summary>
        /// Drops the cached transformed variants; requests still running are kept.
        /// </summary>
        internal void Clear()
        {
            // A run still in flight adds its result back here when it finishes.
            lock (this.imageDataSyncRoot)
            {
                this.transformedBuffers.Clear();
            }
        }

        internal void AddVariant(ImageTransform transform, ImageData buffer)
        {
            lock (this.imageDataSyncRoot)
            {
                // An existing entry, even one whose target was collected, is not replaced; the
                // first buffer for a transform wins.
                if (!this.transformedBuffers.ContainsKey(transform))
                {
                    var weakBufferReference = new WeakReference<ImageData>(buffer);
                    this.transformedBuffers.Add(transform, weakBufferReference);
                }
            }
        }

        private async Task<ImageData> ToImageData(IImageDataProvider dataProvider, ImageTransform transform)
        {
            // Created before fetching so that the DataChanged handler and the return value refer
            // to the same instance that callers hold.
            var imageData = new ImageData();
            // Each call adds another handler; when the provider later raises DataChanged, the new
            // bytes are transformed and written into this ImageData, and a failed transform leaves
            // its previous Data and Size in place.
            dataProvider.DataChanged += async (sender, args) =>
            {
                try
                {
                    var changedBuffer = await transform.TransformAsync(args.Data);
                    var changedImageSize = MediaManipulationHelper.GetImageSize(changedBuffer);
                    imageData.Size = new Size(changedImageSize.Width, changedImageSize.Height);
                    imageData.Data = changedBuffer;
                }
                catch (Exception)
                {
                }
            };

            try
            {
                var data = await dataProvider.GetDataAsync();
                var transformedBuffer = await transform.TransformAsync(data);
                var targetImageSize = MediaManipulationHelper.GetImageSize(transformedBuffer);
                // A zero width or height is treated as undecodable data. Nothing is cached and a
                // pending request completes with the returned ImageData, which stays empty.
                if (!targetImageSize.Height.Equals(0.0) && !targetImageSize.Width.Equals(0.0))
                {
                    imageData.Data = transformedBuffer;
                    imageData.Size = targetImageSize;
                    lock (this.imageDataSyncRoot)
                    {
                        // SetTarget reuses an entry whose earlier data was collected.
                        if (this.transformedBuffers.ContainsKey(transform))
                        {
                            var weakImageTarget = this.transformedBuffers[transform];
                            weakImageTarget.SetTarget(imageData);
                        }
                        else
                        {
                            this.transformedBuffers.Add(transform, new WeakReference<ImageData>(imageData));
                        }

                        if (this.requestedTransforms.ContainsKey(transform))
                        {
                            var transformRetrievalTask = this.requestedTransforms[transform];
                            // Removed before completing so that the next request after this point
                            // goes through the weak-reference cache instead of this finished
                            // source.
                            this.requestedTransforms.Remove(transform);
                            transformRetrievalTask.SetResult(imageData);
                        }
                    }
                }
                else
                {
                    lock (this.imageDataSyncRoot)
                    {
                        TaskCompletionSource<ImageData> pending;
                        if (this.requestedTransforms.TryGetValue(transform, out pending))
                        {
                            this.requestedTransforms.Remove(transform);
                            pending.SetResult(imageData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Waiting callers get the same exception, and the rethrow passes it to the caller
                // that started the run; nothing is cached, so the next request retries.
                lock (this.imageDataSyncRoot)
                {
                    TaskCompletionSource<ImageData> pending;
                    if (this.requestedTransforms.TryGetValue(transform, out pending))
                    {
                        this.requestedTransforms.Remove(transform);
                        pending.SetException(ex);
                    }
                }

                throw;
            }

            return imageData;
        }
    }
}
