namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents reverse geo coder mode.
    /// </summary>
    public enum ReverseGeoCoderMode
    {
        /// <summary>
        /// Online mode.
        /// </summary>
        Online = 1,

        /// <summary>
        /// Offline mode.
        /// </summary>
        Offline = 2,

        /// <summary>
        /// Hybrid mode.
        /// </summary>
        Hybrid = 4
    }
}
