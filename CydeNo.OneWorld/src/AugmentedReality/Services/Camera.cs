/*
 * Wraps the back camera so subscribers get 640x480 YCbCr preview frames on a background worker
 * thread. It keeps two state machines: running (Stopped, Starting, Ready) and capturing
 * (Suspended, Capturing). StartAsync opens the device through InitAsync, which enters Starting
 * (allocating a pinned buffer and a CameraFrame) and then Ready, which starts the consumer and,
 * while capturing, subscribes to preview frames and starts a watchdog timer. The preview handler
 * and the consumer pass the single shared buffer back and forth with two auto-reset events. The
 * watchdog suspends and restarts the camera when frames stop arriving, and Stop cancels pending
 * work and releases the device and buffer.
 */
using Microsoft.Devices;
using Nokia.CALTATO;
using System;
using System.Linq;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Windows.Foundation;
using Windows.Phone.Media.Capture;

namespace CydeNo.OneWorld.AugmentedReality.Services
{
    /// <summary>
    /// Owns the capture device, the pinned frame buffer and the consumer thread. Dispose only stops
    /// it, so an instance can be started again afterwards.
    /// </summary>
    class Camera : IDisposable
    {
        /// <summary>
        /// YCbCr 4:2:0 semi-planar needs 1.5 bytes per pixel, which sets the buffer size allocated
        /// when entering Starting.
        /// </summary>
        public const PixelFormat CameraPixelFormat = PixelFormat.YCbCr_420SP;

        /// <summary>
        /// Handlers get the shared CameraFrame, which the next preview copy overwrites. They run on
        /// the consumer thread while lockerObject is held.
        /// </summary>
        public delegate void CameraFrameHandler(CameraFrame cameraFrame, DeviceOrientation frameOrientation);

        /// <summary>
        /// Reported through CameraStatusChanged: Opened on entering Ready, Closed on entering
        /// Stopped.
        /// </summary>
        public enum Status
        {
            Closed,
            Opened
        }
        public delegate void CameraStatusHandler(Status status);

        /// <summary>
        /// Used for opening the device, for the preview resolution, for the buffer size and for the
        /// dimensions passed to SetData.
        /// </summary>
        public static readonly Windows.Foundation.Size CameraFrameSize = new Windows.Foundation.Size(640, 480);

        /// <summary>
        /// Diagonal of the frame size: sqrt(640*640 + 480*480) = sqrt(640000) = 800.
        /// </summary>
        public const uint CameraFrameDiagonal = 800;

        /// <summary>
        /// Raised on the background worker thread, not the UI thread, and inside lockerObject.
        /// </summary>
        public event CameraFrameHandler CameraFrameChanged;

        /// <summary>
        /// Raised synchronously on whichever thread performs the running-state change.
        /// </summary>
        public event CameraStatusHandler CameraStatusChanged;

        /// <summary>
        /// Guards cameraFrame, cameraFrameBuffer, lastCallbackTimestamp and disposal of the device,
        /// which the preview callback thread and the UI thread both touch.
        /// </summary>
        private readonly object lockerObject = new object();

        /// <summary>
        /// Set by the preview handler after a frame is copied, or by CancelFrameConsumer to wake
        /// the worker so it can exit.
        /// </summary>
        private readonly AutoResetEvent frameReadyEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set by the consumer once handlers are done with the buffer, and once on entering
        /// Starting so the first preview frame may be copied.
        /// </summary>
        private readonly AutoResetEvent bufferReadyEvent = new AutoResetEvent(false);

        /// <summary>
        /// Compared against the gap between Utils.ToArTimestamp values in the watchdog tick. With a
        /// debugger attached the limit is 120 seconds, so pausing at a breakpoint does not trip a
        /// restart.
        /// </summary>
        private readonly ulong cameraFrameTimeout =
            (ulong)(Debugger.IsAttached ? TimeSpan.FromSeconds(120f).TotalMilliseconds : 5000d);


