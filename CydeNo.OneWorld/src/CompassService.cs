/*
 * Wraps a compass source with reference-counted start and stop, derives an accuracy level and
 * calibration state from each reading's heading accuracy, and forwards readings and state changes
 * as events. Callers get a token from Start and hand it back to Stop; the source stops only when
 * the last outstanding token comes back, while Dispose stops it unconditionally. Each reading
 * flows from the source through OnCurrentValueChanged, which updates CompassAccuracy, the level
 * and the calibration before raising CurrentValueChanged. Alongside sits an abstract byte source
 * with an app-resource implementation that caches its bytes weakly. An image cache maps ids to
 * ImageVariants under a single lock and offers both async and blocking lookups by transform.
 */
using System;
using System.Windows;
using Microsoft.Devices;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;

namespace CydeNo.OneWorld
{
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// State, calibration and accuracy level each raise their change event only when the new value
    /// differs, so repeated identical readings produce no duplicate notifications.
    /// </summary>
    internal class CompassService : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Plain mutable copy of a platform CompassReading, filled by ConvertReadingToInternal, so
        /// a reading can be passed around as ICompassReading.
        /// </summary>
        internal struct CompassReadingInt : ICompassReading
        {
            public double HeadingAccuracy { get; set; }

            public double MagneticHeading { get; set; }

            public Vector3 MagnetometerReading { get; set; }

            public DateTimeOffset Timestamp { get; set; }

            public double TrueHeading { get; set; }
        }

        /// <summary>
        /// The numbers double as thresholds: High and Medium equal the upper heading-accuracy
        /// bounds in CheckAccuracyLevel, and the ordering Undefined &lt; High &lt; Medium &lt; Low
        /// is what the calibration comparison there relies on.
        /// </summary>
        internal enum CompassAccuracyLevelType
        {
            /// <summary>
            /// The compass accuracy type is not defined
            /// </summary>
            Undefined = 0,
            High = 15,
            Medium = 25,
            Low = 26,
        }

        internal enum CompassCalibrationState
        {
            Unknown = 0,
            Calibrated = 1,
            NotCalibrated = 2,
            Calibrating = 3,
            NotSupported = 4,
        }

        internal delegate void CompassCalibrationStateChangedEventHandler(object sender, CompassCalibrationStateChangedEventArgs args);

        internal class CompassCalibrationStateChangedEventArgs : EventArgs
        {
            public CompassCalibrationStateChangedEventArgs(CompassCalibrationState oldState, CompassCalibrationState newState)
            {
                OldState = oldState;
                NewState = newState;
            }

            public CompassCalibrationState OldState { get; set; }

            public CompassCalibrationState NewState { get; set; }
        }

        internal enum CompassState
        {
            Started = 0,
            Stopped = 1,
        }

        /// <summary>
        /// Starts as Stopped, which is the only state InternalStart acts on.
        /// </summary>
        private CompassState state = CompassState.Stopped;

        private const double VibrationTime = 200.0;

        private ICompassSource compassSource;
        private CompassCalibrationState calibrationState;
        private CompassAccuracyLevelType compassAccuracyLevel;
        /// <summary>
        /// Tokens handed out by Start and not yet returned to Stop; changed only through
        /// Interlocked, so concurrent callers count correctly.
        /// </summary>
        private int lockCount;
        #region Public and internal properties

        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event EventHandler<ICompassReading> CurrentValueChanged = delegate { };
        public event CompassCalibrationStateChangedEventHandler CompassCalibrationStateChanged = delegate { };
        public event EventHandler<CompassState> StateChanged = delegate { };
        public event EventHandler<CompassAccuracyLevelType> AccuracyLevelChanged = delegate { };
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// IsSupported, CurrentValue, IsDataValid and TimeBetweenUpdates all read through
        /// CompassSource, so touching any of them creates the default source if none was set.
        /// </summary>
        public bool IsSupported { get { return this.CompassSource.IsSupported; } }
        /// <summary>
        /// Worst level still treated as calibrated when a reading falls in the Medium band; left at
        /// Undefined, Medium readings count as not calibrated.
        /// </summary>
        public CompassAccuracyLevelType CalibratedAccuracyLevel { get; set; }
        public ICompassReading CurrentValue { get { return this.CompassSource.CurrentValue; } }
        public bool IsDataValid { get { return this.CompassSource.IsDataValid; } }

        public TimeSpan TimeBetweenUpdates
        {
            get { return this.CompassSource.TimeBetweenUpdates; }
            set { this.CompassSource.TimeBetweenUpdates = value; }
        }

