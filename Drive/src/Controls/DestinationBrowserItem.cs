using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// One destination in the destination browser: distance, title and detail, and a favorite button
    /// that is checked while the destination is a favorite. Dragging and flicking it are reported to the
    /// browser, which moves the items; SlideTo animates the item to where the browser puts it.
    /// </summary>
    public class DestinationBrowserItem : Grid
    {
        private readonly TextBlock headerText = new TextBlock();
        private readonly TextBlock unitText = new TextBlock();
        private readonly TextBlock titleText = new TextBlock();
        private readonly TextBlock detailText = new TextBlock();
        private readonly ToggleButton favoriteButton = new ToggleButton();
        private Storyboard slideStoryboard;

        public event EventHandler<EventArgs> FavoriteClicked;
        public event EventHandler<EventArgs> AnimationCompleted;
        public event EventHandler<EventArgs> DragCompleted;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<FlickGestureEventArgs> Flick;

        public DestinationBrowserItem()
        {
            RenderTransform = new TranslateTransform();
            var texts = new StackPanel();
            texts.Children.Add(headerText);
            texts.Children.Add(unitText);
            texts.Children.Add(titleText);
            texts.Children.Add(detailText);
            Children.Add(texts);
            favoriteButton.HorizontalAlignment = HorizontalAlignment.Right;
            favoriteButton.Click += (s, e) => Raise(FavoriteClicked, EventArgs.Empty);
            Children.Add(favoriteButton);

            ManipulationDelta += OnManipulationDelta;
            ManipulationCompleted += OnManipulationCompleted;
        }

        public string Header
        {
            get { return headerText.Text; }
            set { headerText.Text = value; }
        }

        public string Unit
        {
            get { return unitText.Text; }
            set { unitText.Text = value; }
        }

        public string Title
        {
            get { return titleText.Text; }
            set { titleText.Text = value; }
        }

        public string Detail
        {
            get { return detailText.Text; }
            set { detailText.Text = value; }
        }

        public void SetFavoritesButtonVisibility(bool visible)
        {
            favoriteButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The destination is no favorite: the button offers adding it.
        /// </summary>
        public void SetAddFavoriteIcon()
        {
            favoriteButton.IsChecked = false;
        }

        /// <summary>
        /// The destination is a favorite: the button offers removing it.
        /// </summary>
        public void SetRemoveFavoriteIcon()
        {
            favoriteButton.IsChecked = true;
        }

        /// <summary>
        /// Animates the item's translation to the target and raises AnimationCompleted at the end.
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

        /// <summary>
        /// Stops a running slide where the item is.
        /// </summary>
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
                handler(this, new DragDeltaGestureEventArgs
                {
                    HorizontalChange = e.DeltaManipulation.Translation.X,
                    VerticalChange = e.DeltaManipulation.Translation.Y,
                    Direction = Math.Abs(e.CumulativeManipulation.Translation.X) >= Math.Abs(e.CumulativeManipulation.Translation.Y) ? Orientation.Horizontal : Orientation.Vertical,
                });
        }

        /// <summary>
        /// A manipulation that ends with inertia is a flick; the drag is completed either way.
        /// </summary>
        private void OnManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            var velocity = e.FinalVelocities.LinearVelocity;
            var handler = Flick;
            if (e.IsInertial && handler != null)
                handler(this, new FlickGestureEventArgs
                {
                    HorizontalVelocity = velocity.X,
                    VerticalVelocity = velocity.Y,
                    Direction = Math.Abs(velocity.X) >= Math.Abs(velocity.Y) ? Orientation.Horizontal : Orientation.Vertical,
                });
            Raise(DragCompleted, EventArgs.Empty);
        }

        private void Raise(EventHandler<EventArgs> handler, EventArgs e)
        {
            if (handler != null)
                handler(this, e);
        }
    }
}