        private PhotoCaptureDevice camera;

        private CameraFrame cameraFrame;

        private DeviceOrientation cameraFrameOrientation;

        private byte[] cameraFrameBuffer;

        /// <summary>
        /// Pins cameraFrameBuffer from allocation in Starting until DisposeCameraAndFrameBuffer
        /// frees it.
        /// </summary>
        private GCHandle cameraFrameBufferHandle;

        private BackgroundWorker cameraFrameConsumer;

        /// <summary>
        /// Volatile because the preview callback thread reads it while the UI side sets it.
        /// </summary>
        private volatile DeviceOrientation deviceOrientation;

        private volatile bool lockedAutoFocusParams;

        /// <summary>
        /// Updated under lockerObject for each copied frame and when monitoring starts. The
        /// watchdog reads it to detect stalls.
        /// </summary>
        private ulong lastCallbackTimestamp;

        /// <summary>
        /// The three pending operations are stored so that Stop, or CancelCameraOpenAsync, can
        /// cancel them while the camera is Starting.
        /// </summary>
        private IAsyncOperation<PhotoCaptureDevice> openCameraOperation;

        private IAsyncAction setCameraPreviewResolutionAction;

        private IAsyncOperation<CameraFocusStatus> resetCameraFocusOperation;

        private DispatcherTimer cameraMonitoringTimer;

        private RunningState runningState;

        /// <summary>
        /// Incremented by every InitAsync call. An older call whose open completes after a newer
        /// start sees a mismatch and discards its device.
        /// </summary>
        private int startGeneration;

        /// <summary>
        /// Defaults to Suspended, so a freshly started camera delivers no frames until Resume is
        /// called.
        /// </summary>
        private CapturingState capturingState;

        private LiveSightSettings settings;

        const int CameraTimerTickPeriod = 1000;

        const int CameraCancelTimeout = 2000;
        
        /// <summary>
        /// Set once by the static constructor. It stays false if the capability check throws
        /// UnauthorizedAccessException.
        /// </summary>
        public static bool IsSupported { get; private set; }

        public Camera(LiveSightSettings arSettings)
        {
            settings = arSettings;
        }

        ~Camera()
        {
        }

        static Camera()
        {
            try
            {
                IsSupported = Microsoft.Devices.Camera.IsCameraTypeSupported(Microsoft.Devices.CameraType.Primary);
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Get camera current status - opened or closed.
        /// </summary>
        public Status CurrentStatus
        {
            get;
            private set;
        }

        /// <summary>
        /// True only in Ready with a device whose CaptureResolution is non-empty. Reading that
        /// property on a disposed device throws, which stops the camera, so this getter can change
        /// state.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                try
                {
                    if (runningState == RunningState.Ready && camera != null && !camera.CaptureResolution.IsEmpty)
                    {
                        return true;
                    }
                }
                catch (ObjectDisposedException)
                {
                    Stop();
                }
                return false;
            }
        }

        /// <summary>
        /// Same check as IsAlive plus the capturing state, with the same Stop-on-disposed side
        /// effect.
        /// </summary>
        public bool IsCapturing
        {
            get
            {
                try
                {
                    if (runningState == RunningState.Ready && capturingState == CapturingState.Capturing
                        && camera != null && !camera.CaptureResolution.IsEmpty)
                    {
                        return true;
                    }
                }
                catch (ObjectDisposedException)
                {
                    Stop();
                }
                return false;
            }
        }

        public bool IsStarting
        {
            get
            {
                return runningState == RunningState.Starting;
            }
        }

        public bool HaveLockedAutoFocusParams
        {
            get
            {
                return lockedAutoFocusParams;
            }
        }

        public DeviceOrientation Orientation
        {
            get
            {
                return deviceOrientation;
            }
            set
            {
                deviceOrientation = value;
            }
        }

