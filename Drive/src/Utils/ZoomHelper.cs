namespace Drive.Utils
{
    /// <summary>
    /// The zoom levels for different viewings
    /// </summary>
    public static class ZoomHelper
    {
        /// <summary>
        /// Levels decrease from Street to Country: 17.415, 11.32404, 8.32228 and 5.32222.
        /// </summary>
        public const double Street = 17.415;
        public const double City = 11.32404;
        public const double State = 8.32228;
        public const double Country = 5.32222;
    }
}
