/*
 * Runs a traffic client on its own background thread so that network requests, decoding and
 * polling stay off the UI thread. Callers queue work through RequestTraffic or Clear. Each stores
 * the work in a volatile field and signals the auto-reset wait handle. The poll thread then picks
 * the work up, submits it, and polls the client at a rate that depends on the client's state. The
 * client object also serves as the lock: every public reader and each poll take it. Client events
 * and map invalidation are posted to the UI dispatcher.
 */
namespace CydeNo.OneWorld
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using Nokia.CALTATO;
    using Nokia.OneWorld;

    internal class TrafficEngine
    {
        #region Fields
        
        /// <summary>
        /// Background thread that owns the Traffic client; the constructor starts it and Close
        /// joins it.
        /// </summary>
        private readonly Thread pollThread;
        /// <summary>
        /// Auto-reset, so each Set wakes one wait of the poll thread; RequestTraffic, Clear and
        /// Close use it to cut short the thread's timed waits.
        /// </summary>
        private readonly EventWaitHandle waitHandle;
        private readonly MapExtension mapExtension;

        private Traffic traffic;
        /// <summary>
        /// Pending request written by callers and set back to null by the poll thread once it is
        /// submitted or dropped as too close.
        /// </summary>
        private volatile TrafficRequest nextRequest;
        /// <summary>
        /// Most recently submitted request; its center and radius feed the proximity check, and its
        /// Time feeds the polling back-off.
        /// </summary>
        private volatile TrafficRequest lastRequest;
        /// <summary>
        /// Decoding progress seen on the previous poll pass, compared against the current value to
        /// detect a decode that has not moved.
        /// </summary>
        private double lastDecodingProgress;
        /// <summary>
        /// Set by Clear and acted on inside PollTraffic while the client lock is held.
        /// </summary>
        private volatile bool clearNeeded;
        private volatile bool closed;
        /// <summary>
        /// Signalled by the poll thread once the Traffic client exists and Init has been called.
        /// </summary>
        private readonly ManualResetEvent trafficCreated = new ManualResetEvent(false);

        #endregion

        #region Constructors and Destructor

        public TrafficEngine(MapExtension mapExt)
        {
            pollThread = new Thread(PollTrafficLoop);
            pollThread.IsBackground = true;

            waitHandle = new AutoResetEvent(false);

            mapExtension = mapExt;

            // traffic is created on this thread in PollTrafficLoop. The members below that lock it
            // need that step to have run first, so the constructor waits for it.
            pollThread.Start();
            trafficCreated.WaitOne();
        }

        /// <summary>
        /// Stops the poll thread through Close when the engine is finalized.
        /// </summary>
        ~TrafficEngine()
        {
            Close();
        }

        #endregion

        #region Properties

        public TrafficRequest LastRequest
        {
            get
            {
                return lastRequest;
            }
        }

        public double DecodingProgress
        {
            get
            {
                // Each reader takes the client lock, so it blocks while the poll thread is inside
                // PollTraffic.
                lock (traffic)
                {
                    return traffic.DecodingProgress;
                }
            }
        }

        public uint EventCount
        {
            get
            {
                lock (traffic)
                {
                    return traffic.EventCount;
                }
            }
        }

        public RequestState State
        {
            get
            {
                lock (traffic)
                {
                    return traffic.State;
                }
            }
        }

        public IList<ITrafficEvent> EventList
        {
            get
            {
                lock (traffic)
                {
                    return traffic.EventList;
                }
            }
        }

        #endregion

        #region Events

        public event TrafficEventHandler AvailabilityDbReadyEvent;

        public event TrafficEventHandler DecodingProgressEvent;

        public event TrafficEventHandler RequestStateEvent;

        #endregion
        #region Public Methods and Operators

        public void Close()
        {
            // The flag is set first so the loop's checks see it; the handle then wakes any wait,
            // and Join blocks until the loop has exited.
            if (!closed)
            {
                closed = true;
                waitHandle.Set();
                pollThread.Join();
            }

            waitHandle.Dispose();
        }

        public bool RequestTraffic(IGeoCoordinates center)
        {
            return RequestTraffic(center, 10);
        }

        /// <summary>
        /// The request is only queued here and true is returned; the poll thread decides later
        /// whether to submit it.
        /// </summary>
        public bool RequestTraffic(IGeoCoordinates center, uint radiusKm)
        {
            var pending = nextRequest;
            if (pending != null)
            {
                // Locking the old pending request waits while the poll thread is checking that
                // same object, so the replacement is not swapped in mid-check.
                lock (pending)
                {
                    nextRequest = new TrafficRequest(center, radiusKm);
                }
            }
            else
            {
                nextRequest = new TrafficRequest(center, radiusKm);
            }

            if (!pollThread.IsAlive)
            {
                pollThread.Start();
            }
            else
            {
                // A poll thread that is not running is typically waiting on the handle; setting it
                // lets the new request be seen before the 10 second idle timeout.
                if (pollThread.ThreadState != ThreadState.Running)
                {
                    waitHandle.Set();
                }
            }

            return true;
        }

        public void Clear()
        {
            // The clearing itself happens on the poll thread during its next PollTraffic.
            clearNeeded = true;

            if (pollThread.ThreadState != ThreadState.Running)
            {
                waitHandle.Set();
            }
        }

        public bool GetAvailability(IGeoCoordinates center)
        {
            lock (traffic)
            {
                return traffic.GetAvailability(center);
            }
        }

        public bool GetRoutingAvailability(IGeoCoordinates center)
        {
            lock (traffic)
            {
                return traffic.GetRoutingAvailability(center);
            }
        }

        public bool HasAvailabilityDb()
        {
            lock (traffic)
            {
                return traffic.HasAvailabilityDb();
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Area of one request; Time is stamped by the poll thread when the request is submitted.
        /// </summary>
        public class TrafficRequest
        {
            public TrafficRequest(IGeoCoordinates c, uint r)
            {
                Center = c;
                RadiusKm = r;
            }

            public IGeoCoordinates Center { get; private set; }

            public uint RadiusKm { get; private set; }

            public DateTime Time { get; set; }
        }

        public void Init()
        {
        }

        public void Poll()
        {
        }

        public bool RequestTraffic(IRoute route)
        {
            return false;
        }

        public void SetSeparateThreadMode()
        {
        }

        /// <summary>
        /// Posted to the UI dispatcher because this is called from the poll thread.
        /// </summary>
        private void InvalidateMap()
        {
            Deployment.Current.Dispatcher.BeginInvoke(
                () =>
                    {
                        if (mapExtension != null)
                        {
                            mapExtension.Invalidate();
                        }
                    });
        }

        private void OnAvailabilityDbReadyEvent(Traffic sender)
        {
            // The client raises these on the poll thread; each is re-raised asynchronously on the
            // UI thread.
            if (AvailabilityDbReadyEvent != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => AvailabilityDbReadyEvent(sender));
            }
        }

        private void OnDecodingProgressEvent(Traffic sender)
        {
            if (DecodingProgressEvent != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => DecodingProgressEvent(sender));
            }
        }

        private void OnRequestStateEvent(Traffic sender)
        {
            if (RequestStateEvent != null)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => RequestStateEvent(sender));
            }
        }

        /// <summary>
        /// Called only from the poll thread. Holding the client lock across Poll and the optional
        /// clear keeps readers from seeing a half-updated client.
        /// </summary>
        private void PollTraffic()
        {
            lock (traffic)
            {
                traffic.Poll();

                if (clearNeeded)
                {
                    clearNeeded = false;
                    traffic.Clear();
                    // Forgetting the last request means the next one cannot be dropped by the
                    // proximity check.
                    lastRequest = null;
                    lastDecodingProgress = 0;

                    InvalidateMap();
                }
            }
        }

        private void PollTrafficLoop()
        {
            // One-time setup that runs before the constructor is released; the thread then idles
            // until a request or Close signals the handle.
            if (traffic == null)
            {
                traffic = new Traffic();
                traffic.SetSeparateThreadMode();
                traffic.AvailabilityDbReadyEvent += OnAvailabilityDbReadyEvent;
                traffic.DecodingProgressEvent += OnDecodingProgressEvent;
                traffic.RequestStateEvent += OnRequestStateEvent;
                traffic.Init();
                trafficCreated.Set();

                if (nextRequest == null)
                {
                    waitHandle.WaitOne();
                }
            }

            while (!closed)
            {
                // Requests are only submitted when the client is ready, in error or still
                // initializing; in other states the inner loop keeps polling.
                if ((traffic.State == RequestState.StateReady) || (traffic.State == RequestState.StateError) || (traffic.State == RequestState.StateInitializing))
                {
                    if (nextRequest != null)
                    {
                        lock (nextRequest)
                        {
                            //Check if request is not too close to the last
                            if ((lastRequest != null) && !ReferenceEquals(nextRequest, lastRequest) && (nextRequest.Center.DistanceTo(lastRequest.Center) < (lastRequest.RadiusKm + nextRequest.RadiusKm) * 500))
                            {
                                // Dropped because it overlaps the last area: with two 10 km
                                // requests the cut-off is (10 + 10) * 500 = 10000 in the units
                                // DistanceTo returns. A request that is the same object as the
                                // last one is never dropped here.
                                nextRequest = null;
                            }
                            else if (traffic.RequestTraffic(nextRequest.Center, nextRequest.RadiusKm))
                            {
                                // Accepted. If the client rejects the request instead, nextRequest
                                // stays set and is retried on the next pass.
                                lastRequest = nextRequest;
                                lastRequest.Time = DateTime.Now;
                                nextRequest = null;
                                lastDecodingProgress = 0;
                                PollTraffic();
                            }
                        }
                    }
                    else
                    {
                        // Idle: wait up to 10 seconds or until signalled, then poll and redraw so
                        // that cached events stay current.
                        waitHandle.WaitOne(10000);
                        PollTraffic();

                        InvalidateMap();
                    }
                }

                // Busy phase: keep polling while the client requests or decodes, sleeping on the
                // handle so that a new request, Clear or Close can shorten the sleep.
                while (!closed && ((traffic.State == RequestState.StateDecoding) || (traffic.State == RequestState.StateRequestingResp)))
                {
                    PollTraffic();
                    if (traffic.State == RequestState.StateRequestingResp)
                    {
                        var elapsed = lastRequest != null ? DateTime.Now.Subtract(lastRequest.Time).TotalSeconds : 0;
                        // Response back-off is 200 ms for the first 10 seconds after submission,
                        // then 1000 ms; for example, 12 s elapsed gives a 1 s wait.
                        waitHandle.WaitOne((elapsed > 10) ? 1000 : 200);
                    }
                    else if (traffic.State == RequestState.StateDecoding)
                    {
                        // Sleeps a second only when decoding has not advanced since the previous
                        // pass; while progress moves, the loop polls again at once.
                        if (lastDecodingProgress == traffic.DecodingProgress)
                        {
                            waitHandle.WaitOne(1000);
                        }
                        
                        lastDecodingProgress = traffic.DecodingProgress;
                    }
                    else if (traffic.State == RequestState.StateError)
                    {
                        if (nextRequest == null)
                        {
                            nextRequest = lastRequest;
                        }
                    }
                    else
                    {
                        InvalidateMap();
                    }
                }
            }
        }
        #endregion
    }
}
