/*
 * Event data with no payload, signalling a tap on a secondary action.
 */
using System;

namespace CydeNo.OneWorld
{
    public class SecondaryActionTapEventArgs : EventArgs
    {
        public SecondaryActionTapEventArgs()
        {
        }
    }
}