        /// <summary>
        /// Horizontal field of view in degrees. In portrait the sensor's axes are swapped, so the
        /// two values trade places with FovY.
        /// </summary>
        public static float FovX(bool isPortrait)
        {
            return isPortrait ? 48 : 62;
        }

        public static float FovY(bool isPortrait)
        {
            return isPortrait ? 62 : 48;
        }

        /// <summary>
        /// Divides the horizontal field of view by the matching frame edge. Landscape: 62° / 640 =
        /// 0.096875° per pixel, about 0.00169 rad. Portrait: 48° / 480 = 0.1° per pixel.
        /// </summary>
        public static float RadiansPerPixel(Utils.Orientation orientation)
        {
            bool isPortrait = Utils.IsPortraitOrientation(orientation);
            return Utils.ToRadians(FovX(isPortrait)) / (isPortrait ? (float)CameraFrameSize.Height : (float)CameraFrameSize.Width);
        }

        public static float DegreesPerPixel(Utils.Orientation orientation)
        {
            bool isPortrait = Utils.IsPortraitOrientation(orientation);
            return FovX(isPortrait) / (isPortrait ? (float)CameraFrameSize.Height : (float)CameraFrameSize.Width);
        }

        /// <summary>
        /// Has three paths: an alive camera only updates the orientation, a start already in
        /// progress is joined, and otherwise a fresh InitAsync runs. Any exception yields false.
        /// </summary>
        public async Task<bool> StartAsync(DeviceOrientation orientation)
        {
            try
            {
                if (IsAlive)
                {
                    Orientation = orientation;
                    return true;
                }

                if (IsStarting)
                {
                    // Joins the pending start by waiting for the next status change: Opened yields
                    // true, Closed yields false. The handler removes itself, so it completes the
                    // task only once.
                    var completionSource = new TaskCompletionSource<bool>();
                    CameraStatusHandler statusChangedHandler = null;
                    statusChangedHandler = (status) =>
                    {
                        CameraStatusChanged -= statusChangedHandler;
                        completionSource.SetResult(status == Status.Opened);
                    };
                    CameraStatusChanged += statusChangedHandler;
                    return await completionSource.Task;
                }

                // Forces the Stopped state that InitAsync requires before it proceeds.
                Stop();
                Orientation = orientation;
                return await InitAsync();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Start Camera Capture. Async function.
        /// </summary>
        /// <returns>True if camera was opened, false otherwise.</returns>
        async Task<bool> InitAsync()
        {
            // Captured before any await, so later checks can tell whether a newer start has
            // superseded this one.
            var generation = ++startGeneration;
            try
            {
                if (runningState != RunningState.Stopped)
                {
                    return false;
                }

                // Only the back sensor is used. A missing or null location list returns false
                // without changing state.
                var availableCameraSensorLocations = PhotoCaptureDevice.AvailableSensorLocations;
                if (availableCameraSensorLocations == null ||
                    availableCameraSensorLocations.All(l => l != CameraSensorLocation.Back))
                {
                    return false;
                }

                // Entering Starting allocates the pinned buffer and the frame object before the
                // device exists.
                ChangeRunningToState(RunningState.Starting);

                var openOperation = PhotoCaptureDevice.OpenAsync(CameraSensorLocation.Back, CameraFrameSize);
                openCameraOperation = openOperation;
                var cameraInstance = await openOperation;
                // Clears the stored operation only if it is still this one, since cancellation may
                // already have cleared or replaced it.
                if (openCameraOperation == openOperation)
                {
                    openCameraOperation = null;
                }

                // A Stop, or a newer start, during the await means this device is unwanted, so it
                // is disposed here rather than leaked.
                if (runningState != RunningState.Starting || generation != startGeneration)
                {
                    cameraInstance.Dispose();
                    return false;
                }

                this.camera = cameraInstance;

                // Any other mounting throws, and the catch turns that into Stop and false.
                if (camera.SensorRotationInDegrees != 90)
                {
                    throw new Exception("Camera sensor orientation must be 90 degrees!");
                }

                setCameraPreviewResolutionAction = camera.SetPreviewResolutionAsync(CameraFrameSize);
                await setCameraPreviewResolutionAction;
                setCameraPreviewResolutionAction = null;

                // Repeated after each await because Stop may run on another path while this method
                // is suspended.
                if (runningState != RunningState.Starting)
                {
                    return false;
                }

                if (PhotoCaptureDevice.IsFocusSupported(CameraSensorLocation.Back))
                {
                    resetCameraFocusOperation = camera.ResetFocusAsync();
                    await resetCameraFocusOperation;
                    resetCameraFocusOperation = null;
                }

                if (runningState != RunningState.Starting)
                {
                    return false;
                }

                // Ready starts the consumer, subscribes to frames if capturing, and raises Opened.
                ChangeRunningToState(RunningState.Ready);
                return true;
            }
            catch (Exception)
            {
                // Only the latest attempt stops the camera, so a failing outdated attempt cannot
                // tear down a newer start.
                if (generation == startGeneration)
                {
                    Stop();
                }
                return false;
            }
        }

        /// <summary>
        /// Cancel start camera and switch it to required state according current crapturing state.
        /// </summary>
        async void CancelCameraOpenAsync()
        {
            // Waits up to CameraCancelTimeout for the pending open and cancels it only if it is
            // still running then. Because this is async void, all exceptions from the await are
            // swallowed here.
            var operationToCancel = openCameraOperation;
            if (operationToCancel == null)
            {
                return;
            }
            var cancelTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(CameraCancelTimeout) };
            cancelTimer.Tick += (sender, args) =>
            {
                cancelTimer.SafeStop();
                operationToCancel.Cancel();
            };

            try
            {
                cancelTimer.SafeStart();
                await operationToCancel;
            }
            catch (Exception)
            {
            }
            finally
            {
                cancelTimer.SafeStop();
                if (openCameraOperation == operationToCancel)
                {
                    openCameraOperation = null;
                }
            }
        }

        /// <summary>
        /// Hard restart camera
        /// </summary>
        async void Restart()
        {
            // Runs as async void. Resume afterwards sets Capturing, which subscribes to frames
            // once the camera is Ready.
            Stop();
            await StartAsync(deviceOrientation);
            Resume();
        }

        /// <summary>
        /// Stop camera capture. Camera can be started again using Start method.
        /// </summary>
        public void Stop()
        {
            ChangeRunningToState(RunningState.Stopped);
        }

        /// <summary>
        /// Suspend capturing. Camera remains frozen until resumed or stopped.
        /// </summary>
        public void Suspend()
        {
            ChangeCapturingToState(CapturingState.Suspended);
        }

        /// <summary>
        /// Resume capturing if camera was frozen.
        /// </summary>
        public void Resume()
        {
            ChangeCapturingToState(CapturingState.Capturing);
        }

        /// <summary>
        /// Only stops the camera. The finalizer does no work, so the device is released only
        /// through Stop.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Does nothing unless alive. The flag is set even when SetProperty throws.
        /// </summary>
        public void LockAutoFocusParams()
        {
            if (IsAlive)
            {
                try
                {
                    camera.SetProperty(KnownCameraPhotoProperties.LockedAutoFocusParameters, AutoFocusParameters.Exposure | AutoFocusParameters.WhiteBalance);
                }
                catch (Exception)
                {
                }
                lockedAutoFocusParams = true;
            }
        }

        public void UnlockAutoFocusParams()
        {
            if (IsAlive)
            {
                try
                {
                    camera.SetProperty(KnownCameraPhotoProperties.LockedAutoFocusParameters, 0);
                }
                catch (Exception)
                {
                }
                lockedAutoFocusParams = false;
            }
        }

        /// <summary>
        /// Free the resources related to camera.
        /// </summary>
        void DisposeCameraAndFrameBuffer()
        {
            // Unsubscribes and clears the field before Dispose, so no callback sees a
            // half-disposed device. Callers hold lockerObject.
            if (camera != null)
            {
                var cameraToDispose = camera;
                camera.PreviewFrameAvailable -= OnCameraPreviewFrameAvailable;
                camera = null;
                cameraToDispose.Dispose();
            }
            cameraFrame = null;
            cameraFrameBuffer = null;
            if (cameraFrameBufferHandle.IsAllocated)
            {
                cameraFrameBufferHandle.Free();
            }
        }

        /// <summary>
        /// Start frame consumer thread. It invokes CameraFrameChanged event when new frame is available.
        /// </summary>
        void SetupFrameConsumer()
        {
            // Loop: wait for a frame, call handlers under the lock, then hand the buffer back.
            cameraFrameConsumer = new BackgroundWorker { WorkerSupportsCancellation = true };
            cameraFrameConsumer.DoWork += delegate(object sender, DoWorkEventArgs args)
            {
                var worker = sender as BackgroundWorker;
                if (worker == null)
                {
                    return;
                }
                while (!worker.CancellationPending)
                {
                    // Waits indefinitely. Only a new frame or CancelFrameConsumer wakes it.
                    frameReadyEvent.WaitOne();
                    if (worker.CancellationPending)
                    {
                        args.Cancel = true;
                        break;
                    }
                    CameraFrameHandler frameChangedHandler;

                    // Holding the lock keeps the preview handler from overwriting the buffer while
                    // handlers read it. A slow handler therefore causes later preview frames to be
                    // dropped.
                    lock (lockerObject)
                    {
                        frameChangedHandler = CameraFrameChanged;
                        if (frameChangedHandler != null && cameraFrame != null)
                        {
                            frameChangedHandler(cameraFrame, cameraFrameOrientation);
                        }
                    }
                    // Set even when there is no handler or frame, so copying can continue.
                    bufferReadyEvent.Set();
                }
            };
            cameraFrameConsumer.RunWorkerAsync();
        }

        void CancelFrameConsumer()
        {
            if (cameraFrameConsumer != null)
            {
                // CancelAsync alone would leave the worker blocked in WaitOne. Setting
                // frameReadyEvent wakes it to see CancellationPending.
                cameraFrameConsumer.CancelAsync();
                frameReadyEvent.Set();
                cameraFrameConsumer = null;
            }
        }

        /// <summary>
        /// Start timer to monitor if camera became unavailable.
        /// </summary>
        void StartCameraMonitoringTimer()
        {
            if (cameraMonitoringTimer == null)
            {
                lock (lockerObject)
                {
                    // Resets the baseline, so the first tick measures from now rather than from a
                    // stale frame.
                    lastCallbackTimestamp = Utils.ToArTimestamp(DateTime.Now);
                }
                cameraMonitoringTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(CameraTimerTickPeriod) };
                cameraMonitoringTimer.Tick += CameraListenerTimerTick;
                cameraMonitoringTimer.SafeStart();
            }
        }

