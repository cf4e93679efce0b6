namespace Drive.Entities
{
    /// <summary>
    /// Perspective enum used to indicate the current view with respect to the horizontal plane the observer is located on
    /// </summary>
    public enum Perspective
    {
        /// <summary>
        /// Plane view, or plain view (90 degrees angle with respect to the horizontal plane) 
        /// </summary>
        Angle_2D  = 0,

        /// <summary>
        /// View with an angle in between tangent (greater than 45 degrees) with respect to the horizontal plane and perpendicular (90 degrees) 
        /// </summary>
        Angle_3D_ASSISTANCE = 66,

        /// <summary>
        /// View with an angle in between tangent (greater than 45 degrees) with respect to the horizontal plane and perpendicular (90 degrees) 
        /// </summary>
        Angle_3D_GUIDANCE = 75
    }
}
