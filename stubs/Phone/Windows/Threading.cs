// Stand-in for the phone platform: System.Windows.Threading (Dispatcher, DispatcherTimer) on one UI thread owned by the host.
using System.Collections.Generic;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class DispatcherOperation { }

    public sealed class Dispatcher
    {
        readonly UiThread ui;
        internal Dispatcher(UiThread ui) { this.ui = ui; }
        public bool CheckAccess() => ui.IsCurrent;
        public DispatcherOperation BeginInvoke(Action a) { ui.Post(a); return new DispatcherOperation(); }
        public DispatcherOperation BeginInvoke(Delegate d, params object[] args) { ui.Post(() => d.DynamicInvoke(args)); return new DispatcherOperation(); }
        internal UiThread Thread => ui;
    }

    public class DispatcherTimer
    {
        public DispatcherTimer() { }
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;
        internal long Generation;

        public void Start()
        {
            IsEnabled = true;
            UiThread.Default.Schedule(this, ++Generation);
        }
        public void Stop() { IsEnabled = false; Generation++; }
        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
    }

    internal sealed class DispatcherSynchronizationContext : SynchronizationContext
    {
        readonly UiThread ui;
        internal DispatcherSynchronizationContext(UiThread ui) { this.ui = ui; }
        public override void Post(SendOrPostCallback d, object state) => ui.Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => ui.Invoke(() => d(state));
        public override SynchronizationContext CreateCopy() => this;
    }
}

namespace System.Windows
{
    using System.Windows.Threading;

    /// <summary>
    /// The UI thread of the stand-in: runs posted work, dispatcher timers and `await` continuations in order on one
    /// thread. The host and tests run code on it with Invoke and let it settle with WaitIdle.
    /// </summary>
    public sealed class UiThread
    {
        static readonly Lazy<UiThread> instance = new Lazy<UiThread>(() => new UiThread());
        public static UiThread Default => instance.Value;

        readonly object gate = new object();
        readonly Queue<Action> work = new Queue<Action>();
        readonly List<(DateTime due, DispatcherTimer timer, long generation)> timers = new List<(DateTime, DispatcherTimer, long)>();
        readonly List<Exception> failures = new List<Exception>();
        readonly Thread thread;
        bool running;

        UiThread()
        {
            // The phone always has a culture: en-US, or the one the setting PHONE_CULTURE names (e.g. de-DE).
            var culture = Environment.GetEnvironmentVariable("PHONE_CULTURE");
            Globalization.CultureInfo.DefaultThreadCurrentCulture = Globalization.CultureInfo.DefaultThreadCurrentUICulture =
                new Globalization.CultureInfo(string.IsNullOrEmpty(culture) ? "en-US" : culture);
            Dispatcher = new Dispatcher(this);
            thread = new Thread(Loop) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public Dispatcher Dispatcher { get; }
        public bool IsCurrent => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            lock (gate) { work.Enqueue(action); Monitor.PulseAll(gate); }
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is thrown here.</summary>
        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        public T Invoke<T>(Func<T> func)
        {
            if (IsCurrent) return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { result = func(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        /// <summary>Waits until no work is queued or due (timers due later do not count), then throws what the UI thread left unhandled.</summary>
        public void WaitIdle(TimeSpan? timeout = null)
        {
            var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
            lock (gate)
            {
                while (work.Count > 0 || running || timers.Exists(t => t.due <= DateTime.UtcNow))
                {
                    if (DateTime.UtcNow > end) throw new TimeoutException("The UI thread did not become idle.");
                    Monitor.Wait(gate, 20);
                }
                if (failures.Count > 0)
                {
                    var e = failures[0];
                    failures.Clear();
                    throw new AggregateException("Unhandled exception on the UI thread.", e);
                }
            }
        }

        /// <summary>Lets the given time pass for timers and animations, then waits until idle.</summary>
        public void Wait(TimeSpan time)
        {
            Thread.Sleep(time);
            WaitIdle();
        }

        /// <summary>The program's process ends: its timers tick no more.</summary>
        internal void StopTimers()
        {
            lock (gate) timers.Clear();
        }

        internal void Schedule(DispatcherTimer timer, long generation)
        {
            // a timer ticks at most once a frame (60 per second)
            var interval = timer.Interval < TimeSpan.FromMilliseconds(16) ? TimeSpan.FromMilliseconds(16) : timer.Interval;
            lock (gate) { timers.Add((DateTime.UtcNow + interval, timer, generation)); Monitor.PulseAll(gate); }
        }

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
            while (true)
            {
                Action next = null;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (work.Count > 0) { next = work.Dequeue(); break; }
                        var now = DateTime.UtcNow;
                        int due = timers.FindIndex(t => t.due <= now);
                        if (due >= 0)
                        {
                            var (_, timer, gen) = timers[due];
                            timers.RemoveAt(due);
                            if (timer.Generation != gen || !timer.IsEnabled) continue;
                            next = () => { timer.RaiseTick(); if (timer.IsEnabled && timer.Generation == gen) Schedule(timer, gen); };
                            break;
                        }
                        timers.RemoveAll(t => t.timer.Generation != t.generation);
                        var wait = timers.Count == 0 ? 1000 : Math.Max(1, (int)Math.Min(1000, (Min(timers) - now).TotalMilliseconds));
                        Monitor.PulseAll(gate);
                        Monitor.Wait(gate, wait);
                    }
                    running = true;
                }
                try { next(); }
                catch (Exception e) { if (!Application.RaiseUnhandled(e)) lock (gate) failures.Add(e); }
                finally { lock (gate) { running = false; Monitor.PulseAll(gate); } }
            }
        }

        static DateTime Min(List<(DateTime due, DispatcherTimer, long)> list)
        {
            var m = DateTime.MaxValue;
            foreach (var t in list) if (t.due < m) m = t.due;
            return m;
        }
    }
}
