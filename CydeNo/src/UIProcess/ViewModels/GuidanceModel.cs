/*
 * Wraps the shared ManagedGuidance engine for walking turn-by-turn guidance and exposes its
 * distances, time to arrival, maneuver text and state as bindable properties. StartGuidance first
 * runs PrepareForGuidance, which captures the map control, keeps the phone awake and subscribes to
 * the engine's events; StopGuidance undoes the subscription and the wake lock. Each engine update
 * raises property change for every public property, so the getters read fresh values from the
 * engine. Reroute and arrival events set the Rerouting and destinationReached flags, which
 * CurrentState combines with GPS status, and each change is broadcast through VisualStateUpdated.
 * The last received maneuver is held back in tempManeuver, so CurrentManeuver runs one maneuver
 * behind the engine.
 */
using MapControl = CydeNo.UIComponents.MapControl;
using System;
using System.Device.Location;
using System.Linq;
using System.Reflection;
using System.Windows;
using Microsoft.Phone.Shell;
using CydeNo.Extensions;
using CydeNo.i18n;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Routes.RouteEngines;
using CydeNo.UIComponents.Routes.RouteEngines.NMAA;
using NMAA = CydeNo.UIComponents.MapEngines.NMAA;

namespace CydeNo.UIProcess.ViewModels
{
    public class GuidanceModel : ViewModelBase
    {
        #region GuidanceState enum

        public enum GuidanceState
        {
            None,
            NoGps,
            Rerouting,
            DestinationReached,
            OffRoute
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Builds the unit converter from the map control's settings, so
        /// MapService.Current.MapControl must already be non-null when a model is created or this
        /// throws.
        /// </summary>
        public GuidanceModel()
        {
            IMapSettings settings = MapService.Current.MapControl.Settings;
            unitConverter = new DistanceValueUnitObjectConverter(settings);
            routeOverviewIcon = NMAAHelper.GetManeuverIcon(ManagedIconId.End);
        }
        #endregion


        #region Events

        public event EventHandler<GeneralEventArgs> VisualStateUpdated;

        public event NextManeuverEventHandler ManeuverAvailableEvent;

        public event EventHandler ModelRestored;

        public event EventHandler DestinationReachedEvent;

        #endregion


        #region Delegates

        //delegates
        public delegate void NextManeuverEventHandler(ManagedManeuver nextManeuver, ManagedManeuver currentManeuver);

        #endregion

        #region Instance & Property

        /// <summary>
        /// Static, so every GuidanceModel shares one engine reference, fetched on the first read of
        /// Guidance and reused after that.
        /// </summary>
        private static ManagedGuidance instance;

        public ManagedGuidance Guidance
        {
            get
            {
                return instance == null ? (instance = ManagedGuidance.Instance()) : instance;
            }
        }

        #endregion


        #region Fields
        
        /// <summary>
        /// Turns raw engine distances and times into ValueUnit objects, using the units chosen in
        /// the map settings.
        /// </summary>
        private readonly DistanceValueUnitObjectConverter unitConverter;
        // The string to be shown as maneuver action.
        private string currentManeuverAction = string.Empty;
        // The string to be shown as next maneuver distance.
        private string nextManeuverDistance = string.Empty;
        // The icon to show for the list of maneuvers.
        private readonly string routeOverviewIcon;
        // The last maneuver that was received.
        private ManagedManeuver tempManeuver;
        /// <summary>
        /// Last non-null next maneuver read from the engine; the reroute-end handler also sets it,
        /// to the maneuver after the next one.
        /// </summary>
        private ManagedManeuver nextManeuver;
        /// <summary>
        /// Null until PrepareForGuidance or Restore captures it; both StartGuidance overloads
        /// return early while it is null.
        /// </summary>
        private MapControl mapControl;
        /// <summary>
        /// TimeToArrival value that ttaUnits was last built from; it starts at 0, so while the
        /// engine reports 0, TtaUnits returns null.
        /// </summary>
        private int prevTime;
        private ValueUnit[] ttaUnits;
        /// <summary>
        /// Set by the arrival event and cleared by PrepareForGuidance; while set, it outranks every
        /// other state in CurrentState.
        /// </summary>
        private bool destinationReached;

