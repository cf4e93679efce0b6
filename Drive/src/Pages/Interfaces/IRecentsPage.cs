namespace Drive.Pages.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Drive.Entities;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Recents list page view. Item taps are split into icon and description events so each can act
    /// differently. The add/remove, delete and pin to start events come from the menu of the item
    /// whose MenuOpened was raised. SaveStateTo and LoadStateFrom keep page instance state across
    /// tombstoning. UpdateScrollButtons should follow any change to ItemsSource, because the scroll
    /// buttons depend on the item count.
    /// </summary>
    public interface IRecentsPage : IPage
    {
        /// <summary>
        /// Sets the data source of the list of recents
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
        /// Occurs when list item description is tapped
        /// </summary>
        event System.EventHandler<GestureEventArgs> ListItemDescriptionTap;

        /// <summary>
        /// Occurs when list item icon is tapped
        /// </summary>
        event System.EventHandler<GestureEventArgs> ListItemIconTap;

        /// <summary>
        /// Occurs when the "drop up" menu for each list item is opened
        /// </summary>
        event EventHandler<RoutedEventArgs> MenuOpened;

        /// <summary>
        /// Occurs when a list item's add/remove is clicked.
        /// </summary>
        event EventHandler<RoutedEventArgs> AddRemoveClicked;

        /// <summary>
        /// Occurs when a list item's delete is clicked.
        /// </summary>
        event EventHandler<RoutedEventArgs> DeleteClicked;

        /// <summary>
        /// Occurs when a list item's pin to start is clicked.
        /// </summary>
        event EventHandler<RoutedEventArgs> PinToStartClicked;

        /// <summary>
        /// Shows a dialog
        /// </summary>
        /// <param name="dialog">The dialog to show.</param>
        void ShowDialog(Dialog dialog);

        /// <summary>
        /// Updates the scroll buttons.
        /// </summary>
        void UpdateScrollButtons();
    }
}
