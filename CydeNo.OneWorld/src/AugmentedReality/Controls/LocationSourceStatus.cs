namespace CydeNo.OneWorld.AugmentedReality.Controls
{
    /// <summary>
    /// Location source states that LiveSight checks.
    /// </summary>
    internal static class LocationSourceStatus
    {
        /// <summary>
        /// The location source is on and gives fixes.
        /// </summary>
        public const LocationStatus On = LocationStatus.Ready;
    }
}
