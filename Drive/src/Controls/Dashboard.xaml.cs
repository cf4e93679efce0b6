/*
 * Drives the dashboard strip that shows current speed, speed limit, remaining distance, remaining
 * time and an optional traffic delay. Callers push values through write-only setters and
 * SetTimeMeasure, and most of these compare against what is displayed and write only changed text,
 * font or brush. The Orientation setter updates the shared isLandscape flag and applies landscape
 * or portrait sizes, unit layout and margins from AppResources. It then re-runs the traffic-delay
 * placement and the speed-limit width so both follow the new layout. ShowHideTrafficDelay moves
 * the traffic panel between the time panel (portrait) and the root grid (landscape), and
 * AdjustSpeedLimit sizes the speed-limit box from orientation, culture and traffic visibility.
 */
using System;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace Drive.Controls
{
    using System.Windows.Controls;

    using Drive.Common.Assets.i18n;
    using Drive.Controls.Interfaces;
    using Drive.Entities;
    using Drive.FrameworkExtensions;
    using Drive.Services;
    using Drive.Services.Interfaces;
    using Drive.Utils;

    using GestureEventArgs = System.Windows.Input.GestureEventArgs;

    public partial class Dashboard : IDashboard, IDrawerTopControl
    {
        /// <summary>
        /// Backing field for IsUs; SpeedLimit reads it through the private getter when it picks the
        /// portrait font size.
        /// </summary>
        private bool isUs = false;

        /// <summary>
        /// Set only by the Orientation setter; SpeedLimit, AdjustSpeedLimit and
        /// ShowHideTrafficDelay branch on it, so anything applied before the first Orientation
        /// assignment follows the portrait rules.
        /// </summary>
        private bool isLandscape = false;

        /// <summary>
        /// Fixed in the constructor from the UI culture; when true and the traffic delay is hidden,
        /// landscape gives the speed-limit value a wider slot.
        /// </summary>
        private readonly bool isLongUnitLanguage;

        /// <summary>
        /// Compared exactly against CurrentUICulture.ToString(), so "ko-KR" matches while a neutral
        /// "ko" does not.
        /// </summary>
        private string[] longUnitLanguages = new[] { "ar-SA", "zh-CN", "el-GR", "he-IL", "hi-IN", "ko-KR", "fa-IR", "us-UA" };

        private PageOrientation orientation;

        /// <summary>
        /// One subscription is attached to both the speed block and the speed-limit container, so a
        /// hold on either raises the same handler; remove mirrors add to detach from both.
        /// </summary>
        public event EventHandler<GestureEventArgs> SpeedHold
        {
            add
            {
                this.SpeedBlock.Hold += value;
                this.SpeedLimitContainer.Hold += value;
            }
            remove
            {
                this.SpeedBlock.Hold -= value;
                this.SpeedLimitContainer.Hold -= value;
            }
        }

        public event EventHandler<GestureEventArgs> DistanceHold
        {
            add { this.DistancePanel.Hold += value; }
            remove { this.DistancePanel.Hold -= value; }
        }

        public event EventHandler<GestureEventArgs> TimeHold
        {
            add { this.TimePanel.Hold += value; }
            remove { this.TimePanel.Hold -= value; }
        }

        /// <summary>
        /// Derived from the panel's visibility rather than a stored flag, so it always reflects
        /// what ShowHideTrafficDelay last set.
        /// </summary>
        private bool IsTrafficVisible
        {
            get { 
                return this.TrafficDelayPanel.Visibility == Visibility.Visible; 
            }
        }

        public PageOrientation Orientation
        {
            get { return this.orientation; }
            set
            {
                this.orientation = value;

                // Must be updated before the helper calls below and ShowHideTrafficDelay, which
                // all read isLandscape.
                this.isLandscape = FwUtils.IsLandscape(value);
                if (this.isLandscape)
                {
                    this.Height = AppResources.Get<double>("UI_Dashboard_Height_Landscape");
                    this.SetNumberFontSize(AppResources.Get<double>("UI_Dashboard_NumberFontSize_Landscape"));
                    this.SetUnitOrientation(System.Windows.Controls.Orientation.Horizontal);
                    this.SetUnitAlignment(isLandscape);
                    this.SetSpeedLimitIconWidth(
                        AppResources.Get<double>("UI_Dashboard_SpeedLimitIconWidth_Landscape"));
                    this.SetUnitMargin(AppResources.Get<Thickness>("UI_Dashboard_UnitMargin_Landscape"));
                }
                else
                {
                    this.Height = AppResources.Get<double>("UI_Dashboard_Height_Portrait");
                    this.SetNumberFontSize(AppResources.Get<double>("UI_Dashboard_NumberFontSize_Portrait"));
                    this.SetUnitOrientation(System.Windows.Controls.Orientation.Vertical);
                    this.SetUnitAlignment(isLandscape);
                    this.SetSpeedLimitIconWidth(
                        AppResources.Get<double>("UI_Dashboard_SpeedLimitIconWidth_Portrait"));
                    this.SetUnitMargin(AppResources.Get<Thickness>("UI_Dashboard_UnitMargin_Portrait"));
                }

                // Re-applies the current traffic visibility under the new orientation, which
                // re-parents the delay panel and resets the grid column and visual state; without
                // it the panel would stay in the previous orientation's container.
                this.ShowHideTrafficDelay(this.IsTrafficVisible);

                this.AdjustSpeedLimit();
            }
        }

        public bool IsUs
        {
            private get
            {
                return this.isUs;
            }
            set
            {
                // Changing this does not resize a speed limit already shown; the US portrait font
                // is chosen only when SpeedLimit is next set, so set IsUs first.
                this.isUs = value;
                Visibility usVisibility;
                string speedLimitBackgroundIconPath;
                if (this.isUs)
                {
                    usVisibility = Visibility.Visible;
                    speedLimitBackgroundIconPath = "UI_Dashboard_SpeedLimitBG_US_Path";
                }
                else
                {
                    usVisibility = Visibility.Collapsed;
                    speedLimitBackgroundIconPath = "UI_Dashboard_SpeedLimitBG_Path";
                }

                // The max caption is shown only in US mode, and the resource key for the
                // speed-limit background image switches with it.
                this.SpeedLimitMaxText.Visibility = usVisibility;
                this.SpeedLimitIcon.Source =
                    FwUtils.GetBitmapImage(AppResources.Get<string>(speedLimitBackgroundIconPath));
            }
        }

        public bool IsOverSpeeding
        {
            set
            {
                // When overspeeding, number and unit share one text brush over a highlighted
                // background; otherwise the background is transparent and number and unit use
                // their normal brushes.
                SolidColorBrush bgBrush, numberBrush, unitBrush;
                if (value)
                {
                    bgBrush = AppResources.Get<SolidColorBrush>("UI_Dashboard_IsOverSpeeding_BG_Brush");
                    numberBrush = AppResources.Get<SolidColorBrush>("UI_Dashboard_IsOverSpeeding_Text_Brush");
                    unitBrush = AppResources.Get<SolidColorBrush>("UI_Dashboard_IsOverSpeeding_Text_Brush");
                }
                else
                {
                    bgBrush = new SolidColorBrush(Colors.Transparent);
                    numberBrush = AppResources.Get<SolidColorBrush>("UI_Dashboard_Number_Brush");
                    unitBrush = AppResources.Get<SolidColorBrush>("UI_Dashboard_Unit_Brush");
                }

                // The current background is read with as, so a brush that is not a SolidColorBrush
                // compares against null and is replaced.
                if (!FwUtils.AreEquals(bgBrush, this.SpeedLimitContainer.Background as SolidColorBrush))
                {
                    this.SpeedLimitContainer.Background = bgBrush;
                }

                if (!FwUtils.AreEquals(numberBrush, this.SpeedNumber.Foreground as SolidColorBrush))
                {
                    this.SpeedNumber.Foreground = numberBrush;
                }

                if (!FwUtils.AreEquals(unitBrush, this.SpeedUnit.Foreground as SolidColorBrush))
                {
                    this.SpeedUnit.Foreground = unitBrush;
                }
            }
        }

        public string SpeedLimit
        {
            set
            {
                // Null, empty and "-" all collapse the whole speed-limit block and return early,
                // leaving the previous number text in place.
                bool isValidValue = !string.IsNullOrEmpty(value) && value != "-";
                if (!isValidValue)
                {
                    this.SpeedLimitBlock.Visibility = Visibility.Collapsed;
                    return;
                }

                this.SpeedLimitBlock.Visibility = Visibility.Visible;

                double fontSize;
                // Length counts characters: "120" takes the long font, "90" the regular one; in
                // portrait the regular size also depends on IsUs.
                if (value.Length > 2)
                {
                    // 3-digit speed limits are displayed in a smaller font size
                    if (isLandscape)
                    {
                        fontSize = AppResources.Get<double>("UI_Dashboard_SpeedLimitFontSize_Long_Landscape");
                    }
                    else
                    {
                        fontSize = AppResources.Get<double>("UI_Dashboard_SpeedLimitFontSize_Long_Portrait");
                    }
                }
                else
                {
                    if (isLandscape)
                    {
                        fontSize = AppResources.Get<double>("UI_Dashboard_SpeedLimitFontSize_Landscape");
                    }
                    else
                    {
                        fontSize = this.IsUs
                            ? AppResources.Get<double>("UI_Dashboard_SpeedLimitFontSize_US_Portrait")
                            : AppResources.Get<double>("UI_Dashboard_SpeedLimitFontSize_Portrait");
                    }
                }

                // Font size and text are written only when they differ from what is displayed.
                if (this.SpeedLimitNumber.FontSize != fontSize)
                {
                    this.SpeedLimitNumber.FontSize = fontSize;
                }

                if (this.SpeedLimitNumber.Text != value)
                {
                    this.SpeedLimitNumber.Text = value;
                }
            }
        }

        public GenericMeasure Speed
        {
            set
            {
                // Value and unit are compared separately, so a unit-only change still updates the
                // display.
                if (SpeedNumber.Text != value.Value)
                {
                    this.SpeedNumber.Text = value.Value;
                }
                if (SpeedUnit.Text != value.Unit)
                {
                    this.SpeedUnit.Text = value.Unit;
                }
            }
        }

        public GenericMeasure DistanceMeasure
        {
            set
            {
                if (this.DistanceNumber.Text != value.Value)
                {
                    this.DistanceNumber.Text = value.Value;
                }
                if (this.DistanceUnit.Text != value.Unit)
                {
                    this.DistanceUnit.Text = value.Unit;
                }
            }
        }

        /// <summary>
        /// The traffic line shows when the setting is enabled and the request state is anything but
        /// ERROR_NOT_AVAILABLE. Offline is checked before ERROR_REQUEST, so offline wins when both
        /// hold; both cases dim the panel to 0.4.
        /// </summary>
        public void SetTimeMeasure(
            GenericMeasure timeMeasure, double trafficDealy, TrafficRequestState trafficState, bool trafficSettingEnabled, bool isOffline)
        {
            double opacity = 1;

            bool dashboardTrafficVisible
                = trafficSettingEnabled && trafficState != TrafficRequestState.ERROR_NOT_AVAILABLE;

            if (dashboardTrafficVisible)
            {
                string trafficDelayText;
                if (isOffline)
                {
                    trafficDelayText = StringResources.wp_drive_trafficFlow_statusOffline_a0m;
                    opacity = 0.4;
                }
                else if (trafficState == TrafficRequestState.ERROR_REQUEST)
                {
                    trafficDelayText
                        = "-";
                    opacity = 0.4;
                }
                else
                {
                    // For a measure with Value "5" and Unit "min" this yields " 5 min", with a
                    // leading space.
                    var measure
                        = TimeHelper.GetReadableMeasure(trafficDealy, true);

                    trafficDelayText
                        = $" {measure.Value} {measure.Unit}";
                }

                // When traffic is not shown, the delay text keeps its old value; only opacity and
                // visibility change below.
                this.TrafficDelayNumber.Text
                    = trafficDelayText;
            }

            if (TimeNumber.Text != timeMeasure.Value)
            {
                TimeNumber.Text = timeMeasure.Value;
            }
            if (TimeUnit.Text != timeMeasure.Unit)
            {
                TimeUnit.Text = timeMeasure.Unit;
            }

            // Opacity returns to 1 on every call unless one of the dimmed branches set 0.4.
            this.TrafficDelayPanel
                .Opacity = opacity;

            // Re-layout runs only when visibility actually changes, because ShowHideTrafficDelay
            // moves the panel between parents.
            if (dashboardTrafficVisible != IsTrafficVisible)
            {
                ShowHideTrafficDelay(
                    dashboardTrafficVisible);
            }
        }

        /// <summary>
        /// Returns the Height chosen by the Orientation setter from the landscape or portrait
        /// resource.
        /// </summary>
        public double ControlHeight
        {
            get { return this.Height; }
        }

        /// <summary>
        /// Constructor of Dashboard.
        /// </summary>
        public Dashboard()
        {
            this.InitializeComponent();

            // Evaluated once at construction, so a later change of UI culture does not update it.
            this.isLongUnitLanguage
                = this.longUnitLanguages.Contains(System.Globalization.CultureInfo.CurrentUICulture.ToString());
        }

        /// <summary>
        /// Recomputes the speed-limit box width whenever the speed block is resized.
        /// </summary>
        private void OnSpeedBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.AdjustSpeedLimit();
        }

        /// <summary>
        /// The box width is the value slot plus the current icon width, so this must run after
        /// SetSpeedLimitIconWidth and after traffic visibility settles; a value slot of 60 with a
        /// 40-wide icon gives 100. In landscape the wider long-language slot is used only while the
        /// traffic delay is hidden, because the delay panel otherwise occupies a column of the root
        /// grid.
        /// </summary>
        private void AdjustSpeedLimit()
        {
            double limitValueWidth;
            if (!isLandscape)
            {
                // Fixed width in portrait
                limitValueWidth = AppResources.Get<double>("UI_Dashboard_SpeedLimitValueWidth_Portrait");
            }
            else
            {
                // Landscape orientation
                // Limit value is wider in long-language-unit countries
                string limitValueWidthName
                    = (this.isLongUnitLanguage && !this.IsTrafficVisible)
                        ? "UI_Dashboard_SpeedLimitValueWidth_LongLangs_Landscape"
                        : "UI_Dashboard_SpeedLimitValueWidth_Landscape";
                        
                limitValueWidth
                    = AppResources.Get<double>(limitValueWidthName);
            }

            this.SpeedLimitContainer
                .Width = limitValueWidth + this.SpeedLimitIcon.Width;
        }

        /// <summary>
        /// Speed, distance and time numbers always share one font size.
        /// </summary>
        private void SetNumberFontSize(double fontSize)
        {
            this.SpeedNumber
                .FontSize = fontSize;

            this.DistanceNumber
                .FontSize = fontSize;

            this.TimeNumber
                .FontSize = fontSize;
        }

        /// <summary>
        /// Horizontal in landscape places each unit beside its number; vertical in portrait stacks
        /// them.
        /// </summary>
        private void SetUnitOrientation(Orientation orientation)
        {
            this.SpeedPanel
                .Orientation = orientation;

            this.DistancePanel
                .Orientation = orientation;

            this.TimePanel
                .Orientation = orientation;
        }

        /// <summary>
        /// Landscape left-aligns all three units; portrait aligns speed, distance and time units
        /// left, center and right respectively.
        /// </summary>
        private void SetUnitAlignment(bool isLandscape)
        {

            if (isLandscape)
            {
                this.SpeedUnit
                    .TextAlignment = TextAlignment.Left;
                this.DistanceUnit
                    .TextAlignment = TextAlignment.Left;
                this.TimeUnit
                    .TextAlignment = TextAlignment.Left;
            }
            else
            {
                this.SpeedUnit
                    .TextAlignment = TextAlignment.Left;

                this.DistanceUnit
                    .TextAlignment = TextAlignment.Center;

                this.TimeUnit
                    .TextAlignment = TextAlignment.Right;
            }
        }

        private void SetSpeedLimitIconWidth(double width)
        {
            this.SpeedLimitIcon
                .Width = width;
        }

        /// <summary>
        /// The same Thickness is applied to all three unit blocks.
        /// </summary>
        private void SetUnitMargin(Thickness thickness)
        {
            this.SpeedUnit.Margin = thickness;
            this.DistanceUnit.Margin = thickness;
            this.TimeUnit.Margin = thickness;
        }

        /// <summary>
        /// In landscape the delay panel becomes a direct child of LayoutRoot and column 0 is
        /// auto-sized; in portrait it sits inside TimePanel and takes the place of TimeUnit. The
        /// panel is removed from its old parent before it is added, because an element can have
        /// only one parent and Add would throw otherwise. Hiding leaves the panel in whichever
        /// container it is in.
        /// </summary>
        private void ShowHideTrafficDelay(bool delayVisible)
        {
            if (isLandscape)
            {
                if (delayVisible)
                {
                    if (!this.LayoutRoot.Children.Contains(this.TrafficDelayPanel))
                    {
                        this.TimePanel.Children.Remove(this.TrafficDelayPanel);
                        this.LayoutRoot.Children.Add(this.TrafficDelayPanel);
                    }
                    
                    this.TrafficDelayPanel.Visibility
                        = Visibility.Visible;

                    // Auto lets column 0 shrink to its content while the delay panel is shown; the
                    // other branches restore Star sizing.
                    this.LayoutRoot.ColumnDefinitions[0].Width
                        = new GridLength(1, GridUnitType.Auto);

                    // TrafficDelayLandscape is entered only here; every other path returns to
                    // NormalOrientation, and no transition animation is used.
                    VisualStateManager.GoToState(this, "TrafficDelayLandscape", false);
                }
                else
                {
                    this.LayoutRoot.ColumnDefinitions[0].Width
                        = new GridLength(1, GridUnitType.Star);

                    this.TrafficDelayPanel.Visibility
                        = Visibility.Collapsed;

                    VisualStateManager.GoToState(this, "NormalOrientation", false);
                }

                // A previous portrait layout may have collapsed TimeUnit, so landscape always
                // restores it.
                this.TimeUnit
                    .Visibility = Visibility.Visible;

                this.TrafficDelayPanel
                    .Orientation = System.Windows.Controls.Orientation.Vertical;
            }
            else
            {
                if (delayVisible)
                {
                    if (!this.TimePanel.Children.Contains(this.TrafficDelayPanel))
                    {
                        this.LayoutRoot.Children.Remove(this.TrafficDelayPanel);
                        this.TimePanel.Children.Add(this.TrafficDelayPanel);
                    }

                    this.LayoutRoot.ColumnDefinitions[0].Width
                        = new GridLength(1, GridUnitType.Star);
                        
                    // In portrait the delay text appears where the time unit was, next to the time
                    // number.
                    this.TimeUnit.Visibility
                        = Visibility.Collapsed;

                    this.TrafficDelayPanel.Visibility
                        = Visibility.Visible;
                }
                else
                {
                    this.LayoutRoot.ColumnDefinitions[0].Width
                        = new GridLength(1, GridUnitType.Star);
                        
                    this.TrafficDelayPanel.Visibility
                        = Visibility.Collapsed;

                    this.TimeUnit
                        .Visibility = Visibility.Visible;
                }

                VisualStateManager.GoToState(this, "NormalOrientation", false);
                // Portrait lays the delay horizontally inside the time panel, whereas landscape
                // stacks it vertically.
                this.TrafficDelayPanel.Orientation
                    = System.Windows.Controls.Orientation.Horizontal;
            }

            // Runs last because AdjustSpeedLimit reads IsTrafficVisible, which the steps above
            // have just changed.
            this.AdjustSpeedLimit();
        }

        /// <summary>
        /// Forwards to the control's own Hold event, covering the whole dashboard, unlike the
        /// per-panel SpeedHold, DistanceHold and TimeHold events.
        /// </summary>
        event EventHandler<GestureEventArgs> IDrawerTopControl.Hold
        {
            add { base.Hold += value; }
            remove { base.Hold -= value; }
        }
    }
}
