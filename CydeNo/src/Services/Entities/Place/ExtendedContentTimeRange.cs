namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Schedule for content time
    /// </summary>
    public class ExtendedContentTimeRange
    {
        /// <summary>
        /// Start of the range
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// End of the range
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// Day
        /// </summary>
        public string Day { get; set; }
    }
}
