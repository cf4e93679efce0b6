using CydeNo.OneWorld;
using CydeNo.UIComponents.Helper;
using CydeNo.UIProcess;
using CydeNo.UIProcess.Converters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace CydeNo.UIComponents.ExpCompHeaders
{
    /// <summary>
    /// Header for an expandable panel. The template shows DisplayText and DisplaySubText, not Text
    /// and SubText, so truncation can change what is shown while the caller's values stay whole.
    /// </summary>
    public class ExpCompHeaderControl : Control
    {
        #region DepedencyProperties

        /// <summary>
        /// The OnTextChanged method.
        /// </summary>
        /// <param name="sender">sender argument of type DependencyObject</param>
        /// <param name="args">args argument of type DependencyPropertyChangedEventArgs</param>
        protected static void OnTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl headerControl = (ExpCompHeaderControl) sender;

            // A null Text leaves DisplayText as it was; only non-null values are copied across.
            if (headerControl != null && args.NewValue != null)
            {
                headerControl.DisplayText = args.NewValue.ToString();
            }
        }

        /// <summary>
        /// The OnSubTextChanged method.
        /// </summary>
        /// <param name="sender">sender argument of type DependencyObject</param>
        /// <param name="args">args argument of type DependencyPropertyChangedEventArgs</param>
        protected static void OnSubTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl headerControl = (ExpCompHeaderControl) sender;

            if (headerControl != null)
            {
                // A null SubText becomes an empty string, so DisplaySubText is never set to null
                // from here.
                string newDisplaySubText = args.NewValue == null ? string.Empty : args.NewValue.ToString();

                // only assign the value here, the control will adapt in the trigger: OnDisplaySubTextChanged()
                headerControl.DisplaySubText = newDisplaySubText;
            }
        }

        /// <summary>
        /// The OnShowRightSideControlChanged method.
        /// </summary>
        /// <param name="sender">sender argument of type DependencyObject</param>
        /// <param name="args">args argument of type DependencyPropertyChangedEventArgs</param>
        protected static void OnShowRightSideControlChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl headerControl = (ExpCompHeaderControl) sender;

            if (headerControl != null)
            {
                headerControl.HandleRightSideControl();
            }
        }

        /// <summary>
        /// The OnTruncateTextsChanged method.
        /// </summary>
        /// <param name="sender">sender argument of type DependencyObject</param>
        /// <param name="args">args argument of type DependencyPropertyChangedEventArgs</param>
        protected static void OnTruncateTextsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl headerControl = (ExpCompHeaderControl) sender;

            if (headerControl != null)
            {
                // One TruncationBehavior per control is created lazily and reused when
                // TruncateTexts is toggled. Detaching copies Text and SubText back into the
                // display properties, so the full texts reappear.
                if ((bool) args.NewValue == true)
                {
                    if (headerControl.trunkBehavior == null)
                    {
                        headerControl.trunkBehavior = new TruncationBehavior();
                    }

                    headerControl.trunkBehavior.Attach(headerControl);
                }
                else if (headerControl.trunkBehavior != null)
                {
                    headerControl.trunkBehavior.Detach();
                }
            }
        }

        protected static void OnHeaderStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl control = obj as ExpCompHeaderControl;
            if (control != null)
            {
                // Only the change from Notification back to Ready runs with visual transitions.
                // Every other state change jumps straight to the new visual state.
                var fromStateLeave = ((HeaderState)args.NewValue == HeaderState.Ready
                    && ((HeaderState)args.OldValue) == ExpCompHeaderControl.HeaderState.Notification);
                control.UpdateStates(fromStateLeave);
            }
        }

        protected static void OnIsOpenChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl control = sender as ExpCompHeaderControl;
            if (control != null)
            {
                control.HandleOpenChanged((bool) args.NewValue);
            }
        }

        protected static void OnImmediateDataContextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ExpCompHeaderControl control = sender as ExpCompHeaderControl;
            // Binding IsOpen to the view model's IsOpen makes HandleOpenChanged follow the panel
            // opening and closing. A data context that is not an ExpandableComponent adds no
            // binding.
            if (control != null && control.ImmediateDataContext is ExpandableComponent)
            {
                var viewModel = control.ImmediateDataContext as ExpandableComponent;
                Binding b = new Binding("IsOpen") { Source = viewModel };
                control.SetBinding(IsOpenProperty, b);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpCompHeaderControl" /> class.
        /// </summary>
        public ExpCompHeaderControl()
        {
            this.DefaultStyleKey = typeof(ExpCompHeaderControl);

            // always start with Ready(Text) state
            State = HeaderState.Ready;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Direct header control to particular state.
        /// </summary>
        public HeaderState State
        {
            get { return (HeaderState)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// The Text user control.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The SubText user control.
        /// </summary>
        public string SubText
        {
            get { return (string)GetValue(SubTextProperty); }
            set { SetValue(SubTextProperty, value); }
        }

        public object ImmediateDataContext
        {
            get { return GetValue(ImmediateDataContextProperty); }
            set { SetValue(ImmediateDataContextProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// The Text which gets displayed in the control.
        /// </summary>
        public string DisplayText
        {
            get { return (string)GetValue(DisplayTextProperty); }
            set { SetValue(DisplayTextProperty, value); }
        }

        /// <summary>
        /// The SubText which gets displayed in the control.
        /// </summary>
        public string DisplaySubText
        {
            get { return (string)GetValue(DisplaySubTextProperty); }
            set { SetValue(DisplaySubTextProperty, value); }
        }

        /// <summary>
        /// Whether or not the texts get truncated to the available space.
        /// </summary>
        public bool TruncateTexts
        {
            get { return (bool)GetValue(TruncateTextsProperty); }
            set { SetValue(TruncateTextsProperty, value); }
        }

        /// <summary>
        /// The string that will be displayed when the header control is having the state - Loading.
        /// </summary>
        public string LoadingString
        {
            get { return (string)GetValue(LoadingStringProperty); }
            set { SetValue(LoadingStringProperty, value); }
        }

        /// <summary>
        /// Gets or sets the notification text.
        /// </summary>
        /// <value>The notification text.</value>
        public string NotificationText
        {
            get { return (string)GetValue(NotificationTextProperty); }
            set { SetValue(NotificationTextProperty, value); }
        }

        /// <summary>
        /// The TextLine1.
        /// </summary>
        public TextBlock TextLine1
        {
            get { return textLine1; }
        }

        /// <summary>
        /// The TextLine2.
        /// </summary>
        public TextBlock TextLine2
        {
            get { return textLine2; }
        }

        /// <summary>
        /// The TextPanel.
        /// </summary>
        public StackPanel TextPanel
        {
            get { return textStackPanel; }
        }

        /// <summary>
        /// The right side UserControl that gets displayed.
        /// </summary>
        public FrameworkElement RightSideControl
        {
            get { return (FrameworkElement)GetValue(RightSideControlProperty); }
            set { SetValue(RightSideControlProperty, value); }
        }

        /// <summary>
        /// Whether or not to show the right side control.
        /// </summary>
        public bool ShowRightSideControl
        {
            get { return (bool)GetValue(ShowRightSideControlProperty); }
            set { SetValue(ShowRightSideControlProperty, value); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Builds the visual tree for the HeaderControl when a new template is applied. 
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            textLine1 = GetTemplateChild("TextLine1") as TextBlock;
            textLine2 = GetTemplateChild("TextLine2") as TextBlock;
            textStackPanel = GetTemplateChild("TextStackPanel") as StackPanel;
            rightSideControl = GetTemplateChild("RightSideContentPresenter") as FrameworkElement;

            // ShowRightSideControl and State may have been set before the template existed, so
            // both are applied again once the parts are found. UpdateStates(false) shows the
            // current state without a transition.
            HandleRightSideControl();
            UpdateStates(false);

            // Set visibility of subtitle text, so we show brushes if these exist and hide element otherwise
            textLine2.SetBinding(VisibilityProperty, new Binding("DisplaySubText") { Source = this, Converter = new SetVisibilityConverter() });
        }

        /// <summary>
        /// Switches to Notification and starts or restarts a ShowDuration timer. On each tick the
        /// message slides up and out, and State gets back its earlier binding or value. With
        /// withStartAnimation the text starts at top margin -32 and moves down by 36, ending at 4
        /// (-32 + 36). Without it, the text is placed at margin 4 at once.
        /// </summary>
        public void SlideInNotification(bool withStartAnimation)
        {
            if (notificationTextBlock == null)
            {
                // the rendered template is not yet applied
                notificationTextBlock = GetTemplateChild("NotificationTextBlock") as TextBlock;
            }

            if (notificationTransform == null)
            {
                notificationTransform = GetTemplateChild("StatusSlideTransform") as TranslateTransform;
            }

            // Old state and binding are read before the assignment below, because a local SetValue
            // on StateProperty replaces a one-way binding on it.
            if (State != HeaderState.Notification || timer == null || !timer.IsEnabled)
            {
                stateBeforeNotification = State == HeaderState.Notification ? HeaderState.Ready : State;
                stateBindingBeforeNotification = GetBindingExpression(StateProperty);
            }

            State = HeaderState.Notification;

            // The timer and its Tick handler are created only on the first call. Each tick
            // restores the state and binding saved before the current notification.
            if (timer == null)
            {
                timer = new DispatcherTimer();
                // ShowDuration is in seconds, so the message stays for 5 seconds.
                timer.Interval = TimeSpan.FromSeconds(ShowDuration);

                timer.Tick += delegate(object sender, EventArgs e)
                {
                    if (timer.IsEnabled)
                    {
                        timer.Stop();
                    }

                    if (notificationTextBlock == null)
                    {
                        // the rendered template is not yet applied
                        notificationTextBlock = GetTemplateChild("NotificationTextBlock") as TextBlock;
                    }

                    if (notificationTransform == null)
                    {
                        notificationTransform = GetTemplateChild("StatusSlideTransform") as TranslateTransform;
                    }

                    if (notificationTextBlock != null && notificationTransform != null)
                    {
                       // Moves the text to Y = -36, up out of view over 600 ms.
                       var storyboard = GetAnimationStoryboard(-36, EasingMode.EaseOut, notificationTextBlock);
                       storyboard.Begin();
                    }

                    // if a synced binding existed, set it again; do not do set state=Empty directly, 
                    // as Empty may be changed from remote afterwards and update local visual state not explicitly
                    if (stateBindingBeforeNotification != null && stateBindingBeforeNotification.ParentBinding != null)
                    {
                        SetBinding(StateProperty, stateBindingBeforeNotification.ParentBinding);
                    }
                    else
                    {
                        State = stateBeforeNotification;
                    }
                };
            }

            if (notificationTextBlock != null)
            {
                notificationTextBlock.Margin = new Thickness(0, withStartAnimation ? -32 : 4, 0, 0);
            }

            // Stopping first means a notification that comes while one is showing gets the full 5
            // seconds again.
            if (timer.IsEnabled)
            {
                timer.Stop();
            }

            timer.Start();

            // Without the template parts the text is only placed at its margin and nothing is
            // animated.
            if (withStartAnimation && notificationTextBlock != null && notificationTransform != null)
            {
                var storyboard = GetAnimationStoryboard(36, EasingMode.EaseOut, notificationTextBlock);
                storyboard.Begin();
            }
        }

        private static void OnRightSideControlTapped(object sender, GestureEventArgs e)
        {
            // Prevent the event to bubble up and open the context menu
            e.Handled = true;
        }

        private void HandleRightSideControl()
        {
            if (rightSideControl == null)
            {
                rightSideControl = GetTemplateChild("RightSideContentPresenter") as FrameworkElement;
            }

            if (rightSideControl != null)
            {
                // Tap is removed before it is added, so repeated calls do not add handlers.
                // Removing a handler that is not attached does
                // nothing.
                if (ShowRightSideControl == true)
                {
                    rightSideControl.Visibility = Visibility.Visible;
                    rightSideControl.Tap -= OnRightSideControlTapped;
                    rightSideControl.Tap += OnRightSideControlTapped;
                }
                else
                {
                    rightSideControl.Visibility = Visibility.Collapsed;
                    // Have to unsubscribe due to re-use of the HeaderControl
                    rightSideControl.Tap -= OnRightSideControlTapped;
                }
            }
        }

        /// <summary>
        /// Updates the states of the template's visual states.
        /// </summary>
        private void UpdateStates(bool transition = false)
        {
            var state = "Ready";
            // Maps the enum to visual state names, with Ready as the default.
            switch (State)
            {
                case HeaderState.Loading:
                    state = "Loading";
                    break;

                case HeaderState.Error:
                    state = "Error";
                    break;

                case HeaderState.Empty:
                    state = "Empty";
                    break;

                case HeaderState.Notification:
                    // headerStatusSlide is null until the first slide has been built, so a
                    // Notification state set from outside before then does not start a slide. When
                    // SlideInNotification sets State to Notification again, this callback does not
                    // run again, because the value has not changed.
                    if (headerStatusSlide != null && headerStatusSlide.GetCurrentState() != ClockState.Active)
                    {
                        SlideInNotification(false);
                    }
                    state = "Notification";
                    break;
            }

            VisualStateManager.GoToState(this, state, transition);
        }

        Storyboard GetAnimationStoryboard(int to, EasingMode mode, TextBlock textblock)
        {
            // Each call builds a new storyboard and replaces headerStatusSlide, so UpdateStates
            // always checks the most recent slide.
            headerStatusSlide = new Storyboard();

            headerStatusSlideAnimation = new DoubleAnimation
            {
                To = to,
                EasingFunction = new ExponentialEase
                {
                    EasingMode = mode,
                    Exponent = 6
                }
            };

            headerStatusSlide.Duration = new Duration(TimeSpan.FromMilliseconds(600));

            headerStatusSlide.Children.Add(headerStatusSlideAnimation);
            Storyboard.SetTarget(headerStatusSlideAnimation, textblock);
            Storyboard.SetTargetProperty(headerStatusSlideAnimation, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));

            return headerStatusSlide;
        }

        /// <summary>
        /// Override point for subclasses. It is called with the new IsOpen value.
        /// </summary>
        protected virtual void HandleOpenChanged(bool open)
        {
            // no base implementation
        }

        #endregion

        #region Fields

        public enum HeaderState
        {
            Ready,
            Loading,
            Error,
            Empty,
            Notification,
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ExpCompHeaderControl), new PropertyMetadata(OnTextChanged));

        public static readonly DependencyProperty SubTextProperty =
            DependencyProperty.Register("SubText", typeof(string), typeof(ExpCompHeaderControl), new PropertyMetadata(OnSubTextChanged));

        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(HeaderState), typeof(ExpCompHeaderControl), new PropertyMetadata(OnHeaderStateChanged));

        public static readonly DependencyProperty ImmediateDataContextProperty =
            DependencyProperty.Register("ImmediateDataContext", typeof(object), typeof(ExpCompHeaderControl), new PropertyMetadata(OnImmediateDataContextChanged));

        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("OnOpen", typeof(bool), typeof(ExpCompHeaderControl), new PropertyMetadata(OnIsOpenChanged));

        public static readonly DependencyProperty DisplayTextProperty =
            DependencyProperty.Register("DisplayText", typeof(string), typeof(ExpCompHeaderControl), new PropertyMetadata(null));

        public static readonly DependencyProperty DisplaySubTextProperty =
            DependencyProperty.Register("DisplaySubText", typeof(string), typeof(ExpCompHeaderControl), new PropertyMetadata(null));

        public static readonly DependencyProperty TruncateTextsProperty =
            DependencyProperty.Register("TruncateTexts", typeof(bool), typeof(ExpCompHeaderControl), new PropertyMetadata(OnTruncateTextsChanged));

        public static readonly DependencyProperty LoadingStringProperty =
            DependencyProperty.Register("LoadingString", typeof(string), typeof(ExpCompHeaderControl), new PropertyMetadata(null));

        public static readonly DependencyProperty NotificationTextProperty =
            DependencyProperty.Register("NotificationText", typeof(string), typeof(ExpCompHeaderControl), new PropertyMetadata(null));

        public static readonly DependencyProperty RightSideControlProperty =
            DependencyProperty.Register("RightSideControl", typeof(FrameworkElement), typeof(ExpCompHeaderControl), new PropertyMetadata(null));

        public static readonly DependencyProperty ShowRightSideControlProperty =
            DependencyProperty.Register("ShowRightSideControl", typeof(bool), typeof(ExpCompHeaderControl), new PropertyMetadata(false, OnShowRightSideControlChanged));

        /// <summary>
        /// Seconds; used as the notification timer interval.
        /// </summary>
        private const int ShowDuration = 5;

        private TextBlock textLine1;

        private TextBlock textLine2;

        private StackPanel textStackPanel;

        private TruncationBehavior trunkBehavior;

        private DispatcherTimer timer;

        private HeaderState stateBeforeNotification;

        private BindingExpression stateBindingBeforeNotification;

        private TextBlock notificationTextBlock;

        private Storyboard headerStatusSlide;
        private TranslateTransform notificationTransform;
        private DoubleAnimation headerStatusSlideAnimation;
        private FrameworkElement rightSideControl;
        #endregion
    }
}
