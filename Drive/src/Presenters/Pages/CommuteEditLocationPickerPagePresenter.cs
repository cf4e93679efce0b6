/*
 * Drives the menu for choosing a commute start or end point by search, favorites, recents or the
 * current position. The title and the meaning of the choice follow the CurrentEditState of the
 * shared CommuteEditInfo. Each arrival clears UseCurrentPosition and disables the recents and
 * my-position items when nothing can be offered. Choosing the current position stores it in the
 * edit info, which the later pages read as SavedPosition.
 */
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Windows.Foundation;

namespace Drive.Presenters.Pages
{
    public class CommuteEditLocationPickerPagePresenter : ApplicationPagePresenter
    {
        private ICommuteEditLocationPickerPage locationPickerPage;
        private IPositioningService positioning;
        private IFavoritesService favorites;
        private CommuteEditInfo commuteEditInfo;
        private bool isStartPointEditMode;

        public override void Setup(IPage page)
        {
            this.locationPickerPage = (ICommuteEditLocationPickerPage)page;
            this.positioning = ApplicationContext.Services.Positioning;
            this.favorites = ApplicationContext.Services.FavoritesService;
            this.commuteEditInfo = ApplicationModel.Instance.CommuteEditInfo;
            
            this.locationPickerPage.NavigatedTo += this.OnNavigatedTo;
            this.locationPickerPage.OrientationChanged += this.OnOrientationChanged;
            this.locationPickerPage.SearchItemTapped += this.OnSearchItemTapped;
            this.locationPickerPage.FavoritesItemTapped += this.OnFavoritesItemTapped;
            this.locationPickerPage.RecentsItemTapped += this.OnRecentsItemTapped;
            this.locationPickerPage.MyPositionItemTapped += this.OnMyPositionItemTapped;
            this.isStartPointEditMode = this.commuteEditInfo.CurrentEditState == CommuteEditInfo.EditState.StartPoint;            
            // The title shows whether the start or the end is being picked.
            this.locationPickerPage.PageScrollableContainer.Title = this.isStartPointEditMode ? Common.Assets.i18n.StringResources.WP_Drive_MyCommute_From_Title : Common.Assets.i18n.StringResources.WP_Drive_MyCommute_To_Title;
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            bool recentsIsEmpty = ApplicationContext.Services.RecentsStorage.IsEmpty();
            // Reset on each arrival, so a point picked by search, favorites or recents is not
            // taken for the current position. Only the my-position tap sets it again.
            this.commuteEditInfo.UseCurrentPosition = false;

            if (recentsIsEmpty)
            {
                this.locationPickerPage.DisableRecentsItem();
            }
            // The position item is disabled when there is no fix or the fix is unknown.
            if (this.positioning.Position == null || this.positioning.Position.IsUnknown)
            {
                this.locationPickerPage.DisableMyPositionItem();
            }
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Passes the new orientation to the scrollable container so its layout follows the
            // device.
            this.locationPickerPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        private void OnSearchItemTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/SearchPage.xaml");
        }

        private void OnFavoritesItemTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/FavoritesPage.xaml");
        }

        private void OnRecentsItemTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/RecentsPage.xaml");
        }

        private void OnMyPositionItemTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {   
            this.commuteEditInfo.SavedPosition = this.positioning.Position;             
            this.commuteEditInfo.UseCurrentPosition = true;
            double searchRadiusMeters = 100;

            // Uses the same 100 metre radius as the location page.
            var closeFavorites = FavoritesHelper.GetFavoriteInRange(this.favorites, this.commuteEditInfo.SavedPosition, searchRadiusMeters);

            // With at least one favorite nearby, the user is first offered a match to it.
            // Otherwise the location page opens directly and reverse geocodes the saved position.
            var nextPageUri = closeFavorites.Any() ? "/Pages/CommuteEditMatchLocationToFavoritePage.xaml" : "/Pages/CommuteEditLocationPage.xaml";
            NavigationHelper.Navigate(nextPageUri);
        }        
    }
}
