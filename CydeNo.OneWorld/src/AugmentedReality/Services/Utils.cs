/*
 * Static math and conversion helpers for the augmented-reality services. They build an ellipse
 * outline as screen points, convert and wrap angles, clamp map pitch and zoom, and produce
 * millisecond timestamps. They also map page orientation to a four-value orientation enum and
 * transpose sizes to match. The methods are independent apart from a few internal calls, such as
 * SizeAtOrientation using IsPortraitOrientation and ClampMapPitch using MapPitch.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Controls;
using Nokia.CALTATO;
using Point = Windows.Foundation.Point;

namespace CydeNo.OneWorld.AugmentedReality.Services
{
    internal class Utils
    {
        public const double MaxMapPitch = 75;
        public const double HalfPi = Math.PI / 2;
        public const double TwoPi = Math.PI * 2;
        static readonly DateTime UnixEpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public enum Orientation // didn't use 0 to avoid default-per-memset invalid value
        {
            Zero = 1,
            Ninety = 2,
            OneEighty = 3,
            TwoSeventy = 4
        }

        /// <summary>
        /// Returns pointCount+1 points around center, the last one back at the start angle, with
        /// horizontal semi-axis a and vertical semi-axis b*cos(pitch), pitch in radians; infinite
        /// or non-positive axes give an empty list.
        /// </summary>
        static public IList<Point> Ellipse(Point center, float a, float b, float pitch)
        {
            IList<Point> arr = new List<Point>();
            if (Single.IsInfinity(a) || a <= 0.0f || Single.IsInfinity(b) || b <= 0.0f) 
                return arr;

            // At least 28 points, more for large ellipses: a=400 gives 60, a=100 gives 28.
            int pointCount = (int)Math.Max(28, Math.Max(a, b) * 0.15);//constant based on dancing point requirements on screen
            float angleStep = (float)((2.0f * System.Math.PI) / pointCount);
            float newA, newB, t;

            // At pitch 0 the vertical semi-axis is b; at pi/2 it collapses to 0 and the outline
            // flattens into a line.
            newA = (float)(b * Math.Cos(pitch));
            newB = a;//don't use b when pitch = pi/2
            float cosAngleStep = (float)System.Math.Cos(angleStep);
            float sinAngleStep = (float)System.Math.Sin(angleStep);
            float lcosAngle = 1.0f, lsinAngle = 0.0f; // last/current cosAngle and sinAngle

            // An allocation failure yields an empty list instead of an exception.
            try { ((List<Point>)arr).Capacity = pointCount; }
            catch (ArgumentOutOfRangeException) { return arr; }
            catch (OutOfMemoryException) { return arr; }


            double x = newB * lcosAngle;
            double y = newA * lsinAngle;
            arr.Add(new Point(center.X + x,center.Y + y));

            for (uint i = 0; i < pointCount; i++)
            {
                // Rotates the previous (cos, sin) pair by one step with the angle-sum formulas,
                // avoiding a Cos and Sin call per point; rounding drift builds up over the loop.
                t = cosAngleStep * lcosAngle - sinAngleStep * lsinAngle;
                lsinAngle = sinAngleStep * lcosAngle + cosAngleStep * lsinAngle;
                lcosAngle = t;

                x = newB * lcosAngle;
                y = newA * lsinAngle;
                arr.Add(new Point(center.X + x, center.Y + y));
            }
            return arr;
        }

        static public double ToRadians(double degree) { return degree * (Math.PI / 180); }
        static public float ToRadians(float degree) { return degree * (float)(Math.PI / 180); }
        static public double ToDegrees(double radians) { return radians * (180 / Math.PI); }
        static public float ToDegrees(float radians) { return radians * (float)(180 / Math.PI); }

        static public float MapPitch(IPoseReading pose)
        {
            // RotationX is in radians: a reading of -pi/2 gives 0 and a reading of 0 gives 90.
            return ToDegrees((float)pose.RotationX) + 90.0f;
        }

        static public float ClampMapPitch(float mapPitch)
        {
            // Limits pitch to 0..75 degrees.
            return Math.Max(0.0f, Math.Min((float)Utils.MaxMapPitch, mapPitch));
        }

        static public float ClampMapPitch(IPoseReading pose)
        {
            return ClampMapPitch(MapPitch(pose));
        }

        /// <summary>
        /// Limits zoom to 0..20.
        /// </summary>
        static public float ClampMapZoomLevel(float zoomLevel)
        {
            if (zoomLevel < 0.0f)
                zoomLevel = 0.0f;
            else if (zoomLevel > 20.0f)
                zoomLevel = 20.0f;
            return zoomLevel;
        }

        /// <summary>
        /// Returns toDeg shifted by one full turn when needed, so that moving from fromDeg takes at
        /// most 180 degrees. From 350 to 10 the difference of -340 is below -180, so 370 is
        /// returned.
        /// </summary>
        static public float ShortestRotation(float fromDeg, float toDeg)
        {
            float newDeg = toDeg - fromDeg;
            if (newDeg > 180.0f)
                toDeg = toDeg - 360.0f;
            else if (newDeg < -180.0f)
                toDeg = toDeg + 360.0f;
            return toDeg;
        }

        static public ulong ToArTimestamp(DateTimeOffset t)
        {
            // Milliseconds from the Unix epoch. Math.Abs makes pre-1970 times positive too, and
            // Convert.ToUInt64 rounds off the fraction.
            return Convert.ToUInt64(Math.Abs((t.ToUniversalTime() - UnixEpochStart.ToUniversalTime()).TotalMilliseconds));
        }

        static public double Lerp(double a, double b, double p)
        {
            return a + p * (b - a);
        }

        static public float WrapAngleTo2Pi(float rad)
        {
            // C# % keeps the sign of the dividend, so a negative remainder is shifted up: -pi/2
            // becomes 3pi/2.
            float ret = rad % (float)TwoPi; // clamp to TwoPi
            if (ret < 0.0f) ret += (float)TwoPi;
            return ret;
        }

        static public double WrapAngleTo2Pi(double rad)
        {
            double ret = rad % TwoPi; // clamp to TwoPi
            if (ret < 0.0f) ret += TwoPi;
            return ret;
        }

        static public bool IsPortraitOrientation(Orientation orientation)
        {
            return orientation == Orientation.Zero || orientation == Orientation.OneEighty;
        }

        /// <summary>
        /// LandscapeLeft maps to TwoSeventy and LandscapeRight to Ninety; None and any unlisted
        /// value fall back to Zero.
        /// </summary>
        static public Orientation ToArOrientation(PageOrientation o)
        {
            Orientation ret = Orientation.Zero;
            switch (o)
            {
                default:
                case PageOrientation.None:
                case PageOrientation.Portrait:
                case PageOrientation.PortraitUp:
                    ret = Orientation.Zero;
                    break;

                case PageOrientation.Landscape:
                case PageOrientation.LandscapeLeft:
                    ret = Orientation.TwoSeventy;
                    break;

                case PageOrientation.LandscapeRight:
                    ret = Orientation.Ninety;
                    break;

                case PageOrientation.PortraitDown:
                    ret = Orientation.OneEighty;
                    break;
            }

            return ret;
        }

        static public Size TransposeSize(Size s) { return new Size() { Width = s.Height, Height = s.Width }; }

        static public Size SizeAtOrientation(Size portraitSize, Orientation orientation)
        {
            if (IsPortraitOrientation(orientation))
                return portraitSize;
            else
                return TransposeSize(portraitSize);
        }

        /// <summary>
        /// Swaps width and height only when the two orientations differ between portrait and
        /// landscape: 480x800 at Zero asked for Ninety gives 800x480.
        /// </summary>
        static public Size SizeAtOrientation(Size initialSize, Orientation initialOrientation, Orientation orientation)
        {
            if (IsPortraitOrientation(orientation) != IsPortraitOrientation(initialOrientation)) 
                return TransposeSize(initialSize);
            else
                return initialSize;
        }

        /// <summary>
        /// Zero and any unlisted value give 0.
        /// </summary>
        static public int OrientationToDegrees(Orientation o)
        {
            int ret = 0;
            switch (o)
            {
                case Orientation.Ninety:
                    ret = 90;
                    break;

                case Orientation.OneEighty:
                    ret = 180;
                    break;

                case Orientation.TwoSeventy:
                    ret = 270;
                    break;
            }
            return ret;
        }

        static public ScreenSize CreateScreenSize(Size s)
        {
            // Convert rounds each dimension and throws OverflowException when the result is
            // negative or beyond the target type; the two methods below do the same for 16-bit
            // ranges.
            return new ScreenSize() { Width = Convert.ToUInt32(s.Width), Height = Convert.ToUInt32(s.Height) };
        }

        static public Vector2us CreateVector2us(Size s)
        {
            return new Vector2us() { x = Convert.ToUInt16(s.Width), y = Convert.ToUInt16(s.Height) };
        }

        static public Vector2s CreateVector2s(Size s)
        {
            return new Vector2s() { x = Convert.ToInt16(s.Width), y = Convert.ToInt16(s.Height) };
        }
    }
}
