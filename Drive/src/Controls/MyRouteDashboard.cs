using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Drive.Controls.Interfaces;

namespace Drive.Controls
{
    /// <summary>
    /// The commute dashboard at the top of the navigation page: one item per shown track and a
    /// message line. It slides in from above and moves out of the way while the drawer is open.
    /// </summary>
    public class MyRouteDashboard : DrawerControl, IMyRouteDashboard
    {
        private readonly StackPanel itemsPanel = new StackPanel();
        private readonly TextBlock messageText = new TextBlock();
        private readonly Border messageBorder = new Border();
        private readonly TranslateTransform slideTransform = new TranslateTransform();
        private bool slidIn;

        public event EventHandler SlideInCompleted;

        public MyRouteDashboard()
        {
            var root = new StackPanel { RenderTransform = slideTransform };
            messageBorder.Child = messageText;
            messageBorder.Visibility = Visibility.Collapsed;
            root.Children.Add(messageBorder);
            root.Children.Add(itemsPanel);
            Content = root;
        }

        public UIElementCollection Items
        {
            get { return itemsPanel.Children; }
        }

        /// <summary>
        /// Shows the message in the given colours; an empty message hides the message line.
        /// </summary>
        public void ShowMessage(string message, Brush foreground, Brush background)
        {
            messageText.Text = message ?? string.Empty;
            messageText.Foreground = foreground;
            messageBorder.Background = background;
            messageBorder.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        public void SlideIn(double duration)
        {
            slidIn = true;
            Slide(-ActualHeight, 0, duration, () => { if (SlideInCompleted != null) SlideInCompleted(this, EventArgs.Empty); });
        }

        public void SlideOut(double duration)
        {
            slidIn = false;
            Slide(slideTransform.Y, -ActualHeight, duration, null);
        }

        public bool IsVisible()
        {
            return slidIn && Visibility == Visibility.Visible;
        }

        /// <summary>
        /// While the drawer is open the dashboard moves up out of view; otherwise it stays in place.
        /// </summary>
        protected override double GetTargetOffset(DrawerMenuState nextState, uint nextPageNumber)
        {
            return nextState == DrawerMenuState.Open ? -ActualHeight : 0;
        }

        private void Slide(double from, double to, double duration, Action completed)
        {
            var animation = new DoubleAnimation { From = from, To = to, Duration = new Duration(TimeSpan.FromMilliseconds(duration)) };
            Storyboard.SetTarget(animation, slideTransform);
            Storyboard.SetTargetProperty(animation, new PropertyPath(TranslateTransform.YProperty));
            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            if (completed != null)
                storyboard.Completed += (s, e) => completed();
            storyboard.Begin();
        }
    }
}