        #endregion


        #region Properties & fields

        /// <summary>
        /// Falls back to the localized unknown-street text when the engine's road name is null or
        /// empty.
        /// </summary>
        public string CurrentManeuverStreet
        {
            get
            {
                if (!string.IsNullOrEmpty(Guidance.RoadName))
                {
                    return Guidance.RoadName;
                }


                return LocalizedResourceStrings.WALKNAV_HEADER_UNKNOWNSTREET;
            }
        }

        // The action to take on the current maneuver.
        public string CurrentManeuverAction
        {
            get
            {
                var distance =
                    ((ValueUnit)
                     this.unitConverter.Convert(Guidance.NextManeuverDistance, null,
                                                DistanceValueUnitObjectConverter.ConvertType.Distance, null));

                // The maneuver's text is looked up as a resource key and formatted with the
                // converted distance. If the converter returns null or the engine has no next
                // maneuver, the previous string is kept, so the view shows the last action instead
                // of going blank.
                this.currentManeuverAction = distance != null && Guidance.NextManeuver != null
                                                 ? string.Format(
                                                     System.Globalization.CultureInfo.InvariantCulture,
                                                     LocalizedResourceStrings.GUIDANCE_MANEUVER_ACTION_DISTANCE, 
                                                     AppResources.ResourceManager.GetString(NMAAHelper.GetManeuverText(Guidance.NextManeuver),AppResources.Culture),
                                                     distance.Translation)
                                                 : this.currentManeuverAction;

                return this.currentManeuverAction;
            }
        }

        //To be added to visual(maps) content
        public string RouteOverviewIcon
        {
            get
            {
                return this.routeOverviewIcon;
            }
        }

        public ValueUnit DestinationDistance
        {
            get
            {
                // Converted again on each read, with no caching.
                return (ValueUnit)unitConverter.Convert(Guidance.DestinationDistance, null, DistanceValueUnitObjectConverter.ConvertType.Distance, null);
            }
        }

        public ValueUnit[] TtaUnits
        {
            get
            {

                // Rebuilds the array only when the engine's time differs from the last value
                // converted, so repeated reads that follow property-change bursts return the same
                // array.
                if (prevTime != Guidance.TimeToArrival)
                {
                    prevTime = Guidance.TimeToArrival;
                    var tta =
                        (ValueUnit)
                        unitConverter.Convert(Guidance.TimeToArrival, null, DistanceValueUnitObjectConverter.ConvertType.TimeToArrival, null);

                    // Pairs values and units by index and truncates to the shorter array; for
                    // example, 2 values and 3 units give 2 entries, each with an empty middle
                    // string.
                    ttaUnits = new ValueUnit[Math.Min(tta.Values.Length, tta.Units.Length)];
                    for (int i = 0; i < ttaUnits.Length; i++)
                    {
                        ttaUnits[i] = new ValueUnit(tta.Values[i], string.Empty, tta.Units[i]);
                    }
                }

                return this.ttaUnits;

            }
        }

        public string NextManeuverDistance
        {
            get
            {
                var distance = (ValueUnit)unitConverter.Convert(Guidance.NextManeuverDistance, null, DistanceValueUnitObjectConverter.ConvertType.Distance, null);

                // Updates only while the remaining distance is above 0; at 0 the last formatted
                // string is returned unchanged.
                this.nextManeuverDistance = distance != null && Guidance.NextManeuverDistance > 0 ?
                                            string.Format(System.Globalization.CultureInfo.InvariantCulture, LocalizedResourceStrings.GUIDANCE_NEXTMANEUVER_DISTANCE, distance.Translation) : nextManeuverDistance;

                return this.nextManeuverDistance;

            }
        }

