// Stand-in for the phone platform: the WinRT types the program calls (Windows.Foundation async operations and geometry, Windows.UI, Windows.System, Windows.Storage, Windows.ApplicationModel.Store).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace Windows.Foundation
{
    public enum AsyncStatus { Started = 0, Completed = 1, Canceled = 2, Error = 3 }

    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
    public delegate void AsyncActionCompletedHandler(IAsyncAction asyncInfo, AsyncStatus asyncStatus);
    public delegate void AsyncOperationCompletedHandler<TResult>(IAsyncOperation<TResult> asyncInfo, AsyncStatus asyncStatus);

    public interface IAsyncInfo
    {
        uint Id { get; }
        AsyncStatus Status { get; }
        Exception ErrorCode { get; }
        void Cancel();
        void Close();
    }

    public interface IAsyncAction : IAsyncInfo
    {
        AsyncActionCompletedHandler Completed { get; set; }
        void GetResults();
    }

    public interface IAsyncOperation<TResult> : IAsyncInfo
    {
        AsyncOperationCompletedHandler<TResult> Completed { get; set; }
        TResult GetResults();
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty => new Size(double.NegativeInfinity, double.NegativeInfinity);
        public bool IsEmpty => Width < 0;
        public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Size a, Size b) => !(a == b);
        public override bool Equals(object o) => o is Size s && s == this;
        public override int GetHashCode() => Width.GetHashCode() ^ Height.GetHashCode();
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
    }

    /// <summary>A WinRT async operation carried by a task.</summary>
    internal sealed class TaskAsyncInfo<T> : IAsyncOperation<T>, IAsyncAction
    {
        static int ids;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        AsyncOperationCompletedHandler<T> completed;
        AsyncActionCompletedHandler actionCompleted;

        internal TaskAsyncInfo(Func<CancellationToken, Task<T>> start)
        {
            Task = start(cancel.Token);
            Task.ContinueWith(_ => { completed?.Invoke(this, Status); actionCompleted?.Invoke(this, Status); }, TaskScheduler.Default);
        }

        internal Task<T> Task { get; }
        public uint Id { get; } = (uint)Interlocked.Increment(ref ids);
        public AsyncStatus Status => !Task.IsCompleted ? AsyncStatus.Started : Task.IsCanceled ? AsyncStatus.Canceled : Task.IsFaulted ? AsyncStatus.Error : AsyncStatus.Completed;
        public Exception ErrorCode => Task.Exception?.InnerException;
        public void Cancel() => cancel.Cancel();
        public void Close() { }
        public T GetResults() => Task.GetAwaiter().GetResult();
        void IAsyncAction.GetResults() => Task.GetAwaiter().GetResult();

        public AsyncOperationCompletedHandler<T> Completed
        {
            get => completed;
            set { completed = value; if (Task.IsCompleted) value?.Invoke(this, Status); }
        }
        AsyncActionCompletedHandler IAsyncAction.Completed
        {
            get => actionCompleted;
            set { actionCompleted = value; if (Task.IsCompleted) value?.Invoke(this, Status); }
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    /// <summary>Makes WinRT async operations from tasks.</summary>
    public static class AsyncInfo
    {
        public static IAsyncOperation<T> Run<T>(Func<CancellationToken, Task<T>> taskProvider) => new TaskAsyncInfo<T>(taskProvider);
        public static IAsyncAction Run(Func<CancellationToken, Task> taskProvider) => new TaskAsyncInfo<bool>(async c => { await taskProvider(c); return true; });
    }
}

namespace System
{
    /// <summary>Awaiting and converting WinRT async operations.</summary>
    public static class WindowsRuntimeSystemExtensions
    {
        public static Task<T> AsTask<T>(this IAsyncOperation<T> source) => AsTask(source, CancellationToken.None);
        public static Task<T> AsTask<T>(this IAsyncOperation<T> source, CancellationToken cancellationToken)
        {
            if (source is TaskAsyncInfo<T> t) { cancellationToken.Register(t.Cancel); return t.Task; }
            var done = new TaskCompletionSource<T>();
            cancellationToken.Register(() => { source.Cancel(); done.TrySetCanceled(); });
            source.Completed = (op, status) =>
            {
                if (status == AsyncStatus.Completed) done.TrySetResult(op.GetResults());
                else if (status == AsyncStatus.Error) done.TrySetException(op.ErrorCode);
                else done.TrySetCanceled();
            };
            return done.Task;
        }
        public static Task AsTask(this IAsyncAction source) => AsTask(source, CancellationToken.None);
        public static Task AsTask(this IAsyncAction source, CancellationToken cancellationToken)
        {
            if (source is TaskAsyncInfo<bool> t) { cancellationToken.Register(t.Cancel); return t.Task; }
            var done = new TaskCompletionSource<bool>();
            cancellationToken.Register(() => { source.Cancel(); done.TrySetCanceled(); });
            source.Completed = (op, status) =>
            {
                if (status == AsyncStatus.Completed) done.TrySetResult(true);
                else if (status == AsyncStatus.Error) done.TrySetException(op.ErrorCode);
                else done.TrySetCanceled();
            };
            return done.Task;
        }
        public static System.Runtime.CompilerServices.TaskAwaiter<T> GetAwaiter<T>(this IAsyncOperation<T> source) => source.AsTask().GetAwaiter();
        public static System.Runtime.CompilerServices.TaskAwaiter GetAwaiter(this IAsyncAction source) => source.AsTask().GetAwaiter();
        public static IAsyncOperation<T> AsAsyncOperation<T>(this Task<T> source) => new TaskAsyncInfo<T>(_ => source);
    }
}

namespace Windows.UI
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }
}

