namespace CydeNo.OneWorld
{
    /// <summary>
    /// Specifies sensor status.
    /// </summary>
    public enum SensorStatus
    {
        /// <summary>
        /// Waiting.
        /// </summary>
        Waiting,

        /// <summary>
        /// Ready.
        /// </summary>
        Ready,

        /// <summary>
        /// Error.
        /// </summary>
        Error,

        /// <summary>
        /// Operating.
        /// </summary>
        Operating,

        /// <summary>
        /// Disabled.
        /// </summary>
        Disabled,

        /// <summary>
        /// Same as <see cref="Operating"/>.
        /// </summary>
        Available = Operating,

        /// <summary>
        /// Same as <see cref="Disabled"/>.
        /// </summary>
        Unavailable = Disabled,

        /// <summary>
        /// Same as <see cref="Error"/>.
        /// </summary>
        Failed = Error
    }
}