        /// <summary>
        /// Last heading accuracy received, written by OnCurrentValueChanged.
        /// </summary>
        public double CompassAccuracy { get; set; }

        public CompassAccuracyLevelType CompassAccuracyLevel
        {
            get
            {
                return compassAccuracyLevel;
            }
            private set
            {
                if (compassAccuracyLevel == value)
                {
                    return;
                }
                compassAccuracyLevel = value;
                AccuracyLevelChanged(this, compassAccuracyLevel);
            }
        }

        public CompassState State
        {
            get
            {
                return state;
            }
            private set
            {
                if (state == value)
                {
                    return;
                }
                state = value;
                StateChanged(this, state);
            }
        }

        public CompassCalibrationState CalibrationState
        {
            get
            {
                return calibrationState;
            }
            internal set
            {
                if (calibrationState == value)
                {
                    return;
                }

                var oldState = calibrationState;
                calibrationState = value;
                // Only this event goes through the dispatcher's EnsureSync; the state and
                // accuracy-level events are invoked directly on the thread that changed the value.
                Deployment.Current.Dispatcher.EnsureSync(() => CompassCalibrationStateChanged(
                    this, new CompassCalibrationStateChangedEventArgs(oldState, calibrationState)));
            }
        }

        internal ICompassSource CompassSource
        {
            get
            {
                // Creates a default CompassSource on first use.
                return compassSource ?? (compassSource = new CompassSource());
            }
            set
            {
                // Swapping the source while running stops the old one and unhooks its handler,
                // then starts the new one, so subscribers keep receiving readings; a null value
                // falls back to a fresh default source.
                var needsStarting = State == CompassState.Started;
                InternalStop();
                compassSource = value ?? new CompassSource();

                if (needsStarting)
                {
                    InternalStart();
                }
            }
        }
        #endregion

        private class CompassToken : ICompassToken
        {
            public CompassToken()
            {
                IsValid = true;
            }

            public bool IsValid { get; set; }

            public void Dispose()
            {
            }
        }

        #region Public methods
        /// <summary>
        /// InternalStart does nothing when already started, so only the first caller really starts
        /// the source, yet every caller raises the count and gets its own token.
        /// </summary>
        public ICompassToken Start()
        {
            InternalStart();
            Interlocked.Increment(ref lockCount);
            return new CompassToken();
        }

        /// <summary>
        /// Tokens not made by Start, or already returned, are ignored, so one token cannot lower
        /// the count twice. Example: two Starts give a count of 2; the first Stop leaves 1 and
        /// returns early, the second reaches 0 and stops the source.
        /// </summary>
        public void Stop(ICompassToken compassToken)
        {
            var ct = compassToken as CompassToken;
            if (ct == null || !ct.IsValid)
            {
                return;
            }
            
            ct.IsValid = false;

            if (Interlocked.Decrement(ref lockCount) > 0)
            {
                return;
            }

            InternalStop();
        }