namespace Windows.System
{
    /// <summary>Opening URIs in other programs: the host sees what was opened.</summary>
    public static class Launcher
    {
        /// <summary>URIs the program asked to open, in order.</summary>
        public static List<Uri> Launched { get; } = new List<Uri>();
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            lock (Launched) Launched.Add(uri);
            return Task.FromResult(true).AsAsyncOperation();
        }
    }
}

namespace Windows.System.Threading
{
    public delegate void WorkItemHandler(IAsyncAction operation);

    public static class ThreadPool
    {
        public static IAsyncAction RunAsync(WorkItemHandler handler)
        {
            IAsyncAction action = null;
            var started = new TaskCompletionSource<IAsyncAction>();
            action = AsyncInfo.Run(async c => { handler(await started.Task); });
            started.SetResult(action);
            return action;
        }
    }
}

namespace Windows.Storage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }
    public enum FileAccessMode { Read, ReadWrite }

    /// <summary>A folder of the file system.</summary>
    public sealed class StorageFolder
    {
        StorageFolder(string path) { Path = path; }
        public string Path { get; }
        public string Name => global::System.IO.Path.GetFileName(Path);
        public static IAsyncOperation<StorageFolder> GetFolderFromPathAsync(string path)
        {
            path = PhonePath(path);
            return AsyncInfo.Run(c => Directory.Exists(path) ? Task.FromResult(new StorageFolder(path)) : Task.FromException<StorageFolder>(new FileNotFoundException("No folder " + path)));
        }

        /// <summary>
        /// A phone path (c:\data\...) as a folder under the isolated storage folder (c\data\...); the phone's shared data
        /// folder (c:\data\shareddata, e.g. its OEM public folder) is there on every phone.
        /// </summary>
        internal static string PhonePath(string path)
        {
            if (path == null || path.Length < 3 || path[1] != ':' || path[2] != '\\') return path;
            var phone = path.ToLowerInvariant();
            var mapped = global::System.IO.Path.Combine(global::System.IO.IsolatedStorage.IsolatedStorageFile.RootPath, phone.Substring(0, 1), phone.Substring(3).Replace('\\', '/'));
            if (phone.StartsWith(@"c:\data\shareddata\", StringComparison.Ordinal)) Directory.CreateDirectory(mapped);
            return mapped;
        }

        /// <summary>The file of that name in this folder; fails when there is none.</summary>
        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            string file = global::System.IO.Path.Combine(Path, name);
            return AsyncInfo.Run(c => File.Exists(file) ? Task.FromResult(new StorageFile(file)) : Task.FromException<StorageFile>(new FileNotFoundException("No file " + file)));
        }

        /// <summary>Creates the file in this folder, or what the option says when it is there already.</summary>
        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            string file = global::System.IO.Path.Combine(Path, desiredName);
            return AsyncInfo.Run(c =>
            {
                if (File.Exists(file))
                {
                    if (options == CreationCollisionOption.FailIfExists) return Task.FromException<StorageFile>(new IOException("File exists: " + file));
                    if (options == CreationCollisionOption.GenerateUniqueName)
                    {
                        string stem = global::System.IO.Path.GetFileNameWithoutExtension(desiredName), ext = global::System.IO.Path.GetExtension(desiredName);
                        for (int i = 2; File.Exists(file); i++) file = global::System.IO.Path.Combine(Path, stem + " (" + i + ")" + ext);
                    }
                    else if (options == CreationCollisionOption.OpenIfExists) return Task.FromResult(new StorageFile(file));
                }
                File.WriteAllBytes(file, new byte[0]);
                return Task.FromResult(new StorageFile(file));
            });
        }
    }

    /// <summary>A file of the file system.</summary>
    public sealed class StorageFile
    {
        internal StorageFile(string path) { Path = path; }
        public string Path { get; }
        public string Name => global::System.IO.Path.GetFileName(Path);
        public IAsyncAction DeleteAsync() => AsyncInfo.Run(c => { File.Delete(Path); return Task.CompletedTask; });
        public IAsyncOperation<Windows.Storage.Streams.IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
            => AsyncInfo.Run(c => Task.FromResult<Windows.Storage.Streams.IRandomAccessStream>(new Windows.Storage.Streams.FileRandomAccessStream(
                new FileStream(Path, FileMode.Open, accessMode == FileAccessMode.ReadWrite ? FileAccess.ReadWrite : FileAccess.Read))));
    }
}

