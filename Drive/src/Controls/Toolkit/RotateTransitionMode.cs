namespace Drive.Controls.Toolkit
{
    /// <summary>
    /// Specifies the rotation created by a RotateTransition.
    /// </summary>
    public enum RotateTransitionMode
    {
        /// <summary>
        /// 90 degree clockwise Transition mode
        /// </summary>
        In90Clockwise,

        /// <summary>
        /// 90 degree counterclockwise Transition mode
        /// </summary>
        In90Counterclockwise,

        /// <summary>
        /// 180 degree clockwise Transition mode
        /// </summary>
        In180Clockwise,

        /// <summary>
        /// 180 degree counterclockwise Transition mode
        /// </summary>
        In180Counterclockwise,

        /// <summary>
        /// 90 degree clockwise Transition mode
        /// </summary>
        Out90Clockwise,

        /// <summary>
        /// 90 degree counterclockwise Transition mode
        /// </summary>
        Out90Counterclockwise,

        /// <summary>
        /// 180 degree clockwise Transition mode
        /// </summary>
        Out180Clockwise,

        /// <summary>
        /// 180 degree counterclockwise Transition mode
        /// </summary>
        Out180Counterclockwise,
    }
}