        public ManagedManeuver NextManeuver
        {
            get
            {
                //Everytime when this update, the next maneuver will be also update.
                if (Guidance.NextManeuver != null)
                {
                    nextManeuver = Guidance.NextManeuver;
                }

                // Each read raises VisualStateUpdated. Since every engine update raises property
                // change for all properties, any binding to this property also broadcasts the
                // state.
                SendVisualStateUpdateEvent();

                return nextManeuver;
            }
        }

        public bool IsNextManeuverEnd
        {
            get
            {
                // Reads the NextManeuver getter up to twice, and each read raises
                // VisualStateUpdated again.
                if (NextManeuver == null)
                {
                    return false;
                }

                return NextManeuver.ActionId == ManagedActionId.Arrive;
            }
        }

        // The road to turn on after the current manuever
        public string NextRoadName
        {
            get
            {
                // Reads the cached field rather than the engine, so it reflects whichever maneuver
                // the NextManeuver getter or the reroute-end handler stored last.
                if (nextManeuver == null)
                {
                    return string.Empty;
                }

                return nextManeuver.NextRoadName;
            }
        }

        // The current maneuver being navigated
        public ManagedManeuver CurrentManeuver { get; private set; }

        // The last reroute location.
        public GeoCoordinate LastRerouteLocation { get; private set; }
        
        // Current guidance error message.
        public string ErrorText
        {
            get
            {
                // Only NoGps and Rerouting produce text; None, OffRoute and DestinationReached
                // give an empty string.
                if (this.CurrentState == GuidanceState.NoGps)
                {
                    return LocalizedResourceStrings.WALKNAV_HEADER_NOTIFICATION_NOGPS;
                }

                if (this.CurrentState == GuidanceState.Rerouting)
                {
                    return LocalizedResourceStrings.WALKNAV_HEADER_NOTIFICATION_UPDATEROUTE;
                }

                return string.Empty;
            }
        }

        // Current State
        public GuidanceState CurrentState
        {
            get
            {
                // Checks run in priority order: arrival first, then location status, then
                // rerouting, then a pending maneuver. For example, a reroute that runs while GPS
                // is unavailable reports NoGps, and OffRoute is left for when none of these checks
                // match.
                if (destinationReached) 
                    return GuidanceState.DestinationReached;
                if (MapService.Current.MapControl.LocationSource.Status != LocationStatus.Available) 
                    return GuidanceState.NoGps;
                if (Rerouting) 
                    return GuidanceState.Rerouting;
                if (Guidance.NextManeuver != null) 
                    return GuidanceState.None;

                return GuidanceState.OffRoute;
            }
        }

        /// <summary>
        /// Restore returns without doing anything unless this has been set first.
        /// </summary>
        public SearchResult Destination { get; set; }

        private bool Rerouting { get; set; }
        #endregion


        #region Methods

