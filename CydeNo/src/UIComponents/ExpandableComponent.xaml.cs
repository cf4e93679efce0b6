using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using CydeNo.Navigation;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIComponents.Routes;
using CydeNo.UIProcess;
using CydeNo.UIProcess.Commands;
using System.Threading;
using System.Windows.Threading;

namespace CydeNo.UIComponents
{
    /// <summary>
    /// ExpandableComponent is a reusable expandable/closable component element, anchored at the bottom of the parent component.
    /// When body status is closed (default), the header of the component is located at the bottom of the screen.
    /// When body is set to open, the body and the header slides to fill the whole screen when @see UserControl.Height and when the @see UserControl.Height is not set (NaN),
    /// the header and the body fill the height of the parent component.
    /// Consuming control can setup custom header and body by setting @see HeaderContent and @see BodyContent dependency properties.
    /// </summary>
    public partial class ExpandableComponent : UserControl, INotifyPropertyChanged
    {

        #region MembersAndGettersSetters

        /// <summary>
        /// Occurs when the relevant collection Count is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Occurs when all elements have been loaded.
        /// </summary>
        public event RoutedEventHandler ElementsLoaded;

        /// <summary>
        /// Occurs when open animation has started.
        /// </summary>
        public event EventHandler<GeneralEventArgs> OpenAnimationStarted;

        /// <summary>
        /// Occurs when open animation has completed.
        /// </summary>
        public event EventHandler OpenAnimationCompleted
        {
            // Forwards to the slide animation, so it fires at the end of every slide, closing and
            // zero-duration ones included.
            add
            {
                RootSlideAnimation.Completed += value;
            }
            remove
            {
                RootSlideAnimation.Completed -= value;
            }
        }

        /// <summary>
        /// The HeaderContent dependency property
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent",
            typeof(FrameworkElement), typeof(ExpandableComponent), new PropertyMetadata(null, OnHeaderContentSet));

        /// <summary>
        /// The BodyContent dependency property
        /// </summary>
        public static readonly DependencyProperty BodyContentProperty = DependencyProperty.Register("BodyContent",
            typeof(FrameworkElement), typeof(ExpandableComponent), new PropertyMetadata(null, OnBodyContentSet));

        /// <summary>
        /// The IsExpandable dependency property
        /// </summary>
        public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register("IsExpandable",
            typeof(bool), typeof(ExpandableComponent), new PropertyMetadata(true));

