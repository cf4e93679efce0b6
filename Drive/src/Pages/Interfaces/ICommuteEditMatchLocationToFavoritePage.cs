namespace Drive.Pages.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Drive.Entities;
    using Drive.FrameworkExtensions;

    /// <summary>
    /// Page interface to allow transfer of location from recents or search location to favorites 
    /// </summary>
    public interface ICommuteEditMatchLocationToFavoritePage : IPage
    {
        /// <summary>
        /// Occurs at click of NoThanks command bar icon or Back key 
        /// </summary>
        event EventHandler NoThanksButtonClick;

        /// <summary>
        /// Occurs when favorite icon is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> FavoriteIconTap;

        /// <summary>
        /// Occurs when favorite description is tapped
        /// </summary>
        event EventHandler<GestureEventArgs> FavoriteDescriptionTap;

        /// <summary>
        /// Sets the data source of the list of favorites
        /// </summary>
        IEnumerable<Destination> ItemsSource { set; }

        /// <summary>
        /// Updates the maneuver panel
        /// </summary>
        /// <param name="location">The start or end point</param>
        /// <param name="isStartPoint">Whether it is start point of end point</param>
        /// <param name="isCurrentPosition">Whether the begin point is current position</param>
        void UpdateItems(Destination location, bool isStartPoint, bool isCurrentPosition = false);
    }
}
