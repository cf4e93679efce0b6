namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Defines the possible states for the MyRouteDashboardItem
    /// </summary>
    public enum MyRouteDashboardItemState
    {
        /// <summary>
        /// State for normal guidance (no alerts)
        /// </summary>
        Default,

        /// <summary>
        /// Alert for traffic incidents or maneuver that needs user attention
        /// </summary>
        Alert,

        /// <summary>
        /// State for recalculated routes based on best departure time
        /// </summary>
        TrafficAlert,

        /// <summary>
        /// Route is blocked either because traffic or user preferences
        /// </summary>
        Blocked,

        /// <summary>
        /// Indicates the arrival of new track
        /// </summary>
        NewTrack
    }
}
