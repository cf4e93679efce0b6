namespace Drive.Pages.Interfaces
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Drive.Entities;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// CommuteEditLocation page interface
    /// </summary>
    public interface ICommuteEditLocationPage : IPage
    {
        /// <summary>
        /// Occurs when OK button clicked
        /// </summary>
        event RoutedEventHandler OkButtonClick;

        /// <summary>
        /// Occurs when location button clicked
        /// </summary>
        event RoutedEventHandler LocationButtonClick;

        /// <summary>
        /// Occurs when name text box's message enter key up
        /// </summary>
        event EventHandler<KeyEventArgs> NameTextBoxKeyUp;

        /// <summary>
        /// Gets or sets the input name
        /// </summary>
        string NameText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not the location button is enabled
        /// </summary>
        bool LocationButtonEnabled { get; set; }

        /// <summary>
        /// Close software keyboard
        /// </summary>
        void CloseSoftwareKeyboard();

        /// <summary>
        /// Updates ManeouverItem and LocationButtonItem
        /// </summary>
        /// <param name="destination">The destination</param>
        /// <param name="isStartPoint">Whether it is start point of end point</param>
        /// <param name="isCurrentPosition">Whether the begin point is current position</param>
        void UpdateItems(Destination destination, bool isStartPoint, bool isCurrentPosition = false);
    }
}
