// Stand-in for the vendor map engine: the runtime, positioning (fixes from PHONE_POSITION or fed/simulated positions) and the map matcher.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Nokia.CALTATO
{
    public delegate void DispatchCallback();

    public interface IUIThreadDispatcher
    {
        void Dispatch(DispatchCallback callback);
    }

    public class PositionArgs : EventArgs
    {
        public PositionArgs(IGeoCoordinates position) { Position = position; }
        public IGeoCoordinates Position { get; private set; }
    }

    public interface ISensorsAccess
    {
        PositioningStatus Status { get; }
        bool PositioningEnabled { get; set; }
        bool NokiaPositioningEnabled { get; set; }
        bool PositioningSimulation { get; set; }
        /// <summary>The last position reported.</summary>
        IGeoCoordinates Position { get; }
        event TypedEventHandler<SensorsAccess, PositionArgs> PositionChanged;
        event PropertyChangedHandler PropertyChanged;
        void FeedSimulatedPosition(IGeoCoordinates position);
        void FeedSimulatedPositionEx(IGeoCoordinates position, long timestamp);
        bool ChinaShift(double latitude, double longitude, out double shiftedLatitude, out double shiftedLongitude);
    }

    /// <summary>
    /// Positioning of the engine. When enabled it takes its fix from the environment setting
    /// PHONE_POSITION ("lat,lon") and reports it again every second, as a receiver does; with simulation
    /// on, only fed positions (e.g. a route simulation) are reported.
    /// </summary>
    public class SensorsAccess : ISensorsAccess
    {
        private bool enabled, simulation;
        private System.Threading.Timer receiver;
        private IGeoCoordinates fed;
        private DateTime fedAt;

        public PositioningStatus Status { get; private set; }
        public IGeoCoordinates Position { get; private set; }
        public bool NokiaPositioningEnabled { get; set; }
        public event TypedEventHandler<SensorsAccess, PositionArgs> PositionChanged;
        public event PropertyChangedHandler PropertyChanged;

        public SensorsAccess() { Status = PositioningStatus.Initializing; }

        public bool PositioningEnabled
        {
            get { return enabled; }
            set
            {
                enabled = value;
                Changed("PositioningEnabled");
                if (!value)
                {
                    if (receiver != null) { receiver.Dispose(); receiver = null; }
                    SetStatus(PositioningStatus.Disabled);
                    return;
                }
                if (receiver == null) receiver = new System.Threading.Timer(state => Receive(), null, 1000, 1000);
                if (simulation) return;
                var fix = FixFromSetting();
                if (fix == null) { SetStatus(PositioningStatus.NoFix); return; }
                Report(fix);
            }
        }

        public bool PositioningSimulation
        {
            get { return simulation; }
            set { simulation = value; Changed("PositioningSimulation"); }
        }

        /// <summary>The fix named by PHONE_POSITION, or null when the setting is absent or unreadable.</summary>
        public static GeoCoordinates FixFromSetting()
        {
            var text = Environment.GetEnvironmentVariable("PHONE_POSITION");
            if (string.IsNullOrEmpty(text)) return null;
            var parts = text.Split(',');
            double lat, lon;
            if (parts.Length < 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon)) return null;
            return new GeoCoordinates(lat, lon) { HorizontalAccuracy = 10, VerticalAccuracy = 10 };
        }

        /// <summary>The receiver's report of each second: the setting's fix, while enabled and not simulating.</summary>
        private void Receive()
        {
            var fix = enabled && !simulation ? FixFromSetting() : null;
            if (fix != null) Runtime.Background(() => { if (enabled && !simulation) Report(fix); });
        }

        /// <summary>Takes a position in; it is reported after the call has returned, as the engine works on its own thread. One without a speed moves at the distance from the last one fed over the time since.</summary>
        public void FeedSimulatedPosition(IGeoCoordinates position)
        {
            var now = DateTime.UtcNow;
            if (double.IsNaN(position.Speed) && fed != null) position.Speed = fed.DistanceTo(position) / (now - fedAt).TotalSeconds;
            fed = position;
            fedAt = now;
            if (enabled || simulation) Runtime.Background(() => Report(position));
        }
        public void FeedSimulatedPositionEx(IGeoCoordinates position, long timestamp) { FeedSimulatedPosition(position); }

        /// <summary>No shifted coordinate system in the stand-in: coordinates stay as they are.</summary>
        public bool ChinaShift(double latitude, double longitude, out double shiftedLatitude, out double shiftedLongitude)
        {
            shiftedLatitude = latitude;
            shiftedLongitude = longitude;
            return false;
        }

        /// <summary>Reports a position to listeners and to guidance.</summary>
        internal void Report(IGeoCoordinates position)
        {
            Position = position;
            SetStatus(PositioningStatus.Ready);
            var h = PositionChanged;
            if (h != null) h(this, new PositionArgs(position));
            Guidance.Instance().OnPosition(position);
        }

        private void SetStatus(PositioningStatus status)
        {
            if (Status == status) return;
            Status = status;
            Changed("Status");
        }

        private void Changed(string name)
        {
            var h = PropertyChanged;
            if (h != null) h(name);
        }
    }

    public interface IConnection
    {
        bool Online { get; set; }
        void put_Online(bool value);
    }

    internal class Connection : IConnection
    {
        public bool Online { get; set; }
        public void put_Online(bool value) { Online = value; }
    }

    public interface IConfiguration
    {
        string Language { get; }
        bool IsChinaVariant { get; }
        int ImsiMcc { get; }
        int ImsiMnc { get; }
    }

    /// <summary>The device configuration; the SIM's country and network codes come from the setting PHONE_SIM ("mcc,mnc"), 0 without one.</summary>
    internal class Configuration : IConfiguration
    {
        public string Language { get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName; } }
        public bool IsChinaVariant { get { return false; } }
        public int ImsiMcc { get { return SimCode(0); } }
        public int ImsiMnc { get { return SimCode(1); } }

        private static int SimCode(int index)
        {
            var parts = (Environment.GetEnvironmentVariable("PHONE_SIM") ?? string.Empty).Split(',');
            int code;
            return parts.Length > index && int.TryParse(parts[index].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code) ? code : 0;
        }
    }

    public interface IMapSensor
    {
        void put_Enabled(bool value);
        void ClearLocalData();
        void SetConnectionType(NetworkType connectionType);
    }

    /// <summary>Collects nothing: there is no map sensor service to send to.</summary>
    internal class MapSensor : IMapSensor
    {
        public bool Enabled { get; private set; }
        public NetworkType ConnectionType { get; private set; }
        public void put_Enabled(bool value) { Enabled = value; }
        public void ClearLocalData() { }
        public void SetConnectionType(NetworkType connectionType) { ConnectionType = connectionType; }
    }

    public interface IRuntime
    {
        ISensorsAccess Sensors { get; }
        IConnection Connection { get; }
        IConfiguration Configuration { get; }
        IMapSensor MapSensor { get; }
        string MapVersion { get; }
        string Isbn { get; }
        bool IsDetailedChinaMap { get; }
        void Pause();
        void Resume();
        void Exit();
    }

    /// <summary>The engine's one runtime: positioning, connection state and configuration.</summary>
    public class Runtime : IRuntime
    {
        private static Runtime instance;

        private Runtime(IUIThreadDispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            Sensors = new SensorsAccess();
            Connection = new Connection();
            Configuration = new Configuration();
            MapSensor = new MapSensor();
        }

        public static IRuntime GetInstance(IUIThreadDispatcher dispatcher, string version, int screenWidth, int screenHeight)
        {
            return instance ?? (instance = new Runtime(dispatcher));
        }

        /// <summary>
        /// Runs engine work after the call has returned: through the runtime's UI thread dispatcher when
        /// a runtime was made, else on the thread pool.
        /// </summary>
        internal static void Background(Action work)
        {
            var dispatcher = instance == null ? null : instance.Dispatcher;
            if (dispatcher != null) Task.Run(() => dispatcher.Dispatch(() => work()));
            else Task.Run(work);
        }

        /// <summary>The runtime once made, or null.</summary>
        public static Runtime Current { get { return instance; } }
        public IUIThreadDispatcher Dispatcher { get; private set; }
        public ISensorsAccess Sensors { get; private set; }
        public IConnection Connection { get; private set; }
        public IConfiguration Configuration { get; private set; }
        public IMapSensor MapSensor { get; private set; }
        public string MapVersion { get { return "places-" + World.Places.Count; } }
        public string Isbn { get { return string.Empty; } }
        public bool IsDetailedChinaMap { get { return false; } }
        public bool Paused { get; private set; }
        public void Pause() { Paused = true; }
        public void Resume() { Paused = false; }
        public void Exit() { instance = null; }
    }

    /// <summary>A position as matched to the road it lies on.</summary>
    public interface IMapMatchedLocation : IGeoCoordinates
    {
        bool IsOnStreet { get; }
        int MapMatchFitness { get; }
        int PositionType { get; }
        long Time { get; }
        IRoadElement Road { get; }
    }

    internal class MapMatchedLocation : GeoCoordinates, IMapMatchedLocation
    {
        internal MapMatchedLocation(IGeoCoordinates p, IRoadElement road) : base(p.Latitude, p.Longitude)
        {
            Course = p.Course; Speed = p.Speed; Altitude = p.Altitude; IsUnknown = p.IsUnknown;
            HorizontalAccuracy = p.HorizontalAccuracy; VerticalAccuracy = p.VerticalAccuracy;
            Road = road; IsOnStreet = road != null; MapMatchFitness = road != null ? 100 : 0;
            Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public bool IsOnStreet { get; private set; }
        public int MapMatchFitness { get; private set; }
        public int PositionType { get; private set; }
        public long Time { get; private set; }
        public IRoadElement Road { get; private set; }
    }

    public interface IMapMatcherObserver
    {
        IMapMatchedLocation Location { get; }
        IGeoCoordinates InputLocation { get; }
        MapMatcherMode Mode { get; set; }
        event PropertyChangedHandler PropertyChanged;
    }

    /// <summary>Follows the positions of the runtime's sensors; the matched location is the input on the road guidance is on, else on the nearest place's street.</summary>
    public class MapMatcherObserver : IMapMatcherObserver
    {
        public MapMatcherObserver()
        {
            Location = new MapMatchedLocation(new GeoCoordinates(1000, 1000) { IsUnknown = true }, null);
            var runtime = Runtime.Current;
            if (runtime != null) ((SensorsAccess)runtime.Sensors).PositionChanged += (s, e) => Update(e.Position);
        }

        public IMapMatchedLocation Location { get; private set; }
        public IGeoCoordinates InputLocation { get; private set; }
        public MapMatcherMode Mode { get; set; }
        public event PropertyChangedHandler PropertyChanged;

        private void Update(IGeoCoordinates position)
        {
            InputLocation = position;
            var road = Guidance.Instance().CurrentLocation == null ? null : Guidance.Instance().CurrentLocation.Road;
            Location = new MapMatchedLocation(position, road ?? Route.StreetAt(position));
            var h = PropertyChanged;
            if (h != null) h("Location");
        }
    }
}
