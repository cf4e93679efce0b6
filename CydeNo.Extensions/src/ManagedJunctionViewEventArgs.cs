/*
 * Event data for a junction view; the constructor wraps the landscape and portrait images from the
 * library arguments in ManagedIcon objects once, at construction.
 */
using System;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedJunctionViewEventArgs : EventArgs
    {
        internal ManagedJunctionViewEventArgs(IJunctionViewArgs args)
        {
            LandscapeView = new ManagedIcon(args.LandscapeView);
            PortraitView = new ManagedIcon(args.PortraitView);
        }

        public ManagedIcon LandscapeView { get; protected set; }

        public ManagedIcon PortraitView { get; protected set; }
    }
}
