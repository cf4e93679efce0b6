namespace Drive.Entities
{
    /// <summary>
    /// Defines the state of the position icon
    /// </summary>
    public enum PositionIconTrackingMode
    {
        /// <summary>
        /// Position icon does not follow anything 
        /// </summary>
        NotTracking,
        /// <summary>
        /// Position icon follows the guidance position
        /// </summary>
        GuidanceTracking,
        /// <summary>
        /// Position icon follows the current position by MyRoute
        /// </summary>
        AssistanceTracking
    }
}
