/*
 * Wraps a turn-by-turn guidance engine. It starts and stops guidance or simulation, passes the
 * engine's maneuver, reroute and arrival events on as its own events, and raises speed-limit
 * warnings from position updates. When the engine reroutes on a build where Device.HasApolloBuild
 * is set, it compares the new route's maneuvers with a stored snapshot. If they differ, it either
 * asks for a full route from the current position, or guides along a recovery route to two points
 * on the previous route while a remainder route to the destination is calculated, then swaps to
 * the remainder route at a joining maneuver. Distance and time figures add offsets kept across
 * suspend and resume. Traffic delays are requested on route changes, on a timer and on setting or
 * network changes, and kept per road element id.
 */
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Services.Interfaces;
using Drive.Utils;

using Nokia.CALTATO;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

using Device = Drive.FrameworkExtensions.Device;

namespace Drive.Services
{
	public partial class GuidanceService : IGuidanceService
	{
		#region Constants

		public const int UNDEFINED_ICON_INDEX = 0;

		public const int REROUTING_ICON_INDEX = -1;

		public const double TRACKING_CENTER = 0.75; // Magic value from OWP calculating constants.
		public const double NOT_TRACKING_CENTER = 0.5; // Magic value from OWP calculating constants.

		// 13 m. / s. ~ 45 km/h ~28 mi/h
		public const int SUGGESTED_SIMULATION_SPEED_MPS = 13;

		/// <summary>
		/// IsWithinFollowRoadDistance compares these against NextManeuverDistance: on a motorway
		/// FollowRoad turns true only when the next maneuver is more than 10000 m away, elsewhere
		/// when it is more than 3000 m away. The urban value is also the default audio alert
		/// timeout, where it is read as milliseconds.
		/// </summary>
		private const int FOLLOW_HIGHWAY_THRESHOLD = 10000; // 10000m
		private const int FOLLOW_URBAN_ROAD_THRESHOLD = 3000; // 3000m

		private const double DEFAULT_SPEED_WARNER_HIGH_SPEED_BOUNDARY_MPS = 22.2; // 80km/h or 49.7 mph

		// The audio alert file path relative to app local storage
		private const string SPEED_EXCEEDED_AUDIO_ALERT_FILE_PATH = @"Assets\Sounds\g5war_speed_limit_soft4edit9";

		/// <summary>
		/// OnRerouteBegin increments the count on each engine reroute in recovery mode, so the
		/// second reroute (count 2) already triggers a full rerouting.
		/// </summary>
		private const int MAX_PARTIAL_REROUTING_COUNT = 2; // The max number of re-calculations of the recovery routing.

		#endregion

		#region Event Handlers

		public event EventHandler<EventArgs> FollowRoadChanged;

		public event EventHandler<EventArgs<IRoute>> NavigationStarted;

		public event EventHandler<EventArgs> NavigationFailed;

		public event EventHandler<EventArgs> NavigationStopped;

		public event EmptyEventHandler RerouteBegin;

		public event EmptyEventHandler RerouteEnd;

		public event EventHandler<EventArgs> SpeedExceededBegin;

		public event EventHandler<EventArgs> SpeedExceededEnd;

		public event EventHandler<EventArgs> SpeedExceededAudioAlert;

		public event EventHandler<EventArgs> DestinationReached;

		public event EventHandler<EventArgs> ManeuverAvailable;

		public event EmptyEventHandler RecoveryRouteSwapBegin;

		public event EmptyEventHandler RecoveryRouteSwapEnd;

		#endregion

		#region Member Variables

		/// <summary>
		/// Added to the engine's non-negative elapsed values by ElapsedDistance and ElapsedTime.
		/// ResetTrackingValues sets them to negatives, and Resume restores them from saved state.
		/// </summary>
		private int cumulatedDistance; // Keep distance to destination properties over guidance stop and start
		private int cumulatedTime;

		private readonly IGuidance guidance;
		private readonly IRoutingService routing;
		private readonly IGuidanceSettingsService guidanceSettings;
		private readonly IAppSettingsService appSettings;
		private readonly ITrafficService trafficService;
		private readonly ITrafficSettingsService trafficSettings;
		private DateTime lastGuidanceUpdateStamp = DateTime.MinValue;
		private readonly IPositioningService positioningService;
		private IRoutePositioningSimulator routePositioningSimulator;

		/// <summary>
		/// Environment.TickCount taken when an overspeeding episode began. 0 means no episode, and
		/// -1 means the audio alert already fired for the current episode.
		/// </summary>
		private long overspeedingMilliseconds;
		/// <summary>
		/// TickCount taken when speed first fell back within the limit after an episode; 0 means
		/// that has not been seen yet.
		/// </summary>
		private long nonOverspeedingMilliseconds;
		/// <summary>
		/// Milliseconds that overspeeding must last before the audio alert, and that normal speed
		/// must last before an episode is forgotten; 3000 unless the constructor gets another
		/// value.
		/// </summary>
		private readonly int audioAlertTimeout = FOLLOW_URBAN_ROAD_THRESHOLD;

		/// <summary>
		/// Last geometry point of the route being guided; full reroutes and remainder routes use it
		/// as their end.
		/// </summary>
		private IGeoCoordinates destination;
		/// <summary>
		/// Repeats traffic requests on the current route. It starts only when traffic is enabled or
		/// the network comes online, never in the constructor.
		/// </summary>
		private readonly DispatcherTimer trafficTimer;

		private IRouteElement firstCommonRouteElement;
		/// <summary>
		/// runningRecoveryRoute is true while the engine follows RecoveryRoute, and
		/// runningRemainderRoute after the swap onto RouteToFinalDestination; IsRunningRecoveryMode
		/// is true for either.
		/// </summary>
		private bool runningRecoveryRoute;
		private bool runningRemainderRoute;
		/// <summary>
		/// True while a remainder route calculation is queued or pending;
		/// CalculateRouteAndStartNavigation cancels routing when it is set.
		/// </summary>
		private bool calculatingRemainder;
		private int recoveryRoutingRecalculationCount;

		/// <summary>
		/// Distance and time beyond the end of the recovery route, computed by
		/// CalculateRecoveryJunctions and added to DestinationDistance and TimeToArrival while the
		/// recovery route runs.
		/// </summary>
		private int afterOverlapDuration;
		private int afterOverlapDistance;

