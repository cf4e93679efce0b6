/*
 * Supplies place icon bytes from three sources, tried in order: content already present in the
 * built icon info, a download from the icon's internet URI when the device is online, and a
 * bundled fallback resource. A cancelled token skips the download and goes straight to the
 * fallback, so callers always receive bytes rather than an exception from this step.
 */
using System.Threading.Tasks;
using System.Threading;
using CydeNo.Extensions;
using System;
using CydeNo.OneWorld;

namespace CydeNo.Services
{
    internal class PlacesIconDataProvider : IImageDataProvider
    {
        private readonly IPlacesIconInfo iconInfo;

        public PlacesIconDataProvider(IPlacesIconInfo iconInfo)
        {
            this.iconInfo = iconInfo;
        }

        public event EventHandler<DataChangedEventArgs> DataChanged;

        public Task<byte[]> GetDataAsync()
        {
            // A default token is never cancelled, so this overload always allows the download.
            return GetDataAsync(default(CancellationToken));
        }

        public async Task<byte[]> GetDataAsync(CancellationToken token)
        {
            // The icon info is rebuilt on every request and not cached.
            ManagedIconInfo iconInfoVar = iconInfo.BuildIconInfo();
            if (iconInfoVar.IsContentAvailable)
            {
                return iconInfoVar.GetContent();
            }

            // Cancellation is checked only here. After this point, the token is observed only by
            // the download itself.
            if (token.IsCancellationRequested)
            {
                return GetFallbackData();
            }

            if (NetworkConnectivityService.Current.CurrentNetworkMode == NetworkConnectivityService.NetworkMode.Online)
            {
                InternetFileImageDataProvider dataProvider = new InternetFileImageDataProvider(iconInfo.InternetUri);
                var iconData = await dataProvider.GetDataAsync(token);
                // Data that fails validation drops through to the fallback rather than being
                // returned.
                if (ImageData.IsValid(iconData))
                {
                    return iconData;
                }
            }

            return GetFallbackData();
        }

        private byte[] GetFallbackData()
        {
            return MediaManipulationHelper.GetResourceBytes(iconInfo.FallbackUri);
        }
    }
}
