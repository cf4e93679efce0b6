using System.Collections.Generic;
using System.Device.Location;
using System.Threading.Tasks;
using CydeNo.OneWorld;
using System.Windows;
using Microsoft.Phone.Shell;
using Xunit;

namespace Tests
{
    /// <summary>The map engine stand-in through the map library's own classes (012).</summary>
    public class OneWorldTests
    {
        /// <summary>The program's lifetime service, which its App.xaml declares; the network service subscribes to it.</summary>
        public OneWorldTests()
        {
            if (PhoneApplicationService.Current == null) new PhoneApplicationService();
        }

        [Fact]
        public async Task PointOffEveryRoadComesBackAsNotFound()
        {
            var service = UiThread.Default.Invoke(() => new RevGeoCoderService(ReverseGeoCoderMode.Offline));
            var result = new TaskCompletionSource<RevGeoEntityEventArgs>();
            service.LookupResultReady += (s, e) => result.TrySetResult(e);

            var handle = service.GetReverseLookup(new GeoCoordinate(0.0, -30.0));
            var args = await result.Task.WaitAsync(System.TimeSpan.FromSeconds(10));

            Assert.Equal(handle, args.RequestId);
            Assert.IsType<KeyNotFoundException>(args.Error);
            Assert.Null(args.RevGeoEntity);
        }
    }
}
