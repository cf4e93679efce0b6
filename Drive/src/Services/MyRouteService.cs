/*
 * Wraps the My Route component for the app: it forwards commute suggestions and track display
 * calls, caches traffic results per commute, follows an assisted commute until arrival, and sends
 * a start-up analytics event. UpdateTraffic either answers from a five-minute timestamp cache or
 * records a pending request that OnTrafficUpdated later matches by request id to fire the caller's
 * callbacks. StartAssistance stores the commute, track id and end point that the assistance
 * handlers read to decide arrival by distance thresholds; StopAssistance clears them.
 * ApplicationActivated reads and zeroes stored background-agent counters into one event, and
 * ApplicationDeactivated cancels that work.
 */
namespace Drive.Services
{
    using Drive.Common.Utils;
    using Drive.Entities;
    using Drive.FrameworkExtensions;
    using Drive.Services.Interfaces;
    using Drive.Utils;
    using HERE.Common;
    using Nokia.CALTATO;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Device.Location;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Windows.UI;

    /// <summary>
    /// Helper class for special My Route features for Drive actions or settings.
    /// </summary>
    public class MyRouteService : IMyRouteService
    {
        /// <summary>
        /// A commute is current only if its last successful update is strictly younger than this:
        /// one updated 4 minutes ago is served from the cache, while one updated exactly 5 minutes
        /// ago gets a new request.
        /// </summary>
        public static readonly TimeSpan TRAFFIC_UPDATE_INTERVAL = TimeSpan.FromMinutes(5); // Minimum time between traffic updates for the same commute

        /// <summary>
        /// Timeout for how long we're willing to wait for app start analytics data to become availeble
        /// </summary>
        private const int ANALYTICS_DATA_TIMEOUT_MS = 15 * 1000;

        /// <summary>
        /// Timeout for positioning data to wait
        /// </summary>
        private const int ANALYTICS_POSITION_TIMEOUT_MS = 7 * 1000;

        /// <summary>
        /// Used when assistance is lost or the position changes while off track: a straight-line
        /// distance to the commute end of at most 500 m counts as arrival.
        /// </summary>
        private const double OFFTRACK_DESTINATION_THRESHOLD = 500; // Meters
        /// <summary>
        /// On each assistance update, a straight-line distance from the current position to the
        /// commute end of at most 50 m counts as arrival.
        /// </summary>
        private const double ONTRACK_DESTINATION_THRESHOLD = 50;   // Meters
        /// <summary>
        /// On each assistance update, a remaining distance along the assisted track of at most 50 m
        /// also counts as arrival, even if the commute end is farther away.
        /// </summary>
        private const double ONTRACK_TRACK_END_THRESHOLD = 50;     // Meters

        public const double COMMUTE_EDIT_FAVORITES_AROUND_RADIUS = 100; //meters

        /// <summary>
        /// Runs the start-up analytics job; ApplicationDeactivated cancels it through
        /// CancelOwnedTask, and the token handed to the job reaches both the availability wait and
        /// the position wait.
        /// </summary>
        private readonly LatestWinsTaskExecutor startupAnalyticsExecutor = new LatestWinsTaskExecutor();

        private readonly IPositioningService positioning;
        private readonly IAppSettingsService appSettings;
        private readonly INetworkInfoService network;
        private readonly IMyRoute myRoute;
        private readonly IFavoritesService favorites;
        private readonly IAnalyticsService analytics;
        private readonly IDateTimeService dateTimeService;
        private readonly IMyRouteStorageService myRouteStorage;

        /// <summary>
        /// Pending traffic requests, each pairing the request id returned by myRoute with the
        /// commute id and the caller's callbacks; an entry leaves the list on cancellation or when
        /// its TrafficUpdated event arrives.
        /// </summary>
        private List<CommuteTrafficRequestInfo> ongoingTrafficRequests = new List<CommuteTrafficRequestInfo>();
        /// <summary>
        /// Arrival time of the last successful traffic result per commute id; failed updates leave
        /// it unchanged, so a commute keeps its older timestamp or stays absent.
        /// </summary>
        private Dictionary<uint, DateTime> trafficUpdateTimestamps = new Dictionary<uint, DateTime>();

