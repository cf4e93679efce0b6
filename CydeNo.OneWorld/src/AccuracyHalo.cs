/*
 * Draws a translucent circle on the map around the user's reported position, sized by the location
 * fix's horizontal accuracy in meters. Location and status events from the location source, map
 * zoom changes and the parent's location changes all lead to Update. Update decides visibility,
 * rebuilds the polygon's points and recomputes opacity. New accuracies are animated through a
 * storyboard on the Accuracy dependency property rather than set directly, so each animated step
 * re-enters Update through the property-changed callback. Disabling pauses the animation, hides
 * the polygon and drops the parent, location and map subscriptions; the status subscription stays
 * and can bring the halo back.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Windows.Graphics.Display;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents accuracy halo Map extension
    /// </summary>
    internal class AccuracyHalo : DependencyObject
    {
        #region Constants

        /// <summary>
        /// Accuracies below this many meters never show a halo, whatever the zoom.
        /// </summary>
        private const double MinVisibleAccuracy = 50d;
        /// <summary>
        /// Accuracy changes smaller than one meter are ignored, both in the Accuracy setter and
        /// when choosing a new animation target.
        /// </summary>
        private const double AccuracyChangeTreshold = 1d;
        private const double OpacityChangeTreshold = 0.005; // 2 * 0.2 / 255 ~= 0.005
        /// <summary>
        /// Opacity range used by UpdateOpacity: small on-screen halos approach MaxOpacity, and
        /// halos at MaxOpacityPixelSize or larger get MinOpacity.
        /// </summary>
        private const double MinOpacity = 0.05;
        private const double MaxOpacity = 0.2;
        /// <summary>
        /// Degree step between polygon vertices, giving roughly 100 points around the circle.
        /// </summary>
        private const double AngleGranularity = 3.6;
        /// <summary>
        /// Pixel radius cap: AccuracyPixelSize never exceeds it, which keeps the square-root term
        /// in UpdateOpacity between 0 and 1.
        /// </summary>
        private const double MaxOpacityPixelSize = 500d;
        private const uint BorderStrokeWidth = 3;

        #endregion // Constants

        #region Fields

        /// <summary>
        /// Registered as a dependency property so the storyboard can animate it. OnAccuracyChanged
        /// runs on every value change, including each animation step, and animation steps do not
        /// pass through the CLR setter's thresholds.
        /// </summary>
        public static readonly DependencyProperty AccuracyProperty = DependencyProperty.Register("Accuracy", typeof(double), typeof(AccuracyHalo), new PropertyMetadata(0.0, OnAccuracyChanged));
        /// <summary>
        /// Smallest on-screen radius that is drawn, scaled from the WXGA baseline to the current
        /// screen.
        /// </summary>
        private static readonly double MinPixelSize = 15 * ScreenHelper.CurrentToWxgaScale;
        #endregion


        #region Fields

        /// <summary>
        /// The single map object this class owns. It starts hidden, and the fill alpha set here is
        /// replaced by UpdatePolygonOpacity.
        /// </summary>
        private readonly Polygon polygon = new Polygon()
        {
            FillColor = Color.FromArgb(((byte)(255)), ((byte)(60)), ((byte)(140)), ((byte)(0))),
            Attribute = new LineAttribute()
            {
                Color = Color.FromArgb(Converter.OpacityToAlpha(0.2), 255, 255, 255),
                Width = BorderStrokeWidth,
                CapStyle = LineCapStyle.RoundCap,
                JointStyle = LineJointStyle.RoundJoint
            },
            IsVisible = false,
            ZIndex = 100
        };

        /// <summary>
        /// Each source subscribes to a listener's OnEvent, which forwards to the matching instance
        /// handler through OnEventAction.
        /// </summary>
        private readonly WeakEventListener<AccuracyHalo, object, System.Device.Location.GeoCoordinate>  locChangeWeakEventListener;
        private readonly WeakEventListener<AccuracyHalo, object, LocationStatus>        locStatusWeakEventListener;
        private readonly WeakEventListener<AccuracyHalo, object, string>                mapPropertyChangedEventListener;
        /// <summary>
        /// Full animation length, used when the target changes by 10 m or more; smaller changes get
        /// a proportionally shorter run.
        /// </summary>
        private readonly TimeSpan duration = TimeSpan.FromSeconds(2);

        private PositionInfoBubbleData parent;
        private bool isDisabled;
        /// <summary>
        /// Current halo opacity, starting at MaxOpacity; the polygon's alpha follows it through
        /// OpacityChanged.
        /// </summary>
        private double opacity = 0.2;

        #endregion // Fields

        #region Ctor

        public AccuracyHalo(PositionInfoBubbleData parent, Nokia.CALTATO.MapExtensionWithGestures mapExtension, ILocationSource locationSource)
        {
            LocationSource = locationSource;
            // Parent is assigned before MapExtension, the listeners and the storyboard exist. Its
            // Update leaves them untouched only because Accuracy starts at 0, below
            // MinVisibleAccuracy, so the halo stays hidden.
            Parent = parent;
            MapExtension = mapExtension;

            locChangeWeakEventListener   = new WeakEventListener<AccuracyHalo, object, System.Device.Location.GeoCoordinate>(this) { OnEventAction = (i, s, e) => i.OnLocationServiceUpdate(e) };
            locStatusWeakEventListener   = new WeakEventListener<AccuracyHalo, object, LocationStatus>(this) { OnEventAction = (i, s, e) => i.OnLocationStatusChanged(e) };
            mapPropertyChangedEventListener = new WeakEventListener<AccuracyHalo, object, string>(this) { OnEventAction = (i, s, e) => i.OnMapExtensionPropertyChanged(e) };

            // BindEvents hands the listeners created just above to the location source and the
            // map, so it must follow them.
            BindEvents();
            SetupAnimations();
        }

        #endregion // Ctor

        #region Events

        /// <summary>
        /// Initialized with an empty handler so raising it never needs a null check.
        /// </summary>
        private event EmptyHandler OpacityChanged = () => { };

        #endregion // Events

        #region Properties

        public PositionInfoBubbleData Parent
        {
            get
            {
                return parent;
            }

            set
            {
                // Assigning the same parent does nothing. Otherwise the old parent's subscription
                // is removed before the field changes, because UnbindParent reads the field.
                if (parent != null && parent.Equals(value))
                {
                    return;
                }

                UnbindParent();
                parent = value;
                BindParent();

                Update();
            }
        }
        

        public IList<IMapObject> MapObjects
        {
            get {
                // Returns a new one-element list on every read; the polygon inside is the same
                // instance each time.
                return new List<IMapObject>(){ this.polygon };
            }
        }

        public bool IsDisabled
        {
            get
            {
                return isDisabled;
            }
            set
            {
                // Disable and Enable run only on an actual change, so their subscription work is
                // not repeated.
                if (isDisabled == value)
                {
                    return;
                }

                isDisabled = value;

                if (isDisabled)
                {
                    Disable();
                }
                else
                {
                    Enable();
                }
            }
        }

        public double Accuracy
        {
            get { return (double)GetValue(AccuracyProperty); }
            set {
                // NaN and changes under one meter from the current value are dropped, so they
                // never reach OnAccuracyChanged. Example: at 120.0, setting 120.6 is ignored while
                // 121.0 is stored.
                if (Double.IsNaN(value) ||
                    Math.Abs(Accuracy - value) < AccuracyChangeTreshold)
                {
                    return;
                }

                SetValue(AccuracyProperty, value);
            }
        }

        protected ILocationSource LocationSource { get; private set; }
        protected Nokia.CALTATO.MapExtensionWithGestures MapExtension { get; private set; }

        private double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                // Changes below about one alpha step are dropped, so UpdatePolygonOpacity runs
                // only when the drawn alpha can change.
                if (Math.Abs(opacity - value) < OpacityChangeTreshold)
                {
                    return;
                }
                
                opacity = value;
                OpacityChanged();
            }
        }

        private Storyboard Animation { get; set; }

        private bool IsVisible
        {
            get { return polygon.IsVisible; }
            set
            {
                // Hide and Show do nothing when the polygon already has the requested state.
                if (!value)
                {
                    Hide();
                }
                else
                {
                    Show();
                }
            }
        }

        private double AccuracyPixelSize
        {
            get
            {
                // Converts the accuracy radius in meters to screen pixels at the map's center and
                // zoom scale, then caps it at MaxOpacityPixelSize; both visibility and opacity
                // depend on this value.
                decimal radiusInPixels = Converter.MetersToPixels(MapExtension.Center, MapExtension.ZoomScale, (decimal)(double)Accuracy);
                radiusInPixels = Math.Min(radiusInPixels, (decimal)MaxOpacityPixelSize);
                return (double)radiusInPixels;
            }
        }

        private bool IsLocationEnabled
        {
            get {
                // A missing location source counts as disabled. Otherwise only the Disabled status
                // does, so any other status reads as enabled.
                if(this.LocationSource == null)
                    return false;

                return !(this.LocationSource.Status == LocationStatus.Disabled);
            }
        }
        #endregion // Properties


        #region Handlers

        private static void OnAccuracyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            AccuracyHalo haloSender = sender as AccuracyHalo;

            if (haloSender == null)
            {
                return;
            }

            // While the halo is disabled or location is off, changes (including animation steps)
            // only pause the storyboard and hide the halo instead of redrawing it.
            if (haloSender.IsDisabled || !haloSender.IsLocationEnabled)
            {
                haloSender.Animation.Pause();
                haloSender.IsVisible = false;
            }
            else
            {
                haloSender.Update();
            }
        }

        #endregion // Handlers


        #region Visibility
        /// <summary>
        /// Hides the halo when there is no parent location, when accuracy is below 50 m, or when
        /// the on-screen radius is smaller than MinPixelSize. The pixel conversion runs only once
        /// both earlier checks pass.
        /// </summary>
        private void UpdateVisibility()
        {
            if (Parent == null ||
                Parent.Location == null)
            {
                IsVisible = false;

                return;
            }
            
            if (Accuracy < MinVisibleAccuracy)
            {
                IsVisible = false;

                return;
            }

            double accuracyPixelSize = AccuracyPixelSize;
            if (accuracyPixelSize < MinPixelSize)
            {
                IsVisible = false;

                return;
            }

            IsVisible = true;
            UpdateOpacity();
        }

        private void Enable()
        {
            BindUpdatingEvents();
            Update();
        }

        /// <summary>
        /// Besides hiding, this drops the parent, location and map subscriptions. The status
        /// subscription stays bound, so OnLocationStatusChanged can call Enable later.
        /// </summary>
        private void Disable()
        {
            Animation.Pause();
            IsVisible = false;

            UnbindUpdatingEvents();
            
            // Resetting the remembered target to 0 keeps the next AnimateAccuracy call from being
            // skipped as a repeat of the old target. Any new target of 10 m or more then animates
            // for the full duration.
            var animation = Animation.Children[0] as DoubleAnimation;
            if (animation != null)
            {
                animation.To = 0d;
            }
        }
        #endregion // Visibility


        #region Updates

        private void UpdateOpacity()
        {
            if (!IsVisible)
            {
                return;
            }
            
            double accuracyPixelSize = AccuracyPixelSize;

            // Opacity falls with the square root of the pixel radius. Example: 125 px gives 1 -
            // sqrt(0.25) = 0.5, mapped to 0.05 + 0.5 * 0.15 = 0.125. At the 500 px cap it is 0.05,
            // and near 0 px it approaches 0.2.
            double pixelOpacity = 1d - Math.Sqrt(accuracyPixelSize / MaxOpacityPixelSize);
            pixelOpacity = MinOpacity + pixelOpacity * (MaxOpacity - MinOpacity);

            Opacity = pixelOpacity;
        }

        private void UpdatePolygonOpacity()
        {
            // Color is a value type, so the alpha is changed on a copy and the copy is written
            // back to the polygon.
            var color = polygon.FillColor;
            color.A = Converter.OpacityToAlpha(Opacity);
            polygon.FillColor = color;
        }

        private void Update()
        {
            // Order matters: UpdatePolygon and UpdateOpacity return early unless UpdateVisibility
            // has just left the halo visible.
            UpdateVisibility();
            UpdatePolygon();
            UpdateOpacity();
        }

        private void UpdatePolygon()
        {
            if (!IsVisible)
            {
                return;
            }

            System.Device.Location.GeoCoordinate platformGeoCoordinate = Parent.Location;
            // When the position is unknown or has a NaN coordinate, the vertices are not rebuilt
            // and the previous points stay in place.
            if (platformGeoCoordinate == null ||
                platformGeoCoordinate.IsUnknown ||
                Double.IsNaN (platformGeoCoordinate.Latitude) ||
                Double.IsNaN (platformGeoCoordinate.Longitude))
            {
                return;
            }

            List<System.Device.Location.GeoCoordinate> coordinates = new List<System.Device.Location.GeoCoordinate>();

            // The radius is converted to degree offsets, with the longitude offset widened by
            // 1/cos(latitude) so the shape stays round on the ground. Example: 100 m is about
            // 0.000898 degrees of latitude, and at 60 degrees latitude about 0.0018 degrees of
            // longitude.
            decimal latAccuracy = Converter.MetersToLatitude(Accuracy);
            decimal longAccuracy = Converter.MetersToLongitude(platformGeoCoordinate.Latitude, Accuracy);

            // Angle 0 is due north: the cosine goes to latitude and the sine to longitude, so
            // points run clockwise on a north-up map.
            for (double angle = 0d; angle < 360d; angle += AngleGranularity)
            {
                decimal angleInRadians = ((decimal)angle) * Converter.DegreesToRadians;

                decimal latDiff = (decimal)Math.Cos((double)angleInRadians) * latAccuracy;
                decimal longDiff = (decimal)Math.Sin((double)angleInRadians) * longAccuracy;

                decimal latitude = (decimal)platformGeoCoordinate.Latitude + latDiff;
                decimal longitude = (decimal)platformGeoCoordinate.Longitude + longDiff;

                coordinates.Add(new System.Device.Location.GeoCoordinate((double)latitude, (double)longitude));
            }

            polygon.Points = coordinates;
        }
        #endregion // Updates


        #region Events

        private void BindEvents()
        {
            // OpacityChanged is wired even without a location source. The status subscription is
            // made only here and is not removed by UnbindUpdatingEvents.
            OpacityChanged += OnOpacityChanged;
            if (LocationSource == null)
                return;

            LocationSource.StatusChanged += locStatusWeakEventListener.OnEvent;
            BindUpdatingEvents();
        }

        private void BindUpdatingEvents()
        {
            BindParent();
            BindServiceUpdates();
            BindMapUpdates();
        }

        private void UnbindUpdatingEvents()
        {
            UnbindParent();
            UnbindServiceUpdates();
            UnbindMapUpdates();
        }

        private void BindServiceUpdates()
        {
            // Unsubscribing first means repeated binding, as in BindEvents followed by Enable,
            // leaves one subscription rather than two.
            UnbindServiceUpdates();

            if (LocationSource == null)
                return;

            LocationSource.LocationChanged += locChangeWeakEventListener.OnEvent;
        }

        private void UnbindServiceUpdates()
        {
            if (LocationSource == null)
                return;

            LocationSource.LocationChanged -= locChangeWeakEventListener.OnEvent;
        }

        private void BindMapUpdates()
        {
            // Same unsubscribe-first rule as BindServiceUpdates.
            UnbindMapUpdates();

            if (this.MapExtension == null)
                return;

            this.MapExtension.PropertyChanged += mapPropertyChangedEventListener.OnEvent;
        }

        private void UnbindMapUpdates()
        {
            if (this.MapExtension == null)
                return;

            this.MapExtension.PropertyChanged -= mapPropertyChangedEventListener.OnEvent;
        }

        private void BindParent()
        {
            // Same unsubscribe-first rule; the constructor reaches BindParent both through the
            // Parent setter and through BindEvents.
            UnbindParent();

            if (Parent == null)
            {
                return;
            }

            Parent.LocationChanged += OnParentLocationChanged;
        }

        private void UnbindParent()
        {
            if (Parent == null)
            {
                return;
            }

            Parent.LocationChanged -= OnParentLocationChanged;
        }
        #endregion // Events


        #region Animations

        private void SetupAnimations()
        {
            // The single DoubleAnimation targets this object's AccuracyProperty. AnimateAccuracy
            // and Disable both find it as Children[0] and change its To and Duration in place.
            var animation = new DoubleAnimation { Duration = duration };
            var storyboard = new Storyboard { Duration = duration };

            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(AccuracyProperty));

            storyboard.Children.Add(animation);

            Animation = storyboard;
        }

        private void AnimateAccuracy(double toValue)
        {
            var animation = Animation.Children[0] as DoubleAnimation;
            if (animation == null)
            {
                // Without the expected animation child, the value is set directly and passes
                // through the setter's thresholds.
                Accuracy = toValue;

                return;
            }

            // The previous target is compared with the new one. On the first call To has no value,
            // so the duplicate check and the duration scaling are both skipped.
            double? from = animation.To;
            if (from.HasValue && Math.Abs(from.Value - toValue) < AccuracyChangeTreshold)
            {
                return;
            }

            animation.To = toValue;

            if (from.HasValue)
            {
                // Duration scales linearly with the jump, capped at the full length. Example:
                // moving the target from 30 m to 35 m gives scale 0.5 and a 1 second run; any jump
                // of 10 m or more takes 2 seconds.
                double distance = Math.Abs(from.Value - toValue);
                double scale = Math.Min(distance / 10, 1);
                scale = Math.Max(scale, 0);

                TimeSpan newDuration = TimeSpan.FromSeconds(duration.Seconds * scale);

                animation.Duration = Animation.Duration = newDuration;
            }

            try
            {
                // If the storyboard cannot start, the value is set directly so the halo still
                // reflects the new accuracy.
                Animation.Begin();
            }
            catch (Exception)
            {
                Accuracy = toValue;
            }
        }
        #endregion // Animations


        #region Other
        private void OnOpacityChanged()
        {
            UpdatePolygonOpacity();
        }

        private void OnMapExtensionPropertyChanged(string propName)
        {
            // Only zoom changes matter here. The polygon's points are geographic, so only
            // visibility and opacity, which depend on pixel size, need recomputing.
            if (propName != "ZoomScale")
            {
                return;
            }

            // Runs on the object's Dispatcher rather than inside the map's event handler.
            Dispatcher.BeginInvoke(() =>
                                   {
                                       UpdateVisibility();
                                       UpdateOpacity();
                                   });
        }
        #endregion // Other

        private void OnLocationStatusChanged(LocationStatus locationStatus)
        {
            // Any status other than Ready disables the halo, and so does Ready while IsDisabled is
            // set. On Ready the current fix is applied at once rather than waiting for the next
            // location event.
            if (locationStatus != LocationStatus.Ready || this.IsDisabled)
            {
                Disable();
            }
            else
            {
                Enable();
                UpdateLocationInformation(LocationSource.Location);
            }
        }

        private void OnLocationServiceUpdate(System.Device.Location.GeoCoordinate geoCoordinate)
        {
            UpdateLocationInformation(geoCoordinate);
        }

        private void UpdateLocationInformation(System.Device.Location.GeoCoordinate coordinate)
        {
            // A null coordinate or disabled location pauses and hides the halo. A NaN or infinite
            // horizontal accuracy is ignored and leaves the current halo as it is.
            if (coordinate == null ||
                !IsLocationEnabled)
            {
                this.Animation.Pause();
                this.IsVisible = false;

                return;
            }

            double horizontalAccuracy = coordinate.HorizontalAccuracy;
            if (Double.IsNaN(horizontalAccuracy) || Double.IsInfinity(horizontalAccuracy))
            {
                return;
            }

            AnimateAccuracy(coordinate.HorizontalAccuracy);
        }

        private void OnParentLocationChanged(object sender, EventArgs args)
        {
            Update();
        }

        private void Show()
        {
            // Turning the polygon on also rebuilds its points and opacity, because UpdatePolygon
            // and UpdateOpacity skip their work while it is hidden.
            if (polygon.IsVisible)
            {
                return;
            }

            polygon.IsVisible = true;
            UpdatePolygon();
            UpdateOpacity();
        }
        private void Hide()
        {
            if (!polygon.IsVisible)
            {
                return;
            }

            polygon.IsVisible = false;
        }

        #region Helpers

        /// <summary>
        /// Unit conversions done in decimal on a spherical Earth using the WGS 84 equatorial radius
        /// in meters.
        /// </summary>
        private static class Converter
        {
            #region Fields

            private const decimal RadiansToDegrees = 57.29577951308237993927443245m;

            internal const decimal DegreesToRadians = 0.0174532925199432777777777778m;

            private const decimal EarthRadius = 6378137;

            #endregion // Fields

            #region Methods

            internal static decimal MetersToLatitude(double meters)
            {
                // Arc length over radius gives radians, which are then converted to degrees; 1000
                // m gives about 0.00898 degrees.
                return (decimal)meters / EarthRadius * RadiansToDegrees;
            }

            internal static decimal MetersToLongitude(double latitude, double meters)
            {
                // A circle of latitude has radius R times cos(latitude), so the same distance
                // spans more degrees of longitude away from the equator; at 60 degrees it is twice
                // the latitude figure.
                decimal longAccurancy = EarthRadius * (decimal)Math.Cos((double)((decimal)latitude * DegreesToRadians));
                return (decimal)meters / longAccurancy * RadiansToDegrees;
            }

            internal static byte OpacityToAlpha(double opacity)
            {
                // The cast truncates: 0.2 gives 51, and 0.125 gives 31 (from 31.875).
                return (byte)(255 * opacity);
            }

            internal static decimal MetersToPixels(Nokia.CALTATO.IGeoCoordinates center, int scale, decimal meters)
            {
                // Returns 0 when there is no center or when scale times cos(latitude) is exactly
                // zero, which avoids dividing by zero.
                if (center == null)
                {
                    return 0;
                }

                double latitude = center.Latitude;
                decimal latitudeInRadians = DegreesToRadians * (decimal)latitude;
                decimal latitudeFactor = (decimal)scale * (decimal)Math.Cos((double)latitudeInRadians);
                if (latitudeFactor.Equals((decimal)0))
                {
                    return 0;
                }

                // The result is meters * 100 divided by scale * cos(latitude), times the logical
                // DPI, so a larger scale value gives fewer pixels.
                decimal metersPerInterval = meters * 100;
                decimal pixelsPerMeter = metersPerInterval / latitudeFactor;
                return pixelsPerMeter * (decimal)DisplayProperties.LogicalDpi;
            }

            #endregion // Methods
        }
        #endregion // Helpers
    }
}
