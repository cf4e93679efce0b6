/*
 * Runs queued actions one at a time in call order by chaining each onto the previous task, and
 * lets callers await everything queued so far.
 */
using System;
using System.Threading.Tasks;
using HERE.Common;

namespace GALNOLIA.Analytics.Util
{
    internal class TaskQueue
    {
        private readonly object _sync = new object();

        private Task _lastTask;

        public Task RunTask(Action action)
        {
            lock (_sync)
            {
                _lastTask = _lastTask == null
                    ? Task.Run(action)
                    : _lastTask.ContinueWith(task => { action(); });

                return _lastTask;
            }
        }

        public Task WaitAllAsync()
        {
            lock (_sync)
            {
                return _lastTask ?? TaskHelper.EmptyTask;
            }
        }
    }
}
