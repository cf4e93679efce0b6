namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents location data source.
    /// </summary>
    public enum LocationDataSource
    {
        /// <summary>
        /// Geo watcher.
        /// </summary>
        GeoWatcher,

        /// <summary>
        /// Simulator.
        /// </summary>
        Simulator,

        /// <summary>
        /// Keeps the data source already in use.
        /// </summary>
        PreserveExisting
    }
}
