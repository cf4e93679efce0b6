namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Defines the different state for the LocationBar client displayed message and icons.
    /// </summary>
    public enum LocationBarState
    {
        /// <summary>
        /// Position icon and status message shown before any GPS fix has been received.
        /// </summary>
        Initial,
        /// <summary>
        /// A position fix is currently available.
        /// </summary>
        HasGps,
        /// <summary>
        /// A fix was received earlier but has since been lost.
        /// </summary>
        GpsLost,
        /// <summary>
        /// Location is unavailable, so no position can be shown.
        /// </summary>
        Disabled,
    }
}
