using System.Windows;
using System.Windows.Controls;

namespace Drive.Controls
{
    /// <summary>
    /// Traffic layer of the rich map: a drawer that shows the tapped traffic incident.
    /// </summary>
    public class TrafficControl : UserControl, ITrafficControl
    {
        private readonly PanoramaDrawer drawer = new PanoramaDrawer();

        public TrafficControl()
        {
            Content = drawer;
            drawer.Visibility = Visibility.Collapsed;
        }

        public TrafficIncidentPanoramaItem TrafficEvent
        {
            get { return drawer.ItemsSource as TrafficIncidentPanoramaItem; }
            set { drawer.ItemsSource = value; }
        }

        public bool IsDrawerOpen
        {
            get { return drawer.IsOpen; }
        }

        public void OpenDrawer()
        {
            drawer.Visibility = Visibility.Visible;
            drawer.IsOpen = true;
        }

        /// <summary>
        /// Closed, the drawer keeps its first row visible; fully closed it is hidden.
        /// </summary>
        public void CloseDrawer(bool fullyClose = false)
        {
            drawer.IsOpen = false;
            if (fullyClose)
                drawer.Visibility = Visibility.Collapsed;
        }

        public double DrawerVisibleHeight
        {
            get
            {
                if (drawer.Visibility != Visibility.Visible)
                    return 0;
                return drawer.IsOpen ? drawer.ActualHeight : drawer.VisibleHeight;
            }
        }
    }
}