		/// <summary>
		/// Snapshots of the last accepted route to the destination and of the recovery route.
		/// RecalculatedManeuversHaveChanged and CalculateRecoveryJunctions compare rerouted routes
		/// against them.
		/// </summary>
		private SimpleManeuverInfo[] routeToDestinationManeuvers;
		private SimpleManeuverInfo[] recoveryRouteManeuvers;
		/// <summary>
		/// Maneuvers on the stored route after the detour. When the engine announces a maneuver at
		/// either location, OnManeuverAvailable swaps to the remainder route.
		/// </summary>
		private SimpleManeuverInfo joiningManeuverInfo1;
		private SimpleManeuverInfo joiningManeuverInfo2;
		private string[] routeToDestinationElementIds;
		private string[] recoveryRouteElementIds;
		private double currentDelay;
		/// <summary>
		/// Delay per road element id from the latest traffic response; OnRouteUpdated replaces it
		/// with an empty dictionary on every route change.
		/// </summary>
		private IDictionary<string, double> calcualtedDelays = new Dictionary<string, double>();
		private TrafficRequestState trafficState;
		/// <summary>
		/// Set after one failed remainder calculation, so only one retry is queued.
		/// </summary>
		private bool remainderCalculationRetry;

		#endregion

		#region Public Properties

		public bool FollowRoad { get; private set; }

		public bool Rerouting { get; private set; }

		/// <summary>
		/// True only in Assistance mode; Simulation and Tracking modes count as not navigating.
		/// </summary>
		public bool IsNavigating
		{
			get { return guidance.GuidanceMode == GuidanceMode.Assistance; }
		}

		public string LastReroutingType { get; private set; }

		public IGeoCoordinates FirstIntersectionPoint { get; private set; }

		public IGeoCoordinates SecondIntersectionPoint { get; private set; }

		public IGeoCoordinates JoiningManeuverPoint1 { get; private set; }

		public IGeoCoordinates JoiningManeuverPoint2 { get; private set; }

		public IRoute RouteToFinalDestination { get; private set; }

		public IRoute RecoveryRoute { get; private set; }

		private bool IsSimulationMode
		{
			get { return routePositioningSimulator != null && routePositioningSimulator.IsRunning; }
		}

		public TrafficRequestState TrafficState { get { return trafficState; } }

		private IRoadElement RoadElement
		{
			get { return guidance.CurrentLocation != null ? guidance.CurrentLocation.Road : null; }
		}

		private string RoadElementId
		{
			get { return guidance.CurrentLocation != null && guidance.CurrentLocation.Road != null ? guidance.CurrentLocation.Road.Id : string.Empty; }
		}

		public GuidanceMode Mode
		{
			get { return guidance.GuidanceMode; }
		}

		/// <summary>
		/// In recovery mode, a next maneuver whose action is Enter is skipped, and the one after it
		/// is shown instead.
		/// </summary>
		public IManeuver NextManeuver
		{
			get
			{
				IManeuver result = guidance.NextManeuver;
				if (IsIgnorableManeuver(result))
				{
					result = guidance.AfterNextManeuver;
				}
				return result;
			}
		}

		/// <summary>
		/// When the after-next maneuver is skipped, the route is searched for the maneuver that
		/// follows it.
		/// </summary>
		public IManeuver AfterNextManeuver
		{
			get
			{
				IManeuver result = guidance.AfterNextManeuver;
				if (IsIgnorableManeuver(result))
				{
					result = RoutingGeoHelper.GetNextManeuver(guidance.Route, guidance.AfterNextManeuver);
				}
				return result;
			}
		}

		/// <summary>
		/// Follows the same skip rule as NextManeuver, so the distance always belongs to the
		/// maneuver that NextManeuver returns.
		/// </summary>
		public int NextManeuverDistance
		{
			get
			{
				int result = guidance.NextManeuverDistance;
				IManeuver maneuver = guidance.NextManeuver;
				if (IsIgnorableManeuver(maneuver))
				{
					result = guidance.AfterNextManeuverDistance;
				}
				return result;
			}
		}

		public bool IsOverspeeding { get; private set; }

		public IRoute CurrentRoute
		{
			get { return guidance.Route; }
		}

		/// <summary>
		/// Returns -1 while rerouting. A negative engine value passes through unchanged, so the
		/// offset never hides an invalid reading. Otherwise, for example, engine 1200 m plus an
		/// offset of 800 gives 2000.
		/// </summary>
		public int ElapsedDistance
		{
			get
			{
				int distance;

				if (Rerouting)
				{
					distance = -1;
				}
				else
				{
					if (guidance.ElapsedDistance >= 0)
					{
						distance = guidance.ElapsedDistance + cumulatedDistance;
					}
					else
					{
						distance = guidance.ElapsedDistance;
					}
				}

				return distance;
			}
		}

		/// <summary>
		/// Same offset rule as ElapsedDistance, but without the -1 during rerouting.
		/// </summary>
		public int ElapsedTime
		{
			get
			{
				var time = guidance.ElapsedTime;
				var validTime = time >= 0;
				if (validTime)
				{
				  time += cumulatedTime; 
				}
				return time;
			}
		}

		/// <summary>
		/// On a recovery route the engine only knows the distance to the end of that route, so
		/// afterOverlapDistance is added: 1500 m left plus 4200 m gives 5700. The result is -1
		/// while rerouting, without guidance, or when no next maneuver or route exists.
		/// </summary>
		public int DestinationDistance
		{
			get 
			{
				int distance;
			  if (Rerouting || guidance.GuidanceMode == GuidanceMode.None)
			  {
			    distance = -1;
			  }
			  else if (runningRecoveryRoute)
			  {
          IManeuver nextManeuver = NextManeuver;
          if (nextManeuver != null && CurrentRoute != null)
          {
            distance = guidance.DestinationDistance + afterOverlapDistance;
          }
          else
          {
            distance = -1;
          }
			  }
			  else
			  {
			    distance = guidance.DestinationDistance;
			  }
			  return distance;
			}
		}

		/// <summary>
		/// As with DestinationDistance, a recovery route adds the precomputed afterOverlapDuration
		/// to the engine's time to the end of the recovery route.
		/// </summary>
		public int TimeToArrival
		{
			get 
			{
				int duration;
				if (Rerouting || guidance.GuidanceMode == GuidanceMode.None)
				{
					duration = -1;
				}
				else if (runningRecoveryRoute)
				{
					duration = guidance.TimeToArrival + afterOverlapDuration;
				}
				else
				{
					duration = guidance.TimeToArrival;
				}
				return duration;
			}
		}

		public bool OneWayStreet
		{
			get
			{
				var loc = guidance.CurrentLocation;
				return loc != null && loc.Road != null && loc.Road.Form == FormOfWay.OneWay;
			}
		}

