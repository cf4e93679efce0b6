using System;
using System.Collections.Generic;
using HERE.Analytics.Phone;

namespace Drive.Services.Interfaces
{
    /// <summary>
    /// Interface for HERE Analytics
    /// For further instructions see the adm.readme file
    /// </summary>
    public interface IAnalyticsService : HERE.Analytics.IAnalyticsService
    {
        /// <summary>
        /// Whether the analytics subsystem is logging events.
        /// </summary>
        bool LoggingEnabled { get; set; }

        // start service
        void Start();

        // stop service
        void Stop();

        // activate service (when application in foreground)
        void Activate();

        // deactivate service (when application in background)
        void Deactivate();

        /// <summary>
        /// Determines if an event will be logged
        /// </summary>
        /// <param name="importanceLevel">The importance level of an event with respect to the position of the event</param>
        /// <returns>true if event will be logged, false instead</returns>
        bool IsEventLogged(int importanceLevel);

        /// <summary>
        /// Sends information about an event to the server where it is maintained, recorded, aggregated and analysed. 
        /// </summary>
        /// <param name="eventName">The event name</param>
        /// <param name="importanceLevel">The importance level of an event with respect to the position of the event</param>
        void LogEvent(string eventName, int importanceLevel);

        /// <summary>
        /// Sends information about an event to the server, with one parameter.
        /// </summary>
        /// <param name="eventName">The event name</param>
        /// <param name="importanceLevel">The importance level of an event with respect to the position of the event</param>
        /// <param name="parameterName">The parameter name</param>
        /// <param name="parameterValue">The parameter value</param>
        void LogEvent(string eventName, int importanceLevel, string parameterName, string parameterValue);

        /// <summary>
        /// Sends information about an event to the server, with parameter dictionary.
        /// </summary>
        /// <param name="eventName">The event name</param>
        /// <param name="importanceLevel">The importance level of an event with respect to the position of the event</param>
        /// <param name="parameters">The parameters of the event</param>
        void LogEvent(string eventName, int importanceLevel = 0, Dictionary<string, string> parameters = null);

        /// <summary>
        /// Logs the exception during the application execution.
        /// </summary>
        /// <param name="exception">The caught exception by the application</param>
        void LogError(Exception exception);

        /// <summary>
        /// Launches page for providing location service feedback
        /// </summary>
        void LaunchFeedbackPage(FeedbackConfig config);
    }
}
