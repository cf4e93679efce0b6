namespace Drive.Controls
{
    /// <summary>
    /// Interface for TrafficControl in the application.
    /// </summary>
    public interface ITrafficControl
    {
        /// <summary>
        /// Gets or sets the selected event.
        /// </summary>
        TrafficIncidentPanoramaItem TrafficEvent { get; set; }

        /// <summary>
        /// Indicating whether the drawer is open or not
        /// </summary>
        bool IsDrawerOpen { get ; }

        /// <summary>
        /// Set the drawer to be open
        /// </summary>
        void OpenDrawer();

        /// <summary>
        /// Set the drawer to be closed
        /// </summary>
        /// <param name="fullyClose">Is the drawer fully close</param>
        void CloseDrawer(bool fullyClose = false);

        /// <summary>
        /// The Drawer's visible height
        /// </summary>
        double DrawerVisibleHeight { get; }

    }
}
