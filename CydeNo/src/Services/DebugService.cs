/*
 * Drives the debug overlays chosen in the application settings: the host's frame-rate,
 * cache-visualisation and redraw-region counters, plus a memory and location readout drawn as red
 * text on the current page. StartService and CheckCounters copy the settings onto the host and
 * then call EnableMemoryCounters. That method either starts a two-second DispatcherTimer that
 * refreshes the readout, or stops it and removes the text. EnsureMemoryBlock places the one shared
 * TextBlock into the current page's root grid, and Current holds the last constructed instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using CydeNo.OneWorld;
using CydeNo.UIComponents;

namespace CydeNo.Services
{
    /// <summary>
    /// This service provides facility to enable debug counters
    /// </summary>
    public class DebugService : IApplicationService
    {
        #region Constructor

        /// <summary>
        /// Creates the service and registers it as the current instance
        /// </summary>
        public DebugService()
        {
            // Each construction replaces the static instance, so Current refers to the most
            // recently created service.
            Current = this;
        }
        #endregion

        #region Properties

        #region Public

        /// <summary>
        /// Gets the singleton instance of this class
        /// </summary>
        /// <value>
        /// The current.
        /// </value>
        public static DebugService Current
        {
            get;
            private set;
        }

        private static ILocationSource LocationSource
        {
            get
            {
                // Only a location source wrapped in a LocationProvider on the shared map is
                // reachable; any other source, or no map, gives null, which stops the readout from
                // updating.
                if (MapService.Current != null && MapService.Current.MapControl != null && MapService.Current.MapControl.LocationSource is LocationProvider)
                    return (MapService.Current.MapControl.LocationSource as LocationProvider).LocationSource;
                return null;
            }
        }
        #endregion

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="context">The context.</param>
        public void StartService(ApplicationServiceContext context)
        {
            // Applying the settings at start makes the counters follow the stored settings from
            // launch without a separate call.
            CheckCounters();
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void StopService()
        {

        }

        private DispatcherTimer memoryTimer;

        /// <summary>
        /// One TextBlock is reused across pages; its Name lets FindName locate it on a page.
        /// </summary>
        private readonly TextBlock memoryBlock = new TextBlock() { Name = "MemoryBlock", VerticalAlignment = VerticalAlignment.Top, Height = 100, Foreground = new SolidColorBrush(Colors.Red), TextWrapping = TextWrapping.Wrap  };

        /// <summary>
        /// Enables the memory counters.
        /// </summary>
        public void EnableMemoryCounters()
        {
            if (SettingsService.Current.ApplicationSettings.DebugMemoryCounter)
            {
                // Placeholders in order: app memory in use, peak, device total, app limit, map
                // zoom, horizontal accuracy with two decimals, location status, and whether the
                // map is tracking.
                string status = "C: {0} P: {1} T: {2} A: {3} Z: {4}, HA: {5:0.00}, GPS: {6}, Tracking: {7}";
                // The timer is created once; further calls while the setting stays on only
                // re-attach the text block to the current page.
                if (memoryTimer == null)
                {
                    memoryTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
                    memoryTimer.Tick += (s, e) =>
                    {
                        // Forcing a collection before sampling makes the in-use figure reflect
                        // live objects rather than uncollected garbage.
                        GC.Collect();
                        // Byte counts are divided twice by 1024 with integer division, so
                        // 157286400 bytes shows as 150 and any remainder is dropped.
                        long total = (long)DeviceExtendedProperties.GetValue("DeviceTotalMemory") / 1024 / 1024;

                        // App Used Memory
                        long appUsed = DeviceStatus.ApplicationCurrentMemoryUsage / 1024 / 1024;
                        // Max memory used by App from startup
                        long appPeak = DeviceStatus.ApplicationPeakMemoryUsage / 1024 / 1024;
                        // Max memory allowed for App
                        long appMax = DeviceStatus.ApplicationMemoryUsageLimit / 1024 / 1024;
                        // Control Zoom level
                        double zoomLevel = MapService.Current != null && MapService.Current.MapControl != null ? Math.Round(MapService.Current.MapControl.ZoomLevel, 2) : 0;

                        var mb = EnsureMemoryBlock();
                        // The text is refreshed only when a page provides the block and a location
                        // source is available; otherwise the previous text stays.
                        if (mb != null && LocationSource != null)
                        {
                            mb.Text = string.Format(CultureInfo.InvariantCulture,
                                status, appUsed, appPeak, total, appMax, zoomLevel, LocationSource.Location.HorizontalAccuracy, LocationSource.Status.ToString(),
                                 MapService.Current != null && MapService.Current.MapControl != null && MapService.Current.MapControl.IsTracking);
                        }
                    };
                    memoryTimer.Start();
                }

                EnsureMemoryBlock();
            }
            else
            {
                if (memoryTimer != null)
                {
                    memoryTimer.Stop();
                    // Clearing the field lets a later enable create and start a fresh timer.
                    memoryTimer = null;
                }

                // remove the block
                var frame = Application.Current.GetCurrentPage();
                if (frame == null) return;
                // The block is found by name on the current page only; if it sits on another page,
                // it stays there.
                var memoryBlock = frame.FindName("MemoryBlock") as TextBlock;
                if (memoryBlock == null) return;
                var overlayFrame = memoryBlock.Parent as Grid;
                if (overlayFrame == null) return;
                overlayFrame.Children.Remove(memoryBlock);
            }
        }

        /// <summary>
        /// Checks the fps and memory counter.
        /// </summary>
        public void CheckCounters()
        {
            Application.Current.Host.Settings.EnableFrameRateCounter = SettingsService.Current.ApplicationSettings.DebugFpsCounter;
            Application.Current.Host.Settings.EnableCacheVisualization = SettingsService.Current.ApplicationSettings.DebugCacheVisualisation;
            Application.Current.Host.Settings.EnableRedrawRegions = SettingsService.Current.ApplicationSettings.DebugRedrawRegions;
            EnableMemoryCounters();
        }
        #endregion



        private TextBlock EnsureMemoryBlock()
        {
            var frame = Application.Current.GetCurrentPage();
            if (frame == null) { return null; }
            var existingBlock = frame.FindName("MemoryBlock") as TextBlock;
            if (existingBlock != null)
            {
                return existingBlock;
            }
            
            // The block goes into the first Grid named LayoutRoot or ArPageLayoutRoot among the
            // page's visual children; a page with neither gets no readout.
            var root =
                    (from child in Helper.GetVisualChildren(frame).ToList().OfType<Grid>()
                     where child.Name.Equals("LayoutRoot") || child.Name.Equals("ArPageLayoutRoot")
                     select child).FirstOrDefault();

            if (root == null) { return null; }
            // Attaching is queued on the dispatcher, so the block returned below may not be in the
            // tree yet; it is detached from its old grid first because an element can have only
            // one parent.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var overlayFrame = memoryBlock.Parent as Grid;
                if (overlayFrame != null)
                {
                    overlayFrame.Children.Remove(memoryBlock);
                }

                root.Children.Add(memoryBlock);
            });

            return memoryBlock;

        }
        #endregion
    }
}
