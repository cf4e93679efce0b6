namespace Drive.Pages.Interfaces
{
    using System;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// DestinationPicker page interface
    /// </summary>
    public interface IDestinationPickerPage : IPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Occurs when search item clicked
        /// </summary>
        event EventHandler<EventArgs> SearchItemTapped;
        /// <summary>
        /// Occurs when favorites item clicked
        /// </summary>
        event EventHandler<EventArgs> FavoritesItemTapped;
        /// <summary>
        /// Occurs when recents item clicked
        /// </summary>
        event EventHandler<EventArgs> RecentsItemTapped;
        /// <summary>
        /// Occurs when From Map item clicked
        /// </summary>
        event EventHandler<EventArgs> FromMapItemTapped;

        /// <summary>
        /// Disables recents item
        /// </summary>
        void DisableRecentsItem();
    }
}
