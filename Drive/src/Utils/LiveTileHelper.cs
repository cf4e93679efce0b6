/*
 * Keeps the pinned commute tile in step with route and traffic state, either on demand or from a
 * five-minute UI timer. Each update walks a fixed chain of checks: feature support, tile presence,
 * user setting, data connection, positioning, a current position and a suggested commute. It stops
 * at the first check that fails and leaves a removed, cleared or status-only tile. Only timer
 * ticks may ask the route service to refresh traffic first.
 */
using System;
using System.Device.Location;
using Drive.Common.Utils;
using Drive.FrameworkExtensions;
using Drive.Services.Interfaces;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using System.Linq;
using Drive.Common.Entities;
using Nokia.CALTATO;
using System.Windows.Threading;

namespace Drive.Utils
{
    public class LiveTileHelper
    {
        private static readonly TimeSpan PERIODIC_UPDATE_INTERVAL = TimeSpan.FromMinutes(5);

        private static DispatcherTimer updateTimer;

        /// <summary>
        /// Pins the commute tile with its empty content. Any exception from ShellTile.Create is
        /// swallowed, so a failed pin leaves no tile and reports nothing.
        /// </summary>
        public static void CreateEmptyTile()
        {
            try
            {
                ShellTile.Create(new Uri("/_default?view=myroute", UriKind.Relative), MyRouteTileHelper.EmptyTileData, true);
            }
            catch
            {
            }
        }

        public static void UpdateLiveTile(bool canUpdateTraffic = false)
        {
            IAppSettingsService appSettings = ApplicationContext.Services.AppSettings;
            IMyRouteService myRoute = ApplicationContext.Services.MyRoute;
            IMyRouteAvailabilityService myRouteAvailability = ApplicationContext.Services.MyRouteAvailability;
            IPositioningService positioning = ApplicationContext.Services.Positioning;

            if (!myRouteAvailability.IsSupported)
            {
                MyRouteTileHelper.RemoveCommuteTile();
                return;
            }
            // Updates never create the tile; if it is not pinned, the method returns here without
            // doing anything.
            ShellTile tile = MyRouteTileHelper.FindCommuteTile();
            if (tile == null)
            {
                return;
            }

            bool isDataConnection = (myRouteAvailability.State != MyRouteAvailabilityState.Available_Offline);
            if (!appSettings.MyRouteUserEnabled || !isDataConnection || !positioning.Enabled)
            {
                // Zero times and null traffic, with the three flags telling the tile which
                // condition failed.
                FlipTileData tileData = MyRouteTileHelper.CreateTileData(TimeSpan.Zero, TimeSpan.Zero, false, null, null, isDataConnection, positioning.Enabled, appSettings.MyRouteUserEnabled);
                tile.Update(tileData);
                return;
            }
            var position = positioning.Position;
            if (position == null)
            {
                MyRouteTileHelper.ClearCommuteTile();
                return;
            }
            ICommute commute = myRoute.SuggestCommutes(position.ToNMAACoordinates(), DateTime.Now.ToUnixTimestamp()).FirstOrDefault();
            if (commute == null)
            {
                MyRouteTileHelper.ClearCommuteTile();
                return;
            }
            Action updateTile = () =>
                {
                    // Only the first three tracks are considered, with non-blocking ones sorted
                    // first and then the shortest estimate. For example, A blocking 10 min, B 20
                    // min, C 15 min and D 5 min picks C, since D is past the third track.
                    ITrack track = commute.Tracks.Take(3).OrderBy(x => x.IsBlocking).ThenBy(x => x.EstimatedTime).FirstOrDefault();
                    if (track == null)
                    {
                        return;
                    }
                    IEnumerable<TrafficInfo> trafficInfos = null;
                    if (myRoute.HasValidTraffic(commute))
                    {
                        trafficInfos = track.TrafficLevelGraph.Select(x => new TrafficInfo((uint)x.Level, x.PercentLength));
                    }
                    FlipTileData tileData = MyRouteTileHelper.CreateTileData(
                        track.EstimatedTime, track.TravelTime, track.IsBlocking,
                        commute.DestinationName, trafficInfos,
                        true, true, true);
                    tile.Update(tileData);
                };
            var updateAction = updateTile;
            // Redraws now when traffic is already valid or fetching is not allowed. Otherwise it
            // redraws after UpdateTraffic, with both the success and the error callback redrawing,
            // so the tile is updated either way.
            if (myRoute.HasValidTraffic(commute) || !canUpdateTraffic)
            {
                updateAction();
            }
            else
            {
                myRoute.UpdateTraffic(commute, date => updateAction(), error => updateAction(), false);
            }
        }

        /// <summary>
        /// Each call stores a new timer in the shared field, so calls should alternate with
        /// StopPeriodicTileUpdate, which only stops the timer currently stored.
        /// </summary>
        public static void StartPeriodicTileUpdate()
        {
            updateTimer = new DispatcherTimer();
            updateTimer.Interval = PERIODIC_UPDATE_INTERVAL;
            updateTimer.Tick += OnUpdateTimerTick;
            updateTimer.Start();
        }

        public static void StopPeriodicTileUpdate()
        {
            if (updateTimer != null)
            {
                updateTimer.Tick -= OnUpdateTimerTick;
                updateTimer.Stop();
                updateTimer = null;
            }
        }

        private static void OnUpdateTimerTick(object sender, EventArgs e)
        {
            UpdateLiveTile(true);
        }
    }
}
