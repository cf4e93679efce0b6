using System;
using System.Collections.Generic;
using HERE.Analytics;

namespace HERE.Account.Analytics
{
    /// <summary>
    /// AnalyticsLogger is a standard library wrapper for AnalyticsService that provides a default set of
    /// event arguments for at-source. These events arguments include arguments applicable to all events and
    /// standardized platform-specific event arguments.
    /// 
    /// This class as well provides several convenient utilities for setting up globally enabled event
    /// arguments.
    /// </summary>
    public class AnalyticsLogger
    {
        private const int AppEventImportanceLevel = 2;
        private readonly IAnalyticsService _analyticsService;
        private readonly IFtuService _ftuService;
        public string CurrentPage { get; set; }

        public AnalyticsLogger(IAnalyticsService analyticsService, IFtuService ftuService)
        {
            _analyticsService = analyticsService;
            _ftuService = ftuService;
        }

        /// <summary>
        /// Method for logging specific event with its parameter values.
        /// The order of data to be passed needs to be in sequence with the event parameters list defined.
        /// For eg: 
        /// HEREMapsMigrationCompleted event parameters list are:
        /// MigratedObjectsCount
        /// StartTime
        /// FinishTime
        /// Duration
        /// MigrationId
        /// 
        /// and data that needs to be passed is int migratedObjectsCount, DateTime startTime,
        /// DateTime finishTime, double duration, Guid migrationId
        /// 
        /// So, while logging event, one needs to make sure to pass to data in sequence as below
        /// LogEvent(AnalyticsLoggerEvent.HEREMapsMigrationCompleted, migratedObjectsCount, 
        /// startTime, finishTime, duration, migrationId);
        ///
        /// It works this way because we need to need to make sure
        /// that the parameter names defined in enum should be pre-defined in analytics service
        /// so this required a managed list of parameter names as described in Analytics Event Constants.
        /// </summary>
        /// <param name="ev">Event name.</param>
        /// <param name="data">Data and Parameter name.</param>
        public void LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent ev, params object[] data)
        {
            // Every failure inside, including a short data array or a null analytics service, is
            // swallowed so that logging never breaks the calling flow; such events are silently
            // dropped.
            try
            {
                var parameters = new Dictionary<string, object>();
                var analyticsEvent = new AnalyticsEvent
                {
                    Type = AnalyticsEvent.EventType.ApplicationEvent,
                    CurrentScreen = CurrentPage,
                    EventId = ev.ToString(),
                    HereKind = "AppUsage"
                };

                // Only these two events read from data; all other events ignore it and carry just
                // IsFtu. Keys come from the enum names, so renaming an enum member changes the key
                // sent.
                switch (ev)
                {
                    case AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsMigrationCompleted:
                        // Indexes are positional: HEREMapsMigrationCompleted needs at least five
                        // values in the order MigratedObjectsCount, StartTime, FinishTime,
                        // Duration, MigrationId, or the IndexOutOfRangeException drops the event.
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.MigratedObjectsCount.ToString(), data[0]);
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.StartTime.ToString(), data[1]);
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.FinishTime.ToString(), data[2]);
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.Duration.ToString(), data[3]);
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.MigrationId.ToString(), data[4]);
                        break;
                    case AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsRequestError:
                        // HEREMapsRequestError needs at least four values in the order
                        // ErrorRequest, ErrorCategory, ErrorCode, StackTrace; extra values are
                        // ignored.
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.ErrorRequest.ToString(), data[0]);
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.ErrorCategory.ToString(), data[1]);
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.ErrorCode.ToString(), data[2]);
                        parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.StackTrace.ToString(), data[3]);
                        break;
                    default:
                        break;
                }

                // The FTU service is optional; without it the event is sent with no IsFtu
                // parameter.
                if (_ftuService != null)
                {
                    parameters.Add(AnalyticsEventConstants.AnalyticsLoggerParameters.IsFtu.ToString(), _ftuService.IsFirstTimeUse);
                }

                analyticsEvent.Parameters = parameters;

                // Every event from this logger is recorded at importance level 2.
                _analyticsService.RecordEvent(analyticsEvent, AppEventImportanceLevel);
            }
            catch (Exception)
            {
            }
        }
    }
}