        public event EventHandler<IAssistanceEnteredArgs> AssistanceEntered;
        public event EmptyEventHandler AssistanceLost;
        public event EventHandler<IAssistanceUpdatedArgs> AssistanceUpdated;
        public event EmptyEventHandler DestinationReached;

        /// <summary>
        /// Set by StartAssistance and cleared by StopAssistance, so it is null whenever no
        /// assistance is running.
        /// </summary>
        public ICommute AssistanceCommute { get; private set; }
        /// <summary>
        /// Selects the track whose estimation OnAssistanceUpdated reads the remaining distance
        /// from; reset to 0 on stop.
        /// </summary>
        public uint AssistanceTrackId { get; set; }
        /// <summary>
        /// Target of every arrival check: the stored destination position for the commute end if
        /// one exists, otherwise the end place's own coordinates.
        /// </summary>
        private GeoCoordinate commuteEndPoint = null;

        /// <summary>
        /// Pulls every dependency from the application-wide service container and passes it to the
        /// main constructor.
        /// </summary>
        public MyRouteService()
            : this(
                ApplicationContext.Services.FavoritesService,
                ApplicationContext.Services.Positioning,
                ApplicationContext.Services.AppSettings,
                ApplicationContext.Services.NetworkInfo,
                ApplicationContext.Services.Analytics,
                ApplicationContext.Services.DateTimeService,
                ApplicationContext.Services.MyRouteStorage,
                ApplicationContext.Nmaa.GetMyRoute())
        {
        }

