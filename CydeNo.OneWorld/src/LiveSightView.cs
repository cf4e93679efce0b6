namespace CydeNo.OneWorld
{
    /// <summary>
    /// Specifies current LiveSight view.
    /// </summary>
    public enum LiveSightView
    {
        /// <summary>
        /// Before tilt to up: guide mode.
        /// </summary>
        TiltedDown,

        /// <summary>
        /// After tilt to up: POI mode. 
        /// </summary>
        TiltedUp,

        /// <summary>
        /// In 2D playback view.
        /// </summary>
        Playback,

        /// <summary>
        /// Same as <see cref="Playback"/>.
        /// </summary>
        PlayBack = Playback
    }
}