        /// <summary>
        /// Stop monitoring.
        /// </summary>
        void StopCameraMonitoringTimer()
        {
            if (cameraMonitoringTimer != null)
            {
                cameraMonitoringTimer.SafeStop();
                cameraMonitoringTimer.Tick -= CameraListenerTimerTick;
                cameraMonitoringTimer = null;
            }
        }

        /// <summary>
        /// Handler for preview frame. Copies frame's YCbCr buffer into output buffer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void OnCameraPreviewFrameAvailable(ICameraCaptureDevice sender, object args)
        {
            try
            {
                // Drops this frame if the consumer has not released the buffer within 5 ms, which
                // throttles delivery to the consumer's speed.
                if (!bufferReadyEvent.WaitOne(5))
                    return;

                var photoCaptureDevice = sender as PhotoCaptureDevice;
                if (photoCaptureDevice == null)
                {
                    return;
                }

                lock (lockerObject)
                {
                    // The frame is null after Stop or after an out-of-memory failure, so late
                    // callbacks do nothing.
                    if (cameraFrame == null)
                        return;

                    photoCaptureDevice.GetPreviewBufferYCbCr(cameraFrameBuffer);

                    ulong timestamp = Utils.ToArTimestamp(DateTime.Now);

                    // Snapshots the orientation so the consumer reports the value that applied to
                    // this frame.
                    cameraFrameOrientation = Orientation;
                    cameraFrame.SetData(cameraFrameBuffer, (uint)CameraFrameSize.Width, (uint)CameraFrameSize.Height, CameraPixelFormat,
                        cameraFrameOrientation, timestamp);

                    // Feeds the watchdog. No frame means no update, which eventually triggers a
                    // restart.
                    lastCallbackTimestamp = timestamp;
                    frameReadyEvent.Set();
                }
            }
            catch (ObjectDisposedException)
            {
                // don't Restart - camera will be restarted by callback timer
            }
            catch (OutOfMemoryException)
            {
                // Nulling the frame makes later callbacks return early. Stop is queued to the
                // dispatcher instead of running on the callback thread.
                lock (lockerObject)
                {
                    cameraFrame = null;
                }
                Deployment.Current.Dispatcher.BeginInvoke(() => { Stop(); });

            }

        }

