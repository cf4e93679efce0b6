namespace Drive.Presenters.CommonActions
{
    using System.Device.Location;
    using System.Linq;
    using System.Windows;
    using Drive.Entities;
    using Drive.Extensions.Base;
    using Drive.FrameworkExtensions;
    using Drive.Model;
    using Drive.Services;
    using Drive.Services.Interfaces;
    using Drive.Utils;

    /// <summary>
    /// Provides methods for performing actions related to selection of commute locations. 
    /// </summary>
    public class SelectCommuteLocationAction
    {
        /// <summary>
        /// Sets the selected location as CommuteEditInfo's StartPoint/EndPoint.
        /// Returns to the commute edit pages when location is already a favorite, otherwise navigates
        /// to the favorite matching page or to the location edit page.
        /// </summary>
        /// <param name="selectedLocation">New commute start / end point</param>
        public static void SelectLocationAndNavigateNext(Destination selectedLocation)
        {
            // Favourites are read before the start or end point is written, so the favourite check
            // below reflects the stored list and not this edit.
            IFavoritesService favorites = Drive.ApplicationContext.Services.FavoritesService;
            CommuteEditInfo commuteInfo = ApplicationModel.Instance.CommuteEditInfo;

            bool selectedLocationIsFavorite = FavoritesHelper.IsFavorite(favorites, selectedLocation);

            // Any state other than StartPoint, including None, writes the end point.
            if (commuteInfo.CurrentEditState == CommuteEditInfo.EditState.StartPoint)
            {
                commuteInfo.StartPoint = selectedLocation;
                // Choosing an explicit point means the start is no longer the live position, so
                // the flag has to be cleared along with the point.
                commuteInfo.IsStartPointCurrentPosition = false; // reset state of IsStartPointCurrentPosition in CommuteEditInfo if selected point is other than current position
            }
            else
            {
                commuteInfo.EndPoint = selectedLocation;
            }

            if (selectedLocationIsFavorite)
            {
                // A favourite needs no further matching, so the user pops back to whichever page
                // began the edit: the edit page for manual creation, otherwise the location page.
                if (commuteInfo.IsManualCreation)
                {
                    NavigationHelper.PopToPage("/Pages/CommuteEditPage.xaml");
                }
                else
                {
                    NavigationHelper.PopToPage("/Pages/CommuteEditLocationPage.xaml");
                }
            }
            else
            {
                // Radius passed with the selected position when looking for nearby favourites; its
                // unit is whatever FavoritesHelper expects.
                double range = 100;

                var favoritesInRange = FavoritesHelper.GetFavoriteInRange(favorites, selectedLocation.Position, range);
                // A null result and an empty result both count as having no nearby favourite.
                bool favoriteExists = favoritesInRange != null && favoritesInRange.Any();
                // With a favourite nearby the user is offered a match first; otherwise the
                // location is edited as a new point.
                var destination = favoriteExists ? "/Pages/CommuteEditMatchLocationToFavoritePage.xaml" : "/Pages/CommuteEditLocationPage.xaml";

                NavigationHelper.Navigate(destination);
            }
        }
    }
}
