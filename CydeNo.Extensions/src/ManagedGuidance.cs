/*
 * Wraps a turn-by-turn guidance engine in one shared managed object that apps use through standard
 * .NET events and properties. The private constructor takes the engine's own singleton and hooks
 * sixteen of its events to protected On* methods. Each of those re-raises a matching private
 * delegate field, with this object as sender and, where the engine passes data, a
 * Managed*EventArgs wrapper around it. Subscribers reach those fields through custom add/remove
 * accessors that update them with lock-free compare-and-swap. Properties and commands forward to
 * the engine, converting enums by cast, int to uint and native maneuvers, routes and locations
 * into Managed* wrappers. Instance() creates the shared object on first use.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Device.Location;

namespace CydeNo.Extensions
{
    public class ManagedGuidance
    {
        /// <summary>
        /// Shared object handed out by Instance(); it stays null until the first call, and from
        /// then on every caller gets the same wrapper with the same subscriptions.
        /// </summary>
        private static ManagedGuidance instance;
        /// <summary>
        /// Engine singleton obtained once in the constructor; every property, command and event on
        /// this class goes through it.
        /// </summary>
        private readonly Nokia.CALTATO.Guidance guidance;
        /// <summary>
        /// Each event field starts as a no-op delegate, so the On* methods can invoke it without a
        /// null check. Removing a subscriber takes away only that handler, so the no-op stays and
        /// the field never becomes null.
        /// </summary>
        private EventHandler destinationReachedEvent = (_, __) => { };
        private EventHandler gpsLostEvent = (_, __) => { };
        private EventHandler gpsRestoredEvent = (_, __) => { };
        private EventHandler guidanceUpdatedEvent = (_, __) => { };
        private EventHandler junctionViewHideEvent = (_, __) => { };
        private EventHandler<ManagedJunctionViewEventArgs> junctionViewShowEvent = (_, __) => { };
        private EventHandler<ManagedLaneInfoEventArgs> laneInfoHideEvent = (_, __) => { };
        private EventHandler<ManagedLaneInfoEventArgs> laneInfoShowEvent = (_, __) => { };
        private EventHandler<ManagedManeuverAvailableEventArgs> maneuverAvailableEvent = (_, __) => { };
        private EventHandler rerouteBeginEvent = (_, __) => { };
        private EventHandler rerouteEndEvent = (_, __) => { };
        private EventHandler rerouteFailedEvent = (_, __) => { };
        private EventHandler<ManagedSafetySpotEventArgs> safetySpotEvent = (_, __) => { };
        private EventHandler<ManagedSpeedExceededEventArgs> speedExceededBeginEvent = (_, __) => { };
        private EventHandler<ManagedSpeedExceededEventArgs> speedExceededEndEvent = (_, __) => { };
        private EventHandler<ManagedTrafficNotificationEventArgs> trafficNotificationEvent = (_, __) => { };

        private ManagedGuidance()
        {
            // The engine's events are hooked here once and never unhooked, so they stay attached
            // for as long as the engine keeps this wrapper alive. Creating a second wrapper would
            // double the hooks, which is why the constructor is private and reached only through
            // Instance().
            guidance = Nokia.CALTATO.Guidance.Instance();
            guidance.DestinationReachedEvent += OnDestinationReachedEvent;
            guidance.GpsLostEvent += OnGpsLostEvent;
            guidance.GpsRestoredEvent += OnGpsRestoredEvent;
            guidance.GuidanceUpdatedEvent += OnGuidanceUpdatedEvent;
            guidance.JunctionViewHideEvent += OnJunctionViewHideEvent;
            guidance.JunctionViewShowEvent += OnJunctionViewShowEvent;
            guidance.LaneInfoHideEvent += OnLaneInfoHideEvent;
            guidance.LaneInfoShowEvent += OnLaneInfoShowEvent;
            guidance.ManeuverAvailableEvent += OnManeuverAvailableEvent;
            guidance.RerouteBeginEvent += OnRerouteBeginEvent;
            guidance.RerouteEndEvent += OnRerouteEndEvent;
            guidance.RerouteFailedEvent += OnRerouteFailedEvent;
            guidance.SafetySpotEvent += OnSafetySpotEvent;
            guidance.SpeedExceededBeginEvent += OnSpeedExceededBeginEvent;
            guidance.SpeedExceededEndEvent += OnSpeedExceededEndEvent;
            guidance.TrafficNotificationEvent += OnTrafficNotificationEvent;
        }

        /// <summary>
        /// The add and remove accessors of all sixteen events follow the same pattern, so
        /// concurrent subscribe and unsubscribe calls never lose each other's changes.
        /// </summary>
        public event EventHandler DestinationReachedEvent
        {
            // Reads the current delegate and builds a new one with value appended; delegates are
            // immutable, so the field is unchanged at this point. CompareExchange installs the new
            // delegate only if the field still holds the value just read. If another thread
            // changed it in between, the loop reads again and retries. Combining with a null value
            // returns the current delegate unchanged.
            add { EventHandler handler; do { handler = destinationReachedEvent; } while (handler != Interlocked.CompareExchange(ref destinationReachedEvent, (EventHandler)Delegate.Combine(handler, value), handler)); }
            // Same compare-and-swap loop as add, but Delegate.Remove drops the last occurrence of
            // value. Removing a handler that was never added leaves the delegate unchanged, so the
            // swap succeeds and has no effect.
            remove { EventHandler handler; do { handler = destinationReachedEvent; } while (handler != Interlocked.CompareExchange(ref destinationReachedEvent, (EventHandler)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler GpsLostEvent
        {
             add { EventHandler handler; do { handler = gpsLostEvent; } while (handler != Interlocked.CompareExchange(ref gpsLostEvent, (EventHandler)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler handler; do { handler = gpsLostEvent; } while (handler != Interlocked.CompareExchange(ref gpsLostEvent, (EventHandler)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler GpsRestoredEvent
        {
             add { EventHandler handler; do { handler = gpsRestoredEvent; } while (handler != Interlocked.CompareExchange(ref gpsRestoredEvent, (EventHandler)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler handler; do { handler = gpsRestoredEvent; } while (handler != Interlocked.CompareExchange(ref gpsRestoredEvent, (EventHandler)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler GuidanceUpdatedEvent
        {
             add { EventHandler handler; do { handler = guidanceUpdatedEvent; } while (handler != Interlocked.CompareExchange(ref guidanceUpdatedEvent, (EventHandler)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler handler; do { handler = guidanceUpdatedEvent; } while (handler != Interlocked.CompareExchange(ref guidanceUpdatedEvent, (EventHandler)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler JunctionViewHideEvent
        {
             add { EventHandler handler; do { handler = junctionViewHideEvent; } while (handler != Interlocked.CompareExchange(ref junctionViewHideEvent, (EventHandler)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler handler; do { handler = junctionViewHideEvent; } while (handler != Interlocked.CompareExchange(ref junctionViewHideEvent, (EventHandler)Delegate.Remove(handler, value), handler)); }
        }

        /// <summary>
        /// Events with data use EventHandler&lt;T&gt; and wrap the engine's argument interface in
        /// the matching Managed*EventArgs type; the locking pattern is the same as in the events
        /// above.
        /// </summary>
        public event EventHandler<ManagedJunctionViewEventArgs> JunctionViewShowEvent
        {
             add { EventHandler<ManagedJunctionViewEventArgs> handler; do { handler = junctionViewShowEvent; } while (handler != Interlocked.CompareExchange(ref junctionViewShowEvent, (EventHandler<ManagedJunctionViewEventArgs>)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler<ManagedJunctionViewEventArgs> handler; do { handler = junctionViewShowEvent; } while (handler != Interlocked.CompareExchange(ref junctionViewShowEvent, (EventHandler<ManagedJunctionViewEventArgs>)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler<ManagedLaneInfoEventArgs> LaneInfoHideEvent
        {
             add { EventHandler<ManagedLaneInfoEventArgs> handler; do { handler = laneInfoHideEvent; } while (handler != Interlocked.CompareExchange(ref laneInfoHideEvent, (EventHandler<ManagedLaneInfoEventArgs>)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler<ManagedLaneInfoEventArgs> handler; do { handler = laneInfoHideEvent; } while (handler != Interlocked.CompareExchange(ref laneInfoHideEvent, (EventHandler<ManagedLaneInfoEventArgs>)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler<ManagedLaneInfoEventArgs> LaneInfoShowEvent
        {
             add { EventHandler<ManagedLaneInfoEventArgs> handler; do { handler = laneInfoShowEvent; } while (handler != Interlocked.CompareExchange(ref laneInfoShowEvent, (EventHandler<ManagedLaneInfoEventArgs>)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler<ManagedLaneInfoEventArgs> handler; do { handler = laneInfoShowEvent; } while (handler != Interlocked.CompareExchange(ref laneInfoShowEvent, (EventHandler<ManagedLaneInfoEventArgs>)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler<ManagedManeuverAvailableEventArgs> ManeuverAvailableEvent
        {
             add { EventHandler<ManagedManeuverAvailableEventArgs> handler; do { handler = maneuverAvailableEvent; } while (handler != Interlocked.CompareExchange(ref maneuverAvailableEvent, (EventHandler<ManagedManeuverAvailableEventArgs>)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler<ManagedManeuverAvailableEventArgs> handler; do { handler = maneuverAvailableEvent; } while (handler != Interlocked.CompareExchange(ref maneuverAvailableEvent, (EventHandler<ManagedManeuverAvailableEventArgs>)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler RerouteBeginEvent
        {
             add { EventHandler handler; do { handler = rerouteBeginEvent; } while (handler != Interlocked.CompareExchange(ref rerouteBeginEvent, (EventHandler)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler handler; do { handler = rerouteBeginEvent; } while (handler != Interlocked.CompareExchange(ref rerouteBeginEvent, (EventHandler)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler RerouteEndEvent
        {
             add { EventHandler handler; do { handler = rerouteEndEvent; } while (handler != Interlocked.CompareExchange(ref rerouteEndEvent, (EventHandler)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler handler; do { handler = rerouteEndEvent; } while (handler != Interlocked.CompareExchange(ref rerouteEndEvent, (EventHandler)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler RerouteFailedEvent
        {
             add { EventHandler handler; do { handler = rerouteFailedEvent; } while (handler != Interlocked.CompareExchange(ref rerouteFailedEvent, (EventHandler)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler handler; do { handler = rerouteFailedEvent; } while (handler != Interlocked.CompareExchange(ref rerouteFailedEvent, (EventHandler)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler<ManagedSafetySpotEventArgs> SafetySpotEvent
        {
             add { EventHandler<ManagedSafetySpotEventArgs> handler; do { handler = safetySpotEvent; } while (handler != Interlocked.CompareExchange(ref safetySpotEvent, (EventHandler<ManagedSafetySpotEventArgs>)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler<ManagedSafetySpotEventArgs> handler; do { handler = safetySpotEvent; } while (handler != Interlocked.CompareExchange(ref safetySpotEvent, (EventHandler<ManagedSafetySpotEventArgs>)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler<ManagedSpeedExceededEventArgs> SpeedExceededBeginEvent
        {
             add { EventHandler<ManagedSpeedExceededEventArgs> handler; do { handler = speedExceededBeginEvent; } while (handler != Interlocked.CompareExchange(ref speedExceededBeginEvent, (EventHandler<ManagedSpeedExceededEventArgs>)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler<ManagedSpeedExceededEventArgs> handler; do { handler = speedExceededBeginEvent; } while (handler != Interlocked.CompareExchange(ref speedExceededBeginEvent, (EventHandler<ManagedSpeedExceededEventArgs>)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler<ManagedSpeedExceededEventArgs> SpeedExceededEndEvent
        {
             add { EventHandler<ManagedSpeedExceededEventArgs> handler; do { handler = speedExceededEndEvent; } while (handler != Interlocked.CompareExchange(ref speedExceededEndEvent, (EventHandler<ManagedSpeedExceededEventArgs>)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler<ManagedSpeedExceededEventArgs> handler; do { handler = speedExceededEndEvent; } while (handler != Interlocked.CompareExchange(ref speedExceededEndEvent, (EventHandler<ManagedSpeedExceededEventArgs>)Delegate.Remove(handler, value), handler)); }
        }

        public event EventHandler<ManagedTrafficNotificationEventArgs> TrafficNotificationEvent
        {
             add { EventHandler<ManagedTrafficNotificationEventArgs> handler; do { handler = trafficNotificationEvent; } while (handler != Interlocked.CompareExchange(ref trafficNotificationEvent, (EventHandler<ManagedTrafficNotificationEventArgs>)Delegate.Combine(handler, value), handler)); }
            remove { EventHandler<ManagedTrafficNotificationEventArgs> handler; do { handler = trafficNotificationEvent; } while (handler != Interlocked.CompareExchange(ref trafficNotificationEvent, (EventHandler<ManagedTrafficNotificationEventArgs>)Delegate.Remove(handler, value), handler)); }
        }

        /// <summary>
        /// Returns null when the engine has no second upcoming maneuver. Otherwise each read builds
        /// a new ManagedManeuver, so two reads never return the same reference.
        /// </summary>
        public ManagedManeuver AfterNextManeuver
        {
            get
            {
                // The engine property is read once for the check and again for the wrapper, so the
                // wrapper sees whatever the engine returns on the second read.
                if (guidance.AfterNextManeuver != null)
                    return new ManagedManeuver(guidance.AfterNextManeuver);
                return null;
            }
        }

        public int AfterNextManeuverDistance
        {
            get { return guidance.AfterNextManeuverDistance; }
        }

        /// <summary>
        /// The enum is converted by plain cast in both directions, so ManagedAudioEvents must keep
        /// the same numeric values as the engine's AudioEvents. A value with no named member still
        /// passes through unchanged.
        /// </summary>
        public ManagedAudioEvents AudioOutputEvents
        {
            get { return (ManagedAudioEvents)guidance.AudioOutputEvents; }
            set { guidance.AudioOutputEvents = (Nokia.CALTATO.AudioEvents)value; }
        }

        public double AverageSpeed
        {
            get { return guidance.AverageSpeed; }
        }

        /// <summary>
        /// Wraps the engine's current map-matched location in a new ManagedMapMatchedLocation on
        /// every read.
        /// </summary>
        public ManagedMapMatchedLocation CurrentLocation
        {
            get { return new ManagedMapMatchedLocation(guidance.CurrentLocation); }
        }

        public GeoCoordinate CurrentPosition
        {
            get { return guidance.CurrentPosition.ToDeviceGeoCoordinate(); }
        }

        public int DestinationDistance
        {
            get { return guidance.DestinationDistance; }
        }

        /// <summary>
        /// Cast-based enum mapping, as with AudioOutputEvents. ManagedUnitSystem has to mirror the
        /// engine's UnitSystem numerically.
        /// </summary>
        public ManagedUnitSystem DistanceUnit
        {
            get { return (ManagedUnitSystem)guidance.DistanceUnit; }
            set { guidance.DistanceUnit = (Nokia.CALTATO.UnitSystem)value; }
        }

        public int ElapsedDistance
        {
            get { return guidance.ElapsedDistance; }
        }

        public int ElapsedTime
        {
            get { return guidance.ElapsedTime; }
        }

        public ManagedGuidanceMode GuidanceMode
        {
            get { return (ManagedGuidanceMode)guidance.GuidanceMode; }
        }

        public bool JunctionViewEnabled
        {
            get { return guidance.JunctionViewEnabled; }
            set { guidance.JunctionViewEnabled = value; }
        }

        public ManagedManeuver NextManeuver
        {
            get
            {
                if (guidance.NextManeuver != null)
                    return new ManagedManeuver(guidance.NextManeuver);
                return null;
            }
        }

        public int NextManeuverDistance
        {
            get { return guidance.NextManeuverDistance; }
        }

        /// <summary>
        /// The engine stores the interval as uint. A stored value above int.MaxValue would come
        /// back from this getter as a negative int under the default unchecked conversion.
        /// </summary>
        public int PollInterval
        {
            get { return (int)guidance.PollInterval; }
            // Under the default unchecked context, a negative value is reinterpreted by the cast,
            // so -1 becomes 4294967295.
            set { guidance.PollInterval = (uint)value; }
        }

        public string RoadName
        {
            get { return guidance.RoadName; }
        }

        /// <summary>
        /// Builds a new ManagedRoute around the engine's route on every read. Navigate and Simulate
        /// unwrap the same kind of object through its Route member.
        /// </summary>
        public ManagedRoute Route
        {
            get { return new ManagedRoute(guidance.Route); }
        }

        public int TimeToArrival
        {
            get { return guidance.TimeToArrival; }
        }

        public bool UseSafetySpot
        {
            get { return guidance.UseSafetySpot; }
            set { guidance.UseSafetySpot = value; }
        }

        public bool UseTraffic
        {
            get { return guidance.UseTraffic; }
            set { guidance.UseTraffic = value; }
        }

        public int VoiceSkinId
        {
            get { return (int)guidance.VoiceSkinId; }
            set { guidance.VoiceSkinId = (uint)value; }
        }

        /// <summary>
        /// Lazily creates the shared wrapper. The first call runs the constructor, which also
        /// subscribes to the engine's events; later calls return the stored object.
        /// </summary>
        public static ManagedGuidance Instance()
        {
            // The null-coalescing assignment stores the new wrapper in instance and returns it in
            // one expression.
            return instance ?? (instance = new ManagedGuidance());
        }

        public string AudioTest(string value)
        {
            return guidance.AudioTest(value);
        }

        public void Clear()
        {
            guidance.Clear();
        }

        /// <summary>
        /// Unwraps the caller's ManagedRoute and passes the engine-side route it holds. Navigation
        /// then starts on that route, and progress is reported through the events above.
        /// </summary>
        public void Navigate(ManagedRoute value)
        {
            guidance.Navigate(value.Route);
        }

        public void NavigateTo(double latitude, double longitude, bool carMode )
        {
            guidance.NavigateTo(latitude, longitude, carMode);
        }

        public void Pause()
        {
            guidance.Pause();
        }

        public void Repeat()
        {
            guidance.Repeat();
        }

        public void Resume()
        {
            guidance.Resume();
        }

        public void SetSpeedWarnerOptions(double lowSpeedOffset, double highSpeedOffset, double highSpeedBoundary)
        {
            guidance.SetSpeedWarnerOptions(lowSpeedOffset, highSpeedOffset, highSpeedBoundary);
        }

        /// <summary>
        /// Runs guidance along the given route at the given speed instead of following live
        /// position. The speed is cast to uint, so a negative argument wraps to a large value, as
        /// with PollInterval.
        /// </summary>
        public void Simulate(ManagedRoute value, int speed)
        {
            guidance.Simulate(value.Route, (uint)speed);
        }

        public void StartTracking()
        {
            guidance.StartTracking();
        }

        public void Stop()
        {
            guidance.Stop();
        }

        /// <summary>
        /// The engine's parameterless events are raised here as standard EventHandler calls with
        /// this object as sender and EventArgs.Empty. No marshalling is done, so subscribers run on
        /// whatever thread the engine raises its event on.
        /// </summary>
        protected void OnDestinationReachedEvent()
        {
            destinationReachedEvent(this, EventArgs.Empty);
        }

        protected void OnGpsLostEvent()
        {
            gpsLostEvent(this, EventArgs.Empty);
        }

        protected void OnGpsRestoredEvent()
        {
            gpsRestoredEvent(this, EventArgs.Empty);
        }

        protected void OnGuidanceUpdatedEvent()
        {
            guidanceUpdatedEvent(this, EventArgs.Empty);
        }

        protected void OnJunctionViewHideEvent()
        {
            junctionViewHideEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Drops the engine's sender and replaces it with this wrapper. The engine's argument
        /// interface is wrapped in a new ManagedJunctionViewEventArgs before being passed on; the
        /// other data-carrying handlers below work the same way.
        /// </summary>
        protected void OnJunctionViewShowEvent(object sender, Nokia.CALTATO.IJunctionViewArgs e)
        {
            junctionViewShowEvent(this, new ManagedJunctionViewEventArgs(e));
        }

        protected void OnLaneInfoHideEvent(object sender, Nokia.CALTATO.ILaneInfoArgs e)
        {
            laneInfoHideEvent(this, new ManagedLaneInfoEventArgs(e));
        }

        protected void OnLaneInfoShowEvent(object sender, Nokia.CALTATO.ILaneInfoArgs e)
        {
            laneInfoShowEvent(this, new ManagedLaneInfoEventArgs(e));
        }

        /// <summary>
        /// Unlike every other handler here, this one does not raise its event right away.
        /// </summary>
        protected void OnManeuverAvailableEvent(object sender, Nokia.CALTATO.IManeuverAvailableArgs e)
        {
            // BeginInvoke queues the async lambda on the UI dispatcher and returns at once, so the
            // engine's callback is never blocked by the wait below.
            Deployment.Current.Dispatcher.BeginInvoke(async () =>
            {
                // The await yields the UI thread for 3000 milliseconds; when the delay ends,
                // execution continues on the same dispatcher.
                await Task.Delay(3000);
                // Subscribers receive this on the UI thread, about three seconds after the engine
                // reported the maneuver. The arguments are wrapped from the captured e only at
                // this point. If several maneuvers arrive within three seconds, each is delivered
                // separately in its own delayed callback.
                maneuverAvailableEvent(this, new ManagedManeuverAvailableEventArgs(e));
            });
        }

        protected void OnRerouteBeginEvent()
        {
            rerouteBeginEvent(this, EventArgs.Empty);
        }

        protected void OnRerouteEndEvent()
        {
            rerouteEndEvent(this, EventArgs.Empty);
        }

        protected void OnRerouteFailedEvent()
        {
            rerouteFailedEvent(this, EventArgs.Empty);
        }

        protected void OnSafetySpotEvent(object sender, Nokia.CALTATO.ISafetySpotArgs e)
        {
            safetySpotEvent(this, new ManagedSafetySpotEventArgs(e));
        }

        protected void OnSpeedExceededBeginEvent(object sender, Nokia.CALTATO.ISpeedExceededArgs e)
        {
            speedExceededBeginEvent(this, new ManagedSpeedExceededEventArgs(e));
        }

        protected void OnSpeedExceededEndEvent(object sender, Nokia.CALTATO.ISpeedExceededArgs e)
        {
            speedExceededEndEvent(this, new ManagedSpeedExceededEventArgs(e));
        }

        protected void OnTrafficNotificationEvent(object sender, Nokia.CALTATO.ITrafficNotificationArgs e)
        {
            // As with the other data-carrying events, a new ManagedTrafficNotificationEventArgs is
            // created on each call and then passed synchronously to every subscriber, after the
            // initial no-op.
            trafficNotificationEvent(this, new ManagedTrafficNotificationEventArgs(e));
        }
    }
}
