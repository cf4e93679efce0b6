/*
 * Zooms the map in or out with two buttons by animating this control's ZoomLevel dependency
 * property. A tap zooms one step, while holding a button keeps zooming until the manipulation
 * completes. Each change of ZoomLevel is clamped to the map's zoom range and written to the map,
 * so MapProvider must be set before any zoom happens. Button handlers are attached on Loaded and
 * detached on Unloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

// ReSharper disable once CheckNamespace
namespace CydeNo.OneWorld
{
    /// <summary>
    /// Zoom control view for use in MapProvider. Map can contains 
    /// default zoom control or custom visual content placed inside a 
    /// MapProvider.VisualContent element
    /// </summary>
    internal partial class ZoomControl : UserControl
    {
        #region Constructors

        public ZoomControl()
        {
            // Built before SetupAnimation runs, because that method reads the storyboard's single
            // child animation.
            storyboard = new Storyboard
            {
                Duration = TimeSpan.FromMilliseconds(700),
                Children = { new DoubleAnimation { Duration = TimeSpan.FromMilliseconds(700) } }
            };

            this.InitializeComponent();
            // Lets bindings declared in the layout resolve against this control's properties.
            LayoutRoot.DataContext = this;

            this.Loaded += OnLoaded;
            this.SetupAnimation();

            // Chooses the "DarkTheme" or "LightTheme" visual state by whether the phone's
            // PhoneDarkThemeOpacity resource equals 1, with no transition.
            VisualStateManager.GoToState(
                    this,
                    string.Format(
                        "{0}Theme",
                        // ReSharper disable once CompareOfFloatsByEqualityOperator
                        ((double)Application.Current.Resources["PhoneDarkThemeOpacity"] == 1d) ? "Dark" : "Light"),
                    false);
        }

        #endregion

        #region Protected enums

        /// <summary>
        /// In and Out set the sign of the step in AnimateStep; None ends the repeated stepping.
        /// </summary>
        protected enum ZoomMode
        {
            None,
            Out,
            In,
        }

        #endregion

        #region Public properties

        #region ZoomLevel

        /// <summary>
        /// Identifies the <see cref="ZoomLevel"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomLevelProperty =
            DependencyProperty.Register(
                "ZoomLevel",
                typeof(double),
                typeof(ZoomControl),
                new PropertyMetadata(OnZoomLevelChanged));

        /// <summary>
        /// Gets or sets a value indicated the ZoomLevel value in Map.
        /// </summary>
        public double ZoomLevel
        {
            // This is the animation's target, so every animated value passes through
            // OnZoomLevelChanged.
            get { return (double)GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value); }
        }
        #endregion

        #region MapProvider

        public Map MapProvider
        {
            get { return map; }
            set { map = value; }
        }
        #endregion

        #endregion

        #region Private fields

        /// <summary>
        /// Shared by the button handlers and AnimateStep; it is read again after each storyboard
        /// completion to decide whether to take another step.
        /// </summary>
        private ZoomMode zoomMode;

        #endregion

        #region Private Property

        private Map map;

        #endregion

        #region Private methods

        /// <summary>
        /// Pushes each new ZoomLevel value to the map after clamping it between Map.MinimumZoom and
        /// Map.MaximumZoom, so an animation that overshoots the maximum leaves the map at the
        /// maximum.
        /// </summary>
        private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            double zoom = (double)e.NewValue;
            var control = d as ZoomControl;
            if (control == null)
            {
                return;
            }

            zoom = MapMathHelper.Cut(zoom, Map.MinimumZoom, Map.MaximumZoom);

            control.map.ZoomLevel = zoom;
        }

        /// <summary>
        /// Setup animation targets for zoom in - zoom out
        /// </summary>
        private void SetupAnimation()
        {
            var animation = this.storyboard.Children[0] as DoubleAnimation;

            if (animation == null)
            {
                return;
            }

            Storyboard.SetTarget(animation, this);
            Storyboard.SetTargetProperty(animation, new PropertyPath(ZoomLevelProperty));

            // Chains steps: each completion starts the next step until zoomMode is None, so
            // holding a button zooms by 2 levels every 700 ms.
            this.storyboard.Completed += (sender, args) => this.AnimateStep();
        }

        #endregion

        #region Event handlers

        private void BindEvents()
        {
            // Detaching first keeps a repeated Loaded from attaching every handler twice; removing
            // a handler that is not attached does nothing.
            UnBindEvents();

            this.Unloaded += OnUnloaded;
            ZoomInButton.Tap += OnZoomInButtonTapped;
            ZoomOutButton.Tap += OnZoomOutButtonTapped;

            ZoomInButton.ManipulationStarted += OnZoomManipulationStarted;
            ZoomOutButton.ManipulationStarted += OnZoomManipulationStarted;

            ZoomInButton.ManipulationCompleted += OnZoomManipulationCompleted;
            ZoomOutButton.ManipulationCompleted += OnZoomManipulationCompleted;
        }

        private void UnBindEvents()
        {
            this.Unloaded -= OnUnloaded;
            this.ZoomInButton.Tap -= OnZoomInButtonTapped;
            this.ZoomOutButton.Tap -= OnZoomOutButtonTapped;

            this.ZoomInButton.ManipulationStarted -= OnZoomManipulationStarted;
            this.ZoomOutButton.ManipulationStarted -= OnZoomManipulationStarted;

            this.ZoomInButton.ManipulationCompleted -= OnZoomManipulationCompleted;
            this.ZoomOutButton.ManipulationCompleted -= OnZoomManipulationCompleted;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BindEvents();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            UnBindEvents();
        }

        private void OnZoomManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            // Any sender other than ZoomOutButton counts as zoom in.
            this.zoomMode = sender == this.ZoomOutButton ? ZoomMode.Out : ZoomMode.In;

            // Stepping once when ManipulationStarted
            this.AnimateStep();
            VisualStateManager.GoToState(this, "Pressed", true);
            // Marks the manipulation handled so it stops routing to parent elements.
            if (e != null)
                e.Handled = true;
        }

        private void OnZoomManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // Resetting the mode makes the next Completed callback stop the chain; Pause then
            // holds ZoomLevel wherever the current step had reached.
            this.zoomMode = ZoomMode.None;
            this.storyboard.Pause();
            VisualStateManager.GoToState(this, "Normal", true);
            if (e != null)
                e.Handled = true;
        }

        private void OnZoomOutButtonTapped(object sender, GestureEventArgs e)
        {
            // Setting the mode back to None right after the step means this tap takes a single
            // step and the Completed callback does not chain another.
            this.zoomMode = ZoomMode.Out;
            this.AnimateStep();
            this.zoomMode = ZoomMode.None;

        }

        private void OnZoomInButtonTapped(object sender, GestureEventArgs e)
        {
            this.zoomMode = ZoomMode.In;
            this.AnimateStep();
            this.zoomMode = ZoomMode.None;
        }

        #endregion

        /// <summary>
        /// Zoom in or out on the amount step * zoomMode
        /// </summary>
        private void AnimateStep()
        {
            var animation = this.storyboard.Children[0] as DoubleAnimation;

            if (animation == null)
            {
                return;
            }

            // None ends the chain started by a held button.
            if (this.zoomMode == ZoomMode.None)
            {
                return;
            }
            else
            {
                const int ZoomStep = 2;
                int zoomStep = ZoomStep * (this.zoomMode == ZoomMode.Out ? -1 : 1);

                // Example: map at zoom 10 zooming out animates ZoomLevel from 10 to 8 over 700 ms.
                animation.From = this.map.ZoomLevel;
                animation.To = this.map.ZoomLevel + zoomStep;
                // Begin restarts the storyboard from the start, replacing any step still running.
                this.storyboard.Begin();
                // Called once per step, as soon as the animation starts rather than when it ends.
                this.map.FireZoomLevelChanged();
            }
        }

        /// <summary>
        /// Holds one DoubleAnimation targeting ZoomLevel, created in the constructor and reused for
        /// every step.
        /// </summary>
        private readonly Storyboard storyboard;
    }
}
