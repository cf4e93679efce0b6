namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Valid screen resolutions for Windows Phone.
    /// </summary>
    public enum ScreenResolution
    {
        /// <summary>
        /// 480x800 pixel resolution.
        /// </summary>
        WVGA,
        /// <summary>
        /// 768x1280 pixel resolution.
        /// </summary>
        WXGA,
        /// <summary>
        /// 720x1280 pixel resolution.
        /// </summary>
        HD720p,
        /// <summary>
        /// 1080x1920 pixel resolution.
        /// </summary>
        HD1080p,
        /// <summary>
        /// 480x800 pixel resolution, suitable for 7-inch screens.
        /// </summary>
        CHAKRA,
        /// <summary>
        /// 540x960 pixel resolution, suitable for 7-inch screens.
        /// </summary>
        QHD
    }
}
