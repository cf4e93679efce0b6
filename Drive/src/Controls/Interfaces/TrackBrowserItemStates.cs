namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Possible states of the track browser
    /// </summary>
    public enum TrackBrowserItemStates
    {
        /// <summary>
        /// Default state
        /// </summary>
        Default,
        /// <summary>
        /// Blocked state
        /// </summary>
        Blocked
    }
}
