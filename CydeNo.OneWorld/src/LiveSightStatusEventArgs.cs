/*
 * Reports a LiveSight status transition as a pair of old and new values. Both are set once in the
 * constructor and exposed read-only.
 */
using System;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Provides data for the Status changed event
    /// </summary>
    public class LiveSightStatusEventArgs : EventArgs
    {
        private readonly LiveSightStatus oldStatus;
        private readonly LiveSightStatus newStatus;

        public LiveSightStatusEventArgs(LiveSightStatus from, LiveSightStatus to)
        {
            this.oldStatus = from;
            this.newStatus = to;
        }

        public LiveSightStatus PreviousStatus { get { return this.oldStatus; } }
        public LiveSightStatus NewStatus { get { return this.newStatus; } }
    }
}