        /// <summary>
        /// Timer handler that sets invokes Stop and Start if monitored callback is timed out.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void CameraListenerTimerTick(object sender, EventArgs e)
        {
            var currentTimestamp = Utils.ToArTimestamp(DateTime.Now);

            ulong lastTimestamp;
            lock (lockerObject)
            {
                lastTimestamp = lastCallbackTimestamp;
            }
            // With the 5000 ms timeout, a last frame at time t triggers on the first tick at or
            // after t + 5000. Ticks come every 1000 ms, so detection takes about 5 to 6 seconds.
            if (currentTimestamp >= lastTimestamp + cameraFrameTimeout)
            {
                lock (lockerObject)
                {
                    // Suspend stops this timer and unsubscribes, so the stall triggers only one
                    // queued Restart.
                    Suspend();
                    Deployment.Current.Dispatcher.BeginInvoke(Restart);
                }
            }
        }

        /// <summary>
        /// Perform state transition.
        /// </summary>
        /// <param name="newState"></param>
        void ChangeRunningToState(RunningState newState)
        {
            // The new state is stored before the transition runs, so the transition and IsAlive
            // see it. prevState lets each transition skip repeats.
            var prevState = runningState;
            runningState = newState;

            switch (runningState)
            {
                case RunningState.Starting:
                    ChangeRunningToStartingState(prevState);
                    break;
                case RunningState.Ready:
                    ChangeRunningToReadyState(prevState);
                    break;
                case RunningState.Stopped:
                    ChangeRunningToStoppedState(prevState);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Perform capture state transition.
        /// </summary>
        /// <param name="newState"></param>
        void ChangeCapturingToState(CapturingState newState)
        {
            var prevState = capturingState;
            capturingState = newState;

            // Each capturing transition also consults runningState, so frames flow only when
            // running is Ready and capturing is Capturing.
            switch (capturingState)
            {
                case CapturingState.Capturing:
                    ChangeCapturingToCapturingState(prevState);
                    break;
                case CapturingState.Suspended:
                    ChangeCapturingToSuspendedState(prevState);
                    break;
                default:
                    break;
            }
        }

        void ChangeRunningToStoppedState(RunningState prevState)
        {
            if (prevState == RunningState.Stopped)
            {
                return;
            }

            // The timer and consumer are shut down before the device and buffer are released.
            CancelCameraOpenAsync();
            StopCameraMonitoringTimer();
            CancelFrameConsumer();

            lock (lockerObject)
            {
                // Only a Starting camera can still have preview or focus operations pending.
                if (prevState == RunningState.Starting)
                {
                    if (setCameraPreviewResolutionAction != null)
                    {
                        setCameraPreviewResolutionAction.Cancel();
                        setCameraPreviewResolutionAction = null;
                    }
                    if (resetCameraFocusOperation != null)
                    {
                        resetCameraFocusOperation.Cancel();
                        resetCameraFocusOperation = null;
                    }
                }

                DisposeCameraAndFrameBuffer();
            }

            // Set directly without running the Suspended transition, because the subscription and
            // timer are already gone. A later start needs Resume to capture.
            capturingState = CapturingState.Suspended;
            RaiseStatusChanged(Status.Closed);
        }

        void ChangeRunningToStartingState(RunningState prevState)
        {
            if (prevState == RunningState.Starting)
            {
                return;
            }

            CancelFrameConsumer();

            lock (lockerObject)
            {
                DisposeCameraAndFrameBuffer();

                // 640 * 480 * 1.5 = 460800 bytes: 307200 for luma plus 153600 for interleaved
                // chroma.
                cameraFrameBuffer = new byte[(uint)(CameraFrameSize.Width * CameraFrameSize.Height * 1.5)];
                cameraFrameBufferHandle = GCHandle.Alloc(cameraFrameBuffer, GCHandleType.Pinned);
                cameraFrame = new CameraFrame();

                // Lets the first preview callback fill the buffer without waiting on the consumer.
                bufferReadyEvent.Set();
            }
        }

        void ChangeRunningToReadyState(RunningState prevState)
        {
            if (prevState == RunningState.Ready)
            {
                return;
            }

            if (prevState == RunningState.Starting)
            {
                // The consumer starts only after coming from Starting, where any previous one was
                // cancelled.
                SetupFrameConsumer();
            }

            if (capturingState == CapturingState.Capturing)
            {
                // Reaching Ready with a dead device triggers a full restart instead of
                // subscribing.
                if (!IsAlive)
                {
                    Restart();
                    return;
                }

                if (camera != null)
                {
                    // Removing before adding keeps a single subscription even if this path runs
                    // twice.
                    camera.PreviewFrameAvailable -= OnCameraPreviewFrameAvailable;
                    camera.PreviewFrameAvailable += OnCameraPreviewFrameAvailable;
                }

                StartCameraMonitoringTimer();
            }

            RaiseStatusChanged(Status.Opened);
        }

        void ChangeCapturingToSuspendedState(CapturingState prevState)
        {
            if (prevState == CapturingState.Capturing)
            {
                if (camera != null)
                {
                    camera.PreviewFrameAvailable -= OnCameraPreviewFrameAvailable;
                }
                StopCameraMonitoringTimer();
            }
        }

        void ChangeCapturingToCapturingState(CapturingState prevState)
        {
            // Outside Ready it only records the state, and the later Ready transition subscribes.
            if (runningState == RunningState.Ready)
            {
                if (!IsAlive)
                {
                    Restart();
                    return;
                }

                if (camera != null)
                {
                    camera.PreviewFrameAvailable -= OnCameraPreviewFrameAvailable;
                    camera.PreviewFrameAvailable += OnCameraPreviewFrameAvailable;
                }
                StartCameraMonitoringTimer();
            }
        }

        void RaiseStatusChanged(Status newStatus)
        {
            // CurrentStatus is updated before handlers run, so handlers reading it see the new
            // value.
            CurrentStatus = newStatus;
            CameraStatusHandler statusChangedHandler = CameraStatusChanged;
            if (statusChangedHandler != null)
            {
                statusChangedHandler(newStatus);
            }
        }

        /// <summary>
        /// Stopped is the default value, so a new instance starts stopped.
        /// </summary>
        enum RunningState
        {
            Stopped,
            Starting,
            Ready
        }

        enum CapturingState
        {
            Suspended,
            Capturing
        }
    }
}
