// Stand-in for the vendor map engine: off-screen map images, map data updates, statistics, debug output and AR/camera shapes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Nokia.CALTATO
{
    public interface IViewImageProviderArgs
    {
        bool IsComplete { get; }
        uint CreationTime { get; }
        IIcon MapImage { get; }
    }

    internal class ViewImageProviderArgs : IViewImageProviderArgs
    {
        public bool IsComplete { get; set; }
        public uint CreationTime { get; set; }
        public IIcon MapImage { get; set; }
    }

    /// <summary>Makes images of a map view off screen. Nothing is drawn: the image is a blank bitmap of the size asked for.</summary>
    public class MapProvider
    {
        private readonly List<object> objects = new List<object>();
        private readonly List<RasterTileSource> tileSources = new List<RasterTileSource>();
        private bool cancelled;

        public GeoCoordinates Center { get; set; }
        public float ZoomLevel { get; set; }
        public ViewType ViewType { get; set; }
        public MapScheme ConfigurationScheme { get; set; }
        public bool LandmarksVisibility { get; set; }
        public event EventHandler<IViewImageProviderArgs> ImageReadyEvent;

        public void AddMapObject(IMapUserObject mapObject) { objects.Add(mapObject); }
        public void AddMapObject(MapLayer layer) { objects.Add(layer); }
        public void AddRasterTileSource(RasterTileSource source) { tileSources.Add(source); }
        public void RemoveRasterTileSource(RasterTileSource source) { tileSources.Remove(source); }
        public void Cancel() { cancelled = true; }

        public void RequestImage(Size size, uint timeout, RenderMode mode)
        {
            cancelled = false;
            Runtime.Background(() =>
            {
                var args = Render(size);
                var h = ImageReadyEvent;
                if (!cancelled && h != null) h(this, args);
            });
        }

        public void RequestImage(Size size, int timeout, RenderMode mode) { RequestImage(size, (uint)Math.Max(0, timeout), mode); }

        public IIcon RequestImageSync(Size size, int timeout, out bool success, RenderMode mode)
        {
            return RequestImageSync(size, (uint)Math.Max(0, timeout), out success, mode);
        }

        public IIcon RequestImageSync(Size size, uint timeout, out bool success, RenderMode mode)
        {
            success = Center != null;
            return success ? Render(size).MapImage : null;
        }

        private IViewImageProviderArgs Render(Size size)
        {
            uint w = (uint)Math.Max(1, size.Width), h = (uint)Math.Max(1, size.Height);
            return new ViewImageProviderArgs { IsComplete = true, CreationTime = (uint)DateTimeOffset.Now.ToUnixTimeSeconds(), MapImage = new BitmapIcon(ImageUtils.BufferToBitmap(new int[w * h], w, h)) };
        }
    }

    /// <summary>Checks for map data updates: the stand-in's map data (the place file) is always the newest.</summary>
    public class MapLoader
    {
        public event EmptyEventHandler MapVersionUpdateAvailable;
        public event EmptyEventHandler MapVersionUpdateCheckFailed;
        public event EmptyEventHandler MapVersionUpToDate;

        public void CheckForUpdates()
        {
            Runtime.Background(() => { var h = MapVersionUpToDate; if (h != null) h(); });
        }
    }

    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(UpdateStatus status) { Status = status; }
        public UpdateStatus Status { get; private set; }
    }

    /// <summary>Installs map data packages; there is nothing newer to download, so checks and downloads end at once.</summary>
    public class UpdateManager
    {
        private readonly List<string> packages = new List<string>();

        public UpdateStatus Status { get; private set; }
        public event TypedEventHandler<UpdateManager, StatusEventArgs> StatusChanged;

        public void AddMappingsPackage(string package) { packages.Add(package); }
        public void AddTheme(string theme) { packages.Add(theme); }
        public void AddFileToPreinstall(string source, string target, bool overwrite) { packages.Add(target); }
        public void CheckForUpdates() { Report(default(UpdateStatus)); }
        public void DownloadUpdates() { Report(default(UpdateStatus)); }
        public void InstallUpdates() { packages.Clear(); Report(default(UpdateStatus)); }
        public void InstallFtu() { Report(default(UpdateStatus)); }
        public void AbortOperation() { Report(default(UpdateStatus)); }

        private void Report(UpdateStatus status)
        {
            Status = status;
            var h = StatusChanged;
            if (h != null) h(this, new StatusEventArgs(status));
        }
    }

    public interface IStatisticsObject
    {
        string Name { get; }
        int Count { get; }
        int Failures { get; }
        double MinValue { get; }
        double MaxValue { get; }
        double SumValue { get; }
        double AvgValue { get; }
        double MinRT { get; }
        double MaxRT { get; }
        double SumRT { get; }
        double AvgRT { get; }
        IReadOnlyDictionary<string, string> Parameters { get; }
    }

    /// <summary>The engine's collected statistics; the stand-in engine records none.</summary>
    public class StatisticsRepository
    {
        private static readonly StatisticsRepository instance = new StatisticsRepository();
        private readonly List<IStatisticsObject> statistics = new List<IStatisticsObject>();

        public static StatisticsRepository Instance() { return instance; }
        public string NMAA_STATS_NAME { get { return "NMAA-Stats"; } }
        public IList<IStatisticsObject> Statistics { get { return statistics; } }
        public void Clear() { statistics.Clear(); }
    }

    public interface IDebugContentHandler
    {
        void PrintText(DebugLevel level, int componentID, string text);
    }

    /// <summary>Engine debug output, handed to the content handler set.</summary>
    public class Debug
    {
        internal static IDebugContentHandler Handler;
        public void SetContentHandler(IDebugContentHandler handler) { Handler = handler; }
    }

    public static class Dbg
    {
        public enum Category { PhoneFramework }

        public static void WriteLine(Category category, string text)
        {
            var h = Debug.Handler;
            if (h != null) h.PrintText(default(DebugLevel), (int)category, text);
            else System.Diagnostics.Debug.WriteLine(category + ": " + text);
        }
    }

    public interface IARLayoutScreenItem
    {
        uint Uid { get; set; }
        float Bearing { get; set; }
        float Distance { get; set; }
        Vector3f P1 { get; set; }
    }

    public interface IARLayoutAttributesItem
    {
        uint Uid { get; }
        float Bearing { get; }
        float PanDistance { get; }
        float SpreadDistance { get; }
    }

    public interface IPoseReading
    {
        float RotationX { get; }
        double RotationY { get; }
        double RotationZ { get; }
        ulong Timestamp { get; }
    }

    public class PoseReading : IPoseReading
    {
        public float RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }
        public ulong Timestamp { get; set; }
    }

    /// <summary>One camera preview frame as given.</summary>
    public class CameraFrame
    {
        public byte[] Data { get; private set; }
        public uint Width { get; private set; }
        public uint Height { get; private set; }
        public PixelFormat Format { get; private set; }
        public DeviceOrientation Orientation { get; private set; }
        public ulong Timestamp { get; private set; }

        public void SetData(byte[] data, uint width, uint height, PixelFormat format, DeviceOrientation orientation, ulong timestamp)
        {
            Data = data; Width = width; Height = height; Format = format; Orientation = orientation; Timestamp = timestamp;
        }
    }

    public interface IDriveSimulator { }

    /// <summary>Simulated drives are fed through SensorsAccess.FeedSimulatedPosition; the simulator itself holds nothing.</summary>
    public class DriveSimulator : IDriveSimulator { }
}