        /// <summary>
        /// The Orientation dependency property
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(PageOrientation), typeof(ExpandableComponent), new PropertyMetadata(PageOrientation.None, OnOrientationChanged));

        /// <summary>
        /// The ShowApplicationBar dependency property
        /// </summary>
        public static readonly DependencyProperty ShowApplicationBarProperty = DependencyProperty.Register("ShowApplicationBar",
            typeof(bool), typeof(ExpandableComponent), new PropertyMetadata(false, OnShowApplicationBarChanged));

        /// <summary>
        /// <para>The LockMap dependency property</para>
        /// <param> When this property is true the map will be locked. When this property is set to </param>
        /// <param> false the map will be unlocked if the ExpComponent state is closed </param>
        /// <param> or semi open and if the state is open then lock status of the map </param>
        /// <param> will depend on the OpenMaximized property status: if the OpenMaximized is </param>
        /// <param> true the map will be locked if false the map will be unlocked </param>
        /// </summary>
        public static readonly DependencyProperty LockMapProperty = DependencyProperty.Register("LockMap",
            typeof(bool), typeof(ExpandableComponent), new PropertyMetadata(false, OnLockMapChanged));

        /// <summary>
        /// Through a reference typed as this class, Visibility reads and writes this property, not
        /// the inherited one. Changes drive SetOpen.
        /// </summary>
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility",
          typeof(Visibility), typeof(ExpandableComponent), new PropertyMetadata(OnVisibilityChanged));

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State",
            typeof (OpenState), typeof (ExpandableComponent), new PropertyMetadata(OpenState.Closed));

        private static readonly DependencyProperty AppBarIconButtonCountChangeProperty = DependencyProperty.Register("AppBarIconButtonCountChange",
            typeof(Int32), typeof(ExpandableComponent), new PropertyMetadata(OnAppBarIconButtonCountChanged));

        private static readonly TimeSpan FastSlideAnimationDuration = new TimeSpan(0, 0, 0, 0, 300);

        private static readonly TimeSpan SlideAnimationDuration = new TimeSpan(0, 0, 0, 0, 600);

        /// <summary>
        /// Added to the header height for HeaderHeight and subtracted when computing the closed
        /// position.
        /// </summary>
        public const int BodyPeekOffset = 80;

        public const string SearchAppBarMenuItemName = "SearchAppBarMenuItem";
        public const string PlacesAppBarMenuItemName = "PlacesAppBarMenuItem";
        public const string CollectionsAppBarMenuItemName = "CollectionsAppBarMenuItem";
        public const string DirectionsAppBarMenuItemName = "DirectionsAppBarMenuItem";
        public const string SettingsAppBarMenuItemName = "SettingsAppBarMenuItem";

        private bool isDragging;

        private double closedTranslatePos;

        private double openTranslatePos;

        private bool bodyLoaded;

        private bool headerLoaded;

        private TimeSpan minimizeApplicationBarDuration = TimeSpan.Zero;

        private double headerHeight;

        private bool allowExtraAppBarSpace;

        private bool isRootSlideAnimationRunning;

        /// <summary>
        /// Starts as Vertical (portrait) until SetOpenOrientationLayout assigns it.
        /// ApplicationHeight and the slide axis follow it.
        /// </summary>
        private System.Windows.Controls.Orientation orientation = System.Windows.Controls.Orientation.Vertical;

        private Point dragStartPoint;

        /// <summary>
        /// None until the second orientation change; None takes the portrait branches.
        /// </summary>
        private PageOrientation detailOrientation;

        private bool openLayoutSet;

        private Point tmpTranslateValues = new Point();
        #endregion

        public ExpandableComponent()
        {
            InitializeComponent();

            // Host size captured once, 5 px taller than the host content.
            Clip = new RectangleGeometry
            {
                Rect = new Rect(
                0,
                0,
                Application.Current.Host.Content.ActualWidth,
                Application.Current.Host.Content.ActualHeight + 5)
            };

            MinimizedApplicationBar.AllowVisibilityChange = false;
            Loaded += this.OnExpandableComponentLoaded;
            LayoutUpdated += this.OnLayoutUpdated;
            Unloaded += this.OnExpandableComponentUnloaded;

            UseOptimizedManipulationRouting = false;

            // The directions options are read from the current navigation message once, at
            // construction.
            DirectionsAppBarMenuItem.Command =
                new ContextChangeCommand(
                    "/CydeNo;component/UIProcess/DirectionsPage.xaml",
                    new DirectionsNavigationMessage(
                        NavigationMessageType.DirectionsFromMyLocation,
                        null,
                        NavigationMessage.Current is DirectionsNavigationMessage
                            ? (NavigationMessage.Current as DirectionsNavigationMessage).Options
                            : null, null,
                        new ExpandableComponentData { IsOpen = true }),
                    false,
                    AnalyticsService.EntryPoint.ApplicationBar);

            SearchAppBarMenuItem.Command =
                new ContextChangeCommand(
                    "/CydeNo;component/UIProcess/SearchPage.xaml", null, false,
                    AnalyticsService.EntryPoint.ApplicationBar);
            PlacesAppBarMenuItem.Command =
                new ContextChangeCommand(
                    "/CydeNo;component/UIProcess/NearbyPage.xaml", null, false,
                    AnalyticsService.EntryPoint.ApplicationBar);
            CollectionsAppBarMenuItem.Command =
                new ContextChangeCommand(
                    "/CydeNo;component/UIProcess/CollectionsPage.xaml", null,
                    true, AnalyticsService.EntryPoint.ApplicationBar);

        }

        /// <summary>
        /// Gets or sets the OpenTranslatePosition.
        /// </summary>
        public static double OpenTranslatePosition { get; private set; }

        /// <summary>
        /// Gets or sets the ClosedTranslatePosition.
        /// </summary>
        public static double ClosedTranslatePosition { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the map shoud be locked.
        /// </summary>
        public bool LockMap
        {
            get
            {
                return (bool)GetValue(LockMapProperty);
            }

            set
            {
                SetValue(LockMapProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the header content
        /// </summary>
        public FrameworkElement HeaderContent
        {
            get
            {
                return (FrameworkElement)GetValue(HeaderContentProperty);
            }
            set
            {
                SetValue(HeaderContentProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the body content
        /// </summary>
        public FrameworkElement BodyContent
        {
            get
            {
                return (FrameworkElement)GetValue(BodyContentProperty);
            }
            set
            {
                SetValue(BodyContentProperty, value);
            }
        }

        /// <summary>
        /// Gets the header height.
        /// </summary>
        public double HeaderHeight
        {
            get
            {
                return headerHeight;
            }

            private set
            {
                if (headerHeight.Equals(value))
                {
                    return;
                }

                this.headerHeight = value;
                OnPropertyChanged("HeaderHeight");
            }
        }

        /// <summary>
        /// Set TimeSpan value to indicate when to change application bar to minimized mode.
        /// </summary>
        public TimeSpan MinimizeApplicationBarDuration
        {
            set
            {
                this.minimizeApplicationBarDuration = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether expandable component is expandable or not
        /// </summary>
        public bool IsExpandable
        {
            get
            {
                return (bool)GetValue(IsExpandableProperty);
            }
            set
            {
                SetValue(IsExpandableProperty, value);
            }
        }

        public OpenState State
        {
            get
            {
                return (OpenState)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the control is open or closed.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return State == OpenState.Open;
            }
            set
            {
                {
                    // State is written before SetOpen runs, so SetOpen sees no transition and
                    // takes its no-change branch. While the component is hidden or transparent,
                    // only State changes.
                    State = value ? OpenState.Open : OpenState.Closed;

                    if (Visibility == Visibility.Visible && Opacity > 0)
                    {
                        SetOpen(value, false, false, false, false, false);
                    }

                    OnPropertyChanged("IsOpen");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether user has overridden the automatic default
        /// open state of the expandable component (e.g. entering directions).
        /// </summary>
        public bool IsUserInteracted { get; set; }

        /// <summary>
        /// Gets a value indicating whether this control is loaded or not
        /// </summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Gets a value indicating whether both layouts of the control have been loaded.
        /// </summary>
        public bool IsFullyLoaded
        {
            get
            {
                return headerLoaded && bodyLoaded;
            }
        }

        /// <summary>
        /// Gets the window height
        /// </summary>
        public double ApplicationHeight
        {
            get
            {
                // A horizontal layout slides along X, so the host width is the travel length.
                if (this.orientation != System.Windows.Controls.Orientation.Vertical)
                {
                    return Application.Current.Host.Content.ActualWidth; 
                }

                return Application.Current.Host.Content.ActualHeight;
            }
        }

        /// <summary>
        /// Gets the top level application bar
        /// </summary>
        public IApplicationBar ApplicationBar
        {
            get { return this.MinimizedApplicationBar; }
        }

        /// <summary>
        /// Gets a value of the visibility of the ApplicationBar
        /// </summary>
        public bool ShowApplicationBar
        {
            get
            {
                if (null == ExpandableComponent.ShowApplicationBarProperty)
                {
                    return false;
                }

                // A string value such as "True" is parsed. An unparseable string reads as false.
                if ((GetValue(ExpandableComponent.ShowApplicationBarProperty) is string))
                {
                    bool isVisible;
                    bool.TryParse(GetValue(ExpandableComponent.ShowApplicationBarProperty).ToString(), out isVisible);
                    return isVisible;
                }

                return (GetValue(ExpandableComponent.ShowApplicationBarProperty) is bool) && ((bool)GetValue(ExpandableComponent.ShowApplicationBarProperty));
            }
            set
            {
                // Deferred through the dispatcher, so a read right after a write still returns the
                // old value.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        SetValue(ExpandableComponent.ShowApplicationBarProperty, value);
                    });
            }
        }

        /// <summary>
        /// Gets the height (whether it's the app bar or a custom on screen object) plus
        /// offset height (since the map (panel) is still under the app bar)
        /// </summary>
        public double ApplicationBarMarginHeight
        {
            get
            {
                if (!AllowExtraAppBarSpace)
                {
                    return 0;
                }

                var height = ApplicationBar.Mode == ApplicationBarMode.Default ? ApplicationBar.DefaultSize : ApplicationBar.MiniSize;
                // For example, a DefaultSize of 72 with the open position 94 gives 166.
                return height + OpenTranslatePosition;

            }
        }

        /// <summary>
        /// Gets or sets the page orientation.
        /// </summary>
        public PageOrientation Orientation
        {
            get
            {
                return (PageOrientation)this.GetValue(ExpandableComponent.OrientationProperty);
            }
            set
            {
                this.SetValue(ExpandableComponent.OrientationProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the component visibility.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                return (Visibility)GetValue(ExpandableComponent.VisibilityProperty);
            }

            set
            {
                SetValue(ExpandableComponent.VisibilityProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the number of app bar icon buttons.
        /// </summary>
        protected int AppBarIconButtonCountChange
        {
            get
            {
                return (int)GetValue(AppBarIconButtonCountChangeProperty);
            }

            set
            {
                SetValue(AppBarIconButtonCountChangeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether extra space is allowed on the bottom of the
        /// screen (where the app bar is). This is the exact same size as the app bar (whether
        /// it's the app bar or a custom on screen object).
        /// </summary>
        protected bool AllowExtraAppBarSpace
        {
            get { return this.allowExtraAppBarSpace; }
            set
            {
                if (this.allowExtraAppBarSpace == value)
                {
                    return;
                }

                this.allowExtraAppBarSpace = value;
                // Set here directly, because OnPropertyChanged resizes AppBarGrid only when
                // PropertyChanged has subscribers.
                this.AppBarGrid.Height = this.ApplicationBarMarginHeight;
                OnPropertyChanged("AllowExtraAppBarSpace");
                OnPropertyChanged("ApplicationBarMarginHeight");
            }
        }

        /// <summary>
        /// Gets the amount of pixel that will be the "normal" map space.
        /// </summary>
        private static double OpenMapSpace
        {
            get
            {
                // The open position leaves this many pixels of map visible above the header.
                return 94;
            }
        }

        /// <summary>
        /// Gets the height of the body.
        /// </summary>
        private double BodyHeight
        {
            get
            {
                // Returns 0 until the body has been measured.
                if (ContentPanel == null || double.IsNaN(ContentPanel.ActualHeight))
                {
                    return 0;
                }

                return ContentPanel.ActualHeight;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Event handler called when dependency property ShowApplicationBar value changes
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="args">Event arguments</param>
        public static void OnShowApplicationBarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var expandableComponent = sender as ExpandableComponent;
            if (expandableComponent == null)
            {
                return;
            }

            // While closed, the visibility is applied later by SetOpen or
            // UpdateMinimizedApplicationBar.
            if (expandableComponent.State == OpenState.Open)
            {
                var isVisible = false;
                if (args.NewValue is bool)
                {
                    isVisible = (bool)args.NewValue;
                }
                else
                {
                    var strValue = args.NewValue as string;
                    // Only the exact strings "True" and "False" are parsed. Any other value hides
                    // the bar.
                    if (!string.IsNullOrEmpty(strValue) && (strValue == bool.TrueString || strValue == bool.FalseString))
                    {
                        isVisible = bool.Parse(args.NewValue as string);
                    }
                }

                expandableComponent.MinimizedApplicationBar.IsVisible = isVisible;
            }

            expandableComponent.OnPropertyChanged("ApplicationBarMarginHeight");
        }

        /// <summary>
        /// Event handler called when the Visibility dependency property changes
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="args">Event arguments</param>
        public static void OnVisibilityChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var expandableComponent = sender as ExpandableComponent;
            if (expandableComponent != null)
            {
                // Collapsing takes the remove path without animation. Becoming visible re-applies
                // the current state.
                var newVisibility = (Visibility)args.NewValue;
                if (newVisibility == Visibility.Collapsed)
                {
                    expandableComponent.SetOpen(false, false, true, false, false, true);
                }
                else
                {
                    expandableComponent.SetOpen(expandableComponent.IsOpen, expandableComponent.IsOpen, false, false, false, true);
                }
            }
        }

        /// <summary>
        /// Frees event subscriptions that may prevent proper garbage collection.
        /// </summary>
        public void Dispose()
        {
            this.UnBindEvents();
        }

        /// <summary>
        /// Cancels the current animation sets animation to end state.
        /// </summary>
        public void CancelAnimations()
        {
            this.RootSlide.SkipToFill();
        }

        /// <summary>
        /// Sets open
        /// </summary>
        /// <param name="openMaximized">
        /// Whether to open expandable component to maximum height minus the amount in the header
        /// </param>
        /// <param name="animateBackground">Whether to animate to map background</param>
        /// <param name="remove">Do we want to remove it</param>
        /// <param name="fastAnimation">The be very fast or nor</param>
        /// <param name="userInteraction">To indicate that expansion was due to user interaction</param>
        /// <param name="animate">To indicate that expansion shouldn't be animated</param>
        /// <param name="rotateFromAngle">The degree of starting point of the rotation</param>
        public void SetOpen(bool openMaximized, bool animateBackground = true, bool remove = false, bool fastAnimation = false, bool userInteraction = false, bool animate = true, double rotateFromAngle = -1)
        {
            // Applied before any early return. The app bar is shown only while open and when
            // ShowApplicationBar is true.
            MinimizedApplicationBar.IsVisible = openMaximized && this.ShowApplicationBar;
            // No transition requested. If the root already sits at the target on either axis, this
            // branch only re-applies the rotation, realigns the map when it is off and returns.
            // Otherwise the code falls through and moves the root into place.
            if (IsOpen == openMaximized)
            {
                if (IsOpen)
                {
                    if (RootTransform.TranslateY.Equals(openTranslatePos) ||
                        RootTransform.TranslateX.Equals(openTranslatePos))
                    {
                        RotateHeaderAndBody(openMaximized ? 0 : GetClosedHeaderBodyAngle(detailOrientation));

                        // When open, the map is in place when its offset equals the root offset
                        // minus the closed position.
                        if (!MapService.Current.MapControl.TranslateTransform.Y.Equals(
                            RootTransform.TranslateY - closedTranslatePos) ||
                            !MapService.Current.MapControl.TranslateTransform.X.Equals(
                                RootTransform.TranslateX - closedTranslatePos))
                        {
                            this.MoveBackground(animateBackground);
                        }

                        return;
                    }
                }

                if (!IsOpen)
                {
                    if (RootTransform.TranslateY.Equals(closedTranslatePos) || RootTransform.TranslateX.Equals(closedTranslatePos))
                    {
                        this.RotateHeaderAndBody(openMaximized ? 0 : GetClosedHeaderBodyAngle(detailOrientation));

                        if (!MapService.Current.MapControl.TranslateTransform.Y.Equals(0) ||
                            !MapService.Current.MapControl.TranslateTransform.X.Equals(0))
                        {
                            this.MoveBackground(animateBackground);
                        }

                        return;
                    }
                }
            }
            else
            {
                // IsUserInteracted is recorded only on a real open/closed transition, never on a
                // repeat of the current state.
                if (userInteraction)
                {
                    IsUserInteracted = true;
                }
            }

            State = openMaximized ? OpenState.Open : OpenState.Closed;
            SetCoverPanelMargins(openMaximized);
            if (openMaximized)
            {
                if (!openLayoutSet)
                {
                    SetOpenOrientationLayout(detailOrientation);
                    RotateHeaderAndBody(0, !rotateFromAngle.Equals(-1), rotateFromAngle);
                }
                else
                {
                    RotateHeaderAndBody(0, !rotateFromAngle.Equals(-1), rotateFromAngle);
                }
            }

            // Before Loaded, only State, the margins and the rotation change. The root and the map
            // move on a later SetOpen, for example from SetComponentHeights.
            if (IsLoaded)
            {
                // remove pushes the root to ApplicationHeight, which takes it fully off screen,
                // and the map is reset to Y = 0 instead of being realigned.
                var targetPos = remove ? ApplicationHeight : openMaximized ? openTranslatePos : closedTranslatePos;
                if (animate)
                {
                    this.AnimateRootSlide(targetPos, fastAnimation ? FastSlideAnimationDuration : SlideAnimationDuration);
                }
                else
                {
                    this.RootSlide.Stop();
                    if (this.orientation == System.Windows.Controls.Orientation.Vertical)
                    {
                        this.RootTransform.TranslateY = targetPos;
                    }
                    else
                    {
                        this.RootTransform.TranslateX = targetPos;
                    }
                }

                // Map gestures are blocked while the body covers the screen.
                MapService.Current.MapControl.IsHitTestVisible = !openMaximized;
                if (remove)
                {
                    MapService.Current.MapControl.TranslateTransform.Y = 0;
                }
                else
                {
                    // With animateBackground, -1 lets the map follow the root. Without it, the map
                    // jumps straight to the final offset: for a portrait target of 94 with closed
                    // at 648, Y = min(0, 94 - 648) = -554.
                    this.MoveBackground(animateBackground ? animate : false, animateBackground ? -1 : targetPos);
                }
            }
        }

        /// <summary>
        /// Saves and returns the state of the component.
        /// </summary>
        /// <returns> Expandable component state data.</returns>
        public ExpandableComponentData SaveState()
        {
            return new ExpandableComponentData
            {
                IsOpen = IsOpen,
                IsUserInteracted = IsUserInteracted
            };
        }

        /// <summary>
        ///  Restores the state of the component.
        /// </summary>
        /// <param name="data"> Expandable component state data.</param>
        public void RestoreState(ExpandableComponentData data)
        {
            if (data == null)
                return;

            // In the desination page, backwards restoration of the root page happens so it needs to be expandable
            IsExpandable = true;

            IsUserInteracted = data.IsUserInteracted;
            // SetOpen is called only when the saved state differs from the current one.
            if (data.IsOpen != IsOpen)
            {
                SetOpen(data.IsOpen, false, false, false, false, false);
            }

            // Re-align the map in case it is not moving
            MoveBackground(false, data.IsOpen ? -1 : closedTranslatePos);
        }

        #endregion

        #region DependencyPropertyChanged

        /// <summary>
        /// Helper method for informing all subscribed events about changes to dependency values bound to this control.
        /// </summary>
        /// <param name="propertyName">The property name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                // AppBarGrid is resized only when someone listens to PropertyChanged.
                if (propertyName.Equals("ApplicationBarMarginHeight"))
                {
                    this.AppBarGrid.Height = this.ApplicationBarMarginHeight;
                }

                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// Event handler called when root element of expandable component is tapped
        /// tapping on the root element should not propagate to the window/page, so setting handled to true
        /// stops the event propagation.
        /// </summary>
        /// <param name="sender">Root element</param>
        /// <param name="e">GestureEventArgs</param>
        protected void OnRootTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event handler called when tapping the header or expanding/collapsing control. Does nothing if IsExpandable is
        /// set to false.
        /// </summary>
        /// <param name="sender">The Header</param>
        /// <param name="e">GestureEventArgs</param>
        protected void OnHeaderTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (this.IsExpandable)
            {
                this.SetOpen(this.State != OpenState.Open, true, false, false, true);
            }

            if (e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Artificial flick event handler.
        /// </summary>
        protected void OnHeaderFlicked(object sender, ManipulationCompletedEventArgs e)
        {
            e.Handled = true;

            //Check the direction of flick
            if (!e.IsFlickedAlongOrientation(this.orientation) && !IsSemiOpen())
            {
                return;
            }

            // When not expandable, only a partly open component responds, and SnapToTogglePosition
            // then closes it.
            if (this.IsExpandable || (!this.IsExpandable && IsSemiOpen()))
            {
                this.SnapToTogglePosition(e.FinalVelocities.LinearVelocity);
                this.isDragging = false;
            }
        }

        /// <summary>
        /// Event handler called when expandable component manipulation starts.
        /// </summary>
        /// <param name="sender">The sender.(Header/Window)</param>
        /// <param name="e">ManipulationStartedEventArgs</param>
        protected void OnDragHeaderStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (this.IsExpandable)
            {
                this.isDragging = true;
                this.dragStartPoint = e.ManipulationOrigin;
            }

            if (e != null)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event handler called when expandable component manipulation is ongoing.
        /// </summary>
        /// <param name="sender">The sender (Header/Window)</param>
        /// <param name="e">ManipulationDeltaEventArgs</param>
        protected void OnDragHeaderDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (this.isDragging)
            {
                var deltaChange = new Point();
                // True only on the first delta of a gesture, where cumulative and delta
                // translation are equal. deltaChange then adds the distance between the start
                // point and the current origin, so the first move catches up with the finger.
                var fromDrag = e.CumulativeManipulation.Translation == e.DeltaManipulation.Translation;
                if (fromDrag)
                {
                    deltaChange.Y = e.ManipulationOrigin.Y - this.dragStartPoint.Y;
                    deltaChange.X = e.ManipulationOrigin.X - this.dragStartPoint.X;
                }

                // A locked map is left where it is during the drag.
                var map = this.LockMap ? null : MapService.Current.MapControl.TranslateTransform;

                var deltaTranslation = e.DeltaManipulation.Translation;
                bool translationYGreaterThanX = Math.Abs(e.CumulativeManipulation.Translation.Y) >=
                    Math.Abs(e.CumulativeManipulation.Translation.X);

                // In the horizontal layout a drag counts only when its dominant axis matches the
                // rotation. While rotated to a closed angle, a mostly vertical drag counts; at
                // angle 0, a mostly horizontal drag counts.
                var rotation = ((orientation == System.Windows.Controls.Orientation.Horizontal) ? ((translationYGreaterThanX && !this.RootTransform.Rotation.Equals(0)) || (!translationYGreaterThanX && this.RootTransform.Rotation.Equals(0))) : false);
                // Portrait accepts only drags that are mostly vertical.
                var wantedHorizontal = orientation == System.Windows.Controls.Orientation.Vertical ? translationYGreaterThanX : false;

                if (!this.RootTransform.Rotation.Equals(0))
                {
                    if (rotation || wantedHorizontal)
                    {
                        // While rotated, screen X and Y are swapped so that the drag drives the
                        // slide axis of the rotated layout.
                        deltaTranslation = new Point(e.DeltaManipulation.Translation.Y, e.DeltaManipulation.Translation.X);
                    }
                }

                if (wantedHorizontal || rotation)
                {
                    double deltaMapX = 0;
                    double deltaMapY = 0;
                    double translateX;
                    double translateY;

                    if (fromDrag)
                    {
                        // The first delta brings the layout back to angle 0 before moving.
                        this.RotateHeaderAndBody(0);
                    }

                    if (wantedHorizontal)
                    {
                        translateY = this.RootTransform.TranslateY + deltaTranslation.Y + deltaChange.Y;
                        // Clamps between the open and closed positions. With open 94 and closed
                        // 648, a drag to 50 stops at 94 and a drag to 700 stops at 648.
                        translateY = Math.Min(closedTranslatePos, Math.Max(openTranslatePos, translateY));

                        translateX = this.RootTransform.TranslateX;

                        if (map != null)
                        {
                            // The map moves by exactly as much as the root moved in this step: new
                            // map Y = old map Y - (old root Y - new root Y).
                            deltaMapY = map.Y - (this.RootTransform.TranslateY - translateY);
                            deltaMapX = map.X;
                        }
                    }
                    else
                    {
                        translateY = this.RootTransform.TranslateY;
                        translateX = this.RootTransform.TranslateX + deltaTranslation.X + deltaChange.X;
                        // LandscapeRight positions are negated (for example open -94, closed
                        // -648), so Min and Max swap roles there.
                        translateX = detailOrientation == PageOrientation.LandscapeRight ?
                            Math.Max(closedTranslatePos, Math.Min(openTranslatePos, translateX)) :
                            Math.Min(closedTranslatePos, Math.Max(openTranslatePos, translateX));

                        if (map != null)
                        {
                            deltaMapX = map.X - (this.RootTransform.TranslateX - translateX);
                            deltaMapY = map.Y;
                        }
                    }

                    // The app bar stays hidden during the drag and is refreshed after release.
                    this.MinimizedApplicationBar.IsVisible = false;

                    this.RootTransform.TranslateX = translateX;
                    this.RootTransform.TranslateY = translateY;
                    if (map != null)
                    {
                        map.X = deltaMapX;
                        map.Y = deltaMapY;
                    }
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Event handler called when expandable component manipulation is completed.
        /// </summary>
        /// <param name="sender">The sender (Header/Window)</param>
        /// <param name="e">ManipulationCompletedEventArgs</param>
        protected void OnDragHeaderCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            //Check the direction of flick
            if (e.CheckAndHandleFlick(sender, this.OnHeaderFlicked))
            {
                return;
            }

            if (!this.isDragging)
            {
                return;
            }

            //Tap is handled separately
            if (!(e.TotalManipulation.Translation.X.Equals(0) &&
                e.TotalManipulation.Translation.Y.Equals(0) &&
                e.TotalManipulation.Scale.X.Equals(0) &&
                e.TotalManipulation.Scale.Y.Equals(0)))
            {
                this.SnapToTogglePosition(e.TotalManipulation.Translation, true);
            }

            this.isDragging = false;

            // While a slide is running, the app bar is refreshed on its completion instead.
            if (!this.isRootSlideAnimationRunning)
            {
                this.UpdateMinimizedApplicationBar();
            }
        }

        /// <summary>
        /// Event handler for the cover grids drag completed event.
        /// </summary>
        /// <param name="sender">The cover grid.</param>
        /// <param name="e">ManipulationCompletedEventArgs</param>
        protected void OnDragCoverCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            //Check the direction of flick
            e.CheckAndHandleFlick(sender, this.OnHeaderFlicked);
        }
        #endregion

        #region DependencyPropertyChanged

        /// <summary>
        /// Event handler called when Lockmap dependency property changes.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="args">Event arguments</param>
        private static void OnLockMapChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var ec = sender as ExpandableComponent;
            var newValue = false;
            if ((args.NewValue is bool))
            {
                newValue = (bool)args.NewValue;
            }
            else if ((args.NewValue is string) && (bool.FalseString.Equals(args.NewValue) || (bool.TrueString.Equals(args.NewValue))))
            {
                newValue = bool.Parse((string)args.NewValue);
            }


            if (ec != null)
            {
                // Locking ends the slide at its end value, stops per-frame map following and puts
                // the map at its closed offset (0 in portrait). Unlocking does nothing here.
                if (newValue)
                {
                    ec.RootSlide.SkipToFill();
                    CompositionTarget.Rendering -= ec.OnCompositionTargetRendering;
                    ec.SetMapBackground(ec.closedTranslatePos);
                }
            }
        }

        /// <summary>
        /// Event handler called when value of HeaderContent dependency property changes.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="args">Event arguments</param>
        private static void OnHeaderContentSet(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpandableComponent comp = (ExpandableComponent)sender;
            FrameworkElement element = (FrameworkElement)args.NewValue;

            var headerControl = element as ExpCompHeaderControl;
            if (headerControl != null)
            {
                headerControl.ImmediateDataContext = comp;
            }

            if (comp != null)
            {
                RoutedEventHandler handler= null;
                // Removes itself so the header marks loaded only once per assigned element.
                handler = (s, e) =>
                {
                    element.Loaded -= handler;
                    comp.headerLoaded = true;
                    comp.SendElementsLoadedEvent();
                };
                
                element.Loaded += handler;

                comp.HeaderContentPresenter.Content = args.NewValue;
            }
        }

        /// <summary>
        /// Event hander called when value of BodyContent dependency property changes.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="args">Event arguments</param>
        private static void OnBodyContentSet(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpandableComponent control = (ExpandableComponent)sender;
            if (control != null)
            {
                control.BodyContentPresenter.Content = args.NewValue;

                //Because due to SUI limitations we don't refer to Loaded right away. Loaded event might
                //be emitted on a later occasion.
                control.bodyLoaded = true;
                control.SendElementsLoadedEvent();
            }
        }

        /// <summary>
        /// Event handler called when orientation is changed.
        /// </summary>
        /// <param name="sender">The sender.(PageOrientation)</param>
        /// <param name="args">DependencyPropertyChangedEventArgs</param>
        private static void OnOrientationChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            //Don't do anything if arguments are equal or the original orientation is unknown
            if (args.NewValue == args.OldValue || (PageOrientation)args.OldValue == PageOrientation.None)
            {
                return;
            }

            var newOrientation = (PageOrientation)args.NewValue;
            var expandableComponent = (ExpandableComponent)sender;
            var map = MapService.Current.MapControl.TranslateTransform;

            expandableComponent.detailOrientation = newOrientation;
            // Cleared so that the next open or rotation rebuilds the grid for the new orientation.
            expandableComponent.openLayoutSet = false;

            if (map != null)
            {
                // The map offset is reset, because offsets from the previous axis have no meaning
                // on the new one.
                map.X = 0;
                map.Y = 0;
            }

            //Force updating the layout next time it's opened
            expandableComponent.tmpTranslateValues = new Point(-1, -1);

            expandableComponent.ExpCompLayoutRoot.Margin = newOrientation == PageOrientation.LandscapeLeft ?
                new Thickness(0, 1, 0, 1) : new Thickness(0);

            if (expandableComponent.IsOpen)
            {
                var fromAngle = expandableComponent.GetRotateFromAngle(
                    (PageOrientation)args.NewValue, (PageOrientation)args.OldValue);

                expandableComponent.SetOpenOrientationLayout(newOrientation, fromAngle);
            }
            else
            {
                expandableComponent.RotateHeaderAndBody(expandableComponent.GetClosedHeaderBodyAngle(newOrientation));
            }
        }

        /// <summary>
        /// Update AppBarIconButtonCountChange when the number of icon buttons in the app bar changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">DependencyPropertyChangedEventArgs</param>
        private static void OnAppBarIconButtonCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            var ec = sender as ExpandableComponent;
            if ((ec == null) || !(args.NewValue is int))
            {
                return;
            }

            ec.AllowExtraAppBarSpace = (int)args.NewValue > 0;
            ec.OnPropertyChanged("ApplicationBarMarginHeight");
        }
        #endregion

        #region UIRelatedImplementations

        /// <summary>
        /// Event hander called when header size changes
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void OnHeaderPanelSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height is truncated to whole pixels before comparing.
            bool changed = this.UpdateHeaderHeight((int)e.NewSize.Height);
            if (changed)
            {
                this.SetComponentHeights();
            }
        }

        /// <summary>
        /// Sets the heights and translate positions of the component.
        /// </summary>
        /// <param name="orientationChanged">A value indicating whether orientation is changed.</param>
        private void SetComponentHeights(bool orientationChanged = false, double animateFromAngle = -1)
        {
            // The static values are set before the LandscapeRight negation below, so they always
            // hold the unsigned positions of the last instance that ran this method.
            OpenTranslatePosition = this.openTranslatePos = OpenMapSpace;

            // Host height is used in every orientation. With host height 800 and a 72 px header:
            // closed = 800 - 72 - 80 = 648 and open = 94.
            ClosedTranslatePosition = this.closedTranslatePos =
                Application.Current.Host.Content.ActualHeight - (this.HeaderPanel.ActualHeight > 0 ? this.HeaderPanel.ActualHeight : 0) - BodyPeekOffset;
            this.AppBarGrid.Visibility = this.orientation == System.Windows.Controls.Orientation.Vertical ? Visibility.Visible : Visibility.Collapsed;
            if (this.orientation == System.Windows.Controls.Orientation.Vertical)
            {
                ContentPanel.Height = Application.Current.Host.Content.ActualHeight -
                    (this.HeaderPanel.ActualHeight > 0 ? this.HeaderPanel.ActualHeight : 0);
            }
            else
            {
                ContentPanel.Height = Application.Current.Host.Content.ActualWidth;
            }

            if (detailOrientation == PageOrientation.LandscapeRight)
            {
                // In LandscapeRight the slide runs toward negative X: closed -648 and open -94.
                closedTranslatePos *= -1;
                openTranslatePos *= -1;
            }

            // No animation after an orientation change or while a slide is already running.
            var animate = !orientationChanged && RootSlide.GetCurrentState() != ClockState.Active;

            this.SetOpen(this.IsOpen, this.IsOpen, animate: animate, rotateFromAngle: animateFromAngle);
            if (!orientationChanged)
            {
                return;
            }

            var position = this.State == OpenState.Open ? openTranslatePos : closedTranslatePos;
            // A zero-duration slide snaps to the final position and still raises the slide's
            // Completed handlers.
            this.AnimateRootSlide(position, TimeSpan.FromMilliseconds(0));
        }

        /// <summary>
        /// Sets cover panel margins
        /// </summary>
        /// <param name="open">Is compoennt open or not</param>
        private void SetCoverPanelMargins(bool open)
        {
            // In portrait, open gives a top margin of -94, which stretches the cover over the
            // visible map strip so that a tap there closes the body. Closed gives a bottom margin
            // of -94.
            var offPos = -1.0 * OpenMapSpace;
            if (orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                if (!open)
                {
                    offPos = -1.0 * Application.Current.Host.Content.ActualWidth;
                }

                CoverPanel.Margin = detailOrientation == PageOrientation.LandscapeLeft
                    ? new Thickness(open ? offPos : 0, 0, open ? 0 : offPos, 0)
                    : new Thickness(open ? 0 : 2 * offPos, 0, open ? offPos : 0, 0);
            }
            else
            {
                CoverPanel.Margin = new Thickness(0, open ? offPos : 0, 0,
                    open ? 0 : offPos);
            }
        }

        /// <summary>
        /// Inits the layout to open orientation layout
        /// </summary>
        /// <param name="newOrientation">The new orientation.</param>
        /// <param name="rotateFromAngle">The header/body angle of rotation at the begin of the
        /// animation</param>
        private void SetOpenOrientationLayout(PageOrientation newOrientation, double rotateFromAngle = -1)
        {
            // Forces RotateHeaderAndBody to capture fresh offsets for the new layout.
            tmpTranslateValues = new Point(-1, -1);

            this.ExpCompContent.ColumnDefinitions.Clear();
            HeaderPanel.Margin = new Thickness(0);
            ContentPanel.Margin = new Thickness(0);
            // Set before SetComponentHeights runs below. That call reaches SetOpen and
            // RotateHeaderAndBody, which re-enter this method while the flag is still false.
            openLayoutSet = true;
            var prevOrientation = orientation;
            switch (newOrientation)
            {
                case PageOrientation.LandscapeLeft:
                    orientation = System.Windows.Controls.Orientation.Horizontal;
                    CydeNo.Services.MapService.Current.MapControl.HiddenMapMarginBottom = 0;
                    this.RootTransform.TranslateY = 0;
                    ExpCompContent.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width =
                            new GridLength(1, GridUnitType.Auto)                            
                    });
                    ExpCompContent.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width =
                            new GridLength(1, GridUnitType.Star)   
                    });
                    Grid.SetRow(CoverPanel, 0);
                    Grid.SetColumn(CoverPanel, 0);
                    Grid.SetRowSpan(CoverPanel, 2);
                    Grid.SetColumnSpan(CoverPanel, 1);
                    Grid.SetRow(HeaderPanel, 0);
                    Grid.SetColumn(HeaderPanel, 1);
                    Grid.SetRow(ContentPanel, 1);
                    Grid.SetColumn(ContentPanel, 1);
                    break;
                case PageOrientation.LandscapeRight:
                    orientation = System.Windows.Controls.Orientation.Horizontal;
                    CydeNo.Services.MapService.Current.MapControl.HiddenMapMarginBottom = 0;
                    this.RootTransform.TranslateY = 0;
                    ExpCompContent.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width =
                            new GridLength(1, GridUnitType.Star)
                    });
                    ExpCompContent.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width =
                            new GridLength(1, GridUnitType.Auto)   
                    });
                    Grid.SetRow(CoverPanel, 0);
                    Grid.SetColumn(CoverPanel, 1);
                    Grid.SetRowSpan(CoverPanel, 2);
                    Grid.SetColumnSpan(CoverPanel, 1);
                    Grid.SetRow(HeaderPanel, 0);
                    Grid.SetColumn(HeaderPanel, 0);
                    Grid.SetColumnSpan(HeaderPanel, 1);
                    Grid.SetRow(ContentPanel, 1);
                    Grid.SetColumn(ContentPanel, 0);
                    Grid.SetColumnSpan(ContentPanel, 1);
                    break;
                default:
                    this.orientation = System.Windows.Controls.Orientation.Vertical;
                    ExpCompContent.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width =
                            new GridLength(1, GridUnitType.Star)
                    });
                    ExpCompContent.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width =
                            new GridLength(1, GridUnitType.Auto)   
                    });

                    Grid.SetRow(this.CoverPanel, 0);
                    Grid.SetRow(this.HeaderPanel, 0);
                    Grid.SetRow(this.ContentPanel, 1);
                    Grid.SetColumn(this.CoverPanel, 0);
                    Grid.SetColumn(this.HeaderPanel, 0);
                    Grid.SetColumn(this.ContentPanel, 0);
                    Grid.SetRowSpan(this.CoverPanel, 1);
                    Grid.SetColumnSpan(this.CoverPanel, 2);
                    Grid.SetColumnSpan(this.HeaderPanel, 2);
                    Grid.SetColumnSpan(this.ContentPanel, 2);

                    // Portrait uses the header height directly for the map margin, so it is
                    // refreshed here.
                    this.UpdateHeaderHeight((int)this.HeaderPanel.ActualHeight);

                    this.RootTransform.TranslateX = 0;
                    break;
            }

            // A change of axis snaps into place without animation.
            this.SetComponentHeights(prevOrientation != this.orientation, rotateFromAngle);
            this.SetCoverPanelMargins(this.IsOpen);
        }

        /// <summary>
        /// Gets the rotate header/body "from" angle
        /// </summary>
        /// <param name="newOrientation">The new orientation</param>
        /// <param name="oldOrientation">The old orientation</param>
        /// <returns>The angle to start the header/body rotation.</returns>
        private double GetRotateFromAngle(PageOrientation newOrientation, PageOrientation oldOrientation)
        {
            if (newOrientation != oldOrientation)
            {
                double fromAngle;
                switch (newOrientation)
                {
                    case PageOrientation.LandscapeLeft:
                        // From the opposite landscape the start angle is 0. From portrait it is
                        // -90 here and 90 for LandscapeRight. Back to portrait it is the negated
                        // closed angle, for example 90 when leaving LandscapeLeft.
                        fromAngle = oldOrientation == PageOrientation.LandscapeRight ? 0 : -90;
                        break;
                    case PageOrientation.LandscapeRight:
                        fromAngle = oldOrientation == PageOrientation.LandscapeLeft ? 0 : 90;
                        break;
                    default:
                        fromAngle = -1 * GetClosedHeaderBodyAngle(oldOrientation);
                        break;
                }

                return fromAngle;
            }

            // The orientation is unchanged, so rotation starts from 0.
            return 0;
        }

        /// <summary>
        /// Event handler called when expandable component is loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">EventArgs</param>
        private void OnExpandableComponentLoaded(object sender, RoutedEventArgs e)
        {
            // Set before SetComponentHeights so that SetOpen actually moves the root.
            IsLoaded = true;
            this.BindEvents();
            this.UpdateHeaderHeight((int)this.HeaderPanel.ActualHeight);
            this.SetComponentHeights(true);
        }

        /// <summary>
        /// Event hander called when expandable component is unloaded.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void OnExpandableComponentUnloaded(object sender, RoutedEventArgs e)
        {
            // Removes itself. BindEvents subscribes it again on the next Loaded.
            this.Unloaded -= this.OnExpandableComponentUnloaded;

            this.RootSlide.Stop();
            
            CompositionTarget.Rendering -= this.OnCompositionTargetRendering;
            // Leaves the map unshifted and interactive once this component is gone.
            MapService.Current.MapControl.HiddenMapMarginBottom = 0;
            MapService.Current.MapControl.TranslateTransform.Y = 0;
            MapService.Current.MapControl.IsHitTestVisible = true;
        }

        /// <summary>
        /// Event for settings dialog button click
        /// </summary>
        /// <param name="sender">Menu item that was clicked</param>
        /// <param name="e">Event args</param>
        private void OnSettingsAppBarMenuItemClick(object sender, EventArgs e)
        {
            ((Frame)Application.Current.GetRootFrame()).Navigate(new Uri("/CydeNo;component/UIProcess/SettingsPage.xaml?i=1", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Sends elements loaded event if both layouts are loaded.
        /// </summary>
        private void SendElementsLoadedEvent()
        {
            // Only after both header and body are set. The header counts only after its Loaded
            // event, while the body counts as soon as it is assigned.
            if (this.IsFullyLoaded)
            {
                if (this.ElementsLoaded != null)
                {
                    this.ElementsLoaded(this, new RoutedEventArgs());
                }

                // Each time both contents are present, the root is pushed below the screen and
                // SetComponentHeights slides it back in. This happens again on every later content
                // change.
                RootTransform.TranslateY = Application.Current.Host.Content.ActualHeight;
                SetComponentHeights();

                // Show the control when everything is loaded
                ExpCompLayoutRoot.Opacity = 1;
            }
        }

        /// <summary>
        /// Registers to events.
        /// </summary>
        private void BindEvents()
        {
            // Remove-then-add keeps a single Unloaded subscription across repeated loads.
            this.Unloaded -= this.OnExpandableComponentUnloaded;
            this.Unloaded += this.OnExpandableComponentUnloaded;

            this.HeaderPanel.SizeChanged -= this.OnHeaderPanelSizeChanged;
            this.HeaderPanel.SizeChanged += this.OnHeaderPanelSizeChanged;
            this.ExpCompLayoutRoot.Tap -= this.OnRootTapped;
            this.ExpCompLayoutRoot.Tap += this.OnRootTapped;
            this.CoverPanel.Tap -= this.OnHeaderTapped;
            this.CoverPanel.Tap += this.OnHeaderTapped;
            this.HeaderPanel.Tap -= this.OnHeaderTapped;
            this.HeaderPanel.Tap += this.OnHeaderTapped; // Expand or collapse control when header is tapped
            this.HeaderPanel.ManipulationStarted -= this.OnDragHeaderStarted;
            this.HeaderPanel.ManipulationStarted += this.OnDragHeaderStarted;
            this.HeaderPanel.ManipulationDelta -= this.OnDragHeaderDelta;
            this.HeaderPanel.ManipulationDelta += this.OnDragHeaderDelta;
            this.HeaderPanel.ManipulationCompleted -= this.OnDragHeaderCompleted;
            this.HeaderPanel.ManipulationCompleted += this.OnDragHeaderCompleted;
            this.CoverPanel.ManipulationStarted -= this.OnDragHeaderStarted;
            this.CoverPanel.ManipulationStarted += this.OnDragHeaderStarted; // Expand or collapse control when cover is dragged
            this.CoverPanel.ManipulationDelta -= this.OnDragHeaderDelta;
            this.CoverPanel.ManipulationDelta += this.OnDragHeaderDelta;
            this.CoverPanel.ManipulationCompleted -= this.OnDragHeaderCompleted;
            this.CoverPanel.ManipulationCompleted += this.OnDragHeaderCompleted;
            this.RootSlideAnimation.Completed -= this.OnRootSlideAnimationCompleted;
            this.RootSlideAnimation.Completed += this.OnRootSlideAnimationCompleted;

            // Count changes flow into AppBarIconButtonCountChange, which reserves app bar space
            // for any count above 0.
            var iconButtonCountBinding = new Binding("Count")
            {
                Source = this.MinimizedApplicationBar.Items,
            };
            this.SetBinding(AppBarIconButtonCountChangeProperty, iconButtonCountBinding);

            this.SettingsAppBarMenuItem.Click -= this.OnSettingsAppBarMenuItemClick;
            this.SettingsAppBarMenuItem.Click += this.OnSettingsAppBarMenuItemClick;
        }

        /// <summary>
        /// Unregisters events.
        /// </summary>
        private void UnBindEvents()
        {
            Loaded -= this.OnExpandableComponentLoaded;
            this.LayoutUpdated -= this.OnLayoutUpdated;
            this.HeaderPanel.SizeChanged -= this.OnHeaderPanelSizeChanged;
            this.ExpCompLayoutRoot.Tap -= this.OnRootTapped;
            this.CoverPanel.Tap -= this.OnHeaderTapped;
            this.HeaderPanel.Tap -= this.OnHeaderTapped;
            this.HeaderPanel.ManipulationStarted -= this.OnDragHeaderStarted;
            this.HeaderPanel.ManipulationDelta -= this.OnDragHeaderDelta;
            this.HeaderPanel.ManipulationCompleted -= this.OnDragHeaderCompleted;
            this.CoverPanel.ManipulationStarted -= this.OnDragHeaderStarted;
            this.CoverPanel.ManipulationDelta -= this.OnDragHeaderDelta;
            this.CoverPanel.ManipulationCompleted -= this.OnDragHeaderCompleted;
            this.RootSlideAnimation.Completed -= this.OnRootSlideAnimationCompleted;

            this.SettingsAppBarMenuItem.Click -= this.OnSettingsAppBarMenuItemClick;

            CompositionTarget.Rendering -= this.OnCompositionTargetRendering;
        }
        #endregion

        #region ApplicationBarRelatedStuff
        /// <summary>
        /// Snaps header to open or closed position.
        /// Calls @see SetOpen with the new header open status.
        /// </summary>
        /// <param name="pointChange">the change</param>
        /// <param name="chooseByYPos">snap-to choosing mechanism</param>
        private void SnapToTogglePosition(Point pointChange, bool chooseByYPos = false)
        {
            var portrait = this.orientation == System.Windows.Controls.Orientation.Vertical;
            if (chooseByYPos)
            {
                // Snaps by position. The root opens when its offset, less the header height, is
                // within half the body height. With body 728 and header 72, a release at 400 gives
                // 328 (opens) and a release at 500 gives 428 (closes).
                var height = this.BodyHeight;
                var top = (portrait ? this.RootTransform.TranslateY : this.RootTransform.TranslateX) -
                            (this.HeaderContent == null ? 0 : this.HeaderContent.ActualHeight);
                // IsExpandable false always snaps closed.
                this.SetOpen(this.IsExpandable && Math.Abs(top) <= (height * 0.5), true, false, false, true);
            }
            else
            {
                // Snaps by velocity direction. Upward opens in portrait, +X opens in
                // LandscapeRight and -X opens in LandscapeLeft. A non-expandable component always
                // closes.
                this.SetOpen(
                    (portrait ? (this.IsExpandable && pointChange.Y < 0) :
                        (this.IsExpandable && (detailOrientation == PageOrientation.LandscapeRight ?
                            pointChange.X > 0 : pointChange.X < 0))), true, false, false, true);
            }
        }

        /// <summary>
        /// Updates the application bar.
        /// </summary>
        private void UpdateMinimizedApplicationBar()
        {
            // Only when open, not dragging and with at least one item.
            if (this.State != OpenState.Open || this.isDragging || this.MinimizedApplicationBar.Items.Count <= 0)
            {
                return;
            }

            this.MinimizedApplicationBar.IsVisible = ShowApplicationBar;
            var anyIconButtons = this.MinimizedApplicationBar.Items.Any(c => c is BindableApplicationBarIconButton && ((BindableApplicationBarIconButton)c).IsVisible);
            // Full size only while at least one icon button is visible.
            this.MinimizedApplicationBar.Mode = anyIconButtons ? ApplicationBarMode.Default : ApplicationBarMode.Minimized;
            this.OnPropertyChanged("ApplicationBarMarginHeight");

            if (this.minimizeApplicationBarDuration != TimeSpan.Zero)
            {
                var timer = new DispatcherTimer { Interval = this.minimizeApplicationBarDuration };
                EventHandler cb = null;
                cb = (s, args) =>
                {
                    timer.Stop();
                    timer.Tick -= cb;
                    this.MinimizedApplicationBar.Mode = ApplicationBarMode.Minimized;
                };
                // One-shot timer: it stops itself on the first tick.
                timer.Tick += cb;
                timer.Start();
            }
        }
        #endregion

        #region HeaderRelatedStuff
        /// <summary>
        /// Updates the height of the header with the new value and notifies UI about the change
        /// </summary>
        /// <param name="headerPanelHeight">The header panel height.</param>
        /// <returns>A value indicating whether the value is updated.</returns>
        private bool UpdateHeaderHeight(int headerPanelHeight)
        {
            // Stores the panel height plus BodyPeekOffset: 72 becomes 152. The equality check
            // keeps the per-layout-pass calls from notifying when nothing changed.
            if (this.HeaderHeight.Equals(headerPanelHeight + BodyPeekOffset))
            {
                return false;
            }

            this.HeaderHeight = headerPanelHeight + BodyPeekOffset;
            // With the map locked, its hidden margin is left untouched and false is returned.
            if (this.LockMap)
            {
                return false;
            }

            CydeNo.Services.MapService.Current.MapControl.HiddenMapMarginBottom = (int)this.HeaderHeight;
            return true;
        }

        /// <summary>
        /// Joins the header and the body
        /// at the bottom right/left corner when
        /// 'targetAngle' is 0 and rotates the layout with a given angle
        /// if 'targetAngle' is other than zero
        /// </summary>
        /// <param name="targetAngle">The angle to rotate (to 0 or something else)</param>
        /// <param name="animate">Indicates whether the rotation should be animated
        /// (it is needed when switching directly to the opened state from 
        /// the horizontal state in the closed state)</param>
        /// <param name="fromAngle">The starting angle of rotation</param>
        private void RotateHeaderAndBody(double targetAngle, bool animate = false, double fromAngle = -1)
        {
            var resetToZero = targetAngle.Equals(0);
            // (-1, -1) means no translation has been captured yet. The root offsets are saved
            // before rotating away from 0 and put back when returning to 0.
            if (tmpTranslateValues.X.Equals(-1) && tmpTranslateValues.Y.Equals(-1))
            {
                this.tmpTranslateValues = new Point(this.RootTransform.TranslateX, this.RootTransform.TranslateY);
            }

            if (!this.openLayoutSet)
            {
                this.SetOpenOrientationLayout(this.detailOrientation);
            }

            // Used only for the clip while rotating. Landscape swaps the values, since host sizes
            // are given in portrait terms.
            var height = Application.Current.Host.Content.ActualHeight - this.HeaderPanel.ActualHeight - BodyPeekOffset;
            var width = Application.Current.Host.Content.ActualWidth;
            // Margin that keeps the open header and body clear of the map strip, plus the app bar
            // size when the app bar is shown.
            var appBarHeight = OpenMapSpace + (this.ShowApplicationBar ? this.ApplicationBar.DefaultSize : 0);

            double landscapeX;
            double landscapeY;
            switch (this.detailOrientation)
            {
                case PageOrientation.LandscapeRight:
                    landscapeX = resetToZero ? this.tmpTranslateValues.X : this.HeaderHeight;
                    landscapeY = resetToZero ? this.tmpTranslateValues.Y : 0;
                    this.HeaderPanel.Margin = this.ContentPanel.Margin = new Thickness(resetToZero ? appBarHeight : 0, 0, 0, 0);

                    height = width;
                    width = Application.Current.Host.Content.ActualHeight;
                    break;
                case PageOrientation.LandscapeLeft:
                    landscapeX = resetToZero ? this.tmpTranslateValues.X : this.closedTranslatePos;
                    landscapeY = resetToZero ? 0 : Application.Current.Host.Content.ActualWidth;
                    this.HeaderPanel.Margin = this.ContentPanel.Margin = new Thickness(0, 0, resetToZero ? appBarHeight : 0, 0);

                    var tmp = height;
                    height = width;
                    width = tmp;

                    break;
                default:
                    landscapeX = 0;
                    // -1 means leave TranslateY as it is, so a real position of -1 can never be
                    // applied by this method.
                    landscapeY = -1;
                    this.HeaderPanel.Margin = this.ContentPanel.Margin = new Thickness(0);
                    break;
            }

            if (Math.Abs(landscapeX - (-1)) > 0)
            {
                this.RootTransform.TranslateX = landscapeX;
            }

            if (Math.Abs(landscapeY - (-1)) > 0)
            {
                this.RootTransform.TranslateY = landscapeY;
            }

            // Animates only when a start angle is given. Otherwise the angle is set at once.
            if (animate && !fromAngle.Equals(-1))
            {
                // Ends any running rotation at its final angle before the new one starts from
                // fromAngle.
                this.ContentRotation.SkipToFill();
                this.ContentRotation.Stop();
                var currentGeometry = this.ExpCompLayoutRoot.Clip;

                EventHandler handler = null;
                handler = (s, e) =>
                {
                    this.ContentRotation.Completed -= handler;
                    this.ExpCompLayoutRoot.Clip = currentGeometry;     
                };

                // The clip in place before the rotation is restored once the 700 ms rotation
                // completes.
                this.ContentRotation.Completed += handler;

                //Set explicit clip rectangle while animating to prevent transparency
                this.ExpCompLayoutRoot.Clip = new RectangleGeometry
                {
                    Rect = new Rect(0, 0, width, height)
                };

                AnimateSlide(this.ContentRotation, this.ContentRotationAnimation, fromAngle, targetAngle, TimeSpan.FromMilliseconds(700));
            }
            else
            {
                this.RootTransform.Rotation = targetAngle;
            }

            // Cleared after returning to 0, so the next rotation captures fresh offsets.
            if (resetToZero)
            {
                this.tmpTranslateValues = new Point(-1, -1);
            }

        }

        /// <summary>
        /// Gets the angle for the closed header and body state
        /// </summary>
        /// <param name="pageOrientation">current page orientation</param>
        /// <returns>the angle</returns>
        private double GetClosedHeaderBodyAngle(PageOrientation pageOrientation)
        {
            double angle = 0;
            switch (pageOrientation)
            {
                case PageOrientation.LandscapeLeft:
                    angle = -90;
                    break;
                case PageOrientation.LandscapeRight:
                    angle = 90;
                    break;
            }

            return angle;
        }
        #endregion

        #region AnimationsAndMapBackgroundRelated

        /// <summary>
        /// Event handler called when expandable component root is layout updated.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">EventArgs</param>
        private void OnLayoutUpdated(object sender, EventArgs args)
        {
            // Runs on every layout pass, relying on the equality check in UpdateHeaderHeight.
            this.UpdateHeaderHeight((int)this.HeaderPanel.ActualHeight);
        }

        /// <summary>
        /// Gets a value indicating whether this control is semi open
        /// </summary>
        /// <returns>True if semi open else false</returns>
        private bool IsSemiOpen()
        {
            // LandscapeRight compares with > because its positions are negative.
            return (orientation == System.Windows.Controls.Orientation.Vertical && this.RootTransform.TranslateY < this.closedTranslatePos)
                   || (orientation == System.Windows.Controls.Orientation.Horizontal && (
                        (detailOrientation == PageOrientation.LandscapeLeft && this.RootTransform.TranslateX < this.closedTranslatePos)
                        || (detailOrientation == PageOrientation.LandscapeRight && this.RootTransform.TranslateX > this.closedTranslatePos)));
        }

        /// <summary>
        /// Animates map background with the same speed as expandable component is animated or without animation.
        /// </summary>
        private void MoveBackground(bool animatingRoot, double rootYOffset = -1)
        {
            if (this.LockMap)
            {
                return;
            }

            // Per-frame following is attached only when animation is asked for and the slide
            // storyboard reports Active. Otherwise the map is placed once.
            if (animatingRoot && RootSlide.GetCurrentState() == ClockState.Active)
            {
                // Remove-then-add keeps exactly one subscription of each handler.
                this.RootSlide.Completed -= this.OnRootSlideCompleted;
                this.RootSlide.Completed += this.OnRootSlideCompleted;
                CompositionTarget.Rendering -= this.OnCompositionTargetRendering;
                CompositionTarget.Rendering += this.OnCompositionTargetRendering;
            }
            else
            {
                this.SetMapBackground(rootYOffset);
            }
        }

        /// <summary>
        /// Sets map background.
        /// </summary>
        private void SetMapBackground(double rootYOffset = -1)
        {
            // Placing the map once ends any per-frame following.
            CompositionTarget.Rendering -= this.OnCompositionTargetRendering;
            if (MapService.Current.MapControl.TranslateTransform == null)
            {
                return;
            }
            
            if (this.orientation == System.Windows.Controls.Orientation.Vertical)
            {
                // -1 means use the current root offset. The result is never positive: root 94 with
                // closed 648 gives -554, and root 648 gives 0.
                var value = Math.Min(0, (rootYOffset > -1 ? rootYOffset : RootTransform.TranslateY) - closedTranslatePos);
                MapService.Current.MapControl.TranslateTransform.Y = value;
            }
            else
            {
                var value = RootTransform.TranslateX - closedTranslatePos;
                // LandscapeRight is not clamped, because its positions are negated. Root -94 with
                // closed -648 gives +554.
                MapService.Current.MapControl.TranslateTransform.X = detailOrientation == PageOrientation.LandscapeRight ? value : Math.Min(0, value);
            }
        }

        /// <summary>
        /// Animates header/body slide with the given parameters
        /// </summary>
        /// <param name="to">To height position double value</param>
        /// <param name="duration">Animation duration</param>
        private void AnimateRootSlide(double to, TimeSpan duration)
        {
            var from = orientation == System.Windows.Controls.Orientation.Vertical ? RootTransform.TranslateY : RootTransform.TranslateX;
            this.RootSlide.SkipToFill();
            this.RootSlide.Stop();

            // Equal endpoints still run the storyboard, with zero duration, so completion handlers
            // fire.
            if (object.Equals(from, to))
            {
                duration = new TimeSpan(0);
            }


            // Yields "(TranslateY)" or "(TranslateX)" on RootTransform, matching the slide axis.
            var targetProperty = string.Format(CultureInfo.InvariantCulture, "(Translate{0})",
                    orientation == System.Windows.Controls.Orientation.Vertical ? "Y" : "X");
            Storyboard.SetTargetProperty(this.RootSlideAnimation, new PropertyPath(targetProperty));
            Storyboard.SetTarget(this.RootSlideAnimation,
                                 this.RootTransform);

            EventHandler<GeneralEventArgs> handler = this.OpenAnimationStarted;
            if (handler != null)
            {
                // The argument is true only when the target is the open position.
                handler(this, new GeneralEventArgs(to.Equals(openTranslatePos)));
            }

            this.AnimateSlide(this.RootSlide, this.RootSlideAnimation, from, to, duration);
            this.isRootSlideAnimationRunning = true;
        }

        /// <summary>
        /// Event hander called when root slide animation has completed.
        /// Sets (corrected) value of the translate transform property of the map background.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void OnRootSlideCompleted(object sender, EventArgs e)
        {
            this.RootSlide.Completed -= this.OnRootSlideCompleted;
            CompositionTarget.Rendering -= this.OnCompositionTargetRendering;

            var map = MapService.Current.MapControl.TranslateTransform;
            if (map == null || this.LockMap)
            {
                return;
            }

            if (orientation == System.Windows.Controls.Orientation.Vertical)
            {
                // Final exact placement, since the last rendered frame may lag behind the end of
                // the animation.
                map.Y = Math.Min(0, this.RootTransform.TranslateY - closedTranslatePos);
            }
            else
            {
                var value = this.RootTransform.TranslateX - closedTranslatePos;
                map.X = detailOrientation == PageOrientation.LandscapeRight ? value : Math.Min(0, value);
            }
        }

        /// <summary>
        /// Event hander called when composition target is rendering.
        /// Sets the translate transform property of the map background.
        /// </summary>
        /// <param name="sender">Sender of the event</param>
        /// <param name="e">Event arguments</param>
        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            var map = MapService.Current.MapControl.TranslateTransform;
            if (map == null)
            {
                return;
            }

            if (orientation == System.Windows.Controls.Orientation.Vertical)
            {
                map.Y = Math.Min(0, this.RootTransform.TranslateY - closedTranslatePos);
            }
            else
            {
                var value = this.RootTransform.TranslateX - closedTranslatePos;
                map.X = detailOrientation == PageOrientation.LandscapeRight ? value : Math.Min(0, value);
            }

        }

        /// <summary>
        /// Animates the target property of the animation
        /// </summary>
        /// <param name="story">The storyboard</param>
        /// <param name="animation">The DoubleAnimation</param>
        /// <param name="from">The property from where to start the animation</param>
        /// <param name="to">The final property value</param>
        /// <param name="duration">The animation duration</param>
        private void AnimateSlide(Storyboard story, DoubleAnimation animation, double from, double to, TimeSpan duration)
        {
            // NaN endpoints start no animation and leave the storyboard as it is.
            if (double.IsNaN(from) || double.IsNaN(to))
            {
                return;
            }

            // Ends the previous run at its end value before reusing the storyboard.
            story.SkipToFill();
            story.Stop();
            animation.From = from;
            animation.To = to;
            animation.Duration = duration;
            story.Begin();
        }

        /// <summary>
        /// Event handler called when the root slide animation has completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnRootSlideAnimationCompleted(object sender, EventArgs e)
        {
            // Re-applies the resting rotation once the slide stops: 0 when open, otherwise the
            // closed angle.
            if (openLayoutSet)
            {
                this.RotateHeaderAndBody(this.IsOpen ? 0 : this.GetClosedHeaderBodyAngle(this.detailOrientation));
            }

            this.isRootSlideAnimationRunning = false;
            this.UpdateMinimizedApplicationBar();

            if (!IsOpen)
            {
                // The hidden map margin is restored only when the component is closed and the root
                // rests at the closed Y position.
                if (this.RootTransform.TranslateY.Equals(this.closedTranslatePos) && MapService.Current.MapControl != null && MapService.Current.MapControl.HiddenMapMarginBottom != (int)this.HeaderHeight)
                {
                    MapService.Current.MapControl.HiddenMapMarginBottom = (int)this.HeaderHeight;
                }
            }
        }
        #endregion
    }
}
