using Drive.Common.Assets.i18n;
using Xunit;

namespace Tests
{
    public class StringResourcesTests
    {
        [Fact]
        public void FormattedStringIsFoundInTheEmbeddedResources()
        {
            Assert.Equal("Speed limit alert above: 50", string.Format(StringResources.wp7_drive_speed_limit_alert_above, 50));
        }
    }
}
