/*
 * Shows a map compass button that fades itself in or out and displays an accurate or inaccurate
 * visual state from a compass service. Changes to CompassRotation, IsVisible or either override
 * flag all lead into UpdateCompassVisibility, which picks a target visibility and hands it to
 * FadeAndSetVisibility. That method keeps at most one storyboard running, tracked by
 * isAnimationFadeIn, and writes Visibility only when the fade completes. The calibration
 * subscription is added on Loaded and removed on Unloaded through a weak listener, and taps are
 * forwarded to a static CompassTap event shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CydeNo.OneWorld
{
    internal partial class CompassButton : Button, INotifyPropertyChanged
    {
        /// <summary>
        /// Every rotation change reruns UpdateCompassVisibility; the fade logic returns early when
        /// the visibility already matches or a fade in that direction is running, so frequent
        /// rotation updates do not restart animations.
        /// </summary>
        public static readonly DependencyProperty CompassRotationProperty = DependencyProperty.Register(
            "CompassRotation", typeof(double), typeof(CompassButton), new PropertyMetadata(OnCompassRotationChanged));

        /// <summary>
        /// IsVisible drives the button only while neither IsCompassAlwaysHidden nor
        /// IsCompassAlwaysVisible is set; see OnIsVisibleChanged.
        /// </summary>
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(
            "IsVisible",
            typeof(bool),
            typeof(CompassButton),
            new PropertyMetadata(OnIsVisibleChanged));

        /// <summary>
        /// Backing delegate for the static CompassTap event: one handler list shared by all
        /// instances, so a handler hears taps from every compass button and must use the sender to
        /// tell them apart.
        /// </summary>
        private static EventHandler<GestureEventArgs> tap;
        /// <summary>
        /// Relays the service's calibration event to OnCompassCalibrationStateChanged; the handler
        /// reaches the button through its instance argument rather than capturing it.
        /// </summary>
        private readonly WeakEventListener<CompassButton, object, CompassService.CompassCalibrationStateChangedEventArgs> calibrationStateWeakListener;
        private Storyboard sb;
        /// <summary>
        /// Null while no fade runs; otherwise true for a running fade-in and false for a running
        /// fade-out.
        /// </summary>
        private bool? isAnimationFadeIn;
        private bool isCompassAlwaysVisible;
        private bool isCompassAlwaysHidden;
        private CompassService compassService;

        public CompassButton(CompassService compassService)
        {
            InitializeComponent();
            // The style comes from the control's own resource dictionary, which
            // InitializeComponent has to fill first.
            Style = (Style)Resources["CompassButtonStyle"];
            this.compassService = compassService;
            // The service subscription follows the button's presence in the visual tree rather
            // than its lifetime, so an unloaded button stops receiving calibration changes.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            calibrationStateWeakListener = new WeakEventListener<CompassButton, object, CompassService.CompassCalibrationStateChangedEventArgs>(this)
            {
                OnEventAction = (i, s, e) => i.OnCompassCalibrationStateChanged(e)
            };
        }

        public static event EventHandler<GestureEventArgs> CompassTap
        {
            add
            {
                tap = (EventHandler<GestureEventArgs>)Delegate.Combine(tap, value);
            }
            remove
            {
                tap = (EventHandler<GestureEventArgs>)Delegate.Remove(tap, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsCompassAlwaysVisible
        {
            get
            {
                return isCompassAlwaysVisible;
            }

            set
            {
                // Assigning the current value is a no-op, so no visibility update or animation is
                // started.
                if (isCompassAlwaysVisible != value)
                {
                    isCompassAlwaysVisible = value;
                    UpdateCompassVisibility();
                }
            }
        }

        public bool IsCompassAlwaysHidden
        {
            get
            {
                return isCompassAlwaysHidden;
            }

            set
            {
                // When both flags are true, the hidden flag wins because UpdateCompassVisibility
                // checks it first.
                if (isCompassAlwaysHidden != value)
                {
                    isCompassAlwaysHidden = value;
                    UpdateCompassVisibility();
                }
            }
        }

        public string TranslationUncalibratedCompass
        {
            get
            {
                // Joins the two localized strings with a single space, formatted with the
                // invariant culture.
                return string.Format(CultureInfo.InvariantCulture, "{0} {1}", I18n.SdkResources.MAPSSDK_COMPASS_INTERFERENCE_TOOLTIP_LINK, I18n.SdkResources.MAPSSDK_COMPASS_CALIB_DESC);
            }
        }

        public double CompassRotation
        {
            get
            {
                return (double)GetValue(CompassRotationProperty);
            }

            set
            {
                SetValue(CompassRotationProperty, value);
            }
        }

        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }

            set
            {
                SetValue(IsVisibleProperty, value);
            }
        }

        public SolidColorBrush BackgroundColor
        {
            get
            {
                // A new brush is built on every read, so the theme is checked again each time
                // instead of being cached.
                return new SolidColorBrush(IsDarkTheme ? Colors.Black : Colors.White);
            }
        }

        public double BackgroundOpacity
        {
            get
            {
                return IsDarkTheme ? 0.6000059843063354 : 0.7000059843063354;
            }
        }

        public SolidColorBrush BorderColor
        {
            get
            {
                return new SolidColorBrush(IsDarkTheme ? Colors.White : Colors.Black);
            }
        }

        public double BorderOpacity
        {
            get
            {
                return 0.19999699294567108;
            }
        }

        public SolidColorBrush FillColor
        {
            get
            {
                return new SolidColorBrush(IsDarkTheme ? Colors.White : Color.FromArgb(255, 31, 31, 31));
            }
        }

        public SolidColorBrush NeedleColor
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 242, 65, 24));
            }
        }

        private static bool IsDarkTheme
        {
            get
            {
                // Dark theme means the application resource PhoneDarkThemeOpacity equals 1; the
                // unboxing cast needs that resource to exist as a double.
                return ((double)Application.Current.Resources["PhoneDarkThemeOpacity"]).Equals(1);
            }
        }

        public static void OnCompassRotationChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var compass = sender as CompassButton;

            if (compass != null)
            {
                compass.UpdateCompassVisibility();
            }
        }

        public static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var compass = sender as CompassButton;

            // While either override flag is set, IsVisible changes are ignored; the flags' own
            // setters call UpdateCompassVisibility instead.
            if (compass != null && !compass.IsCompassAlwaysHidden && !compass.IsCompassAlwaysVisible)
            {
                compass.UpdateCompassVisibility();
            }
        }

        /// <summary>
        /// Precedence is AlwaysHidden, then AlwaysVisible, then IsVisible. The override branches
        /// fade only when the current Visibility differs. ignoreDefaultAnimations matters only in
        /// the IsVisible branch, where it sets Visibility at once without going through the
        /// storyboard.
        /// </summary>
        public void UpdateCompassVisibility(bool ignoreDefaultAnimations = false)
        {
            if (IsCompassAlwaysHidden)
            {
                if (Visibility == Visibility.Visible)
                {
                    FadeAndSetVisibility(this, false);
                }
            }
            else if (IsCompassAlwaysVisible)
            {
                if (Visibility != Visibility.Visible)
                {
                    FadeAndSetVisibility(this, true);
                }
            }
            else
            {
                if (ignoreDefaultAnimations)
                {
                    Visibility = this.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    FadeAndSetVisibility(this, this.IsVisible);
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local so the null check and the call see the same delegate; empty
            // property names are not raised.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected override void OnTap(GestureEventArgs args)
        {
            base.OnTap(args);

            // Raising of the CompassTap event
            EventHandler<GestureEventArgs> ev = tap;
            if (ev != null)
            {
                // The button itself is passed as sender, because the event is static and shared by
                // all instances.
                ev(this, args);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.SubscribeToCompassEvents();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.UnsubscribeFromCompassEvents();
        }

        private void SubscribeToCompassEvents()
        {
            // Removing first keeps a second Loaded without an Unloaded in between from adding the
            // handler twice; removing a handler that is not attached does nothing.
            this.UnsubscribeFromCompassEvents();
            this.compassService.CompassCalibrationStateChanged += this.calibrationStateWeakListener.OnEvent;
        }

        private void UnsubscribeFromCompassEvents()
        {
            this.compassService.CompassCalibrationStateChanged -= this.calibrationStateWeakListener.OnEvent;
        }

        private void OnCompassCalibrationStateChanged(CompassService.CompassCalibrationStateChangedEventArgs e)
        {
            // The visual state is switched even while collapsed, so the button shows the current
            // accuracy when it reappears; useTransitions is false, so the switch is immediate.
            VisualStateManager.GoToState(this, e.NewState == CompassService.CompassCalibrationState.NotCalibrated ? "Inaccurate" : "Accurate", false);

            if (Visibility == Visibility.Collapsed)
            {
                return;
            }
            
            // Only the NotCalibrated to Calibrated transition vibrates, and only while the button
            // is not collapsed; other transitions only change the visual state.
            if (e.OldState == CompassService.CompassCalibrationState.NotCalibrated && e.NewState == CompassService.CompassCalibrationState.Calibrated)
            {
                // Triggers the vibration. 
                CompassService.Vibrate();
            }
        }

        /// <summary>
        /// Every call here passes this as target. Visibility is written only in the Completed
        /// handler, after the opacity animation has ended.
        /// </summary>
        private void FadeAndSetVisibility(UIElement target, bool fadeIn)
        {
            // is an animation ongoing?
            if (isAnimationFadeIn.HasValue)
            {
                if (isAnimationFadeIn.GetValueOrDefault() == fadeIn && isAnimationFadeIn.HasValue)
                {
                    return; // animation ongoing in the right direction => do nothing
                }

                // stop animation in the wrong directio (if any)
                isAnimationFadeIn = null;
                // Stopping the old storyboard means its Completed handler never runs, so the
                // Visibility it would have set is not applied.
                sb.Stop();
            }

            // check if target is already opaque/translucent
            if (!((target.Visibility == Visibility.Visible) ^ fadeIn))
            {
                // The XOR is true only when Visibility differs from the requested state. Example:
                // a running fade-out is reversed by fadeIn true; Visibility is still Visible, so
                // Visible ^ true is false and the method returns, leaving the button visible with
                // its opacity released by Stop.
                return;
            }

            this.sb = new Storyboard();

            // Set before Begin so a call arriving during the fade sees its direction.
            isAnimationFadeIn = fadeIn;

            // so we do animation

            var animation = new DoubleAnimation
            {
                From = fadeIn ? 0 : 1,
                To = fadeIn ? 1 : 0
            };

            // Fade-in takes 0.3 s with an ease-out of exponent 2; fade-out takes 1 s with an
            // ease-in of exponent 8, so opacity stays near 1 for most of that second and drops at
            // the end.
            var animationDuration = fadeIn ? 0.3 : 1;

            animation.Duration = new Duration(TimeSpan.FromSeconds(animationDuration));
            animation.AutoReverse = false;
            var easing =
                new ExponentialEase
                {
                    EasingMode = fadeIn ? EasingMode.EaseOut : EasingMode.EaseIn,
                    Exponent = fadeIn ? 2 : 8
                };

            animation.EasingFunction = easing;

            Storyboard.SetTargetProperty(animation, new PropertyPath("Opacity"));
            Storyboard.SetTarget(animation, target);
            this.sb.Children.Add(animation);

            // Declared before assignment so the lambda can detach itself from the storyboard.
            EventHandler eh = null;
            eh = (s, args) =>
            {
                // This Visibility is what the XOR check reads on the next call.
                target.Visibility = fadeIn ? Visibility.Visible : Visibility.Collapsed;

                // the animation is in the right state
                // we flag that nothing is animated now
                this.isAnimationFadeIn = null;
                // Stopping releases the animated Opacity, so the element falls back to its base
                // opacity instead of holding the last animated value.
                this.sb.Stop();
                this.sb.Completed -= eh;
            };
            this.sb.Completed += eh;
            sb.Begin();
        }
    }
}
