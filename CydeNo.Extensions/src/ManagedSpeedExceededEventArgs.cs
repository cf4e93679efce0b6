using System;
using System.Device.Location;

using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// The road name and speed are copied at construction, so they stay fixed after the native args
    /// are gone.
    /// </summary>
    public class ManagedSpeedExceededEventArgs : EventArgs
    {
        internal ManagedSpeedExceededEventArgs(ISpeedExceededArgs args)
        {
            RoadName = args.RoadName;
            Speed = args.Speed;
        }

        /// <summary>
        /// Gets the name of the road.
        /// </summary>
        public string RoadName { get; protected set; }

        /// <summary>
        /// Gets the actual driving speed.
        /// </summary>
        public int Speed { get; protected set; }        
    }
}
