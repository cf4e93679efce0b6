using System;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The second app's close as the phone closes it in the start program: the close event is queued while the
    /// Closing handler runs, before the app ends, and goes with the next start's first batch.
    /// </summary>
    public class CloseEventTests
    {
        [Fact]
        public void SecondAppsCloseEventReachesTheServerWithItsNextStart()
        {
            var folder = Path.Combine(Path.GetTempPath(), "close-" + Guid.NewGuid().ToString("N"));
            ServersTests.Run("CydeNo.App", new[] { "until DisagreeButton 30000", "tap DisagreeButton", "wait 1000", "close" }, folder: folder);

            var output = ServersTests.Run("CydeNo.App", new[] { "wait 31000" }, folder: folder);

            Assert.Contains("AppClosed", AnalyticsRun.Received(output));
        }
    }
}
