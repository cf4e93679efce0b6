/*
 * Runs one route-assistance session and keeps a dashboard in step with the route service.
 * StartAssistance halts storage sync, subscribes to the service's events, starts assistance on the
 * chosen commute track and slides the dashboard in. Each assistance update refreshes the selected
 * track's estimate, or picks a new best track when the selected one is absent. It plays a traffic
 * sound on a large time jump, may show one alternative track whose decision point is near, and
 * removes every other shown track. AddTrack and RemoveTrack keep the shownTracks list, the
 * dashboard items and the service's shown tracks changed together. A two-second timer falls back
 * to a new-route item if no track has been shown, and StopAssistance or Terminate undo the
 * subscriptions.
 */
namespace Drive.Presenters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Entities;
    using FrameworkExtensions;
    using Nokia.CALTATO;
    using Presenters.Controls;
    using Presenters.Controls.Interfaces;
    using Services.Interfaces;
    using Utils;
    using EventArgs = System.EventArgs;

    /// <summary>
    /// Holds per-session state: the selected track, the tracks currently on the dashboard, the
    /// optional new-route item, and the two pending timers that StopAssistance cancels.
    /// </summary>
    public class MyRouteAssistancePresenter
    {
        /// <summary>
        /// Milliseconds, matching the 2000 ms initial-state timeout. The arrival message stays for
        /// 30 s, and the same value delays the dashboard slide-out raised through AssistanceEnded.
        /// </summary>
        private const int MESSAGE_SHOW_TIME = 30000;
        private const int ALERT_SHOW_TIME = 30000;
        /// <summary>
        /// Minutes, compared against TimeSpan.TotalMinutes with a strict greater-than, so a jump of
        /// exactly 5 minutes gives no alert and 5.1 minutes does.
        /// </summary>
        private const int ALERT_TIME_CHANGE_THRESHOLD = 5;
        /// <summary>
        /// Decision-point thresholds are in the same units as RemainingDecisionPointDistance; the
        /// highway value is used when positioning reports a motorway, otherwise the urban one.
        /// </summary>
        private const int DECISION_POINT_HIGHWAY_THRESHOLD = 2000;
        private const int DECISION_POINT_URBAN_THRESHOLD = 500;
        private const int INITIAL_STATE_TIMEOUT = 2000; // If user requests assistance and there are no tracks open initial state after 2sec.
        private const string TRAFFIC_AUDIO_ALERT_FILE_PATH = "Assets\\Sounds\\MyRoute\\trafficalert.wav";

        private Services.Interfaces.IMyRouteService myRoute;
        private IMyRouteStorageService myRouteStorage;
        private IPositioningService positioning;
        private IMapSettingsService mapSettings;
        private IAnalyticsService analytics;
        private IDaylightInfoService daylightInfo;
        private Drive.Controls.Interfaces.IMyRouteDashboard dashboard;
        private Drive.Controls.Interfaces.IDrawerMenu drawerMenu;
        private ICommute currentCommute;
        private ITrack selectedTrack;
        private IMyRouteDashboardPresenter myRouteDashboardPresenter;
        private Drive.Controls.Interfaces.IMyRouteDashboardItem newTrackItem;
        /// <summary>
        /// Tracks that currently have a dashboard item and are shown in the route service; only
        /// AddTrack and RemoveTrack change it.
        /// </summary>
        private List<ITrack> shownTracks = new List<ITrack>();
        private TrackComparer comparer = new TrackComparer();
        /// <summary>
        /// Each pending Deferred is kept so that it can be cancelled before a replacement is
        /// scheduled, leaving at most one of each kind pending.
        /// </summary>
        private Deferred initialStateDeferred = null;
        private Deferred updateDashboardItemDeferred = null;
        /// <summary>
        /// Start time and the selected track's planned duration are captured in StartAssistance and
        /// reported only when the destination is reached.
        /// </summary>
        private DateTime assistanceStartTime;
        private TimeSpan originalETT;

        public event EventHandler AssistanceStarted;
        public event EventHandler<FrameworkExtensions.EventArgs<int>> AssistanceEnded;
        public event EventHandler<FrameworkExtensions.EventArgs<Entities.Destination>> NavigateToEndPoint;

        /// <summary>
        /// The trackId should match one of the commute's tracks, because FirstOrDefault yields null
        /// otherwise and StartAssistance reads the track's EstimatedTime.
        /// </summary>
        public MyRouteAssistancePresenter(Drive.Controls.Interfaces.IDrawerMenu drawerMenuPresenter, Drive.Controls.Interfaces.IMyRouteDashboard dashboard, ICommute commute, uint trackId)
        {
            this.dashboard = dashboard;
            this.drawerMenu = drawerMenuPresenter;
            this.myRoute = ApplicationContext.Services.MyRoute;
            this.myRouteStorage = ApplicationContext.Services.MyRouteStorage;
            this.positioning = ApplicationContext.Services.Positioning;
            this.analytics = ApplicationContext.Services.Analytics;
            this.mapSettings = ApplicationContext.Services.MapSettings;
            this.daylightInfo = ApplicationContext.Services.DaylightInfo;
            this.currentCommute = commute;
            this.selectedTrack = this.currentCommute.Tracks.Where(x => x.Id == trackId).FirstOrDefault();
            // The presenter subscribes to its own events, so the slide animations run alongside
            // any outside listeners. The slide-out delay comes from the event's value.
            this.AssistanceStarted += (sender, e) => { this.DashboardSlideIn(200); };
            this.AssistanceEnded += (sender, e) =>
            {
                Deferred.Execute(delegate { this.DashboardSlideOut(200); }, e.Value);
            };
            // These two subscriptions live for the presenter's whole life and are removed only in
            // Terminate, not in StopAssistance.
            this.mapSettings.MapSettingsChanged += new EventHandler<EventArgs>(this.OnMapSettingsChanged);
            this.daylightInfo.HasDaylightChanged += new EventHandler<EventArgs>(this.OnHasDaylightChanged);
            this.myRouteDashboardPresenter = new MyRouteDashboardPresenter(dashboard);
        }

        /// <summary>
        /// Sync is disabled and any running sync cancelled before assistance begins. The service
        /// handlers are attached before StartAssistance so that events from the start onward reach
        /// them.
        /// </summary>
        public async void StartAssistance()
        {
            //// set flag to cancel sync
            this.myRouteStorage.IsSyncAllowed = false;
            await this.myRouteStorage.CancelSynchronizeAsync();
            this.myRoute.AssistanceUpdated += new EventHandler<IAssistanceUpdatedArgs>(this.OnAssistanceUpdated);
            this.myRoute.AssistanceEntered += new EventHandler<IAssistanceEnteredArgs>(this.OnAssistanceEntered);
            this.myRoute.AssistanceLost += new Nokia.CALTATO.EmptyEventHandler(this.OnAssistanceLost);
            this.myRoute.DestinationReached += new Nokia.CALTATO.EmptyEventHandler(this.OnDestinationReached);
            this.myRoute.StartAssistance(this.currentCommute, this.selectedTrack);
            this.myRoute.SetUserPreferredTrackInAssistance(selectedTrack);

            this.assistanceStartTime = DateTime.Now;
            this.originalETT = this.selectedTrack.EstimatedTime;
            if (AssistanceStarted != null)
            {
                AssistanceStarted(this, new EventArgs());
            }

            // Cancelling a previous check keeps one timer; after 2000 ms CheckInitialStateOpen
            // shows the new-route item if no update has added a track yet.
            if (this.initialStateDeferred != null)
            {
                this.initialStateDeferred.Cancel();
            }

            this.initialStateDeferred = Deferred.Execute(this.CheckInitialStateOpen, INITIAL_STATE_TIMEOUT);
        } 

        /// <summary>
        /// Cancels both timers so no deferred callback touches the dashboard afterwards, re-enables
        /// sync, detaches the service handlers, stops the service and clears every item.
        /// </summary>
        public void StopAssistance()
        {
            if (this.initialStateDeferred != null)
            {
                this.initialStateDeferred.Cancel();
            }

            if (this.updateDashboardItemDeferred != null)
            {
                this.updateDashboardItemDeferred.Cancel();
            }

            //// Enable sync again and trigger it
            this.myRouteStorage.IsSyncAllowed = true;
            Services.MyRouteStorageService.AutomaticSync();

            // Removing a freshly created delegate works because delegates compare equal when they
            // share target and method.
            this.myRoute.AssistanceUpdated -= new EventHandler<IAssistanceUpdatedArgs>(this.OnAssistanceUpdated);
            this.myRoute.AssistanceEntered -= new EventHandler<IAssistanceEnteredArgs>(this.OnAssistanceEntered);
            this.myRoute.AssistanceLost -= new Nokia.CALTATO.EmptyEventHandler(this.OnAssistanceLost);
            this.myRoute.DestinationReached -= new Nokia.CALTATO.EmptyEventHandler(this.OnDestinationReached);
            this.myRoute.StopAssistance();

            this.CleanAssistance();
        }

        /// <summary>
        /// Unlike StopAssistance this neither stops the service nor clears the dashboard; it also
        /// drops the map-settings and daylight handlers added in the constructor.
        /// </summary>
        public void Terminate()
        {
            //// Remove event handlers. This should only be called when MyRoute assistance is no longer used.
            this.myRoute.AssistanceUpdated -= new EventHandler<IAssistanceUpdatedArgs>(this.OnAssistanceUpdated);
            this.myRoute.AssistanceEntered -= new EventHandler<IAssistanceEnteredArgs>(this.OnAssistanceEntered);
            this.myRoute.AssistanceLost -= new Nokia.CALTATO.EmptyEventHandler(this.OnAssistanceLost);
            this.myRoute.DestinationReached -= new Nokia.CALTATO.EmptyEventHandler(this.OnDestinationReached);
            this.mapSettings.MapSettingsChanged -= new EventHandler<EventArgs>(this.OnMapSettingsChanged);
            this.daylightInfo.HasDaylightChanged -= new EventHandler<EventArgs>(this.OnHasDaylightChanged);
        }

        /// <summary>
        /// Shows the arrival message for 30 s and logs planned against actual time. For example, a
        /// run of 25 minutes logs ActualTT as "00:25:00". It then raises AssistanceEnded with 30000
        /// so the slide-out waits for the message.
        /// </summary>
        private void OnDestinationReached()
        {
            this.myRouteDashboardPresenter.ShowMessage(Common.Assets.i18n.StringResources.wp7_drive_mycommute_arriving_not, MESSAGE_SHOW_TIME);
            var properties = new Dictionary<string, string>();
            properties["PlannedTT"] = this.originalETT.ToString();
            properties["ActualTT"] = (DateTime.Now - this.assistanceStartTime).ToString();
            analytics.LogEvent("MC_Reached_dest", 0, properties);
            if (AssistanceEnded != null)
            {
                AssistanceEnded(this, new FrameworkExtensions.EventArgs<int>(MESSAGE_SHOW_TIME));
            }
        }

        /// <summary>
        /// Clears every shown track and the new-route item, then shows only the selected track as
        /// primary.
        /// </summary>
        private void OnAssistanceEntered(object sender, IAssistanceEnteredArgs e)
        {
            //// When user enters assistance, all Alternative tracks are removed. User preferred route will be added.
            this.CleanAssistance();
            this.AddTrack(this.selectedTrack, TrackOrder.Primary);
        }

        /// <summary>
        /// Handles one batch of estimations. Step one updates or replaces the selected track, step
        /// two may show one alternative near its decision point, and step three removes every other
        /// shown track so at most two remain.
        /// </summary>
        private void OnAssistanceUpdated(object sender, IAssistanceUpdatedArgs e)
        {
            bool shouldAlert = false; // when true, audible and visual alerts are given to user.

            //// we can receive estimation for user's selected track
            var selectedTrackEstimation = e.Esimations.Where(x => this.comparer.Equals(this.selectedTrack, x.Track)).FirstOrDefault();
            if (selectedTrackEstimation != null)
            {
                var myRouteDashboardItem = this.myRouteDashboardPresenter.GetItemByTrackId(this.selectedTrack.Id);
                shouldAlert = this.UpdateDashboardItem(myRouteDashboardItem, selectedTrackEstimation);
            }
            else
            {
                //// If user isn't on the selected track (from original journey start) we'll auto-select the best track.
                this.LogNACTrackLeftEvent(true);

                // The best replacement is an unblocked track first, because false sorts before
                // true, then the shortest remaining time. For A blocked at 10 min, B at 20 min and
                // C at 15 min, C is chosen. First needs at least one estimation.
                this.RemoveTrack(this.selectedTrack);
                selectedTrackEstimation = e.Esimations
                    .OrderBy(x => x.IsBlocked)
                    .ThenBy(x => x.RemainingTime)
                    .First();
                this.selectedTrack = selectedTrackEstimation.Track;
                // The service is told the new assistance track id as well as the preferred track
                // below, so both follow the reselection.
                this.myRoute.AssistanceTrackId = this.selectedTrack.Id;
                // A replacement already shown as an alternative keeps its item and is promoted to
                // primary. A newly added one gets a fresh item and produces no alert in this
                // update.
                if (!this.shownTracks.Contains(this.selectedTrack, this.comparer))
                {
                    this.AddTrack(this.selectedTrack, TrackOrder.Primary);
                }
                else
                {
                    var myRouteDashboardItem = this.myRouteDashboardPresenter.GetItemByTrackId(this.selectedTrack.Id);
                    myRouteDashboardItem.IsPrimary = true; 
                    shouldAlert = this.UpdateDashboardItem(myRouteDashboardItem, selectedTrackEstimation);
                }

                this.myRoute.SetUserPreferredTrackInAssistance(this.selectedTrack);
            }

            // At most one sound per update, and only for the selected track's item; alternatives
            // never trigger it.
            if (shouldAlert)
            {
                FrameworkExtensions.Device.PlaySound(TRAFFIC_AUDIO_ALERT_FILE_PATH);
            }

            //// Show alternative route if there is something to show
            var firstBestAlternateEstimation = e.Esimations
                .Where(x => !this.comparer.Equals(x.Track, this.selectedTrack))
                .Where(x => x.RemainingDecisionPointDistance >= 0)
                .OrderByDescending(x => this.shownTracks.Contains(x.Track, this.comparer))
                .ThenBy(x => x.RemainingDecisionPointDistance)
                .ThenBy(x => x.IsBlocked)
                .ThenBy(x => x.RemainingTime)
                .FirstOrDefault();
            ITrack closestDecisionPointTrack = null;

            if (firstBestAlternateEstimation != null)
            {
                // Example: on a motorway an alternative 1500 away from its decision point
                // qualifies against 2000, but off the motorway it fails the 500 threshold and no
                // alternative is kept.
                int decisionPointThreshold = this.positioning.IsOnMotorway ? DECISION_POINT_HIGHWAY_THRESHOLD : DECISION_POINT_URBAN_THRESHOLD;

                if (firstBestAlternateEstimation.RemainingDecisionPointDistance < decisionPointThreshold)
                {
                    closestDecisionPointTrack = firstBestAlternateEstimation.Track;
                }  
            }

            //// If track breaks-down and estimation for selected track suggest that  another track is better we'll also update estimation for other track with most recent data.
            if (closestDecisionPointTrack != null)
            {
                // An alternative that is already shown only gets its estimate refreshed, and its
                // alert result is ignored. A new one is logged with both remaining times and added
                // as a shown, non-primary track.
                var myRouteDashboardItem = this.myRouteDashboardPresenter.GetItemByTrackId(closestDecisionPointTrack.Id);
                if (myRouteDashboardItem != null)
                {
                    this.UpdateDashboardItem(myRouteDashboardItem, firstBestAlternateEstimation);
                }
                else
                {
                    var analyticProperties = new Dictionary<string, string>();

                    // selectedTrackEstimation is set on both paths above, so it can be read here.
                    if (selectedTrackEstimation.IsBlocked)
                    {
                        analyticProperties["SelectETT"] = "Blocked";
                    }
                    else
                    {
                        analyticProperties["SelectETT"] = selectedTrackEstimation.RemainingTime.ToString();
                    }
                    if (firstBestAlternateEstimation.IsBlocked)
                    {
                        analyticProperties["AltETT"] = "Blocked";
                    }
                    else
                    {
                        analyticProperties["AltETT"] = firstBestAlternateEstimation.RemainingTime.ToString();
                    }

                    analytics.LogEvent("MC_Alternative", 0, analyticProperties);
                    //// Create new item to dashboard
                    this.AddTrack(closestDecisionPointTrack, TrackOrder.Show);
                }
            }

            //// Show only 2 items, remove other items
            List<ITrack> tracksToRemove = new List<ITrack>() { this.selectedTrack, closestDecisionPointTrack };
            List<ITrack> tracksToRemoveFromShow = this.shownTracks.Except(tracksToRemove, this.comparer).ToList()
;            foreach (var track in tracksToRemoveFromShow)
            {
                this.RemoveTrack(track);
            }
        }

        /// <summary>
        /// Logs the departure from a known track as "No", then replaces all items with the
        /// new-route item.
        /// </summary>
        private void OnAssistanceLost()
        {
            this.LogNACTrackLeftEvent(false);
            this.OpenInitialState();
        }

        /// <summary>
        /// Runs only when someone listens to NavigateToEndPoint. It prefers a stored destination
        /// for the commute's end place and otherwise builds one from the commute's end name,
        /// coordinates and address. The event is raised through Deferred.Execute with a delay of 0
        /// rather than directly.
        /// </summary>
        private void OnNewTrackButtonClicked(object sender, EventArgs e)
        {
            if (this.NavigateToEndPoint != null)
            {
                analytics.LogEvent("MC_Panic_Button_Pressed", 0);
                var commuteEnd = myRouteStorage.GetDestinationForPlace(this.currentCommute.End);

                // If a corresponding destination is not found, we convert the place to a Drive destination.
                if (commuteEnd == null)
                {
                    commuteEnd = new Drive.Entities.Destination()
                    {
                        Title = this.currentCommute.DestinationName,
                        Position = Drive.Utils.GeoHelper.ToSystemCoordinates(this.currentCommute.End.Coordinates),
                        Address = this.currentCommute.End.Address.ToDriveAddress()
                    };
                }

                Deferred.Execute(delegate { this.NavigateToEndPoint(this, new FrameworkExtensions.EventArgs<Destination>(commuteEnd)); }, 0);
            }
        }

        private void OnMapSettingsChanged(object sender, EventArgs e)
        {
            this.UpdateColors();
        }

        private void OnHasDaylightChanged(object sender, EventArgs e)
        {
            this.UpdateColors();
        }

        /// <summary>
        /// Both change handlers reapply mapSettings.DayMode to every shown item and to the
        /// new-route item; items missing from the dashboard are skipped.
        /// </summary>
        private void UpdateColors()
        {
            foreach (var track in this.shownTracks)
            {
                Drive.Controls.Interfaces.IMyRouteDashboardItem item = this.myRouteDashboardPresenter.GetItemByTrackId(track.Id);
                if (item != null)
                {
                    item.IsDayColor = this.mapSettings.DayMode;
                }
            }

            if (this.newTrackItem != null)
            {
                this.newTrackItem.IsDayColor = this.mapSettings.DayMode;
            }
        }

        /// <summary>
        /// "Alternative" is "Yes" when more than one track is shown, which means an alternative was
        /// visible beside the selected track at the moment of leaving.
        /// </summary>
        private void LogNACTrackLeftEvent(bool isOnKnownTrack)
        {
            var analyticsProperties = new Dictionary<string, string>();
            analyticsProperties["Alternative"] = this.shownTracks.Count > 1 ? "Yes" : "No";
            analyticsProperties["KnownTrack"] = isOnKnownTrack ? "Yes" : "No";
            analytics.LogEvent("MC_Track_left", 0, analyticsProperties);
        }

        /// <summary>
        /// Clearing first ensures the new-route item is the only item on the dashboard.
        /// </summary>
        private void OpenInitialState()
        {
            this.CleanAssistance();
            this.newTrackItem = this.CreateRecordingDashboardItem();
            this.myRouteDashboardPresenter.AddItem(this.newTrackItem);
        }

        /// <summary>
        /// AddTrack does not check for duplicates, so callers test shownTracks before adding.
        /// RemoveTrack is its mirror for the dashboard, the service and the list.
        /// </summary>
        private void AddTrack(ITrack track, TrackOrder order)
        {
            var dashboardItem = this.CreateDashboardItem(track, order);
            this.myRouteDashboardPresenter.AddItem(dashboardItem);
            this.myRoute.ShowTrackInAssistance(track, order);
            this.shownTracks.Add(track);
        }

        private void RemoveTrack(ITrack track)
        {
            var dashboardItem = myRouteDashboardPresenter.GetItemByTrackId(track.Id);
            this.myRouteDashboardPresenter.RemoveItem(dashboardItem);
            this.myRoute.HideTrackInAssistance(track);
            this.shownTracks.Remove(track);
        }

        /// <summary>
        /// The new item's LastEstimatedTime starts from the track's planned duration, so the first
        /// update compares the live remaining time against that plan.
        /// </summary>
        private Drive.Controls.Interfaces.IMyRouteDashboardItem CreateDashboardItem(ITrack track, TrackOrder order)
        {
            var td = TimeHelper.GetReadableMeasure(track.EstimatedTime.TotalSeconds, true);
            Drive.Controls.Interfaces.IMyRouteDashboardItem item = new Drive.Controls.MyRouteDashboardItem()
            {
                DestinationName = this.currentCommute.DestinationName,
                TrackName = track.Name,
                TrackId = track.Id,
                EstimationUnit = td.Unit,
                EstimationValue = td.Value,
                LastEstimatedTime = track.EstimatedTime,
                IsPrimary = order == TrackOrder.Primary,
                IsDayColor = this.mapSettings.DayMode
            };
            return item;
        }

        /// <summary>
        /// This item has no TrackId and starts in the NewTrack state. Its button handler is
        /// detached again in CleanAssistance.
        /// </summary>
        private Drive.Controls.Interfaces.IMyRouteDashboardItem CreateRecordingDashboardItem()
        {
            Drive.Controls.Interfaces.IMyRouteDashboardItem item = new Drive.Controls.MyRouteDashboardItem()
            {
                DestinationName = this.currentCommute.DestinationName,
                TrackName = Drive.Common.Assets.i18n.StringResources.WP_Drive_MyCommute_NewRoute,
                IsDayColor = this.mapSettings.DayMode,
                IsPrimary = true,
            };

            item.ItemState = Drive.Controls.Interfaces.MyRouteDashboardItemState.NewTrack;
            item.NewTrackButtonClick += this.OnNewTrackButtonClicked;

            return item;
        }

        /// <summary>
        /// When blocked, only the state and baseline change and false is returned, leaving the
        /// shown value as it was. Otherwise a Blocked state is cleared, the jump is measured
        /// against the previous baseline, and display and baseline are refreshed. Example: baseline
        /// 20 min and new 26 min gives a 6 minute jump, so it alerts; 25 min gives no alert.
        /// </summary>
        private bool UpdateDashboardItem(Drive.Controls.Interfaces.IMyRouteDashboardItem item, IAssistanceTrackInfo estimation)
        {
            bool showTraffic = false;

            if (estimation.IsBlocked)
            {
                item.ItemState = Drive.Controls.Interfaces.MyRouteDashboardItemState.Blocked;
                item.LastEstimatedTime = estimation.RemainingTime;
                return false;
            }
            else
            {                
                if (item.ItemState == Drive.Controls.Interfaces.MyRouteDashboardItemState.Blocked)
                {
                    item.ItemState = Drive.Controls.Interfaces.MyRouteDashboardItemState.Default;
                }
            }

            var timeDifference = estimation.RemainingTime - item.LastEstimatedTime;

            // If time is significantly longer: alert!
            if (timeDifference.TotalMinutes > MyRouteAssistancePresenter.ALERT_TIME_CHANGE_THRESHOLD)
            {
                item.ItemState = Drive.Controls.Interfaces.MyRouteDashboardItemState.TrafficAlert;
                showTraffic = true;
                // One handle is shared by all items, so a newer alert cancels the revert scheduled
                // for any earlier one. After 30 s the item returns to Default unless it has become
                // Blocked.
                if (this.updateDashboardItemDeferred != null)
                {
                    this.updateDashboardItemDeferred.Cancel();
                }
                this.updateDashboardItemDeferred = Deferred.Execute(() =>
                {
                    //// After alert time, item state will be changed back to normal when track is not blocked.
                    if (item.ItemState != Drive.Controls.Interfaces.MyRouteDashboardItemState.Blocked)
                    {
                        item.ItemState = Drive.Controls.Interfaces.MyRouteDashboardItemState.Default;
                    }
                }, ALERT_SHOW_TIME);
            }

            var time = TimeHelper.GetReadableMeasure(estimation.RemainingTime.TotalSeconds, true);
            item.EstimationUnit = time.Unit;
            item.EstimationValue = time.Value;
            // The baseline moves on every update, so alerts measure the change since the previous
            // estimate, not since the plan.
            item.LastEstimatedTime = estimation.RemainingTime;

            return showTraffic;
        }

        /// <summary>
        /// Iterates over a copy because RemoveTrack removes from shownTracks. The new-route item is
        /// removed and its button handler detached, so a later item is not double-subscribed.
        /// </summary>
        private void CleanAssistance()
        {
            var tracksToRemove = this.shownTracks.ToList();

            foreach (var track in tracksToRemove)
            {
                RemoveTrack(track);
            }

            if (this.newTrackItem != null)
            {
                this.myRouteDashboardPresenter.RemoveItem(this.newTrackItem);
                this.newTrackItem.NewTrackButtonClick -= this.OnNewTrackButtonClicked;
                this.newTrackItem = null;
            }
        }

        /// <summary>
        /// When the drawer is not closed the slide-out is instant. The dashboard is unsubscribed
        /// from the drawer before it moves.
        /// </summary>
        private void DashboardSlideOut(double duration)
        {
            if (!this.drawerMenu.IsClosed())
            {
                duration = 0;
            }

            this.drawerMenu.UnsubscribeControl(this.dashboard);
            this.dashboard.SlideOut(duration);
        }

        private void DashboardSlideIn(double duration)
        {
            if (!this.drawerMenu.IsClosed())
            {
                duration = 0;   // dash directly if the drawer was opening as we don't want to abort the animation as it would cause some front-map issues
            }

            // With zero duration the dashboard is subscribed at once. Otherwise it stays
            // unsubscribed during the animation and is subscribed by the completion handler.
            if (duration == 0)
            {
                this.drawerMenu.SubscribeControl(this.dashboard);
            }
            else
            {
                this.drawerMenu.UnsubscribeControl(this.dashboard);
                this.dashboard.SlideInCompleted += this.OnDashboardSlideInStoryboardCompleted;
            }

            this.dashboard.SlideIn(duration);
        }

        private void OnDashboardSlideInStoryboardCompleted(object sender, EventArgs e)
        {
            // The handler removes itself first, so it runs once per slide-in and does not
            // accumulate across repeated starts.
            this.dashboard.SlideInCompleted -= this.OnDashboardSlideInStoryboardCompleted;
            this.drawerMenu.SubscribeControl(this.dashboard);
        }

        /// <summary>
        /// This is the callback of the 2000 ms timer set in StartAssistance. It does nothing if any
        /// update or entry has already added a track.
        /// </summary>
        private void CheckInitialStateOpen()
        {
            //// If there are no tracks in My Route dashboard
            //// we show initial state. It's possible that OnAssistanceUpdated
            //// event is not received when entering MyRoute Assistance
            if (!this.shownTracks.Any())
            {
                this.OpenInitialState();
            }
        }
    }

    /// <summary>
    /// Two tracks count as equal when their Ids match, whatever other fields they hold. LINQ
    /// Contains and Except rely on this for set membership.
    /// </summary>
    public class TrackComparer : IEqualityComparer<ITrack>
    {
        /// <summary>
        /// Compares tracks by ID.
        /// </summary>
        public bool Equals(ITrack x, ITrack y)
        {
            return x.Id == y.Id;
        }

        /// <summary>
        /// Hashing only the Id keeps equal tracks in the same bucket, consistent with Equals.
        /// </summary>
        public int GetHashCode(ITrack obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
