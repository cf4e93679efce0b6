namespace CydeNo.OneWorld.ImageService
{
    using System.Windows;

    /// <summary>
    /// A class surrogating an icon.
    /// </summary>
    internal class LocalFile : FileSource
    {
        /// <summary>
        /// Used only by ToString.
        /// </summary>
        private readonly string cacheId;
        private readonly byte[] content;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalFile"/> class.
        /// </summary>
        /// <param name="info">The underlying icon.</param>
        public LocalFile(Nokia.CALTATO.IconInfo info)
        {
            this.cacheId = info.Url;
            // When the icon has no content, content stays null and RequestData raises DataChanged
            // with null.
            this.content = info.IsContentAvailable ? info.GetContent() : null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalFile"/> class.
        /// </summary>
        /// <param name="data">The raw data.</param>
        /// <param name="cacheId">The cacheId which is used as backdrop.</param>
        public LocalFile(byte[] data, string cacheId)
        {
            this.cacheId = cacheId;
            this.content = data;
        }

        /// <summary>
        /// Gets the raw payload data.
        /// </summary>
        public override byte[] Data
        {
            get
            {
                return this.content;
            }
        }

        /// <summary>
        /// Raises a DataChanged event.
        /// </summary>
        public override void RequestData()
        {
            this.RaiseDataChanged(this.content);
        }

        /// <summary>
        /// Gets a string representation of the file.
        /// </summary>
        /// <returns>The string representation.</returns>
        public override string ToString()
        {
            return string.Format(
                "LocalFile: IsContentAvailable: {0}, cacheID {1}",
                this.content != null,
                this.cacheId);
        }
    }
}
