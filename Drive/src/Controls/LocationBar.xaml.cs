/*
 * A drawer bar that shows the current street name, with colors and a no-GPS icon driven by the
 * LocationBarState passed to SetState. HasGps uses day or night colors based on the cached
 * IsDayMode flag. Disabled uses alert colors and a fixed icon. GpsLost and Initial start a 500 ms
 * DispatcherTimer that cycles the icon through three resource images, and Initial uses its own
 * image set. IsDayMode recolors only while the state is HasGps, so the final colors are the same
 * whichever of SetState and IsDayMode is called first.
 */
using System;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Drive.Controls
{
    public partial class LocationBar : DrawerControl, ILocationBar
    {
        private bool isDayMode;
        /// <summary>
        /// The last state given to SetState. It decides whether IsDayMode recolors the bar and
        /// which image set ResetNoGPSIcon uses.
        /// </summary>
        private LocationBarState barState;

        #region View controls' properties
        public string Text
        {
            set
            {
                // Identical text is not written again.
                if (CurrentStreet.Text != value)
                {
                    CurrentStreet.Text = value;
                }
            }
        }

        public bool IsDayMode
        {
            set
            {
                this.isDayMode = value;

                if (this.barState == LocationBarState.HasGps)
                {
                    BarColors barColors = this.GetHasGpsBarColor();
                    this.SetBarColors(barColors);
                }
            }
        }

        /// <summary>
        /// The orientation value itself is ignored. Setting it only re-runs Align.
        /// </summary>
        public PageOrientation Orientation
        {
            set
            {
                Align();
            }
        }
        #endregion

        public LocationBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Created lazily on the first start and reused after that, so its Tick handler is attached
        /// only once.
        /// </summary>
        DispatcherTimer animationeTimer;

        public void SetState(LocationBarState state)
        {
            this.barState = state;

            switch (state)
            {
                case LocationBarState.HasGps:
                    {
                        BarColors color = this.GetHasGpsBarColor();
                        this.SetBarColors(color);

                        // Stops the icon animation and hides the icon. The icon source stays on
                        // whatever frame was shown last.
                        StopLookingForGPSTimer();

                        this.NoGPSIcon.Visibility = Visibility.Collapsed;


                        break;
                    }

                case LocationBarState.Disabled:
                    this.SetBarColors(BarColors.Alert);

                    StopLookingForGPSTimer();
                    // The timer is stopped before the fixed disabled icon is set, so no later tick
                    // replaces it.
                    SetNoGPSIconSource(AppResources.Get<string>("UI_LocationBar_NoGPSIcon_Disabled"));
                    this.NoGPSIcon.Visibility = Visibility.Visible;

                    break;

                case LocationBarState.GpsLost:
                    this.SetBarColors(BarColors.Alert);

                    // If the timer is already running, it keeps cycling without a reset. If it was
                    // stopped, the next frame is shown at once.
                    StartLookingForGPSTimer();
                    this.NoGPSIcon.Visibility = Visibility.Visible;

                    break;

                // Initial falls through to default, so any state not listed is styled the same way
                // as Initial.
                case LocationBarState.Initial:

                default:
                    this.SetBarColors(BarColors.Initial);

                    StartLookingForGPSTimer();
                    this.NoGPSIcon.Visibility = Visibility.Visible;

                    break;

            }
        }

        private enum BarColors
        {
            Day,
            Night,
            Alert,
            Initial
        }

        private void SetBarColors(BarColors color)
        {
            // These starting values are overwritten in every branch of the switch below.
            string textBrashKey = "UI_LocationBar_Text_Day_Brush";
            string bgBrashKey = "UI_LocationBar_BG_Initial_Brush";

            switch (color)
            {
                case BarColors.Day:
                    textBrashKey = "UI_LocationBar_Text_Day_Brush";
                    bgBrashKey = "UI_LocationBar_BG_Day_Brush";

                    break;
                case BarColors.Night:
                    textBrashKey = "UI_LocationBar_Text_Night_Brush";
                    bgBrashKey = "UI_LocationBar_BG_Night_Brush";

                    break;
                case BarColors.Alert:
                    textBrashKey = "UI_LocationBar_Text_NoGPS_Brush";
                    bgBrashKey = "UI_LocationBar_BG_NoGPS_Brush";

                    break;
                case BarColors.Initial:

                default:
                    textBrashKey = "UI_LocationBar_Text_Day_Brush";
                    bgBrashKey = "UI_LocationBar_BG_Initial_Brush";

                    break;
            }

            // The resource brush objects themselves are assigned here, not copied into existing
            // brushes.
            this.CurrentStreet.Foreground = AppResources.Get<SolidColorBrush>(textBrashKey);
            this.LayoutRoot.Background = AppResources.Get<SolidColorBrush>(bgBrashKey);
        }

        private BarColors GetHasGpsBarColor()
        {
            BarColors barColors;
            if (this.isDayMode)
            {
                barColors = BarColors.Day;
            }
            else
            {
                barColors = BarColors.Night;
            }
            return barColors;
        }

        public double GetVisibleHeight()
        {
            return AppResources.Get<double>("UI_LocationBar_Height");
        }

        /// <summary>
        /// Open and Closed put the bar at PageHeight - PanelTargetOffset - Height. For example, 800
        /// - 200 - 50 = 550. FullscreenMap and any other state give PageHeight, which puts the
        /// bar's top at the page bottom. nextPageNumber is not used.
        /// </summary>
        protected override double GetTargetOffset(DrawerMenuState nextState, uint nextPageNumber)
        {
            switch (nextState)
            {
                case DrawerMenuState.Open:
                case DrawerMenuState.Closed:
                    {
                        return PageHeight - PanelTargetOffset - this.Height;
                    }

                case DrawerMenuState.FullscreenMap:
                default:
                    {
                        return PageHeight;
                    }
            }
        }


        /// <summary>
        /// Centers the street container when the street text, the icon and the container's left and
        /// right margins fit in the bar, or when ActualWidth is 0 before layout. Otherwise it
        /// left-aligns. For example, 300 + 40 + 10 + 10 = 360 ≤ 480 gives Center, while a 460-wide
        /// name gives 520 &gt; 480 and so Left.
        /// </summary>
        private void Align()
        {
            HorizontalAlignment hAligment;

            if (this.CurrentStreet.ActualWidth + this.NoGPSIcon.ActualWidth + this.CurrentStreetContainer.Margin.Left + this.CurrentStreetContainer.Margin.Right <= this.ActualWidth
                || this.ActualWidth == 0)
            {
                hAligment = HorizontalAlignment.Center;
            }
            else
            {
                hAligment = HorizontalAlignment.Left;
            }

            // The alignment is written only when it changes.
            if (this.CurrentStreetContainer.HorizontalAlignment != hAligment)
            {
                this.CurrentStreetContainer.HorizontalAlignment = hAligment;
            }
        }

        private void StartLookingForGPSTimer()
        {
            if (animationeTimer == null)
            {
                animationeTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(500) };
                this.animationeTimer.Tick += OnAnimationeTimerTicked;
            }

            // Resetting before Start shows a frame right away instead of leaving the icon
            // unchanged for the first 500 ms.
            if (!this.animationeTimer.IsEnabled)
            {
                this.ResetNoGPSIcon();
                this.animationeTimer.Start();
            }
        }

        private void StopLookingForGPSTimer()
        {
            if (this.animationeTimer != null && this.animationeTimer.IsEnabled)
            {
                this.animationeTimer.Stop();
            }
        }

        /// <summary>
        /// Creates a BitmapImage with the URI when the icon's Source is not one. In that case the
        /// comparison below matches, so no second assignment happens. Otherwise it changes
        /// UriSource only when the URI text differs.
        /// </summary>
        private void SetNoGPSIconSource(string source)
        {
            BitmapImage imageSource = this.NoGPSIcon.Source as BitmapImage;

            if (imageSource == null)
            {
                imageSource = new BitmapImage()
                {
                    UriSource = new Uri(source, UriKind.Relative)
                };

                this.NoGPSIcon.Source = imageSource;
            }

            if (imageSource.UriSource.ToString() != source)
            {
                (this.NoGPSIcon.Source as BitmapImage).UriSource = new Uri(source, UriKind.Relative);
            }
        }

        /// <summary>
        /// Starts at 2 so that the first ResetNoGPSIcon gives (2 + 1) % 3 = 0 and the cycle begins
        /// at frame 0, then continues 1, 2, 0 and so on.
        /// </summary>
        private uint animationCounter = 2;
        private void ResetNoGPSIcon()
        {
            this.animationCounter = (this.animationCounter + 1) % (3);

            string imageSource;
            // Initial uses the "initial" image keys, and every other state uses the regular keys.
            // Each key resolves to a URI string through AppResources.
            bool isInitialState = this.barState == LocationBarState.Initial;

            switch (this.animationCounter)
            {
                case 0:
                    imageSource = isInitialState ? "UI_LocationBar_initial_NoGPSIcon_0" : "UI_LocationBar_NoGPSIcon_0";
                    break;

                case 1:
                    imageSource = isInitialState ? "UI_LocationBar_initial_NoGPSIcon_1" : "UI_LocationBar_NoGPSIcon_1";
                    break;

                // The counter is always 0, 1 or 2, so default only ever pairs with case 2.
                case 2:
                default:
                    imageSource = isInitialState ? "UI_LocationBar_initial_NoGPSIcon_2" : "UI_LocationBar_NoGPSIcon_2";
                    break;
            }

            this.SetNoGPSIconSource(AppResources.Get<string>(imageSource));
        }

        private void OnAnimationeTimerTicked(object sender, EventArgs e)
        {
            this.ResetNoGPSIcon();
        }

        /// <summary>
        /// Re-runs Align whenever the street container's size changes, for example after new Text
        /// changes its width.
        /// </summary>
        void OnCurrentStreetContainerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Align();
        }

        /// <summary>
        /// These explicit interface members pass Tap and the manipulation events straight to the
        /// base control's events.
        /// </summary>
        event EventHandler<System.Windows.Input.GestureEventArgs> ILocationBar.Tap
        {
            add
            {
                base.Tap += value;
            }
            remove
            {
                base.Tap -= value;
            }
        }

        event EventHandler<ManipulationDeltaEventArgs> ILocationBar.ManipulationDelta
        {
            add
            {
                base.ManipulationDelta += value;
            }
            remove
            {
                base.ManipulationDelta -= value;
            }
        }

        event EventHandler<ManipulationCompletedEventArgs> ILocationBar.ManipulationCompleted
        {
            add
            {
                base.ManipulationCompleted += value;
            }
            remove
            {
                base.ManipulationCompleted -= value;
            }
        }

        /// <summary>
        /// The interface can only set Visibility, and the value goes directly to the base control.
        /// </summary>
        Visibility ILocationBar.Visibility
        {
            set
            {
                base.Visibility = value;
            }
        }

    }
}
