using System.Collections.Generic;
using System.Device.Location;
using System.Threading.Tasks;
using CydeNo.OneWorld;
using System.Windows;
using Microsoft.Phone.Shell;
using Xunit;

namespace Tests
{
    /// <summary>The map engine stand-in through the map library's own classes (CydeNo.OneWorld).</summary>
    public class OneWorldTests
    {
        /// <summary>The program's lifetime service, which its App.xaml declares; the network service subscribes to it.</summary>
        public OneWorldTests()
        {
            if (PhoneApplicationService.Current == null) new PhoneApplicationService();
        }

        [Fact]
        public async Task PointOffEveryRoadComesBackAsNotFoundAndNoPointIsRefused()
        {
            var service = UiThread.Default.Invoke(() => new RevGeoCoderService(ReverseGeoCoderMode.Offline));
            var result = new TaskCompletionSource<RevGeoEntityEventArgs>();
            service.LookupResultReady += (s, e) => result.TrySetResult(e);

            var handle = service.GetReverseLookup(new GeoCoordinate(0.0, -30.0));
            var args = await result.Task.WaitAsync(System.TimeSpan.FromSeconds(10));

            Assert.Equal(handle, args.RequestId);
            Assert.IsType<KeyNotFoundException>(args.Error);
            Assert.Null(args.RevGeoEntity);
            Assert.Throws<System.NullReferenceException>(() => service.GetReverseLookup(null));
        }

        [Fact]
        public async Task WaitWithATimeoutEndsWithATimeoutWhenTheTaskRunsLonger()
        {
            // the helpers' class reads the app's resources when first used, as in the program
            UiThread.Default.Invoke(() => { if (Application.Current == null) new Application(); });
            var waiting = new TaskCompletionSource<bool>().Task.WithTimeout(System.TimeSpan.FromMilliseconds(100));

            Assert.Same(waiting, await Task.WhenAny(waiting, Task.Delay(10000)));
            await Assert.ThrowsAsync<System.TimeoutException>(() => waiting);
            Assert.True(await Task.FromResult(true).WithTimeout(System.TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void EqualLineAttributesFindEachOtherInAHashSet()
        {
            var color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            var set = new HashSet<LineAttribute> { new LineAttribute { Width = 3, Color = color } };

            Assert.Contains(new LineAttribute { Width = 3, Color = color }, set);
            Assert.False(set.Add(new LineAttribute { Width = 3, Color = color }));
        }

        [Fact]
        public async Task PointOfThePlaceFileComesBackWithItsAddressInItsCountrysFormat()
        {
            var service = UiThread.Default.Invoke(() => new RevGeoCoderService(ReverseGeoCoderMode.Offline));

            var entity = await service.GetReverseLookupAsync(new GeoCoordinate(41.882702, -87.619392)).WaitAsync(System.TimeSpan.FromSeconds(10));

            Assert.Equal("201 East Randolph Street\r\nChicago, Illinois 60602\r\nUnited States", entity.Address.AddressFormatted);
            Assert.Equal("201 East Randolph Street, Chicago, Illinois 60602", Address.GetFormattedAddress(entity.Address, "PlacesHeaderAddress")[0]);
        }

        [Fact]
        public void MapTakesCenterAndZoomKeepsThemInItsSettingsAndCapsTheZoom()
        {
            UiThread.Default.Invoke(() =>
            {
                if (Application.Current == null) new Application();
                var settings = EnablerSettings.Create();
                var map = new Map(new NmaaLocationSource(settings), settings, () => false);
                var center = new GeoCoordinate(60.170377, 24.95217);

                map.Center = center;
                map.ZoomLevel = Map.MaximumZoom + 5;

                Assert.Equal(center, map.Center);
                Assert.Equal(Map.MaximumZoom, map.ZoomLevel);
                Assert.Equal(center, settings.Center);
                Assert.Equal(Map.MaximumZoom, settings.ZoomLevel);
            });
        }
    }
}
