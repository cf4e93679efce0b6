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
        Unavailable = NotAvailable
    }
}
