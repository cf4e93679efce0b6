namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for Route Options Preview control.
    /// </summary>
    public interface IRouteOptionsPreview
    {
        /// <summary>
        /// Set the proper state for the ferries icon.
        /// </summary>
        /// <param name="enabled">true: the user has enabled the route option.</param>
        void SetFerriesState(bool enabled);
        /// <summary>
        /// Set the proper state for the highways icon.
        /// </summary>
        /// <param name="enabled">true: the user has enabled the route option.</param>
        void SetHighwaysState(bool enabled);

        /// <summary>
        /// Set the proper state for the rail ferries icon.
        /// </summary>
        /// <param name="enabled">true: the user has enabled the route option.</param>
        void SetRailFerriesState(bool enabled);

        /// <summary>
        /// Set the proper state for the tollroads icon.
        /// </summary>
        /// <param name="enabled">true: the user has enabled the route option.</param>
        void SetTollroadsState(bool enabled);

        /// <summary>
        /// Set the proper state for the tunnels icon.
        /// </summary>
        /// <param name="enabled">true: the user has enabled the route option.</param>
        void SetTunnelsState(bool enabled);

        /// <summary>
        /// Set the proper state for the unpaved roads icon.
        /// </summary>
        /// <param name="enabled">true: the user has enabled the route option.</param>
        void SetUnpavedRoadsState(bool enabled);
    }
}
