using System;

namespace CydeNo.OneWorld
{
    /// <summary>
    /// Provides information about the connected sensor and their status.
    /// </summary>
    public class SensorStatusEventArgs : EventArgs
    {
        /// <summary>
        /// Only code in this assembly can create these. Handlers get both values read-only because
        /// the setters are private.
        /// </summary>
        internal SensorStatusEventArgs(LiveSightSensors sensor, SensorStatus status)
        {
            this.Sensor = sensor;
            this.Status = status;
        }

        /// <summary>
        /// Returns a LiveSightSensors enum value identifying the connected sensor.
        /// </summary>
        public LiveSightSensors Sensor { get; private set; }

        /// <summary>
        /// Returns a SensorStatus enum value identifying the sensor's current status.
        /// </summary>
        public SensorStatus Status { get; private set; }
    }
}
