namespace CydeNo.Services.Entities.Place
{
    /// <summary>
    /// One page of results. Offset and Total place Items within the full result set.
    /// </summary>
    public class PaginableCollection<TItems>
    {
        /// <summary>
        /// Total value
        /// </summary>
        public int Total { get; set; }

        /// <summary>
        /// Create link
        /// </summary>
        public CreateLink Create { get; set; }

        /// <summary>
        /// Offset
        /// </summary>
        public int Offset { get; set; }

        /// <summary>
        /// Collection of items
        /// </summary>
        public TItems[] Items { get; set; }

        /// <summary>
        /// Significant URL to the next element
        /// </summary>
        public string Next { get; set; }

        public string SerializedNextRequest { get; set; }
    }
}
