namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// A menu tile. IsEnabled sets whether it is active, while CanBeEnabled controls whether
    /// activation is possible at all.
    /// </summary>
    public interface IMenuTile
    {
        /// <summary>
        /// Toggles the activation state of the tile (and its instruction label).
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        /// Disables the control when set to false.
        /// </summary>
        bool CanBeEnabled { get; set; }

        // Whether the menu is being displayed in landscape mode
        bool IsLandscape { set; }
    }
}
