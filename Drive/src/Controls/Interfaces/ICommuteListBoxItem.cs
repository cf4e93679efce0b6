using System;
using System.Windows;
using System.Windows.Input;

namespace Drive.Controls.Interfaces
{
    /// <summary>
    /// Interface for CommuteListBoxItem control
    /// </summary>
    public interface ICommuteListBoxItem
    {
        /// <summary>
        /// Click event
        /// </summary>
        event RoutedEventHandler Click;

        /// <summary>
        /// Tap event
        /// </summary>
        event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// Edit menu item click event
        /// </summary>
        event EventHandler<RoutedEventArgs> EditClick;

        /// <summary>
        /// Delete menu item click event
        /// </summary>
        event EventHandler<RoutedEventArgs> DeleteClick;

        /// <summary>
        /// Menu opened event
        /// </summary>
        event EventHandler<RoutedEventArgs> MenuOpened;

        /// <summary>
        /// Id of the commute
        /// </summary>
        uint CommuteId { get; set; }

        /// <summary>
        /// Commute title
        /// </summary>
        string CommuteTitle { get; set; }

        /// <summary>
        /// Subtitle
        /// </summary>
        string CommuteSubtitle { get; set; }

        /// <summary>
        /// Starts from the current position visibility
        /// </summary>
        Visibility StartsFromCurrentPositionVisibility { get; set; }
    }
}
