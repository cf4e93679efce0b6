using System.Windows;
using System.Windows.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// The summary of a planned route: destination, length, travel time and traffic delay, with the buttons to
    /// the route settings and the directions.
    /// </summary>
    public class RouteInfo : UserControl
    {
        private readonly TextBlock titleText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock distanceText = new TextBlock();
        private readonly TextBlock distanceUnitText = new TextBlock();
        private readonly TextBlock timeText = new TextBlock();
        private readonly TextBlock timeUnitText = new TextBlock();
        private readonly TextBlock trafficDelayText = new TextBlock();
        private readonly TextBlock trafficDelayUnitText = new TextBlock();
        private readonly StackPanel trafficBlock = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly StackPanel totalDelay = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly TextBlock includesTextBlock = new TextBlock { Text = "includes" };
        private readonly Button routeSettingsButton = new Button { Content = "route settings" };
        private readonly Button directionsButton = new Button { Content = "directions" };

        public RouteInfo()
        {
            var panel = new StackPanel();
            panel.Children.Add(titleText);
            panel.Children.Add(Row(distanceText, distanceUnitText));
            panel.Children.Add(Row(timeText, timeUnitText));
            totalDelay.Children.Add(trafficDelayText);
            totalDelay.Children.Add(trafficDelayUnitText);
            trafficBlock.Children.Add(includesTextBlock);
            trafficBlock.Children.Add(totalDelay);
            panel.Children.Add(trafficBlock);
            panel.Children.Add(Row(routeSettingsButton, directionsButton));
            Content = panel;
        }

        public event RoutedEventHandler RouteSettingsClick
        {
            add { routeSettingsButton.Click += value; }
            remove { routeSettingsButton.Click -= value; }
        }

        public event RoutedEventHandler DirectionsButtonClick
        {
            add { directionsButton.Click += value; }
            remove { directionsButton.Click -= value; }
        }

        public string Title
        {
            get { return titleText.Text; }
            set { titleText.Text = value; }
        }

        /// <summary>
        /// The route's length.
        /// </summary>
        public string Header
        {
            get { return distanceText.Text; }
            set { distanceText.Text = value; }
        }

        public string DistanceUnit
        {
            get { return distanceUnitText.Text; }
            set { distanceUnitText.Text = value; }
        }

        public string TimeHeader
        {
            get { return timeText.Text; }
            set { timeText.Text = value; }
        }

        public string TimeUnit
        {
            get { return timeUnitText.Text; }
            set { timeUnitText.Text = value; }
        }

        public string TrafficDelay
        {
            get { return trafficDelayText.Text; }
            set { trafficDelayText.Text = value; }
        }

        public string TrafficDelayUnit
        {
            get { return trafficDelayUnitText.Text; }
            set { trafficDelayUnitText.Text = value; }
        }

        /// <summary>
        /// Without traffic the delay is not shown.
        /// </summary>
        public bool TrafficEnabled
        {
            get { return trafficBlock.Visibility == Visibility.Visible; }
            set { trafficBlock.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public double MaxTextWidth
        {
            get { return titleText.MaxWidth; }
            set { titleText.MaxWidth = value; }
        }

        public FrameworkElement TrafficBlock
        {
            get { return trafficBlock; }
        }

        public FrameworkElement TotalDelay
        {
            get { return totalDelay; }
        }

        public TextBlock IncludesTextBlock
        {
            get { return includesTextBlock; }
        }

        public Button RouteSettingsButton
        {
            get { return routeSettingsButton; }
        }

        private static StackPanel Row(UIElement first, UIElement second)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(first);
            row.Children.Add(second);
            return row;
        }
    }
}