        public MyRouteService(
            IFavoritesService favorites,
            IPositioningService positioning,
            IAppSettingsService appSettings,
            INetworkInfoService network,
            IAnalyticsService analytics,
            IDateTimeService dateTimeService,
            IMyRouteStorageService myRouteStorage,
            IMyRoute myRoute
        ) {
            // All the services must exist, even if MyRoute will not start
            // or will be invalidated.

            this.appSettings = appSettings;

            this.positioning = positioning;
            this.network = network;
            this.myRoute = myRoute;
            this.favorites = favorites;
            this.analytics = analytics;
            this.dateTimeService = dateTimeService;
            this.myRouteStorage = myRouteStorage;

            // Subscribing here means traffic results and assistance events reach this service from
            // construction on, before any request or StartAssistance call.
            myRoute.TrafficUpdated += OnTrafficUpdated;
            myRoute.AssistanceEnteredEvent += OnAssistanceEntered;
            myRoute.AssistanceLostEvent += OnAssistanceLost;
            myRoute.AssistanceUpdatedEvent += OnAssistanceUpdated;

            // Colours are applied once per instance, so every track order and traffic level below
            // is configured as soon as the service exists.
            SetupMyRouteColors();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Do not throw exceptions")]
        public void ApplicationActivated()
        {
            // Everything runs asynchronously inside the executor, so ApplicationActivated returns
            // at once; the outer catch swallows any failure, so a broken lookup only loses this
            // event and never reaches the caller.
            startupAnalyticsExecutor.ExecuteAsync(async (cancellationToken) =>
            {
                // Log the my route availaibility state in any use of the app. Bear in mind the analytics
                // batch interval is once a day, so this doesn't mean once per run.
                ISettingsStorageService storage = ApplicationContext.Services.Storage;
                try
                {
                    // Waits up to 15 seconds for a settled availability state and yields "Unknown"
                    // if that cannot be determined.
                    string available = await GetMyRouteAvailability(cancellationToken);
                    string currentlySuggested = "Unknown";
                    int commutesCreated = -1;

                    // Might have the new avaiability state, check we've at least intitialised the service
                    try
                    {
                        // Waits up to 7 seconds for a position; if this or the storage read
                        // throws, the event reports "Unknown" and -1 commutes, and because the
                        // count is read after the suggestion, a failed suggestion also leaves the
                        // count at -1.
                        var currentlySuggestedCommute = await GetCurrentLocationSuggestedCommute(cancellationToken);
                        bool currentLocationSuggested = currentlySuggestedCommute != null;
                        currentlySuggested = currentLocationSuggested.ToString();
                        commutesCreated = myRouteStorage.GetAllCommutes().Count;
                    }
                    catch (Exception)
                    {
                        // Found nothing suggested or commuting or whatever - ignore
                    }

                    bool backgroundAgentRunning = BackgroundAgentHelper.IsBackgroundAgentRunning;
                    bool tileExists = MyRouteTileHelper.FindCommuteTile() != null;

                    // TotalCommutes counts stored commutes, so -1 here means the lookup above
                    // failed rather than that there are no commutes.
                    var parameters = new Dictionary<string, string>
                    {
                        {"Available", available},
                        {"Enabled", appSettings.MyRouteUserEnabled.ToString()},
                        {"BackgroundAgentRunning", backgroundAgentRunning.ToString() },
                        {"TileExists", tileExists.ToString() },
                        {"CommuteCurrentlySuggested", currentlySuggested},
                        {"TotalCommutes", commutesCreated.ToString(CultureInfo.CurrentCulture)}, //total : commutes can be recurring
                    };


                    //Get the background agent successes/failure etc
                    int successCount = GetAndResetCounter<int>(storage, "BackgroundAgentSuccessCount");
                    // Each counter is read and zeroed in one step, so the event reports only what
                    // the background agent accumulated since the previous report.
                    parameters["SuccessCount"] = successCount.ToString(CultureInfo.InvariantCulture);
                    int failCount = GetAndResetCounter<int>(storage, "BackgroundAgentFailureCount");
                    parameters["FailureCount"] = failCount.ToString(CultureInfo.InvariantCulture);
                    int killedCount = GetAndResetCounter<int>(storage, "BackgroundAgentKilledCount");
                    parameters["KilledCount"] = killedCount.ToString(CultureInfo.InvariantCulture);
                    double maxRunTime = GetAndResetCounter<double>(storage, "BackgroundAgentMaxRunTime");
                    parameters["MaxRunTime"] = maxRunTime.ToString(CultureInfo.InvariantCulture);
                    double trackLengthSum = GetAndResetCounter<double>(storage, "BackgroundAgentSumOfRouteLengths");
                    int trackLengthSumCount = GetAndResetCounter<int>(storage, "BackgroundAgentRouteLengthSumCount");
                    // Mean of the recorded route lengths: a stored sum of 30000 over 4 runs gives
                    // 7500, and a zero count gives 0 instead of dividing by zero.
                    double averageTrackLength = (trackLengthSumCount > 0) ? (trackLengthSum / trackLengthSumCount ) : 0;
                    parameters["AverageTrackLength"] = averageTrackLength.ToString(CultureInfo.InvariantCulture);
                    double maxTrackLength = GetAndResetCounter<double>(storage, "BackgroundAgentMaxRouteLength");
                    parameters["MaxTrackLength"] = maxTrackLength.ToString(CultureInfo.InvariantCulture);

                    // Adds one parameter per array slot, e.g. FailureWhenTrackCount1 to
                    // FailureWhenTrackCount3 for the default three-slot array.
                    AddTrackCounters(storage, "BackgroundAgentNTracksFailureCounts", parameters, "FailureWhenTrackCount");
                    AddTrackCounters(storage, "BackgroundAgentNTracksSuccessCounts", parameters, "SuccessWhenTrackCount");

                    // Sending
                    analytics.LogEvent("MC_AppStart", 1, parameters);
                }
                catch (Exception)
                {
                }
            });
        }

        public void ApplicationDeactivated()
        {
            // Cancels the start-up analytics job through its token, which stops its pending waits.
            startupAnalyticsExecutor.CancelOwnedTask();
        }

        public ICommuteOverview CreateCommuteOverview()
        {
            // Builds a new overview from the component on each call; nothing is cached here.
            return CommuteOverview.Create(myRoute);
        }

        public bool HasValidTraffic(ICommute commute)
        {
            // Same rule as the cache check in UpdateTraffic: true only for a commute with a
            // recorded successful update younger than TRAFFIC_UPDATE_INTERVAL, and false for a
            // commute never updated.
            if (trafficUpdateTimestamps.ContainsKey(commute.Id) && dateTimeService.Now - trafficUpdateTimestamps[commute.Id] < TRAFFIC_UPDATE_INTERVAL)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the current availibility state of the My Route service
        /// </summary>
        /// <returns>Current my route state for this instant</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Do not throw exceptions")]
        private static async Task<string> GetMyRouteAvailability(CancellationToken cancellationToken)
        {
            // Stays "Unknown" if any step below throws, including the wait; otherwise becomes
            // "True" or "False".
            string available = "Unknown";
            try
            {
                IMyRouteAvailabilityService availabilityService = ApplicationContext.Services.MyRouteAvailability;

                // Waits until the service is ready and has left StateCheckPending, rechecking on
                // each AvailabilityStateChanged event, with ANALYTICS_DATA_TIMEOUT_MS as the
                // timeout.
                await HERE.Common.TaskHelper.UntilWithEventAsync<EventArgs<MyRouteAvailabilityState>>(
                 (stateArgs) => availabilityService.IsReady && (availabilityService.State != MyRouteAvailabilityState.StateCheckPending), //anything apart fro pending is fine
                 (handler) => availabilityService.AvailabilityStateChanged += handler,
                 (handler) => availabilityService.AvailabilityStateChanged -= handler,
                 cancellationToken,
                 null,
                 ANALYTICS_DATA_TIMEOUT_MS);

                // Any settled state other than Unavailable counts as available.
                bool available2 = availabilityService.State != MyRouteAvailabilityState.Unavailable;
                available = available2.ToString();
            }
            catch (Exception)
            {
            }

            return available;
        }

        /// <summary>
        /// Gets a currently suggested commute (asynchronously) or null
        /// </summary>
        /// <returns>Commute or null</returns>
        private async Task<ICommute> GetCurrentLocationSuggestedCommute(CancellationToken cancellationToken)
        {
            // The position stored in application context may well be the user's actual position, since this is initialised
            // by the application service at startup
            EventArgs<GeoCoordinate> positionArgs = await HERE.Common.TaskHelper.UntilWithEventAsync(
                positionArgs2 => (positionArgs2 != null) && (positionArgs2.Value != null),
                handler => positioning.PositionChanged += handler,
                handler => positioning.PositionChanged -= handler,
                cancellationToken,
                new EventArgs<GeoCoordinate>(positioning.Position),
                ANALYTICS_POSITION_TIMEOUT_MS);
            

            //date time should be UTC - but use local time for now as we might be using a suggested start time
            IList<ICommute> suggested = SuggestCommutes(positionArgs.Value.ToNMAACoordinates(), DateTime.Now.ToUnixTimestamp());

            // The position wait starts from the current position and needs a non-null coordinate;
            // suggestions use local time as a Unix timestamp, and an empty suggestion list yields
            // null, which the caller reports as "False".
            return suggested.FirstOrDefault();
        }

        /// <summary>
        /// Gets and resets a named counter stored in settings
        /// </summary>
        private static T GetAndResetCounter<T>(ISettingsStorageService storageService, string settingsKey, T resetTo = default(T))
        {
            // Returns the stored value, or resetTo when the key is absent, then overwrites the key
            // with resetTo; with the default resetTo an int counter goes back to 0 and a double to
            // 0.0.
            T valueToReport = storageService.GetValueOrDefault<T>(settingsKey, resetTo);
            storageService.AddOrUpdateValue(settingsKey, resetTo);
            return valueToReport;
        }

        /// <summary>
        /// Gets and resets an array of track counters counter stored in settings, and adds them to parameters
        /// </summary>
        private static void AddTrackCounters(ISettingsStorageService storageService, string settingsKey, IDictionary<string, string> eventParams, string paramNamePrefix)
        {
            //Array of counters will have the array key repeated
            int[] zeroArray = new int[3];
            // A missing key yields the three-zero array; a stored array of any length is reported
            // in full.
            int[] arrayValueToReport = storageService.GetValueOrDefault<int[]>(settingsKey, zeroArray);
            for (int trackLengthIndex = 0; trackLengthIndex < arrayValueToReport.Length; trackLengthIndex++)
            {
                // Parameter names are 1-based: with prefix SuccessWhenTrackCount and stored values
                // {4, 1, 0}, this adds SuccessWhenTrackCount1=4, SuccessWhenTrackCount2=1 and
                // SuccessWhenTrackCount3=0.
                string paramName = paramNamePrefix + (trackLengthIndex + 1);
                int value = arrayValueToReport[trackLengthIndex];
                eventParams[paramName] = value.ToString(CultureInfo.InvariantCulture);
            }
            // Resets to a three-slot zero array whatever length was read.
            storageService.AddOrUpdateValue(settingsKey, zeroArray); //reset
        }

        /// <summary>
        /// Either answers from the cache or starts a request; in the request case the callbacks run
        /// later from OnTrafficUpdated, not before this method returns.
        /// </summary>
        public void UpdateTraffic(ICommute commute, Action<DateTime> successCallback, Action<MyRouteError> errorCallback = null, bool forceUpdate = false)
        {
            // forceUpdate skips the freshness check, so a new request is sent even for a commute
            // updated seconds ago.
            if (!forceUpdate && trafficUpdateTimestamps.ContainsKey(commute.Id))
            {
                var timestamp = trafficUpdateTimestamps[commute.Id];
                if (dateTimeService.Now - timestamp < TRAFFIC_UPDATE_INTERVAL)
                {
                    // A fresh result is reported synchronously with its original update time, not
                    // the current time.
                    successCallback(timestamp);
                    return;
                }
            }
            // The id returned by the component is the only link between this request and the later
            // TrafficUpdated event.
            uint id = myRoute.UpdateTraffic(commute);
            ongoingTrafficRequests.Add(new CommuteTrafficRequestInfo()
            {
                CommuteId = commute.Id,
                RequestId = id,
                SuccessCallback = successCallback,
                ErrorCallback = errorCallback
            });
        }

        public void CancelTrafficUpdates(IList<ICommute> commutes)
        {
            foreach (var commute in commutes)
            {
                CancelTrafficUpdate(commute);
            }
        }

        public void CancelTrafficUpdate(ICommute commute)
        {
            // Looks up the pending request by commute id; a commute with no pending request is
            // ignored.
            var commuteRequestInfo = ongoingTrafficRequests.FirstOrDefault(x => x.CommuteId == commute.Id);
            if (commuteRequestInfo != null)
            {
                // Once the entry is removed, a later TrafficUpdated carrying this request id finds
                // no match and fires no callback.
                myRoute.CancelTraffic(commuteRequestInfo.RequestId);
                ongoingTrafficRequests.Remove(commuteRequestInfo);
            }
        }

        /// <summary>
        /// Handles every traffic result from the component, including ones for requests this
        /// service never started or already cancelled.
        /// </summary>
        private void OnTrafficUpdated(object sender, ITrafficUpdatedArgs e)
        {
            // Log analytics event for previous traffic request
            analytics.LogEvent("MC_traffic_update", 0, "Success", e.Error == MyRouteError.None ? "Yes" : "No");

            // Matches the result to a pending request by request id; an unmatched result only
            // produces the analytics event above.
            var commuteRequestInfo = ongoingTrafficRequests.FirstOrDefault(x => x.RequestId == e.RequestId);
            if (commuteRequestInfo != null){
                // The cache timestamp is the arrival time of the result, not the time the request
                // was sent.
                DateTime updateTime = dateTimeService.Now;
                ongoingTrafficRequests.Remove(commuteRequestInfo);

                if (e.Error == MyRouteError.None)
                {
                    // Only successful updates refresh the cache, so after an error the next
                    // UpdateTraffic sends a new request.
                    trafficUpdateTimestamps[commuteRequestInfo.CommuteId] = updateTime;
                    if (commuteRequestInfo.SuccessCallback != null)
                    {
                        commuteRequestInfo.SuccessCallback(updateTime);
                    }
                }
                else
                {
                    // The error callback is optional; a failed update without one is dropped
                    // silently.
                    if (commuteRequestInfo.ErrorCallback != null)
                    {
                        commuteRequestInfo.ErrorCallback(e.Error);
                    }
                }
            }
        }

        /// <remarks>Track/Assistance coordinates should preferrably be obtained from OnAssistanceUpdated/OverviewUpdate calls and use same thread</remarks>
        public void StartAssistance(ICommute commute, ITrack track)
        {
            // State is stored before the component is asked to start, so assistance events raised
            // after the start already see the commute, track id and end point.
            this.AssistanceCommute = commute;
            this.AssistanceTrackId = track.Id;
            this.commuteEndPoint = commute.End.Coordinates.ToSystemCoordinates();

            // A stored destination for the end place overrides the place's coordinates as the
            // arrival target.
            Destination commuteDestination = myRouteStorage.GetDestinationForPlace(commute.End);
            if (commuteDestination != null)
            {
                this.commuteEndPoint = commuteDestination.Position;
            }

            myRoute.StartAssistance(commute);
        }

        [SuppressMessage("Microsoft.Usage", "CA2215:Dispose methods should call base class dispose", Justification="AssistanceService is not IDisposable")]
        public void StopAssistance()
        {
            // Removing a handler that was never added does nothing, so StopAssistance can run
            // whether or not assistance was lost.
            this.positioning.PositionChanged -= OnPositionChangedWhileOffTrack;
            this.AssistanceCommute = null;
            this.AssistanceTrackId = 0;
            this.commuteEndPoint = null;
            myRoute.StopAssistance();
        }

        public bool ShowTrackInAssistance(ITrack track, TrackOrder order)
        {
            return myRoute.ShowTrackInAssistance(track, order);
        }

        public bool HideTrackInAssistance(ITrack track)
        {
            return myRoute.HideTrackInAssistance(track);
        }

        public void SetUserPreferredTrackInAssistance(ITrack track)
        {
            // Asking the component to display the specified track.
            myRoute.SetUserPreferredTrackInAssistance(track);
        }

        /// <summary>
        /// startTime is passed straight through; the analytics path supplies local time as a Unix
        /// timestamp.
        /// </summary>
        public IList<ICommute> SuggestCommutes(
            IGeoCoordinates position,
            long startTime)
        {
            return myRoute.SuggestCommutes(position, startTime);
        }

        private void OnAssistanceEntered(object sender, IAssistanceEnteredArgs e)
        {
            // Back on a track, arrival is again judged by OnAssistanceUpdated instead of raw
            // position changes.
            positioning.PositionChanged -= OnPositionChangedWhileOffTrack;
            // Notify our listeners.
            if (AssistanceEntered != null)
            {
                AssistanceEntered(this, e);
            }
        }

        private void OnAssistanceUpdated(object sender, IAssistanceUpdatedArgs e)
        {
            // Notify our listeners.
            if (AssistanceUpdated != null)
            {
                AssistanceUpdated(this, e);
            }

            GeoCoordinate currentPosition = positioning.Position;
            // Reads the remaining distance from the estimation whose track matches
            // AssistanceTrackId; First needs such an estimation to be present.
            double distanceLeft = e.Esimations.Where(x => x.Track.Id == this.AssistanceTrackId).First().RemainingDistance;

            // If we're within 50m of the track end or the commute end, we finish.
            if (distanceLeft <= ONTRACK_TRACK_END_THRESHOLD || currentPosition.GetDistanceTo(commuteEndPoint) <= ONTRACK_DESTINATION_THRESHOLD)
            {
                // Either test suffices: 30 m left on the track while still 200 m from the end
                // point, or 500 m left on the track while 40 m from the end point, both end
                // assistance.
                DoDestinationReached();
            }
        }

        private void OnAssistanceLost()
        {
            // Off track only the straight-line distance to the end point is checked: lost 420 m
            // from it counts as arrival and AssistanceLost is not raised, while lost 800 m away
            // falls through to the position subscription.
            GeoCoordinate currentPosition = positioning.Position;

            // If we're within 500m from the commute end, we say destination reached.
            if (currentPosition.GetDistanceTo(this.commuteEndPoint) <= OFFTRACK_DESTINATION_THRESHOLD)
            {
                DoDestinationReached();
                return;
            }
            
            // From here each later position fix is checked until one falls within 500 m, or until
            // assistance is entered again or stopped.
            positioning.PositionChanged += OnPositionChangedWhileOffTrack;

            // Notify our listeners.
            if (AssistanceLost != null)
            {
                AssistanceLost();
            }
        }

        private void OnPositionChangedWhileOffTrack(object sender, EventArgs<GeoCoordinate> e)
        {
            var position = e.Value;
            // Null positions are ignored; the handler unsubscribes itself before arrival so it
            // cannot fire again.
            if (position != null && position.GetDistanceTo(this.commuteEndPoint) <= OFFTRACK_DESTINATION_THRESHOLD)
            {
                positioning.PositionChanged -= OnPositionChangedWhileOffTrack;
                DoDestinationReached();
            }
        }

        private void DoDestinationReached()
        {
            // Stopping first clears the assistance state and the off-track subscription, so
            // DestinationReached listeners already see AssistanceCommute as null.
            StopAssistance();
            if (DestinationReached != null)
            {
                DestinationReached();
            }
        }

        /// <summary>
        /// Each call gives one track order or traffic level two colours; the track pairs are
        /// identical for overview and assistance, and both alternatives share one pair.
        /// </summary>
        private void SetupMyRouteColors()
        {
            // Blue for the fastest track.
            myRoute.SetTrackColorsInOverview(TrackOrder.Primary, Color.FromArgb(0xFF, 0x45, 0x7E, 0xC4), Color.FromArgb(0xFF, 0x3F, 0xD5, 0xFF));

            // Setup gray & white for the shorter and most economical tracks.
            myRoute.SetTrackColorsInOverview(TrackOrder.Alternative1, Color.FromArgb(0xCC, 0x5A, 0x5A, 0x5A), Color.FromArgb(0xCC, 0xE0, 0xE0, 0xE0));
            myRoute.SetTrackColorsInOverview(TrackOrder.Alternative2, Color.FromArgb(0xCC, 0x5A, 0x5A, 0x5A), Color.FromArgb(0xCC, 0xE0, 0xE0, 0xE0));

            myRoute.SetTrackColorsInAssistance(TrackOrder.Primary, Color.FromArgb(0xFF, 0x45, 0x7E, 0xC4), Color.FromArgb(0xFF, 0x3F, 0xD5, 0xFF));
            myRoute.SetTrackColorsInAssistance(TrackOrder.Alternative1, Color.FromArgb(0xCC, 0x5A, 0x5A, 0x5A), Color.FromArgb(0xCC, 0xE0, 0xE0, 0xE0));
            myRoute.SetTrackColorsInAssistance(TrackOrder.Alternative2, Color.FromArgb(0xCC, 0x5A, 0x5A, 0x5A), Color.FromArgb(0xCC, 0xE0, 0xE0, 0xE0));

            // Setup traffic colors in navigation/overview for low and high traffic in the path.
            myRoute.SetTrafficColorsInOverview(TrafficLevel.Low, Color.FromArgb(0xFF, 0xFF, 0xB4, 0x00), Color.FromArgb(0xFF, 0xDB, 0xB8, 0x6A));
            // Only the Low and High traffic levels get colours here.
            myRoute.SetTrafficColorsInOverview(TrafficLevel.High, Color.FromArgb(0xFF, 0xD5, 0x23, 0x2F), Color.FromArgb(0xFF, 0xB5, 0x39, 0x39));

        }
    }
}
