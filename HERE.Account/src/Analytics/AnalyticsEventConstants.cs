namespace HERE.Account.Analytics
{
    /// <summary>
    /// Represents the analytics event constant class which contains the list of event names
    /// and its corresponding parameter keys which is used to log event.
    /// </summary>
    public class AnalyticsEventConstants
    {
        /// <summary>
        /// Enum for event name
        /// </summary>
        public enum AnalyticsLoggerEvent
        {
            /// <summary>
            /// Event sent when user selected to skip signup,
            /// parameters: IsFtu
            /// </summary>
            HEREMapsSkippedSignUp,
            /// <summary>
            /// Event sent when user completed email sign up,
            /// parameters: IsFtu
            /// </summary>
            HEREMapsEmailSignUp,
            /// <summary>
            /// Event sent when user completed facebook sign up,
            /// parameters: IsFtu
            /// </summary>
            HEREMapsFacebookSignUp,
            /// <summary>
            /// Event sent when user completed HERE sign in,
            /// parameters: IsFtu
            /// </summary>
            HEREMapsSignInWithHERE,
            /// <summary>
            /// Event sent when user completed facebook sign in,
            /// parameters: IsFtu
            /// </summary>
            HEREMapsSignInWithFacebook,
            /// <summary>
            /// Event for tracking migration of collections to the cloud,
            /// parameters: IsFtu
            /// </summary>
            HEREMapsMigrateCollections,
            /// <summary>
            /// Event sent when user declined to continue process of sign in or sign up,
            /// parameters: IsFtu
            /// </summary>
            HEREMapsUserBackedFromUsingAccount,
            /// <summary>
            /// Event for tracking migration start in the cloud,
            /// parameters: IsFtu
            /// </summary>
            HEREMapsMigrationStarted,
            /// <summary>
            /// Event for tracking complete of migration to the cloud,
            /// parameters: MigratedObjectsCount, StartTime, FinishTime, Duration, MigrationId, IsFtu
            /// </summary>
            HEREMapsMigrationCompleted,
            /// <summary>
            /// Event for tracking errors on requests,
            /// parameters: ErrorRequest, ErrorCategory, ErrorCode, StackTrace, IsFtu
            /// </summary>
            HEREMapsRequestError
        }

        /// <summary>
        /// Enum for event parameter name
        /// </summary>
        public enum AnalyticsLoggerParameters
        {
            /// <summary>
            /// The is first time use.
            /// </summary>
            IsFtu,
            /// <summary>
            /// The migrated objects count.
            /// </summary>
            MigratedObjectsCount,
            /// <summary>
            /// The start time.
            /// </summary>
            StartTime,
            /// <summary>
            /// The finish time.
            /// </summary>
            FinishTime,
            /// <summary>
            /// The duration.
            /// </summary>
            Duration,
            /// <summary>
            /// The migration identifier.
            /// </summary>
            MigrationId,
            /// <summary>
            /// The error request.
            /// </summary>
            ErrorRequest,
            /// <summary>
            /// The error category.
            /// </summary>
            ErrorCategory,
            /// <summary>
            /// The error code.
            /// </summary>
            ErrorCode,
            /// <summary>
            /// The error stack trace.
            /// </summary>
            StackTrace
        }
    }
}
