/*
 * Flick physics: the initial speed is capped at 4000, then decays geometrically by the friction
 * factor 0.2 per time unit until it reaches the parking speed of 80. GetStopTime solves
 * speed·0.2^t = 80. For speed 4000, t = ln(0.02)/ln(0.2) ≈ 2.43. GetStopPoint integrates the
 * decaying velocity: displacement = v·(0.2^t − 1)/ln 0.2 ≈ v·0.609, so about 2436 for 4000.
 * GetEasingFunction gives an ease-out exponent of t·1.609, about 3.91 here, so the motion follows
 * the same decay curve.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Resources;

namespace Drive.Controls.Toolkit
{
    internal static class MotionParameters
    {
        public static double MaximumSpeed
        {
            get
            {
                return 4 * 1000.0;
            }
        }

        public static double ParkingSpeed
        {
            get
            {
                return 80;
            }
        }

        public static double Friction
        {
            get
            {
                return .2;
            }
        }
    }

    internal static class PhysicsConstants
    {
        internal static double GetStopTime(Point initialVelocity)
        {
            double speed = Math.Min(
                Math.Sqrt((initialVelocity.X * initialVelocity.X) + (initialVelocity.Y * initialVelocity.Y)),
                MotionParameters.MaximumSpeed);

            // At or below parking speed the stop time is 0, which makes GetStopPoint return the
            // origin.
            if (MotionParameters.ParkingSpeed >= speed)
            {
                return 0;
            }
            return Math.Log(MotionParameters.ParkingSpeed / speed) / Math.Log(MotionParameters.Friction);
        }

        internal static Point GetStopPoint(Point initialVelocity)
        {
            double norm = Math.Sqrt((initialVelocity.X * initialVelocity.X) + (initialVelocity.Y * initialVelocity.Y));
            Point cappedInitialVelocity = initialVelocity;

            // The velocity is scaled onto the cap while keeping its direction. For (6000, 0) the
            // capped velocity is (4000, 0).
            if (norm > MotionParameters.MaximumSpeed && norm > 0)
            {
                cappedInitialVelocity.X *= MotionParameters.MaximumSpeed / norm;
                cappedInitialVelocity.Y *= MotionParameters.MaximumSpeed / norm;
            }

            double stopFactor = (Math.Pow(MotionParameters.Friction, GetStopTime(cappedInitialVelocity)) - 1) /
                                Math.Log(MotionParameters.Friction);
            return new Point(cappedInitialVelocity.X * stopFactor, cappedInitialVelocity.Y * stopFactor);
        }

        internal static IEasingFunction GetEasingFunction(double stopTime)
        {
            return
                new ExponentialEase
                    {
                        Exponent = -(stopTime) * Math.Log(MotionParameters.Friction),
                        EasingMode = EasingMode.EaseOut
                    };
        }
    }
}
