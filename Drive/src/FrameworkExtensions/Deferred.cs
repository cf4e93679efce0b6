/*
 * Runs an action once on the UI dispatcher after a delay: the static Execute builds an instance
 * and starts a DispatcherTimer with that interval, and the first tick removes the timer and
 * invokes the action. Cancel stops the timer and drops the action, so it never runs; IsRunning
 * reports whether the timer is still pending.
 */
using System;
using System.Windows.Threading;
using System.Windows;

namespace Drive.FrameworkExtensions
{
    public class Deferred
    {
        private DispatcherTimer timer;
        private TimeSpan delay;
        private Action action;

        public bool IsRunning
        {
            get
            {
                return timer != null && timer.IsEnabled;
            }
        }

        private Deferred(TimeSpan delay, Action action)
        {
            this.action = action;
            this.delay = delay;
        }

        public static Deferred Execute(Action action, int delay = 0)
        {
            Deferred deferred = new Deferred(TimeSpan.FromMilliseconds(delay), action);
            deferred.Execute();

            return deferred;
        }

        public void Cancel()
        {
            DisposeTimer();
            action = null;
        }

        private void Execute()
        {
            CreateTimer(delay);
            timer.Start();
        }

        private void OnTimerTicked(object sender, EventArgs e)
        {
            // A DispatcherTimer repeats, so it is removed before the action runs to make the tick
            // fire only once, even if the action throws.
            DisposeTimer();

            action();
            // Dropping the action releases whatever it captured.
            action = null;
        }

        private void CreateTimer(TimeSpan deferredDelay)
        {
            timer = new DispatcherTimer();
            timer.Interval = deferredDelay;
            timer.Tick += OnTimerTicked;
        }

        private void DisposeTimer()
        {
            if (timer == null)
            {
                return;
            }

            timer.Stop();
            timer.Tick -= OnTimerTicked;
            timer = null;
        }
    }
}
