/*
 * Implements a slide-up drawer menu whose vertical position follows a state (Closed, Open on a
 * tile page, or FullscreenMap) and the current tile page. Touch manipulations, taps and the public
 * Open/Close/Fullscreen calls all resolve to ToPage or GoToState. GoToState updates the state and
 * runs Move, which pushes a target offset to every subscribed IDrawerControl and either snaps them
 * into place or animates them through the shared MoveStoryboard. Drag observers receive a 0–1
 * proportion that tracks how far the panel is opened. Layout numbers come from the root frame and
 * page sizes, so SetRootFrame must run before the size-dependent paths give real values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Drive.Common;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;

namespace Drive.Controls
{
    [System.Windows.Markup.ContentPropertyAttribute("Tiles")]
    public partial class DrawerMenu : DrawerControl, IDrawerMenu
    {
        // Represent the state of the drawer menu
        private const uint CLOSED_PAGENUMBER = 1024;
        /// <summary>
        /// Closed offset added to the top control height; with zero the closed panel shows exactly
        /// the dashboard.
        /// </summary>
        private const int CLOSED_OFFSET = 0;
        /// <summary>
        /// Sentinel durations for GoToState and Move: AUTO_DURATION derives the duration from
        /// distance and swipe speed, NO_DURATION snaps without animating, and
        /// STARTUP_ANIMATION_DURATION also serves as the divisor for swipe speed.
        /// </summary>
        private const double AUTO_DURATION = -1;
        private const double STARTUP_ANIMATION_DURATION = 1000;
        private const double NO_DURATION = 0;

        public event EventHandler Opened;
        public event EventHandler Closed;

        /// <summary>
        /// Controls moved together with the panel; each one's Animation lives in MoveStoryboard
        /// while it is subscribed.
        /// </summary>
        private readonly IList<IDrawerControl> drawerControls;
        /// <summary>
        /// Observers of the open proportion; each one's DragAnimation lives in MoveStoryboard while
        /// it is subscribed.
        /// </summary>
        private readonly IList<IDragObserver> dragObservers;

        /// <summary>
        /// Current state; changed only through SetPanelState so that entering Closed also resets
        /// pageNumber.
        /// </summary>
        private DrawerMenuState panelState;
        /// <summary>
        /// Current tile page, or CLOSED_PAGENUMBER while closed; ToPage maps that value back to the
        /// Closed state.
        /// </summary>
        private uint pageNumber;
        /// <summary>
        /// Offset of the panel when open on page 0, set in SetOrientation; OnManipulationDelta uses
        /// it as the fully open end of the drag proportion.
        /// </summary>
        private double openPanelOffset;

        private bool alignMenuTileToTop;

        /// <summary>
        /// Last swipe velocity, stored by OnManipulationCompleted and reset by the next
        /// GetAnimationDuration, so it affects only one animation.
        /// </summary>
        private double finalSpeedY;
        /// <summary>
        /// Frame size in portrait terms (OnPageSizeChanged swaps width and height in landscape);
        /// GetPageHeight derives pageHeight from it.
        /// </summary>
        private Size frameSize;
        private double pageHeight;
        /// <summary>
        /// Set by a hold on the dashboard and cleared by ConsumeTopControlHoldEvent.
        /// </summary>
        private bool hasTopControlHoldEvent;
        private bool isLandscape;
        /// <summary>
        /// The render transform whose Y value GetCurrentOffset reads as the live panel position.
        /// </summary>
        private TranslateTransform transform;

        public DrawerMenu()
        {
            // Named elements such as MenuGridControl and DashboardControl are only available after
            // InitializeComponent, so it must come first.
            this.InitializeComponent();
            this.SizeChanged += this.OnSizeChanged;

            this.drawerControls = new List<IDrawerControl>();
            this.dragObservers = new List<IDragObserver>();
            this.transform = this.RenderTransform as TranslateTransform;

            // Starts closed with the closed page sentinel; the grid is given that sentinel and the
            // current row count so its page matches the state.
            this.panelState = DrawerMenuState.Closed;
            this.pageNumber = CLOSED_PAGENUMBER;

            var noTileRows = this.NoTileRows();
            this.MenuGridControl.SetPageNumber(CLOSED_PAGENUMBER, noTileRows);

            this.DrawerBaseControl.TopControl = this.DashboardControl;

            // Subscribe to interaction events.
            this.SubscribeControl(this as IDrawerControl);
            // The menu subscribes itself as a drawer control, so it receives PanelTargetOffset and
            // PageHeight like every other control; DrawerBaseControl follows the drag proportion.
            this.SubscribeControl((IDragObserver)this.DrawerBaseControl);
            // Touch and button handlers are attached later, in OnLoaded, once the grid children
            // exist.
            this.Loaded += this.OnLoaded;
        }

        public CacheMode Cache
        {
            // Write-only; the value goes straight to DrawerBaseControl.
            set { this.DrawerBaseControl.CacheMode = value; }
        }

        public DrawerMenuState CurrentDrawerMenuState { get { return this.panelState; } }

        /// <summary>
        /// Tiles is the XAML content property, so child elements declared inside the menu become
        /// children of the menu grid.
        /// </summary>
        public UIElementCollection Tiles { get { return this.MenuGridControl.Children; } }

        /// <summary>
        /// Uses the PageHeight and PanelTargetOffset pushed by SetOrientation and Move, since this
        /// control is in its own drawerControls list; both parameters are ignored. Example:
        /// PageHeight 800 and PanelTargetOffset 300 give 500.
        /// </summary>
        protected override double GetTargetOffset(DrawerMenuState nextState, uint nextPageNumber)
        {
            return this.PageHeight - this.PanelTargetOffset;
        }

        //=========================================================================================
        // EVENTS
        //=========================================================================================

        /// <summary>
        /// Event that must be notified when stop navigation button is pressed.
        /// </summary>
        public event RoutedEventHandler StopNavigationButtonClick
        {
            // Handlers are attached directly to the button's Click event, so the button is the
            // sender they see.
            add
            {
                this.StopNavigationButton.Click += value;
            }
            remove
            {
                this.StopNavigationButton.Click -= value;
            }
        }

        /// <summary>
        /// Event that must be notified when the stop my route assistance button is pressed.
        /// </summary>
        public event RoutedEventHandler StopMyRouteAssistanceButtonClick
        {
            add
            {
                this.StopMyRouteAssistanceButton.Click += value;
            }
            remove
            {
                this.StopMyRouteAssistanceButton.Click -= value;
            }
        }

        //=========================================================================================
        // IDRAWERMENU METHODS
        //=========================================================================================

        /// <summary>
        /// Sets the orientation of the drawer menu.
        /// </summary>
        /// <param name="orientation">The orientation setting to be applied.</param>
        public void SetOrientation(PageOrientation orientation)
        {         
            // isLandscape must be set before GetPageHeight, which reads it; screenWidth receives
            // that page height and replaces pageHeight.
            this.isLandscape = orientation.IsLandscape();
            var screenWidth = this.GetPageHeight();
            this.pageHeight = screenWidth;
            this.StopNavigationButton.Height = this.isLandscape ? 84 : 104;
            this.MenuGridControl.Orientation = orientation;
            int noTileRows = this.NoTileRows();

            // The fully open offset is the page-0 offset aligned to top, measured from the page
            // bottom, plus the button area height.
            this.openPanelOffset = screenWidth - this.MenuGridControl.GetOffsetForPage(0, screenWidth, true, noTileRows) + this.ButtonArea.ActualHeight;
            double topControlHeight = GetTopControlHeight();
            // Update orientation size and target offset.
            foreach (var drawerControl in this.drawerControls)
            {
                drawerControl.TopControlHeight = topControlHeight;
                drawerControl.PageHeight = screenWidth;
            }

            // Re-applies the current state with no animation so every control snaps to the new
            // geometry.
            this.Back(false);
        }

        private double GetPageHeight()
        {
            double height;
            if (this.isLandscape)
            {
                // Landscape takes the smaller frame dimension and portrait the larger one; a
                // 480×800 frame gives 480 in landscape and 800 in portrait.
                height = (this.frameSize.Width < this.frameSize.Height ? this.frameSize.Width : this.frameSize.Height);
            }
            else
            {
                height = (this.frameSize.Width > this.frameSize.Height ? this.frameSize.Width : this.frameSize.Height);
            }
            return height;
        }

        /// <summary>
        /// Sets application's root frame.
        /// </summary>
        /// <param name="frame">The new root frame to be applied.</param>
        public void SetRootFrame(FrameworkElement frame)
        {
            // A frame with no height yet gets 480×800 defaults and a one-time SizeChanged handler
            // that replaces them with the real size.
            if (frame.ActualHeight == 0)
            {
                this.frameSize = new Size(480, 800);
                this.pageHeight = 800;
                frame.SizeChanged += this.OnRootVisualSizeChanged;
            }
            else
            {
                this.frameSize = new Size(frame.ActualWidth, frame.ActualHeight);
                this.pageHeight = frame.ActualHeight;
            }

            // Expects a PhoneApplicationFrame whose Content is already a page element; page size
            // changes drive SetOrientation from then on.
            var page = (frame as PhoneApplicationFrame).Content as FrameworkElement;
            page.SizeChanged += this.OnPageSizeChanged;
        }

        public bool IsOpen()
        {
            return this.panelState == DrawerMenuState.Open;
        }

        public bool IsClosed()
        {
            return this.panelState == DrawerMenuState.Closed;
        }

        public bool IsFullscreen()
        {
            return this.panelState == DrawerMenuState.FullscreenMap;
        }

        public void Open(bool animate = true)
        {
            // Page 0 with peek set, so the first tile page is shown aligned to the top.
            this.ToPage(0, animate, peek: true);
        }

        public void Close(bool animate = true)
        {
            // Sets the closed sentinel before the state change; SetPanelState would also set it,
            // but only when the state actually changes.
            this.SetPageNumber(CLOSED_PAGENUMBER);
            this.GoToState(DrawerMenuState.Closed, animate ? AUTO_DURATION : NO_DURATION);
        }

        public void Fullscreen(bool animate = true)
        {
            // Leaves pageNumber unchanged; GetTargetOffset returns 0 for this state, and neither
            // Opened nor Closed is raised.
            this.GoToState(DrawerMenuState.FullscreenMap, animate ? AUTO_DURATION : NO_DURATION);
        }

        public void StartUp()
        {
            this.SetPageNumber(0);
            // Opens on page 0 with the fixed startup duration instead of a distance-based one.
            this.GoToState(DrawerMenuState.Open, STARTUP_ANIMATION_DURATION);
        }

        public void FakeManipulationDelta(ManipulationDeltaEventArgs e)
        {
            // Forwards gestures captured elsewhere to the same handlers; the null sender is fine
            // because neither handler reads it.
            this.OnManipulationDelta(null, e);
        }

        public void FakeManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            this.OnManipulationCompleted(null, e);
        }

        public void ShowStopNavigationButton(bool visible)
        {
            // Visibility of either stop button feeds NoTileRows, so in portrait a visible button
            // makes the grid use two tile rows the next time the row count is read.
            this.StopNavigationButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowStopMyRouteAssistanceButton(bool visible)
        {
            this.StopMyRouteAssistanceButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        public double GetVisibleHeight()
        {
            // Returns the target offset for the current state, not the live position during an
            // animation.
            return this.GetTargetOffset();
        }

        public void UpdateMenuGridLayout()
        {
            // After the grid re-lays out, the current page is re-applied with the current row
            // count so the visible page stays in step.
            this.MenuGridControl.UpdateMenuGridLayout();
            var noTileRows = this.NoTileRows();
            this.MenuGridControl.SetPageNumber(this.pageNumber, noTileRows);
        }

        //=========================================================================================
        // OBSERVER PATTERN
        //=========================================================================================

        public void SubscribeControl(IDrawerControl control)
        {
            // Duplicate subscriptions are ignored, so a control's animation is never added to the
            // storyboard twice.
            if (this.drawerControls.Contains(control))
            {
                return;
            }

            // A running storyboard is stopped first, so its children are only changed while it is
            // stopped.
            if (this.MoveStoryboard.GetCurrentState() != ClockState.Stopped)
            {
                this.StopAnimation();
            }

            this.drawerControls.Add(control);
            this.MoveStoryboard.Children.Add(control.Animation);
            // A new control immediately gets the offset for the current state instead of waiting
            // for the next Move.
            control.PanelTargetOffset = this.GetTargetOffset();
        }

        public void UnsubscribeControl(IDrawerControl control)
        {
            if (!this.drawerControls.Contains(control))
            {
                return;
            }

            // The control is removed from the list before the storyboard is stopped, so
            // StopAnimation does not call AnimationDone on it.
            this.drawerControls.Remove(control);

            if (this.MoveStoryboard.GetCurrentState() != ClockState.Stopped)
            {
                this.StopAnimation();
            }

            try
            {
                this.MoveStoryboard.Children.Remove(control.Animation);
            }
            catch (Exception)
            {
                // Any exception from removing the animation is swallowed, and Debugger.Break is
                // called.
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Like the drawer control overload, duplicates are ignored, but a running storyboard is
        /// not stopped before adding the animation.
        /// </summary>
        public void SubscribeControl(IDragObserver observer)
        {
            if (this.dragObservers.Contains(observer)) return;
            this.dragObservers.Add(observer);
            this.MoveStoryboard.Children.Add(observer.DragAnimation);
        }

        public void UnsubscribeControl(IDragObserver observer)
        {
            if (!this.dragObservers.Contains(observer)) return;
            this.dragObservers.Remove(observer);

            if (this.MoveStoryboard.GetCurrentState() != ClockState.Stopped)
            {
                this.StopAnimation();
            }

            try
            {
                this.MoveStoryboard.Children.Remove(observer.DragAnimation);
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        //=========================================================================================
        // INTERNAL METHODS
        //=========================================================================================

        /// <summary>
        /// Returns the current offset of the drawer menu.
        /// </summary>
        private double GetCurrentOffset()
        {
            return this.transform.Y;
        }

        /// <summary>
        /// Gets the previous tile page. If on first page, nothing happens.
        /// </summary>
        private uint GetPreviousPageNumber()
        {
            // Page 0 steps back to the closed sentinel, so paging up from the first page closes
            // the menu; page 3 gives 2.
            return this.pageNumber == 0 ? CLOSED_PAGENUMBER : this.pageNumber - 1;
        }

        /// <summary>
        /// Gets the last tile page. If there is no further page to go, nothing happens.
        /// </summary>
        private uint GetNextPageNumber()
        {
            // Stays on the last page, goes from closed to page 0, and otherwise moves forward one
            // page.
            return IsLastPage() ?
                this.pageNumber : this.IsClosed() ? 0 : this.pageNumber + 1;
        }

        private bool IsLastPage()
        {
            int noTileRows = this.NoTileRows();
            // With three pages from MaxPageNumber, page 2 is the last one.
            return this.pageNumber + 1u == this.MenuGridControl.MaxPageNumber(noTileRows);
        }

        /// <summary>
        /// Ensures that the page number does not exceed bounds.
        /// </summary>
        private void ClampPage()
        {
            int noTileRows = this.NoTileRows();
            var maxPageNumber = this.MenuGridControl.MaxPageNumber(noTileRows) - 1;
            // Caps the page at MaxPageNumber − 1; with 3 pages a stored page 5 becomes 2.
            this.pageNumber = Math.Min(this.pageNumber, maxPageNumber);
        }

        /// <summary>
        /// Sets the current tile page number.
        /// </summary>
        private void SetPageNumber(uint page)
        {
            if (this.pageNumber == page)
            {
                return;
            }

            this.pageNumber = page;
        }

        private void PageUp()
        {
            this.ToPage(this.GetPreviousPageNumber());
        }

        private void PageDown()
        {
            this.ToPage(this.GetNextPageNumber(), peek: true);
        }

        /// <summary>
        /// Move to a given tile page, if possible. Otherwise, nothing happens.
        /// </summary>
        private void ToPage(uint page, bool animate = true, bool peek = false)
        {
            // Peek requests and page 0 align the tiles to the top; GetTargetOffsetForCurrentPage
            // consults this flag only for middle pages.
            this.alignMenuTileToTop = peek || page == 0;
            // Only the closed sentinel yields Closed; every other page number means Open.
            var newState = (page == CLOSED_PAGENUMBER) ? DrawerMenuState.Closed : DrawerMenuState.Open;
            this.SetPageNumber(page);
            this.GoToState(newState, animate ? AUTO_DURATION : NO_DURATION);
        }

        /// <summary>
        /// Goes back to the current page.
        /// </summary>
        private void Back(bool animate = true)
        {
            // Re-applies the current state, which moves the panel back to its target after a drag
            // that changed nothing.
            this.GoToState(this.panelState, animate ? AUTO_DURATION : NO_DURATION);
        }

        private double GetTopControlHeight()
        {
            bool isValidDashboard = this.DashboardControl != null;
            // Without a dashboard the top control height is 0, so the closed panel sits at offset
            // 0.
            return isValidDashboard ? this.DashboardControl.ControlHeight : 0;
        }

        /// <summary>
        /// Returns target offset for the current state.
        /// </summary>
        private double GetTargetOffset()
        {
            switch (this.panelState)
            {
                case DrawerMenuState.FullscreenMap:
                    return 0;
                case DrawerMenuState.Open:
                    return this.GetTargetOffsetForCurrentPage();
                case DrawerMenuState.Closed:
                default:
                    // Any state other than fullscreen or open is treated as closed.
                    return GetTopControlHeight() + CLOSED_OFFSET;
            }
        }

        /// <summary>
        /// Gets the app list target offset.
        /// </summary>
        private double GetTargetOffsetForCurrentPage()
        {
            bool alignToTop;

            // Page 0 always aligns to the top and the last page to the bottom; only middle pages
            // take the direction of the last ToPage.
            if (this.pageNumber == 0)
            {
                alignToTop = true;
            }
            else if (this.IsLastPage())
            {
                alignToTop = false;
            }
            else
            {
                alignToTop = this.alignMenuTileToTop;
            }
                     
            // Clamped after the alignment choice, so a page past the end is still positioned as
            // the last page.
            this.ClampPage();
            int noTileRows = this.NoTileRows();
            return this.MenuGridControl.GetOffsetForPage(this.pageNumber, this.pageHeight, alignToTop, noTileRows) + this.ButtonArea.ActualHeight;
        }

        /// <summary>
        /// Depending on the distance it will return a duration. The longer the distance, the longer the duration.
        /// </summary>
        private double GetAnimationDuration(double distance)
        {
            const double MIN_DURATION = 200.0;
            const double MAX_DURATION = 600.0;

            // A swipe speed comes from the stored velocity divided by 1000, or 1.5 when there was
            // none; it is then reset so later moves start fresh. Example: velocity −900 and
            // distance 300 give speed 0.9 and 333 ms, while distance 1200 with no swipe gives 800,
            // clamped to 600.
            var speed = (this.finalSpeedY != 0) ? Math.Abs(this.finalSpeedY / STARTUP_ANIMATION_DURATION) : 1.5;
            this.finalSpeedY = 0;

            // Minimizing state left side of expression and Maximizing right side 
            // to ensure return statement is not less than Min or greater than Max ever.
            return Math.Max(MIN_DURATION, Math.Min(MAX_DURATION, distance / speed));
        }

        /// <summary>
        /// Gets target proportion.
        /// </summary>
        private double GetTargetProportion()
        {
            // Only Open counts as 1; Closed and FullscreenMap both give 0 to the drag observers.
            return this.IsOpen() ? 1 : 0;
        }

        /// <summary>
        /// Changes to a new state and triggers animation.
        /// </summary>
        private void GoToState(DrawerMenuState panelState, double duration)
        {
            // Move runs even when the state is unchanged, because the page or geometry may differ;
            // Opened and Closed fire only on a real state change, with null event args.
            var changed = this.SetPanelState(panelState);
            this.Move(duration);

            if (!changed)
            {
                return;
            }

            if (this.IsOpen())
            {
                if (this.Opened != null) this.Opened(this, null);
            }
            else if (this.IsClosed())
            {
                if (this.Closed != null) this.Closed(this, null);
            }
        }

        /// <summary>
        /// Depending on the new drawer menu state, animation will place the panel in the desired location.
        /// </summary>
        /// <param name="duration">Animation duration for the main location change.</param>
        private void Move(double duration)
        {          
            // Every control gets the new target offset before NeedsMove is asked, so their answer
            // reflects the new state.
            var offset = this.GetTargetOffset();
            var proportion = this.GetTargetProportion();

            foreach (var drawerControl in this.drawerControls)
            {
                drawerControl.PanelTargetOffset = offset;
            }

            bool needsReposition = this.drawerControls.Any(drawerControl => drawerControl.NeedsMove(this.panelState, this.pageNumber));
            // When no control needs to move, nothing is animated and the drag observers are not
            // updated either.
            if (!needsReposition)
            {
                return;
            }

            if (duration == NO_DURATION)
            {
                // Snapping stops any running storyboard first so it does not pull the controls
                // back afterwards.
                this.StopAnimation();

                foreach (var drawerControl in this.drawerControls)
                {
                    drawerControl.Move(this.panelState, this.pageNumber);
                }

                foreach (var observer in this.dragObservers)
                {
                    // Force animation for proportion as well.
                    observer.Drag(proportion);
                }
            }
            else
            {
                var openPanelOffset = this.pageHeight - offset;
                // Distance is measured from the current transform Y to page height minus the
                // target offset; with page height 800, target 300 and current Y 200 it is 300.
                var distance = Math.Abs(this.GetCurrentOffset() - openPanelOffset);

                if (duration == AUTO_DURATION)
                {
                    duration = GetAnimationDuration(distance);
                }

                // Fixed durations such as the startup value are passed through unchanged.
                this.Animate(duration, proportion);
            }
        }

        private void Animate(double duration, double proportion)
        {
            if (this.MoveStoryboard.GetCurrentState() != ClockState.Stopped)
            {
                this.StopAnimation();
            }

            // DrawerBase and ShadowEffectControl must share the same easing function.
            const IEasingFunction easingFunction = null;

            foreach (var drawerControl in this.drawerControls)
            {
                // Each control and observer builds its animation for the same duration and easing
                // before the single storyboard starts them together.
                drawerControl.InitializeAnimation(this.panelState, this.pageNumber, duration, easingFunction);
            }

            foreach (var observer in this.dragObservers)
            {
                observer.InitializeDragAnimation(proportion, duration, easingFunction);
            }

            this.MoveStoryboard.Begin();
        }

        private bool SetPanelState(DrawerMenuState state)
        {
            var changed = (this.panelState != state);
            if (changed)
            {
                this.panelState = state;

                if (this.IsClosed())
                {
                    // Entering Closed always resets the page to the sentinel, whichever path
                    // caused the change.
                    this.pageNumber = CLOSED_PAGENUMBER;
                }
            }

            return changed;
        }

        /// <summary>
        /// Subscriptions to application events.
        /// </summary>
        private void SubscribeToEvents()
        {
            this.ManipulationDelta += this.OnManipulationDelta;
            this.ManipulationCompleted += this.OnManipulationCompleted;
            this.DashboardControl.Hold += this.OnTopControlHeld;

            // Only Button children present when the control first loads get the click handler that
            // closes the menu.
            var buttons = this.MenuGridControl.Children.Where(x => x is Button).Cast<Button>();
            foreach (var button in buttons)
            {
                button.Click += this.OnMenuButtonClick;
            }
        }

        private void StopAnimation()
        {
            foreach (var drawerControl in this.drawerControls)
            {
                // Controls and observers are told the animation is done before the storyboard
                // stops; the grid then shows the page now stored.
                drawerControl.AnimationDone();
            }

            foreach (var observer in this.dragObservers)
            {
                observer.DragAnimationDone();
            }

            this.MoveStoryboard.Stop();

            // Update the Page Number
            var noTileRows = this.NoTileRows();

            this.MenuGridControl.SetPageNumber(this.pageNumber, noTileRows);
        }

        private bool IsStopButtonVisibile()
        {
           return this.StopNavigationButton.Visibility == Visibility.Visible ||
                  this.StopMyRouteAssistanceButton.Visibility == Visibility.Visible;
        }

        private int NoTileRows()
        {
            // Two tile rows only in portrait with a stop button visible; landscape always uses one
            // row.
            return (!this.isLandscape && this.IsStopButtonVisibile()) ? 2 : 1;
        }

        /// <summary>
        /// If top control is hold, its hold event is stored. It can be retrieved with this method.
        /// </summary>
        private bool ConsumeTopControlHoldEvent()
        {
            // Read-and-reset, so a hold on the dashboard influences only the next completed
            // manipulation.
            var eventWasRaized = this.hasTopControlHoldEvent;
            this.hasTopControlHoldEvent = false;
            return eventWasRaized;
        }

        /// <summary>
        /// Behavior to execute when the drawer menu panel is manupulated.
        /// </summary>
        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Every drawer control follows each incremental vertical movement directly, without
            // the storyboard.
            var delta = e.DeltaManipulation.Translation.Y;

            foreach (var drawerControl in this.drawerControls)
            {
                drawerControl.Move(delta);
            }
            
            // When the verticle panel is moving, focus on the drawer menu, 
            // Currently, this code only deals with stop button of the app bar.
            var focusButton = FocusManager.GetFocusedElement() as Button;
            if (focusButton != null)
            {
                VisualStateManager.GoToState(focusButton, "Normal", true);
                (Application.Current.RootVisual as Control).Focus();
            }

            // Drag observers follow the finger only while closed or open on page 0 or 1.
            if (this.IsClosed() || (this.IsOpen() && (this.pageNumber == 0 || this.pageNumber == 1)))
            {
                var minOffset = this.pageHeight - this.GetTopControlHeight() - CLOSED_OFFSET;
                var maxOffset = this.openPanelOffset;
                var relativeOffset = this.GetCurrentOffset() + delta;
                // Maps the position linearly from the closed offset to the open offset and clamps
                // it to 0..1; with page height 800, top control 100 and open offset 300, a
                // position of 500 gives (500−700)/(300−700) = 0.5.
                var proportion = Math.Max(0, Math.Min(1, (relativeOffset - minOffset) / (maxOffset - minOffset)));

                foreach (var observer in this.dragObservers)
                {
                    observer.Drag(proportion);
                }
            }
        }

        /// <summary>
        /// Behavior to execute when the drawer menu is panned.
        /// </summary>
        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // A drag longer than a third of the page height counts as a page change; 800 gives
            // about 267.
            var smallDrag = (this.pageHeight / 3);
            this.finalSpeedY = e.FinalVelocities.LinearVelocity.Y;
            var minOffset = this.pageHeight - this.GetTopControlHeight() - CLOSED_OFFSET;

            // Open
            if (this.IsClosed() && this.ConsumeTopControlHoldEvent())
            {
                // A hold on the dashboard while closed cancels the gesture and keeps the menu
                // closed.
                this.Back();
                return;
            }

            if (this.IsClosed() && e.TotalManipulation.Translation.Y < -minOffset)
            {
                // While closed, an upward drag longer than the closed offset jumps straight to
                // page 1.
                this.ToPage(1, peek: true);
                return;
            }

            // Positive Y velocity is a downward swipe; above 200 it pages up or, when closed,
            // stays closed, and below −200 it pages down.
            if (e.FinalVelocities.LinearVelocity.Y > 200)
            {
                if (this.IsClosed())
                {
                    this.Back();
                    return;
                }

                this.PageUp();
                return;
            }
            else if (e.FinalVelocities.LinearVelocity.Y < -200)
            {
                this.PageDown();
                return;
            }

            // Movement under 80 on both axes is treated as a tap rather than a drag.
            if (Math.Abs(e.TotalManipulation.Translation.Y) < 80 && Math.Abs(e.TotalManipulation.Translation.X) < 80)
            {
                if (this.IsClosed() && e.TotalManipulation.Translation.Y <= 0)
                {
                    // Tap on handle rail
                    this.Open();
                    return;
                }

                if (e.ManipulationContainer is IMenuTileGrid)
                {
                    // Tap on menu grid
                    this.OnTap(e.ManipulationOrigin);
                    // A tap on the tile grid is resolved by position in OnTap.
                    return;
                }

                // Tap on anything else
                this.Back();
                return;
            }

            // Slow drags are judged by total distance against smallDrag, with the same direction
            // rules as fast swipes.
            if (e.TotalManipulation.Translation.Y > smallDrag)
            {
                if (this.IsClosed())
                {
                    this.Back();
                    return;
                }
                this.PageUp();
            }
            else if (e.TotalManipulation.Translation.Y < -smallDrag)
            {
                this.PageDown();
            }
            else
            {
                // Last drag was too small.
                this.Back();
            }
        }

        private void OnTopControlHeld(object sender, System.Windows.Input.GestureEventArgs e)
        {
            var holdOnTopControl = sender is IDashboard;
            if (holdOnTopControl)
            {
                // Only holds raised by an IDashboard set the flag.
                this.hasTopControlHoldEvent = true;
            }
        }

        /// <summary>
        /// In this case, the user only taps the menu, it goes up or down a page or an item was selected.
        /// </summary>
        private void OnTap(Point point)
        {
            // Converts the tap into a position from the top of the page using the live offset and
            // the button area height.
            var controlPosition = point.Y + this.GetCurrentOffset() + this.ButtonArea.ActualHeight;

            double gap = 120;
            // Taps within 120 of the top page up and within 120 of the bottom page down; with page
            // height 800, a position of 750 leaves 50 and pages down.
            if (controlPosition < gap)
            {
                this.PageUp();
                return;
            }

            if ((this.pageHeight - controlPosition) < gap)
            {
                this.PageDown();
                return;
            }

            this.Back();
        }

        private void OnStoryboardCompleted(object sender, EventArgs e)
        {
            // When the storyboard completes, the same cleanup runs as for an interrupted
            // animation.
            this.StopAnimation();
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var scale = ScreenResolutionHelper.ScaleFactor;
            var width = this.ActualWidth * scale;
            var height = this.ActualHeight * scale;
            // The clip is the control's actual size multiplied by the screen scale factor.
            this.Clip = new RectangleGeometry { Rect = new Rect(0, 0, width, height) };
        }

        private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var orientation = (sender as PhoneApplicationPage).Orientation;
            var isLandscape = orientation.IsLandscape();
            // In landscape the new size is swapped so it can be compared with frameSize, which is
            // held in portrait terms.
            var size = isLandscape ? new Size(e.NewSize.Height, e.NewSize.Width) : e.NewSize;

            // SetOrientation runs only when the size actually changed, avoiding relayouts on
            // unchanged sizes.
            if (size.Height != this.frameSize.Height || size.Width != this.frameSize.Width)
            {
                this.frameSize.Height = size.Height;
                this.frameSize.Width = size.Width;
                this.SetOrientation(orientation);
            }
         }

        private void OnRootVisualSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var page = sender as PhoneApplicationFrame;
            var orientation = page.Orientation;

            // One-shot handler: it detaches itself after taking the first real frame size.
            page.SizeChanged -= this.OnRootVisualSizeChanged;
            this.frameSize = e.NewSize;
            this.SetOrientation(orientation);
        }

        /// <summary>
        /// The first time the control is loaded, it will subscribe to events.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Detaching first ensures the touch, hold and button handlers are attached only once.
            this.Loaded -= this.OnLoaded;
            this.SubscribeToEvents();
        }

        private void OnMenuButtonClick(object sender, RoutedEventArgs e)
        {
            this.CloseMenuAfterPageTransition();
        }

        private void CloseMenuAfterPageTransition()
        {
            // The page transition lasts 0.5s when closing, we have to wait for it to finish.
            Deferred.Execute(() => this.Close(animate: false), 800);
        }
    }
}
