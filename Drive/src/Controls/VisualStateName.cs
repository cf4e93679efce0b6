namespace Drive.Controls
{
    /// <summary>
    /// Names of the visual states of the menu tiles.
    /// </summary>
    public static class VisualStateName
    {
        /// <summary>
        /// The tile shows its live content.
        /// </summary>
        public const string ContentVisible = "ContentVisible";

        /// <summary>
        /// The tile shows its icon.
        /// </summary>
        public const string IconVisible = "IconVisible";
    }
}
