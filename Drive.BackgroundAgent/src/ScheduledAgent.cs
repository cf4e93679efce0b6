/*
 * Runs one refresh of a pinned commute live tile. When a commute tile exists and the device is
 * online, with MyRoute enabled and location not denied, it gets the current position, asks MyRoute
 * for the best commute, requests fresh traffic and draws the chosen track on the tile. The
 * position comes either from the watcher's cached value or from its first PositionChanged event.
 * Traffic results arrive through TrafficUpdated while a one-second timer keeps calling Poll. A
 * 20-second cancellation timer ends any run still going, and every path past the tile check ends
 * in OnComplete, which stops the timers, records run statistics and calls NotifyComplete.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Device.Location;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Drive.Common.Entities;
using Drive.Common.Utils;
using Drive.Services.Interfaces;
using Drive.Services;
using Nokia.MyRouteAgent;

namespace Drive.BackgroundAgent
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        private readonly TimeSpan MaxRunTime;
        private readonly IMyRoute myRoute;
        private readonly GeoCoordinateWatcher geoWatcher;
        private readonly INetworkInfoService networkService;
        private readonly Statistics statistics;

        /// <summary>
        /// Created on the dispatcher in the constructor but started only once a traffic request is
        /// issued; it then calls myRoute.Poll every second until OnComplete stops it.
        /// </summary>
        private DispatcherTimer timer;
        private DispatcherTimer cancellationTimer;
        /// <summary>
        /// Set by ProcessLocation and read later by SuggestedTrack and the traffic callback;
        /// OnComplete resets it to null after statistics are written.
        /// </summary>
        private ICommute suggestedCommute;

        /// <summary>
        /// Tracks the single outstanding traffic request so a timeout can cancel it by id; both
        /// fields are reset when the result arrives or the request is cancelled.
        /// </summary>
        private bool isTrafficRequestOngoing;
        private uint currentTrafficRequestId;

        /// <summary>
        /// False when no commute tile exists or the application id can't be read; OnInvoke then
        /// finishes at once and UpdateTrafficNow refuses to start a request.
        /// </summary>
        private bool shouldBeRun;

        static ScheduledAgent()
        {
            Deployment.Current
             .Dispatcher
             .BeginInvoke(() =>
             {
                 // Subscribe to the managed exception handler
                 Application.Current.UnhandledException += UnhandledException;
             });
        }

        public ScheduledAgent()
        {
            MaxRunTime = TimeSpan.FromSeconds(20);
            myRoute = MyRoute.Instance();
            geoWatcher = new GeoCoordinateWatcher();
            networkService = new NetworkInfoService();
            statistics = new Statistics();

            shouldBeRun = MyRouteTileHelper.FindCommuteTile() != null;
            if (shouldBeRun == false)
                 return;

            string applicationId = default(string);
            try
            {
                 // A failure here is recorded as a Failure run right away, before statistics are
                 // initialized, and the agent stays inactive.
                 applicationId = ApplicationHelper.ApplicationId;
            }
            catch (Exception)
            {
                 shouldBeRun = false;
                 statistics.OnBackgroundAgentFinished(RunResult.Failure, null);
                 return;
            }

            string route = @"C:\Data\Users\DefApps\AppData\" + applicationId + @"\Local\MyRoute\";
            myRoute.Initialize(route);
            myRoute.TrafficUpdated += OnTrafficUpdated;

            geoWatcher.PositionChanged += OnPositionChanged;

            // Queued with BeginInvoke, so the timers are assigned only when the dispatcher runs
            // this block, not before the constructor returns.
            DispatcherInvoke(() =>
            {
                cancellationTimer = new DispatcherTimer() { Interval = MaxRunTime };
                cancellationTimer.Tick += CancelBackgroundOperation;
                cancellationTimer.Start();

                timer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(1) };
                timer.Tick += (sender, e) => myRoute.Poll();

                // Saves the raised killed counter now, so it stays raised if the agent is
                // terminated before finishing.
                statistics.InitializeRunStatisticsOnStartup();
            });
       }

       /// <summary>
       /// Unhooks itself first so a second tick does nothing, cancels any pending traffic request
       /// by id, and reports Failure.
       /// </summary>
       private void CancelBackgroundOperation(object sender, EventArgs e)
       {
            // Kill the background agent if it runs too long
            cancellationTimer.Tick -= CancelBackgroundOperation;
            if (isTrafficRequestOngoing)
                 CancelTrafficRequest(currentTrafficRequestId);

            OnComplete(RunResult.Failure);
       }

       // Code to execute on Unhandled Exceptions
       private static void UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
       {
            // Without a debugger the handler does nothing and leaves the exception unhandled.
            if (Debugger.IsAttached)
            {
                 // An unhandled exception has occurred; break into the debugger
                 Debugger.Break();
            }
       }

        protected override void OnInvoke(ScheduledTask task)
        {
            // An inactive agent finishes without touching the tile or statistics.
            if (shouldBeRun == false)
            {
                DispatcherInvoke(NotifyComplete);
                return;
            }

            // The error tile receives the three condition flags, and the run counts as
            // TrafficNotUpdated rather than Failure.
            if (!IsOnline || !IsMyRouteEnabled || !IsGPSEnabled)
            {
                UpdateErrorTile();
                OnComplete(RunResult.TrafficNotUpdated);
                return;
            }

            // A known cached position is used at once; otherwise the watcher is started and
            // OnPositionChanged continues the run. If no position ever arrives, the cancellation
            // timer ends it.
            if (geoWatcher.Position.Location != null && !geoWatcher.Position.Location.IsUnknown)
                ProcessLocation(geoWatcher.Position.Location);
            else
                geoWatcher.Start();
        }

       private void ProcessLocation(GeoCoordinate location)
       {
            var geoLocation = new GeoCoordinates(location.Latitude, location.Longitude);
            suggestedCommute = myRoute.SuggestCommutes(geoLocation, DateTime.Now.ToUnixTimestamp()).FirstOrDefault();

            // With a commute but no connection, the tile still shows the commute's stored track
            // and the run ends; with no commute, the tile is cleared.
            if (suggestedCommute != null && networkService.IsConnectionAvaliable())
            {
                UpdateTraffic(suggestedCommute, geoLocation);
            }
            else if (suggestedCommute != null)
            {
                UpdateTile(suggestedCommute, SuggestedTrack, true);
                OnComplete(RunResult.TrafficNotUpdated);
            }
            else
            {
                MyRouteTileHelper.ClearCommuteTile();
                OnComplete(RunResult.TrafficNotUpdated);
            }
       }

       private void OnPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
       {
            // Unsubscribing and stopping first means only the first reported position is
            // processed.
            geoWatcher.PositionChanged -= OnPositionChanged;
            geoWatcher.Stop();
            ProcessLocation(e.Position.Location);
       }

        private ITrack SuggestedTrack
        {
            get
            {
                // Among the first three tracks, non-blocking ones sort ahead of blocking ones
                // (false before true), then by estimated time. Example: A blocking at 10 min, B
                // clear at 15, C clear at 12 gives C. Returns null when there are no tracks.
                return suggestedCommute.Tracks
                                       .Take(3)
                                       .OrderBy(x => x.IsBlocking)
                                       .ThenBy(x => x.EstimatedTime)
                                       .FirstOrDefault();
            }
        }

        private void UpdateTraffic(ICommute commute, GeoCoordinates location)
        {
            statistics.SaveTrackLengthParameters(SuggestedTrack);

            var updateCommute = new Action(() => UpdateTrafficNow(commute));
            DispatcherInvoke(updateCommute);
        }

        private void OnTrafficUpdated(object sender, ITrafficUpdatedArgs e)
        {
            isTrafficRequestOngoing = false;
            currentTrafficRequestId = 0;
            // The tile's traffic flag reflects whether MyRoute reported an error, while the run
            // result is TrafficUpdated in either case.
            UpdateTile(suggestedCommute, SuggestedTrack, e.Error == MyRouteError.None);
            // Stopping it here keeps a late tick from marking this finished run as a Failure.
            cancellationTimer.Stop();
            OnComplete(RunResult.TrafficUpdated);
        }

        private void UpdateTrafficNow(ICommute commute)
        {
            if (!shouldBeRun)
            {
                OnComplete(RunResult.TrafficNotUpdated);
                return;
            }

            statistics.OnCommuteUpdateStarting(commute);

            // The returned id is kept so CancelBackgroundOperation can cancel this request.
            currentTrafficRequestId = myRoute.UpdateTraffic(commute);
            isTrafficRequestOngoing = true;

            DispatcherInvoke(timer.Start);
        }

        private void CancelTrafficRequest(uint requestId)
        {
            myRoute.CancelTraffic(requestId);

            isTrafficRequestOngoing = false;
            currentTrafficRequestId = 0;
        }

        private void UpdateTile(ICommute comute, ITrack track, bool trafficUpdated)
        {
            var tile = MyRouteTileHelper.FindCommuteTile();
            if (tile == null || track == null) return;

            // Track data is copied into locals before dispatching, so the queued lambda does not
            // read suggestedCommute, which OnComplete may already have cleared when it runs.
            var trackColors = track.TrafficLevelGraph.Select(x => new TrafficInfo((uint)x.Level, x.PercentLength)).ToArray();
            var estimatedTime = track.EstimatedTime;
            var travelTime = track.TravelTime;
            var isBlocking = track.IsBlocking;
            var destinationName = comute.DestinationName;

            DispatcherInvoke(() =>
            {
               try
               {
                   FlipTileData data = MyRouteTileHelper.CreateTileData(estimatedTime, travelTime, isBlocking, destinationName, trackColors, true, true, true);
                   tile.Update(data);
               }
               catch (OutOfMemoryException)
               {
                   // If building the tile data runs out of memory, the tile falls back to empty
                   // data.
                   tile.Update(MyRouteTileHelper.EmptyTileData);
               }
            });
        }

        private void UpdateErrorTile()
        {
             var tile = MyRouteTileHelper.FindCommuteTile();
             if (tile == null) return;

             DispatcherInvoke(() =>
             {
                 FlipTileData data = MyRouteTileHelper.CreateTileData(TimeSpan.Zero, TimeSpan.Zero, false, null, null, IsOnline, IsGPSEnabled, IsMyRouteEnabled);
                 tile.Update(data);
             });
        }
       
        /// <summary>
        /// All shutdown work runs on the dispatcher; any exception in it is swallowed so
        /// NotifyComplete is still reached.
        /// </summary>
        private void OnComplete(RunResult result)
        {
            DispatcherInvoke(() =>
            {
                try
                {
                    if (cancellationTimer != null)
                    {
                        cancellationTimer.Tick -= CancelBackgroundOperation;
                        cancellationTimer.Stop();
                    }
                    timer.Stop();
                    // Statistics are written before suggestedCommute is cleared because they read
                    // it.
                    LogRunStatisticsOnShutdown(result);

                    suggestedCommute = null;
                }
                catch (Exception)
                {
                }
                
                NotifyComplete();
            });
       }
           
        private void LogRunStatisticsOnShutdown(RunResult result)
        {
            statistics.OnBackgroundAgentFinished(result, suggestedCommute);
        }

        /// <summary>
        /// BeginInvoke only queues the action and returns; callers never wait for it to run.
        /// </summary>
        private static void DispatcherInvoke(Action act)
        {
             Deployment.Current.Dispatcher.BeginInvoke(act);
        }

        private static bool RunBackgroundAgentContinuously
        {
            get { return Settings.GetValue<bool>("debug.RunBackgroundAgentContinuously", true); }
        }

        private bool IsOnline
        {
            // Needs both the user's "online" setting, defaulting to true, and an enabled network
            // connection.
            get { return Settings.GetValue<bool>("online", true) && networkService.IsConnectionEnabled(); }
        }

        private bool IsGPSEnabled
        {
            // Only an explicit Denied counts as disabled; every other permission state passes.
            get { return !geoWatcher.Permission.Equals(GeoPositionPermission.Denied); }
        }

        private static bool IsMyRouteEnabled
        {
            get { return Settings.GetValue<bool>("myRouteUserEnabled", true); }
        }
    }
}
