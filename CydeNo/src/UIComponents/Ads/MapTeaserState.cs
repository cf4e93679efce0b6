namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// Possible states of the teaser
    /// </summary>
    public enum MapTeaserState
    {
        /// <summary>
        /// Display state of the map teaser.
        /// </summary>
        Opened,
        Hidden,
        Closed
    }
}
