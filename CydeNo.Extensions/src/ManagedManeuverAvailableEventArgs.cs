/*
 * Event data for a newly available maneuver; the constructor wraps the library maneuver once, and
 * the protected setter lets subclasses replace it.
 */
using System;
using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    public class ManagedManeuverAvailableEventArgs : EventArgs
    {
        internal ManagedManeuverAvailableEventArgs(IManeuverAvailableArgs args)
        {
            Maneuver = new ManagedManeuver(args.Maneuver);
        }

        public ManagedManeuver Maneuver { get; protected set; }
    }
}
