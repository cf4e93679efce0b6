namespace CydeNo.OneWorld
{
    /// <summary>
    /// Describes info bubble mode.
    /// </summary>
    public enum InfoBubbleMode
    {
        /// <summary>
        /// Normal mode.
        /// </summary>
        Normal,

        /// <summary>
        /// Pan & scan bubble mode.
        /// </summary>
        PanAndScan,

        /// <summary>
        /// Bubble of a collection item.
        /// </summary>
        Collection,

        /// <summary>
        /// Bubble of a reverse geocoded point.
        /// </summary>
        RevGeo
    }
}
