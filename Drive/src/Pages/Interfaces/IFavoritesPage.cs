namespace Drive.Pages.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Drive.Entities;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Favorites list page view. The presenter chooses a FavoritesPageUIState and passes it to
    /// SetUIState rather than toggling single controls, so one policy decides what is visible. The
    /// rename, delete and pin to start events come from each item's menu. MenuOpened tells which
    /// item the menu belongs to. SaveStateTo and LoadStateFrom keep page instance state across
    /// tombstoning. ShowDialog with an autoCloseTimeMS of 0 leaves the dialog open until it is
    /// closed in some other way. UpdateScrollButtons depends on the current ItemsSource, so call it
    /// after that is set.
    /// </summary>
    public interface IFavoritesPage : IPage
    {
        /// <summary>
        /// Occurs when SyncButton clicked command bar icon is clicked 
        /// </summary>
        event EventHandler SyncButtonClicked;

        /// <summary>
        /// Occurs when favorite icon is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> FavoriteIconTap;

        /// <summary>
        /// Occurs when favorite description is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> FavoriteDescriptionTap;

        /// <summary>
        /// Occurs when a list item's rename is clicked.
        /// </summary>
        event EventHandler<RoutedEventArgs> RenameClicked;

        /// <summary>
        /// Occurs when a list item's delete is clicked.
        /// </summary>
        event EventHandler<RoutedEventArgs> DeleteClicked;

        /// <summary>
        /// Occurs when a list item's pin to start is clicked.
        /// </summary>
        event EventHandler<RoutedEventArgs> PinToStartClicked;

        /// <summary>
        /// Occurs when the "drop up" menu for each list item is opened
        /// </summary>
        event EventHandler<RoutedEventArgs> MenuOpened;

        /// <summary>
        /// Sets the data source of the list of favorites
        /// </summary>
        IEnumerable<Destination> ItemsSource { set; }

        /// <summary>
        /// Saves the page instances state.
        /// </summary>
        /// <param name="state">The state to save to.</param>
        void SaveStateTo(IDictionary<string, object> state);

        /// <summary>
        /// Loads the page instances state.
        /// </summary>
        /// <param name="state">The state to load from.</param>
        void LoadStateFrom(IDictionary<string, object> state);

        /// <summary>
        /// Sets the page UI to a given state. All UI elements affected by the new state is updated to a proper look.
        /// </summary>
        /// <param name="uiState">The new UI state/mode to set.</param>
        /// <param name="favoritesCount">The number of favorites. 
        /// Only used when uiState is <see cref="FavoritesPageUIState.FavoritesShown"/>.</param>
        void SetUIState(FavoritesPageUIState uiState, int favoritesCount = 0);

        /// <summary>
        /// Shows a given dialog.
        /// </summary>
        /// <param name="dialog">The dialog to show.</param>
        /// <param name="autoCloseTimeMS">The time in milliseconds after which the dialog should be closed.</param>
        void ShowDialog(Dialog dialog, int autoCloseTimeMS = 0);

        /// <summary>
        /// Sets the visibility of the sync button. The appearance of the sync button is also affected by this.
        /// </summary>
        /// <param name="visibility">The visibility to set.</param>
        void SetSyncButtonVisibility(System.Windows.Visibility visibility);

        /// <summary>
        /// Updates the scroll buttons. Decides which scroll buttons should be visible/enabled based on the number of items in the ItemsSource property.
        /// </summary>
        void UpdateScrollButtons();
    }
}
