/*
 * Smooths the roll angle (RotationZ) of successive PoseReadings with an exponential moving
 * average. A reading within 100 ms of the previous one is weighted 0.3 against 0.7 for the running
 * value, while the first reading, or one after a longer gap, replaces the value outright.
 * FilteredRoll is NaN until the first non-null reading.
 */
using System;
using Microsoft.Xna.Framework;
using Nokia.CALTATO;
using Windows.Devices.Sensors;

namespace CydeNo.OneWorld.AugmentedReality.Services
{
    class RollFilter
    {
        public double FilteredRoll
        {
            get
            {
                return this.value;
            }
        }

        private ulong timestampMs = 0;

        private double value = double.NaN;

        public void Insert(PoseReading pose)
        {
            if (pose == null)
            {
                return;
            }

            ulong timestampMs = pose.Timestamp;
            double newRoll = pose.RotationZ;

            // A timestamp earlier than the previous one underflows the unsigned difference to a
            // huge value, so it also resets the filter.
            if (double.IsNaN(this.value) || Math.Abs((double)(timestampMs - this.timestampMs)) > 100)
            {
                this.value = newRoll;
            }
            else
            {
                // A running value of 0.0 followed by a reading of 10.0 at +50 ms gives 3.0.
                this.value = 0.7 * this.value + 0.3 * newRoll;
            }

            this.timestampMs = timestampMs;
        }
    }
}
