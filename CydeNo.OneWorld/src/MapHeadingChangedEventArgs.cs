/*
 * Event data carrying a map heading's new value after a change.
 */
using System;

namespace CydeNo.OneWorld
{
    public class MapHeadingChangedEventArgs : EventArgs
    {
        public MapHeadingChangedEventArgs(double newValue)
        {
            NewValue = newValue;
        }

        public double NewValue { get; private set; }
    }
}
