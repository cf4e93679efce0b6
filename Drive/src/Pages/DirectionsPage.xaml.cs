using Drive.FrameworkExtensions;
using System.Windows;

namespace Drive.Pages
{
    /// <summary>
    /// The maneuver list of the current route; its presenter is the DataContext. Start begins guidance.
    /// </summary>
    public partial class DirectionsPage : ApplicationPage
    {
        public event RoutedEventHandler StartNavigationButtonClick
        {
            add { StartNavigationButton.Click += value; }
            remove { StartNavigationButton.Click -= value; }
        }

        public DirectionsPage()
        {
            InitializeComponent();
        }
    }
}
