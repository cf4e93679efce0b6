namespace CydeNo.OneWorld
{
    /// <summary>
    /// Describes line cap style.
    /// </summary>
    public enum LineCapStyle
    {
        /// <summary>
        /// A simple cut-off.
        /// </summary>
        ButtCap,

        /// <summary>
        /// A cut-off with near butt cap style equally applied on both ends, with extra line width value per cut-off.
        /// </summary>
        SquareCap,

        /// <summary>
        /// A cut-off with a half-circle marked by the radius equal to half of the line width.
        /// </summary>
        RoundCap
    }
}
