// Stand-in for the vendor map engine: route plans, the router and the routes it computes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Nokia.CALTATO
{
    public interface IRoute
    {
        IList<IManeuver> Maneuvers { get; }
        IList<IRouteElement> RouteElements { get; }
        /// <summary>Travel time in seconds.</summary>
        uint Duration { get; }
        /// <summary>Length in metres.</summary>
        uint Length { get; }
        IList<IGeoCoordinates> Geometry { get; }
        IGeoRect BoundingBox { get; }
    }

    public interface IRoadElement
    {
        string Id { get; }
        string RoadName { get; }
        string RouteName { get; }
        IList<IGeoCoordinates> Geometry { get; }
        FormOfWay Form { get; }
        /// <summary>Speed in m/s.</summary>
        double SpeedLimit { get; }
        int AverageSpeed { get; }
        int NumberOfLanes { get; }
        bool IsPedestrian { get; }
        bool IsPlural { get; }
        Plural PluralType { get; }
        /// <summary>Seconds to drive the element.</summary>
        uint TravelTime { get; }
        bool GetAttribute(RoadElementAttribute attribute);
    }

    public interface IRouteElement
    {
        string Id { get; }
        RouteElementType ElementType { get; }
        IList<IGeoCoordinates> Geometry { get; }
        IRoadElement RoadElement { get; }
        ITransitRouteElement TransitRouteElement { get; }
        DrivingDirection DrivingDirection { get; }
    }

    public interface IManeuver
    {
        ActionId ActionId { get; }
        IconId IconId { get; }
        TurnId TurnId { get; }
        TrafficDir TrafficDir { get; }
        IGeoCoordinates GeoCoordinates { get; }
        string RoadName { get; }
        string RouteName { get; }
        string NextRoadName { get; }
        string NextRouteName { get; }
        ISignpost Signpost { get; }
        uint DistanceFromStart { get; }
        uint DistanceFromPreviousManeuver { get; }
        int Angle { get; }
        int StartAngle { get; }
        int EndAngle { get; }
        IList<IRouteElement> RouteElements { get; }
    }

    public interface ISignpost
    {
        string ExitNumber { get; }
        string ExitText { get; }
        IIcon ExitIcon { get; }
        uint ExitDirectionCount { get; }
        string ExitDirectionAt(uint index);
        Windows.UI.Color BackgroundColor { get; }
        Windows.UI.Color ForegroundColor { get; }
    }

    internal class RoadElement : IRoadElement
    {
        public string Id { get; set; }
        public string RoadName { get; set; }
        public string RouteName { get; set; }
        public IList<IGeoCoordinates> Geometry { get; set; }
        public FormOfWay Form { get; set; }
        public double SpeedLimit { get; set; }
        public int AverageSpeed { get { return (int)SpeedLimit; } }
        public int NumberOfLanes { get { return Form == FormOfWay.MOTORWAY ? 3 : Form == FormOfWay.MULTI_CARRIAGEWAY ? 2 : 1; } }
        public bool IsPedestrian { get; set; }
        public bool IsPlural { get { return false; } }
        public Plural PluralType { get { return default(Plural); } }
        public uint TravelTime { get; set; }
        public bool GetAttribute(RoadElementAttribute attribute) { return false; }
    }

    internal class RouteElement : IRouteElement
    {
        public string Id { get; set; }
        public RouteElementType ElementType { get; set; }
        public IList<IGeoCoordinates> Geometry { get { return RoadElement.Geometry; } }
        public IRoadElement RoadElement { get; set; }
        public ITransitRouteElement TransitRouteElement { get { return null; } }
        public DrivingDirection DrivingDirection { get { return DrivingDirection.Forwards; } }
    }

    internal class Maneuver : IManeuver
    {
        public ActionId ActionId { get; set; }
        public IconId IconId { get; set; }
        public TurnId TurnId { get; set; }
        public TrafficDir TrafficDir { get; set; }
        public IGeoCoordinates GeoCoordinates { get; set; }
        public string RoadName { get; set; }
        public string RouteName { get; set; }
        public string NextRoadName { get; set; }
        public string NextRouteName { get; set; }
        public ISignpost Signpost { get { return null; } }
        public uint DistanceFromStart { get; set; }
        public uint DistanceFromPreviousManeuver { get; set; }
        public int Angle { get; set; }
        public int StartAngle { get; set; }
        public int EndAngle { get; set; }
        public IList<IRouteElement> RouteElements { get; set; }
    }

    /// <summary>
    /// A computed route: one road element per part of each leg between consecutive stopovers (see Leg),
    /// its length the great-circle distance and its time from the speed of the road class, a departure
    /// maneuver at the first stopover, a junction maneuver between the parts of a leg and one maneuver at
    /// the end of each leg (the last one arrives).
    /// </summary>
    public class Route : IRoute
    {
        internal Route(IList<IGeoCoordinates> stopovers, RouteOptions options)
        {
            var elements = new List<IRouteElement>();
            var maneuvers = new List<IManeuver>();
            var geometry = new List<IGeoCoordinates> { stopovers[0] };
            var parts = new List<KeyValuePair<IGeoCoordinates, FormOfWay>> { new KeyValuePair<IGeoCoordinates, FormOfWay>(stopovers[0], default(FormOfWay)) };
            for (int i = 1; i < stopovers.Count; i++) parts.AddRange(Leg(stopovers[i - 1], stopovers[i], options));
            double fromStart = 0, seconds = 0;
            for (int i = 1; i < parts.Count; i++)
            {
                var a = parts[i - 1].Key;
                var b = parts[i].Key;
                double length = a.DistanceTo(b);
                var form = parts[i].Value;
                var place = World.NearestPlace(b);
                double speed = Speed(form, place, options);
                var road = new RoadElement
                {
                    Id = "E" + i, Form = form, SpeedLimit = speed, IsPedestrian = options.RouteMode == TRouteMode.EModePedestrian,
                    RoadName = place.Street, RouteName = form == FormOfWay.MOTORWAY ? "A" + i : string.Empty,
                    Geometry = new List<IGeoCoordinates> { a, b }, TravelTime = (uint)Math.Round(length / speed)
                };
                var element = new RouteElement { Id = road.Id, RoadElement = road, ElementType = default(RouteElementType) };
                elements.Add(element);
                geometry.Add(b);
                fromStart += length;
                seconds += length / speed;
                int bearing = (int)GeoCoordinates.Bearing(a, b);
                int next = i + 1 < parts.Count ? (int)GeoCoordinates.Bearing(b, parts[i + 1].Key) : bearing;
                int turn = ((next - bearing) % 360 + 540) % 360 - 180;
                bool last = i == parts.Count - 1;
                maneuvers.Add(new Maneuver
                {
                    ActionId = last ? ActionId.ACTION_END : stopovers.Contains(b) ? ActionId.ACTION_STOPOVER : ActionId.ACTION_JUNCTION,
                    IconId = last ? IconId.ID_ARROW_FINISH : turn > 30 ? IconId.ID_ARROW_RIGHT_1 : turn < -30 ? IconId.ID_ARROW_LEFT_1 : IconId.ID_ARROW_STRAIGHT,
                    GeoCoordinates = b, RoadName = road.RoadName, RouteName = road.RouteName,
                    NextRoadName = last ? string.Empty : World.NearestPlace(parts[i + 1].Key).Street,
                    DistanceFromStart = (uint)Math.Round(fromStart), DistanceFromPreviousManeuver = (uint)Math.Round(length),
                    Angle = turn, StartAngle = bearing, EndAngle = next, RouteElements = new List<IRouteElement> { element }
                });
            }
            var first = elements[0].RoadElement;
            maneuvers.Insert(0, new Maneuver
            {
                ActionId = ActionId.ACTION_HEAD_TO, IconId = IconId.IcRouteStart, GeoCoordinates = stopovers[0],
                RoadName = string.Empty, RouteName = string.Empty, NextRoadName = first.RoadName, NextRouteName = first.RouteName,
                StartAngle = maneuvers[0].StartAngle, EndAngle = maneuvers[0].StartAngle, RouteElements = new List<IRouteElement>()
            });
            RouteElements = elements;
            Maneuvers = maneuvers;
            Geometry = geometry;
            Length = (uint)Math.Round(fromStart);
            Duration = (uint)Math.Round(seconds);
            BoundingBox = GeoRect.Around(geometry);
        }

        public IList<IManeuver> Maneuvers { get; private set; }
        public IList<IRouteElement> RouteElements { get; private set; }
        public uint Duration { get; private set; }
        public uint Length { get; private set; }
        public IList<IGeoCoordinates> Geometry { get; private set; }
        public IGeoRect BoundingBox { get; private set; }

        /// <summary>
        /// The parts of a leg, each up to its end point with its road class: straight along the streets, or
        /// along the streets to the place nearest its start, the road between places (of the class of its
        /// length) to the place nearest its end and the streets on, a stopover within ManeuverReach of its
        /// place being at it. The route type picks the one of less time (fastest), less length (shortest) or
        /// less of both, a metre counting as the time it takes on the streets (economic).
        /// </summary>
        internal static IList<KeyValuePair<IGeoCoordinates, FormOfWay>> Leg(IGeoCoordinates a, IGeoCoordinates b, RouteOptions options)
        {
            var street = RoadClass(0, options);
            var from = Junction(a);
            var to = Junction(b);
            var direct = new List<KeyValuePair<IGeoCoordinates, FormOfWay>> { new KeyValuePair<IGeoCoordinates, FormOfWay>(b, street) };
            var main = new List<KeyValuePair<IGeoCoordinates, FormOfWay>>();
            if (from != a) main.Add(new KeyValuePair<IGeoCoordinates, FormOfWay>(from, street));
            main.Add(new KeyValuePair<IGeoCoordinates, FormOfWay>(to, RoadClass(from.DistanceTo(to), options)));
            if (to != b) main.Add(new KeyValuePair<IGeoCoordinates, FormOfWay>(b, street));
            return Cost(a, main, options) <= Cost(a, direct, options) ? main : direct;
        }

        /// <summary>Where a stopover joins the roads between places: at itself near its place, else at the place.</summary>
        private static IGeoCoordinates Junction(IGeoCoordinates stopover)
        {
            var place = World.NearestPlace(stopover).Coordinates;
            return stopover.DistanceTo(place) <= Guidance.ManeuverReach ? stopover : place;
        }

        /// <summary>What the route type minimises over the parts of a leg from its start.</summary>
        private static double Cost(IGeoCoordinates start, IList<KeyValuePair<IGeoCoordinates, FormOfWay>> parts, RouteOptions options)
        {
            double length = 0, seconds = 0;
            foreach (var part in parts)
            {
                double l = start.DistanceTo(part.Key);
                length += l;
                seconds += l / Speed(part.Value, options);
                start = part.Key;
            }
            switch (options.RouteType)
            {
                case TRouteType.ETypeShortest: return length;
                case TRouteType.ETypeEconomic: return seconds + length / Speed(RoadClass(0, options), options);
                default: return seconds;
            }
        }

        /// <summary>Road class of a leg: long legs run on motorways (when allowed), middle ones on main roads.</summary>
        internal static FormOfWay RoadClass(double length, RouteOptions options)
        {
            if (options.RouteMode == TRouteMode.EModePedestrian) return FormOfWay.PEDESTRIAN_WALKWAY;
            if (length > 50000 && options.AllowHighways) return FormOfWay.MOTORWAY;
            if (length > 5000) return FormOfWay.MULTI_CARRIAGEWAY;
            return FormOfWay.SINGLE_CARRIAGEWAY;
        }

        /// <summary>The street of the nearest place, of the road class of the distance to it, or null off the roads.</summary>
        internal static IRoadElement StreetAt(IGeoCoordinates position)
        {
            if (position.IsUnknown || !World.OnRoads(position)) return null;
            var place = World.NearestPlace(position);
            var options = new RouteOptions();
            var form = RoadClass(World.DistanceToNearest(position), options);
            return new RoadElement
            {
                Id = "S" + World.Places.IndexOf(place), Form = form, SpeedLimit = Speed(form, place, options), RoadName = place.Street,
                RouteName = string.Empty, Geometry = new List<IGeoCoordinates> { position }
            };
        }

        /// <summary>Speed in m/s on a road class by a place: on the streets its street's own limit, where the place file gives one.</summary>
        internal static double Speed(FormOfWay form, PlaceRecord place, RouteOptions options)
        {
            return form == FormOfWay.SINGLE_CARRIAGEWAY && place.SpeedLimit > 0 ? place.SpeedLimit / 3.6 : Speed(form, options);
        }

        /// <summary>Speed in m/s of a road class.</summary>
        internal static double Speed(FormOfWay form, RouteOptions options)
        {
            switch (form)
            {
                case FormOfWay.MOTORWAY: return 110 / 3.6;
                case FormOfWay.MULTI_CARRIAGEWAY: return 80 / 3.6;
                case FormOfWay.PEDESTRIAN_WALKWAY: return 5 / 3.6;
                default: return 50 / 3.6;
            }
        }
    }

    public class RouteOptions
    {
        private readonly Dictionary<TransitOption, bool> transitOptions = new Dictionary<TransitOption, bool>();
        private readonly HashSet<TransitType> bannedTransit = new HashSet<TransitType>();

        public RouteOptions()
        {
            AllowHighways = AllowTollRoads = AllowFerries = AllowTunnels = AllowDirtRoads = AllowRailFerries = AllowParks = true;
        }

        public bool AllowDirtRoads { get; set; }
        public bool AllowFerries { get; set; }
        public bool AllowHighways { get; set; }
        public bool AllowParks { get; set; }
        public bool AllowRailFerries { get; set; }
        public bool AllowTollRoads { get; set; }
        public bool AllowTunnels { get; set; }
        public TRouteMode RouteMode { get; set; }
        public TRouteType RouteType { get; set; }
        public int StartDirection { get; set; }
        public uint TransitMaximumChanges { get; set; }
        public uint TransitMinimumChangeTime { get; set; }
        public double TransitWalkTimeMultiplier { get; set; }

        public void put_AllowDirtRoads(bool value) { AllowDirtRoads = value; }
        public void put_AllowFerries(bool value) { AllowFerries = value; }
        public void put_AllowHighways(bool value) { AllowHighways = value; }
        public void put_AllowParks(bool value) { AllowParks = value; }
        public void put_AllowRailFerries(bool value) { AllowRailFerries = value; }
        public void put_AllowTollRoads(bool value) { AllowTollRoads = value; }
        public void put_AllowTunnels(bool value) { AllowTunnels = value; }
        public void put_RouteMode(TRouteMode value) { RouteMode = value; }
        public void put_RouteType(TRouteType value) { RouteType = value; }
        public void put_StartDirection(int value) { StartDirection = value; }
        public void put_TransitMaximumChanges(uint value) { TransitMaximumChanges = value; }
        public void put_TransitMinimumChangeTime(uint value) { TransitMinimumChangeTime = value; }
        public void put_TransitWalkTimeMultiplier(double value) { TransitWalkTimeMultiplier = value; }
        public bool GetTransitOption(TransitOption option) { bool v; return transitOptions.TryGetValue(option, out v) && v; }
        public void SetTransitOption(TransitOption option, bool value) { transitOptions[option] = value; }
        public bool GetTransitTypeAllowed(TransitType type) { return !bannedTransit.Contains(type); }
        public void SetTransitTypeAllowed(TransitType type, bool allowed) { if (allowed) bannedTransit.Remove(type); else bannedTransit.Add(type); }
    }

    public interface IRoutePlan
    {
        void AddStopover(GeoCoordinates stopover);
        void InsertStopover(GeoCoordinates stopover, uint index);
        void RemoveStopover(uint index);
        void RemoveAllStopovers();
        int StopoversCount();
        IGeoCoordinates GetStopoverAt(uint index);
        void SetAllRouteOptions(RouteOptions options);
        void SetRouteOptionsAt(RouteOptions options, uint index);
        RouteOptions GetRouteOptionsAt(uint index);
    }

    /// <summary>The stopovers of a route and the options of each leg.</summary>
    public class RoutePlan : IRoutePlan
    {
        private readonly List<IGeoCoordinates> stopovers = new List<IGeoCoordinates>();
        private readonly List<RouteOptions> options = new List<RouteOptions>();
        private RouteOptions all = new RouteOptions();

        public void AddStopover(GeoCoordinates stopover) { stopovers.Add(stopover); options.Add(all); }
        public void InsertStopover(GeoCoordinates stopover, uint index) { stopovers.Insert((int)index, stopover); options.Insert((int)index, all); }
        public void RemoveStopover(uint index) { stopovers.RemoveAt((int)index); options.RemoveAt((int)index); }
        public void RemoveAllStopovers() { stopovers.Clear(); options.Clear(); }
        public int StopoversCount() { return stopovers.Count; }
        public IGeoCoordinates GetStopoverAt(uint index) { return stopovers[(int)index]; }
        public void SetAllRouteOptions(RouteOptions value) { all = value; for (int i = 0; i < options.Count; i++) options[i] = value; }
        public void SetRouteOptionsAt(RouteOptions value, uint index) { options[(int)index] = value; }
        public RouteOptions GetRouteOptionsAt(uint index) { return index < options.Count ? options[(int)index] : all; }
        internal IList<IGeoCoordinates> Stopovers { get { return stopovers; } }
    }

    public interface IRoutingProgressArgs
    {
        RouterError ErrorCode { get; }
        bool InProgress { get; }
        int ProgressValue { get; }
        IRoute Route { get; }
        ViolatedOptions ViolatedOptions { get; }
    }

    internal class RoutingProgressArgs : IRoutingProgressArgs
    {
        public RouterError ErrorCode { get; set; }
        public bool InProgress { get; set; }
        public int ProgressValue { get; set; }
        public IRoute Route { get; set; }
        public ViolatedOptions ViolatedOptions { get; set; }
    }

    public interface IRouter
    {
        bool ForceOnline { get; }
        bool UseTraffic { get; }
        void put_ForceOnline(bool value);
        void put_UseTraffic(bool value);
        bool Calculate(IRoutePlan plan);
        void Cancel();
        event TypedEventHandler<IRouter, IRoutingProgressArgs> RoutingProgressChanged;
    }

    /// <summary>
    /// Computes a route in the background and reports it with RoutingProgressChanged. A stopover off
    /// the road network (no known place within reach) fails with InvalidStartPoint/InvalidDestination.
    /// </summary>
    public class Router : IRouter
    {
        private int run;

        public bool ForceOnline { get; private set; }
        public bool UseTraffic { get; private set; }
        public void put_ForceOnline(bool value) { ForceOnline = value; }
        public void put_UseTraffic(bool value) { UseTraffic = value; }
        public event TypedEventHandler<IRouter, IRoutingProgressArgs> RoutingProgressChanged;

        public bool Calculate(IRoutePlan plan)
        {
            var routePlan = plan as RoutePlan;
            if (routePlan == null || routePlan.StopoversCount() < 2) return false;
            var stopovers = routePlan.Stopovers.ToList();
            var options = routePlan.GetRouteOptionsAt(0);
            int mine = System.Threading.Interlocked.Increment(ref run);
            Runtime.Background(() =>
            {
                var args = new RoutingProgressArgs { ErrorCode = Check(stopovers) };
                if (args.ErrorCode == RouterError.None) args.Route = new Route(stopovers, options);
                if (mine != run) args = new RoutingProgressArgs { ErrorCode = RouterError.RoutingCancelled };
                var h = RoutingProgressChanged;
                if (h != null) h(this, args);
            });
            return true;
        }

        internal static RouterError Check(IList<IGeoCoordinates> stopovers)
        {
            if (!World.OnRoads(stopovers[0])) return RouterError.InvalidStartPoint;
            for (int i = 1; i < stopovers.Count; i++)
                if (!World.OnRoads(stopovers[i])) return RouterError.InvalidDestination;
            return RouterError.None;
        }

        public void Cancel() { System.Threading.Interlocked.Increment(ref run); }
    }

    /// <summary>Where one maneuver is and which route elements lead to it.</summary>
    public class SimpleManeuverInfo
    {
        public SimpleManeuverInfo(IRoute route, IManeuver maneuver)
        {
            Location = maneuver.GeoCoordinates;
            IconId = maneuver.IconId;
            TurnId = maneuver.TurnId;
            DistanceFromPrevious = (int)maneuver.DistanceFromPreviousManeuver;
            DistanceToEnd = route.Length - maneuver.DistanceFromStart;
            RouteElementIds = maneuver.RouteElements.Select(e => e.Id).ToList();
        }

        public IGeoCoordinates Location { get; private set; }
        public IconId IconId { get; private set; }
        public TurnId TurnId { get; private set; }
        public int DistanceFromPrevious { get; private set; }
        public uint DistanceToEnd { get; private set; }
        public IList<string> RouteElementIds { get; private set; }
    }
}
