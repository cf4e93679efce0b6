using System;
using System.Linq;
using System.Device.Location;
using System.Windows;
using System.Windows.Media;
using Host;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs of the navigation program left after the first round of its mends, each from the map page.
    /// </summary>
    [Collection("IsolatedStorage")]
    public class DriveFollowUpTests : DriveFromTheMapPage, IClassFixture<DriveJobsFixture>
    {
        public DriveFollowUpTests(DriveJobsFixture fixture) : base(fixture)
        {
        }

        private T Find<T>(DependencyObject root, string name) where T : FrameworkElement
        {
            if (root is T t && t.Name == name) return t;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var found = Find<T>(VisualTreeHelper.GetChild(root, i), name);
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void HelicopterViewShowsTheTrafficAroundThePosition()
        {
            // The map's move to the position shows no element: a wait before reading the map.
            Run("tap HelicopterViewImageButton", "wait 1000");

            var map = Find<Drive.Controls.RichMap>(host.CurrentPage, "RichMapControl");
            Assert.True(map.Center.GetDistanceTo(new GeoCoordinate(52.52, 13.40)) < 1000, map.Center.ToString());
            Assert.Equal(13, map.ZoomLevel);
        }

        [Fact]
        public void SpeedLimitOffsetIsKeptFromTheSlider()
        {
            Run("tap SettingsTile", "until SpeedLimitItem 30000", "tap SpeedLimitItem", "until 0 Unit milesperhour 30000");
            Assert.Contains("text: 0 Unit milesperhour", Run("show"));

            // A drag sets the slider's value from the finger's position.
            UiThread.Default.Invoke(() => Find<Drive.Controls.Slider>(host.CurrentPage, "LowSpeedSlider").Value = 10);
            Assert.Contains("text: 10 Unit milesperhour", Run("until 10 Unit milesperhour 30000", "show"));

            Run("back", "until SpeedLimitItem 30000", "tap SpeedLimitItem", "until 10 Unit milesperhour 30000");
            Assert.Contains("text: 10 Unit milesperhour", Run("show"));
        }

        [Fact]
        public void ADialogButtonTappedTwiceQuicklyClosesTheDialogOnce()
        {
            int closes = 0;
            UiThread.Default.Invoke(() =>
            {
                var dialog = new Drive.FrameworkExtensions.Dialog { Message = "Once?", FirstButtonText = "ok", CloseCallback = reason => closes++ };
                dialog.Show((Drive.FrameworkExtensions.IDialogPage)host.CurrentPage);
                // The second tap comes while the hide animation still shows the dialog.
                var button = Find<System.Windows.Controls.Button>(dialog, "FirstButton");
                PhoneHost.Tap(button);
                PhoneHost.Tap(button);
            });
            Run("wait 500");
            Assert.Equal(1, closes);
        }
    }
}