        /// <summary>
        /// Stops regardless of how many tokens are outstanding, and leaves the count as it is.
        /// </summary>
        public void Dispose()
        {
            InternalStop();
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Any running vibration is stopped first, so each call begins a new pulse of VibrationTime
        /// milliseconds.
        /// </summary>
        internal static void Vibrate()
        {
            try
            {
                VibrateController.Default.Stop();
                VibrateController.Default.Start(TimeSpan.FromMilliseconds(VibrationTime));
            }
            catch (Exception)
            {
                // Some devices does not have support for the vibrate function,
                // so exceptions from VibrateController are catched..
            }
        }

        /// <summary>
        /// Copies the five fields of a platform reading into the mutable internal struct.
        /// </summary>
        internal static CompassReadingInt ConvertReadingToInternal(CompassReading reading)
        {
            return new CompassReadingInt
                {
                    HeadingAccuracy = reading.HeadingAccuracy,
                    MagneticHeading = reading.MagneticHeading,
                    MagnetometerReading = reading.MagnetometerReading,
                    Timestamp = reading.Timestamp,
                    TrueHeading = reading.TrueHeading
                };
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Accuracy and calibration are updated before CurrentValueChanged fires, so subscribers
        /// already see the new CompassAccuracy, level and calibration state for this reading.
        /// </summary>
        private void OnCurrentValueChanged(object sender, ICompassReading e)
        {
            this.CompassAccuracy = e.HeadingAccuracy;
            this.CheckAccuracyLevel(this.CompassAccuracy);
            CurrentValueChanged(this, e);
        }

        private void OnPropertyChanged(string name)
        {
            Deployment.Current.Dispatcher.EnsureSync(() => PropertyChanged(this, new PropertyChangedEventArgs(name)));
        }

        /// <summary>
        /// The handler is hooked before the source starts so the first reading is not lost; State
        /// is set last, so StateChanged fires once the source is running.
        /// </summary>
        private void InternalStart()
        {
            if (State != CompassState.Stopped)
            {
                return;
            }
            this.CompassSource.CurrentValueChanged += OnCurrentValueChanged;
            this.CompassSource.Start();
            State = CompassState.Started;
        }

        /// <summary>
        /// The handler is unhooked before stopping so no late reading changes the accuracy again;
        /// calibration goes back to Unknown and the level to Undefined, so the next start reports
        /// fresh changes even when readings match the earlier ones.
        /// </summary>
        private void InternalStop()
        {
            if (State != CompassState.Started)
            {
                return;
            }
            this.CompassSource.CurrentValueChanged -= OnCurrentValueChanged;
            this.CompassSource.Stop();
            CalibrationState = CompassCalibrationState.Unknown;
            State = CompassState.Stopped;
            this.CompassAccuracyLevel = CompassAccuracyLevelType.Undefined;
        }


        /// <summary>
        /// Smaller accuracy values mean better headings. Accuracy 10 gives High and Calibrated.
        /// Accuracy 20 gives Medium and counts as Calibrated only if CalibratedAccuracyLevel is
        /// Medium or Low; with the default Undefined, 0 &lt; 25 gives NotCalibrated. Accuracy 30
        /// gives Low and NotCalibrated.
        /// </summary>
        private void CheckAccuracyLevel(double accuracy)
        {
            if (accuracy <= 15)
            {
                CompassAccuracyLevel = CompassAccuracyLevelType.High;
                CalibrationState = CompassCalibrationState.Calibrated;
            }
            else if (accuracy <= 25)
            {
                CompassAccuracyLevel = CompassAccuracyLevelType.Medium;
                CalibrationState = (CalibratedAccuracyLevel < CompassAccuracyLevelType.Medium) ? 
                    CompassCalibrationState.NotCalibrated : 
                    CompassCalibrationState.Calibrated;
            }
            else
            {
                CompassAccuracyLevel = CompassAccuracyLevelType.Low;
                CalibrationState = CompassCalibrationState.NotCalibrated;
            }
        }
        #endregion
    }
}

namespace CydeNo.OneWorld.ImageService
{
    /// <summary>
    /// Base for byte sources: derived classes expose their current bytes through Data and call
    /// RaiseDataChanged from RequestData to push new bytes to subscribers.
    /// </summary>
    public abstract class FileSource
    {
        public abstract byte[] Data { get; }

        public abstract void RequestData();

        public event EventHandler<byte[]> DataChanged;

        protected void RaiseDataChanged(byte[] buffer)
        {
            // The event is copied to a local before the null check, since DataChanged has no
            // default handler and may have no subscribers.
            var handler = this.DataChanged;
            if (handler != null)
            {
                handler(this, buffer);
            }
        }
    }
}

namespace CydeNo.OneWorld.ImageService
{
    using System;

    public class AppResourceFile : FileSource
    {
        /// <summary>
        /// Held weakly so the loaded bytes can be collected under memory pressure; Data reloads
        /// them on demand.
        /// </summary>
        private WeakReference<byte[]> content;

        public AppResourceFile(Uri appUri)
        {
            this.Uri = appUri;
        }

        public Uri Uri { get; private set; }

        public override byte[] Data
        {
            get
            {
                byte[] internalContent;
                // Reloads when nothing was loaded yet or the bytes were collected; an existing
                // WeakReference is retargeted rather than replaced.
                if (this.content == null || !this.content.TryGetTarget(out internalContent))
                {
                    internalContent = GetResourceData(this.Uri);

                    if (this.content == null)
                    {
                        this.content = new WeakReference<byte[]>(internalContent);
                    }
                    else
                    {
                        this.content.SetTarget(internalContent);
                    }
                }

                return internalContent;
            }
        }

        /// <summary>
        /// Accepts only relative URIs: null throws ArgumentNullException and an absolute URI throws
        /// ArgumentException, both before any load is attempted.
        /// </summary>
        public static byte[] GetResourceData(Uri appResourceUri)
        {
            if (appResourceUri == null)
            {
                throw new ArgumentNullException("appResourceUri");
            }

            if (appResourceUri.IsAbsoluteUri)
            {
                throw new ArgumentException("The appResourceUri has to be relative", "appResourceUri");
            }
            return MediaManipulationHelper.GetResourceBytes(appResourceUri);
        }

