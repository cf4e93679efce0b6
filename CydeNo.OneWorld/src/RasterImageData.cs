using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CydeNo.OneWorld.ImageService.Transforms;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents an internal container for raw image data. By wrapping original image data, it allows for a seamless dowsizing.
    /// </summary>
    [DataContract(Name = "RasterImageData")]
    public class RasterImageData : ImageData
    {
        /// <summary>
        /// Target sizes within one unit of the current one in both width and height skip rescaling,
        /// e.g. 100x50 to 101x49.
        /// </summary>
        private const int UpdateImageTreshold = 1;

        private IImageDataProvider imageDataProvider;
        private byte[] sourceBytes;

        // updating fields
        private CancellationTokenSource updateImageCancel;
        private Task<byte[]> updateImageTask;
        /// <summary>
        /// All provider swaps and update bookkeeping are guarded by this lock; it is recreated
        /// after deserialization.
        /// </summary>
        private object updateTaskSync = new object();

        private Size wvgaSizeAdjusted = Size.Empty;
        private Size nativeSize = Size.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="RasterImageData"/> class.
        /// </summary>
        public RasterImageData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RasterImageData"/> class.
        /// </summary>
        public RasterImageData(Size wvgaSizeAdjusted)
        {
            this.wvgaSizeAdjusted = wvgaSizeAdjusted;
            this.nativeSize = ScreenHelper.ToNativeSize(this.wvgaSizeAdjusted);
        }

        /// <summary>
        /// Gets or sets the size of the image.
        /// </summary>
        /// <value>The image size.</value>
        public override Size Size
        {
            get
            {
                return this.nativeSize;
            }
            set
            {
                this.nativeSize = value;
            }
        }

        /// <summary>
        /// Gets the target size.
        /// </summary>
        /// <returns>The target size.</returns>
        public Size GetTargetSize()
        {
            return this.wvgaSizeAdjusted;
        }

        /// <summary>
        /// Sets the target size asynchronously.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        /// <param name="wvgaSize">Wvga size.</param>
        public async Task SetTargetSizeAsync(Size wvgaSize)
        {
            // Empty is excluded so the first real size always triggers an update.
            if (this.wvgaSizeAdjusted != Size.Empty && Math.Abs(this.wvgaSizeAdjusted.Width - wvgaSize.Width) <= UpdateImageTreshold && Math.Abs(this.wvgaSizeAdjusted.Height - wvgaSize.Height) <= UpdateImageTreshold)
            {
                return;
            }

            this.wvgaSizeAdjusted = wvgaSize;
            // Size reports the native size, while the WVGA size drives the transform.
            this.nativeSize = ScreenHelper.ToNativeSize(this.wvgaSizeAdjusted);
            await this.UpdateImageAsync();
        }

        /// <summary>
        /// Gets the data provider used to load the image data.
        /// </summary>
        /// <returns>The data.</returns>
        public IImageDataProvider GetData()
        {
            return this.imageDataProvider;
        }

        /// <summary>
        /// Asynchronoulsy sets the specified data as an image data.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        /// <param name="data">Data</param>
        public async Task SetDataAsync(byte[] data)
        {
            // Null or empty input is ignored and the previous image is kept.
            if (data != null && data.Length > 0)
            {
                // Unsubscribes from any provider so its later changes cannot overwrite the bytes
                // set here.
                this.UpdateImageDataProvider(null);
                this.sourceBytes = data;
                await this.UpdateImageAsync();
            }
        }

        /// <summary>
        /// Asynchronoulsy sets the specified data provider as data source.
        /// </summary>
        /// <returns>An awaitable task.</returns>
        /// <param name="dataProvider">Data proveder</param>
        public async Task SetDataAsync(IImageDataProvider dataProvider)
        {
            if (dataProvider != null)
            {
                this.UpdateImageDataProvider(dataProvider);
                // Subscription happens before the fetch, so a change raised meanwhile also
                // triggers an update.
                this.sourceBytes = await this.imageDataProvider.GetDataAsync();
                await this.UpdateImageAsync();
            }
        }

        /// <summary>
        /// Sets the specified data as an image data and triggers the wvga scale functionality.
        /// </summary>
        /// <param name="data">Data</param>
        public void SetData(byte[] data)
        {
            this.UpdateImageDataProvider(null);

            // With no target size yet, a scale from the current screen to WVGA is used instead of
            // a fixed size.
            var transform = GetImageTransform(this.wvgaSizeAdjusted);
            var transformedData = transform.Transform(data);

            this.Size = MediaManipulationHelper.GetImageSize(transformedData);
            this.Data = transformedData;
        }

        /// <summary>
        /// Sets the specified data provider as data source and triggers the wvga scale functionality.
        /// </summary>
        /// <param name="dataProvider">Data proveder</param>
        public void SetData(IImageDataProvider dataProvider)
        {
            var inProgress = true;
            // Runs on the thread pool and busy-waits in 1 ms steps; the flag is cleared even if
            // SetDataAsync throws.
            Task.Run(async () =>
            {
                try
                {
                    await this.SetDataAsync(dataProvider);
                }
                finally
                {
                    Volatile.Write(ref inProgress, false);
                }
            });

            while (Volatile.Read(ref inProgress))
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Called when the object is deserializing.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <remarks>
        /// It is used to re-init the object after being deserialized.
        /// </remarks>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            // Field initializers are skipped on deserialization, so the lock object must be
            // recreated here before any update.
            this.updateTaskSync = new object();
            // Empty sizes make the next update adopt the source image size as its target.
            this.wvgaSizeAdjusted = Size.Empty;
            this.nativeSize = Size.Empty;
        }

        private static ImageTransform GetImageTransform(Size virtualScreenSize)
        {
            ImageTransform transform;

            if (virtualScreenSize.IsEmpty)
            {
                transform = new ScaleTransform(
                    scaleX: ScreenHelper.CurrentToWvgaScale,
                    scaleY: ScreenHelper.CurrentToWvgaScale);
            }
            else
            {
                transform = new SizeTransform(ScreenHelper.ToNativeSize(virtualScreenSize));
            }

            return transform;
        }

        private Task<byte[]> UpdateTask(byte[] buffer, Size virtualScreenSize, CancellationToken cancellationToken)
        {
            // Throws synchronously before any transform starts; the transform itself never sees
            // the token.
            cancellationToken.ThrowIfCancellationRequested();

            var transform = GetImageTransform(virtualScreenSize);

            return transform.TransformAsync(buffer);
        }

        private void UpdateImageDataProvider(IImageDataProvider newDataProvider)
        {
            lock (this.updateTaskSync)
            {
                if (this.imageDataProvider != null)
                {
                    // Unsubscribing first keeps an old provider from ever triggering updates after
                    // replacement.
                    this.imageDataProvider.DataChanged -= this.OnSourceDataChanged;
                    this.imageDataProvider = null;
                }

                if (newDataProvider != null)
                {
                    this.imageDataProvider = newDataProvider;
                    this.imageDataProvider.DataChanged += this.OnSourceDataChanged;
                }
            }
        }

        /// <summary>
        /// Async void: exceptions from fetching or updating are not observed by the provider
        /// raising the event.
        /// </summary>
        private async void OnSourceDataChanged(object sender, DataChangedEventArgs e)
        {
            // Reads the current provider field, which may already differ from the sender if a swap
            // happened.
            this.sourceBytes = await this.imageDataProvider.GetDataAsync();
            await this.UpdateImageAsync();
        }

        private async Task UpdateImageAsync()
        {
            if (this.sourceBytes != null && this.sourceBytes.Length > 0)
            {
                CancellationTokenSource currentUpdateTaskCancel;
                Task<byte[]> currentUpdateTask;

                lock (this.updateTaskSync)
                {
                    // A newer request cancels the older one and blocks under the lock until it
                    // ends, so two transforms never publish together.
                    if (this.updateImageCancel != null && this.updateImageTask != null)
                    {
                        this.updateImageCancel.Cancel();

                        // The older task's finally also locks this object, so it must not resume
                        // on this thread while waiting, or the wait never returns.
                        try
                        {
                            Task.WaitAll(this.updateImageTask);
                        }
                        catch (AggregateException)
                        {
                            // the older request observes its own outcome
                        }

                        this.updateImageCancel = null;
                        this.updateImageTask = null;
                    }

                    var imageSize = MediaManipulationHelper.GetImageSize(this.sourceBytes);

                    // With no target, the source size becomes the target, so the image is used
                    // unscaled.
                    if (this.nativeSize == Size.Empty
                        || this.wvgaSizeAdjusted == Size.Empty)
                    {
                        this.wvgaSizeAdjusted = imageSize;
                        this.nativeSize = ScreenHelper.ToNativeSize(this.wvgaSizeAdjusted);
                    }

                    // A matching source needs no transform and is published directly.
                    if (imageSize == this.nativeSize)
                    {
                        this.Size = this.nativeSize;
                        this.Data = this.sourceBytes;
                        return;
                    }

                    currentUpdateTaskCancel = new CancellationTokenSource();
                    currentUpdateTask = this.UpdateTask(this.sourceBytes, this.wvgaSizeAdjusted, currentUpdateTaskCancel.Token);

                    if (currentUpdateTask != null)
                    {
                        this.updateImageCancel = currentUpdateTaskCancel;
                        this.updateImageTask = currentUpdateTask;
                    }
                    else
                    {
                        currentUpdateTaskCancel.Dispose();
                        return;
                    }
                }

                byte[] transformedImage = null;
                try
                {
                    // Awaited outside the lock so newer requests can cancel this one meanwhile.
                    transformedImage = await currentUpdateTask;
                }
                catch (OperationCanceledException)
                { }
                catch (InvalidDataException)
                {
                    // we may create invalid image data from empty response stream
                }
                finally
                {
                    lock (this.updateTaskSync)
                    {
                        // A cancelled result is discarded, so only the newest request updates Size
                        // and Data and clears the fields.
                        if (!currentUpdateTaskCancel.IsCancellationRequested)
                        {
                            if (transformedImage != null)
                            {
                                // Size is set before Data, so listeners reacting to the change see
                                // the matching size.
                                this.Size = MediaManipulationHelper.GetImageSize(transformedImage);
                                this.Data = transformedImage;
                            }

                            this.updateImageCancel = null;
                            this.updateImageTask = null;
                        }

                        currentUpdateTaskCancel.Dispose();
                    }
                }
            }
        }
    }
}
