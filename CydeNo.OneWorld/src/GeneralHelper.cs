/*
 * Small static helpers for converting Unix time, filling arrays, and packing colours into ARGB
 * integers.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;

namespace CydeNo.OneWorld
{
    class GeneralHelper
    {
        internal static DateTime TimeFromUnixTimestamp(uint unixTimestamp) 
        {
            DateTime time = new DateTime(1970, 1, 1);
            // Seconds since 1970 multiplied by 10,000,000 ticks per second. The long cast stops a
            // uint up to 4,294,967,295 from overflowing, and the result has Unspecified kind.
            long ticks = unixTimestamp * (long)10000000;
            return new DateTime(time.Ticks + ticks);
        }

        internal static T[] CreateAndFillArray<T>(int size, T fillValue)
        {
            var result = new T[size];
            for (int i = 0; i < result.Length; ++i)
            {
                result[i] = fillValue;
            }

            return result;
        }

        internal static int ColorToInt32(System.Windows.Media.Color color)
        {
            // Packs the colour as 0xAARRGGBB, so any alpha of 128 or more gives a negative int;
            // opaque white, for example, gives -1.
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B);
        }
    }
}
