using System;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Used to encapsulate Map.ViewChanged event information.
    /// </summary>
    public class MapViewChangedEventArgs : EventArgs
    { 
        /// <summary>
        /// The only data this event carries is whether the view change was canceled.
        /// </summary>
        public MapViewChangedEventArgs(bool canceled)
        {
            this.Canceled = canceled;
        }

        /// <summary>
        /// If true, the new map zoom level is not available and the map view
        ///  stays unchanged.
        /// </summary>
        public bool Canceled { get; private set; }
    }

    /// <summary>
    /// Used to encapsulate Map.ViewChanging event information.
    /// </summary>
    public class MapViewChangingEventArgs : EventArgs
    {
        /// <summary>
        /// This class and the next two carry no data; only the event itself is the signal.
        /// </summary>
        public MapViewChangingEventArgs()
        {
        }
    }

    /// <summary>
    /// Used to encapsulate MapView Pitch change event information.
    /// </summary>
    public class MapPitchChangedEventArgs : EventArgs
    {
        public MapPitchChangedEventArgs()
        {
        }
    }

    /// <summary>
    /// Used to encapsulate MapResolve Completed event information.
    /// </summary>
    public class MapResolveCompletedEventArgs : EventArgs
    {
        public MapResolveCompletedEventArgs()
        {
        }

    }
}
