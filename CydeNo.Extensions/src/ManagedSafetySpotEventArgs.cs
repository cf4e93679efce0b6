using System;
using System.Device.Location;

using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Copies the distance and wraps the spot once at construction, so the values stay fixed after
    /// the native args are gone.
    /// </summary>
    public class ManagedSafetySpotEventArgs : EventArgs
    {
        internal ManagedSafetySpotEventArgs(ISafetySpotArgs args)
        {
            Distance = args.Distance;
            // This wrapper is made once here, unlike wrappers that are made again on every read.
            SafetySpot = new ManagedSafetySpot(args.SafetySpot);
        }

        /// <summary>
        /// Gets the distance to the next safety spot.
        /// </summary>
        public int Distance { get; protected set; }

        /// <summary>
        /// Gets the next safety spot.       
        /// </summary>
        public ManagedSafetySpot SafetySpot { get; protected set; }       
    }
}
