/*
 * Runs the main map page: it ties the rich map, the location bar and the route planner panel to a
 * drawer menu, and re-raises taps on the drawer buttons and menu tiles as the page's own events
 * for whoever drives the page. The menu tile grid is switched per drive mode. The maneuver panel,
 * advanced dashboard and route assistance dashboard are created on first access and added to
 * LayoutRoot. SetupMapViewport sizes the visible map from the page size kept by the size-changed
 * handler and from the heights of the drawer, location bar and maneuver panel. It then places the
 * battery icon and the map's transformed center from the same drawer state.
 */
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Controls.Interfaces;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Utils;
using static HERE.Account.Phone.AccountManager;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using CydeNo.Positioning;
using System;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Drive.Pages
{
    public partial class NavigationPage : ApplicationPage, INavigationPage
    {
        #region Static and Const

        /// <summary>
        /// Relative vertical positions for the map's transformed center, as fractions of the
        /// viewport height. SetupRelativeTransformedCenter picks one of them; the horizontal
        /// position is always 0.5.
        /// </summary>
        private const double NOT_TRACKING_CENTER_PROPORTION = 0.5;
        private const double MINMAP_CENTER_Y_PROPORTION = 0.55;
        private const double TRACKING_CENTER_Y_PROPORTION = 0.85;
        #endregion

        #region Fields

        /// <summary>
        /// Created lazily by CreateMyRouteAssistanceDashboard. While it is null,
        /// SetupBatteryIconVerticalPosition treats the route dashboard as not shown.
        /// </summary>
        private Controls.Interfaces.IMyRouteDashboard myRouteAssistanceDashboard;

        #endregion

        #region Events

        /// <summary>
        /// Each event is raised with the page as sender by the matching On...Click handler, and
        /// only when it has subscribers.
        /// </summary>
        public event EventHandler<EventArgs> StopNavigationButtonClick;
        public event EventHandler<EventArgs> StopMyRouteAssistanceButtonClick;
        public event EventHandler<EventArgs> SearchTileClick;
        public event EventHandler<EventArgs> MyRouteTileClick;
        public event EventHandler<EventArgs> SaveLocationTileClick;
        public event EventHandler<EventArgs> FeedbackTileClick;
        public event EventHandler<EventArgs> SignInTileClick;
        public event EventHandler<EventArgs> UpgradeTileClick;
        public event EventHandler<EventArgs> MyCarLocationTileClick;
        public event EventHandler<EventArgs> OutdoorAdsTileClick;

        #endregion

        #region Properties

        /// <summary>
        /// The dashboard lives inside the drawer menu control, so orientation changes reach it
        /// through DrawerMenuControl.DashboardControl.
        /// </summary>
        public IDashboard Dashboard { get { return this.DrawerMenuControl.DashboardControl; } }
        public IRichMap RichMap { get { return this.RichMapControl; } }

        /// <summary>
        /// Lazy: the first read creates the panel and adds it to LayoutRoot. Code that must not
        /// force creation, such as SetupMapViewport, checks the maneuverPanel field instead.
        /// </summary>
        public IManeuverPanel ManeuverPanel
        {
            get
            {
                if (this.maneuverPanel == null)
                {
                    this.CreateManeuverPanel();
                }

                return this.maneuverPanel;
            }
        }

        /// <summary>
        /// Lazy like ManeuverPanel. Reading it once adds the dashboard as the last child of
        /// LayoutRoot, which changes where a maneuver panel created later is inserted.
        /// </summary>
        public IAdvancedDashboard AdvancedDashboard
        {
            get
            {
                if (this.advancedDashboard == null)
                {
                    this.CreateAdvancedDashboard();
                }

                return this.advancedDashboard;
            }
        }

        public ILocationBar LocationBar
        {
            get
            {
                return this.LocationBarControl;
            }
        }

        public Controls.Interfaces.IMyRouteDashboard MyRouteAssistanceDashboard
        {
            get
            {
                if (this.myRouteAssistanceDashboard == null)
                {
                    this.CreateMyRouteAssistanceDashboard();
                }

                return this.myRouteAssistanceDashboard;
            }
        }

        public IDrawerMenu DrawerMenu { get { return this.DrawerMenuControl; } }

        /// <summary>
        /// Read through bindings on MyCarLocationTile, whose DataContext is set to this page in the
        /// constructor. It reflects the feature switch and does not depend on the drive mode.
        /// </summary>
        public bool MyCarLocationTileVisible
        {
            get
            {
                return FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.MyCarLocation);
            }
        }

        public RoutePlannerPanel RoutePlannerPanel { get { return this.RoutePlannerPanelControl; } }

        public bool IsFeedbackTileEnabled
        {
            set
            {
                this.FeedbackTile.CanBeEnabled = value;
            }
        }

        /// <summary>
        /// Swaps the connection tile icon in place by changing the UriSource of its existing
        /// BitmapImage, instead of assigning a new IconSource.
        /// </summary>
        public bool IsOnline
        {
            set
            {
                var tileImage = this.ConnectionTile.IconSource as BitmapImage;
                string uri = (value) ? "/Assets/Images/MainMenu/menu_connection.png" : "/Assets/Images/MainMenu/menu_connection_off.png";
                tileImage.UriSource = new Uri(uri, UriKind.Relative);
            }
        }

        public bool IsSignedIn
        {
            set
            {
                // true selects the signed-in title resource and false the signed-out one.
                this.SignInTile.Title = (value) ? StringResources.wp_drive_NokiaAccount_2 : StringResources.wp_dribe_NokiaAccount_1;
            }
        }

        public bool IsUpgradePossible
        {
            set
            {
                // Collapsed rather than hidden, so the tile takes no room in the grid when no
                // upgrade is possible.
                this.UpgradeTile.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public MenuTile MyRouteMenuTile
        {
            get
            {
                return this.MyRouteTile;
            }
        }

        #endregion

        public NavigationPage()
        {
            this.InitializeComponent();

            // Seeds pageSize before any layout pass. OnPageSizeChanged replaces it later with the
            // real size, and SetupMapViewport reads whichever is current.
            pageSize = ScreenResolutionHelper.GetVirtualPageSize(Orientation);

            // The map (as drawer control and as drag observer) and the location bar are registered
            // with the drawer so that it can reach them as it opens, closes or is dragged.
            DrawerMenu.SubscribeControl((IDrawerControl)RichMap);
            DrawerMenu.SubscribeControl(RichMap as IDragObserver);
            DrawerMenu.SubscribeControl((IDrawerControl)LocationBar);
            DrawerMenu.StopNavigationButtonClick += OnStopNavigationButtonClicked;
            DrawerMenu.StopMyRouteAssistanceButtonClick += OnStopMyRouteAssistanceButtonClicked;

            // Starts with the DriveMode.None grid, which UpdateMenuTileGrid handles through its
            // non-guidance, non-route-assistance branch.
            UpdateMenuTileGrid(Model.ApplicationModel.DriveMode.None);

            this.SizeChanged += OnPageSizeChanged;
            this.OrientationChanged += OnOrientationChanged;

            this.MyCarLocationTile.DataContext = this;

            RoutePlannerPanelControl.Map = RichMapControl;
            RoutePlannerPanelControl.ParentPage = this;
            // The route planner is kept at the full page height here and again in
            // OnPageSizeChanged.
            RoutePlannerPanelControl.Height = pageSize.Height;

            bool isChinaVariant = ApplicationService.IsChinaVariant;

            // The two empty tiles are made Visible so they take up layout space, but with zero
            // opacity and CanBeEnabled false they show nothing and cannot be used.
            if (isChinaVariant)
            {
                EmptyTile1.Visibility = Visibility.Visible;
                EmptyTile2.Visibility = Visibility.Visible;
                EmptyTile1.CanBeEnabled = false;
                EmptyTile2.CanBeEnabled = false;
                EmptyTile1.Opacity = 0;
                EmptyTile2.Opacity = 0;
            }
        }

        #region Public methods

        /// <summary>
        /// Yes maps to the first button, so stopAction runs only when the dialog closes through it;
        /// No and any other close reason leave guidance running.
        /// </summary>
        public void ShowStopGuidanceDialog(Action stopAction)
        {
            Dialog stopGuidanceDialog = null;
            stopGuidanceDialog = new Dialog()
            {
                Message = StringResources.wp7_drive_stop_navigation_dlg,
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                CloseCallback = (closeReason) =>
                {
                    if (closeReason == CloseReason.FirstButton)
                    {
                        stopAction.Invoke();
                    }
                    stopGuidanceDialog = null;
                }
            };
            stopGuidanceDialog.Show(this);
        }

        /// <summary>
        /// Same shape as ShowStopGuidanceDialog but with the route-assistance exit message;
        /// stopAction runs only on the first (yes) button.
        /// </summary>
        public void ShowStopMyRouteAssistanceDialog(Action stopAction)
        {
            Dialog stopDialog = null;
            stopDialog = new Dialog()
            {
                Message = StringResources.wp7_drive_MyCommute_dlg_Exit,
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                CloseCallback = (closeReason) =>
                {
                    if (closeReason == CloseReason.FirstButton)
                    {
                        stopAction.Invoke();
                    }
                    stopDialog = null;
                }
            };
            stopDialog.Show(this);
        }

        public void ShowMyRouteCalculateRouteDialog(string destinationName, Action okAction)
        {
            // okAction runs at once, without showing a dialog, and destinationName is not used.
            okAction.Invoke();
        }

        public void ShowGoOnlineDialog(string message, Action confirmAction)
        {
			// Display and the handling of confirmAction are left to CommonDialogHelper, with this
			// page as the host.
			CommonDialogHelper.ShowGoOnlineDialog(message, confirmAction, this);
        }

		public void ShowNoConnectionDialog()
		{
			// A single OK button and no CloseCallback, so closing it triggers nothing.
			var noConnectionDialog = new Dialog
			{
				Message = StringResources.WP_Drive_Online_dlg_1,
				FirstButtonText = StringResources.wp7_drive_ok_btn,
			};
			noConnectionDialog.Show(this);
		}

        public void ShowStopMyRouteAssistanceButton(bool visible)
        {
            this.DrawerMenu.ShowStopMyRouteAssistanceButton(visible);
        }

        public void ShowStopNavigationButton(bool visible)
        {
            this.DrawerMenu.ShowStopNavigationButton(visible);
        }

        /// <summary>
        /// The branch sets every mode-dependent tile. The sign-in and feedback lines then run last
        /// and override it, so FeedbackTile, set Visible in every branch, is collapsed again when
        /// IsChinaVariant is true.
        /// </summary>
        public void UpdateMenuTileGrid(Model.ApplicationModel.DriveMode driveMode)
        {
            if (driveMode == Model.ApplicationModel.DriveMode.Guidance)
            {
                UpdateGuidanceMenuTileGrid();
            }
            else if(driveMode == Model.ApplicationModel.DriveMode.MyRouteAssistance)
            {
                UpdateMyRouteAssistanceMenuTileGrid();
            }
            else
            {
                UpdateAssistanceMenuTileGrid();
            }

            this.SignInTile.Visibility = (AccountService.IsUnsupportedRegion) ? Visibility.Collapsed : Visibility.Visible;

            bool isChinaVariant = ApplicationService.IsChinaVariant;
            this.FeedbackTile.Visibility = (isChinaVariant) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Worked example: page 480x800, drawer visible height 100, maneuver panel 120, location
        /// bar 72 gives height 800-100-120-72 = 508, so the map rect is (0,120) sized 480x508. A
        /// negative height is clamped to 0.
        /// </summary>
        public void SetupMapViewport(bool isFullScreen, bool northUpTracking, double animationDuration = 0)
        {
            var rect = new Size(this.pageSize.Width, this.pageSize.Height);
            Size widgetsOffset = rect;

            bool isDrawerOpen = this.DrawerMenu.IsOpen();
            bool isDrawerFullscreen = this.DrawerMenu.IsFullscreen();

            // The maneuver panel counts only if it was already created, guidance mode is on and
            // the drawer is closed. So an open drawer always gives topOffset 0.
            bool isManuverPanelUsed = (this.maneuverPanel != null && Model.ApplicationModel.Instance.GuidanceMode && !isDrawerOpen);
            double topOffset = (isManuverPanelUsed) ? this.ManeuverPanel.GetVisibleHeight() : 0;
            // A fullscreen drawer hides the location bar, so its height is not taken off the map.
            double bottomOffset = (isDrawerFullscreen) ? 0 : this.LocationBar.GetVisibleHeight();

            double height = (widgetsOffset.Height - this.DrawerMenu.GetVisibleHeight() - topOffset - bottomOffset);
            double top = topOffset;

            if (height > 0)
            {
                widgetsOffset.Height = height;
            }
            else
            {
                widgetsOffset.Height = 0;
            }

            Rect mapRect = new Rect(new Point(0, top), widgetsOffset);

            // The map receives both the visible rect and the whole page size, plus the animation
            // duration given by the caller (default 0).
            this.RichMap.SetViewport(mapRect, rect, isFullScreen, animationDuration);

            // The cover is sized only while the drawer is open. topOffset is then 0, so its height
            // equals the map rect height; when the drawer is closed it collapses to 0.
            double coverHeight = ((isDrawerOpen) && (mapRect.Height > 0)) ? mapRect.Height - mapRect.Top : 0;
            this.MapCoverControl.Height = coverHeight;

            // Both helpers read the same drawer state, so they run after the viewport is set.
            SetupBatteryIconVerticalPosition();
            SetupRelativeTransformedCenter(isFullScreen, northUpTracking, isDrawerOpen);
        }

        /// <summary>
        /// Later checks override earlier ones, so northUpTracking wins over an open drawer.
        /// Example: not fullscreen gives 0.85; with the drawer open it becomes 0.55; with
        /// northUpTracking as well it ends at 0.5.
        /// </summary>
        private void SetupRelativeTransformedCenter(bool fullScreen, bool northUpTracking, bool drawerOpen)
        {
            var proportion = fullScreen
                             ? NOT_TRACKING_CENTER_PROPORTION
                             : TRACKING_CENTER_Y_PROPORTION;

            var position = new Point(0.5, proportion);

            if (drawerOpen)
            {
                position.Y = MINMAP_CENTER_Y_PROPORTION;
            }

            if (northUpTracking)
            {
                position.Y = NOT_TRACKING_CENTER_PROPORTION;
            }

            RichMap.SetRelativeTransformedCenter(position);
        }

        #endregion

        /// <summary>
        /// Hides the base FindName. When the page's own lookup returns null, the search falls back
        /// to DrawerMenuControl.
        /// </summary>
        public new object FindName(string name)
        {
            return base.FindName(name) ?? DrawerMenuControl.FindName(name);
        }

        /// <summary>
        /// The branches are checked in order, so an open drawer (margin -800) takes precedence.
        /// Next comes the landscape maneuver panel (panel height minus street-name height from
        /// AppResources), then the portrait route dashboard (its height). Otherwise the margin
        /// stays 0.
        /// </summary>
        private void SetupBatteryIconVerticalPosition()
        {
            var batteryTopMargin = 0d;
            bool isLandspace = FwUtils.IsLandscape(this.Orientation);
            bool isDrawerOpen = this.DrawerMenu.IsOpen();

            // Same rule as SetupMapViewport: the maneuver panel counts only if it exists, guidance
            // is on and the drawer is closed.
            bool isManuverPanelUsed = (this.maneuverPanel != null && Model.ApplicationModel.Instance.GuidanceMode && !isDrawerOpen);
            bool isMyRoutePanelUsed = (this.myRouteAssistanceDashboard != null && this.myRouteAssistanceDashboard.IsVisible());

            bool isLandspaceManuver = isLandspace && isManuverPanelUsed;
            bool isPortraitMyRoute = !isLandspace && isMyRoutePanelUsed;

            if (isDrawerOpen)
                batteryTopMargin = -800;
            else if (isLandspaceManuver)
                batteryTopMargin = AppResources.Get<double>("UI_ManeuverPanel_Height_Landscape") - AppResources.Get<double>("UI_ManeuverPanel_StreetName_Height_Landscape");
            else if(isPortraitMyRoute)
                batteryTopMargin = AppResources.Get<double>("UI_MyRouteDashboard_Height");

            this.RichMap.OffsetBatteryIconVerticalPosition(batteryTopMargin);
        }

        /// <summary>
        /// Updates the stored size and the planner height only; the map viewport is not recomputed
        /// here and waits for the next SetupMapViewport call.
        /// </summary>
        private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            pageSize = e.NewSize;
            RoutePlannerPanelControl.Height = pageSize.Height;
        }

        /// <summary>
        /// The drawer handlers and the tile handlers below all re-raise with the page as sender,
        /// pass the original args through, and do nothing when nobody has subscribed.
        /// </summary>
        private void OnStopNavigationButtonClicked(object sender, EventArgs e)
        {
            if (this.StopNavigationButtonClick != null)
            {
                this.StopNavigationButtonClick(this, e);
            }
        }

        private void OnStopMyRouteAssistanceButtonClicked(object sender, EventArgs e)
        {
            if (this.StopMyRouteAssistanceButtonClick != null)
            {
                this.StopMyRouteAssistanceButtonClick(this, e);
            }
        }

        private void OnSearchTileClick(object sender, EventArgs e)
        {
            if (this.SearchTileClick != null)
            {
                this.SearchTileClick(this, e);
            }
        }

        private void OnMyRouteTileClick(object sender, EventArgs e)
        {
            if (this.MyRouteTileClick != null)
            {
                this.MyRouteTileClick(this, e);
            }
        }

        private void OnSaveLocationTileClick(object sender, EventArgs e)
        {
            if (this.SaveLocationTileClick != null)
            {
                this.SaveLocationTileClick(this, e);
            }
        }

        private void OnFeedbackTileClick(object sender, EventArgs e)
        {
            if (this.FeedbackTileClick != null)
            {
                this.FeedbackTileClick(this, e);
            }
        }

        private void OnSignInTileClick(object sender, EventArgs e)
        {
            if (this.SignInTileClick != null)
            {
                this.SignInTileClick(this, e);
            }
        }

        private void OnUpgradeTileClick(object sender, EventArgs e)
        {
            if (this.UpgradeTileClick != null)
            {
                this.UpgradeTileClick(this, e);
            }
        }

        private void OnMyCarLocationTileClick(object sender, EventArgs e)
        {
            if (this.MyCarLocationTileClick != null)
            {
                this.MyCarLocationTileClick(this, e);
            }
        }

        /// <summary>
        /// The GestureEventArgs is passed on as the EventArgs of OutdoorAdsTileClick.
        /// </summary>
        private void OnOutdoorAdsWalletTileClick(object sender, GestureEventArgs e)
        {
            if (this.OutdoorAdsTileClick != null)
            {
                this.OutdoorAdsTileClick(this, e);
            }
        }

        /// <summary>
        /// Lazily created controls get the new orientation only if they already exist.
        /// CreateManeuverPanel and CreateAdvancedDashboard read this.Orientation when they build
        /// them later.
        /// </summary>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            PageOrientation orientation = e.Orientation;

            if (this.advancedDashboard != null)
            {
                this.advancedDashboard.Orientation = orientation;
            }

            if (this.maneuverPanel != null)
            {
                this.maneuverPanel.Orientation = orientation;
            }

            this.DrawerMenuControl.DashboardControl.Orientation = orientation;
            this.LocationBarControl.Orientation = orientation;
            this.RoutePlannerPanel.Orientation = orientation;
        }

        private void OnLocationBarTapped(object sender, GestureEventArgs e)
        {
            // Only a closed drawer is opened; tapping the bar while the drawer is open does
            // nothing.
            if (this.DrawerMenu.IsClosed())
            {
                this.DrawerMenu.Open(true);
            }
        }

        /// <summary>
        /// The cover has a nonzero height only while the drawer is open (see SetupMapViewport), so
        /// this tap closes the drawer.
        /// </summary>
        private void OnMapCoverTapped(object sender, GestureEventArgs e)
        {
            this.DrawerMenu.Close(true);
        }

        /// <summary>
        /// Manipulation events are forwarded so the drawer can be dragged from outside its own
        /// area.
        /// </summary>
        private void OnFeedFakeManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            this.DrawerMenu.FakeManipulationDelta(e);
        }

        private void OnFeedFakeManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            this.DrawerMenu.FakeManipulationCompleted(e);
        }

        private void UpdateAssistanceMenuTileGrid()
        {
            this.SearchTile.Visibility = Visibility.Visible;
            this.RecentsTile.Visibility = Visibility.Visible;
            this.FavoritesTile.Visibility = Visibility.Visible;
            // MyRouteTile is the only tile in this grid that depends on a service check; it shows
            // only when route assistance is supported.
            this.MyRouteTile.Visibility = (ApplicationContext.Services.MyRouteAvailability.IsSupported) ? Visibility.Visible : Visibility.Collapsed;
            this.SaveLocationTile.Visibility = Visibility.Visible;
            this.SettingsTile.Visibility = Visibility.Visible;
            this.ConnectionTile.Visibility = Visibility.Visible;
            this.MyCarLocationTile.Visibility = Visibility.Visible;
            this.AboutTile.Visibility = Visibility.Visible;
			this.FeedbackTile.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same visibility set as UpdateGuidanceMenuTileGrid: search, recents, favorites, route and
        /// car-location tiles are collapsed.
        /// </summary>
        private void UpdateMyRouteAssistanceMenuTileGrid()
        {
            this.SearchTile.Visibility = Visibility.Collapsed;
            this.RecentsTile.Visibility = Visibility.Collapsed;
            this.FavoritesTile.Visibility = Visibility.Collapsed;
            this.MyRouteTile.Visibility = Visibility.Collapsed;
            this.MyCarLocationTile.Visibility = Visibility.Collapsed;
            this.SaveLocationTile.Visibility = Visibility.Visible;
            this.SettingsTile.Visibility = Visibility.Visible;
            this.ConnectionTile.Visibility = Visibility.Visible;
            this.AboutTile.Visibility = Visibility.Visible;
            this.FeedbackTile.Visibility = Visibility.Visible;
        }

        private void UpdateGuidanceMenuTileGrid()
        {
            this.SearchTile.Visibility = Visibility.Collapsed;
            this.RecentsTile.Visibility = Visibility.Collapsed;
            this.FavoritesTile.Visibility = Visibility.Collapsed;
            this.MyRouteTile.Visibility = Visibility.Collapsed;
            this.MyCarLocationTile.Visibility = Visibility.Collapsed;
            this.SaveLocationTile.Visibility = Visibility.Visible;
            this.SettingsTile.Visibility = Visibility.Visible;
            this.ConnectionTile.Visibility = Visibility.Visible;
            this.AboutTile.Visibility = Visibility.Visible;
            this.FeedbackTile.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Appends the dashboard to the end of LayoutRoot and takes the page's current orientation
        /// at creation.
        /// </summary>
        private IAdvancedDashboard CreateAdvancedDashboard()
        {
            this.advancedDashboard = new AdvancedDashboard
            {
                Orientation = this.Orientation,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
            };

            LayoutRoot.Children.Add(this.advancedDashboard);

            return this.advancedDashboard;
        }

        /// <summary>
        /// Builds the dashboard once. It is placed in LayoutRoot either at advancedDashboard's
        /// index or by appending it to the end.
        /// </summary>
        private Controls.Interfaces.IMyRouteDashboard CreateMyRouteAssistanceDashboard()
        {
            if (this.myRouteAssistanceDashboard == null)
            {
                this.myRouteAssistanceDashboard = new MyRouteDashboard
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                };

                if ((this.myRouteAssistanceDashboard != null) && (LayoutRoot.Children.Contains(this.myRouteAssistanceDashboard as UIElement)))
                {
                    //Move to the same position that advsncedDashboard
                    int index = LayoutRoot.Children.IndexOf(this.advancedDashboard);
                    LayoutRoot.Children.Insert(index, this.myRouteAssistanceDashboard as UIElement);
                }
                else
                {
                    LayoutRoot.Children.Add(this.myRouteAssistanceDashboard as UIElement);
                }
            }

            return this.myRouteAssistanceDashboard;
        }

        /// <summary>
        /// If advancedDashboard is already in LayoutRoot, the panel is inserted at its index so it
        /// comes before the dashboard in the children; otherwise it is appended. On later calls it
        /// only refreshes the orientation.
        /// </summary>
        private IManeuverPanel CreateManeuverPanel()
        {
            if (this.maneuverPanel == null)
            {
                this.maneuverPanel = new ManeuverPanel
                {
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                    VerticalAlignment = System.Windows.VerticalAlignment.Top,
                    Orientation = this.Orientation,
                };

                if ((advancedDashboard != null) && LayoutRoot.Children.Contains(this.advancedDashboard))
                {
					LayoutRoot.Children.Insert(LayoutRoot.Children.IndexOf(this.advancedDashboard), this.maneuverPanel);
                }
                else
                {
					LayoutRoot.Children.Add(this.maneuverPanel);
                }
            }
            else
            {
                this.maneuverPanel.Orientation = this.Orientation;
            }

            return this.maneuverPanel;
        }

        /// <summary>
        /// The backing fields stay null until the lazy properties run. Layout code tests them
        /// directly to avoid creating the controls.
        /// </summary>
        private ManeuverPanel maneuverPanel;
        private AdvancedDashboard advancedDashboard;
        /// <summary>
        /// Holds the page size used by SetupMapViewport, set in the constructor and replaced on
        /// every SizeChanged.
        /// </summary>
        private Size pageSize;
    }
}
