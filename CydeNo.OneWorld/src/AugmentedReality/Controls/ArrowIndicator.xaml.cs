/*
 * A user control that drives its XAML visual states from two properties: VisibilityState selects
 * one of four named states and Orientation selects "Left" or "Right". BackgroundColor is exposed
 * for binding through PropertyChanged, with the control itself set as LayoutRoot's data context.
 * ShowPostponed starts a DispatcherTimer whose first tick switches the state to VisibleOutOfView,
 * and setting any other state before that tick cancels it. The tick handler is attached on each
 * start and detached on each stop, so handlers never stack.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CydeNo.OneWorld.AugmentedReality.Services;
using Windows.Devices.Sensors;
using CydeNo.OneWorld.AugmentedReality.ARField;
using Windows.Foundation;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Windows.Resources;

namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    internal partial class ArrowIndicator : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A single timer is reused for every postponed show, and OnTimerTick is subscribed only
        /// while it is running.
        /// </summary>
        private readonly DispatcherTimer timer = new DispatcherTimer();
        private ArrowIndicatorVisibility visibilityState;
        /// <summary>
        /// The field starts as Right so that the constructor's assignment of Left differs from it,
        /// passes the equality check, and applies the "Left" visual state at creation.
        /// </summary>
        private ArrowIndicatorOrientation orientation = ArrowIndicatorOrientation.Right;
        /// <summary>
        /// The default is black at alpha 204 of 255, about 80% opaque.
        /// </summary>
        private Brush backgroundColor = new SolidColorBrush(Color.FromArgb(204, 0, 0, 0));


        public ArrowIndicator()
        {
            InitializeComponent();
            // Lets the XAML bind to BackgroundColor on this control.
            LayoutRoot.DataContext = this;
            this.Orientation = ArrowIndicatorOrientation.Left;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        /// <summary>
        /// State of the arrow[Visible, Hidden, HiddenInView, VisibleOutOfView]
        /// </summary>
        public ArrowIndicatorVisibility VisibilityState
        {
            get { return visibilityState; }
            set
            {
                // Setting the current value returns early, so no transition is replayed.
                if (visibilityState == value) return;

                // Any state other than VisibleOutOfView cancels a pending ShowPostponed. Setting
                // VisibleOutOfView directly leaves the timer running, and its later tick then hits
                // the equality check and changes nothing.
                if (value != ArrowIndicatorVisibility.VisibleOutOfView)
                {
                    StopTimer();
                }
                
                visibilityState = value;
                string state;
                switch (value)
                {
                    case ArrowIndicatorVisibility.Hidden:
                        state = "Hidden";
                        break;
                    case ArrowIndicatorVisibility.HiddenInView:
                        state = "HiddenInView";
                        break;
                    case ArrowIndicatorVisibility.Visible:
                        state = "Visible";
                        break;
                    case ArrowIndicatorVisibility.VisibleOutOfView:
                        state = "VisibleOutOfView";
                        break;
                    // Enum values outside the four named ones still get stored, but are shown with
                    // the "Hidden" visual state.
                    default:
                        state = "Hidden";
                        break;
                }

                // The state names passed here must match those declared in the control's XAML, and
                // transitions are animated.
                VisualStateManager.GoToState(this, state, true);
            }
        }

        /// <summary>
        /// State of the arrow[Left, Right]
        /// </summary>
        public ArrowIndicatorOrientation Orientation
        {
            get { return orientation; }
            set
            {
                if (orientation == value) return;
                orientation = value;
                VisualStateManager.GoToState(this, value == ArrowIndicatorOrientation.Left ? "Left" : "Right",
                    true);
            }
        }

        /// <summary>
        /// Indicates color of the background of the arrow
        /// </summary>
        public Brush BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                if (backgroundColor == value) return;
                backgroundColor = value;
                OnPropertyChanged("BackgroundColor");
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Ignored while a postpone is already pending, so the first timeout wins:
        /// ShowPostponed(2s) followed half a second later by ShowPostponed(1s) still fires at 2s.
        /// The state itself changes only on the tick.
        /// </summary>
        public void ShowPostponed(TimeSpan timeout)
        {
            if (timer.IsEnabled)
                return;

            // The timer is known to be stopped at this point, so this only detaches any leftover
            // handler, keeping exactly one subscription after the += below.
            StopTimer();

            timer.Interval = timeout;
            timer.Tick += OnTimerTick;
            timer.Start();
        }

        private void StopTimer()
        {
            timer.Tick -= this.OnTimerTick;
            if (timer.IsEnabled)
            {
                timer.Stop();
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the timer one-shot, and the setter below then finds no handler
            // left to detach.
            StopTimer();
            VisibilityState = ArrowIndicatorVisibility.VisibleOutOfView;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


        
    }
}
