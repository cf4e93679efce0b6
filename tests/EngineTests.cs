using System.Windows;
using System.Windows.Input;
using Nokia.CALTATO;
using Xunit;

namespace Tests
{
    /// <summary>The map wrapper of part 004 over the engine: touch frames on the map become gestures.</summary>
    public class EngineTests
    {
        [Fact]
        public void TouchOnTheMapBecomesAWrapperTapAndTouchBesideItDoesNot()
        {
            var map = new Microsoft.Phone.Maps.Controls.Map { Width = 480, Height = 800 };
            using (var gestures = new MapExtensionWithGestures(map) { UsingEnhancedGestures = true })
            {
                object sender = null;
                MapTapEventArgs tap = null;
                gestures.MapTapTriggered += (s, e) => { sender = s; tap = e; };

                Touch.Report(map, (new Point(500, 100), TouchAction.Down));
                Touch.Report(map, (new Point(500, 100), TouchAction.Up));
                Assert.Null(tap);

                Touch.Report(map, (new Point(100, 200), TouchAction.Down));
                Touch.Report(map, (new Point(100, 200), TouchAction.Up));
                Assert.Same(gestures, sender);
                Assert.Equal(new Windows.Foundation.Point(100, 200), tap.Position);
            }
        }
    }
}
