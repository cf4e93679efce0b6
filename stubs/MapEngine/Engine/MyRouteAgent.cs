// Stand-in for the vendor's commute agent component used by the background agent: the same commute data, seen through the agent's own types.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nokia.MyRouteAgent
{
    public enum MyRouteError
    {
        None = 0,
        NetworkError = 2,
    }

    public class GeoCoordinates : Nokia.CALTATO.GeoCoordinates
    {
        public GeoCoordinates(double latitude, double longitude) : base(latitude, longitude) { }
    }

    public interface ITrack
    {
        uint Id { get; }
        uint Length { get; }
        TimeSpan TravelTime { get; }
        TimeSpan EstimatedTime { get; }
        bool IsBlocking { get; }
        IList<Nokia.CALTATO.ITrafficLevelSection> TrafficLevelGraph { get; }
    }

    public interface ICommute
    {
        uint Id { get; }
        string DestinationName { get; }
        IList<ITrack> Tracks { get; }
    }

    public interface ITrafficUpdatedArgs
    {
        uint RequestId { get; }
        MyRouteError Error { get; }
    }

    public interface IMyRoute
    {
        event EventHandler<ITrafficUpdatedArgs> TrafficUpdated;
        void Initialize(string folder);
        MyRouteError Poll();
        IList<ICommute> SuggestCommutes(GeoCoordinates position, long unixTime);
        uint UpdateTraffic(ICommute commute);
        void CancelTraffic(uint requestId);
    }

    internal class Track : ITrack
    {
        private readonly Nokia.CALTATO.ITrack track;
        internal Track(Nokia.CALTATO.ITrack track) { this.track = track; }
        public uint Id { get { return track.Id; } }
        public uint Length { get { return track.Length; } }
        public TimeSpan TravelTime { get { return track.TravelTime; } }
        public TimeSpan EstimatedTime { get { return track.EstimatedTime; } }
        public bool IsBlocking { get { return track.IsBlocking; } }
        public IList<Nokia.CALTATO.ITrafficLevelSection> TrafficLevelGraph { get { return track.TrafficLevelGraph; } }
    }

    internal class Commute : ICommute
    {
        internal Commute(Nokia.CALTATO.ICommute commute)
        {
            Id = commute.Id;
            DestinationName = commute.DestinationName;
            Tracks = commute.Tracks.Select(t => (ITrack)new Track(t)).ToList();
        }

        public uint Id { get; private set; }
        public string DestinationName { get; private set; }
        public IList<ITrack> Tracks { get; private set; }
    }

    internal class TrafficUpdatedArgs : ITrafficUpdatedArgs
    {
        public uint RequestId { get; set; }
        public MyRouteError Error { get; set; }
    }

    /// <summary>The commutes the app keeps (read from the same store), suggested and updated like in the app.</summary>
    public class MyRoute : IMyRoute
    {
        private static readonly MyRoute instance = new MyRoute();
        private readonly Nokia.CALTATO.MyRoute engine = new Nokia.CALTATO.MyRoute();

        private MyRoute()
        {
            engine.TrafficUpdated += (s, e) =>
            {
                var h = TrafficUpdated;
                if (h != null) h(this, new TrafficUpdatedArgs { RequestId = e.RequestId, Error = (MyRouteError)e.Error });
            };
        }

        public static MyRoute Instance() { return instance; }
        public event EventHandler<ITrafficUpdatedArgs> TrafficUpdated;
        public void Initialize(string folder) { engine.Initialize(folder); }
        public MyRouteError Poll() { return (MyRouteError)engine.Poll(); }

        public IList<ICommute> SuggestCommutes(GeoCoordinates position, long unixTime)
        {
            return engine.SuggestCommutes(position, unixTime).Select(c => (ICommute)new Commute(c)).ToList();
        }

        public uint UpdateTraffic(ICommute commute) { return engine.UpdateTraffic(engine.GetCommuteById(commute.Id)); }
        public void CancelTraffic(uint requestId) { engine.CancelTraffic(requestId); }
    }
}
