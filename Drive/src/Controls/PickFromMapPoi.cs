/*
 * A pick-from-map pin drops onto the map by changing its icon's vertical anchor. YAnchorPoint is a
 * dependency property, so it can be animated. Its change callback writes each new value into the
 * icon's anchor Y while keeping the X of the correct anchor. StartYAnchorPoint and EndYAnchorPoint
 * give the animation's from and to values, and Reset puts the pin back at the start. The icon is
 * created hidden.
 */
using System.Windows;
using Nokia.CALTATO;
using Drive.Entities;
using System.Device.Location;
using Drive.Common.Assets.i18n;
using Windows.Foundation;
using Drive.FrameworkExtensions;
using Drive.Utils;
using Point = Windows.Foundation.Point;

namespace Drive.Controls
{
    public class PickFromMapPoi : DependencyObject
    {
        /// <summary>
        /// Default 0.0. Every change is forwarded through OnYAnchorPointChanged to UpdatePoi.
        /// </summary>
        public static readonly DependencyProperty YAnchorPointProperty =
            DependencyProperty.Register(
                "YAnchorPoint",
                typeof(double),
                typeof(PickFromMapPoi),
                new PropertyMetadata(0.0, OnYAnchorPointChanged)
            );

        public double YAnchorPoint
        {
            get { return (double)GetValue(YAnchorPointProperty); }
            set { SetValue(YAnchorPointProperty, value); }
        }

        /// <summary>
        /// Write-only: the coordinate goes straight to the map icon's location.
        /// </summary>
        public IGeoCoordinates Position
        {
            set
            {
                mapIcon.Location = value;
            }
        }

        public double StartYAnchorPoint
        {
            get
            {
                return GetStartPosition().Y;
            }
        }

        public double EndYAnchorPoint
        {
            get
            {
                return correctAnchorPoint.Y;
            }
        }

        public IMapIcon Icon
        {
            get { return mapIcon; }
        }

        private const double POI_DROP_START_Y = 100;

        private Point correctAnchorPoint;

        private IMapIcon mapIcon;

        public PickFromMapPoi()
        {
            // Only CategoryId is read from this destination here, to pick the icon pixels.
            var poi = new Destination
            {
                Position = new GeoCoordinate(),
                CustomTitle = StringResources.wp_drive_setFromMap_unknownPlaceTitle_c01,
                Type = "Unknown",
                CategoryId = -1
            };

            var mapIconPixels = CategoryImageHelper.GetMapIconPixels(poi.CategoryId, false, true);
            mapIcon = MapIcon.CreateMapIcon(mapIconPixels);

            // Hide the map icon until the map is done animating
            mapIcon.Visible = false;

            // move it a bit up
            mapIcon.AnchorPoint = GetStartPosition();

            this.correctAnchorPoint = CategoryImageHelper.GetAnchorPoint();
        }

        private static void OnYAnchorPointChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            var instance = sender as PickFromMapPoi;

            if (instance != null)
            {
                instance.UpdatePoi((double)args.NewValue);
            }
        }

        /// <summary>
        /// Only Y is replaced, so horizontal alignment stays that of the correct anchor point.
        /// </summary>
        public void UpdatePoi(double yPosition)
        {
            var anchorPiont = correctAnchorPoint;
            anchorPiont.Y = yPosition;
            mapIcon.AnchorPoint = anchorPiont;
        }

        public void Reset()
        {
            mapIcon.AnchorPoint = GetStartPosition();
        }

        /// <summary>
        /// The start position lies 100 pixels, scaled for the screen, past the correct anchor's Y.
        /// With a scale factor of 1.5 the offset is 150.
        /// </summary>
        private Point GetStartPosition()
        {
            var startPosition = correctAnchorPoint;
            startPosition.Y += POI_DROP_START_Y * ScreenResolutionHelper.ScaleFactor;
            return startPosition;
        }
    }
}
