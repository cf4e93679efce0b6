using System;
using System.Device.Location;

using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Read-only view of a native safety camera; every property reads the native object when it is
    /// accessed.
    /// </summary>
    public class ManagedSafetySpot
    {
        private readonly ISafetySpot safetySpot;
        
        internal ManagedSafetySpot(ISafetySpot safetySpot)
        {
            this.safetySpot = safetySpot;
        }

        /// <summary>
        /// Gets the center of the camera and also its location.
        /// </summary>
        public GeoCoordinate Center
        {
            // The native coordinate is converted to a new GeoCoordinate on every read.
            get { return safetySpot.Center.ToDeviceGeoCoordinate(); }
        }

        /// <summary>
        /// Gets the heading of driving direction one.
        /// </summary>
        public int Heading1
        {
            // The native heading is cast to int; the same cast is used for Heading2.
            get { return safetySpot.Heading1; }
        }

        /// <summary>
        /// Gets the heading of driving direction two.
        /// </summary>
        public int Heading2
        {
            get { return safetySpot.Heading2; }
        }

        /// <summary>
        /// Gets the driving speed limit in driving direction one.
        /// </summary>
        public int SpeedLimit1
        {
            // The native speed limit is cast to int; the same cast is used for SpeedLimit2.
            get { return safetySpot.SpeedLimit1; }
        }

        /// <summary>
        /// Gets the driving speed limit in driving direction two.
        /// </summary>
        public int SpeedLimit2
        {
            get { return safetySpot.SpeedLimit2; }
        }

        /// <summary>
        /// Gets the type of the safety camera.
        /// </summary>
        public ManagedCameraType Type
        {
            get { return (ManagedCameraType)safetySpot.Type; }
        }
    }

}
