namespace Drive.Pages.Interfaces
{
    using System.Windows.Input;
    using Drive.Controls;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// CommuteEditLoationPicker page interface
    /// </summary>
    public interface ICommuteEditLocationPickerPage : IPage
    {
        /// <summary>
        /// Gets the scrollable container
        /// </summary>
        ScrollableContainer PageScrollableContainer { get; }

        /// <summary>
        /// Occurs when search item clicked
        /// </summary>
        event System.EventHandler<GestureEventArgs> SearchItemTapped;
        /// <summary>
        /// Occurs when favorites item clicked
        /// </summary>
        event System.EventHandler<GestureEventArgs> FavoritesItemTapped;
        /// <summary>
        /// Occurs when recents item clicked
        /// </summary>
        event System.EventHandler<GestureEventArgs> RecentsItemTapped;
        /// <summary>
        /// Occurs when my position item tapped
        /// </summary>
        event System.EventHandler<GestureEventArgs> MyPositionItemTapped;

        /// <summary>
        /// Disables recents item
        /// </summary>
        void DisableRecentsItem();

        /// <summary>
        /// Disables my postion item
        /// </summary>
        void DisableMyPositionItem();

        /// <summary>
        /// Enables my postion item. Normally the item is enabled when we are under one-box mode (starting as a commute assistant).
        /// </summary>
        void EnableMyPositionItem();
    }
}
