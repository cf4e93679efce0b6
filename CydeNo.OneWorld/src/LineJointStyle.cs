namespace CydeNo.OneWorld
{
    /// <summary>
    /// Describes line joint style.
    /// </summary>
    public enum LineJointStyle
    {
        /// <summary>
        /// Joined line segments are extended from their outside edges.
        /// </summary>
        MiterJoint,

        /// <summary>
        /// Joined line segments are cut back to the width of the narrower line.
        /// </summary>
        BevelJoint,

        /// <summary>
        /// Joined line segments are rounded at the joins, using a radius equal to half the line width.
        /// </summary>
        RoundJoint
    }
}
