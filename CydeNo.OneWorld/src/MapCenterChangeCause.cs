namespace CydeNo.OneWorld
{
    /// <summary>
    /// Represents map center change cause. 
    /// </summary>
    /// <remarks>
    /// Map center can be changed as a result of gesture, boundary check (trying to pan beyond the beyond the
    /// map boundig box/rectangle), or due to animation such as fling gesture.
    /// </remarks>
    public enum MapCenterChangeCause
    {
        /// <summary>
        /// Drag.
        /// </summary>
        Drag,

        /// <summary>
        /// Pan.
        /// </summary>
        Pan,

        /// <summary>
        /// Boundary and ceter change limit check.
        /// </summary>
        BoundaryCheck,

        /// <summary>
        /// Fling gesture.
        /// </summary>
        Flick,

        /// <summary>
        /// Unknown center change cause. It is a result of code-initiated map transition such as Map.SetView().
        /// </summary>
        Unknown
    }
}
