namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// Defines widget where an AdAction will appear
    /// </summary>
    public enum AdActionPlacement
    {
        /// <summary>
        /// Where an ad action is placed.
        /// </summary>
        InfoBubbleSecondaryAction,
        MapTeaser,
        ListTeaser,
        PageTeaser
    }
}
