namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents map update manager status.
    /// </summary>
    public enum MapUpdateManagerStatus
    {
        /// <summary>
        /// Maps are up to date.
        /// </summary>
        UpToDate,

        /// <summary>
        /// Map update is available.
        /// </summary>
        UpdateAvailable,

        /// <summary>
        /// Map update check failed.
        /// </summary>
        UpdateCheckFailed,

        /// <summary>
        /// Checking for update.
        /// </summary>
        Checking,

        /// <summary>
        /// No check.
        /// </summary>
        NoCheck,

        /// <summary>
        /// Device has no connection for update check.
        /// </summary>
        NoConnectionError
    }
}
