/*
 * Keeps SVG image bytes in the inherited Data, pulled from an IImageDataProvider and paired with a
 * target size. The target size is stored as given, and the inherited Size gets its
 * ScreenHelper.ToNativeSize conversion. Supplying a provider, or changing the target size enough,
 * rereads the provider's bytes asynchronously into Data. The current provider's DataChanged events
 * trigger the same reread. SetData(byte[]) writes Data directly instead of waiting for a read.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.IO;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Storage.Streams;

namespace CydeNo.OneWorld
{
    [DataContract(Name = "SvgImageData")]
    public sealed class SvgImageData: ImageData
    {
        /// <summary>
        /// A resize counts only if width or height moves by more than this. For example, 480x800 to
        /// 481x800 is ignored, while 480x800 to 482x800 updates.
        /// </summary>
        private const int UpdateImageTreshold = 1;
        private IImageDataProvider imageDataProvider;
        private Object updateTaskSync = new object();
        private Size wvgaSize = Size.Empty;

        public SvgImageData(Size targetSize)
        {
            wvgaSize = targetSize;
            UpdateNativeSize();
        }

        public Size GetTargetSize()
        {
            return wvgaSize;
        }

        public async Task SetTargetSizeAsync(Size size)
        {
            if (Math.Abs(wvgaSize.Width - size.Width) > UpdateImageTreshold
                || Math.Abs(wvgaSize.Height - size.Height) > UpdateImageTreshold)
            {
                wvgaSize = size;
                UpdateNativeSize();
                await UpdateImageAsync();
            }
        }

        public IImageDataProvider GetData()
        {
            return imageDataProvider;
        }

        public void SetData(byte[] data)
        {
            // Null or empty input is ignored, so the current provider and Data stay unchanged.
            if (data == null || data.Length <= 0)
            {
                return;
            }
            UpdateImageDataProvider(new MemoryImageDataProvider(data));
            Data = data;            
        }

        public async Task SetDataAsync(byte[] data)
        {
            if (data == null || data.Length <= 0)
            {
                return;
            }
            UpdateImageDataProvider(new MemoryImageDataProvider(data));
            await UpdateImageAsync();
        }

        public async Task SetDataAsync(IImageDataProvider dataProvider)
        {
            if(dataProvider != null)
            {
                UpdateImageDataProvider(dataProvider);
                await UpdateImageAsync();
            }
        }

        /// <summary>
        /// Deserialization skips constructors and field initializers, so the lock object is
        /// recreated here. Without it, the lock in UpdateImageDataProvider would get a null object.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            updateTaskSync = new object();
            wvgaSize = Size.Empty;
        }
        /// <summary>
        /// Changes the source image data provider.
        /// </summary>
        private void UpdateImageDataProvider(IImageDataProvider dataProvider)
        {
            lock (updateTaskSync)
            {
                //Get rid of any old ImageDataProvider
                if (imageDataProvider != null)
                {
                    // Unhook the old provider so its later changes no longer refresh this image.
                    imageDataProvider.DataChanged -= OnSourceDataChanged;
                }

                //Update the source image data provider
                imageDataProvider = dataProvider;
                imageDataProvider.DataChanged += OnSourceDataChanged;
            }
        }

        /// <summary>
        /// Updates the current image.
        /// </summary>
        private async void OnSourceDataChanged(object sender, EventArgs e)
        {
            await UpdateImageAsync();
        }

        /// <summary>
        /// Reads the source image data and stores it as the current image data.
        /// </summary>
        private async Task UpdateImageAsync()
        {
            try
            {
                //Retrieve the source image data
                byte[] data = await imageDataProvider.GetDataAsync();

                // A null or empty read keeps the previous Data rather than clearing it.
                if (data != null && data.Length > 0)
                {
                    Data = data;
                }
            }
            catch (IOException ex)
            {
                Debug.WriteLine("SVG: Failed to retrieve source image data.");
                Debug.WriteLine(ex.Message);
            }
        }

        private void UpdateNativeSize()
        {
            Size = ScreenHelper.ToNativeSize(wvgaSize);
        }
    }
}
