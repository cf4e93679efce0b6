namespace CydeNo.OneWorld
{
    /// <summary>
    /// Specifies the LiveSight change reason.
    /// </summary>
    public enum LiveSightChangeReason
    {
        /// <summary>
        /// Bubble has tapped.
        /// </summary>
        Bubble,

        /// <summary>
        /// Map options has changed.
        /// </summary>
        MapOptions,

        /// <summary>
        /// LiveSight has disabled.
        /// </summary>
        Disabled,

        /// <summary>
        /// Error occured.
        /// </summary>
        Error,

        /// <summary>
        /// Live sight cancelled.
        /// </summary>
        Cancel,

        /// <summary>
        /// map has tapped.
        /// </summary>
        MapTapped,

        /// <summary>
        /// live sight changed by the back key.
        /// </summary>
        Back,

        /// <summary>
        /// live sight changed because a sensor stopped.
        /// </summary>
        Sensor
    }
}
