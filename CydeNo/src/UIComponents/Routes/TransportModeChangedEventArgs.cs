// --------------------------------------------------------------------------
// <summary>
// Arguments to change transport mode event.
// </summary>
// --------------------------------------------------------------------------

namespace CydeNo.UIComponents.Routes
{
    using System;
    using static RouteEngines.RouteProvider;

    /// <summary>
    /// Arguments to change transport mode event.
    /// </summary>
    public class TransportModeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction and read-only, so every handler of one event sees the same mode.
        /// </summary>
        private readonly TransportMode mode;

        /// <summary>
        /// Initializes a new instance of the <see cref="TransportModeChangedEventArgs" /> class.
        /// </summary>
        /// <param name="mode">The transport mode.</param>
        public TransportModeChangedEventArgs(TransportMode mode)
        {
            this.mode = mode;
        }

        /// <summary>
        /// Gets the transport mode.
        /// </summary>
        /// <value>
        /// The transport mode.
        /// </value>
        public TransportMode TransportMode
        {
            get { return this.mode; }
        }
    }
}
