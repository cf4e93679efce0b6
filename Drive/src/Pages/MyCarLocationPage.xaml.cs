/*
 * Code-behind for the car location page: it owns the drawer's data model, shows positioning status
 * and distance through it, and sizes the map viewport to the space the drawer leaves. The
 * constructor reads a first page size, builds the drawer model and waits for the map's first
 * nonzero layout to raise MapViewportReady. Drawer item clicks are passed on as the page's public
 * events. Slides, size changes and orientation changes all call UpdateMapViewport, which reads the
 * shared isPanning and pageSize fields to decide how tall the visible map area is.
 */
using System.Windows;
using System.Windows.Controls;
using Drive.Controls.Interfaces;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Shell;
using System;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Drive.Common.Enums;
using Nokia.CALTATO;
using Drive.Common.Assets.i18n;

namespace Drive.Pages
{
    public partial class MyCarLocationPage : ApplicationPage, IMyCarLocationPage
    {
        /// <summary>
        /// Set by ExecuteSlideAnimation: true while the drawer is slid out, so UpdateMapViewport
        /// gives the map the full page height.
        /// </summary>
        private bool isPanning;
        /// <summary>
        /// Used as the screen size for the map viewport; replaced with the new size on every
        /// SizeChanged.
        /// </summary>
        private Size pageSize;

        public MyCarLocationPage()
        {
            InitializeComponent();

            // Virtual screen page size. (Not in a resolution-aware manner)
            pageSize = ScreenResolutionHelper.GetVirtualPageSize(Orientation);

            // Setup panorama
            SetupPanoramaDrawer();

            // Update viewport when layout is updated.
            Map.RawMapControl.LayoutUpdated += OnMapLayoutUpdated;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Refresh before subscribing so the drawer shows the current status as soon as the
            // page appears, not only after the next change.
            RefreshPositioningStatus();
            ApplicationContext.Services.Positioning.StatusChanged += PositioningOnStatusChanged;
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Unsubscribed on leaving so status changes while the page is away don't reach it;
            // OnNavigatedTo subscribes again on return.
            ApplicationContext.Services.Positioning.StatusChanged -= PositioningOnStatusChanged;

            base.OnNavigatingFrom(e);
        }

        private void PositioningOnStatusChanged(object sender, EventArgs<PositioningStatus> eventArgs)
        {
            RefreshPositioningStatus();
        }

        private void RefreshPositioningStatus()
        {
            // The model can be null after OnMyCarLocationPanoramaDrawerItemChanged assigns an item
            // that isn't a MyCarLocationPanoramaDrawerModel.
            if (MyCarLocationData != null)
            {
                MyCarLocationData.RefreshPositioningStatus();
            }
        }

        /// <summary>
        /// Runs on every layout pass until the map reports a viewport with both width and height
        /// above zero; the handler then detaches itself, so MapViewportReady is raised at most once
        /// for this page instance.
        /// </summary>
        private void OnMapLayoutUpdated(object sender, EventArgs e)
        {
            var viewport = Map.Viewport;

            if (viewport.Width > 0 && Map.Viewport.Height > 0)
            {
                Map.RawMapControl.LayoutUpdated -= OnMapLayoutUpdated;

                if (MapViewportReady != null)
                {
                    MapViewportReady(this, new EventArgs());
                }
            }
        }

        public event RoutedEventHandler GetDirectionsItemClick;
        public event RoutedEventHandler PointMeThereItemClick;
        public event RoutedEventHandler DetailsItemClick;
        public event RoutedEventHandler ShareItemClick;
        public event RoutedEventHandler PinToStartItemClick;

        public event EventHandler MapViewportReady;


        public string Address
        {
            set { MyCarLocationData.Address = value; }
        }

        public Panel RootPanel
        {
            get { return LayoutRoot; }
        }

        /// <summary>
        /// true switches the pin item to its unpin title and subline, false to the pin texts.
        /// </summary>
        public bool IsPinnedToStart
        {
            set
            {
                MyCarLocationData.PinToStartTitle = value ? StringResources.wp_drive_myCarLocation_unpinFromStart_e0b : StringResources.wp7_drive_PinToStart;
                MyCarLocationData.PinToStartSubTitle = value ? StringResources.wp_drive_myCarLocation_unpinFromStartSubLine_e0a : StringResources.wp_drive_myCarLocation_pinToStartSubLine_e0c;
            }
        }

        public IRichMap Map
        {
            get { return MapControl; }
        }

        public Controls.PanoramaDrawer PanoramaDrawer
        {
            get { return MyCarLocationPanoramaDrawer; }
        }

        /// <summary>
        /// Created in SetupPanoramaDrawer and bound as the drawer's ItemsSource; the drawer item
        /// handler can replace it.
        /// </summary>
        public MyCarLocationPanoramaDrawerModel MyCarLocationData
        {
            get;
            private set;
        }

        public void ShowDisabledUI()
        {
            MyCarLocationData.Enabled = false;
            HideProgressBar();
        }

        public void ShowNormalUI()
        {
            MyCarLocationData.Enabled = true;
            HideProgressBar();
        }

        public void ShowSavingCarLocationUI()
        {
            ShowProgressBar();
        }

        /// <summary>
        /// Turns the meter count into a readable value and unit, then joins them with one space for
        /// the drawer text.
        /// </summary>
        public void SetDistanceToMyCarLocation(double meters)
        {
            GenericMeasure distanceMeasure = DistanceHelper.GetReadableDistanceMeasure(meters);
            MyCarLocationData.Distance = string.Format("{0} {1}", distanceMeasure.Value, distanceMeasure.Unit);
        }

