/*
 * Draws a battery indicator whose image, fill brush and fill width are recomputed from four
 * inputs: status, remaining percent, power source and day mode. Each setter ignores unchanged
 * values and calls only the Update methods its input affects. Those methods ask the matching Get
 * method for a value and write it to the dependency properties Source,
 * RemainingChargeBorderBackground and RemainingChargeBorderWidth. The control starts collapsed and
 * becomes visible once a border image path resolves. It slides in or out horizontally through a
 * PlaneProjection offset, and a finished slide-out collapses it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Drive.Common.Extensions;
using Drive.Common.Utils;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Info;

namespace Drive.Controls
{
    public class BatteryIcon : Control, IBatteryIcon
    {
        #region Image

        /// <summary>
        /// Registered with null metadata, so there is no default value and no change callback;
        /// UpdateImageUri fills it with a BitmapImage that it keeps reusing.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(ImageSource),
            typeof(BatteryIcon),
            null);

        public ImageSource Source
        {
            get { return (ImageSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        #endregion

        #region RemainingChargeBorderWidth

        /// <summary>
        /// Fill width computed by GetBorderWidth: 0 while on external power, otherwise a share of
        /// CHARGING_BORDER_WIDTH.
        /// </summary>
        public static readonly DependencyProperty RemainingChargeBorderWidthProperty = DependencyProperty.Register(
            "RemainingChargeBorderWidth",
            typeof(double),
            typeof(BatteryIcon),
            null);

        public double RemainingChargeBorderWidth
        {
            get { return (double)GetValue(RemainingChargeBorderWidthProperty); }
            set { SetValue(RemainingChargeBorderWidthProperty, value); }
        }

        #endregion

        #region RemainingChargeBorderBackground

        /// <summary>
        /// Holds the day or night fill brush, or null while on external power or for a status
        /// outside the five listed cases.
        /// </summary>
        public static readonly DependencyProperty RemainingChargeBorderBackgroundProperty = DependencyProperty.Register(
            "RemainingChargeBorderBackground",
            typeof(SolidColorBrush),
            typeof(BatteryIcon),
            null);

        public SolidColorBrush RemainingChargeBorderBackground
        {
            get { return (SolidColorBrush)GetValue(RemainingChargeBorderBackgroundProperty); }
            set { SetValue(RemainingChargeBorderBackgroundProperty, value); }
        }

        #endregion

        #region Status

        private BatteryIconStatus status;

        public BatteryIconStatus Status
        {
            get { return status; }
            set
            {
                // Status changes the image, the brush and the width, so all three updates run; an
                // equal value returns early so no dependency property is touched.
                if (status == value) return;

                status = value;
                UpdateImageUri();
                UpdateColor();
                UpdateRemainingChargeWidth();
            }
        }

        #endregion

        #region Position

        private int remainingChargePercent;

        public int RemainingChargePercent
        {
            get { return remainingChargePercent; }
            set
            {
                // Only the fill width depends on the percentage, so the image and brush are left
                // alone. No clamping happens: a value of 150 gives a width of 1.5 times
                // CHARGING_BORDER_WIDTH.
                if (remainingChargePercent == value) return;

                remainingChargePercent = value;
                UpdateRemainingChargeWidth();
            }
        }

        #endregion

        #region Power Source

        private PowerSource powerSource;

        public PowerSource PowerSource
        {
            get { return powerSource; }
            set
            {
                // Switching power source affects all three outputs: on external power the image
                // comes from the connected set, and the fill brush and width are cleared.
                if (powerSource == value) return;

                powerSource = value;

                UpdateBatteryIcon();
            }
        }

        #endregion

        #region Visibility

        /// <summary>
        /// Explicit interface member that exposes the control's own Visibility, read-only, to
        /// IBatteryIcon callers.
        /// </summary>
        Visibility IBatteryIcon.Visibility
        {
            get { return Visibility; }
        }

        #endregion

        #region File path

        /// <summary>
        /// Field initializers run once per instance, before the constructor body, so every path,
        /// brush and width is looked up through AppResources at construction and never refreshed.
        /// </summary>
        private readonly string DAY_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_Day_Border_Path");
        private readonly string NIGHT_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_Night_Border_Path");

        /// <summary>
        /// Connected paths come in one day/night pair per status, because while charging the image
        /// alone shows the level; when not connected a single pair is used and the level is carried
        /// by the fill width instead.
        /// </summary>
        private readonly string CONNECTED_CRITICAL_DAY_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedCriticalDay_Border_Path");
        private readonly string CONNECTED_CRITICAL_NIGHT_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedCriticalNight_Border_Path");

        private readonly string CONNECTED_LOW_DAY_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedLowDay_Border_Path");
        private readonly string CONNECTED_LOW_NIGHT_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedLowNight_Border_Path");

        private readonly string CONNECTED_NORMAL_DAY_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedNormalDay_Border_Path");
        private readonly string CONNECTED_NORMAL_NIGHT_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedNormalNight_Border_Path");

        private readonly string CONNECTED_PLENTY_DAY_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedPlentyDay_Border_Path");
        private readonly string CONNECTED_PLENTY_NIGHT_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedPlentyNight_Border_Path");

        private readonly string CONNECTED_FULL_DAY_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedFullDay_Border_Path");
        private readonly string CONNECTED_FULL_NIGHT_ICON_PATH = AppResources.Get<string>("UI_BatteryIcon_ConnectedFullNight_Border_Path");
        #endregion

        #region Background Color

        private readonly SolidColorBrush DAY_FILL_BRUSH = AppResources.Get<SolidColorBrush>("UI_BatteryIcon_Day_Fill");
        private readonly SolidColorBrush NIGHT_FILL_BRUSH = AppResources.Get<SolidColorBrush>("UI_BatteryIcon_Night_Fill");

        #endregion

        #region Width

        /// <summary>
        /// Full-charge fill width; GetBorderWidth scales it by RemainingChargePercent.
        /// </summary>
        private readonly double CHARGING_BORDER_WIDTH = AppResources.Get<double>("UI_BatteryIcon_Fill_Width");

        #endregion

        #region Day Mode

        private bool isDayMode;

        public bool IsDayMode
        {
            get { return isDayMode; }
            set
            {
                // Day mode only picks between image and brush variants, so the width update is
                // skipped.
                if (isDayMode == value) return;

                isDayMode = value;
                UpdateImageUri();
                UpdateColor();
            }
        }

        #endregion

        #region Animation

        /// <summary>
        /// Hidden position of the slide: 70 units to the left of the resting offset of 0.
        /// </summary>
        private const double SLIDE_HORIZONTAL_PIXEL_OFFSET = -70;

        /// <summary>
        /// Begin delay shared by SlideIn and SlideOut, so neither waits before animating.
        /// </summary>
        private readonly TimeSpan? slideInBeginTime = TimeSpan.FromMilliseconds(0);
        private Storyboard slideStoryboard;
        private DoubleAnimation slideAnimation;

        #endregion

        public BatteryIcon()
        {
            DefaultStyleKey = typeof(BatteryIcon);

            // Stays hidden until UpdateImageUri resolves a path, which any of the setters or
            // SlideIn can trigger.
            Visibility = Visibility.Collapsed;

            // The projection must exist before SetupSlideAnimation, which targets it, and the
            // storyboard must exist before the animation, which is added to its children.
            Projection = new PlaneProjection();

            SetupSlideStoryboard();
            SetupSlideAnimation();
        }

        #region Animation

        private void SetupSlideAnimation()
        {
            slideAnimation = new DoubleAnimation();
            Storyboard.SetTarget(slideAnimation, Projection);
            Storyboard.SetTargetProperty(slideAnimation, new PropertyPath(PlaneProjection.GlobalOffsetXProperty));

            slideStoryboard.Children.Add(slideAnimation);
        }

        private void SetupSlideStoryboard()
        {
            // Guard keeps the Completed handler from being attached more than once.
            if (slideStoryboard == null)
            {
                slideStoryboard = new Storyboard();
                slideStoryboard.Completed += OnStoryboardCompleted;
            }
        }

        #endregion

        #region Controls

        /// <summary>
        /// Refreshes the icon first, which may make it Visible. If the refresh left it collapsed
        /// because no path fits the state, or duration is 0, it finishes at once without moving;
        /// otherwise it animates the offset from -70 to 0 over duration milliseconds.
        /// </summary>
        public void SlideIn(double duration)
        {
            //Need to call this almost everywhere since this control can be shown by different services and we do not know in which order they will be called.
            UpdateBatteryIcon();

            if (duration == 0 || Visibility == Visibility.Collapsed)
            {
                OnSlideInCompleted();
            }
            else
            {
                Animate(SLIDE_HORIZONTAL_PIXEL_OFFSET, 0, slideInBeginTime, duration);
            }
        }

        /// <summary>
        /// Slides the offset from 0 to -70, after which the completion handler collapses the
        /// control. With duration 0 it collapses immediately, and an already collapsed control
        /// stays collapsed.
        /// </summary>
        public void SlideOut(double duration)
        {
            if (duration == 0 || Visibility == Visibility.Collapsed)
            {
                OnSlideOutCompleted();
            }
            else
            {
                Animate(0, SLIDE_HORIZONTAL_PIXEL_OFFSET, slideInBeginTime, duration);
            }
        }

        #endregion

        #region BackgroundColor

        private bool IsConnectedToPowerSource()
        {
            return powerSource == PowerSource.External;
        }

        private void UpdateBatteryIcon()
        {
            UpdateImageUri();
            UpdateColor();
            UpdateRemainingChargeWidth();
        }

        private void UpdateImageUri()
        {
            // A null path collapses the control. Otherwise the BitmapImage already in Source is
            // reused, or one is created, and UriSource is assigned only when the path text
            // differs, so an unchanged path does not reload the image.
            string uri = GetNewUriString();

            if (uri == null)
            {
                Visibility = Visibility.Collapsed;
            }
            else
            {
                var image = Source as BitmapImage;
                if (image == null)
                {
                    image = new BitmapImage();
                    Source = image;
                }

                if (image.UriSource == null || image.UriSource.ToString() != uri)
                {
                    image.UriSource = new Uri(uri, UriKind.Relative);
                }

                // Any setter that reaches this point makes the icon visible, not only SlideIn.
                if (this.Visibility != System.Windows.Visibility.Visible)
                {
                    Visibility = Visibility.Visible;
                }
            }
        }

        private void UpdateColor()
        {
            SolidColorBrush brush = GetBorderBackground();

            // Skips the assignment when FwUtils.AreEquals reports the current and new brushes
            // equal, so the dependency property is not set again needlessly.
            if (FwUtils.AreEquals(RemainingChargeBorderBackground, brush)) return;

            RemainingChargeBorderBackground = brush;
        }

        private void UpdateRemainingChargeWidth()
        {
            double width = GetBorderWidth();

            // Exact double comparison; an equal width leaves the property untouched.
            if (RemainingChargeBorderWidth == width) return;

            RemainingChargeBorderWidth = width;
        }

        #endregion

        #region GetFilePath

        private string GetNewUriString()
        {
            // Connected: each status maps to its own day/night path, and any value outside the
            // four named cases falls through to the Full pair. Not connected: the five listed
            // statuses share DAY_ICON_PATH or NIGHT_ICON_PATH, and any other value returns null,
            // which UpdateImageUri turns into a collapsed control.
            if (IsConnectedToPowerSource())
            {
                switch (status)
                {
                    case BatteryIconStatus.Critical: return IsDayMode ? CONNECTED_CRITICAL_DAY_ICON_PATH : CONNECTED_CRITICAL_NIGHT_ICON_PATH;
                    case BatteryIconStatus.Low: return IsDayMode ? CONNECTED_LOW_DAY_ICON_PATH : CONNECTED_LOW_NIGHT_ICON_PATH;
                    case BatteryIconStatus.Normal: return IsDayMode ? CONNECTED_NORMAL_DAY_ICON_PATH : CONNECTED_NORMAL_NIGHT_ICON_PATH;
                    case BatteryIconStatus.Plenty: return IsDayMode ? CONNECTED_PLENTY_DAY_ICON_PATH : CONNECTED_PLENTY_NIGHT_ICON_PATH;
                    case BatteryIconStatus.Full:
                    default: return IsDayMode ? CONNECTED_FULL_DAY_ICON_PATH : CONNECTED_FULL_NIGHT_ICON_PATH;
                }
            }
            else
            {
                switch (status)
                {
                    case BatteryIconStatus.Critical:
                    case BatteryIconStatus.Low:
                    case BatteryIconStatus.Normal:
                    case BatteryIconStatus.Plenty:
                    case BatteryIconStatus.Full: return IsDayMode ? DAY_ICON_PATH : NIGHT_ICON_PATH;
                }
            }
            return null;
        }

        private SolidColorBrush GetBorderBackground()
        {
            // Null while connected, so the fill has no brush; otherwise the day or night brush for
            // the five listed statuses, and null for any other value.
            if (IsConnectedToPowerSource()) return null;

            switch (status)
            {
                case BatteryIconStatus.Critical:
                case BatteryIconStatus.Low:
                case BatteryIconStatus.Normal:
                case BatteryIconStatus.Plenty:
                case BatteryIconStatus.Full: return isDayMode ? DAY_FILL_BRUSH : NIGHT_FILL_BRUSH;
            }

            return null;
        }

        private double GetBorderWidth()
        {
            if (IsConnectedToPowerSource()) return 0;
            
            switch (status)
            {
                case BatteryIconStatus.Critical:
                case BatteryIconStatus.Low:
                case BatteryIconStatus.Normal:
                case BatteryIconStatus.Plenty:
                case BatteryIconStatus.Full:
                    // Example: if CHARGING_BORDER_WIDTH is 40 and the percent is 33, 40 * 33 =
                    // 1320 is a double, so dividing by 100 gives 13.2 with no integer truncation.
                    // On external power or for an unlisted status the width is 0.
                    return CHARGING_BORDER_WIDTH * RemainingChargePercent / 100;
            }

            return 0;
        }

        #endregion

        #region Animation

        /// <summary>
        /// Duration is taken in milliseconds. The single animation is reused, so each slide
        /// overwrites From, To and the timing before calling Begin.
        /// </summary>
        private void Animate(Double from, Double to, TimeSpan? beginTime, Double duration)
        {
            slideAnimation.From = from;
            slideAnimation.To = to;
            slideAnimation.Duration = TimeSpan.FromMilliseconds(duration);
            slideAnimation.BeginTime = beginTime;

            slideStoryboard.Begin();
        }

        private void OnStoryboardCompleted(Object sender, EventArgs e)
        {
            // Which slide finished is inferred from the end offset: 0 means a slide-in, anything
            // else a slide-out. Stop runs only after this check, so the check reads the animated
            // end value.
            if (((PlaneProjection)Projection).GlobalOffsetX == 0)
            {
                OnSlideInCompleted();
            }
            else
            {
                OnSlideOutCompleted();
            }

            slideStoryboard.Stop();
        }

        /// <summary>
        /// A finished slide-in needs no further action.
        /// </summary>
        private void OnSlideInCompleted()
        {
        }

        private void OnSlideOutCompleted()
        {
            // A later SlideIn makes the icon visible again through UpdateBatteryIcon when a path
            // resolves.
            Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
