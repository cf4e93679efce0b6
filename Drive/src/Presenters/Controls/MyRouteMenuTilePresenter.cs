/*
 * Keeps a drawer-menu tile filled with a suggested commute: travel time, estimated time,
 * destination and a warning level. Refreshes happen only while the feature is supported and the
 * drawer menu is open. Opening the menu, or navigating back to the page with it already open,
 * refreshes the tile at once and starts a five-minute timer. Closing the menu, navigating away or
 * removal from the journal stops the timer. Each refresh is skipped while route storage is
 * synchronizing, and each refresh turns storage sync off while it collects data. The tile then
 * switches between a content state and an icon state.
 */
using System;
using System.Linq;
using System.Windows.Threading;

using Drive.Common.Controls;

using Drive.Controls;
using Drive.Entities;
using Drive.FrameworkExtensions;

using Drive.Pages;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;

using Nokia.CALTATO;
using System.Device.Location;
using Microsoft.Phone.Controls;

using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Drive.Presenters.Controls
{
    public class MyRouteMenuTilePresenter
    {
        /// <summary>
        /// A track counts as a traffic alert when its estimated time exceeds its travel time by
        /// more than this many minutes.
        /// </summary>
        private const int TRAFFIC_ALERT_TIME_DIFF = 5; /*min*/
        private const int UPDATE_PERIOD_MIN = 5;

        private IMyRouteService myRoute;
        private IMyRouteAvailabilityService myRouteAvailability;
        private IAppSettingsService appSettings;
        private IPositioningService positioning;
        private MenuTile myRouteMenuTile;
        private DispatcherTimer updateTimer;
        private MyRouteMenuTileContent menuTileContent;
        private INavigationPage page;

        public MyRouteMenuTilePresenter(INavigationPage page)
        {
            this.appSettings = ApplicationContext.Services.AppSettings;
            this.myRoute = ApplicationContext.Services.MyRoute;
            this.myRouteAvailability = ApplicationContext.Services.MyRouteAvailability;
            this.positioning = ApplicationContext.Services.Positioning;
            this.myRouteMenuTile = page.MyRouteMenuTile;
            this.page = page;

            menuTileContent = new MyRouteMenuTileContent();
            myRouteMenuTile.Content = menuTileContent;

            updateTimer = new DispatcherTimer();
            updateTimer.Interval = TimeSpan.FromMinutes(UPDATE_PERIOD_MIN);
            updateTimer.Tick += OnUpdateTimerTicked;

            page.DrawerMenu.Opened += OnMenuOpened;
            page.DrawerMenu.Closed += OnMenuClosed;
            page.NavigatedFrom += OnNavigatedFrom;
            page.NavigatedTo += OnNavigatedTo;
            page.RemovedFromJournal += OnRemovedFromJournal;
            page.OrientationChanged += OnOrientationChanged;
        }

        #region Handlers

        /// <summary>
        /// Passes only the landscape flag on to the tile content.
        /// </summary>
        private void UpdateOrientation(PageOrientation orientation)
        {
            bool isLandscape = orientation.IsLandscape();

            menuTileContent.UpdateOrientation(isLandscape);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Refreshes once straight away, unless storage is syncing, because the timer's first tick
        /// comes only a full period after Start.
        /// </summary>
        private void StartPeriodicUpdate()
        {
            if (!ApplicationContext.Services.MyRouteStorage.IsSynchronizing)
            {
                UpdateTile();
            }

            updateTimer.Start();
        }

        private void StopPeriodicUpdate()
        {
            // Stops only a running timer. The menu-closed, navigated-from and journal-removed
            // handlers can therefore all call this, in any order.
            if (updateTimer != null && updateTimer.IsEnabled)
            {
                updateTimer.Stop();
            }
        }

        #endregion Public API

        #region Private API

        private void OnUpdateTimerTicked(object sender, EventArgs e)
        {
            if (!ApplicationContext.Services.MyRouteStorage.IsSynchronizing)
            {
                UpdateTile();
            }
        }

        /// <summary>
        /// Offline, GPS off or user-disabled returns the defaults with HasCommute false, so the
        /// tile can still show those states. IsOnline is true for every availability state except
        /// Available_Offline.
        /// </summary>
        private MyRouteMenuTileInfo CollectMyRouteTileInfo()
        {
            MyRouteMenuTileInfo info = new MyRouteMenuTileInfo()
            {
                TravelTime = TimeSpan.Zero,
                EstimatedTime = TimeSpan.Zero,
                Warning = WarningLevel.None,
                DestinationName = null,
                HasCommute = false,
                IsOnline = myRouteAvailability.State != MyRouteAvailabilityState.Available_Offline,
                GPSEnabled = positioning.Enabled,
                IsUserEnabled = appSettings.MyRouteUserEnabled
            };

            if (!info.IsOnline || !info.GPSEnabled || !info.IsUserEnabled)
            {
                return info;
            }

            var position = positioning.Position;
            if (position != null)
            {
                var commute =
                    myRoute.SuggestCommutes(position.ToNMAACoordinates(), DateTime.Now.ToUnixTimestamp()).FirstOrDefault();

                if (commute != null)
                {
                    // Only the first three tracks are considered. Non-blocking tracks sort first
                    // because false orders before true, then the lowest estimated time wins.
                    // Example: A blocking at 20 min, B at 30 min and C at 25 min gives C.
                    var track = commute.Tracks
                        .Take(3)
                        .OrderBy(x => x.IsBlocking)
                        .ThenBy(x => x.EstimatedTime)
                        .FirstOrDefault();

                    if (track != null)
                    {
                        info.TravelTime = track.TravelTime;
                        info.EstimatedTime = track.EstimatedTime;
                        info.DestinationName = commute.DestinationName;
                        // The comparison is strictly greater. Example: travel 20 min and estimated
                        // 26 min is 6 > 5, so an alert; estimated 25 min is exactly 5, so no
                        // alert.
                        bool isTrafficAlert = (info.EstimatedTime.TotalMinutes - info.TravelTime.TotalMinutes) > TRAFFIC_ALERT_TIME_DIFF;

                        WarningLevel warning = WarningLevel.None;
                        // A blocking track gives High even when the delay would also count as an
                        // alert.
                        if (track.IsBlocking)
                        {
                            warning = WarningLevel.High;
                        }
                        else if (isTrafficAlert)
                        {
                            warning = WarningLevel.Medium;
                        }

                        info.Warning = warning;
                        info.HasCommute = true;
                        info.Commute = commute;
                    }
                }
            }

            return info;
        }

        private void UpdateTile()
        {
            // Sync stays off from collection through the tile update and is switched back on at
            // the end of this method.
            ApplicationContext.Services.MyRouteStorage.IsSyncAllowed = false;

            var info = CollectMyRouteTileInfo();

            menuTileContent.Update(info);

            // The content state shows either a commute or a reason for having none (offline, no
            // GPS, disabled). The icon state is left for the case where everything is enabled but
            // no commute was found.
            if (info.HasCommute || !info.IsOnline || !info.GPSEnabled || !info.IsUserEnabled)
            {
                Deferred.Execute(() =>
                {
                    VisualStateManager.GoToState(myRouteMenuTile, VisualStateName.ContentVisible, false);
                });
                if (info.HasCommute)
                {
                    // When traffic is updated, the callback collects everything again rather than
                    // reusing info, and stamps the result with the update time.
                    myRoute.UpdateTraffic(info.Commute, (updateTime) =>
                    {
                        var localInfo = CollectMyRouteTileInfo();
                        localInfo.TrafficUpdateTimestamp = updateTime;
                        menuTileContent.Update(localInfo);
                    }, null, false);
                }
            }
            else
            {
                Deferred.Execute(() =>
                {
                    VisualStateManager.GoToState(myRouteMenuTile, VisualStateName.IconVisible, false);
                });
            }

            ApplicationContext.Services.MyRouteStorage.IsSyncAllowed = true;
        }

        private void OnMenuClosed(object sender, EventArgs e)
        {
            StopPeriodicUpdate();
        }

        private void OnMenuOpened(object sender, EventArgs e)
        {
            // If the feature is unsupported, the timer never starts and the tile is never
            // refreshed.
            if (myRouteAvailability.IsSupported)
            {
                StartPeriodicUpdate();
            }
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // This covers returning to the page while the drawer is already open. The availability
            // check runs first, before the tile is refreshed.
            if (myRouteAvailability.IsSupported && page.DrawerMenu.IsOpen())
            {
                myRouteAvailability.ExecuteAvailabilityCheck();
                StartPeriodicUpdate();
            }
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            StopPeriodicUpdate();
        }

        private void OnRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            StopPeriodicUpdate();
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            UpdateOrientation(e.Orientation);
        }

        #endregion
    }
}
