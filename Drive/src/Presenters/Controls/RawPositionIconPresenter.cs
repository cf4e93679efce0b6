/*
 * A position icon that follows GeoWatcherPositionService instead of the base positioning service
 * and redraws on every raw position change, whatever FollowPositionProviders says. All three color
 * strings are set to one value, so the icon color does not change with GPS state, and its tracking
 * does not listen to map pitch or heading changes.
 */
using System;
using System.Windows.Media;
using Drive.FrameworkExtensions;
using Drive.Presenters.Controls.Interfaces;
using Drive.Services.Interfaces;
using System.Device.Location;

namespace Drive.Presenters.Controls
{
    public class RawPositionIconPresenter : PositionIconPresenter
    {
        private ISimplePositioningService positioning;

        public RawPositionIconPresenter(IRichMapPresenter mapPresenter)
            : base(mapPresenter)
        {
            // Overwrites the colors the base constructor read; because all three match, after the
            // first UpdateIcon the color text is never replaced again.
            SolidColorBrush gpsColor =
                new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            noGpsColor = hasGpsColorDay = hasGpsColorNight = gpsColor.GetRGBString();

            this.positioning = ApplicationContext.Services.GeoWatcherPositionService;
        }

        protected override void StartTracking()
        {
            // Skips the initial draw while this service has no position yet; status changes from
            // the base service can still call UpdateIcon.
            if (this.positioning.Position != null)
            {
                this.UpdateIcon(this.positioning.Position);
            }

            this.positioning.PositionChanged += this.OnPositionChanged;
        }

        protected override void StopTracking()
        {
            this.positioning.PositionChanged -= this.OnPositionChanged;
        }

        private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
        {
            this.UpdateIcon(e.Value);            
        }
    }
}
