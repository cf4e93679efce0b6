/*
 * Event data for a bubble status change: the stage reached, whether it was animated, and the
 * flippable object involved. Close is an alias with the same value as Closed.
 */
using System;

namespace CydeNo.OneWorld
{
    public class InfoBubbleStatusEventArgs : MapHandledEventArgs
    {
        public enum Status
        {
            Opened,
            Closed,
            Opening,
            Closing,
            Close = Closed
        }

        internal InfoBubbleStatusEventArgs(Status status, IFlippable data, bool animated)
        {
            Animated = animated;
            MapObject = data;
            Action = status;
        }

        public Status Action { get; private set; }
        public bool Animated {get; private set;}
        public IFlippable MapObject { get; private set; }
    }
}
