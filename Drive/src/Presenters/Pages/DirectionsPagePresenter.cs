/*
 * Presents the turn-by-turn direction list for the current route and starts guidance from it.
 * Setup binds the page to this presenter and reads the route; OnLoaded then defers LoadList, which
 * walks maneuvers and route elements together to build maneuver rows and traffic rows in between.
 * The finished list is published once through DirectionsList, which the page binds to. The start
 * button runs PushGuidance, which may show a stop-navigation dialog or a missing-voice dialog
 * first, then switches to guidance mode, opens the navigation page and logs analytics.
 */
namespace Drive.Presenters.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Nokia.CALTATO;
    using Drive.Common.Assets.i18n;
    using Drive.Converters;
    using Drive.Entities;
    using Drive.Entities.GuidanceAnalytics;
    using Drive.FrameworkExtensions;
    using Drive.Model;
    using Drive.Pages;
    using Drive.Services.Interfaces;
    using Drive.Utils;

    public class DirectionsPagePresenter : ApplicationPagePresenter, INotifyPropertyChanged
    {
        private ITrafficService trafficService;
        private DirectionsPage directionsPage;
        private ObservableCollection<DirectionItemModel> directionsList;
        private IGuidanceService guidanceService;
        private IVoiceService voiceService;
        private IAnalyticsService analyticsService;
        private IAppSettingsService appSettings;
        /// <summary>
        /// Set once the user agrees to stop the running navigation, so the re-entered PushGuidance
        /// does not ask a second time.
        /// </summary>
        private bool stopCurrentNavigation;
        /// <summary>
        /// Captured in Setup from ApplicationModel and used by LoadList; a null value means no list
        /// is built.
        /// </summary>
        private IRoute route;
        
        public ObservableCollection<DirectionItemModel> DirectionsList
        {
            get { return this.directionsList; }
            // Raises a change only when a different collection instance is assigned, so the page
            // sees one whole replacement, not the individual adds LoadList makes while building.
            private set
            {
                if (this.directionsList != value)
                {
                    this.directionsList = value;
                    this.NotifyPropertyChanged("DirectionsList");
                }
            }
        }

        public override void Setup(IPage page)
        {
            // The page must be the DirectionsPage that this presenter sets itself as data context
            // for; the handlers hooked here are what drive loading and the start of guidance.
            this.directionsPage = page as DirectionsPage;
            this.directionsPage.DataContext = this;
            this.directionsPage.StartNavigationButtonClick += this.OnStartNavigationButtonClicked;
            this.directionsPage.Loaded += this.OnLoaded;
            this.trafficService = ApplicationContext.Services.Traffic;
            this.route = ApplicationModel.Instance.CurrentRoute;
            this.guidanceService = ApplicationContext.Services.Guidance;
            this.voiceService = ApplicationContext.Services.Voice;
            this.analyticsService = ApplicationContext.Services.Analytics;
            this.appSettings = ApplicationContext.Services.AppSettings;

            // Without a route there is nothing to show, so the page is popped; OnLoaded checks the
            // route again, so no list is built in that case.
            if (this.route == null)
            {
                NavigationHelper.PopBack();
            }

            return; 
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooked on first use so the list is built once even if the page raises Loaded
            // again.
            this.directionsPage.Loaded -= this.OnLoaded;
            bool trafficReady = true;
            if (this.route != null)
            {
                // Loading runs through Deferred with a delay of 200 rather than inside the Loaded
                // handler itself.
                Deferred.Execute(() =>
                {
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    this.LoadList(trafficReady);
                    stopwatch.Stop();
                }, delay: 200);
            }
        }

        private void OnStartNavigationButtonClicked(object sender, RoutedEventArgs e)
        {
            this.analyticsService.LogEvent("StartClicked");

            this.PushGuidance();
        }

        private void PushGuidance()
        {
            // While another navigation is running the user must first confirm stopping it; the
            // callback sets the flag and the restart request, then re-enters this method, which
            // skips this branch and goes on to the voice check.
            if (this.guidanceService.IsNavigating && !this.stopCurrentNavigation)
            {
                RoutingErrorDialogPresenter.ShowStopCurrentNavigationDialog(
                    () => 
                    {
                        AnalyticsHelper.LogNavigationDoneSearchEvent("NavigationCancelled", 1);
                        this.stopCurrentNavigation = true;
                        ApplicationModel.Instance.RestartGuidance = true;
                        this.PushGuidance();
                    }, 
                    this.directionsPage);
                return;
            }
            
            bool downloadVoiceDialogShown = ApplicationModel.Instance.DownloadVoiceDialogShown;
            // Offers voice download only when it has not been offered before, no voice is
            // installed, and the voice service is not empty.
            if (!downloadVoiceDialogShown && !this.voiceService.HasInstalledVoices && !this.voiceService.IsEmpty)
            {
                RoutingErrorDialogPresenter.ShowNoVoiceDialog(
                    closeReason =>
                    {
                        // Dismissing with the back key does nothing; the first button goes to
                        // voice download with pushGuidance=1 in the query, and any other button
                        // starts guidance without a voice. Analytics are logged for both non-back
                        // choices.
                        if (closeReason != CloseReason.BackKey)
                        {
                            if (closeReason == CloseReason.FirstButton)
                            {
                                IDictionary<string, string> queryString = this.directionsPage.NavigationContext.QueryString;
                                queryString["pushGuidance"] = 1.ToString();
                                NavigationHelper.Navigate("/Pages/VoiceDownloadPage.xaml", queryString);
                            }
                            else
                            {
                                ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Guidance;
                                this.GoToNavigationPage();
                            }

                            this.LogNavigationStartedNACEvent();
                        }
                    },
                    this.directionsPage);
                // Marked right after the dialog is shown, so later starts skip the dialog whatever
                // the user chose.
                ApplicationModel.Instance.DownloadVoiceDialogShown = true;
                return;
            }

            ApplicationModel.Instance.CurrentDriveMode = ApplicationModel.DriveMode.Guidance;
            this.GoToNavigationPage();
            this.LogNavigationStartedNACEvent();
        }
        private void GoToNavigationPage()
        {
            IDictionary<string, string> queryString = this.directionsPage.NavigationContext.QueryString;
            // Step mode is chosen when the page's query string holds a valid target destination.
            bool useStepMode = InternalUriHelper.HasValidTargetDestination(queryString);
            NavigationHelper.GotoNavigationPage(useStepMode);
        }
        /// <summary>
        /// Always stores the selected destination rank and the search request id on
        /// ApplicationModel; the NavigationStarted event is sent only when the query string carried
        /// search.requestId.
        /// </summary>
        private void LogNavigationStartedNACEvent()
        {
            IDictionary<string, string> queryParams = this.directionsPage.NavigationContext.QueryString;
            string requestId = queryParams.ContainsKey("search.requestId") ? queryParams["search.requestId"] : null;
            string destinationRank = ApplicationModel.Instance.SelectedDestinationIndex.ToString();
            string placeId = ApplicationModel.Instance.SelectedDestination.PlaceId;

            ApplicationModel.Instance.CurrentDestinationRank = destinationRank;
            ApplicationModel.Instance.CurrentRequestId = requestId;
            if (requestId != null)
            {
                Dictionary<string, string> eventProperties = new Dictionary<string,string>();
                if (requestId != null)
                {
                    eventProperties["X-NoSE-Client-RequestID"] = requestId;
                }
                if (destinationRank != null)
                {
                    eventProperties["Rank"] = destinationRank;
                }
                if (placeId != null)
                {
                    eventProperties["PlaceId"] = placeId;
                }
                this.analyticsService.LogEvent("NavigationStarted", (int)ApplicationModel.DriveMode.Guidance, eventProperties);
            }
        }

        /// <summary>
        /// Builds rows by walking two enumerators in step: the maneuver enumerator, and one shared
        /// route-element enumerator that each maneuver drains until it reaches the element whose Id
        /// matches that maneuver's last route element. For each element, wholeTripTime grows by the
        /// element's time, readableTrafficSegmentTime by its plain travel time, and
        /// trafficSegmentTime by its traffic-aware time; a traffic row is inserted when the icon
        /// event changes or when a maneuver ends with delay or a pending icon.
        /// </summary>
        private void LoadList(bool includeTraffic)
        {
            ObservableCollection<DirectionItemModel> directionsList = new ObservableCollection<DirectionItemModel>();
            double wholeTripTime = 0;

            /*
             * Retrieval of all maneuvers.
             */
            var maneuversEnumerator = this.route.Maneuvers.GetEnumerator();
            // An empty maneuver list returns without assigning DirectionsList, so the page keeps
            // whatever list it had.
            if (!maneuversEnumerator.MoveNext())
            {
                return;
            }

            //Add the first maneuver
            directionsList.Add(this.ConvertToCommonModel(maneuversEnumerator.Current, isFirst: true, timeFromStart: wholeTripTime));

            var routeElementsEnumerator = this.route.RouteElements.GetEnumerator();

            while (maneuversEnumerator.MoveNext())
            {
                bool maneuversEnd = false;
                ITrafficEvent oldIconTrafficEvent = null;
                double trafficSegmentTime = 0;
                // Per maneuver: readableTrafficSegmentTime is the time without traffic and
                // trafficSegmentTime the time with traffic since the last traffic row; their
                // difference is the delay.
                double readableTrafficSegmentTime = 0;

                while (routeElementsEnumerator.MoveNext())
                {
                    IRouteElement routeElement = routeElementsEnumerator.Current;
                    double elementTravelTime = routeElement.RoadElement.TravelTime;
                    if (includeTraffic)
                    {
                        // Only events that lie on this route count; the first with a valid icon
                        // represents the element, and any event without a valid icon makes the
                        // element's time come from the speed limit instead.
                        var trafficEvents = this.trafficService.RelevantTrafficEvents(routeElement.RoadElement, routeElement.DrivingDirection).Where(x => x.IsOnRoute(this.route));
                        var newIconTrafficEvent = trafficEvents.Where(x => x.IconOnRoute != null && x.IconOnRoute.IsValid).FirstOrDefault();
                        bool containsBrokenTrafficEvents = trafficEvents.Where(x => x.IconOnRoute == null || !x.IconOnRoute.IsValid).Any();
                        double speed = TrafficHelper.CalculateSpeedLimit(trafficEvents);

                        // Decided before this element's time is added, so a saved row covers only
                        // the preceding elements. Example: old null, new event X, delay 0.5 gives
                        // no row, and the earlier elements join X's segment.
                        bool shouldSaveTrafficItem = this.ShouldSaveTrafficItem(oldIconTrafficEvent, newIconTrafficEvent, trafficSegmentTime - readableTrafficSegmentTime);

                        if (shouldSaveTrafficItem)
                        {
                            var oldItem = ConvertToCommonModel(oldIconTrafficEvent, readableTrafficSegmentTime, trafficSegmentTime);
                            if (oldItem != null)
                            {
                                directionsList.Add(oldItem);
                            }

                            oldIconTrafficEvent = null;
                            trafficSegmentTime = 0;
                            readableTrafficSegmentTime = 0;
                        }

                        // Replaced on every element, including when no row was saved, so the
                        // segment carries the latest icon event.
                        oldIconTrafficEvent = newIconTrafficEvent;

                        if (containsBrokenTrafficEvents)
                        {
                            if (speed != 0)
                            {
                                //km/h to m/s
                                speed = speed / MeasureHelper.UNIT_MPS_TO_KPH;
                                // The traffic-aware time is never less than the element's normal
                                // travel time, so a speed limit above free-flow speed cannot
                                // shorten the trip.
                                var currentSegmentTime = Math.Max(TrafficHelper.CalculateLength(routeElement.RoadElement) / speed, routeElement.RoadElement.TravelTime);
                                wholeTripTime += currentSegmentTime;
                                trafficSegmentTime += currentSegmentTime;
                            }
                            else
                            {
                                wholeTripTime += elementTravelTime;
                                // A zero speed marks the segment as stopped: Double.MinValue keeps
                                // trafficSegmentTime negative, so GetTrafficSeverity returns
                                // Blocking when a row is built from it.
                                trafficSegmentTime = Double.MinValue;
                            }
                        }
                        else
                        {
                            wholeTripTime += elementTravelTime;
                            trafficSegmentTime += elementTravelTime;
                        }
                    }
                    else
                    {
                        wholeTripTime += elementTravelTime;
                    }

                    readableTrafficSegmentTime += elementTravelTime;

                    // A maneuver with no route elements never matches, so it drains all remaining
                    // elements and is added after the loop; any later maneuvers then get the same
                    // time from start.
                    if (maneuversEnumerator.Current.RouteElements.Count != 0)
                    {
                        var lastRouteElement = maneuversEnumerator.Current.RouteElements.Last();
                        if (routeElement.Id == lastRouteElement.Id)
                        {
                            // At the end of a maneuver a traffic row is flushed if the delay
                            // exceeds one or an icon event is pending, so traffic rows always come
                            // before the maneuver they lead to.
                            if (trafficSegmentTime - readableTrafficSegmentTime > 1 || oldIconTrafficEvent != null)
                            {
                                var oldItem = ConvertToCommonModel(oldIconTrafficEvent, readableTrafficSegmentTime, trafficSegmentTime);
                                if (oldItem != null)
                                {
                                    directionsList.Add(oldItem);
                                }

                                oldIconTrafficEvent = null;
                                trafficSegmentTime = 0;
                                readableTrafficSegmentTime = 0;
                            }

                            directionsList.Add(this.ConvertToCommonModel(maneuversEnumerator.Current, isFirst: false, timeFromStart: wholeTripTime));
                            maneuversEnd = true;
                            break;
                        }
                    }
                }

                if (!maneuversEnd)
                {
                    directionsList.Add(this.ConvertToCommonModel(maneuversEnumerator.Current, isFirst: false, timeFromStart: wholeTripTime));
                }
            }

            // Published only after the whole list is built, so the binding updates once.
            this.DirectionsList = directionsList;
        }

        /// <summary>
        /// Decides whether the segment collected so far becomes a row before the icon event
        /// changes: no events gives false; a new event after none needs a delay of at least one; an
        /// event ending gives true; otherwise a row is saved if either icon has no known severity
        /// or the two severities differ.
        /// </summary>
        private bool ShouldSaveTrafficItem(ITrafficEvent oldIconTrafficEvent, ITrafficEvent newIconTrafficEvent, double trafficDelay)
        {
            bool isTimeLongEnough = trafficDelay >= 1;
            if (oldIconTrafficEvent == null && newIconTrafficEvent == null)
            {
                return false;
            }

            if (oldIconTrafficEvent == null && newIconTrafficEvent != null)
            {
                return isTimeLongEnough;
            }

            if (oldIconTrafficEvent != null && newIconTrafficEvent == null)
            {
                return true;
            }

            TrafficIncidentSeverity oldSeverity;
            CategorySeverityTuple oldIconTuple = new TrafficIconConverter().IconToCategorySeverity(oldIconTrafficEvent.IconOnRoute);
            if (oldIconTuple != null)
            {
                oldSeverity = oldIconTuple.Severity;
            }
            else
            {
                return true;
            }

            TrafficIncidentSeverity newSeverity;
            CategorySeverityTuple newIconTuple = new TrafficIconConverter().IconToCategorySeverity(newIconTrafficEvent.IconOnRoute);
            if (newIconTuple != null)
            {
                newSeverity = newIconTuple.Severity;
            }
            else
            {
                return true;
            }

            return newSeverity != oldSeverity;
        }

        /// <summary>
        /// Returns null for a null maneuver. The first row shows the next road name with the start
        /// label and start icon but no time; later rows show the maneuver text, the road, the
        /// readable time from start and the distance as "value unit".
        /// </summary>
        private DirectionItemModel ConvertToCommonModel(IManeuver maneuver, bool isFirst, double timeFromStart)
        {
            if (maneuver == null)
            {
                return null;
            }

            if (isFirst)
            {
                return new DirectionItemModel()
                {
                    Title = maneuver.NextRoadName,
                    DistanceFromStart = StringResources.WP_directions_man_START,
                    Image = DirectionsHelper.GetManeuverIcon(Nokia.CALTATO.IconId.IcRouteStart),
                    IsFirst = true
                };
            }
            else
            {
                var distanceMeasure = DistanceHelper.GetReadableDistanceMeasure(maneuver.DistanceFromStart);

                return new DirectionItemModel()
                {
                    Title = DirectionsHelper.GetManeuverText(maneuver.IconId),
                    SubTitle = maneuver.NextRoadName,
                    TimeFromStart = TimeHelper.GetReadableTimeString(timeFromStart, true),
                    DistanceFromStart = string.Format("{0} {1}", distanceMeasure.Value, distanceMeasure.Unit),
                    Image = DirectionsHelper.GetManeuverIcon(maneuver.IconId)
                };
            }
        }

        /// <summary>
        /// Builds a traffic row and returns null when the result is Normal, so quiet segments add
        /// no row. The message and severity come from the icon's category when it converts;
        /// otherwise both come from the two times via GetTrafficSeverity.
        /// </summary>
        private DirectionItemModel ConvertToCommonModel(ITrafficEvent iconTrafficEvent, double timeWithoutTraffic, double timeWithTraffic)
        {
            string msg = string.Empty;
            TrafficIncidentSeverity severity = TrafficIncidentSeverity.Normal;
            IIcon icon = iconTrafficEvent != null ? iconTrafficEvent.IconOnRoute : null;
            if (icon != null)
            {
                CategorySeverityTuple tuple = new TrafficIconConverter().IconToCategorySeverity(iconTrafficEvent.IconOnRoute);
                if (tuple != null)
                {
                    msg = new TrafficIconConverter().CategoryToString(tuple);
                    severity = tuple.Severity;
                }
            }

            if (string.IsNullOrEmpty(msg))
            {
                severity = this.GetTrafficSeverity(timeWithoutTraffic, timeWithTraffic);
                msg = new TrafficIconConverter().SeverityToString(severity);
            }

            if (severity == TrafficIncidentSeverity.Normal)
            {
                return null;
            }

            // Blocking rows say blocked; other rows show the extra time, e.g. 100 without and 250
            // with traffic give "+" and the readable form of 150.
            string subTitle = severity == TrafficIncidentSeverity.Blocking ? StringResources.WP_Drive_MyCommute_Status_blocked : "+" + TimeHelper.GetReadableTimeString(timeWithTraffic - timeWithoutTraffic, true);

            var driveItem = new DirectionItemModel()
            {
                Title = msg,
                SubTitle = subTitle,
                Image = IconToImageConverter.IconToImage(icon),
                TrafficSeverity = severity
            };
            return driveItem;
        }

        /// <summary>
        /// Maps the ratio of time with traffic to time without to a severity; a non-positive
        /// traffic time, such as the Double.MinValue marker, is Blocking. Example: 250 / 100 = 2.5,
        /// which is at least the first threshold and below 3, so High.
        /// </summary>
        private TrafficIncidentSeverity GetTrafficSeverity(double timeWithoutTraffic, double timeWithTraffic)
        {
            if (timeWithTraffic <= 0)
            {
                return TrafficIncidentSeverity.Blocking;
            }

            var delayRatio = timeWithTraffic / timeWithoutTraffic;

            // Ratios below this threshold are Normal and produce no row; from it up to below 3 is
            // High, from 3 up to below 32 VeryHigh, and 32 or more Blocking.
            if (delayRatio < 1.3636363636363635)
            {
                return TrafficIncidentSeverity.Normal;
            }
            else if (delayRatio < 3)
            {
                return TrafficIncidentSeverity.High;
            }
            else if (delayRatio < 32)
            {
                return TrafficIncidentSeverity.VeryHigh;
            }
            else
            {
                return TrafficIncidentSeverity.Blocking;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        protected virtual void NotifyPropertyChanged(string propertyName)
        {
            // The handler is only raised when there are subscribers.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
