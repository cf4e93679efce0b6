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
        PanAndScan
    }
}
