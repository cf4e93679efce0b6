/*
 * Wraps a time interval for managed callers; StartTime and EndTime read the wrapped object on
 * every access instead of caching values at construction.
 */
using System;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedTimeInterval
    {
        private readonly ITimeInterval timeInterval;

        internal ManagedTimeInterval(ITimeInterval timeInterval)
        {
            this.timeInterval = timeInterval;
        }

        public DateTimeOffset EndTime
        {
            get { return timeInterval.EndTime; }
        }

        public DateTimeOffset StartTime
        {
            get { return timeInterval.StartTime; }
        }
    }
}
