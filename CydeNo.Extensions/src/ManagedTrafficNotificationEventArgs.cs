using System;

using Nokia.CALTATO;

namespace CydeNo.Extensions
{
    /// <summary>
    /// Each read goes to the wrapped native args; TrafficEvent builds a new wrapper on every
    /// access.
    /// </summary>
    public class ManagedTrafficNotificationEventArgs : EventArgs
    {
        private readonly ITrafficNotificationArgs args;

        internal ManagedTrafficNotificationEventArgs(ITrafficNotificationArgs args)
        {
            this.args = args;
        }

        /// <summary>
        /// Gets the distance to the traffic notification, in centimeters.
        /// </summary>
        public int Distance
        {
            // The value is in centimeters, so 250 m is 25000.
            get { return args.Distance; }
        }

        /// <summary>
        /// Gets the traffic event for the notification.
        /// </summary>
        public ManagedTrafficEvent TrafficEvent
        {
            get { return new ManagedTrafficEvent(args.TrafficEvent); }
        }

        /// <summary>
        /// Gets the notification type.
        /// </summary>
        public int Type
        {
            // The native notification type is passed through as a plain int.
            get { return args.Type; }
        }
    }
}
