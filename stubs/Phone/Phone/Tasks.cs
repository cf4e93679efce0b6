// Stand-in for the phone platform: launchers and choosers (Microsoft.Phone.Tasks; a chooser leaves the program and comes back with the first picture of the phone's pictures folder, or cancelled), tiles, scheduled agents and push channels (Microsoft.Phone.Shell, Scheduler, Notification).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }
    public enum MarketplaceContentType { Applications = 1, Music = 2 }

    /// <summary>What the program asked the phone to open (the host reads it; nothing is opened).</summary>
    public static class ShownTasks
    {
        public static List<object> Shown { get; } = new List<object>();
        internal static void Add(object task) { lock (Shown) Shown.Add(task); }
    }

    public sealed class WebBrowserTask { public Uri Uri { get; set; } public void Show() => ShownTasks.Add(this); }
    public sealed class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() => ShownTasks.Add(this);
    }
    public sealed class SmsComposeTask { public string To { get; set; } public string Body { get; set; } public void Show() => ShownTasks.Add(this); }
    public sealed class ShareLinkTask { public string Title { get; set; } public Uri LinkUri { get; set; } public string Message { get; set; } public void Show() => ShownTasks.Add(this); }
    public sealed class MarketplaceDetailTask { public string ContentIdentifier { get; set; } public MarketplaceContentType ContentType { get; set; } public void Show() => ShownTasks.Add(this); }
    public sealed class MapUpdaterTask { public void Show() => ShownTasks.Add(this); }
    public sealed class MapDownloaderTask { public void Show() => ShownTasks.Add(this); }
    public sealed class PhoneCallTask { public string PhoneNumber { get; set; } public string DisplayName { get; set; } public void Show() => ShownTasks.Add(this); }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs() { }
        public TaskEventArgs(TaskResult taskResult) { TaskResult = taskResult; }
        public TaskResult TaskResult { get; set; }
        public Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult() { }
        public PhotoResult(TaskResult taskResult) : base(taskResult) { }
        public Stream ChosenPhoto { get; set; }
        public string OriginalFileName { get; set; }
    }

    /// <summary>
    /// A chooser: as on the phone, Show leaves the program (the page is navigated from to app://external/, Deactivated),
    /// then it comes back (Activated with its instance kept, Completed, the page navigated to with Back). The user picks
    /// the first picture of the phone's pictures folder (c:\data\users\public\pictures and below, in name order); with
    /// none there, or for a chooser of anything else, the user cancels.
    /// </summary>
    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs, new()
    {
        const string Pictures = @"c:\data\users\public\pictures";
        public event EventHandler<TTaskEventArgs> Completed;
        public void Show()
        {
            ShownTasks.Add(this);
            Deployment.Current.Dispatcher.BeginInvoke(PhoneHost.Deactivate);
            Deployment.Current.Dispatcher.BeginInvoke(() => PhoneHost.Activate(true, () => Completed?.Invoke(this, Chosen())));
        }

        static TTaskEventArgs Chosen()
        {
            var result = new TTaskEventArgs { TaskResult = TaskResult.Cancel };
            var folder = global::Windows.Storage.StorageFolder.PhonePath(Pictures);
            var file = !Directory.Exists(folder) ? null : Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => new[] { ".jpg", ".jpeg", ".png" }.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            if (file == null || !(result is PhotoResult photo)) return result;
            photo.TaskResult = TaskResult.OK;
            photo.ChosenPhoto = new MemoryStream(File.ReadAllBytes(file), false);
            photo.OriginalFileName = Pictures + file.Substring(folder.Length).Replace('/', '\\');
            return result;
        }
    }

    public sealed class CameraCaptureTask : ChooserBase<PhotoResult> { }
    public sealed class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public bool ShowCamera { get; set; }
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    public class FlipTileData : StandardTileData
    {
        public string WideBackContent { get; set; }
        public Uri SmallBackgroundImage { get; set; }
        public Uri WideBackgroundImage { get; set; }
        public Uri WideBackBackgroundImage { get; set; }
    }

    public class IconicTileData : ShellTileData
    {
        public Uri IconImage { get; set; }
        public Uri SmallIconImage { get; set; }
        public System.Windows.Media.Color BackgroundColor { get; set; }
    }

    /// <summary>Start screen tiles: the first is the program's own; pinned ones are kept by navigation URI, in the phone's storage (file __ShellTiles) across starts.</summary>
    public sealed class ShellTile
    {
        static readonly List<ShellTile> tiles = new[] { new ShellTile(new Uri("/", UriKind.Relative), null) }.Concat(!File.Exists(FilePath) ? new ShellTile[0] : JsonSerializer.Deserialize<string[][]>(File.ReadAllText(FilePath))
            .Select(t => new ShellTile(new Uri(t[0], UriKind.RelativeOrAbsolute), t[1] == null ? null : (ShellTileData)JsonSerializer.Deserialize(t[2], Type.GetType(t[1]))))).ToList();
        ShellTile(Uri uri, ShellTileData data) { NavigationUri = uri; Data = data; }
        static string FilePath => Path.Combine(System.IO.IsolatedStorage.IsolatedStorageFile.RootPath, "__ShellTiles");
        static void Save() { lock (tiles) File.WriteAllText(FilePath, JsonSerializer.Serialize(tiles.Skip(1).Select(t => new[] { t.NavigationUri.OriginalString, t.Data?.GetType().FullName, t.Data == null ? null : JsonSerializer.Serialize(t.Data, t.Data.GetType()) }))); }

        public Uri NavigationUri { get; }
        /// <summary>What the tile shows now.</summary>
        public ShellTileData Data { get; private set; }
        public static IEnumerable<ShellTile> ActiveTiles { get { lock (tiles) return tiles.ToList(); } }

        public static void Create(Uri navigationUri, ShellTileData initialData) => Create(navigationUri, initialData, false);
        public static void Create(Uri navigationUri, ShellTileData initialData, bool supportsWideTile)
        {
            lock (tiles)
            {
                if (tiles.Any(t => t.NavigationUri.OriginalString == navigationUri.OriginalString)) throw new InvalidOperationException("Tiles can only be created once for each unique NavigationUri.");
                tiles.Add(new ShellTile(navigationUri, initialData));
            }
            Save();
        }
        public void Update(ShellTileData data) { Data = data; Save(); }
        public void Delete() { lock (tiles) tiles.Remove(this); Save(); }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name) { Name = name; }
        public string Name { get; }
        public DateTime BeginTime { get; set; } = DateTime.Now;
        public bool IsEnabled { get; internal set; } = true;
        public bool IsScheduled { get; internal set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
        public string Description { get; set; }
    }

    public sealed class PeriodicTask : ScheduledTask { public PeriodicTask(string name) : base(name) { } }
    public sealed class ResourceIntensiveTask : ScheduledTask { public ResourceIntensiveTask(string name) : base(name) { } }

    public class SchedulerServiceException : Exception { public SchedulerServiceException(string message) : base(message) { } }

    /// <summary>The scheduled actions the program added, kept in the phone's storage (file __ScheduledActions) across starts; the host runs agents when it wants (LaunchForTest records the wish).</summary>
    public static class ScheduledActionService
    {
        static readonly Dictionary<string, ScheduledAction> actions = (!File.Exists(FilePath) ? new string[0][] : JsonSerializer.Deserialize<string[][]>(File.ReadAllText(FilePath)))
            .Select(a => { var t = (ScheduledTask)Activator.CreateInstance(Type.GetType(a[0]), a[1]); t.Description = a[2]; t.IsScheduled = true; return t; }).ToDictionary(t => t.Name, t => (ScheduledAction)t);
        static string FilePath => Path.Combine(System.IO.IsolatedStorage.IsolatedStorageFile.RootPath, "__ScheduledActions");
        static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(actions.Values.OfType<ScheduledTask>().Select(t => new[] { t.GetType().FullName, t.Name, t.Description })));
        /// <summary>Names asked to run soon by LaunchForTest, with the delay.</summary>
        public static List<(string name, TimeSpan delay)> TestLaunches { get; } = new List<(string, TimeSpan)>();

        public static void Add(ScheduledAction action)
        {
            lock (actions)
            {
                if (actions.ContainsKey(action.Name)) throw new InvalidOperationException("A scheduled action named " + action.Name + " already exists.");
                action.IsScheduled = true;
                actions[action.Name] = action;
                Save();
            }
        }
        public static ScheduledAction Find(string name) { lock (actions) return actions.TryGetValue(name, out var a) ? a : null; }
        public static void Remove(string name)
        {
            lock (actions)
            {
                if (!actions.TryGetValue(name, out var a)) throw new InvalidOperationException("No scheduled action named " + name + ".");
                a.IsScheduled = false;
                actions.Remove(name);
                Save();
            }
        }
        public static void Replace(ScheduledAction action) { lock (actions) { actions[action.Name] = action; Save(); } }
        public static IEnumerable<T> GetActions<T>() where T : ScheduledAction { lock (actions) return actions.Values.OfType<T>().ToList(); }
        public static void LaunchForTest(string name, TimeSpan delay) { lock (TestLaunches) TestLaunches.Add((name, delay)); }
    }

    public abstract class BackgroundAgent
    {
        /// <summary>Set when the agent said it is done (NotifyComplete) or gave up (Abort).</summary>
        public bool IsCompleted { get; private set; }
        public bool IsAborted { get; private set; }
        protected void NotifyComplete() => IsCompleted = true;
        protected void Abort() { IsAborted = true; IsCompleted = true; }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected internal abstract void OnInvoke(ScheduledTask task);
        /// <summary>What the phone does to run the agent for a task.</summary>
        public void Invoke(ScheduledTask task) => OnInvoke(task);
    }
}

