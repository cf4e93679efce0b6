namespace CydeNo.OneWorld
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides an <see cref="IImageDataProvider" /> using an image
    /// already loaded into memory.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability",
        "CA1063:ImplementIDisposableCorrectly",
        Justification = "This class doesn't use unmanaged resources.")]
    public class MemoryImageDataProvider : ImageDataProviderBase
    {
        /// <summary>
        /// The image data buffer.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// Object used to avoid action race condition.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:CydeNo.OneWorld.MemoryImageDataProvider" /> class
        /// for an image already loaded into memory.
        /// </summary>
        /// <param name="data">
        /// An array of bytes containing the image
        /// </param>
        public MemoryImageDataProvider(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:CydeNo.OneWorld.MemoryImageDataProvider" /> class
        /// based on an <see cref="ImageData"/> instance.
        /// </summary>
        /// <param name="data">
        /// An instance of <see cref="ImageData"/> containing the image.
        /// </param>
        public MemoryImageDataProvider(ImageData data)
        {
            // The data parameter must not be null here; its current bytes are taken now, and later
            // changes replace them.
            this.data = data.Data;
            data.DataChanged += (sender, args) =>
                {
                    // The swap and the event happen under the same lock that GetDataAsync uses, so
                    // a reader never sees a half-finished update.
                    lock (this.syncRoot)
                    {
                        this.data = data.Data;
                        this.RaiseDataChanged(this.data);
                    }
                };
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:CydeNo.OneWorld.MemoryImageDataProvider" /> class
        /// based on an <see cref="ImageData"/> task that will eventually 
        /// return an instance.
        /// </summary>
        /// <param name="imageRetrieveTask">
        /// A <see cref="ImageData"/> task that is expected to return 
        /// an image.
        /// </param>
        public MemoryImageDataProvider(Task<ImageData> imageRetrieveTask)
        {
            this.syncRoot = new object();
            // The constructor returns at once; data remains null until the task finishes, and a
            // failure of the task is not observed here.
            Task.Run(async () =>
            {
                ImageData newData = await imageRetrieveTask;

                EventHandler handler = null;
                // If the bytes are not yet present, this one-shot handler waits for the first
                // change and then unsubscribes itself.
                handler += (sender, args) =>
                    {
                        this.data = newData.Data;
                        newData.DataChanged -= handler;
                        this.RaiseDataChanged(this.data);
                    };
                newData.DataChanged += handler;
                this.data = newData.Data;
                // When the bytes are already present, no later change is needed, so the handler is
                // removed at once.
                if (this.data != null)
                {
                    newData.DataChanged -= handler;
                }

                // Raised even when the data is still null, so listeners learn that the task has
                // finished.
                this.RaiseDataChanged(this.data);
            });
        }

        /// <summary>
        /// Gets the data of the image asynchronously.
        /// </summary>
        /// <param name="token">A cancellation token.</param>
        /// <returns>
        /// A task object.
        /// </returns>
        public override Task<byte[]> GetDataAsync(CancellationToken token)
        {
            lock (this.syncRoot)
            {
                // The same array is returned each time, not a copy.
                return Task.FromResult(this.data);
            }
        }

        /// <summary>
        /// Returns the image data as an array of bytes.
        /// </summary>
        /// <returns>
        /// Returns a reference to the byte array data.
        /// </returns>
        public byte[] GetData()
        {
            // Unlike GetDataAsync, this read takes no lock.
            return this.data;
        }
    }
}