        public bool HasRouteInformation()
        {
            // Route information counts as present only while the engine reports a remaining
            // destination distance above 0.
            return (Guidance.DestinationDistance > 0);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Preparation runs before the null checks, so the map control is captured before it is
        /// tested.
        /// </summary>
        public void StartGuidance(ManagedRoute mosRoute)
        {
            bool simulate = this.PrepareForGuidance();
            if (mosRoute == null || this.mapControl == null)
            {
                return;
            }

            if (simulate)
            {
                Guidance.Simulate(mosRoute, 10);
            }
            else
            {
                Guidance.Navigate(mosRoute);
            }
        }

        /// <summary>
        /// Requests a walking route from the map's current location to the destination. State reads
        /// as Rerouting until the route result arrives, and then guidance starts on the returned
        /// route.
        /// </summary>
        public void StartGuidance(SearchResult destination)
        {
            bool simulate = this.PrepareForGuidance();
            if (destination == null || this.mapControl == null)
            {
                return;
            }
            // start the routing operation             
            NMAARouteProvider request = new NMAARouteProvider
            {
                Start = new SearchResult { Location = this.mapControl.LocationSource.Location },
                End = destination,
                CurrentMode = RouteProvider.TransportMode.Walk
            };
            RouteHandler handler = null;
            // The handler removes itself before doing anything else, so it runs for a single route
            // result.
            handler = delegate(object sender, RouteProvider.TransportMode mode, bool failed)
            {
                request.ResultReceivedEvent -= handler;
                // When routing fails, a message is shown, the map heading is reset to 0 and the
                // compass button is hidden. The app then switches back to the main page, and
                // guidance is never started.
                if (failed)
                {
                    MessageBox.Show(AppResources.DIRECTIONS_ERROR_NO_PEDESTRIAN_ROUTE_MESSAGE, AppResources.DIRECTIONS_ERROR_NO_PEDESTRIAN_ROUTE_CAPTION, MessageBoxButton.OK);
                    mapControl.Heading = 0;

                    var compassBtn = mapControl.CompassButton.Content as CompassButton;
                    if (compassBtn != null)
                    {
                        compassBtn.IsCompassAlwaysHidden = true; // Support of hiding the compass button.
                    }

                    var app = Application.Current as App;
                    if (app != null)
                    {
                        app.SetMainAsRoot();
                    }
                    return;
                }

// Styling the route layer
                this.Rerouting = false;
                // Rerouting is cleared and broadcast before the route layer and the engine receive
                // the new route.
                this.SendVisualStateUpdateEvent();
                var routeLayer = NMAA.AppLayers.RouteLayer;
                if (routeLayer != null)
                {
                    routeLayer.Start = request.Start;
                    routeLayer.End = request.End;
                    routeLayer.Route = request.GetRoute(request.CurrentMode) as ManagedRoute;
                }

                //Add route to guidance for turn-by-turn navigation
                var route = request.GetRoute(request.CurrentMode) as ManagedRoute;
                if (route != null)
                {
                    // Start navigation
                    if (simulate)
                    {
                        Guidance.Simulate(route, 10);
                    }
                    else
                    {
                        Guidance.Navigate(route);
                    }
                }
                else
                {
                    // If the provider returned no ManagedRoute, guidance falls back to the engine
                    // navigating straight to the destination's coordinates.
                    Guidance.NavigateTo(destination.Location.Latitude, destination.Location.Longitude, false);
                }
            };

            // The handler is attached before the request is sent, so a result raised during
            // RequestRoute still reaches it.
            request.ResultReceivedEvent += handler;

            request.RequestRoute(request.CurrentMode);

            this.Rerouting = true;
            this.SendVisualStateUpdateEvent();
        }

        /// <summary>
        /// Does not reset destinationReached or Rerouting; PrepareForGuidance clears
        /// destinationReached on the next start.
        /// </summary>
        public void StopGuidance()
        {
            Guidance.Stop();

            UnBindGuidanceEvents();

            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        #region Recover guidance after app return from backgroud

        /// <summary>
        /// Rebuilds guidance after the app returns: it recomputes a walking route from the current
        /// location to the stored Destination and then starts guidance on it. Rerouting is set
        /// before the request so the view shows the update notice.
        /// </summary>
        public void Restore()
        {
            mapControl = MapService.Current.MapControl;
            if (mapControl == null || this.Destination == null)
            {
                return;
            }
            // Start the routing operation
            NMAARouteProvider request = new NMAARouteProvider
            {
                Start = new SearchResult { Location = this.mapControl.LocationSource.Location },
                End = this.Destination,
                CurrentMode = RouteProvider.TransportMode.Walk
            };

            RouteHandler handler = null;
            handler =(object sender, RouteProvider.TransportMode mode, bool failed) =>
                                             {
                                                 request.ResultReceivedEvent -= handler;
                                                 var route = request.GetRoute(request.CurrentMode) as ManagedRoute;
                                                 // If no route comes back, Rerouting is cleared and
                                                 // ModelRestored is still raised.
                                                 if (route == null)
                                                 {
                                                     // With no route, guidance is not restarted, but
                                                     // listeners still get a state update and
                                                     // ModelRestored so they can continue.
                                                     this.Rerouting = false;
                                                     this.SendVisualStateUpdateEvent();
                                                     if (null != ModelRestored)
                                                         ModelRestored(this, EventArgs.Empty);
                                                     return;
                                                 }
                                                 var routeLayer = NMAA.AppLayers.RouteLayer;
                                                 if (routeLayer != null)
                                                 {
                                                     routeLayer.Route = request.GetRoute(request.CurrentMode) as ManagedRoute;
                                                 }

                                                 // set-up the maneuvers and the turn-by-turn view component i.e. used to display the maneuvers rather than just showing the global route
                                                 if (route.Maneuvers != null && route.Maneuvers.Any())
                                                 {
                                                     // Seeds CurrentManeuver with the route's first
                                                     // maneuver. The later StartGuidance call passes null
                                                     // to InitializeFirstManeuver, which leaves this
                                                     // value in place.
                                                     InitializeFirstManeuver(route.Maneuvers.First());
                                                 }

                                                 this.Rerouting = false;
                                                 // StartGuidance runs PrepareForGuidance again, which
                                                 // re-captures the map control and subscribes the
                                                 // engine events.
                                                 this.StartGuidance(route);
                                                 this.SendVisualStateUpdateEvent();

                                                 if (null != ModelRestored)
                                                     ModelRestored(this, EventArgs.Empty);
                                             };

            this.Rerouting = true; 
            request.ResultReceivedEvent += handler;
            request.RequestRoute(request.CurrentMode);
            
            this.SendVisualStateUpdateEvent();
        }

 
        #endregion

        // Update Texts for Language Change
        public void RefreshErrorText()
        {
            // Re-raises ErrorText so bindings read the localized strings again after a language
            // change.
            this.OnPropertyChanged("ErrorText");
        }

        #endregion

        #region guidance

        /// <summary>
        /// A null argument leaves both tempManeuver and CurrentManeuver unchanged; only a non-null
        /// maneuver replaces them.
        /// </summary>
        private void InitializeFirstManeuver(ManagedManeuver maneuver)
        {
            if (maneuver != null)
            {
                this.tempManeuver = maneuver;
                this.CurrentManeuver = this.tempManeuver;
            }
        }

        // return true for simulation
        private bool PrepareForGuidance()
        {
            bool simulate = false;
            this.destinationReached = false;
            // If no map control exists, this returns before idle detection is changed or any event
            // is subscribed.
            this.mapControl = MapService.Current.MapControl;
            if (this.mapControl == null)
            {
                return false;
            }

            // Don't let the phone sleep while waiting for the next maneuver
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            // Start listening to events
            this.InitializeFirstManeuver(null);

            this.BindGuidanceEvents();

            return simulate;
        }

        /// <summary>
        /// Uses +=, so each call adds another subscription; UnBindGuidanceEvents removes one set
        /// and is called from StopGuidance.
        /// </summary>
        private void BindGuidanceEvents()
        {
            Guidance.GuidanceUpdatedEvent += this.OnGuidanceUpdatedEvent;
            Guidance.DestinationReachedEvent += this.OnGuidanceDestinationReachedEvent;
            Guidance.ManeuverAvailableEvent += this.OnManeuverAvailableEvent;
            Guidance.RerouteBeginEvent += this.OnGuidanceRerouteBeginEvent;
            Guidance.RerouteEndEvent += this.OnGuidanceRerouteEndEvent;
            Guidance.RerouteFailedEvent += this.OnGuidanceRerouteFailedEvent;
        }

        private void UnBindGuidanceEvents()
        {
            Guidance.GuidanceUpdatedEvent -= this.OnGuidanceUpdatedEvent;
            Guidance.DestinationReachedEvent -= this.OnGuidanceDestinationReachedEvent;
            Guidance.ManeuverAvailableEvent -= this.OnManeuverAvailableEvent;
            Guidance.RerouteBeginEvent -= this.OnGuidanceRerouteBeginEvent;
            Guidance.RerouteEndEvent -= this.OnGuidanceRerouteEndEvent;
            Guidance.RerouteFailedEvent -= this.OnGuidanceRerouteFailedEvent;
            // Clearing tempManeuver means the next session's first ManeuverAvailable sets
            // CurrentManeuver to null and records LastRerouteLocation.
            this.tempManeuver = null;
        }

        private void SendVisualStateUpdateEvent()
        {
            if (this.VisualStateUpdated != null)
            {
                // The event carries CurrentState as evaluated at the moment of sending.
                this.VisualStateUpdated(this, new GeneralEventArgs(this.CurrentState));
            }
        }

        private void OnGuidanceUpdatedEvent(object sender, EventArgs e)
        {
            // GetProperties() with no flags returns all public instance and static properties, so
            // every public property, including the event-raising NextManeuver, gets a change
            // notification.
            PropertyInfo[] properties = typeof(GuidanceModel).GetProperties();
            foreach (PropertyInfo property in properties)
            {
                this.OnPropertyChanged(property.Name);
            }
        }

        private void OnGuidanceDestinationReachedEvent(object sender, EventArgs e)
        {
            // The flag is set before the broadcast so listeners read DestinationReached. The
            // held-back maneuver is promoted to current at that moment.
            this.destinationReached = true;
            this.CurrentManeuver = this.tempManeuver;
            this.SendVisualStateUpdateEvent();

            if (this.DestinationReachedEvent != null)
                DestinationReachedEvent(this, null);
        }

        private void OnGuidanceRerouteBeginEvent(object sender, EventArgs e)
        {
            // Dropping tempManeuver keeps a maneuver from the old route from being promoted when
            // the new route's first maneuver arrives.
            this.tempManeuver = null;
            this.Rerouting = true;
            this.SendVisualStateUpdateEvent();
        }

        private void OnGuidanceRerouteEndEvent(object sender, EventArgs e)
        {
            this.Rerouting = false;
            var routeLayer = NMAA.AppLayers.RouteLayer;
            if (routeLayer != null)
            {
                routeLayer.Route = Guidance.Route;
            }
            // The state is broadcast before the maneuver fields below are refreshed from the new
            // route.
            this.SendVisualStateUpdateEvent();

            // After a reroute, the current maneuver and the held-back one both become the engine's
            // next maneuver, and nextManeuver becomes the one after it.
            this.CurrentManeuver = Guidance.NextManeuver;

            this.tempManeuver = Guidance.NextManeuver; // to display correct maneuver in turnbyturn view
            
            //Indicates the next maneuver
            this.nextManeuver = Guidance.AfterNextManeuver;

            // ManeuverAvailableEvent is raised as (after-next, next) only when the new route has a
            // next maneuver.
            if (Guidance.NextManeuver != null)
            {
                if (this.ManeuverAvailableEvent != null)
                {
                    this.ManeuverAvailableEvent(nextManeuver, this.CurrentManeuver);
                }
            }
        }

        private void OnGuidanceRerouteFailedEvent(object sender, EventArgs e)
        {
            // Only the flag is cleared here; no VisualStateUpdated is sent from this handler.
            this.Rerouting = false;
            InitializeFirstManeuver(null); // to avoid displaying old maneuver in turn by turn popup
        }



        private void OnManeuverAvailableEvent(object sender, ManagedManeuverAvailableEventArgs e)
        {
            // Shifts the maneuvers: the previously received maneuver becomes current and the new
            // one is held back. For example, if A then B arrive after a start, then after A the
            // current maneuver is null and A is held, and after B the current maneuver is A and B
            // is held.
            this.CurrentManeuver = this.tempManeuver;

            // The maneuver needs to be really changed
            if (CurrentManeuver == null)
            {
                // A null current maneuver marks the first maneuver since the start, a reroute
                // begin or a failure, so the map location at that point is recorded.
                LastRerouteLocation = mapControl.LocationSource.Location;
            }
            this.tempManeuver = e.Maneuver;

            //Indicates the next maneuver at the middle of the phone.
         
            if (this.ManeuverAvailableEvent != null)
            {
                // Listeners receive the newly arrived maneuver as the next one and the promoted
                // maneuver as the current one.
                this.ManeuverAvailableEvent(e.Maneuver, this.CurrentManeuver);
            }
        }
        #endregion
    }
}
