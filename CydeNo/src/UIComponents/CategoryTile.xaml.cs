/*
 * Turns a user control into a tile that tells a short tap from a press-and-hold. Touching it
 * starts a one-second storyboard that grows it about its centre. If that storyboard finishes, the
 * long-press command runs, while lifting the finger earlier without moving runs the button command
 * instead. The handlers share flags across one gesture: started clears the long-press flag and
 * re-checks whether long press is allowed, delta marks the gesture as a drag, Tap marks it as a
 * tap, and completed picks the command and resets the tap flags for the next touch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Shell;
using CydeNo.Services.Entities.Place;
using System.Linq;

namespace CydeNo.UIComponents
{
    public partial class CategoryTile
    {
        /// <summary>
        /// Read by OnManipulationCompleted, which executes this command with ButtonCommandParameter
        /// only for a plain, unmoved tap that did not turn into a long press.
        /// </summary>
        public static readonly DependencyProperty ButtonCommandProperty =
            DependencyProperty.Register(
                "ButtonCommand",
                typeof(ICommand),
                typeof(CategoryTile),
                new PropertyMetadata(OnButtonCommandChanged));

        public static readonly DependencyProperty ButtonCommandParameterProperty =
            DependencyProperty.Register(
                "ButtonCommandParameter",
                typeof(object),
                typeof(CategoryTile),
                new PropertyMetadata(OnButtonCommandParameterChanged));

        public static readonly DependencyProperty ExploreItemProperty =
            DependencyProperty.Register(
                "ExploreItem",
                typeof(ExploreResult),
                typeof(CategoryTile),
                new PropertyMetadata(OnExploreItemChanged));

        /// <summary>
        /// Passed to LongPressCommand; when it is an ExploreResult, its Title also decides in
        /// UpdateEnabled whether long press is allowed at all.
        /// </summary>
        public static readonly DependencyProperty LongPressCommandParameterProperty =
            DependencyProperty.Register(
                "LongPressCommandParameter",
                typeof(object),
                typeof(CategoryTile),
                null);

        public static readonly DependencyProperty LongPressCommandProperty =
            DependencyProperty.Register(
                "LongPressCommand",
                typeof(ICommand),
                typeof(CategoryTile),
                null);

        // wait 1 second before the command is triggered
        private readonly TimeSpan animationDuration = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Target scale for both axes at the end of the hold animation: 1.2 means the tile ends 20%
        /// wider and taller.
        /// </summary>
        private const double GrowFactor = 1.2;

        private Storyboard storyboard;

        private ScaleTransform scaleTransform;

        /// <summary>
        /// Set when the hold animation completes so the finger lift that follows does not also fire
        /// the button command; cleared at the start of each manipulation.
        /// </summary>
        private bool isLongPressExecuted;

        /// <summary>
        /// Starts true and only UpdateEnabled changes it, so without a long-press command or an
        /// ExploreResult parameter it keeps its last value.
        /// </summary>
        private bool isEnabled = true;

        private bool isTapped;

        /// <summary>
        /// Set by any movement during the gesture, because a dragged tile must not count as a tap.
        /// </summary>
        private bool cancelTap;

        public CategoryTile()
        {
            this.InitializeComponent();
            // Points the layout's bindings at the control itself rather than at an inherited data
            // context, so XAML inside the tile can bind to its own dependency properties.
            this.LayoutRoot.DataContext = this;
            this.BindLongPressEvents();
            // The storyboard must exist before any manipulation event arrives, since the handlers
            // call Stop and Begin on it unconditionally.
            this.CreateStoryboard();
        }

        public ExploreResult ExploreItem
        {
            get { return (ExploreResult)this.GetValue(ExploreItemProperty); }
            set { this.SetValue(ExploreItemProperty, value); }
        }

        public object ButtonCommandParameter
        {
            get { return (object)this.GetValue(ButtonCommandParameterProperty); }
            set { this.SetValue(ButtonCommandParameterProperty, value); }
        }

        public ICommand LongPressCommand
        {
            get { return (ICommand)this.GetValue(LongPressCommandProperty); }
            set { this.SetValue(LongPressCommandProperty, value); }
        }

        public object LongPressCommandParameter
        {
            get { return (object)this.GetValue(LongPressCommandParameterProperty); }
            set { this.SetValue(LongPressCommandParameterProperty, value); }
        }

        public ICommand ButtonCommand
        {
            get { return (ICommand)this.GetValue(ButtonCommandProperty); }
            set { this.SetValue(ButtonCommandProperty, value); }
        }

        private static void OnButtonCommandChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }

        private static void OnButtonCommandParameterChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }

        private static void OnExploreItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }

        private void BindLongPressEvents()
        {
            this.Tap += this.OnTapped;
            this.ManipulationStarted += this.OnManipulationStarted;
            this.ManipulationDelta += this.OnManipulationDelta;
            this.ManipulationCompleted += this.OnManipulationCompleted;
        }

        private void CreateStoryboard()
        {
            this.storyboard = new Storyboard();
            this.storyboard.Completed += this.OnAnimationCompleted;
            this.scaleTransform = new ScaleTransform();
            // Replacing the control's render transform makes the animation scale the whole tile;
            // an origin of 0.5,0.5 makes it grow from its centre rather than its top-left corner.
            this.RenderTransform = this.scaleTransform;
            this.RenderTransformOrigin = new Point(0.5, 0.5);

            // Each animation's duration is the long-press threshold: the command fires only when
            // both run their full second uninterrupted.
            var scaleXAnimation = new DoubleAnimation();
            Storyboard.SetTarget(scaleXAnimation, this.scaleTransform);
            Storyboard.SetTargetProperty(scaleXAnimation, new PropertyPath("ScaleX"));
            scaleXAnimation.Duration = this.animationDuration;
            scaleXAnimation.To = GrowFactor;
            var scaleYAnimation = new DoubleAnimation();
            Storyboard.SetTarget(scaleYAnimation, this.scaleTransform);
            Storyboard.SetTargetProperty(scaleYAnimation, new PropertyPath("ScaleY"));
            scaleYAnimation.Duration = this.animationDuration;
            scaleYAnimation.To = GrowFactor;
            this.storyboard.Children.Add(scaleXAnimation);
            this.storyboard.Children.Add(scaleYAnimation);
        }

        /// <summary>
        /// Completed fires only if no delta or lift stopped the storyboard first, so reaching here
        /// means the finger was held still for the full second.
        /// </summary>
        private void OnAnimationCompleted(object sender, EventArgs e)
        {
            if (this.isEnabled)
            {
                this.isLongPressExecuted = true;
                // The scale is reset before the command executes, so the tile is already back to
                // normal size when the command runs.
                this.ClearVisuals();

                if (this.LongPressCommand != null)
                {
                    this.LongPressCommand.Execute(this.LongPressCommandParameter);
                }
            }
        }

        private void UpdateEnabled()
        {
            if (this.LongPressCommand != null)
            {
                var target = this.LongPressCommandParameter as ExploreResult;
                if (target != null)
                {
                    // Long press is turned off when a pinned Start tile already points at this
                    // item. For example, Title "Food & Drink" escapes to "Food%20%26%20Drink"; one
                    // active tile whose NavigationUri contains that makes the count 1, so
                    // isEnabled becomes false.
                    isEnabled = 0 == ShellTile.ActiveTiles.Count(x => x.NavigationUri.ToString().Contains(Uri.EscapeDataString(target.Title)));
                }
            }
        }

        private void ClearVisuals()
        {
            // Stop removes the animated values; the explicit reset to 1 then guarantees normal
            // size whether or not the storyboard had been running.
            this.storyboard.Stop();
            this.scaleTransform.ScaleX = 1;
            this.scaleTransform.ScaleY = 1;
        }

        private void OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            this.isLongPressExecuted = false;
            // Recomputed on every touch, so pinning or unpinning a tile takes effect on the next
            // press.
            UpdateEnabled();
            if (this.isEnabled)
            {
                // Stop before Begin restarts the animation from the beginning instead of
                // continuing a partial run.
                this.storyboard.Stop();
                this.storyboard.Begin();
            }
        }

        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Any movement, however small, cancels both outcomes: stopping the storyboard prevents
            // the long press, and cancelTap blocks the button command.
            this.cancelTap = true;
            this.ClearVisuals();
            // Marking the delta handled keeps the routed event from bubbling on to parent
            // elements.
            e.Handled = true;
        }

        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (this.isEnabled)
            {
                this.ClearVisuals();
            }
            // The button command needs all of these: Tap fired during this gesture, no long press
            // ran, and no movement occurred. This relies on Tap having set isTapped before this
            // handler runs.
            if (!this.isLongPressExecuted && this.isTapped && !this.cancelTap && this.ButtonCommand != null)
            {
                this.ButtonCommand.Execute(this.ButtonCommandParameter);
            }

            // Reset here because OnManipulationStarted does not clear these two flags.
            this.isTapped = false;
            this.cancelTap = false;
        }

        private void OnTapped(object sender, GestureEventArgs e)
        {
            this.isTapped = true;
        }
    }
}
