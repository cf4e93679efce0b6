namespace CydeNo.UIComponents.Ads
{
    /// <summary>
    /// Defines the kind of an AdAction
    /// </summary>
    public enum AdActionType
    {
        /// <summary>
        /// What an ad action does.
        /// </summary>
        Web,
        Directions,
        Call
    }
}
