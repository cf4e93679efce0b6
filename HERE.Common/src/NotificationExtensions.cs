using System;

namespace HERE.Common
{
    /// <summary>
    /// Contains common extension methods for handling property changes.
    /// </summary>
    public static class NotificationExtensions
    {
        /// <summary>
        /// Safe invocation of custom delegates.
        /// </summary>
        /// <typeparam name="T">Event argument type.</typeparam>
        /// <param name="obj">Instance that owns the event.</param>
        /// <param name="eventToRaise">Event instance on that instance.</param>
        /// <param name="arg">Event argument.</param>
        public static void Notify<T>(this object obj, EventHandler<T> eventToRaise, T arg)
        {
            // An event with no subscribers is null. The delegate arrives as a parameter copy, so
            // an unsubscribe during the call cannot null it here.
            if (eventToRaise != null)
            {
                eventToRaise(obj, arg);
            }
        }

        /// <summary>
        /// Safe invocation of custom delegates, defers creation of event argument until the argument is needed.
        /// </summary>
        /// <typeparam name="T">Event argument type.</typeparam>
        /// <param name="obj">Instance that owns the event.</param>
        /// <param name="eventToRaise">Event instance on that instance.</param>
        /// <param name="arg">Event argument.</param>
        public static void NotifyLazy<T>(this object obj, EventHandler<T> eventToRaise, Func<T> arg)
        {
            if (eventToRaise != null)
            {
                // arg() runs only when there is at least one subscriber, so costly arguments are
                // never built otherwise.
                eventToRaise(obj, arg());
            }
        }

        /// <summary>
        /// Safe invocation of custom delegates.
        /// </summary>
        /// <param name="obj">Instance that owns the event.</param>
        /// <param name="eventToRaise">Event instance on that instance.</param>
        public static void Notify(this object obj, EventHandler eventToRaise)
        {
            if (eventToRaise != null)
            {
                // EventArgs.Empty is shared, so no allocation per raise.
                eventToRaise(obj, EventArgs.Empty);
            }
        }
    }
}
