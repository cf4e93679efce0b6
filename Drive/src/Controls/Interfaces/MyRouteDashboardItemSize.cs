namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Defines the size of the dashboard extension control
    /// </summary>
    public enum MyRouteDashboardItemSize
    {
        /// <summary>
        /// The wide version is intended to be shown below the first panel
        /// </summary>
        Wide,

        /// <summary>
        /// The small version is intended to be shown on the right side of the first panel.
        /// </summary>
        Small
    }
}
