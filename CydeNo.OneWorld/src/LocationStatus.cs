namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents location status.
    /// </summary>
    public enum LocationStatus
    {
        /// <summary>
        /// Disabled.
        /// </summary>
        Disabled,

        /// <summary>
        /// No fix.
        /// </summary>
        NoFix,

        /// <summary>
        /// Ready.
        /// </summary>
        Ready,

        /// <summary>
        /// Initializing.
        /// </summary>
        Initializing,

        /// <summary>
        /// No location source is available.
        /// </summary>
        NotAvailable,

        /// <summary>
        /// Same as <see cref="NotAvailable"/>.
        /// </summary>
        Unavailable = NotAvailable,

        /// <summary>
        /// Names of <see cref="Ready"/>: a usable position.
        /// </summary>
        Available = Ready,
        FinePosition = Ready,
        Tracking = Ready,
        Success = Ready,
        ValidSensors = Ready,

        /// <summary>
        /// Names of <see cref="Initializing"/>: a position is being sought.
        /// </summary>
        AcquiringPosition = Initializing,
        Searching = Initializing,
        SearchingSatellite = Initializing,
        Calibrating = Initializing,

        /// <summary>
        /// Names of <see cref="NoFix"/>: positioning runs without a fix.
        /// </summary>
        NoPosition = NoFix,
        NoSatelliteSignal = NoFix,
        RoughPosition = NoFix,
        TemporarilyUnavailable = NoFix,

        /// <summary>
        /// Names of <see cref="NotAvailable"/>: no location source.
        /// </summary>
        OutOfService = NotAvailable,
        InValid = NotAvailable,
        NoSensors = NotAvailable,
        SensorsforPositionNotAvailable = NotAvailable
    }
}
