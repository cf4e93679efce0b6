using System.Windows;
using System.Windows.Navigation;
using Drive.Controls;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Microsoft.Phone.Controls;

using IRoutePlannerPage = Drive.Pages.Interfaces.IRoutePlannerPage;
using PageOrientation = Microsoft.Phone.Controls.PageOrientation;

namespace Drive.Pages
{
    /// <summary>
    /// A page meant for planning a route within the Drive application.
    /// </summary>
    public partial class RoutePlannerPage : ApplicationPage, IRoutePlannerPage
    {
        /// <summary>
        /// Gets the route planner panel.
        /// </summary>
        public RoutePlannerPanel RoutePlanner
        {
            get { return RoutePlannerPanel; }
        }

        /// <summary>
        /// Gets the MapControl.
        /// </summary>
        public IRichMap MapControl
        {
            get { return Map; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutePlannerPage"/> class.
        /// </summary>
        public RoutePlannerPage()
        {
            InitializeComponent();
            // The map is handed to the panel before any load event fires, so the panel can rely on
            // it being set whenever it is shown.
            RoutePlannerPanel.Map = Map;
            RoutePlannerPanel.ParentPage = this;
        }

        /// <summary>
        /// Interface implementation for getting/setting the visibility of <see cref="ApplicationPage"/>.
        /// </summary>
        Visibility IRoutePlannerPage.Visibility
        {
            get { return Visibility; }
            set { Visibility = value; }
        }

        /// <summary>
        /// Interface implementation to call <see cref="ApplicationPage.UpdateLayout"/>.
        /// </summary>
        void IRoutePlannerPage.UpdateLayout()
        {
            // Calls the inherited layout pass explicitly so the interface member does not recurse
            // into itself.
            base.UpdateLayout();
        }

        /// <summary>
        /// Interface implementation to subscribe to <see cref="ApplicationPage.Loaded"/>.
        /// </summary>
        event RoutedEventHandler IPage.Loaded
        {
            // Forwards subscriptions straight to the page's own Loaded event, so handlers added
            // through IPage run when the page itself loads.
            add { base.Loaded += value; }
            remove { base.Loaded -= value; }
        }

        PageOrientation IPage.Orientation { get { return base.Orientation; } }

        NavigationContext IPage.NavigationContext { get { return base.NavigationContext; } }
    }
}
