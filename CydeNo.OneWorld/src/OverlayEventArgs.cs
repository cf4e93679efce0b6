using System;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Base type for information relating to an event that potentially wants to be handled by the <see cref="Map"/> instance it occurs in.
    /// </summary>
    public class MapHandledEventArgs: EventArgs
    {
        /// <summary>
        /// Holds if this event was handled or not.
        /// </summary>
        private bool handled;
        
        /// <summary>
        /// Indicates if this event was handled or not.
        /// </summary>
        public bool Handled
        {
            get { return handled; }
            // Once set to true the flag can never become false again, so one handler cannot undo
            // another's claim.
            set { handled = handled ? true : value; }
        }
    }


    /// <summary>
    /// Provides information relating to an <see cref="OverlayPresenter"/> or inheriting event.
    /// </summary>
    public class OverlayEventArgs: MapHandledEventArgs
    {
        /// <summary>
        /// Creates a new instance of this type.
        /// </summary>
        /// <param name="current">The current overlay.</param>
        /// <param name="previous">The previous overlay.</param>
        public OverlayEventArgs(Overlay current, Overlay previous)
        {
            // Previous may be null when no overlay was shown before.
            Current = current;
            Previous = previous;
        }

        /// <summary>
        /// Gets the overlay currently displayed.
        /// </summary>
        public Overlay Current { get; private set; }

        /// <summary>
        /// Gets the overlay displayed before <see cref="Current"/>. Might be <c>null</c>.
        /// </summary>
        public Overlay Previous { get; private set; }
    }
}