    /// <summary>
    /// Returns the cached currentDelay. It becomes 0 when no delays are stored or the mode is
    /// neither Simulation nor Assistance. If the current road element id has no entry, the previous
    /// value is kept, so the last seen delay persists over elements without one.
    /// </summary>
    public double Delay
    {
      get
			{
				if (!calcualtedDelays.Any() || (Mode != GuidanceMode.Simulation && Mode != GuidanceMode.Assistance))
				{
					currentDelay = 0;
				}
				else
				{
					double delay;
					if (calcualtedDelays.TryGetValue(RoadElementId, out delay))
					{
						currentDelay = delay;
					}
				}

				return currentDelay;
			}
    }

		#endregion

		#region Constructor

    /// <summary>
    /// Takes every dependency from ApplicationContext and plays the speed limit sound file as the
    /// audio alert.
    /// </summary>
    public GuidanceService() : this(ApplicationContext.Services.Positioning,
            ApplicationContext.Nmaa.GetGuidance(),
            ApplicationContext.Services.GuidanceSettings,
            ApplicationContext.Services.AppSettings,
            ApplicationContext.Services.CreateRouting(),
            ApplicationContext.Services.Traffic,
            ApplicationContext.Services.TrafficSettings,
            () => { Device.PlaySound(SPEED_EXCEEDED_AUDIO_ALERT_FILE_PATH); })
    {
    }

