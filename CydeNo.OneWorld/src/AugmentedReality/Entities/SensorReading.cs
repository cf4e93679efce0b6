/*
 * Pairs a generic sensor value with the time it was taken, as an ISensorReading.
 */
using System;
using Microsoft.Devices.Sensors;

namespace CydeNo.OneWorld.AugmentedReality.Entities
{
    internal class SensorReading<T> : ISensorReading
    {
        public T Value
        {
            get;
            set;
        }

        public DateTimeOffset Timestamp
        {
            get;
            set;
        }
    }
}
