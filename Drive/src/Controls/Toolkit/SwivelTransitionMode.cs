namespace Drive.Controls.Toolkit
{
    /// <summary>
    /// Specifies the rotation created by a SwivelTransition.
    /// </summary>
    public enum SwivelTransitionMode
    {
        /// <summary>
        /// Transition appears full screen.
        /// </summary>
        FullScreenIn,

        /// <summary>
        /// Transition exits full screen.
        /// </summary>
        FullScreenOut,

        /// <summary>
        /// Dives in forward.
        /// </summary>
        ForwardIn,

        /// <summary>
        /// Exits forward.
        /// </summary>
        ForwardOut,

        /// <summary>
        /// Dives in backward.
        /// </summary>
        BackwardIn,

        /// <summary>
        /// Exits backward.
        /// </summary>
        BackwardOut
    }
}
