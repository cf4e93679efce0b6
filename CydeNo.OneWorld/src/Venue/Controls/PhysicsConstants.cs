/*
 * Models a flick whose speed decays as speed × Friction^t. From this it gives the time needed to
 * slow to ParkingSpeed, the distance travelled and a matching easing curve.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace CydeNo.OneWorld.Venue.Controls
{
    internal static class PhysicsConstants
    {
        internal static double GetStopTime(Point initialVelocity)
        {
            var speed = Math.Min(Math.Sqrt(initialVelocity.X * initialVelocity.X + initialVelocity.Y * initialVelocity.Y), MotionParameters.MaximumSpeed);

            if (MotionParameters.ParkingSpeed >= speed)
            {
                return 0;
            }

            // Solves speed × 0.2^t = 80 for t; at the 4000 cap, ln(0.02)/ln(0.2) ≈ 2.43.
            return Math.Log(MotionParameters.ParkingSpeed / speed) / Math.Log(MotionParameters.Friction);
        }

        internal static Point GetStopPoint(Point initialVelocity)
        {
            var speed = Math.Sqrt(initialVelocity.X * initialVelocity.X + initialVelocity.Y * initialVelocity.Y);
            var clampedVelocity = initialVelocity;

            // Scaling both components by the same factor caps the speed but keeps the direction.
            if ((speed > MotionParameters.MaximumSpeed) && (speed > 0))
            {
                clampedVelocity.X *= MotionParameters.MaximumSpeed / speed;

                clampedVelocity.Y *= MotionParameters.MaximumSpeed / speed;
            }

            // Integral of the decaying speed up to the stop time: (0.2^2.43 − 1)/ln 0.2 ≈ 0.61, so
            // a flick at 4000 stops about 2440 away.
            var scaleFactor = (Math.Pow(MotionParameters.Friction, GetStopTime(clampedVelocity)) - 1) / Math.Log(MotionParameters.Friction);

            return new Point(clampedVelocity.X * scaleFactor, clampedVelocity.Y * scaleFactor);
        }

        internal static IEasingFunction GetEasingFunction(double stopTime)
        {
            // The exponent is stopTime × ln(Friction), which is negative for any positive stop
            // time, for example about −3.9 for 2.43.
            return new ExponentialEase { Exponent = stopTime * Math.Log(MotionParameters.Friction), EasingMode = EasingMode.EaseIn };
        }
    }
}