        /// <summary>
        /// Always reloads, even when cached bytes are still alive, replaces the weak cache and
        /// hands the new buffer to DataChanged subscribers.
        /// </summary>
        public override void RequestData()
        {
            var dataBuffer = GetResourceData(this.Uri);

            this.content = new WeakReference<byte[]>(dataBuffer);

            this.RaiseDataChanged(dataBuffer);
        }

        #region Object Overrides

        public override string ToString()
        {
            // Uses the URI's original text as the cache identifier.
            return string.Format("AppResourceFile: cacheID {0}", this.Uri.OriginalString);
        }
        #endregion
    }
}

namespace CydeNo.OneWorld.ImageService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using CydeNo.OneWorld.ImageService.Transforms;

    /// <summary>
    /// Every member takes syncRoot; the Monitor lock is re-entrant, so GetImageAsync and Add can
    /// call HasImage or the other Add overload while already holding it.
    /// </summary>
    internal class ImageCache
    {
        private readonly object syncRoot = new Object();
        private readonly Dictionary<string, ImageVariants> cachedObjects = new Dictionary<string, ImageVariants>();

        public bool HasImage(string cacheId)
        {
            var result = false;
            lock (this.syncRoot)
            {
                if (this.cachedObjects.ContainsKey(cacheId))
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Linear search that returns the first id whose variants contain the given image data, or
        /// null when none does.
        /// </summary>
        public string FindCacheId(ImageData imageData)
        {
            lock (this.syncRoot)
            {
                foreach(var cacheRow in cachedObjects)
                {
                    var image2 = cacheRow.Value;
                    if( image2.ContainsImagData(imageData) )
                    {
                        return cacheRow.Key;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Blocking wrapper that runs GetImageAsync on a thread-pool task and waits for the event;
        /// the finally block signals even on failure, and a caught exception is rethrown with its
        /// original stack trace. An unknown id returns null.
        /// </summary>
        public ImageData GetImage(string cacheId, ImageTransform transform)
        {
            var ready = new System.Threading.ManualResetEvent(false);
            ImageData data = null;
            Exception error = null;
            System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        data = await GetImageAsync(cacheId, transform);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    finally
                    {
                        ready.Set();
                    }
                });
            
            ready.WaitOne();
            if (error != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
            return data;
        }

        public async Task<ImageData> GetImageAsync(string cacheId, ImageTransform transform)
        {
            ImageData imageData = null;
            Task<ImageData> getTask;

            // Only the lookup and the call to GetImageData happen under the lock; the await
            // happens outside it, so the lock stays free while the variant is produced.
            lock (this.syncRoot)
            {
                if (!HasImage(cacheId))
                {
                    return null;
                }

                var image = this.cachedObjects[cacheId];

                getTask = image.GetImageData(transform);
            }

            imageData = await getTask;

            return imageData;
        }

        /// <summary>
        /// Clear all cached image variants
        /// </summary>
        public void Clear()
        {
            // Clears the variants inside each entry but keeps the ids in the map, so HasImage
            // still reports them afterwards.
            lock (this.syncRoot)
            {
                foreach (var cache in this.cachedObjects)
                {
                    cache.Value.Clear();
                }
            }
        }

        /// <summary>
        /// Wraps the raw bytes in a memory provider and defers to the ImageVariants overload, so a
        /// duplicate id is ignored and the first entry kept.
        /// </summary>
        public void Add(string cacheId, byte[] imageData)
        {
            lock (this.syncRoot)
            {
                var provider = new MemoryImageDataProvider(imageData);
                this.Add(cacheId, new ImageVariants(provider));
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the id is unknown.
        /// </summary>
        internal ImageVariants FindImageVariants(string cacheId)
        {
            lock (this.syncRoot)
            {
                if (this.cachedObjects.ContainsKey(cacheId))
                {
                    return this.cachedObjects[cacheId];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// First add wins: an existing id is left untouched and no error is raised.
        /// </summary>
        internal void Add(string cacheId, ImageVariants image)
        {
            lock (this.syncRoot)
            {
                if (!this.cachedObjects.ContainsKey(cacheId))
                {
                    this.cachedObjects.Add(cacheId, image);
                }
            }
        }
    }
}
