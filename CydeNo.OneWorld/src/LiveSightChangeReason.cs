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
        Sensor,

        /// <summary>
        /// live sight hidden because its view model was deactivated.
        /// </summary>
        ViewModelDeactivated,

        /// <summary>
        /// live sight double tapped in the application.
        /// </summary>
        AppLiveSightDoubleClick,

        /// <summary>
        /// Same as <see cref="Bubble"/>: opened from outside the map options.
        /// </summary>
        External = Bubble,

        /// <summary>
        /// Same as <see cref="MapOptions"/>: opened by the user's choice.
        /// </summary>
        User = MapOptions,

        /// <summary>
        /// Same as <see cref="MapTapped"/>.
        /// </summary>
        Tap = MapTapped,

        /// <summary>
        /// Same as <see cref="Sensor"/>.
        /// </summary>
        SensorsFailed = Sensor
    }
}
