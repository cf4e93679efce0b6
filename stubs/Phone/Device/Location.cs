// Stand-in for the phone platform: System.Device.Location (GeoCoordinate, positions, the position watcher).
using System;
using System.Globalization;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }
    public enum GeoPositionPermission { Unknown, Granted, Denied }

    public class GeoCoordinate : IEquatable<GeoCoordinate>
    {
        /// <summary>Mean earth radius (m) of the great-circle distance.</summary>
        const double EarthRadius = 6376500.0;
        double latitude = double.NaN, longitude = double.NaN, horizontalAccuracy = double.NaN, verticalAccuracy = double.NaN, speed = double.NaN, course = double.NaN;

        public static readonly GeoCoordinate Unknown = new GeoCoordinate();

        public GeoCoordinate() { Altitude = double.NaN; }
        public GeoCoordinate(double latitude, double longitude) : this(latitude, longitude, double.NaN) { }
        public GeoCoordinate(double latitude, double longitude, double altitude) : this(latitude, longitude, altitude, double.NaN, double.NaN, double.NaN, double.NaN) { }
        public GeoCoordinate(double latitude, double longitude, double altitude, double horizontalAccuracy, double verticalAccuracy, double speed, double course)
        {
            Latitude = latitude; Longitude = longitude; Altitude = altitude;
            HorizontalAccuracy = horizontalAccuracy; VerticalAccuracy = verticalAccuracy; Speed = speed; Course = course;
        }

        public double Latitude
        {
            get => latitude;
            set { if (value > 90 || value < -90) throw new ArgumentOutOfRangeException(nameof(Latitude)); latitude = value; }
        }
        public double Longitude
        {
            get => longitude;
            set { if (value > 180 || value < -180) throw new ArgumentOutOfRangeException(nameof(Longitude)); longitude = value; }
        }
        public double Altitude { get; set; }
        public double HorizontalAccuracy
        {
            get => horizontalAccuracy;
            set { if (value < 0) throw new ArgumentOutOfRangeException(nameof(HorizontalAccuracy)); horizontalAccuracy = value == 0 ? double.NaN : value; }
        }
        public double VerticalAccuracy
        {
            get => verticalAccuracy;
            set { if (value < 0) throw new ArgumentOutOfRangeException(nameof(VerticalAccuracy)); verticalAccuracy = value == 0 ? double.NaN : value; }
        }
        public double Speed
        {
            get => speed;
            set { if (value < 0) throw new ArgumentOutOfRangeException(nameof(Speed)); speed = value; }
        }
        public double Course
        {
            get => course;
            set { if (value < 0 || value > 360) throw new ArgumentOutOfRangeException(nameof(Course)); course = value; }
        }
        public bool IsUnknown => Equals(Unknown);

        /// <summary>Great-circle distance in metres (haversine).</summary>
        public double GetDistanceTo(GeoCoordinate other)
        {
            if (double.IsNaN(Latitude) || double.IsNaN(Longitude) || other == null || double.IsNaN(other.Latitude) || double.IsNaN(other.Longitude))
                throw new ArgumentException("The coordinate's latitude or longitude is not a number.");
            double lat1 = Latitude * Math.PI / 180, lat2 = other.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (other.Longitude - Longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadius * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public bool Equals(GeoCoordinate other)
        {
            if (ReferenceEquals(other, null)) return false;
            return Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        }
        public override bool Equals(object obj) => Equals(obj as GeoCoordinate);
        public override int GetHashCode() => Latitude.GetHashCode() ^ Longitude.GetHashCode();
        public static bool operator ==(GeoCoordinate left, GeoCoordinate right) => ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        public static bool operator !=(GeoCoordinate left, GeoCoordinate right) => !(left == right);
        public override string ToString() => this == Unknown ? "Unknown" : Latitude.ToString("G", CultureInfo.InvariantCulture) + ", " + Longitude.ToString("G", CultureInfo.InvariantCulture);
    }

    public class GeoPosition<T>
    {
        public GeoPosition() : this(DateTimeOffset.MinValue, default(T)) { }
        public GeoPosition(DateTimeOffset timestamp, T position) { Timestamp = timestamp; Location = position; }
        public T Location { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; }
    }

    public interface IGeoPositionWatcher<T>
    {
        GeoPosition<T> Position { get; }
        GeoPositionStatus Status { get; }
        void Start();
        void Start(bool suppressPermissionPrompt);
        bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout);
        void Stop();
        event EventHandler<GeoPositionChangedEventArgs<T>> PositionChanged;
        event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
    }

    /// <summary>
    /// Position watcher. Positions come from the host: the setting PHONE_POSITION ("lat,lon") gives the first one
    /// when started; Report gives more (e.g. from a route simulation).
    /// </summary>
    public class GeoCoordinateWatcher : IGeoPositionWatcher<GeoCoordinate>, IDisposable
    {
        static event Action<GeoCoordinate> Reported;
        Action<GeoCoordinate> listener;

        public GeoCoordinateWatcher() : this(GeoPositionAccuracy.Default) { }
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { DesiredAccuracy = desiredAccuracy; Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown); }

        public GeoPositionAccuracy DesiredAccuracy { get; }
        public double MovementThreshold { get; set; }
        public GeoPositionPermission Permission => GeoPositionPermission.Granted;
        public GeoPosition<GeoCoordinate> Position { get; private set; }
        public GeoPositionStatus Status { get; private set; } = GeoPositionStatus.Disabled;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;

        /// <summary>Gives every started watcher a new position (host or simulation).</summary>
        public static void Report(GeoCoordinate location) => Reported?.Invoke(location);

        public void Start() => Start(false);
        public void Start(bool suppressPermissionPrompt)
        {
            if (listener != null) return;
            listener = OnReported;
            Reported += listener;
            SetStatus(GeoPositionStatus.Initializing);
            var setting = Environment.GetEnvironmentVariable("PHONE_POSITION");
            var parts = setting?.Split(',');
            if (parts?.Length >= 2 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
                OnReported(new GeoCoordinate(lat, lon));
            else SetStatus(GeoPositionStatus.NoData);
        }
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout) { Start(suppressPermissionPrompt); return true; }

        public void Stop()
        {
            if (listener == null) return;
            Reported -= listener;
            listener = null;
            SetStatus(GeoPositionStatus.Disabled);
        }

        public void Dispose() => Stop();

        void OnReported(GeoCoordinate location)
        {
            if (Status != GeoPositionStatus.Ready) SetStatus(GeoPositionStatus.Ready);
            var last = Position.Location;
            if (!last.IsUnknown && MovementThreshold > 0 && last.GetDistanceTo(location) < MovementThreshold) return;
            Position = new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, location);
            PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
        }

        void SetStatus(GeoPositionStatus status)
        {
            Status = status;
            StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(status));
        }
    }
}
