namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// Extended content item of a place
    /// </summary>
    public class ExtendedContentItem
    {
        /// <summary>
        /// Display text that shows up in the front UI
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets label.
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// Extended content item
        /// </summary>
        public string[] Value { get; set; }
    }
}