    /// <summary>
    /// Stores the dependencies, sets the engine's voice, unit and audio output from settings, and
    /// subscribes to setting, position, network and its own reroute events. Speed warnings come
    /// from this class's own evaluation, not from engine audio.
    /// </summary>
    public GuidanceService
			(
				IPositioningService positioning,
				IGuidance guidance,
				IGuidanceSettingsService guidanceSettings,
				IAppSettingsService appSettings,
				IRoutingService routing,
				ITrafficService trafficService,
				ITrafficSettingsService trafficSettingsService,
				Action playAudioAlert,
				int audioAlertTimeout = FOLLOW_URBAN_ROAD_THRESHOLD
			)
		{
			this.positioningService = positioning;
			this.guidance = guidance;
			this.guidanceSettings = guidanceSettings;
			this.appSettings = appSettings;
			this.routing = routing;
			this.trafficService = trafficService;
			this.trafficSettings = trafficSettingsService;

			guidance.AudioOutputEvents = AudioEvents.None; // Consume guidance audio directly
			guidance.DistanceUnit = GeoHelper.ToNMAAUnits(appSettings.Unit);
			FollowRoad = false;
			Rerouting = false;
			cumulatedDistance = 0;
			cumulatedTime = 0;
			lastGuidanceUpdateStamp = DateTime.MinValue;

			appSettings.UnitsChanged += OnUnitsChanged;
			guidanceSettings.GuidanceSettingsChanged += OnGuidanceSettingsChanged;

			IsOverspeeding = false;

			this.audioAlertTimeout = audioAlertTimeout;
			guidance.AudioOutputEvents &= ~AudioEvents.SpeedWarning;

			// The alert goes through the public SpeedExceededAudioAlert event, so other
			// subscribers see each alert that plays.
			SpeedExceededAudioAlert += (sender, e) => playAudioAlert.Invoke();

			positioningService.PositionChanged += OnPositionChanged;

			SetVoice((uint)guidanceSettings.NavigationVoice);

			// The TimeSpan(long) constructor takes 100 ns ticks, so PollingInterval is read as
			// ticks.
			trafficTimer = new DispatcherTimer
			{
				Interval = new TimeSpan(trafficSettings.PollingInterval)
			};
			trafficTimer.Tick += OnTrafficTimerTicked;

			trafficSettingsService.PropertyChanged += OnTrafficSettingsChanged;
			appSettings.OnlineChanged += OnNetworkAvailabilityChanged;

			// Every route change clears stored delays and may request traffic: RerouteBegin passes
			// no route, while RerouteEnd and NavigationStarted pass the route now in use.
			RerouteBegin += () => OnRouteUpdated(null);
			RerouteEnd += () => OnRouteUpdated(CurrentRoute);
			NavigationStarted += (sender, e) => OnRouteUpdated(e.Value);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Any running simulator is stopped and dropped first. The new one is started on the route
		/// before guidance starts, so positions come from the simulated drive.
		/// </summary>
		public void StartGuidanceSimulation(IRoute route)
		{
			if (routePositioningSimulator != null)
			{
				routePositioningSimulator.Stop();
				routePositioningSimulator = null;
			}

			routePositioningSimulator = ApplicationContext.Services.CreateRouteSimulator();
			routePositioningSimulator.Start(route);
			StartGuidance(route);
		}

		/// <summary>
		/// Guides along the route to its last point, listening to the engine's guidance events
		/// until Stop.
		/// </summary>
		public void StartGuidance(IRoute route)
		{
			// Enumerable.Last throws on an empty geometry, so the route needs at least one point.
			destination = route.Geometry.Last();
			// Removing the handlers first keeps them from being attached twice when guidance is
			// restarted while already running, as the full rerouting path does. Removing a handler
			// that is not attached does nothing.
			SetGuidanceEventsSubscribed(false);
			SetGuidanceEventsSubscribed(true);
			guidance.Navigate(route);
			if (NavigationStarted != null) { NavigationStarted(this, new EventArgs<IRoute>(route)); }
		}

		/// <summary>
		/// Ends guidance, any simulation and any recovery routing.
		/// </summary>
		public void Stop()
		{
			// Handlers are removed before anything is stopped, so engine events caused by stopping
			// are not handled here.
			SetGuidanceEventsSubscribed(false);
			if (routePositioningSimulator != null)
			{
				routePositioningSimulator.Stop();
				routePositioningSimulator = null;
			}
			StopRemainderRouteCalculation();
			SilentlyStopAndResetRecoveryGuidance();
			trafficTimer.Stop();
			Rerouting = false;
			if (NavigationStopped != null) { NavigationStopped(this, new EventArgs()); }
		}

		// Method is used for re-starting paused guidance
		public void StartAssistance()
		{
			guidance.StartTracking();
		}

		/// <summary>
		/// Makes the elapsed figures count from now: engine distance 3500 gives an offset of -3500,
		/// so ElapsedDistance reads 0, and 100 once the engine reaches 3600.
		/// </summary>
		public void ResetTrackingValues()
		{
			cumulatedDistance = -guidance.ElapsedDistance;
			cumulatedTime = -guidance.ElapsedTime;
		}

		public void RepeatVoiceCommand()
		{
			guidance.Repeat();
		}

		#endregion

    #region State serialization

    /// <summary>
    /// The stored distance and time already include the offsets; the timestamp lets Resume add the
    /// suspended time.
    /// </summary>
    public void Suspend(IDictionary<string, object> appState)
    {
      appState["GuidanceMode"] = guidance.GuidanceMode;
      appState["ElapsedDistance"] = ElapsedDistance;
      appState["PauseTimeStamp"] = DateTime.Now;
      appState["ElapsedTime"] = ElapsedTime;
    }

    /// <summary>
    /// Restores the offsets and adds the time spent suspended in seconds: 600 s stored and 90 s
    /// away gives 690. Tracking restarts tracking, while Assistance and Simulation calculate a new
    /// route to the selected destination. As an async void method it returns to the caller at the
    /// first await.
    /// </summary>
    public async void Resume(IDictionary<string, object> appState)
    {
      var mode = (GuidanceMode)appState["GuidanceMode"];
      cumulatedDistance = (int) appState["ElapsedDistance"];
      var pauseTimeStamp = (DateTime)appState["PauseTimeStamp"];
      cumulatedTime = (int)appState["ElapsedTime"] + (int)DateTime.Now.Subtract(pauseTimeStamp).TotalSeconds;

      if (mode == GuidanceMode.Tracking)
      {
        StartAssistance();
      }
      else if (mode == GuidanceMode.Assistance || mode == GuidanceMode.Simulation)
      {
        var startCoord = positioningService.Position ?? ApplicationModel.Instance.LastKnownMapCenter;
        var endCoord = ApplicationModel.Instance.SelectedDestination.Position;

        await CalculateRouteAndStartNavigation(startCoord, endCoord);
      }
    }

    #endregion

		/// <summary>
		/// Marks rerouting and raises RerouteBegin, which clears traffic delays. It cancels any
		/// remainder calculation and recovery state before routing, so their callbacks no longer
		/// steer guidance. OnRouteCalculationDone then handles the result.
		/// </summary>
		public async Task<RoutingArgs> CalculateRouteAndStartNavigation(GeoCoordinate defaultStartPosition, GeoCoordinate endPosition)
		{
			Rerouting = true;
			if (RerouteBegin != null) { RerouteBegin(); }

			var startPosition = positioningService.Position;
			if (startPosition == null || startPosition.IsUnknown)
			{
				startPosition = defaultStartPosition;
			}

			if (calculatingRemainder)
			{
				StopRemainderRouteCalculation();
			}

			if (IsRunningRecoveryMode())
			{
				SilentlyStopAndResetRecoveryGuidance();
			}

			var routingArgs = await routing.CalculateRoute(startPosition, endPosition);
			OnRouteCalculationDone(routingArgs);
			return routingArgs;
		}

    private void SetVoice(uint voiceId)
		{
			guidance.VoiceSkinId = voiceId;
		}

		/// <summary>
		/// Returns false when the engine has no current location.
		/// </summary>
		private bool IsWithinFollowRoadDistance()
		{
			bool follow = false;

			if (guidance.CurrentLocation != null)
			{
				var threshold = positioningService.IsOnMotorway
					? FOLLOW_HIGHWAY_THRESHOLD
					: FOLLOW_URBAN_ROAD_THRESHOLD;

				follow = NextManeuverDistance > threshold;
			}

			return follow;
		}

		private void SetGuidanceEventsSubscribed(bool subscribe)
		{
			if (subscribe)
			{
				guidance.ManeuverAvailableEvent += OnManeuverAvailable;
				guidance.GuidanceUpdatedEvent += OnManeuverDistanceChanged;
				guidance.RerouteBeginEvent += OnRerouteBegin;
				guidance.RerouteEndEvent += OnRerouteEnd;
				guidance.RerouteFailedEvent += OnRerouteFailed;
				guidance.DestinationReachedEvent += OnDestinationReached;
			}
			else
			{
				guidance.ManeuverAvailableEvent -= OnManeuverAvailable;
				guidance.GuidanceUpdatedEvent -= OnManeuverDistanceChanged;
				guidance.RerouteBeginEvent -= OnRerouteBegin;
				guidance.RerouteEndEvent -= OnRerouteEnd;
				guidance.RerouteFailedEvent -= OnRerouteFailed;
				guidance.DestinationReachedEvent -= OnDestinationReached;
			}
		}

		private void OnDestinationReached()
		{
			if (DestinationReached != null) { DestinationReached(this, new EventArgs()); }
		}

		private void OnRerouteFailed()
		{
			// The LastReroutingType labels record which path handled the last route change.
			LastReroutingType = "MOS FAIL";

			// We need to let the route calculation close before showing the dialog
			Deferred.Execute(() => 
			{
				if (NavigationFailed != null)
				{
					NavigationFailed(this, new EventArgs());
				}
			}, 0);
		}

		/// <summary>
		/// Rerouting is cleared first. Success starts guidance, simulated if the app model asks for
		/// it, and raises RerouteEnd. ErrorCode -8990 without a timeout is only labelled CANCEL and
		/// raises no failure event; any other error raises NavigationFailed.
		/// </summary>
		private void OnRouteCalculationDone(RoutingArgs e)
		{
			Rerouting = false;
			if (e.ErrorCode == RouterError.None)
			{
				LastReroutingType = "FULL MANUAL";

				if (ApplicationModel.Instance.SimulateGuidance)
				{
					StartGuidanceSimulation(e.Route);
				}
				else
				{
					StartGuidance(e.Route);
				}

				// StartGuidance has already raised NavigationStarted, so OnRouteUpdated runs twice
				// for one calculation.
				if (RerouteEnd != null) { RerouteEnd(); } // This will call OnRouteUpdated
			}
			else if ((int)e.ErrorCode == -8990
			         && !e.IsTimeout)
			{
				LastReroutingType = "CANCEL";
			}
			else
			{
				LastReroutingType = "FAIL";
				if (NavigationFailed != null) { NavigationFailed(this, new EventArgs()); }
			}
		}

		private void OnGuidanceSettingsChanged(object sender, EventArgs e)
		{
			// The voice is reset only when it differs, which avoids reloading the same voice skin.
			uint newVoiceId = (uint)guidanceSettings.NavigationVoice;
			if (guidance.VoiceSkinId != newVoiceId)
			{
				SetVoice(newVoiceId);
			}
		}

		private void OnUnitsChanged(object sender, EventArgs e)
		{
			guidance.DistanceUnit = GeoHelper.ToNMAAUnits(appSettings.Unit);
		}

		/// <summary>
		/// Runs on each engine guidance update. FollowRoadChanged is raised only on a change of
		/// value, with null arguments.
		/// </summary>
		private void OnManeuverDistanceChanged()
		{
			bool follow = IsWithinFollowRoadDistance();

			if (follow != FollowRoad)
			{
				FollowRoad = follow;

				if (FollowRoadChanged != null)
				{
					FollowRoadChanged(this, null);
				}
			}
		}

		/// <summary>
		/// On the recovery route, the swap happens when the engine's next maneuver lies at either
		/// joining maneuver and the remainder route is ready. Reaching the final approach of the
		/// recovery route without a swap falls back to full rerouting. ManeuverAvailable is raised
		/// only outside the recovery route.
		/// </summary>
		private void OnManeuverAvailable(object sender, IManeuverAvailableArgs e)
		{
			if (runningRecoveryRoute)
			{
				var vibrateOnManeuver =
					GeoHelper.SimpleGeoCoordinatesEqual(guidance.NextManeuver.GeoCoordinates, joiningManeuverInfo1.Location)
					|| GeoHelper.SimpleGeoCoordinatesEqual(guidance.NextManeuver.GeoCoordinates,  joiningManeuverInfo2.Location);

				if (vibrateOnManeuver && RouteToFinalDestination != null)
				{
					if (RecoveryRouteSwapBegin != null) { RecoveryRouteSwapBegin(); }
					// Guidance events stay subscribed across this stop and navigate, so the engine
					// continues onto the remainder route without NavigationStarted.
					guidance.Stop();
					runningRecoveryRoute = false;
					runningRemainderRoute = true;
					Rerouting = false;
					// Made only once the remainder calculation has set RouteToFinalDestination;
					// until then the recovery route goes on.
					guidance.Navigate(RouteToFinalDestination);
					if (RecoveryRouteSwapEnd != null) { RecoveryRouteSwapEnd(); }
					RecoveryRoute = null;
				}
				else if (e.Maneuver.IconId == IconId.ApproachFinalDestination)
				{
					SilentlyStopAndResetRecoveryGuidance();
					Rerouting = true;
					if (RerouteBegin != null) { RerouteBegin(); }
					ExecuteFullRerouting();
				}
			}
			else
			{
 				if (ManeuverAvailable != null)
				{
					ManeuverAvailable(this, new EventArgs());
				}
			}
		}

		/// <summary>
		/// The offset and speed are converted from m/s into the display unit and rounded before
		/// comparison with the rounded limit. For example, with limit 50, offset 10 and speed 61,
		/// 50 + 10 &lt; 61 starts an episode.
		/// </summary>
		private void EvalAndFireSpeedLimitEvents(double speed)
		{
			var speedOffset = guidanceSettings.GetSpeedWarnerOffsetForSpeed(speed);
			var roundedSpeedLimit = MeasureHelper.GetRoundedSpeedLimit(positioningService.SpeedLimit, appSettings.IsMetric); 
			var factor = appSettings.IsMetric ? MeasureHelper.UNIT_MPS_TO_KPH : MeasureHelper.UNIT_MPS_TO_MPH; // m/s ->  kmph or mph
			speedOffset = Math.Round(speedOffset*factor);
			speed = Math.Round(speed*factor);
			// The check applies only when a limit is known (not -1), the warner is enabled and the
			// position is not in a tunnel. When any of these fails, an ongoing episode ends even
			// if the speed stays high.
			var overSpeeding = positioningService.SpeedLimit != -1 &&
				guidanceSettings.SpeedWarnerEnabled &&
				!positioningService.PositionWithinTunnel;

			if (roundedSpeedLimit + speedOffset < speed && !IsOverspeeding)
			{
				if (overSpeeding)
				{
					IsOverspeeding = true;

					if (SpeedExceededBegin != null)
					{
						SpeedExceededBegin(this, new EventArgs());
					}
				}
			}

			// Speed equal to limit plus offset, such as 60 against 50 + 10, counts as within the
			// limit.
			if (!overSpeeding || (roundedSpeedLimit + speedOffset >= speed))
			{
				if (IsOverspeeding)
				{
					IsOverspeeding = false;

					if (SpeedExceededEnd != null)
					{
						SpeedExceededEnd(this, new EventArgs());
					}
				}
			}
		}

		/// <summary>
		/// Timeout 3000: overspeeding starting at tick 10000 is stored, and at the first position
		/// update at or after 13000 the alert fires once and the value becomes -1. If speed drops
		/// at 20000, the episode is forgotten at 23000 or later, so the next episode can alert
		/// again. Overspeeding again before that does not alert a second time.
		/// </summary>
		private void EvalAndFireSpeedAudioAlertEvent()
		{
			if (!guidanceSettings.SpeedWarnerAudioEnabled)
			{
				overspeedingMilliseconds = nonOverspeedingMilliseconds = 0;
				return;
			}

			int tickCount = Environment.TickCount;

			if (IsOverspeeding)
			{
				// Overspeeding just started.
				if (overspeedingMilliseconds == 0)
				{
					overspeedingMilliseconds = tickCount;
				}
				// It is one time overspeeding. It should not be continuous, and hence -1.
				else
				{
					// Overspeeding continued for more than the timeout period.
					if (overspeedingMilliseconds != -1 && (tickCount - overspeedingMilliseconds >= audioAlertTimeout))
					{
						if (SpeedExceededAudioAlert != null)
						{
							SpeedExceededAudioAlert(this, new EventArgs());
						}

						overspeedingMilliseconds = -1;
					}
				}

				nonOverspeedingMilliseconds = 0;
				return;
			}

			// Overspeeding has just stopped.
			if (overspeedingMilliseconds != 0 && !IsOverspeeding)
			{
				// It is the first time the non overspeeding was found.
				if (nonOverspeedingMilliseconds == 0)
				{
					nonOverspeedingMilliseconds = tickCount;
					return;
				}

				// It has been some duration that not overspeeding has been found.
				if (tickCount - nonOverspeedingMilliseconds >= audioAlertTimeout)
				{
					overspeedingMilliseconds = 0;
				}
			}
		}

		private bool IsRouteCorrupted(IRoute route)
		{
			return RecalculatedManeuversHaveChanged(route) || IsFaultyManeuverSet(route);
		}

		/// <summary>
		/// True when every maneuver is one of the listed icons; a route with no maneuvers also
		/// counts as faulty.
		/// </summary>
		private bool IsFaultyManeuverSet(IRoute route)
		{
			var maneuverSetIsFaulty = true;
			foreach (var maneuver in route.Maneuvers)
			{
				if (maneuver.IconId != IconId.TurnRight
					&& maneuver.IconId != IconId.TurnLighty
					&& maneuver.IconId != IconId.TurnSharply
					&& maneuver.IconId != IconId.TurnHeavily
					&& maneuver.IconId != IconId.SwitchingRoads
					&& maneuver.IconId != IconId.AirplaneFerry
					&& maneuver.IconId != IconId.EnginePassengerFerry
					&& maneuver.IconId != IconId.EndOfRoad
					&& maneuver.IconId != IconId.ApproachFinalDestination)
				{
					maneuverSetIsFaulty = false;
					break;
				}
			}
			return maneuverSetIsFaulty;
		}

		/// <summary>
		/// Compares the new route with the snapshot of whichever route is running. There is a
		/// change when no element is shared, when no stored maneuver follows the first shared
		/// element, or when a maneuver pair differs in location, icon or turn.
		/// </summary>
		private bool RecalculatedManeuversHaveChanged(IRoute route)
		{
			int unused1, unused2; 
			var routeElements = route.RouteElements;
			var storedManeuvers = runningRecoveryRoute ? recoveryRouteManeuvers : routeToDestinationManeuvers;
			var storedElementIds = runningRecoveryRoute ? recoveryRouteElementIds : routeToDestinationElementIds;
			var firstCommonElement = RoutingGeoHelper.FindFirstCommonRouteElement(storedElementIds ,routeElements, out unused1, out unused2);
			if (firstCommonElement == null)
			{
				return true;
			}

			var storedManeuver = RoutingGeoHelper.FindFirstManeuverAfter(storedManeuvers, storedElementIds, firstCommonElement.Id);
			var threshold = Array.IndexOf(storedManeuvers, storedManeuver);
			if (storedManeuver == null)
			{
				return true;
			}

			var change = false;
			var maneuvers = route.Maneuvers;
			// The routes are compared from their ends backwards, down to the index of the first
			// stored maneuver after the shared element. For example, 8 stored maneuvers with that
			// maneuver at index 5, against 6 new maneuvers, compares stored 7..5 with new 5..3.
			for (int storedManeuverIndex = storedManeuvers.Length - 1, maneuverIndex = maneuvers.Count - 1;
						storedManeuverIndex >= threshold && maneuverIndex >= 0;
						storedManeuverIndex--, maneuverIndex--)
			{
				var storedManeuver2 = storedManeuvers[storedManeuverIndex];
				var maneuver = maneuvers[maneuverIndex];

				if (!GeoHelper.SimpleGeoCoordinatesEqual(storedManeuver2.Location, maneuver.GeoCoordinates)
						|| storedManeuver2.IconId != maneuver.IconId
						|| storedManeuver2.TurnId != maneuver.TurnId)
				{
					change = true;
					break;
				}
			}
			return change;
		}
		
		private void OnPositionChanged(object sender, EventArgs<GeoCoordinate> e)
		{
			// The speed limit is evaluated first, so the audio alert sees the updated
			// IsOverspeeding.
			EvalAndFireSpeedLimitEvents(e.Value.Speed);
			EvalAndFireSpeedAudioAlertEvent();
		}

		/// <summary>
		/// Stops the engine and routes from the current position through FirstIntersectionPoint to
		/// SecondIntersectionPoint, which lie on the previously stored route.
		/// </summary>
		private async void CalculateRecoveryRouteAndStartNavigation()
		{
			StopRemainderRouteCalculation();
			guidance.Stop();

			var routingArgs = await routing.CalculateRoute(
				positioningService.Position,
				FirstIntersectionPoint.ToSystemCoordinates(),
				SecondIntersectionPoint.ToSystemCoordinates());

			OnRecoveryRouteCalculationDone(routingArgs);
		}

		/// <summary>
		/// On success it snapshots the recovery route for later reroute checks, starts it, and
		/// queues a remainder route from the first intersection via the second to the destination
		/// unless one is already stored. Errors are labelled like OnRouteCalculationDone does.
		/// </summary>
		private void OnRecoveryRouteCalculationDone(RoutingArgs e)
		{
			Rerouting = false;
			if (e.ErrorCode == RouterError.None)
			{
				RecoveryRoute = e.Route;
				runningRecoveryRoute = true;
				runningRemainderRoute = false;
				recoveryRouteManeuvers = RoutingGeoHelper.ExtractManeuverInfo(RecoveryRoute);
				recoveryRouteElementIds = RoutingGeoHelper.ExtractElementIds(RecoveryRoute.RouteElements);
				LastReroutingType = "RECOVERY MANUAL";
				guidance.Navigate(RecoveryRoute);
				if (RerouteEnd != null) { RerouteEnd(); }
				if (RouteToFinalDestination == null)
				{
					Deferred.Execute(
						async () =>
						{
							calculatingRemainder = true;
							remainderCalculationRetry = false;
							var remainderArgs = await routing.CalculateRoute(
								FirstIntersectionPoint.ToSystemCoordinates(),
								SecondIntersectionPoint.ToSystemCoordinates(),
								destination.ToSystemCoordinates());
							OnRemainderRouteCalculationDone(remainderArgs);
						}, 0
					);
				}
			}
			else if ((int)e.ErrorCode == -8990
			         && !e.IsTimeout)
			{
				LastReroutingType = "RECOVERY CANCEL";
			}
			else
			{
				LastReroutingType = "RECOVERY FAIL";
				if (NavigationFailed != null) { NavigationFailed(this, new EventArgs()); }
			}
		}

		/// <summary>
		/// Success stores the route that OnManeuverAvailable swaps to, while the engine keeps
		/// following the recovery route. A first failure queues one retry, and a failure after that
		/// raises NavigationFailed. calculatingRemainder is cleared at the end; a queued retry sets
		/// it again when it runs.
		/// </summary>
		private void OnRemainderRouteCalculationDone(RoutingArgs e)
		{
			if (e.ErrorCode == RouterError.None)
			{
				RouteToFinalDestination = e.Route;
				if (RerouteEnd != null) { RerouteEnd(); }
			}
			else if ((int)e.ErrorCode == -8990
			         && !e.IsTimeout)
			{
				// Do nothing.
			}
			else
			{
				if (!remainderCalculationRetry)
				{
					remainderCalculationRetry = true;
					Deferred.Execute(async () =>
					{
						calculatingRemainder = true;
						var remainderArgs = await routing.CalculateRoute(
							FirstIntersectionPoint.ToSystemCoordinates(),
							SecondIntersectionPoint.ToSystemCoordinates(),
							destination.ToSystemCoordinates());
						OnRemainderRouteCalculationDone(remainderArgs);
					}, 0);
				}
				else if (NavigationFailed != null)
				{
					NavigationFailed(this, new EventArgs());
				}
			}
			calculatingRemainder = false;
		}

		/// <summary>
		/// Engine reroutes also raise RerouteBegin. In recovery mode each reroute counts toward the
		/// full rerouting limit.
		/// </summary>
		private void OnRerouteBegin()
		{
			Rerouting = true;

			if (RerouteBegin != null) { RerouteBegin(); }

			if (IsRunningRecoveryMode())
			{
				recoveryRoutingRecalculationCount++;
				if (recoveryRoutingRecalculationCount >= MAX_PARTIAL_REROUTING_COUNT)
				{
					ExecuteFullRerouting();
				}
			}
		}

		/// <summary>
		/// Recovery state is cleared at once. The full calculation from the current position to the
		/// stored destination runs after 100 ms.
		/// </summary>
		private void ExecuteFullRerouting()
		{
			StopRemainderRouteCalculation();
			SilentlyStopAndResetRecoveryGuidance();
			Deferred.Execute(async () =>
			{
				await CalculateRouteAndStartNavigation(
					positioningService.Position, destination.ToSystemCoordinates());
			}, 100); // Something will go wrong when rerouting is very frequent
		}

		/// <summary>
		/// Clears all recovery and junction state without raising any event; Rerouting is left
		/// unchanged.
		/// </summary>
		private void SilentlyStopAndResetRecoveryGuidance()
		{
			guidance.Stop();
			runningRecoveryRoute = false;
			runningRemainderRoute = false;
			RouteToFinalDestination = null;
			RecoveryRoute = null;
			JoiningManeuverPoint1 = null;
			joiningManeuverInfo1 = null;
			JoiningManeuverPoint2 = null;
			joiningManeuverInfo2 = null;
			FirstIntersectionPoint = null;
			SecondIntersectionPoint = null;
			recoveryRouteManeuvers = null;
			recoveryRouteElementIds = null;
			afterOverlapDuration = 0;
			recoveryRoutingRecalculationCount = 0;
		}

		private bool IsRunningRecoveryMode()
		{
			return runningRecoveryRoute || runningRemainderRoute;
		}

		/// <summary>
		/// Only Enter actions, and only in recovery mode, are skipped.
		/// </summary>
		private bool IsIgnorableManeuver(IManeuver maneuver)
		{
			return IsRunningRecoveryMode() && maneuver != null&& maneuver.ActionId == ActionId.Enter;
		}

		/// <summary>
		/// Checks run only when Device.HasApolloBuild is set. A changed route goes to full
		/// rerouting when it is already a recovery route, when on a motorway, or when no snapshot
		/// exists. Otherwise it goes to recovery routing, which needs all four junction points.
		/// Rerouting stays true until that calculation finishes. An unchanged route is accepted:
		/// the recovery snapshot is refreshed, or outside recovery it becomes the new route to the
		/// destination.
		/// </summary>
		private void OnRerouteEnd()
		{
			if (Device.HasApolloBuild && IsRouteCorrupted(guidance.Route))
			{
				bool onMotorway = positioningService.IsOnMotorway;
				bool lastResortRerouting = routeToDestinationElementIds.Length == 0 || routeToDestinationManeuvers.Length == 0;
				if (runningRecoveryRoute || onMotorway || lastResortRerouting)
				{
					ExecuteFullRerouting();
				}
				else
				{
					var route = guidance.Route;
					var corruptedRouteElements = route.RouteElements;
					CalculateRecoveryJunctions(corruptedRouteElements);
					if (FirstIntersectionPoint == null ||
						SecondIntersectionPoint == null ||
						JoiningManeuverPoint1 == null ||
						JoiningManeuverPoint2 == null)
					{
						ExecuteFullRerouting();
						return;
					}

					RouteToFinalDestination = null;
					recoveryRoutingRecalculationCount = 0;
					CalculateRecoveryRouteAndStartNavigation();
				}
			}
			else
			{
				LastReroutingType = runningRecoveryRoute ? "MOS RECOVERY" : runningRemainderRoute ? "MOS REMAINDER" : "MOS NORMAL";
				Rerouting = false;
				if (RerouteEnd != null) { RerouteEnd(); }
				if (IsRunningRecoveryMode())
				{
					if (runningRecoveryRoute)
					{
						var recoveryRoute = guidance.Route;
						recoveryRouteManeuvers = RoutingGeoHelper.ExtractManeuverInfo(recoveryRoute);
						recoveryRouteElementIds = RoutingGeoHelper.ExtractElementIds(recoveryRoute.RouteElements);
					}
				}
				else if (Device.HasApolloBuild)
				{
					RouteToFinalDestination = guidance.Route;
					routeToDestinationElementIds = RoutingGeoHelper.ExtractElementIds(guidance.Route.RouteElements);
					routeToDestinationManeuvers = RoutingGeoHelper.ExtractManeuverInfo(guidance.Route);
				}
			}
		}

		/// <summary>
		/// Walks the rerouted route against the stored route to find two recovery points and the
		/// two joining maneuvers between them. Any missing step leaves at least one point null,
		/// which OnRerouteEnd turns into full rerouting.
		/// </summary>
		private void CalculateRecoveryJunctions(IList<IRouteElement> corruptedRouteElements)
		{
			// All fields are nulled so that the requirements to the recovery routing are not met unless all junctions are found.
			FirstIntersectionPoint = null;
			SecondIntersectionPoint = null;
			JoiningManeuverPoint1 = null;
			joiningManeuverInfo1 = null;
			JoiningManeuverPoint2 = null;
			joiningManeuverInfo2 = null;
			// Validate the connection between new route and the old destination roadElements.
			int unused1, indexInCorruptedRouteElements;
			firstCommonRouteElement = RoutingGeoHelper.FindFirstCommonRouteElement(routeToDestinationElementIds, corruptedRouteElements, out unused1, out indexInCorruptedRouteElements);
			if (firstCommonRouteElement == null)
			{
				return;
			}

			// Find the first decent roadElement in the remainder part of the corrupted route, so that the outer part of some roundabout 
			// or very long joining elements are skipped.
			var firstGood = RoutingGeoHelper.FindFirstDecentRouteElementAfter(
				corruptedRouteElements,
				indexInCorruptedRouteElements,
				out unused1);

			if (firstGood == null)
			{
				return;
			}

			FirstIntersectionPoint = RoutingGeoHelper.FindMiddlePoint(firstGood);

			// Extract SimpleGeoCoordinates and ids
			joiningManeuverInfo1 = RoutingGeoHelper.FindFirstManeuverAfter(routeToDestinationManeuvers, routeToDestinationElementIds, firstGood.Id);
			if (joiningManeuverInfo1 == null)
			{
				return;
			}

			JoiningManeuverPoint1 = joiningManeuverInfo1.Location;
			// The second joining maneuver is the first stored maneuver after the last element of
			// the first one.
			joiningManeuverInfo2 = RoutingGeoHelper.FindFirstManeuverAfter(routeToDestinationManeuvers, routeToDestinationElementIds,
				joiningManeuverInfo1.RouteElementIds[joiningManeuverInfo1.RouteElementIds.Count - 1]);

			if (joiningManeuverInfo2 == null)
			{
				return;
			}

			JoiningManeuverPoint2 = joiningManeuverInfo2.Location;

			// Find a second point on the corrupted route after the second joining maneuver.
			IList<string> cleanedUpIds = RoutingGeoHelper.ExtractElementIds(corruptedRouteElements);
			var finalRouteElementIdsBeforeCorruption = joiningManeuverInfo2.RouteElementIds;
			if (finalRouteElementIdsBeforeCorruption.Count == 0)
			{
				return;
			}

			var finalRouteElementsBeforeCorruptionLastId = finalRouteElementIdsBeforeCorruption[finalRouteElementIdsBeforeCorruption.Count - 1];
			// -1 means the rerouted route never reaches the element, so no second point exists.
			var indexOfRelatedCorruptedRouteElement = cleanedUpIds.IndexOf(finalRouteElementsBeforeCorruptionLastId);
			if (indexOfRelatedCorruptedRouteElement == -1)
			{
				return;
			}

			var secondGood = RoutingGeoHelper.FindFirstDecentRouteElementAfter(
				corruptedRouteElements,
				indexOfRelatedCorruptedRouteElement + 1,
				out indexInCorruptedRouteElements);

			if (secondGood == null)
			{
				return;
			}

			SecondIntersectionPoint = RoutingGeoHelper.FindMiddlePoint(secondGood);

			// Calculation duration and length until destination
			var durationOfSecondGood = RoutingGeoHelper.CalculateDuration(secondGood) / 2; // We want to keep a half overlap
			var durationFromSecondGoodToDestination = RoutingGeoHelper.CalculateDurationAfter(corruptedRouteElements, indexInCorruptedRouteElements + 1);
			var lengthOfSecondGood = RoutingGeoHelper.CalculateLength(secondGood) / 2; // We want to keep a half overlap
			var speedLimitEntranceSimpleManeuverInfo = RoutingGeoHelper.FindFirstManeuverAfter(routeToDestinationManeuvers,
				routeToDestinationElementIds, secondGood.Id);

			if (speedLimitEntranceSimpleManeuverInfo == null)
			{
				// Clearing the intersection points lets the null check in OnRerouteEnd choose full
				// rerouting, even though the joining points stay set.
				FirstIntersectionPoint = null;
				SecondIntersectionPoint = null;
				return;
			}

			var lengthBetweenSecondGoodAndEnteringSpeedLimit =
				RoutingGeoHelper.CalculateDistanceToManeuver(corruptedRouteElements,
					indexInCorruptedRouteElements + 1, speedLimitEntranceSimpleManeuverInfo);

			// For example, half of a 200 m element is 100, plus 900 m to the maneuver, plus that
			// maneuver's 3200 m to the end, gives 4200.
			afterOverlapDistance = (int)(lengthOfSecondGood + lengthBetweenSecondGoodAndEnteringSpeedLimit +
										  speedLimitEntranceSimpleManeuverInfo.DistanceToEnd);

			afterOverlapDuration = (int)(durationOfSecondGood + durationFromSecondGoodToDestination);
		}

    /// <summary>
    /// Cancels whatever calculation the routing service has running and clears both remainder
    /// flags.
    /// </summary>
    private void StopRemainderRouteCalculation()
    {
      routing.CancelCalculation();
      calculatingRemainder = false;
      remainderCalculationRetry = false;
    }

    private void OnRouteTrafficReceived(TrafficRequestState state, IRoute route)
		{
			// The state is kept even when no route came back; a returned route replaces the delay
			// dictionary.
			trafficState = state;

			// Route will be null if the cached traffic is time/data correct, and no new traffic request was performed
			if (route != null)
			{
				calcualtedDelays = trafficService.CalculateDelays(route, RoadElement, 50000);
			}
		}

		/// <summary>
		/// Clears delays at once, so Delay reads 0 until a response arrives. Traffic is requested
		/// only for a non-null route with traffic enabled.
		/// </summary>
		private void OnRouteUpdated(IRoute route)
		{
			trafficState = trafficService.State;
			currentDelay = 0;
			calcualtedDelays = new Dictionary<string, double>();

			if(route != null && trafficSettings.TrafficEnabled)
			{
				trafficService.RequestTraffic(route, positioningService.Position, true, OnRouteTrafficReceived);
			}
		}

		private void OnTrafficTimerTicked(object sender, EventArgs args)
		{
			RequestTrafficOnRoute(CurrentRoute, true);
		}

		/// <summary>
		/// Only the TrafficEnabled property is handled; disabling it stops the timer but keeps the
		/// stored delays.
		/// </summary>
		private void OnTrafficSettingsChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "TrafficEnabled")
			{
				if (trafficSettings.TrafficEnabled)
				{
					trafficTimer.Start();
					RequestTrafficOnRoute(CurrentRoute, true);
				}
				else
				{
					trafficTimer.Stop();
				}
			}
		}

		private void OnNetworkAvailabilityChanged(object sender, EventArgs e)
		{
		  // Without a current route, network changes leave the timer unchanged.
		  if (CurrentRoute == null) { return; }

		  if (appSettings.Online)
      {
        trafficTimer.Start();
				RequestTrafficOnRoute(CurrentRoute, true);
      }
      else
      {
        trafficTimer.Stop();
      }
		}

		/// <summary>
		/// Unlike OnRouteUpdated, this keeps the existing delays until the response replaces them.
		/// </summary>
		private void RequestTrafficOnRoute(IRoute route, bool discardPreviuoisRequests)
		{
			if(trafficSettings.TrafficEnabled && route != null)
			{
				trafficService.RequestTraffic(route, positioningService.Position, discardPreviuoisRequests, OnRouteTrafficReceived);
			}
	  }
  }
}
