namespace Drive.Controls.Toolkit
{
    /// <summary>
    /// Specifies the rotation created by a TurnstileTransition.
    /// </summary>
    public enum TurnstileTransitionMode
    {
        /// <summary>
        /// Transition appears 3D rotating forward.
        /// </summary>
        ForwardIn,

        /// <summary>
        /// Transition exits 3D rotating forward.
        /// </summary>
        ForwardOut,

        /// <summary>
        /// Transition appears 3D rotating backward.
        /// </summary>
        BackwardIn,

        /// <summary>
        /// Transition exits 3D rotating backward.
        /// </summary>
        BackwardOut
    }
}
