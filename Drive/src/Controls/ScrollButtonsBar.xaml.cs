/*
 * Drives a pair of up/down buttons that page a connected ListBox or ScrollViewer between
 * precomputed stop offsets, animating each scroll. ConnectTo finds the ScrollViewer and its
 * ScrollBar, binds to VerticalOffset so every offset change re-evaluates which buttons are
 * enabled, aims the storyboards, and calls UpdateOffsets to build discreetTargetOffsets. Button
 * clicks pick the next stop from that list, and ScrollAnimateTo animates the private
 * AnimatedScrollOffset property, whose change callback pushes each frame into
 * ScrollToVerticalOffset while the scroll bar fades in, then fades out when the animation
 * completes. Orientation swaps the buttons' grid cells and visual states, retried on layout until
 * both states apply, and SaveStateTo/LoadStateFrom carry the offset across tombstoning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Controls;

namespace Drive.Controls
{
    [TemplatePart(Name = "ScrollDownButton", Type = typeof(Button))]
    [TemplatePart(Name = "ScrollUpButton", Type = typeof(Button))]
    public partial class ScrollButtonsBar : UserControl
    {
        /// <summary>
        /// Speed that ScrollAnimateTo uses to turn a distance into a duration: 600 pixels take 600
        /// / 1.2 = 500 ms.
        /// </summary>
        private const double ANIMATION_SPEED_PX_PER_MS = 1.2;
        /// <summary>
        /// Tolerance for comparing double offsets; an offset within this distance of an edge counts
        /// as being at that edge, so the matching button is disabled.
        /// </summary>
        private const double MINIMUM_SCROLLABLE_THRESHOLD = 0.001;

        /// <summary>
        /// Key under which SaveStateTo stores the vertical offset and from which LoadStateFrom
        /// reads and then removes it.
        /// </summary>
        public const string TOMBSTONE_VERTICALOFFSET_KEY = "ScrollButtonBar.VerticalOffset";

        /// <summary>
        /// Ascending cumulative offsets, one per element, each marking where that element ends;
        /// rebuilt by PrecalculateTargetOffsets and searched by the scroll target methods.
        /// </summary>
        private List<double> discreetTargetOffsets;
        private ListBox connectedListBox;
        private ScrollViewer scrollViewer;
        private ScrollBar scrollBar;
        private double scrollableHeight;
        private bool buttonStateApplied;
        private double tombstoneVerticalOffset;
        /// <summary>
        /// Animation target for ScrollAnimation; VerticalOffset is read-only and only moves through
        /// ScrollToVerticalOffset, so the storyboard animates this property and its change callback
        /// forwards each value.
        /// </summary>
        private static readonly DependencyProperty AnimatedScrollOffsetProperty = DependencyProperty.RegisterAttached("AnimatedScrollOffset", typeof(double), typeof(ScrollButtonsBar), new PropertyMetadata(0.0, OnAnimatedScrollOffsetPropertyChanged));

        private ScrollViewer ScrollViewer
        {
            get
            {
                // Resolved lazily: when connected through a ListBox whose ScrollViewer was not yet
                // in the visual tree, the first access looks it up and finishes the connection
                // through ConnectTo(ScrollViewer).
                if (scrollViewer == null && connectedListBox != null)
                {
                    scrollViewer = FwUtils.FindVisualChild<ScrollViewer>(connectedListBox);
                    ConnectTo(scrollViewer);
                }
                return scrollViewer;
            }
        }

        private double AnimatedScrollOffset
        {
            get { return (double)GetValue(AnimatedScrollOffsetProperty); }
            set { SetValue(AnimatedScrollOffsetProperty, value); }
        }

        /// <summary>
        /// Set true by ConnectTo(ScrollViewer); the Orientation setter recomputes offsets only
        /// after this is set.
        /// </summary>
        public bool IsConnected { get; set; }

        private PageOrientation orientation = PageOrientation.Portrait;
        public PageOrientation Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                orientation = value;
                SetOrientation(orientation);

                if (IsConnected)
                {
                    // orientation re-layouts items, we must update offets
                    UpdateOffsets();
                }
            }
        }

        public ScrollButtonsBar()
        {
            InitializeComponent();

            // NaN is the Auto size, letting the buttons fill the grid cells that SetOrientation
            // assigns.
            ScrollUpButton.Width = ScrollUpButton.Height = ScrollDownButton.Width = ScrollDownButton.Height = Double.NaN;

            IsConnected = false;
            // Layout passes keep calling SetOrientation until both visual state changes succeed,
            // because GoToState can return false, for example before the button templates are
            // applied.
            this.LayoutUpdated += OnLayoutUpdated;
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // buttonStateApplied is true only when both buttons accepted the state, so a failed
            // attempt is repeated on the next layout pass.
            if (!buttonStateApplied)
            {
                SetOrientation(orientation);
            }
        }

        /// <summary>
        /// Changes the layout of the bar depending on the orientation
        /// </summary>
        /// <param name="value"></param>
        private void SetOrientation(PageOrientation value)
        {
            // Every landscape variant gets the landscape layout; portrait and any other value fall
            // back to portrait.
            switch (value)
            {
                case PageOrientation.Landscape:
                case PageOrientation.LandscapeLeft:
                case PageOrientation.LandscapeRight:
                    SetLandscapeLayout();
                    break;
                default:
                    SetPortraitLayout();
                    break;
            }
        }

        private void SetLandscapeLayout()
        {
            // Landscape stacks the buttons: down moves to column 0, row 1, and both span two
            // columns and one row.
            Grid.SetColumn(ScrollDownButton, 0);
            Grid.SetRow(ScrollDownButton, 1);

            Grid.SetColumnSpan(ScrollUpButton, 2);
            Grid.SetColumnSpan(ScrollDownButton, 2);
            Grid.SetRowSpan(ScrollUpButton, 1);
            Grid.SetRowSpan(ScrollDownButton, 1);

            buttonStateApplied = VisualStateManager.GoToState(ScrollUpButton, "Landscape", false) &&
                                    VisualStateManager.GoToState(ScrollDownButton, "Landscape", false);
        }

        private void SetPortraitLayout()
        {
            // Portrait puts them side by side: down moves to column 1, row 0, and each spans one
            // column and two rows.
            Grid.SetColumn(ScrollDownButton, 1);
            Grid.SetRow(ScrollDownButton, 0);

            Grid.SetColumnSpan(ScrollUpButton, 1);
            Grid.SetColumnSpan(ScrollDownButton, 1);
            Grid.SetRowSpan(ScrollUpButton, 2);
            Grid.SetRowSpan(ScrollDownButton, 2);

            buttonStateApplied = VisualStateManager.GoToState(ScrollUpButton, "Portrait", false) &&
                                    VisualStateManager.GoToState(ScrollDownButton, "Portrait", false);
        }

        /// <summary>
        /// Connects the ScrollBar to the specified list box and calculates the animation targets
        /// </summary>
        /// <param name="listBox"></param>
        public void ConnectTo(ListBox listBox)
        {
            // Forces a layout pass so the ListBox template, and with it the ScrollViewer, is in
            // the visual tree before the search.
            listBox.UpdateLayout();
            ScrollViewer tempScrollViewer = FwUtils.FindVisualChild<ScrollViewer>(listBox);

            // Reconnects when a different ScrollViewer is found, or when none is found and none
            // was known, so the ListBox is still recorded for the lazy ScrollViewer property; the
            // same ScrollViewer only gets its offsets recomputed.
            if (!ReferenceEquals(tempScrollViewer, scrollViewer) || (tempScrollViewer == null && scrollViewer == null))
            {
                // save the actual listbox we are attached to, not just the scrollviewer
                connectedListBox = listBox;
                ConnectTo(tempScrollViewer);
            }
            else
            {
                UpdateOffsets();
            }
        }

        public void ConnectTo(ScrollViewer scrollViewer)
        {
            this.scrollViewer = scrollViewer;
            // The ScrollBar is optional; without one, the opacity animation is not retargeted.
            this.scrollBar = FwUtils.FindVisualChild<ScrollBar>(scrollViewer);

            // The binding's change callback calls OnVerticalOffsetChanged whenever the offset
            // moves, including during an animation.
            SubscribeToOffsetChange(scrollViewer);

            // Running storyboards are stopped before they are retargeted.
            ScrollStoryboard.Stop();
            ScrollBarStoryboard.Stop();
            // The scroll animation targets this control's AnimatedScrollOffset by name, not the
            // ScrollViewer.
            Storyboard.SetTarget(ScrollAnimation, this);
            Storyboard.SetTargetProperty(ScrollAnimation, new PropertyPath("AnimatedScrollOffset"));

            if (scrollBar != null)
            {
                Storyboard.SetTarget(ScrollBarOpacityAnimation, scrollBar);
            }

            UpdateOffsets();

            // Set only after the first offset calculation has run.
            IsConnected = true;
        }

        public void UpdateOffsets()
        {
            // Offsets are rebuilt at once, while button state is refreshed through Deferred with
            // zero delay, so it runs on a later dispatcher tick instead of inside this call.
            PrecalculateTargetOffsets();

            Deferred.Execute(UpdateScrollButtonsState, 0);
        }

        /// <summary>
        /// Smoothly scrolls, depending on the elements attached the the scroll bar and when desired to the item with the desired index
        /// </summary>
        /// <param name="index">The item index of the item that we want to scroll to</param>
        /// <param name="useAnimation">Determines if the animation will be animated or will be directly set.</param>
        public void ScrollToIndex(int index, bool useAnimation = true)
        {
            double targetOffset = GetScrollIndexTarget(index);
            ScrollAnimateTo(targetOffset, useAnimation);
        }


        public void ScrollTo(double targetOffset)
        {
            ScrollAnimateTo(targetOffset, true);
        }

        public void SaveStateTo(IDictionary<string, object> state)
        {
            // Nothing is saved until a ScrollViewer is available; reading the property may also
            // complete a pending ListBox connection.
            if (ScrollViewer != null)
            {
                state[TOMBSTONE_VERTICALOFFSET_KEY] = ScrollViewer.VerticalOffset;
            }
        }

        public void LoadStateFrom(IDictionary<string, object> state)
        {
            if (state.ContainsKey(TOMBSTONE_VERTICALOFFSET_KEY))
            {
                // The stored value must be a boxed double, as SaveStateTo writes it; otherwise the
                // cast throws.
                tombstoneVerticalOffset = (double)state[TOMBSTONE_VERTICALOFFSET_KEY];

                // Zero is the starting position, so only a positive offset is restored, on a later
                // dispatcher tick.
                if (tombstoneVerticalOffset > 0)
                {
                    Deferred.Execute(() => ScrollAnimateTo(tombstoneVerticalOffset, true));
                }

                // Removing the key makes the restore one-shot; a second call with the same
                // dictionary does nothing.
                state.Remove(TOMBSTONE_VERTICALOFFSET_KEY);
            }
        }

        private void OnVerticalOffsetChanged()
        {
            UpdateScrollButtonsState();
        }

        /// <summary>
        /// Runs on each animation frame and on a zero-length animation, moving the ScrollViewer to
        /// the new value.
        /// </summary>
        private static void OnAnimatedScrollOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScrollButtonsBar).ScrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }

        private void OnScrollAnimationCompleted(object sender, EventArgs e)
        {
            // Fades the scroll bar out once a scroll finishes; ShowScrollBar faded it in when the
            // scroll started.
            HideScrollBar();
        }

        private void OnScrollDownButtonClicked(object sender, EventArgs e)
        {
            double offset = GetScrollDownTarget();
            ScrollAnimateTo(offset, true);
        }

        private void OnScrollUpButtonClicked(object sender, EventArgs e)
        {
            double offset = GetScrollUpTarget();
            ScrollAnimateTo(offset, true);
        }

        private void UpdateScrollButtonsState()
        {
            if (ScrollViewer != null)
            {
                // Up is enabled when away from the top, down when more than the tolerance remains
                // below; ScrollableHeight 10 at offset 9.9995 leaves 0.0005, so down is disabled.
                ScrollUpButton.IsEnabled = ScrollViewer.VerticalOffset > MINIMUM_SCROLLABLE_THRESHOLD;
                ScrollDownButton.IsEnabled = ScrollViewer.ScrollableHeight - ScrollViewer.VerticalOffset > MINIMUM_SCROLLABLE_THRESHOLD;

                // The whole bar collapses when neither direction can scroll, for example when the
                // content fits in the viewport.
                Visibility = ScrollUpButton.IsEnabled || ScrollDownButton.IsEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void ScrollAnimateTo(double targetOffset, bool useAnimation = true)
        {
            // Does nothing when there is no ScrollViewer or the target equals the current offset,
            // so neither an animation nor a scroll bar fade starts.
            if (ScrollViewer != null && targetOffset != ScrollViewer.VerticalOffset)
            {
                double pixelDistance = Math.Abs(ScrollViewer.VerticalOffset - targetOffset);

                // find the listboxitem that is on the actual page, now on the currently loading page
                double itemHeight = 1.0;
                // With a ListBox, offsets count items rather than pixels, so the distance is
                // scaled by the height of one realized item; without one, offsets are pixels and
                // itemHeight stays 1.
                if (connectedListBox != null)
                {
                    ListBoxItem referenceItem = FwUtils.FindVisualChild<ListBoxItem>(connectedListBox);

                    if (referenceItem != null)
                    {
                        itemHeight = referenceItem.ActualHeight;
                    }
                }

                // round to whole miliseconds, the int math should floor the result
                int totalAnimationTime = useAnimation ? (int)(pixelDistance * itemHeight / ANIMATION_SPEED_PX_PER_MS) : 0;
                // Moving 3 items of height 80 takes (int)(3 * 80 / 1.2) = 200 ms; without
                // animation the duration is 0, so the offset jumps straight to the target.
                TimeSpan time = TimeSpan.FromMilliseconds(totalAnimationTime);
                var animationDuration = new Duration(time);

                // Stopping first lets a new click interrupt a running scroll, and From is read
                // from the current offset so the motion continues from where it is.
                ScrollStoryboard.Stop();
                ScrollAnimation.From = ScrollViewer.VerticalOffset;
                ScrollAnimation.To = targetOffset;
                ScrollAnimation.Duration = animationDuration;
                ScrollStoryboard.Begin();

                ShowScrollBar();
            }
        }

        private void ShowScrollBar()
        {
            // While the fade storyboard runs, a fade-out (From >= To) is stopped and replaced by a
            // fade-in from 0, but a fade-in already running is left alone so it does not restart.
            if (ScrollBarStoryboard.GetCurrentState() != System.Windows.Media.Animation.ClockState.Stopped)
            {
                if (ScrollBarOpacityAnimation.From >= ScrollBarOpacityAnimation.To && ScrollBarOpacityAnimation.From.HasValue && ScrollBarOpacityAnimation.To.HasValue)
                {
                    ScrollBarStoryboard.Stop();
                }
                else
                {
                    // the scroll bar is appearing, let it finish
                    return;
                }
            }

            ScrollBarOpacityAnimation.From = 0;
            ScrollBarOpacityAnimation.To = 1;

            ScrollBarStoryboard.Begin();
        }

        private void HideScrollBar()
        {
            if (ScrollBarStoryboard.GetCurrentState() != System.Windows.Media.Animation.ClockState.Stopped)
            {
                // Mirror of ShowScrollBar: a running fade-in is cut off and replaced by a fade-out
                // from full opacity, while a fade-out in progress continues.
                if (ScrollBarOpacityAnimation.From <= ScrollBarOpacityAnimation.To && ScrollBarOpacityAnimation.From.HasValue && ScrollBarOpacityAnimation.To.HasValue)
                {
                    ScrollBarStoryboard.Stop();
                }
                else
                {
                    // the scroll bar is disappearing, let it finish
                    return;
                }
            }

            ScrollBarOpacityAnimation.From = 1;
            ScrollBarOpacityAnimation.To = 0;

            ScrollBarStoryboard.Begin();
        }

        /// <summary>
        /// Calculates the possible target offsets by adding the render heights of elements contained into the bar
        /// and by adding the "predictive" offsets for the listbox items
        /// </summary>
        private void PrecalculateTargetOffsets()
        {
            // the content may change so we need to invalidate the storad offsets
            double pixelsCalculated = 0;
            discreetTargetOffsets = new List<double>();

            if (connectedListBox == null)
            {
                // sum the rendered heights, including margins, of the StackPanel children inside the scroll viewer
                ContentPresenter scrollContent = ScrollViewer.Content as ContentPresenter;
                // Without a ListBox the ScrollViewer content must be a ContentPresenter wrapping a
                // StackPanel; children 100 and 50 high with margins of 10 top and bottom give
                // entries 120 and 190.
                StackPanel content = scrollContent.Content as StackPanel;
                for (int index = 0; index < content.Children.Count; index++)
                {
                    FrameworkElement child = (FrameworkElement)content.Children[index];
                    pixelsCalculated += child.RenderSize.Height + child.Margin.Top + child.Margin.Bottom;
                    discreetTargetOffsets.Add(pixelsCalculated);
                }
            }
            else
            {
                // ListBox mode adds one unit per item, giving 1, 2, 3 and so on, each the offset
                // just past that item.
                for (int index = 0; index < connectedListBox.Items.Count; index++)
                {
                    pixelsCalculated += 1;
                    discreetTargetOffsets.Add(pixelsCalculated);
                }
            }

            // Total of all entries, 0 when there are none.
            scrollableHeight = pixelsCalculated;
        }

        private double GetScrollDownTarget()
        {
            // Picks the entry before the first one past the viewport's bottom edge, so the last
            // stop still inside becomes the new top; with offsets 1 to 10, offset 2 and viewport
            // 4, the bottom is 6, entry 7 is first past it, and the result is 6.
            double currentOffset = ScrollViewer.VerticalOffset;
            double bottomViewport = currentOffset + ScrollViewer.ViewportHeight;
            double result = -1;

            for (int index = 0; index < discreetTargetOffsets.Count; index++)
            {
                if (discreetTargetOffsets[index] > bottomViewport && index > 0)
                {
                    result = discreetTargetOffsets[index - 1];
                    break;
                }
            }

            if (result == -1)
            {
                result = discreetTargetOffsets[discreetTargetOffsets.Count - 1];
            }
            else if (result == currentOffset)
            {
                // Reached when the next stop already lies past the viewport bottom; the target
                // moves one entry further, capped at the last, so the click still makes progress
                // (offset 2 with viewport 0.5 moves to 3).
                int currentIndex = discreetTargetOffsets.FindIndex(i => i == currentOffset) + 1;
                int nextIndex = Math.Min(currentIndex, discreetTargetOffsets.Count - 1);
                result = discreetTargetOffsets[nextIndex];
            }

            return result;
        }

        private double GetScrollUpTarget()
        {
            // Finds the highest entry more than one viewport above the current offset and takes
            // the entry after it; with offsets 1 to 10, offset 8 and viewport 4, the limit is 4,
            // entry 3 is the first below it, and the result is 4.
            double currentOffset = ScrollViewer.VerticalOffset;
            double bottomViewport = currentOffset - ScrollViewer.ViewportHeight;
            double result = -1;

            for (int index = discreetTargetOffsets.Count - 1; index >= 0; index--)
            {
                if (discreetTargetOffsets[index] < bottomViewport && index < discreetTargetOffsets.Count - 1)
                {
                    result = discreetTargetOffsets[index + 1];
                    break;
                }
            }

            // if we didn't find a suitable target but we are under the first item but not at the top, scroll near top
            if (result == -1 && bottomViewport > 0 && discreetTargetOffsets.Count > 0 && discreetTargetOffsets[0] < currentOffset)
            {
                result = discreetTargetOffsets[0];
            }

            // if we are on the top bounds and did not even find a suitable target, return 0
            if (result == -1)
            {
                result = 0;
            }

            return result;
        }

        private double GetScrollIndexTarget(int index)
        {
            double result = 0;

            // note that the vertical offset points to the next item offset
            if (index > 0)
            {
                // Entry index - 1 is the offset where item index begins, so index 0 maps to 0 and,
                // in ListBox mode, index 3 maps to 3.
                result = discreetTargetOffsets[index - 1];
            }

            return result;
        }

        #region Attached Properties

        public double ListenAttachedOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Serves as the binding target that reports VerticalOffset changes; its stored value is
        /// not read anywhere here.
        /// </summary>
        public static readonly DependencyProperty ListenAttachedVisibilityProperty = DependencyProperty.Register("ListenAttachedOffset", typeof(object), typeof(UserControl), new PropertyMetadata(OnAttachedProperyVerticalOffsetChanged));

        private void SubscribeToOffsetChange(ScrollViewer scrollViewer)
        {
            // Each connection binds this same property again, so the new ScrollViewer's binding
            // replaces the previous one.
            var binding = new Binding("VerticalOffset")
            {
                Source = scrollViewer,
            };

            SetBinding(ScrollButtonsBar.ListenAttachedVisibilityProperty, binding);
        }

        /// <summary>
        /// The callback is static and receives only the changed object, so it casts back to the bar
        /// to reach its instance method.
        /// </summary>
        private static void OnAttachedProperyVerticalOffsetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as ScrollButtonsBar).OnVerticalOffsetChanged();
        }

        #endregion
    }
}
