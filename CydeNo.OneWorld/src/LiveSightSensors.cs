namespace CydeNo.OneWorld
{
    /// <summary>
    /// Specifies Live Sight Sensors.
    /// </summary>
    public enum LiveSightSensors
    {
        /// <summary>
        /// Device camera.
        /// </summary>
        Camera,

        /// <summary>
        /// Device compass.
        /// </summary>
        Compass,

        /// <summary>
        /// Device positioning resource.
        /// </summary>
        Positioning,

        /// <summary>
        /// Same as <see cref="Positioning"/>.
        /// </summary>
        Gps = Positioning
    }
}
