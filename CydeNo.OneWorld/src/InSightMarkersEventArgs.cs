using System;
using System.Collections.Generic;

namespace CydeNo.OneWorld 
{
    /// <summary>
    /// Provides data that is raised when the in Sights items changes, giving information on
    /// the new in sights items and the items who are no longer visible.
    /// </summary>
    internal class InSightMarkersEventArgs : EventArgs
    {
        /// <summary>
        /// Both lists are stored as given without checks, so either may be null, and later changes
        /// by the caller show through.
        /// </summary>
        internal InSightMarkersEventArgs(IList<IMarker> inSightItems, IList<IMarker> outOfSightItems)
        {
            this.InSightMarkers = inSightItems;
            this.OutOfSightMarkers = outOfSightItems;
        }

        /// <summary>
        /// Gets the currently in sight locations.
        /// </summary>
        public IList<IMarker> InSightMarkers { get; private set; }

        /// <summary>
        /// Gets the currently outside of sight locations.
        /// </summary>
        public IList<IMarker> OutOfSightMarkers { get; private set; }
    }
}
