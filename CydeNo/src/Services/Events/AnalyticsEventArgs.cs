using System.Collections.Generic;
using System.Windows.Threading;
using CydeNo.Services.Analytics;

namespace CydeNo.Services.Events
{
    /// <summary>
    /// Custom event that is created and sent as an event args parameter when triggering a HAC event.
    /// </summary>
    public class AnalyticsEventArgs
        : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the AnalyticsEventArgs class.
        /// </summary>
        public AnalyticsEventArgs(Dictionary<object, object> data)
        {
            // EventType starts as None until the sender sets it; the parameter dictionary is
            // stored as passed, including null.
            this.EventType = AnalyticsService.HACActivity.None;
            this.CustomParameters = data;
        }

        /// <summary>
        /// Gets the collection of custom parameters that were sent as part of the event.
        /// </summary>
        public Dictionary<object, object> CustomParameters { get; private set; }

        /// <summary>
        /// Gets or sets the type of the event sent from the HAC button.
        /// </summary>
        public AnalyticsService.HACActivity EventType { get; set; }

        /// <summary>
        /// Gets or sets a PageName event value that identifies the context in which the event was fired.
        /// This is mainly used to identify the user's Engagement with the application (usage statistic).
        /// </summary>
        public string PageName { get; set; }

        /// <summary>
        /// Gets or sets the activity of the event.
        /// </summary>
        public string Activity { get; set; }
    }
}
