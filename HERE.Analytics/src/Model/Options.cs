using System;

namespace HERE.Analytics.Model
{
    /// <summary>
    /// Options for the Analytics event.
    /// </summary>
    internal class Options
    {
        /// <summary>
        /// Context and integrations start non-null, so callers can fill them in without creating
        /// them first. Timestamp stays null until SetTimestamp is called.
        /// </summary>
        public Options()
        {
            EventContext = new EventContext();
            Integrations = new SerializeableDictionary();
        }

        /// <summary>
        /// Gets the time when the event happened.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime? Timestamp { get; private set; }
        /// <summary>
        /// Gets the context in which the event happened.
        /// </summary>
        /// <value>The context.</value>
        public EventContext EventContext { get; private set; }
        /// <summary>
        /// Gets or sets the integrations.
        /// </summary>
        /// <value>The integrations.</value>
        public SerializeableDictionary Integrations { get; set; }

        /// <summary>
        /// Sets the timestamp.
        /// </summary>
        /// <returns>Self reference.</returns>
        /// <param name="timestamp">Timestamp.</param>
        public Options SetTimestamp(DateTime? timestamp)
        {
            // Null is allowed and clears a timestamp that was set earlier.
            Timestamp = timestamp;

            // Returning this lets calls be chained, e.g. new
            // Options().SetTimestamp(t).SetContext(c).
            return this;
        }

        /// <summary>
        /// Sets the context.
        /// </summary>
        /// <returns>Self reference.</returns>
        /// <param name="eventContext">Context.</param>
        public Options SetContext(EventContext eventContext)
        {
            // The value is stored as given, so passing null replaces the default context with
            // null.
            EventContext = eventContext;

            return this;
        }

    }
}
