using System;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Provides information about the new LiveSight view and any error.
    /// </summary>
    public class LiveSightViewChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The current view is passed first and the previous second. Every value is set only here,
        /// since the setters are private.
        /// </summary>
        internal LiveSightViewChangedEventArgs(LiveSightView view, LiveSightView previousView, bool hasError)
        {
            this.Current = view;
            this.IsFailed = hasError;
            this.Previous = previousView;
        }

        /// <summary>
        /// Gets the current LiveSight view.
        /// </summary>
        public LiveSightView Current { get; private set; }

        /// <summary>
        /// Gets the previous LiveSight view that we are changing from.
        /// </summary>
        public LiveSightView Previous { get; private set; }

        /// <summary>
        /// Gets whether the view change has failed or not.
        /// </summary>
        public bool IsFailed { get; private set; }
    }
}
