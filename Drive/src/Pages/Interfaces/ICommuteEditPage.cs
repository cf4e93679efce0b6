namespace Drive.Pages.Interfaces
{
    using System.Windows;
    using Drive.Common.Entities;
    using Drive.Entities;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// CommuteEdit page interface
    /// </summary>
    public interface ICommuteEditPage : IPage
    {
        /// <summary>
        /// Occurs when To button is clicked
        /// </summary>
        event RoutedEventHandler ToButtonClick;

        /// <summary>
        /// Occurs when From button is clicked
        /// </summary>
        event RoutedEventHandler FromButtonClick;

        /// <summary>
        /// Occurs when When button is clicked
        /// </summary>
        event RoutedEventHandler WhenButtonClick;

        /// <summary>
        /// Occurs when save button is clicked
        /// </summary>
        event RoutedEventHandler SaveButtonClick;

        /// <summary>
        /// Occurs when delete button is clicked
        /// </summary>
        event RoutedEventHandler DeleteButtonClick;

        /// <summary>
        /// Occurs when cancel button is clicked
        /// </summary>
        event RoutedEventHandler CancelButtonClick;

        /// <summary>
        /// Occurs when pin to start button is clicked
        /// </summary>
        event RoutedEventHandler PinToStartButtonClick;

        /// <summary>
        /// Gets or sets a value indicating whether button Save is enabled.
        /// </summary>
        bool IsSaveButtonEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether progressbar for commute creation is shown up.
        /// </summary>
        bool ShowCommuteCreationProgress { get; set; }

        /// <summary>
        /// Applies the state where page is ready to update an existing commute
        /// </summary>
        /// <param name="title">The new title text</param>
        void ApplyEditState(string title);

        /// <summary>
        /// Applies the state where page is ready to pin a commute info to start menu
        /// </summary>
        /// <param name="tileInfo">The corresponding info</param>
        void ApplyPinToStartState(MyRouteMenuTileInfo tileInfo);

        /// <summary>
        /// Updates start/end items and time items
        /// </summary>
        /// <param name="commuteEditInfo">The commute edit aggregation</param>
        void UpdateItems(CommuteEditInfo commuteEditInfo);
    }
}
