// Stand-in for the vendor map engine: the traffic engine. The stand-in has no traffic feed, so every request ends with no events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nokia.CALTATO
{
    public delegate void TrafficEventHandler(Traffic sender);

    public interface IVicinity
    {
        IGeoCoordinates GeoCoordinates { get; }
        /// <summary>Radius in kilometres.</summary>
        uint Radius { get; }
    }

    public class Vicinity : IVicinity
    {
        public Vicinity(IGeoCoordinates center, uint radius) { GeoCoordinates = center; Radius = radius; }
        public IGeoCoordinates GeoCoordinates { get; private set; }
        public uint Radius { get; private set; }
    }

    public interface ITraffic
    {
        RequestState State { get; }
        event TrafficEventHandler RequestStateEvent;
        void Init();
        bool GetAvailability();
        bool GetAvailability(IGeoCoordinates center);
        bool RequestTraffic(IList<IVicinity> vicinities);
        bool RequestTraffic(IGeoCoordinates center, uint radiusKm);
        IList<ITrafficEvent> RelevantTrafficEvents(IRoadElement roadElement, DrivingDirection direction);
    }

    /// <summary>
    /// Requests go Initializing -> RequestingResp -> Decoding -> Ready with RequestStateEvent at each
    /// step; the events found are those of the feed, which the stand-in does not have (none).
    /// Availability is where the map has roads.
    /// </summary>
    public class Traffic : ITraffic
    {
        private readonly List<ITrafficEvent> events = new List<ITrafficEvent>();
        private bool initialized;

        public Traffic() { State = RequestState.StateInitializing; }

        public RequestState State { get; private set; }
        public double DecodingProgress { get; private set; }
        public uint EventCount { get { return (uint)events.Count; } }
        public IList<ITrafficEvent> EventList { get { return events.ToList(); } }
        public event TrafficEventHandler RequestStateEvent;
        public event TrafficEventHandler AvailabilityDbReadyEvent;
        public event TrafficEventHandler DecodingProgressEvent;

        public void Init()
        {
            initialized = true;
            SetState(RequestState.StateReady);
            var h = AvailabilityDbReadyEvent;
            if (h != null) h(this);
        }

        public void SetSeparateThreadMode() { }
        public bool HasAvailabilityDb() { return initialized; }
        public bool GetAvailability() { var p = SensorsAccess.FixFromSetting(); return p != null && World.OnRoads(p); }
        public bool GetAvailability(IGeoCoordinates center) { return World.OnRoads(center); }
        public bool GetRoutingAvailability(IGeoCoordinates center) { return World.OnRoads(center); }
        public void Poll() { }
        public void Clear() { events.Clear(); }

        public bool RequestTraffic(IList<IVicinity> vicinities)
        {
            if (vicinities == null || vicinities.Count == 0 || State == RequestState.StateRequestingResp || State == RequestState.StateDecoding) return false;
            Run();
            return true;
        }

        public bool RequestTraffic(IGeoCoordinates center, uint radiusKm)
        {
            return RequestTraffic(new List<IVicinity> { new Vicinity(center, radiusKm) });
        }

        private void Run()
        {
            SetState(RequestState.StateRequestingResp);
            Runtime.Background(() =>
            {
                SetState(RequestState.StateDecoding);
                DecodingProgress = 1;
                var h = DecodingProgressEvent;
                if (h != null) h(this);
                events.Clear();
                SetState(RequestState.StateReady);
            });
        }

        public IList<ITrafficEvent> RelevantTrafficEvents(IRoadElement roadElement, DrivingDirection direction)
        {
            return events.Where(e => e.AffectedRoadElements.Any(r => r.Id == roadElement.Id)).ToList();
        }

        private void SetState(RequestState state)
        {
            State = state;
            var h = RequestStateEvent;
            if (h != null) h(this);
        }
    }
}
