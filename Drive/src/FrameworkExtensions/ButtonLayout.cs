namespace Drive.FrameworkExtensions
{
    /// <summary>
    /// Valid layout styles for buttons on an ApplicationBar.
    /// </summary>
    public enum ButtonLayout
    {
        /// <summary>
        /// Buttons are placed side by side in a single row.
        /// </summary>
        Horizontal,
        /// <summary>
        /// Buttons are stacked in a single column.
        /// </summary>
        Vertical 
    }
}
