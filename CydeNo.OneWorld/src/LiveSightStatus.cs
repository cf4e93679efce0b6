namespace CydeNo.OneWorld
{
    /// <summary>
    /// Specifies the LiveSight status.
    /// </summary>
    public enum LiveSightStatus
    {
        /// <summary>
        /// LiveSight is stopped.
        /// </summary>
        Stopped,

        /// <summary>
        /// LiveSight is stopping.
        /// </summary>
        Stopping,

        /// <summary>
        /// LiveSight is starting.
        /// </summary>
        Starting,

        /// <summary>
        /// LiveSight is started.
        /// </summary>
        Started,

        /// <summary>
        /// LiveSight is in Map mode.
        /// </summary>
        Map,

        /// <summary>
        /// LiveSight is in LiveSight mode.
        /// </summary>
        LiveSight,

        /// <summary>
        /// LiveSight is starting playback.
        /// </summary>
        PlaybackStarting,

        /// <summary>
        /// LiveSight is in playback.
        /// </summary>
        Playback,

        /// <summary>
        /// LiveSight is resuming.
        /// </summary>
        LiveSightResuming
    }
}
