namespace Drive.Entities
{
    /// <summary>
    /// Defines the state of the map center
    /// </summary>
    public enum MapTrackingMode
    {
        /// <summary>
        /// Map follows the guidance position icon to the position where it was on navigation start.
        /// </summary>
        TrackGuidance,
        /// <summary>
        /// Map follows the current position after the start of navigation.
        /// </summary>
        TrackPosition,
        /// <summary>
        /// Map does not follow anything 
        /// </summary>
        NotTracking
    }
}
