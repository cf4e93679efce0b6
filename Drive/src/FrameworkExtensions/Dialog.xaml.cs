using Drive.Controls.Toolkit;
using Microsoft.Phone.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Drive.FrameworkExtensions
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class Dialog : ContentControl, IDialog
    {
        /// <summary>
        /// The font reduction loop stops once the message font drops below this size, so the last
        /// step can land just under it (15.75).
        /// </summary>
        private const double FONT_SIZE_MIN = 16;
        /// <summary>
        /// Step subtracted from the message font size on each pass of the fit loop; 0.25 points per
        /// remeasure.
        /// </summary>
        private const double REDUCED_FONT_SIZE = 0.25;

        private readonly DispatcherTimer timer = new DispatcherTimer();
        private readonly PhoneApplicationFrame frame;
        private IDialogPage parentPage;
        /// <summary>
        /// Message font size captured at each Show so a later layout pass can undo shrinking from
        /// an earlier pass.
        /// </summary>
        private double originalFontSize;
        private bool isClosing;

        /// <summary>
        /// A callback called with the cause of the dialog dismissal. Only called if the dialog was closed with <code>Close</code> method.
        /// </summary>
        public Action<CloseReason> CloseCallback { private get; set; }

        /// <summary>
        /// Whether the dialog box should take up the full height of the dialog container.
        /// </summary>
        public bool FullScreen { private get; set; }

        /// <summary>
        /// Whether the close callback should be executed after the dialog close animation is completed or right away.
        /// </summary>
        public bool CloseCallbackAfterAnimation { private get; set; }

        /// <summary>
        /// Whether the dialog should consume back button click events.
        /// </summary>
        public bool CanConsumeBackButtonEvent { private get; set; }

        #region public properties
        /// <summary>
        /// The layout the buttons are to be displayed in.
        /// </summary>
        public ButtonLayout ButtonsLayout
        {
            // Setter only; Vertical (the default case) stacks the second button under a first
            // button that spans both columns.
            set
            {
                switch (value)
                {
                    case ButtonLayout.Horizontal:

                        Grid.SetColumnSpan(FirstButton, 1);
                        Grid.SetRow(SecondButton, 0);
                        Grid.SetColumn(SecondButton, 1);
                        Grid.SetColumnSpan(SecondButton, 1);
                        break;
                    default:

                        Grid.SetColumnSpan(FirstButton, 2);
                        Grid.SetRow(SecondButton, 1);
                        Grid.SetColumn(SecondButton, 0);
                        Grid.SetColumnSpan(SecondButton, 2);
                        break;
                }
            }
        }

        /// <summary>
        /// The message to display.
        /// </summary>
        public string Message
        {
            set
            {
                // Empty or null text collapses the block so it adds no height to the fit
                // calculation.
                MessageText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                MessageText.Text = value;
            }
        }

        /// <summary>
        /// The description to display. Displayed after the message text.
        /// </summary>
        public string Description
        {
            set
            {
                DescriptionText.Text = value;
                DescriptionText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The text on the first button.
        /// </summary>
        public string FirstButtonText
        {
            set
            {
                FirstButton.Content = value;
                FirstButton.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                // Restyles the first button whenever either button's text changes, since its style
                // depends on both.
                UpdateButtonStyles();
            }
        }

        /// <summary>
        /// The text on the second button.
        /// </summary>
        public string SecondButtonText
        {
            set
            {
                SecondButton.Content = value;
                SecondButton.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
                UpdateButtonStyles();
            }
        }
        #endregion

        public Dialog()
        {
            this.InitializeComponent();
            // Buttons and description start collapsed, so a dialog with no button text shows no
            // buttons.
            this.FirstButton.Visibility = this.SecondButton.Visibility = this.DescriptionText.Visibility = Visibility.Collapsed;
            // Null when the root visual is not a PhoneApplicationFrame; Show and Close dereference
            // it.
            this.frame = System.Windows.Application.Current.RootVisual as PhoneApplicationFrame;
            // By default a back press both closes the dialog and stops page navigation.
            this.CanConsumeBackButtonEvent = true;
        }

        /// <summary>
        /// Shows the dialog; with DialogMode.Off the page behind it is not darkened.
        /// </summary>
        public void Show(IDialogPage invokingPage, DialogMode showGlassBackground)
        {
            if (showGlassBackground == DialogMode.Off)
            {
                LayoutRoot.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Transparent);
            }
            Show(invokingPage);
        }

        /// <summary>
        /// Displays the dialog on the currently open page.
        /// </summary>
        public void Show(IDialogPage invokingPage, int selfCloseTimeMs = 0)
        {
            // Show assumes invokingPage is also a FrameworkElement; its size drives the dialog
            // size.
            this.parentPage = invokingPage;
            this.isClosing = false;
            this.frame.OrientationChanged += this.OnOrientationChanged;
            this.frame.BackKeyPress += this.OnBackKeyPressed;

            var invokingElement = (invokingPage as FrameworkElement);
            invokingElement.SizeChanged += this.DialogContainer_SizeChanged;

            // if there is no second button, let the first button span the full width.
            if (this.SecondButton.Visibility == Visibility.Collapsed)
            {
                // The layout is not reset to horizontal later, so a dialog reused with two buttons
                // keeps the vertical layout unless ButtonsLayout is set again.
                this.ButtonsLayout = ButtonLayout.Vertical;
            }

            // gather the visibilitites of all contained items to properly adjust the layout if font size changes are to be made
            MessageText.Visibility = string.IsNullOrEmpty(MessageText.Text) ? Visibility.Collapsed : Visibility.Visible;
            DescriptionText.Visibility = string.IsNullOrEmpty(DescriptionText.Text) ? Visibility.Collapsed : Visibility.Visible;

            // save the original font size to revert any changes if the new text will fit
            this.originalFontSize = MessageText.FontSize;

            // update the layout and adjust the dialog size once the layout has been updated
            this.ContentsGrid.UpdateLayout();
            // One-shot handler: it unsubscribes itself after the first layout pass, when the page
            // size is known.
            this.ContentsGrid.LayoutUpdated += this.OnContentsGridLayoutUpdated;

            // add the dialog to the dialog container on the invoking page and perform the animation
            invokingPage.DialogContainer.Children.Add(this);
            TransitionElement transition = new SwivelTransition { Mode = SwivelTransitionMode.ForwardIn };

            var showTransition = transition.GetTransition(this.ContentsGrid);
            // Stopping the transition on completion ends the storyboard's hold on the swivel
            // properties.
            showTransition.Completed += (s, e) => showTransition.Stop();
            showTransition.Begin();

            // Zero or negative means no self-close; the timer fires once because Close stops it.
            if (selfCloseTimeMs > 0)
            {
                timer.Tick += OnSelfClose;
                timer.Interval = TimeSpan.FromMilliseconds(selfCloseTimeMs);
                timer.Start();
            }
        }

        /// <summary>
        /// Checks to see if the dialog is showing.
        /// </summary>
        public bool IsOpen()
        {
            return this.Parent != null;
        }

        /// <summary>
        /// Manually closes the dialog.
        /// </summary>
        public void Close(CloseReason closeReason = CloseReason.Programmatic)
        {
            // A second tap while the hide animation runs must not close the dialog again.
            if (this.isClosing)
            {
                return;
            }
            this.isClosing = true;

            // Every subscription made in Show is undone here so a reused dialog doesn't receive
            // events twice.
            timer.Stop();
            timer.Tick -= OnSelfClose;
            this.frame.OrientationChanged -= this.OnOrientationChanged;
            this.frame.BackKeyPress -= this.OnBackKeyPressed;

            var invokingElement = (this.parentPage as FrameworkElement);
            invokingElement.SizeChanged -= this.DialogContainer_SizeChanged;
            this.ContentsGrid.LayoutUpdated -= this.OnContentsGridLayoutUpdated;

            TransitionElement transition = new SwivelTransition { Mode = SwivelTransitionMode.ForwardOut };
            ITransition hideTransition = transition.GetTransition(this.ContentsGrid);
            hideTransition.Completed += (s, e) =>
            {
                hideTransition.Stop();
                // The dialog stays in the container until the hide animation ends, so IsOpen stays
                // true until then.
                this.parentPage.DialogContainer.Children.Remove(this);
                // Appended text and elements are cleared on close, so they must be appended again
                // for each Show.
                this.ExtraElementContainer.Children.Clear();
                if (CloseCallbackAfterAnimation && CloseCallback != null)
                {
                    CloseCallback(closeReason);
                }
            };
            hideTransition.Begin();

            // With CloseCallbackAfterAnimation false, the callback runs before the dialog leaves
            // the tree.
            if (!CloseCallbackAfterAnimation && CloseCallback != null)
            {
                CloseCallback(closeReason);
            }
        }

        /// <summary>
        /// Appends additional text that will display below the description text.
        /// Each appended text will start on a new line.
        /// </summary>
        public void AppendText(string text)
        {
            ExtraElementContainer.Children.Add(GetTextBlock(text));
            ExtraElementContainer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Appends a UI element beneath the description text.
        /// Each appended element will start on a new line.
        /// </summary>
        public void AppendUIElement(UIElement element)
        {
            ExtraElementContainer.Children.Add(element);
            ExtraElementContainer.Visibility = Visibility.Visible;
        }

        private void DialogContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Runs on every size change of the invoking page while the dialog is shown.
            AdjustSizes(e.NewSize);
            AdjustFullScreen();
        }

        /// <summary>
        /// Adjust the size and column/row span of the dialog.
        /// </summary>
        private void AdjustSizes(Size size)
        {
            var container = parentPage.DialogContainer;

            if (container.RowDefinitions.Count > 0)
            {
                // Span every row and column so the dialog covers the whole container.
                Grid.SetRowSpan(this, container.RowDefinitions.Count);
            }

            if (container.ColumnDefinitions.Count > 0)
            {
                Grid.SetColumnSpan(this, container.ColumnDefinitions.Count);
            }

            base.Width = size.Width;
            base.Height = size.Height;
        }

        /// <summary>
        /// Adjusts the dialog layout to be fullscreen if the content cannot fit.
        /// </summary>
        private void AdjustFullScreen()
        {
            // if text font size was modified in the previous dialog open, reset it back to its original value
            if (originalFontSize != MessageText.FontSize)
            {
                MessageText.FontSize = originalFontSize;
            }

            // Content may take three quarters of the height in landscape and half in portrait;
            // e.g. height 480 in landscape gives 360.
            double contentSpaceAvailable = FwUtils.IsLandscape(frame.Orientation) ? (base.Height * 3) / 4 : base.Height / 2;
            // NaN clears any height from an earlier pass so Measure reports the natural content
            // height.
            this.ContentsGrid.Height = double.NaN;
            this.ContentsGrid.Measure(new Size(base.Width, double.PositiveInfinity));
            var contentHeight = this.ContentsGrid.DesiredSize.Height;

            // Content that overflows the normal area takes the full height instead.
            if (this.FullScreen || contentHeight > contentSpaceAvailable)
            {
                this.ContentsGrid.Height = base.Height;
            }
            else
            {
                this.ContentsGrid.Height = contentSpaceAvailable;
            }

            // Text is shrunk only when even the full height is too small, or FullScreen is set.
            if (FullScreen || contentHeight > base.Height)
            {
                AdjustFontSize();
            }
        }

        /// <summary>
        /// Reduces the font size of the dialog to fit the content in the available dialog space.
        /// </summary>
        private void AdjustFontSize()
        {
            double calculatedContentHeight = CalculatedContentHeight();
            // Only the message text shrinks; description, extra elements and buttons keep their
            // size.
            while (calculatedContentHeight > base.Height && MessageText.FontSize >= FONT_SIZE_MIN)
            {
                MessageText.FontSize -= REDUCED_FONT_SIZE;
                MessageText.Measure(new Size(base.Width, double.PositiveInfinity));
                calculatedContentHeight = CalculatedContentHeight();
            }
        }

        /// <summary>
        /// Sums desired heights of visible parts only; MessageText is counted even when collapsed,
        /// with a desired height of zero.
        /// </summary>
        private double CalculatedContentHeight()
        {
            double buttonHeight = (this.FirstButton.Visibility == Visibility.Visible || this.SecondButton.Visibility == Visibility.Visible) ? ButtonsGrid.DesiredSize.Height : 0;
            double extraElementsHeight = (ExtraElementContainer.Visibility == Visibility.Visible) ? ExtraElementContainer.DesiredSize.Height : 0;
            double descriptionHeight = (DescriptionText.Visibility == Visibility.Visible) ? DescriptionText.DesiredSize.Height : 0;
            return MessageText.DesiredSize.Height + buttonHeight + extraElementsHeight + descriptionHeight;
        }

        /// <summary>
        /// Updates which button has the accent style depending on how many buttons are visible.
        /// </summary>
        private void UpdateButtonStyles()
        {
            var firstButtonVisible = FirstButton.Visibility == Visibility.Visible;
            // True only when both buttons are visible.
            var secondButtonVisible = firstButtonVisible && SecondButton.Visibility == Visibility.Visible;
            var styleKey = secondButtonVisible ? "DriveAccentButtonStyle" : "DriveButtonStyle";

            if (firstButtonVisible)
            {
                // With two buttons the first gets the accent style; alone it gets the plain style.
                FirstButton.Style = AppResources.Get<Style>(styleKey);
            }
        }

        private TextBlock GetTextBlock(string text)
        {
            // Appended text copies the description's look so it reads as part of the description.
            return new TextBlock()
            {
                FontSize = this.DescriptionText.FontSize,
                FontFamily = this.DescriptionText.FontFamily,
                TextWrapping = this.DescriptionText.TextWrapping,
                Foreground = this.DescriptionText.Foreground,
                Text = text
            };
        }

        private void OnSelfClose(object sender, EventArgs e)
        {
            this.Close(CloseReason.Timeout);
        }

        private void OnFirstButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close(CloseReason.FirstButton);
        }

        private void OnSecondButtonClicked(object sender, RoutedEventArgs e)
        {
            this.Close(CloseReason.SecondButton);
        }

        private void OnBackKeyPressed(object sender, CancelEventArgs e)
        {
            // A back press another handler has already cancelled is left alone and doesn't close
            // the dialog.
            if (!e.Cancel)
            {
                // Setting Cancel stops the frame from navigating back, so the back press only
                // closes the dialog.
                e.Cancel = CanConsumeBackButtonEvent;
                this.Close(CloseReason.BackKey);
            }
        }

        private void OnContentsGridLayoutUpdated(object sender, EventArgs e)
        {
            // Unsubscribed first because the sizing below changes layout and would raise
            // LayoutUpdated again.
            this.ContentsGrid.LayoutUpdated -= this.OnContentsGridLayoutUpdated;
            AdjustSizes(ActualSize);
            AdjustFullScreen();
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            AdjustSizes(ActualSize);
            AdjustFullScreen();
        }

        /// <summary>
        /// Queries the parent page container for its current width/height.
        /// </summary>
        private Size ActualSize
        {
            get
            {
                var parentElement = (this.parentPage as FrameworkElement);
                return new Size(parentElement.ActualWidth, parentElement.ActualHeight);
            }
        }
    }
}