        private void SetupPanoramaDrawer()
        {
            MyCarLocationData = new MyCarLocationPanoramaDrawerModel();

            MyCarLocationPanoramaDrawer.ItemsSource = MyCarLocationData;
            MyCarLocationPanoramaDrawer.Opened += OnDrawerOpened;
            MyCarLocationPanoramaDrawer.Closed += OnDrawerClosed;
        }

        /// <summary>
        /// The chevron image follows the drawer state: the down-pointing one while open, the plain
        /// one once closed.
        /// </summary>
        private void OnDrawerClosed(object sender, EventArgs e)
        {
            MyCarLocationData.ChevronPath = "/Assets/Images/Dashboard/chevron.png";
        }

        private void OnDrawerOpened(object sender, EventArgs e)
        {
            MyCarLocationData.ChevronPath = "/Assets/Images/Dashboard/chevron_down.png";
        }

        // Shows progress bar in GetAddress tile
        public void ShowProgressBar()
        {
            MyCarLocationData.ReverseGeocoding = Visibility.Visible;
        }

        // Hides progress bar in GetAddress tile
        public void HideProgressBar()
        {
            MyCarLocationData.ReverseGeocoding = Visibility.Collapsed;
        }

        public void SlideInPanoramaDrawer()
        {
            ExecuteSlideAnimation(false);
        }

        public void SlideOutPanoramaDrawer()
        {
            ExecuteSlideAnimation(true);
        }

        /// <summary>
        /// The map area is the page size minus the drawer's visible height, clamped at zero; while
        /// panning the drawer isn't subtracted. For example, an 800 high page with a 153 high
        /// visible drawer gives a 647 high rect at the origin, or 800 while panning. The full page
        /// size is still passed as the screen size.
        /// </summary>
        public void UpdateMapViewport(double animationDuration = 0.0)
        {
            Size screenSize = pageSize;
            Size mapSize = screenSize;

            double drawerVisibleHeight = isPanning ? 0 : PanoramaDrawer.VisibleHeight;

            double calculatedHeight = mapSize.Height - drawerVisibleHeight;

            if (calculatedHeight > 0)
            {
                mapSize.Height = calculatedHeight;
            }
            else
            {
                mapSize.Height = 0;
            }

            var mapViewRect = new Rect(new Point(0, 0), mapSize);
            Map.SetViewport(mapViewRect, screenSize, isPanning, animationDuration);
        }

        private void OnMyCarLocationPanoramaDrawerItemChanged(object sender, object e)
        {
            MyCarLocationData = e as MyCarLocationPanoramaDrawerModel;
        }

        private void OnPointMeThereItemClicked(object sender, RoutedEventArgs e)
        {
            if (PointMeThereItemClick != null)
            {
                PointMeThereItemClick(sender, e);
            }
        }

        private void OnGetDirectionsItemClicked(object sender, RoutedEventArgs e)
        {
            if (GetDirectionsItemClick != null)
            {
                GetDirectionsItemClick(sender, e);
            }
        }

        private void OnDetailsItemClicked(object sender, RoutedEventArgs e)
        {
            if (DetailsItemClick != null)
            {
                DetailsItemClick(sender, e);
            }
        }

        private void OnShareItemClicked(object sender, RoutedEventArgs e)
        {
            if (ShareItemClick != null)
            {
                ShareItemClick(sender, e);
            }
        }

        private void OnPinToStartItemClicked(object sender, RoutedEventArgs e)
        {
            if (PinToStartItemClick != null)
            {
                PinToStartItemClick(sender, e);
            }
        }

        /// <summary>
        /// hide true animates from 0 to the drawer's visible height, false from that height back to
        /// 0. isPanning is set first so the viewport update at the end already uses the new state.
        /// </summary>
        private void ExecuteSlideAnimation(bool hide)
        {
            isPanning = hide;

            double slideHeightFrom;
            double slideHeightTo;

            if (hide)
            {
                slideHeightFrom = 0;
                slideHeightTo = MyCarLocationPanoramaDrawer.VisibleHeight;
            }
            else
            {
                slideHeightFrom = MyCarLocationPanoramaDrawer.VisibleHeight;
                slideHeightTo = 0;
            }

            // Stop then Begin restarts the storyboard with the new From, To and Duration, even if
            // a slide is still running.
            SlideStoryboard.Stop();
            // The duration comes from the UI_Animation_Duration resource, read as milliseconds.
            SlideYAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(AppResources.Get<double>("UI_Animation_Duration")));
            SlideYAnimation.From = slideHeightFrom;
            SlideYAnimation.To = slideHeightTo;
            SlideStoryboard.Begin();

            // Update viewport without animation since we are animating already.
            UpdateMapViewport(0.0);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Later viewport updates, including slides, use this measured size instead of the
            // constructor's estimate.
            pageSize = e.NewSize;
            UpdateMapViewport(0.0);
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Tested as a flag so every portrait variant matches; all other orientations take the
            // landscape height.
            if ((e.Orientation & PageOrientation.Portrait) == PageOrientation.Portrait)
            {
                PanoramaDrawer.VisibleItemHeight = 153.0;
            }
            else
            {
                PanoramaDrawer.VisibleItemHeight = 100.0;
            }

            // The drawer height changed, so the map viewport is recomputed.
            UpdateMapViewport(0.0);
        }
    }
}
