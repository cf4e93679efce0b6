namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// Defines Teaser spot type
    /// </summary>
    public enum TeaserSpotType
    {
        /// <summary>
        /// Kind of spot where a teaser is shown.
        /// </summary>
        List,
        Map,
    }
}
