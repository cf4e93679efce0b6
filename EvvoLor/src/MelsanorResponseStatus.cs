namespace EvvoLor
{
    /// <summary>
    /// None is zero, so a default-initialised status reads as not yet finished.
    /// </summary>
    public enum ScbeResponseStatus
    {
        None = 0,
        /// <summary>
        /// Every other value marks a finished request: Completed on success, otherwise Error,
        /// TimedOut or Aborted.
        /// </summary>
        Completed,
        Error,
        TimedOut,
        Aborted,

        /// <summary>
        /// Names the callers use for the values above.
        /// </summary>
        Success = Completed,
        Successful = Completed,
        Ok = Completed,
        Failure = Error,
        HttpError = Error,
        Timeout = TimedOut,
        Abort = Aborted,
        Cancelled = Aborted,
        OperationInProgress = None,

        /// <summary>
        /// Failures the callers tell apart.
        /// </summary>
        Unauthorized = Aborted + 1,
        AccountUnavailable,
        InvalidOperation,
        Critical
    };
}