namespace Microsoft.Phone.Notification
{
    public enum ChannelErrorType { ChannelOpenFailed, PayloadFormatError, MessageBadContent, NotificationRateTooHigh, PowerLevelChanged, Unknown }
    public enum ChannelConnectionStatus { Connected, Disconnected }

    public class NotificationChannelUriEventArgs : EventArgs
    {
        public NotificationChannelUriEventArgs(Uri uri) { ChannelUri = uri; }
        public Uri ChannelUri { get; }
    }

    public class NotificationChannelErrorEventArgs : EventArgs
    {
        public NotificationChannelErrorEventArgs(ChannelErrorType type, string message) { ErrorType = type; Message = message; }
        public ChannelErrorType ErrorType { get; }
        public string Message { get; }
        public int ErrorCode { get; set; }
        public int ErrorAdditionalData { get; set; }
    }

    /// <summary>A push channel: there is no push service here, so opening it fails with an error event.</summary>
    public sealed class HttpNotificationChannel : IDisposable
    {
        static readonly Dictionary<string, HttpNotificationChannel> channels = new Dictionary<string, HttpNotificationChannel>();
        public HttpNotificationChannel(string channelName) { ChannelName = channelName; }
        public HttpNotificationChannel(string channelName, string serviceName) : this(channelName) { }
        public string ChannelName { get; }
        public Uri ChannelUri { get; private set; }
        public bool IsShellTileBound { get; private set; }
        public bool IsShellToastBound { get; private set; }
        /// <summary>Never connected: there is no push service to connect to.</summary>
        public ChannelConnectionStatus ConnectionStatus => ChannelConnectionStatus.Disconnected;
        public event EventHandler<NotificationChannelUriEventArgs> ChannelUriUpdated;
        public event EventHandler<NotificationChannelErrorEventArgs> ErrorOccurred;

        public static HttpNotificationChannel Find(string channelName) { lock (channels) return channels.TryGetValue(channelName, out var c) ? c : null; }
        public void Open()
        {
            lock (channels) channels[ChannelName] = this;
            Deployment.Current.Dispatcher.BeginInvoke(() => ErrorOccurred?.Invoke(this, new NotificationChannelErrorEventArgs(ChannelErrorType.ChannelOpenFailed, "No push notification service.")));
        }
        public void Close() { lock (channels) channels.Remove(ChannelName); }
        public void BindToShellTile() => IsShellTileBound = true;
        /// <summary>Binds to tiles whose remote images come from the given hosts.</summary>
        public void BindToShellTile(System.Collections.ObjectModel.Collection<Uri> baseUri) => IsShellTileBound = true;
        public void BindToShellToast() => IsShellToastBound = true;
        public void Dispose() => Close();
    }
}
