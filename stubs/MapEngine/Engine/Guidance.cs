// Stand-in for the vendor map engine: turn-by-turn guidance that advances along its route as positions arrive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Nokia.CALTATO
{
    public interface IManeuverAvailableArgs { IManeuver Maneuver { get; } }
    public interface ISpeedExceededArgs { string RoadName { get; } int Speed { get; } }
    public interface ISafetySpot { IGeoCoordinates Center { get; } CameraType Type { get; } int Heading1 { get; } int Heading2 { get; } int SpeedLimit1 { get; } int SpeedLimit2 { get; } }
    public interface ISafetySpotArgs { int Distance { get; } ISafetySpot SafetySpot { get; } }
    public interface ITrafficNotificationArgs { int Distance { get; } ITrafficEvent TrafficEvent { get; } int Type { get; } }
    public interface ILaneInfo { int Directions { get; } bool IsOnRoute { get; } }
    public interface ILaneInfoArgs { IList<ILaneInfo> LaneInfo { get; } }
    public interface IJunctionViewArgs { IIcon LandscapeView { get; } IIcon PortraitView { get; } }

    internal class ManeuverAvailableArgs : IManeuverAvailableArgs { public IManeuver Maneuver { get; set; } }
    internal class SpeedExceededArgs : ISpeedExceededArgs { public string RoadName { get; set; } public int Speed { get; set; } }

    public interface IGuidance
    {
        IRoute Route { get; }
        GuidanceMode GuidanceMode { get; }
        IManeuver NextManeuver { get; }
        IManeuver AfterNextManeuver { get; }
        int NextManeuverDistance { get; }
        int AfterNextManeuverDistance { get; }
        int DestinationDistance { get; }
        int ElapsedDistance { get; }
        int ElapsedTime { get; }
        int TimeToArrival { get; }
        IMapMatchedLocation CurrentLocation { get; }
        AudioEvents AudioOutputEvents { get; set; }
        UnitSystem DistanceUnit { get; set; }
        uint VoiceSkinId { get; set; }
        event EventHandler<IManeuverAvailableArgs> ManeuverAvailableEvent;
        event EmptyEventHandler GuidanceUpdatedEvent;
        event EmptyEventHandler RerouteBeginEvent;
        event EmptyEventHandler RerouteEndEvent;
        event EmptyEventHandler RerouteFailedEvent;
        event EmptyEventHandler DestinationReachedEvent;
        void Navigate(IRoute route);
        void StartTracking();
        void Repeat();
        void Stop();
    }

    /// <summary>
    /// The engine's one guidance. Navigate follows a route: each position moves the progress to the
    /// nearest route point ahead; reaching a maneuver (within ManeuverReach) raises ManeuverAvailableEvent
    /// for the next one, reaching the last raises DestinationReachedEvent. A speed above the road's limit
    /// plus the warner's offset raises SpeedExceededBeginEvent (and End when back under).
    /// </summary>
    public class Guidance : IGuidance
    {
        /// <summary>Distance in metres at which a maneuver counts as reached.</summary>
        public const double ManeuverReach = 30;
        private static readonly Guidance instance = new Guidance();
        private int next;
        private DateTime started;
        private bool speeding, paused;
        private double lowSpeedOffset = 0, highSpeedOffset = 0, highSpeedBoundary = double.MaxValue;
        private Timer simulation;
        private IGeoCoordinates position;

        public static Guidance Instance() { return instance; }

        public event EmptyEventHandler DestinationReachedEvent;
        public event EmptyEventHandler GpsLostEvent;
        public event EmptyEventHandler GpsRestoredEvent;
        public event EmptyEventHandler GuidanceUpdatedEvent;
        public event EmptyEventHandler JunctionViewHideEvent;
        public event EventHandler<IJunctionViewArgs> JunctionViewShowEvent;
        public event EventHandler<ILaneInfoArgs> LaneInfoHideEvent;
        public event EventHandler<ILaneInfoArgs> LaneInfoShowEvent;
        public event EventHandler<IManeuverAvailableArgs> ManeuverAvailableEvent;
        public event EmptyEventHandler RerouteBeginEvent;
        public event EmptyEventHandler RerouteEndEvent;
        public event EmptyEventHandler RerouteFailedEvent;
        public event EventHandler<ISafetySpotArgs> SafetySpotEvent;
        public event EventHandler<ISpeedExceededArgs> SpeedExceededBeginEvent;
        public event EventHandler<ISpeedExceededArgs> SpeedExceededEndEvent;
        public event EventHandler<ITrafficNotificationArgs> TrafficNotificationEvent;

        public IRoute Route { get; private set; }
        public GuidanceMode GuidanceMode { get; private set; }
        public AudioEvents AudioOutputEvents { get; set; }
        public UnitSystem DistanceUnit { get; set; }
        public uint VoiceSkinId { get; set; }
        public uint PollInterval { get; set; }
        public bool JunctionViewEnabled { get; set; }
        public bool UseSafetySpot { get; set; }
        public bool UseTraffic { get; set; }
        public IMapMatchedLocation CurrentLocation { get; private set; }
        public IGeoCoordinates CurrentPosition { get { return position; } }
        public string RoadName { get { return CurrentRoad == null ? string.Empty : CurrentRoad.RoadName; } }
        public double AverageSpeed { get { var t = ElapsedTime; return t > 0 ? ElapsedDistance / (double)t : 0; } }

        public IManeuver NextManeuver { get { return ManeuverAt(next); } }
        public IManeuver AfterNextManeuver { get { return ManeuverAt(next + 1); } }
        public int NextManeuverDistance { get { return DistanceTo(next); } }
        public int AfterNextManeuverDistance { get { return DistanceTo(next + 1); } }
        public int DestinationDistance { get { return Route == null ? 0 : DistanceTo(Route.Maneuvers.Count - 1); } }
        public int ElapsedDistance { get { return Route == null ? 0 : (int)Route.Length - DestinationDistance; } }
        public int ElapsedTime { get { return Route == null ? 0 : (int)(DateTime.UtcNow - started).TotalSeconds; } }

        /// <summary>Seconds to the destination at the speeds of the remaining roads.</summary>
        public int TimeToArrival
        {
            get
            {
                if (Route == null || NextManeuver == null) return 0;
                var road = CurrentRoad;
                double t = road == null ? 0 : NextManeuverDistance / road.SpeedLimit;
                for (int i = next + 1; i < Route.Maneuvers.Count; i++)
                    t += Route.Maneuvers[i].DistanceFromPreviousManeuver / Route.Maneuvers[i].RouteElements[0].RoadElement.SpeedLimit;
                return (int)Math.Round(t);
            }
        }

        private IRoadElement CurrentRoad { get { var m = NextManeuver; return m == null || m.RouteElements.Count == 0 ? null : m.RouteElements[0].RoadElement; } }
        private IManeuver ManeuverAt(int i) { return Route != null && i >= 0 && i < Route.Maneuvers.Count ? Route.Maneuvers[i] : null; }

        /// <summary>Metres from the current position along the route to maneuver i.</summary>
        private int DistanceTo(int i)
        {
            var m = ManeuverAt(i);
            var n = NextManeuver;
            if (m == null || n == null) return 0;
            double d = position == null ? n.DistanceFromPreviousManeuver : position.DistanceTo(n.GeoCoordinates);
            return (int)Math.Round(d + (m.DistanceFromStart - n.DistanceFromStart));
        }

        public void Navigate(IRoute route) { Start(route, GuidanceMode.MODE_NAVIGATION); }

        public void NavigateTo(double latitude, double longitude, bool carMode)
        {
            var from = position ?? SensorsAccess.FixFromSetting();
            if (from == null) return;
            var to = new GeoCoordinates(latitude, longitude);
            var options = new RouteOptions { RouteMode = carMode ? TRouteMode.EModeCar : TRouteMode.EModePedestrian };
            var stops = new List<IGeoCoordinates> { from, to };
            if (Router.Check(stops) != RouterError.None) { Raise(RerouteFailedEvent); return; }
            Navigate(new Route(stops, options));
        }

        /// <summary>Drives along the route at the given speed (m/s), one position a second.</summary>
        public void Simulate(IRoute route, uint speed)
        {
            Start(route, GuidanceMode.MODE_SIMULATION);
            double travelled = 0;
            var points = route.Geometry;
            simulation = new Timer(_ =>
            {
                if (paused) return;
                travelled += Math.Max(1, speed);
                var p = PointAlong(points, travelled);
                p.Speed = speed;
                // Simulated positions go through positioning when there is a runtime, so every listener sees them.
                var runtime = Runtime.Current;
                Runtime.Background(() => { if (runtime != null) ((SensorsAccess)runtime.Sensors).Report(p); else OnPosition(p); });
                if (GuidanceMode == GuidanceMode.MODE_NONE && simulation != null) simulation.Dispose();
            }, null, 1000, 1000);
        }

        private static GeoCoordinates PointAlong(IList<IGeoCoordinates> points, double distance)
        {
            for (int i = 1; i < points.Count; i++)
            {
                double leg = points[i - 1].DistanceTo(points[i]);
                if (distance <= leg) return GeoCoordinates.Between(points[i - 1], points[i], leg > 0 ? distance / leg : 1);
                distance -= leg;
            }
            var last = points[points.Count - 1];
            return new GeoCoordinates(last.Latitude, last.Longitude);
        }

        private void Start(IRoute route, GuidanceMode mode)
        {
            StopSimulation();
            Route = route;
            GuidanceMode = mode;
            next = 0;
            started = DateTime.UtcNow;
            speeding = paused = false;
            Raise(ManeuverAvailableEvent, new ManeuverAvailableArgs { Maneuver = NextManeuver });
        }

        public void StartTracking() { StopSimulation(); Route = null; GuidanceMode = GuidanceMode.MODE_TRACKING; }
        public void Stop() { StopSimulation(); Route = null; GuidanceMode = GuidanceMode.MODE_NONE; }
        public void Clear() { Stop(); position = null; CurrentLocation = null; }
        public void Pause() { paused = true; }
        public void Resume() { paused = false; }

        /// <summary>Repeats the last instruction: the next maneuver is announced again.</summary>
        public void Repeat() { if (NextManeuver != null) Raise(ManeuverAvailableEvent, new ManeuverAvailableArgs { Maneuver = NextManeuver }); }

        /// <summary>The phrase a voice would say for a test sentence: the sentence itself.</summary>
        public string AudioTest(string text) { return text; }

        public void SetSpeedWarnerOptions(double lowSpeedOffset, double highSpeedOffset, double highSpeedBoundary)
        {
            this.lowSpeedOffset = lowSpeedOffset;
            this.highSpeedOffset = highSpeedOffset;
            this.highSpeedBoundary = highSpeedBoundary;
        }

        private void StopSimulation()
        {
            var s = simulation;
            simulation = null;
            if (s != null) s.Dispose();
        }

        /// <summary>A new position from positioning.</summary>
        internal void OnPosition(IGeoCoordinates p)
        {
            if (paused) return;
            bool wasLost = position == null;
            position = p;
            if (wasLost) Raise(GpsRestoredEvent);
            CurrentLocation = new MapMatchedLocation(p, CurrentRoad);
            if (Route == null) { Raise(GuidanceUpdatedEvent); return; }
            while (NextManeuver != null && p.DistanceTo(NextManeuver.GeoCoordinates) <= ManeuverReach)
            {
                next++;
                if (NextManeuver == null)
                {
                    Stop();
                    Raise(DestinationReachedEvent);
                    return;
                }
                Raise(ManeuverAvailableEvent, new ManeuverAvailableArgs { Maneuver = NextManeuver });
            }
            CheckSpeed(p);
            Raise(GuidanceUpdatedEvent);
        }

        private void CheckSpeed(IGeoCoordinates p)
        {
            var road = CurrentRoad;
            if (road == null) return;
            double limit = road.SpeedLimit + (road.SpeedLimit >= highSpeedBoundary ? highSpeedOffset : lowSpeedOffset);
            bool over = p.Speed > limit;
            if (over == speeding) return;
            speeding = over;
            var args = new SpeedExceededArgs { RoadName = road.RoadName, Speed = (int)Math.Round(p.Speed) };
            Raise(over ? SpeedExceededBeginEvent : SpeedExceededEndEvent, args);
        }

        private void Raise(EmptyEventHandler h) { if (h != null) h(); }
        private void Raise<T>(EventHandler<T> h, T args) { if (h != null) h(this, args); }
    }
}
