/*
 * Describes a requested LiveSight visibility change. Because it is cancelable, handlers can set
 * Cancel. Reason may be null.
 */
using System.ComponentModel;

namespace CydeNo.OneWorld
{
    public class LiveSightIsVisibleEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Only code in this assembly can create it.
        /// </summary>
        internal LiveSightIsVisibleEventArgs(bool visible, LiveSightChangeReason? source)
        {
            IsVisible = visible;
            Reason = source;
        }

        public bool IsVisible
        {
            get; private set;
        }

        public LiveSightChangeReason? Reason
        {
            get; private set;
        }
    }
}
