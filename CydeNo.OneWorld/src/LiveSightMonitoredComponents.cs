namespace CydeNo.OneWorld
{
    using System;

    /// <summary>
    /// Identifies a monitored component. LiveSight requires compass, positioning and camera
    /// to be running all the time. These monitored conditions will span multiple MonitorCondition
    /// implementations.
    /// </summary>
    [Flags]
    internal enum LiveSightMonitoredComponents
    {
        /// <summary>
        /// None of the components have been specified. Therefore no component will be monitored.
        /// </summary>
        None = 0,

        /// <summary>
        /// Device compass.
        /// </summary>
        Compass = 1,

        /// <summary>
        /// Device camera.
        /// </summary>
        Camera = 2,

        /// <summary>
        /// Positioning resources.
        /// </summary>
        Positioning = 4,

        /// <summary>
        /// Viewport Zoom level.
        /// </summary>
        ZoomLevel = 8,
        
        /// <summary>
        /// LiveSight has a defined size.
        /// </summary>
        Size = 16,

        /// <summary>
        /// All components will be monitored.
        /// </summary>
        All = Compass | Camera | Positioning | ZoomLevel | Size
    }
}
