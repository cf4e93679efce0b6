using Drive.Entities;
using Drive.FrameworkExtensions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Drive.Pages
{
    /// <summary>
    /// Offers the favorites for a commute's start or destination; the item tapped carries its favorite as
    /// DataContext.
    /// </summary>
    public partial class CommuteEditMatchLocationToFavoritePage : ApplicationPage, Interfaces.ICommuteEditMatchLocationToFavoritePage
    {
        public event EventHandler NoThanksButtonClick;
        public event EventHandler<GestureEventArgs> FavoriteIconTap;
        public event EventHandler<GestureEventArgs> FavoriteDescriptionTap;

        public IEnumerable<Destination> ItemsSource
        {
            set { FavoritesListBox.ItemsSource = value; }
        }

        public CommuteEditMatchLocationToFavoritePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the location to match; without one the current position is being looked for.
        /// </summary>
        public void UpdateItems(Destination location, bool isStartPoint, bool isCurrentPosition = false)
        {
            LocationTitle.Text = location != null ? location.AddressTitle : "";
            LocationSubtitle.Text = location != null ? location.AddressSubTitle : "";
        }

        private void OnNoThanksButtonClick(object sender, RoutedEventArgs e)
        {
            if (NoThanksButtonClick != null)
                NoThanksButtonClick(this, EventArgs.Empty);
        }

        private void OnFavoriteIconTap(object sender, GestureEventArgs e)
        {
            if (FavoriteIconTap != null)
                FavoriteIconTap(sender, e);
        }

        private void OnFavoriteDescriptionTap(object sender, GestureEventArgs e)
        {
            if (FavoriteDescriptionTap != null)
                FavoriteDescriptionTap(sender, e);
        }
    }
}
