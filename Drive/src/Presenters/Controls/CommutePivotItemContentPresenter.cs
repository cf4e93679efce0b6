namespace Drive.Presenters.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Drive.Common.Assets.i18n;
    using Drive.Common.Entities;
    using Drive.Controls;
    using Drive.Controls.Interfaces;
    using Drive.Entities;
    using Drive.Extensions;
    using Drive.Extensions.Base;
    using Drive.FrameworkExtensions;
    using Drive.Model;
    using Drive.Presenters.Controls.Interfaces;
    using Drive.Services;
    using Drive.Services.Interfaces;
    using Drive.Utils;
    using Nokia.CALTATO;

    /// <summary>
    /// Pivot item content presenter.
    /// </summary>
    public class CommutePivotItemContentPresenter : ICommutePivotItemContentPresenter
    {
        /// <summary>
        /// My route service instance.
        /// </summary>
        private readonly IMyRouteService myRouteService;

        /// <summary>
        /// My route storage instance.
        /// </summary>
        private readonly IMyRouteStorageService myRouteStorage;

        /// <summary>
        /// Favorites service instance.
        /// </summary>
        private readonly IFavoritesService favoriteService;

        /// <summary>
        /// Analytics service instance.
        /// </summary>
        private readonly IAnalyticsService analytics;

        /// <summary>
        /// Collection of track list item controls mapped by track id.
        /// </summary>
        private IDictionary<uint, ITrackListItem> trackControls;

        /// <summary>
        /// Timer used to update traffic data.
        /// </summary>
        private DispatcherTimer trafficUpdateTimer;

        /// <summary>
        /// Gets or sets the commute instance.
        /// </summary>
        public ICommute Commute { get; private set; }

        /// <summary>
        /// Gets and sets the pivot item content.
        /// </summary>
        public ICommutePivotItemContent PivotItemContent { get; private set; }

        /// <summary>
        /// True if a commute information is presented, and the default time suggestion is given.
        /// False otherwise.
        /// </summary>
        public bool IsSuggested { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommutePivotItemContentPresenter"/> class.
        /// </summary>
        /// <param name="commute">Commute instance.</param>
        /// <param name="commutePivotItem">Pivot item content instance.</param>
        public CommutePivotItemContentPresenter(ICommute commute, ICommutePivotItemContent commutePivotItem)
        {
            // Services are taken once from the application context; the presenter holds them for
            // its whole lifetime.
            this.Commute = commute;
            this.myRouteService = ApplicationContext.Services.MyRoute;
            this.myRouteStorage = ApplicationContext.Services.MyRouteStorage;
            this.favoriteService = ApplicationContext.Services.FavoritesService;
            this.analytics = ApplicationContext.Services.Analytics;
            this.trackControls = new Dictionary<uint, ITrackListItem>();
            this.PivotItemContent = commutePivotItem;

            // Fill commute address
            Destination destination = myRouteStorage.GetDestinationForPlace(commute.End);
            // If the end place has no stored destination, the address is left unset and not
            // cleared.
            if (destination != null)
            { 
                PivotItemContent.CommuteAddress = destination.AddressSubTitle;
            }                       

            // Only the first three tracks are shown. They are taken before sorting, so these are
            // the first three as stored, ordered with unblocked tracks first (false sorts before
            // true) and then by shortest estimate.
            foreach (var track in commute.Tracks.Take(3).OrderBy(x => x.IsBlocking).ThenBy(x => x.EstimatedTime))
            {
                var trackContent = new TrackListItem
                {
                    TrackId = track.Id,
                    TrackName = track.Name
                };

                // The traffic graph is cleared on first fill and drawn only after a traffic
                // update.
                this.UpdateTrackListItem(trackContent, track, false);

                trackContent.IconTap += this.OnTrackListItemIconTap;
                trackContent.DescriptionTap += this.OnTrackListItemDescriptionTap;
                // Add throws on a duplicate track id, so the three tracks shown must have distinct
                // ids.
                this.trackControls.Add(track.Id, trackContent);
            }

            // This order comes from the Dictionary's enumeration, which is not guaranteed to
            // follow insertion order; UpdateTracks sorts again explicitly.
            this.PivotItemContent.TrackListItems = this.trackControls.Values.ToList<ITrackListItem>();
        }

        /// <summary>
        /// Starts updating traffic.
        /// </summary>
        public void StartUpdatingTraffic()
        {
            // Calling this again while a timer exists does nothing, so the timer and its handler
            // are attached only once.
            if (this.trafficUpdateTimer == null)
            {
                this.trafficUpdateTimer = new DispatcherTimer()
                {
                    Interval = MyRouteService.TRAFFIC_UPDATE_INTERVAL,
                };

                this.trafficUpdateTimer.Tick += this.OnTrafficUpdateTimerTick;
                this.trafficUpdateTimer.Start();
                // The first update runs at once instead of waiting one full interval.
                this.UpdateTraffic();
            }
        }

        /// <summary>
        /// Terminates the pivot item content.
        /// </summary>
        public void Terminate()
        {
            // The timer reference is kept after stopping, so StartUpdatingTraffic will not make a
            // new timer after Terminate.
            if (this.trafficUpdateTimer != null)
            {
                this.trafficUpdateTimer.Tick -= this.OnTrafficUpdateTimerTick;
                this.trafficUpdateTimer.Stop();
            }
        }

        #region Private methods

        /// <summary>
        /// Converts NMA Standard Traffic Information from a given track to an appropiate
        /// collection of TrafficInfo entities used to update the UI
        /// </summary>
        /// <param name="track">A track from the current commute that contains Traffic Information
        /// to be converted</param>
        /// <returns>Traffic information entities for the track.</returns>
        private IEnumerable<TrafficInfo> GetUITrafficPatternFromTrack(ITrack track)
        {
            // Selection is deferred, so the pattern is read from the track graph each time it is
            // enumerated, not when it is returned.
            return track.TrafficLevelGraph.Select(x => 
                new TrafficInfo(
                    ((uint)x.Level),
                    x.PercentLength
                ));
        }

        /// <summary>
        /// Updates tracks.
        /// </summary>
        private void UpdateTracks()
        {
            // reset the timer
            this.trafficUpdateTimer.Stop();
            // Restarting after each completed update measures the next interval from now, so a
            // manual or timed update is not followed quickly by another.
            this.trafficUpdateTimer.Start();

            foreach (var track in this.Commute.Tracks.Take(3))
            {
                // Throws if the commute's first three tracks no longer match the ids captured in
                // the constructor.
                var trackItem = this.trackControls[track.Id];
                this.UpdateTrackListItem(trackItem, track, true);
            }

            // Re-sorted on every update: unblocked first, then by the latest estimated time. First
            // throws if an item's track is no longer in the commute.
            this.PivotItemContent.TrackListItems = trackControls.Values.OrderBy(x => x.IsBlocked).ThenBy(x => this.Commute.Tracks.First(z => z.Id == x.TrackId).EstimatedTime).ToList<ITrackListItem>();
        }

        /// <summary>
        /// Updates a track list item.
        /// </summary>
        /// <param name="trackItem">Track item to be updated.</param>
        /// <param name="track">Track to use as a data source.</param>
        /// <param name="updateTrafficGraph">If set true, the graph will be updated.</param>
        private void UpdateTrackListItem(ITrackListItem trackItem, ITrack track, bool updateTrafficGraph)
        {
            // Travel time is left unchanged for a blocked track, so the last values stay on the
            // item.
            if (track.IsBlocking)
            {
                trackItem.IsBlocked = true;
            }
            else
            {
                // Travel time.
                var time = MeasureHelper.GetReadableTimeToDestination((int)track.EstimatedTime.TotalSeconds);
                trackItem.TravelTimeValue = time.Value;
                trackItem.TravelTimeUnit = time.Unit;

                trackItem.IsBlocked = false;
            }

            if (updateTrafficGraph)
            {
                trackItem.TrafficPattern = this.GetUITrafficPatternFromTrack(track);
            }
            else
            {
                trackItem.TrafficPattern = null;
            }
        }

        /// <summary>
        /// Updates the traffic information.
        /// </summary>
        private void UpdateTraffic()
        {
            // Both outcomes refresh the track list, so a failed update still re-sorts the list and
            // restarts the timer.
            this.myRouteService.UpdateTraffic(this.Commute, (timestamp) =>
            {
                this.PivotItemContent.TrafficUpdateInfo = string.Format(StringResources.wp7_drive_MyCommute_Overview_Updated, TimeFormatter.FormatShortString(timestamp));

                // Update track list.
                // Note: track list update must be done after updating the current traffic info
                // message because the track list order depends on the EstimatedTime property.
                // If EstimatedTime is updated before the current traffic info message, order of
                // tracks will be wrong.
                this.UpdateTracks();
            },
             (MyRouteError error) =>
             {
                 // If something goes wrong, providing false timeStamp accordingly, and then
                 // keeping the UI updated
                 this.PivotItemContent.TrafficUpdateInfo = StringResources.WP_Drive_MyCommute_TimeStamp_2;

                 // If there's an error while updating the traffic, don't stop updating
                 // keep trying
                 this.UpdateTracks();
             }
             , true
             );
        }

        /// <summary>
        /// Called when a tick occurs in traffic update timer.
        /// </summary>
        /// <param name="sender">Timer instance.</param>
        /// <param name="e">Event data</param>
        private void OnTrafficUpdateTimerTick(object sender, EventArgs e)
        {
            this.UpdateTraffic();
        }

        /// <summary>
        /// Called when track list item icon is tapped.
        /// </summary>
        /// <param name="sender">Track list item.</param>
        /// <param name="e">Event data.</param>
        private void OnTrackListItemIconTap(object sender, GestureEventArgs e)
        {
            // A sender that is not an ITrackListItem gives null and fails at the next line.
            var trackItem = sender as ITrackListItem;
            ApplicationModel.Instance.CurrentTrackId = trackItem.TrackId;
            ApplicationModel.Instance.CurrentCommuteId = this.Commute.Id;
            ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.MyRouteAssistance;
            LogNACEvent("MC_start", 0, trackItem);
            // Any query parameter on the current page means the page was opened from a suggestion
            // link, which changes how the navigation page is opened.
            var isSuggestConnected = UriParamHelper.ParseURIParameters(NavigationHelper.CurrentUri.OriginalString).Count > 0;
            NavigationHelper.GotoNavigationPage(isSuggestConnected);
        }

        /// <summary>
        /// Called when track list item description is tapped.
        /// </summary>
        /// <param name="sender">Track list item.</param>
        /// <param name="e">Event data.</param>
        private void OnTrackListItemDescriptionTap(object sender, GestureEventArgs e)
        {
            var trackItem = sender as ITrackListItem;
            ApplicationModel.Instance.CurrentTrackId = trackItem.TrackId;
            ApplicationModel.Instance.CurrentCommuteId = this.Commute.Id;
            LogNACEvent("MC_overview", 0, trackItem);

            // The current query string is passed on, so the overview page sees the same parameters
            // as this page.
            var parameters = UriParamHelper.ParseURIParameters(NavigationHelper.CurrentUri.OriginalString);
            NavigationHelper.Navigate("/Pages/CommuteOverviewPage.xaml" + UriParamHelper.ToQueryString(parameters));
        }

        /// <summary>
        /// Logs ETT1 to ETT3 for the shown order. A slot with no item is "0"; a slot whose track id
        /// is not found is left out of the map.
        /// </summary>
        private void LogNACEvent(string eventName, int importanceLevel, ITrackListItem selectedTrackItem)
        {
            Dictionary<string, string> additionalInfoMap = new Dictionary<string, string>();
            additionalInfoMap["OriginalSuggestion"] = (this.IsSuggested) ? "Yes" : "No";

            if (PivotItemContent.TrackListItems.Contains(selectedTrackItem))
            {
                // Route is 1-based, e.g. the top item is logged as "1".
                additionalInfoMap["Route"] = (PivotItemContent.TrackListItems.IndexOf(selectedTrackItem) + 1).ToString();
            }

            for (int i = 0; i < 3; i++)
            {
                string paramName = "ETT" + (i + 1);
                if (PivotItemContent.TrackListItems.Count > i)
                {
                    var currentTrackId = PivotItemContent.TrackListItems[i].TrackId;
                    var track = Commute.Tracks.FirstOrDefault(x => x.Id == currentTrackId);
                    if (track != null)
                    {
                        if (track.IsBlocking)
                        {
                            additionalInfoMap[paramName] = "Blocked";
                        }
                        else
                        {
                            additionalInfoMap[paramName] = track.EstimatedTime.ToString();
                        }
                    }
                }
                else // fill in with 0s in such cases
                {
                    additionalInfoMap[paramName] = "0";
                }
            }

            analytics.LogEvent(eventName, importanceLevel, additionalInfoMap);
        }
        #endregion
    }
}
