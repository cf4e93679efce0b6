/*
 * Keeps the map's traffic display in step with the user's traffic settings, the zoom level, the
 * map center and the current route, and shows incident details when a traffic icon is tapped. The
 * constructor wires map, timer and service events, then ApplyTrafficSettings runs the polling
 * timer and the CenterChanged subscription only while flow or on-route traffic is enabled. Vector
 * traffic is requested through RequestTrafficArea only while IsVectorTraffic holds, and the
 * service's request state is mirrored on the map's progress indicator. A tapped incident is turned
 * into a panel item, the map is moved so the icon stays above the drawer, and the drawer is
 * opened.
 */
namespace Drive.Presenters
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Microsoft.Phone.Maps.Controls;

    using Nokia.CALTATO;

    using Windows.Foundation;
    using Windows.System;

    using Common.Assets.i18n;
    using Drive.Controls;
    using Drive.Controls.Interfaces;
    using Converters;
    using Entities;
    using FrameworkExtensions;
    using Drive.Pages;
    using Services;
    using Services.Interfaces;
    using Utils;

    using GenericMeasure = Entities.GenericMeasure;
    using Point = Windows.Foundation.Point;
    using Rect = Windows.Foundation.Rect;
    using NavigationPage = Drive.Pages.NavigationPage;

    public class TrafficPresenter
    {
        private readonly ITrafficService traffic;

        private readonly ITrafficSettingsService trafficSettings;

        private readonly IAppSettingsService appSettings;

        private readonly INetworkInfoService networkService;

        private readonly IPositioningService positioning;

        private readonly IAnalyticsService analytics;

        private readonly IRichMap map;

        private readonly IMapExtension mapExtension;

        /// <summary>
        /// Polls for traffic around the map center; ApplyTrafficSettings starts and stops it.
        /// </summary>
        private readonly DispatcherTimer trafficTimer;

        /// <summary>
        /// Route whose along-route traffic flag follows the settings; null when no route is shown.
        /// </summary>
        private IMapRoute mapRoute;

        public TrafficPresenter(IRichMap map, ITrafficService traffic, ITrafficSettingsService trafficSettings, INetworkInfoService networkService, IPositioningService positioning, IAppSettingsService appSettings, IAnalyticsService analytics)
        {
            this.map = map;
            this.mapExtension = map.MapExtension;
            this.traffic = traffic;
            this.trafficSettings = trafficSettings;
            this.appSettings = appSettings;
            this.networkService = networkService;
            this.positioning = positioning;
            this.analytics = analytics;

            // The one-argument TimeSpan constructor takes 100-nanosecond ticks, so PollingInterval
            // is read as a tick count.
            this.trafficTimer = new DispatcherTimer { Interval = new TimeSpan(trafficSettings.PollingInterval) };
            this.trafficTimer.Tick += OnTrafficTimerTicked;

            this.traffic.RequestStateChanged += OnRequestStateChanged;

            this.map.RawMapControl.ZoomLevelChanged += OnZoomLevelChanged;
            this.map.TrafficFlowEnabledChanged += OnTrafficFlowEnabledChanged;
            this.map.TrafficErrorBarTap += OnTrafficErrorBarTap;
            this.map.FullScreenChanged += OnFullScreenChanged;

            this.map.MapExtension.MapTapTriggered += OnMapTapTriggered;
            this.map.MapExtension.MapPanTriggered += this.OnMapPanTriggered;

            // Runs once at construction so the timer, the CenterChanged subscription and traffic
            // visibility match the map's current flags.
            this.ApplyTrafficSettings();
        }

        /// <summary>
        /// Unsubscribe from all handlers to marke this class ready for garbage collection.
        /// </summary>
        public void Terminate()
        {
            // Stopping the timer before detaching its handler keeps a pending tick from requesting
            // traffic after termination.
            this.trafficTimer.Stop();
            this.trafficTimer.Tick -= OnTrafficTimerTicked;
            this.traffic.RequestStateChanged -= OnRequestStateChanged;
        }

        public void OnRouteAdded(IMapRoute mapRoute)
        {
            this.mapRoute = mapRoute;
            // Copies the on-route flag at the moment the route is added; later changes reach it
            // through ApplyTrafficSettings.
            this.mapRoute.TrafficAlongRouteDisplayed = this.map.TrafficOnRouteEnabled;
        }

        public void OnRouteRemoved(IMapRoute mapRoute)
        {
            // Comparing instances keeps a newer route from being dropped when an older one is
            // reported as removed.
            if (this.mapRoute == mapRoute)
            {
                this.mapRoute = null;
            }
        }

        private void OnZoomLevelChanged(object sender, MapZoomLevelChangedEventArgs e)
        {
            // Entering the vector range triggers an immediate request instead of waiting for the
            // timer. With a minimum of 12 and flow enabled, zooming from 11 to 13 finds
            // TrafficVisible false and IsVectorTraffic true, so traffic is shown and requested;
            // zooming back to 11 only hides it.
            if (!this.mapExtension.TrafficVisible && this.IsVectorTraffic)
            {
                this.mapExtension.TrafficVisible = this.IsVectorTraffic;

                this.RequestTrafficArea(true);
            }
            else
            {
                this.mapExtension.TrafficVisible = this.IsVectorTraffic;
            }
        }

        private void OnMapCenterChanged(object sender, MapCenterChangedEventArgs e)
        {
            // Only subscribed while a traffic mode is on, so panning with traffic off sends no
            // requests.
            this.RequestTrafficArea(true);
        }

        private void OnRequestStateChanged(object sender, TrafficRequestState e)
        {
            this.map.SetTrafficProgressState(e);
        }

        private void OnTrafficFlowEnabledChanged(object sender, EventArgs<bool> e)
        {
            // Settings are applied first so the timer and visibility reflect the new flag; a
            // request is only made when traffic is being turned on.
            this.ApplyTrafficSettings();

            if (e.Value)
            {
                this.RequestTrafficArea(true);
            }
        }

        private void OnTrafficErrorBarTap(object sender, GestureEventArgs e)
        {
            // Checks run in order, and only the first failing one shows a dialog: no connection,
            // then the app set offline, then no internet. If all pass, the tap does nothing.
            if (!this.networkService.IsConnectionEnabled())
            {
                // Airplane mode opens its own settings page; otherwise the cellular settings page
                // is opened.
                var uri = this.networkService.IsAirplaneMode() ? "ms-settings-airplanemode:" : "ms-settings-cellular:";
                this.map.ShowTrafficErrorDialog(
                    TrafficErrors.PhoneOffline, async () =>
                    {
                        await Launcher.LaunchUriAsync(new Uri(uri));
                        // Clears the error state once the settings page has been launched.
                        this.map.SetTrafficProgressState(TrafficRequestState.DONE);
                    });
            }
            else if (!this.appSettings.Online)
            {
                this.map.ShowTrafficErrorDialog(
                    TrafficErrors.NoData, () =>
                    {
                        // The root visual is expected to be a Frame; the online flag is pushed to
                        // its page only when that page is a NavigationPage.
                        var navigationPage = (Application.Current.RootVisual as System.Windows.Controls.Frame).Content;

                        var page = navigationPage as NavigationPage;
                        if (page != null)
                        {
                            page.IsOnline = this.appSettings.Online;
                        }

                        // Force traffic refreshing id temporarily offline
                        if (!this.appSettings.Online)
                        {
                            // While the app stays offline, the service is marked temporarily
                            // online and the engine is asked directly for traffic around the map
                            // center.
                            this.traffic.IsTemporaryOnline = true;
                            this.traffic.trafficEngine.RequestTraffic(this.map.MapExtension.Center, this.trafficSettings.PollingRadius);
                        }

                        this.RequestTrafficAreaOrTiles();
                    });
            }
            else if (!this.networkService.IsConnectionAvaliable())
            {
                // The retry itself is the dialog's action.
                this.map.ShowTrafficErrorDialog(
                    TrafficErrors.NoInternet, this.RequestTrafficAreaOrTiles);
            }
        }

        private void OnFullScreenChanged(object sender, EventArgs<bool> e)
        {
            // Reapplies the service's current state so the progress indicator in the new screen
            // mode matches it.
            this.map.SetTrafficProgressState(traffic.State);
        }
        
        private void OnTrafficTimerTicked(object sender, EventArgs args)
        {
            // Every tick re-requests the visible area and discards any earlier pending request.
            this.RequestTrafficArea(true);
        }

        private void ApplyTrafficSettings()
        {
            if (this.mapRoute != null)
            {
                this.mapRoute.TrafficAlongRouteDisplayed = this.map.TrafficOnRouteEnabled;
            }

            this.mapExtension.TrafficVisible = this.IsVectorTraffic;

            // Either traffic mode keeps polling alive; with both off, the timer stops and center
            // changes are ignored.
            if (this.map.TrafficFlowEnabled || this.map.TrafficOnRouteEnabled)
            {
                this.trafficTimer.Start();
                this.map.RawMapControl.CenterChanged += this.OnMapCenterChanged;
            }
            else
            {
                this.trafficTimer.Stop();
                this.map.RawMapControl.CenterChanged -= this.OnMapCenterChanged;
            }
        }

        private void RequestTrafficArea(bool discardPreviuoisRequests)
        {
            if (this.IsVectorTraffic)
            {
                // Every caller in this class passes true, so a new request always supersedes older
                // ones.
                this.traffic.RequestTraffic(map.Center, trafficSettings.PollingRadius, discardPreviuoisRequests);
            }
        }

        private bool IsVectorTraffic
        {
            get
            {
                // The zoom must be strictly greater than the minimum, so a zoom equal to the
                // threshold counts as non-vector.
                return 
                    this.map.ZoomLevel > this.trafficSettings.MinZoomLevelVectorTraffic
                    && (this.map.TrafficFlowEnabled || this.map.TrafficOnRouteEnabled);
            }
        }

        private void RequestTrafficAreaOrTiles()
        {
            if (IsVectorTraffic)
            {
                RequestTrafficArea(true);
                return;
            }

            // Below the vector zoom range, tiles are used instead and the indicator is set to DONE
            // because no vector request is pending.
            this.map.SetupTrafficTiles();
            this.map.SetTrafficProgressState(TrafficRequestState.DONE);
        }

        private void OnMapPanTriggered(object sender, MapPanEventArgs mapPanEventArgs)
        {
            // Any pan closes the incident drawer.
            this.map.RawTrafficControl.CloseDrawer(true);
        }

        /// <summary>
        /// This hook is called when user click something on the map. If user clicks on a traffic incident,
        /// then it needs to be shown in a panel on the bottom of the map.
        /// </summary>
        /// <param name="sender">Sending object reference.</param>
        /// <param name="e">Generic event arguments.</param>
        private void OnMapTapTriggered(object sender, MapTapEventArgs e)
        {
            if (!this.map.TrafficEventsTapEnabled)
            {
                return;
            }

            Point position = e.Position;
            // Hit area is a 20 by 20 pixel square centered on the tap; a tap at (100, 200) tests x
            // 90 to 110 and y 190 to 210.
            var touchArea = new Rect(position.X - 10, position.Y - 10, 20, 20);
            var selectedMapObjects = this.mapExtension.SelectObjects(touchArea);

            if (selectedMapObjects != null && selectedMapObjects.Count > 0)
            {
                // When the first hit is a place marker, the tap belongs to that marker and the
                // drawer is left as it is.
                var mapObject = selectedMapObjects[0];

                if (mapObject.MapObjectType == MapObjectType.PlaceMarker)
                {
                    return;
                }
            }

            // Reached also when SelectObjects returns null, in which case no traffic event is found.
            var clickedTrafficEvent = selectedMapObjects == null ? null :
                    selectedMapObjects.Where(x => x.MapObjectType == MapObjectType.TrafficEvent).
                        OfType<IMapTrafficEvent>().FirstOrDefault();

            if (clickedTrafficEvent != null)
            {
                // The panel content is set before the map moves and the drawer opens, so the
                // drawer never opens with the previous incident.
                this.map.RawTrafficControl.TrafficEvent = ParseTrafficEvent(clickedTrafficEvent.TrafficEvent);
                this.DisplayTrafficEventOnMap(clickedTrafficEvent);

                this.map.RawTrafficControl.OpenDrawer();

                // Counts as on-route only with a current route and an event that lies on it.
                var isOnRoute = this.mapRoute != null && clickedTrafficEvent.TrafficEvent != null
                             && clickedTrafficEvent.TrafficEvent.IsOnRoute(this.mapRoute.Route);
                this.analytics.LogEvent("Incident_tapped", 0, "OnRoute", isOnRoute ? "Yes" : "No");
            }
            else
            {
                // A tap that hits no traffic event closes the drawer.
                this.map.RawTrafficControl.CloseDrawer(true);
            }
        }

        private TrafficIncidentPanoramaItem ParseTrafficEvent(ITrafficEvent trafficEvent)
        {
            // Panel text comes straight from the event, using its off-route icon.
            var item = new TrafficIncidentPanoramaItem
            {
                Icon = trafficEvent.IconOffRoute,
                EventText = trafficEvent.EventText,
                AffectedLength = trafficEvent.AffectedLength,
                AffectedStreets = trafficEvent.AffectedStreets,
                UpdateDate = trafficEvent.UpdateDate
            };
            
            // Figure out more agressive event categories
            var sc = new TrafficIconConverter();
            // Category and severity come from the icon, then drive the panel color and category
            // text.
            var categorySeverity = sc.IconToCategorySeverity(trafficEvent.IconOffRoute);
            item.Color = sc.SeverityToColor(categorySeverity.Severity);
            item.Category = sc.CategoryToString(categorySeverity);

            // Starts from the item's SpeedLimit, which the initializer above does not set; for
            // on-route events CalculateDelay overwrites it through its out parameter.
            double freeSpeed = item.SpeedLimit;
            var severityString = sc.SeverityToString(categorySeverity);

            if (this.mapRoute != null && trafficEvent.IsOnRoute(this.mapRoute.Route))
            {
                var delay = TrafficHelper.CalculateDelay(this.traffic, trafficEvent, this.mapRoute.Route, out freeSpeed);
                // A zero delay keeps the severity text taken from the icon.
                if (delay != 0)
                {
                    severityString = this.GetTrafficEventDelayString(delay);
                }
            }

            item.Severity = severityString;
            // The cast to uint drops any fractional part of the speed.
            item.SpeedLimit = (uint)freeSpeed;

            return item;
        }
        
        private string GetTrafficEventDelayString(double delay)
        {
            // The delay is turned into a readable value and unit, joined as "value unit", then put
            // into the localized delay text.
            GenericMeasure timeMeasure = TimeHelper.GetReadableMeasure(delay, true);

            string measure = string.Format("{0} {1}", timeMeasure.Value, timeMeasure.Unit);
            return string.Format(StringResources.wp_drive_traffic_details_delay_e0x, measure);
        }

        /// <summary>
        /// This function moves the map into a position where given traffic icon can still be displayed above
        /// our event drawer.
        /// </summary>
        /// <param name="trafficEvent">Clicked traffic icon on the map.</param>
        private void DisplayTrafficEventOnMap(IMapTrafficEvent trafficEvent)
        {
            double leftMargin;
            double topMargin;
            double rightMargin;
            double bottomMargin;

            // A pitched map gets larger top and bottom margins (100 instead of 60 and 80) than a
            // flat one.
            if (map.Pitch > 0)
            {
                // X_left, Y_top and Y_bottom are margins round the area of map. Those are taken from design
                // documents. Or are the same 40px that margins are around main panels, which we usually base
                // our design on.
                leftMargin = 40;
                topMargin = 100;
                rightMargin = map.RawMapControl.ActualWidth - 80;
                bottomMargin = map.RawMapControl.ActualHeight - 100 - this.map.RawTrafficControl.DrawerVisibleHeight;
            }
            else
            {
                // X_left, Y_top and Y_bottom are margins round the area of map. Those are taken from design
                // documents. Or are the same 40px that margins are around main panels, which we usually base
                // our design on.
                leftMargin = 40;
                topMargin = 60;
                rightMargin = map.RawMapControl.ActualWidth - 80;
                bottomMargin = map.RawMapControl.ActualHeight - 80 - this.map.RawTrafficControl.DrawerVisibleHeight;
            }
            
            // Rect takes x, y, width and height, so the last two values are sizes. On a flat 480
            // by 800 map with a 300 pixel drawer, the rect spans x 40 to 440 and y 60 to 480,
            // leaving 320 pixels below for the 300 pixel drawer.
            var screenRect = new Rect(leftMargin, topMargin, rightMargin, bottomMargin);
            // Moves the map with a linear animation so the incident's affected area fits inside
            // that rect.
            this.mapExtension.MoveTo(trafficEvent.TrafficEvent.AffectedArea, screenRect, Animation.LINEAR);
        }
    }
}
