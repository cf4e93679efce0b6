/*
 * Draws a round radar that plots each layout item as a dot placed by its bearing and distance,
 * rotates with the heading, and can shade a ring-shaped wedge called the bullet time area. The
 * control is its own binding source, and RadarDots, Angle and IsVisible reach the XAML through
 * PropertyChanged. Update rebuilds the dots first and then sets Angle. itemToDot keys each dot by
 * item Uid, so a dot that is still present is moved in place instead of being recreated.
 * AddBulletTimeArea stores the angles and margins that UpdateRadarDots later reads for dimming, so
 * the area only changes dimming from the next Update on.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using CydeNo.OneWorld.AugmentedReality.Entities;
using CydeNo.OneWorld.AugmentedReality.Services;
using static CydeNo.OneWorld.AugmentedReality.Services.Sensors;
using CydeNo.OneWorld.I18n;
using Nokia.CALTATO;

using ARPoint = Windows.Foundation.Point;
using NMAAPoint = Windows.Foundation.Point;
using Point = System.Windows.Point;
using SysMath = System.Math;
#endregion

namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    internal partial class Radar : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Maps each item Uid to its dot. The same dot objects sit in RadarDots, so any change to
        /// one collection must be mirrored in the other.
        /// </summary>
        private readonly Dictionary<uint, RadarDotData> itemToDot = new Dictionary<uint, RadarDotData>();

        /// <summary>
        /// Interface component for handling the data that is passed to the view.
        /// </summary>
        private ObservableCollection<RadarDotData> radarDots;


        /// <summary>
        /// True if this control is visible on the UI
        /// </summary>
        private bool isVisible = true;

        /// <summary>
        /// Holds the last heading passed in. While the control is hidden, a new value is stored but
        /// not announced.
        /// </summary>
        private double angle;

        /// <summary>
        /// Both angles are used as radians. When both are 0, UpdateRadarDots treats the area as
        /// absent and dims nothing for bearing.
        /// </summary>
        private double bulletTimeStartAngle;
        private double bulletTimeEndAngle;
        /// <summary>
        /// These margins narrow the area only in IsAngleInBulletTimeArea; the drawn wedge ignores
        /// them.
        /// </summary>
        private float bulletTimeLeftMarginRad;
        private float bulletTimeRightMarginRad;
        #endregion

        #region Constructors
        public Radar()
        {
            this.InitializeComponent();

            // Makes the XAML bindings resolve against this control's own properties.
            this.LayoutRoot.DataContext = this;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Localized text for Compass Inaccurate Tooltip with actual platform term used
        /// </summary>
        public string TranslationUncalibratedCompass
        {
            get { return SdkResources.MAPSSDK_COMPASS_INTERFERENCE_TOOLTIP_MESSAGE; }
        }

        public ObservableCollection<RadarDotData> RadarDots
        {
            get
            {
                return radarDots;
            }
            set
            {
                radarDots = value;
                OnPropertyChanged("RadarDots");
            }
        }

        /// <summary>
        /// The property indicates if the content is visible or not
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (value != isVisible)
                {
                    isVisible = value;

                    this.Visibility = isVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                    OnPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        ///     The rotation angle of the radar
        /// </summary>
        public double Angle
        {
            get { return angle; }
            set
            {
                //!angle.Equals(value) This method is used to avoid precision problem
                if (!angle.Equals(value))
                {
                    angle = value;
                    // Do not rotate when view ins't shown
                    if (IsVisible)
                    {
                        // Making the control visible again does not re-raise Angle, so the view
                        // keeps its old rotation until a different heading arrives.
                        OnPropertyChanged("Angle");
                    }
                }
            }
        }

        #endregion

        #region Public methods

        public void Update(IEnumerable<IARLayoutAttributesItem> items, float areaStart, float areaEnd, float scentAreaStart, float dimmingLimit, double heading)
        {
            // Dots are repositioned before Angle changes, so both take effect in the same update.
            UpdateRadarDots(items, areaStart, areaEnd, dimmingLimit);
            Angle = heading;
        }

        ///
        /// <remarks>
        /// //user control does not handle the actual compass calibration precision
        /// but only that the view can show the elements that match the required precision level
        /// </remarks>
        ///
        public void AddBulletTimeArea(double startHeading, double endHeading, float leftExtraMarginRad, float rightExtraMarginRad)
        {
            bulletTimeStartAngle = startHeading;
            bulletTimeEndAngle = endHeading;
            bulletTimeLeftMarginRad = leftExtraMarginRad;
            bulletTimeRightMarginRad = rightExtraMarginRad;

            // Subtracting PI/2 puts angle 0 at the top of the screen, with angles growing
            // clockwise. For example, start 0 gives cos 0 and sin -1, which is the point (radius,
            // 0) at top centre.
            double prefixAngle = bulletTimeStartAngle - (Math.PI / 2);
            double postfixAngle = bulletTimeEndAngle - (Math.PI / 2);
            // Adding radius to each coordinate moves the origin from the top-left corner to the
            // centre of BulletTimeArea.
            double radius = BulletTimeArea.Height / 2;

            double prefixCosValue = Math.Cos(prefixAngle);
            double prefixSinValue = Math.Sin(prefixAngle);
            double postfixCosValue = Math.Cos(postfixAngle);
            double postfixSinValue = Math.Sin(postfixAngle);

            var areaPath = new System.Windows.Media.PathFigure()
            {
                StartPoint = new Point(radius * prefixCosValue + radius, radius * prefixSinValue + radius),
                IsClosed = true
            };

            // The inner edge of the wedge sits 2 units outside the MyPos marker, so the marker is
            // never covered.
            var myPosRadius = MyPos.Height / 2 + 2;

            var lineSeg = new System.Windows.Media.LineSegment
            {
                Point = new Point(myPosRadius * prefixCosValue + radius, myPosRadius * prefixSinValue + radius)
            };
            areaPath.Segments.Add(lineSeg);

            // The figure runs from the outer start point inward, then clockwise along the inner
            // arc to the end angle, then back outward. IsLargeArc measures the span across 0 when
            // start > end. For example, start 5.5 and end 0.5 give 0.5 + 6.283 - 5.5 = 1.283,
            // which is a small arc.
            var innerArcSeg = new System.Windows.Media.ArcSegment()
            {
                Point = new Point(myPosRadius * postfixCosValue + radius, myPosRadius * postfixSinValue + radius),
                SweepDirection = System.Windows.Media.SweepDirection.Clockwise,
                Size = new System.Windows.Size(myPosRadius, myPosRadius),
                IsLargeArc = bulletTimeStartAngle <= bulletTimeEndAngle ? Math.Abs(bulletTimeEndAngle - bulletTimeStartAngle) > Math.PI
                    : Math.Abs(bulletTimeEndAngle + ((2 * Math.PI) - bulletTimeStartAngle)) > Math.PI
            };
            areaPath.Segments.Add(innerArcSeg);

            var outerLineSeg = new System.Windows.Media.LineSegment
            {
                Point = new Point(radius * postfixCosValue + radius, radius * postfixSinValue + radius)
            };
            areaPath.Segments.Add(outerLineSeg);

            // Closes the sector by running counterclockwise along the outer rim back to
            // StartPoint.
            var outerArcSeg = new System.Windows.Media.ArcSegment()
            {
                Point = areaPath.StartPoint,
                SweepDirection = System.Windows.Media.SweepDirection.Counterclockwise,
                Size = new System.Windows.Size(radius, radius),
                IsLargeArc = bulletTimeStartAngle <= bulletTimeEndAngle ? Math.Abs(bulletTimeEndAngle - bulletTimeStartAngle) > Math.PI
                    : Math.Abs(bulletTimeEndAngle + ((2 * Math.PI) - bulletTimeStartAngle)) > Math.PI
            };
            areaPath.Segments.Add(outerArcSeg);

            // Clearing the figures first means repeated calls replace the wedge instead of
            // stacking new ones.
            BulletTimeAreaPath.Figures.Clear();
            BulletTimeAreaPath.Figures.Add(areaPath);
            BulletTimeAreaPath.FillRule = System.Windows.Media.FillRule.EvenOdd;
            BulletTimeArea.Visibility = System.Windows.Visibility.Visible;
        }

        public void RemoveBulletTimeArea()
        {
            BulletTimeArea.Visibility = System.Windows.Visibility.Collapsed;
            BulletTimeAreaPath.Figures.Clear();
            // Zeroing both angles is what switches off bearing-based dimming in UpdateRadarDots.
            bulletTimeStartAngle = bulletTimeEndAngle = 0;

            bulletTimeLeftMarginRad = bulletTimeRightMarginRad = 0;
        }

        #endregion

        #region Public methods

        public void Clear()
        {
            RemoveBulletTimeArea();

            itemToDot.Clear();
            if (RadarDots != null)
            {
                RadarDots.Clear();
            }

            // This raises Angle only if the value changes and the control is visible.
            Angle = 0;
        }

        internal void UpdateCompassCalibrationState(CompassCalibrationStatus status)
        {
            // The state names must match visual states defined in the XAML.
            System.Windows.VisualStateManager.GoToState(this, (status == CompassCalibrationStatus.NotCalibrated) ? "Inaccurate" : "Normal", false);
        }

        #endregion

        #region Implementation of INotifyPropertyChanced
        /// <summary>
        /// Event raised when the value for a property has changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify that a property has changed, meaning any bindings on the property need to synchronize
        /// </summary>
        /// <param name="propertyName">The property name</param>
        protected void OnPropertyChanged(string propertyName)
        {
            // A null or empty name raises nothing.
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Private methods

        private void UpdateRadarDots(IEnumerable<IARLayoutAttributesItem> items, float areaStart, float areaEnd, float dimmingLimit)
        {
            // Null items removes every dot. An empty sequence does the same through the removal
            // loop below.
            if (items == null)
            {
                this.itemToDot.Clear();
                if (this.RadarDots != null)
                {
                    this.RadarDots.Clear();
                }
                return;
            }

            // The collection is created on first use, which raises RadarDots once.
            this.RadarDots = this.RadarDots ?? new ObservableCollection<RadarDotData>();

            // Every existing dot starts out as a candidate for removal. A dot is taken off this
            // list when its Uid shows up again, and whatever is left at the end is deleted.
            List<RadarDotData> recentlyRemovedItems = this.itemToDot.Values.ToList();

            // dist is (SpreadDistance - areaStart) / (areaEnd - dimmingLimit), capped at 1 from
            // above only. For example, areaStart 0, dimmingLimit 100, areaEnd 1100 and
            // SpreadDistance 600 give 0.6. A zero length places every dot halfway.
            float areaLength = areaEnd - dimmingLimit;
            double cropWidth = this.RadarGrid.Width / 2;
            var halfDotWidth = this.MyPos.Width / 2 + 4;
            var margins = 5;
            // maxDist is the usable span between the centre marker and the rim. For example, a
            // grid width of 200 and a MyPos width of 20 give cropWidth 100, halfDotWidth 14 and
            // maxDist 81. Then dist 0.6 gives 48.6 + 14 = 62.6.
            var maxDist = cropWidth - halfDotWidth - margins;
            var isInBulletTimeArea = bulletTimeStartAngle != 0 || bulletTimeEndAngle != 0;

            foreach (IARLayoutAttributesItem item in items)
            {
                float dist = (areaLength.Equals(0)) ? 0.5f : SysMath.Min((item.SpreadDistance - areaStart) / areaLength, 1.0f);
                var radarDotDist = maxDist * dist + halfDotWidth;

                float bearing = Utils.ToRadians(item.Bearing);
                // This is the same -PI/2 shift the wedge uses, so dots line up with the drawn
                // area.
                var shiftedToCenterAngle = bearing - (Math.PI / 2);
                double bearingX = radarDotDist * Math.Cos(shiftedToCenterAngle);
                double bearingY = radarDotDist * Math.Sin(shiftedToCenterAngle);
                // A dot is dimmed when PanDistance is below dimmingLimit, or when an area is
                // active and the bearing falls outside it.
                var dimmed = (item.PanDistance < dimmingLimit || (isInBulletTimeArea && !IsAngleInBulletTimeArea(bearing)));

                // If items repeat a Uid, the later entry moves the same dot, so the last position
                // wins.
                if (itemToDot.ContainsKey(item.Uid))
                {
                    RadarDotData dot = itemToDot[item.Uid];
                    dot.TranslateX = bearingX;
                    dot.TranslateY = bearingY;
                    dot.Dimmed = dimmed;
                    recentlyRemovedItems.Remove(dot);
                }
                else
                {
                    var dot = new RadarDotData()
                                  {
                                      TranslateX = bearingX,
                                      TranslateY = bearingY,
                                      Dimmed = dimmed
                                  };
                    itemToDot[item.Uid] = dot;
                    RadarDots.Add(dot);
                }
            }

            foreach (RadarDotData radarDot in recentlyRemovedItems)
            {
                RadarDots.Remove(radarDot);
                // This is a reverse lookup by reference over the whole map. FirstOrDefault yields
                // key 0 when nothing matches, so only nonzero keys are removed.
                var uid = itemToDot.FirstOrDefault(p => p.Value == radarDot).Key;
                if (uid > 0)
                {
                    itemToDot.Remove(uid);
                }
            }
        }

        private bool IsAngleInBulletTimeArea(float angleRad)
        {
            // Without wrap, the accepted range is start + left margin to end - right margin. For
            // example, start 1, end 2 and margins 0.1 accept 1.1 to 1.9.
            if (bulletTimeStartAngle <= bulletTimeEndAngle)
            {
                return angleRad >= bulletTimeStartAngle + bulletTimeLeftMarginRad && angleRad <= bulletTimeEndAngle - bulletTimeRightMarginRad;
            }

            // When start > end, the area crosses 0. Only angles strictly between end - left margin
            // and start + right margin are rejected. For example, start 5.5, end 0.5 and zero
            // margins accept 6.0 but reject 3.
            return !(angleRad > bulletTimeEndAngle - bulletTimeLeftMarginRad && angleRad < bulletTimeStartAngle + bulletTimeRightMarginRad);
        }
    }
    #endregion
}
