using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Drive.Common.Assets.i18n;
using Drive.Controls.Interfaces;
using Microsoft.Phone.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// One track in the commute overview's track browser: name, estimated time and distance, and a
    /// start button. Drags and flicks are reported to the presenter, which moves the items.
    /// </summary>
    public class TrackBrowserItem : UserControl, ITrackBrowserItem
    {
        private readonly TextBlock nameText = new TextBlock();
        private readonly TextBlock estimationValueText = new TextBlock();
        private readonly TextBlock estimationUnitText = new TextBlock();
        private readonly TextBlock distanceValueText = new TextBlock();
        private readonly TextBlock distanceUnitText = new TextBlock();
        private readonly Button startButton = new Button { Name = "StartButton", Content = StringResources.wp7_drive_start_navigation_btn };
        private Storyboard slideStoryboard;

        public event EventHandler<EventArgs> StartButtonClick;
        public event EventHandler<EventArgs> AnimationCompleted;
        public event EventHandler<EventArgs> DragCompleted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<FlickGestureEventArgs> Flick;

        public TrackBrowserItem()
        {
            RenderTransform = new TranslateTransform();
            var panel = new StackPanel();
            panel.Children.Add(nameText);
            panel.Children.Add(estimationValueText);
            panel.Children.Add(estimationUnitText);
            panel.Children.Add(distanceValueText);
            panel.Children.Add(distanceUnitText);
            startButton.Click += (s, e) => Raise(StartButtonClick, EventArgs.Empty);
            panel.Children.Add(startButton);
            Content = panel;

            ManipulationDelta += OnManipulationDelta;
            ManipulationCompleted += OnManipulationCompleted;
        }

        public uint TrackId { get; set; }

        public TimeSpan LastEstimatedTime { get; set; }

        public string TrackName
        {
            get { return nameText.Text; }
            set { nameText.Text = value; }
        }

        public string EstimationValue
        {
            get { return estimationValueText.Text; }
            set { estimationValueText.Text = value; }
        }

        public string EstimationUnit
        {
            get { return estimationUnitText.Text; }
            set { estimationUnitText.Text = value; }
        }

        public string DistanceValue
        {
            get { return distanceValueText.Text; }
            set { distanceValueText.Text = value; }
        }

        public string DistanceUnit
        {
            get { return distanceUnitText.Text; }
            set { distanceUnitText.Text = value; }
        }

        public void SetOrientation(PageOrientation orientation)
        {
            VisualStateManager.GoToState(this, (orientation & PageOrientation.Landscape) == PageOrientation.Landscape ? "Landscape" : "Portrait", false);
        }

        /// <summary>
        /// A blocked track cannot be started.
        /// </summary>
        public void SetVisualState(TrackBrowserItemStates state)
        {
            startButton.IsEnabled = state != TrackBrowserItemStates.Blocked;
            VisualStateManager.GoToState(this, state.ToString(), false);
        }

        public void TranslateX(double x)
        {
            RenderTransform.SetValue(TranslateTransform.XProperty, x);
        }

        /// <summary>
        /// Animates the item to the target and raises AnimationCompleted at the end.
        /// </summary>
        public void SlideTo(Point target)
        {
            StopTransition();
            slideStoryboard = new Storyboard();
            slideStoryboard.Children.Add(SlideAnimation(TranslateTransform.XProperty, target.X));
            slideStoryboard.Children.Add(SlideAnimation(TranslateTransform.YProperty, target.Y));
            slideStoryboard.Completed += (s, e) => Raise(AnimationCompleted, EventArgs.Empty);
            slideStoryboard.Begin();
        }

        public void StopTransition()
        {
            if (slideStoryboard == null)
                return;
            slideStoryboard.SkipToFill();
            slideStoryboard = null;
        }

        private Timeline SlideAnimation(DependencyProperty property, double to)
        {
            var animation = new DoubleAnimation { To = to, Duration = new Duration(TimeSpan.FromMilliseconds(250)) };
            Storyboard.SetTarget(animation, RenderTransform);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            return animation;
        }

        private void OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            var handler = DragDelta;
            if (handler != null)
                handler(this, new DragDeltaGestureEventArgs { HorizontalChange = e.DeltaManipulation.Translation.X, VerticalChange = e.DeltaManipulation.Translation.Y, Direction = Orientation.Horizontal });
        }

        /// <summary>
        /// A manipulation that ends with inertia is a flick; the drag is completed either way.
        /// </summary>
        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            var velocity = e.FinalVelocities.LinearVelocity;
            var handler = Flick;
            if (e.IsInertial && handler != null)
                handler(this, new FlickGestureEventArgs { HorizontalVelocity = velocity.X, VerticalVelocity = velocity.Y, Direction = Math.Abs(velocity.X) >= Math.Abs(velocity.Y) ? Orientation.Horizontal : Orientation.Vertical });
            Raise(DragCompleted, EventArgs.Empty);
        }

        private void Raise(EventHandler<EventArgs> handler, EventArgs e)
        {
            if (handler != null)
                handler(this, e);
        }
    }
}