namespace Windows.Storage.Streams
{
    /// <summary>A stream of a file opened through the WinRT storage classes.</summary>
    public interface IRandomAccessStream : IDisposable { }

    internal sealed class FileRandomAccessStream : IRandomAccessStream
    {
        internal FileRandomAccessStream(Stream stream) { Stream = stream; }
        internal Stream Stream { get; }
        public void Dispose() => Stream.Dispose();
    }
}

namespace System.IO
{
    /// <summary>WinRT streams as .NET streams.</summary>
    public static class WindowsRuntimeStreamExtensions
    {
        public static Stream AsStream(this global::Windows.Storage.Streams.IRandomAccessStream windowsRuntimeStream) => ((global::Windows.Storage.Streams.FileRandomAccessStream)windowsRuntimeStream).Stream;
    }
}

namespace Windows.ApplicationModel.Store
{
    public sealed class ProductLicense
    {
        internal ProductLicense(string id) { ProductId = id; }
        public string ProductId { get; }
        /// <summary>Nothing was bought: no product licence is active.</summary>
        public bool IsActive => false;
        public DateTimeOffset ExpirationDate => DateTimeOffset.MinValue;
    }

    public sealed class LicenseInformation
    {
        public bool IsActive => false;
        public DateTimeOffset ExpirationDate => DateTimeOffset.MinValue;
        /// <summary>Licences of the products asked about; none is active.</summary>
        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses => new LicenseTable();
    }

    sealed class LicenseTable : IReadOnlyDictionary<string, ProductLicense>
    {
        public ProductLicense this[string key] => new ProductLicense(key);
        public IEnumerable<string> Keys => Enumerable.Empty<string>();
        public IEnumerable<ProductLicense> Values => Enumerable.Empty<ProductLicense>();
        public int Count => 0;
        public bool ContainsKey(string key) => true;
        public bool TryGetValue(string key, out ProductLicense value) { value = new ProductLicense(key); return true; }
        public IEnumerator<KeyValuePair<string, ProductLicense>> GetEnumerator() => Enumerable.Empty<KeyValuePair<string, ProductLicense>>().GetEnumerator();
        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class ProductListing
    {
        public string ProductId { get; internal set; }
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public string FormattedPrice { get; internal set; }
        public Uri ImageUri { get; internal set; }
        public string Tag { get; internal set; }
    }

    public sealed class ListingInformation
    {
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public string FormattedPrice { get; internal set; }
        public IReadOnlyDictionary<string, ProductListing> ProductListings { get; internal set; } = new Dictionary<string, ProductListing>();
    }

    /// <summary>The store: no purchase and no listing can be had here (the store is out of reach); every licence is inactive.</summary>
    public static class CurrentApp
    {
        public static Guid AppId { get; } = Guid.Empty;
        public static LicenseInformation LicenseInformation { get; } = new LicenseInformation();
        public static IAsyncOperation<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
            => AsyncInfo.Run<string>(c => Task.FromException<string>(new InvalidOperationException("The store cannot be reached.")));
        public static IAsyncOperation<ListingInformation> LoadListingInformationAsync()
            => AsyncInfo.Run<ListingInformation>(c => Task.FromException<ListingInformation>(new InvalidOperationException("The store cannot be reached.")));
        public static IAsyncOperation<ListingInformation> LoadListingInformationByProductIdsAsync(IEnumerable<string> productIds)
            => LoadListingInformationAsync();
    }
}
