/*
 * Drives the page where the user checks and may rename the start or end point of a commute. Setup
 * takes services from the application context and the shared CommuteEditInfo, which carries the
 * commute being edited between the edit pages. On arrival, syncing of stored routes is paused and
 * the destination comes from saved page state after tombstoning, or else from the edit info. A
 * manually created point taken from the saved position is reverse geocoded in the background. OK
 * writes the destination back into the edit info and pops navigation. Leaving the page resumes
 * syncing, cancels geocoding and saves the destination.
 */
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using System;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Windows.Foundation;

namespace Drive.Presenters.Pages
{
    public class CommuteEditLocationPagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Five-second limit passed to every reverse geocoding request.
        /// </summary>
        private const int REVERSE_GEOCODING_TIMEOUT_MS = 5000;

        private ICommuteEditLocationPage commuteEditLocationPage;
        private IFavoritesService favoritesService;
        private IMyRouteStorageService myRouteStorage;  
        private CommuteEditInfo commuteEditInfo;
        private IReverseGeoCoder reverseGeoCoder;
        private Destination currentDestination;
        private GeoCoordinate currentPostion;
        private bool isStartPoint;
        private bool useCurrentPosition;
        private bool hasFavoritesAround;
        private bool currentDestinationNotCurrentPosition;

        public override void Setup(IPage page)
        {
            this.commuteEditLocationPage = (ICommuteEditLocationPage)page;
            this.favoritesService = ApplicationContext.Services.FavoritesService;            
            this.myRouteStorage = ApplicationContext.Services.MyRouteStorage;
            this.reverseGeoCoder = ApplicationContext.Services.CreateReverseGeoCoder();
            
            this.commuteEditLocationPage.OkButtonClick += this.OnOkButtonClicked;
            this.commuteEditLocationPage.LocationButtonClick += this.OnLocationButtonClicked;
            this.commuteEditLocationPage.NameTextBoxKeyUp += this.OnNameTextBoxKeyUp;
            this.commuteEditLocationPage.NavigatedFrom += this.OnNavigatedFrom;
            this.commuteEditLocationPage.NavigatedTo += this.OnNavigatedTo;
            this.commuteEditInfo = ApplicationModel.Instance.CommuteEditInfo;
            this.isStartPoint = this.commuteEditInfo.CurrentEditState == CommuteEditInfo.EditState.StartPoint;                        
        }

        private async void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Syncing stays off until OnNavigatedFrom sets it back, and any sync already running
            // is cancelled and awaited before the destination is read.
            this.myRouteStorage.IsSyncAllowed = false;

            await this.myRouteStorage.CancelSynchronizeAsync();

            if (this.commuteEditLocationPage.ComingBackFromTombstoning)
            {
                // Restores the value that OnNavigatedFrom stored under the same key.
                this.currentDestination = this.commuteEditLocationPage.PageState["currentDestination"] as Destination;
            }
            else
            {
                this.currentDestination = this.isStartPoint ? this.commuteEditInfo.StartPoint : this.commuteEditInfo.EndPoint;                
            }
            // When the start point is flagged as the current position and the start point is being
            // edited, the result is that flag, which is true. In every other case
            // UseCurrentPosition decides.
            this.useCurrentPosition = (this.commuteEditInfo.IsStartPointCurrentPosition && this.isStartPoint) ? this.commuteEditInfo.IsStartPointCurrentPosition : this.commuteEditInfo.UseCurrentPosition;
            // True when there is no destination yet or the point comes from the current position;
            // the page receives it as its third UpdateItems argument.
            this.currentDestinationNotCurrentPosition = (this.currentDestination == null) || this.useCurrentPosition;
            if (this.currentDestinationNotCurrentPosition && this.commuteEditInfo.IsManualCreation)
            {
                this.currentPostion = this.commuteEditInfo.SavedPosition;
                // Not awaited, so its first UpdateItems call with a null destination runs before
                // the UpdateItems call below, and its result replaces both once the lookup ends.
                StartReverseGeoCoding();
            }
            else
            {
                this.currentPostion = currentDestination.Position;
            }
           
            // For an existing commute, the button to match a favorite is enabled only when another
            // favorite lies nearby. It is always disabled during manual creation.
            if (!this.commuteEditInfo.IsManualCreation)
            {
                this.FindFavoritesAround();
                this.commuteEditLocationPage.LocationButtonEnabled = this.hasFavoritesAround;
            }
            else
            {
                this.commuteEditLocationPage.LocationButtonEnabled = false;
            }

            this.commuteEditLocationPage.UpdateItems(this.currentDestination, this.isStartPoint, this.currentDestinationNotCurrentPosition);
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            this.myRouteStorage.IsSyncAllowed = true;

            this.StopReverseGeoCoding();
           
            // A back navigation removes this page, so state is kept only for forward moves, where
            // tombstoning may follow.
            if (e.NavigationMode != NavigationMode.Back)
            {
                this.commuteEditLocationPage.PageState["currentDestination"] = this.currentDestination;
            }
        }

        private void OnNameTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            // Escape is ignored; Enter only hides the keyboard.
            if (e.Key == Key.Escape)
            {
                return;
            }
            if (e.Key == Key.Enter)
            {
                this.commuteEditLocationPage.CloseSoftwareKeyboard();
            }
        }

        private void OnLocationButtonClicked(object sender, RoutedEventArgs e)
        {
            NavigationHelper.Navigate("/Pages/CommuteEditMatchLocationToFavoritePage.xaml");
        }


        private void OnOkButtonClicked(object sender, EventArgs e)
        {
            // A blank name keeps the existing title. A typed name replaces it and clears Type.
            if (!string.IsNullOrWhiteSpace(this.commuteEditLocationPage.NameText))
            {
                this.currentDestination.CustomTitle = this.commuteEditLocationPage.NameText;
                this.currentDestination.Type = string.Empty;
            }
            if (this.isStartPoint)
            {
                this.commuteEditInfo.StartPoint = this.currentDestination;
                // Only the start point records whether it came from the current position.
                this.commuteEditInfo.IsStartPointCurrentPosition = this.useCurrentPosition;
            }
            else
            {
                this.commuteEditInfo.EndPoint = this.currentDestination;
            }
            
            // Manual creation returns straight to the commute edit page and skips the picker pages
            // in between. An existing commute goes back one page.
            if (this.commuteEditInfo.IsManualCreation)
            {
                NavigationHelper.PopToPage("/Pages/CommuteEditPage.xaml");
            }
            else
            {
                NavigationHelper.PopBack();
            }            
        }
        
        private void FindFavoritesAround()
        {
            GeoCoordinate candidateCoordinate;
            // Favorites within 100 metres count as nearby.
            double searchRadiusMeters = 100;
                       
            if (!this.commuteEditInfo.IsManualCreation)
            {
                var commute = this.myRouteStorage.GetCommuteById(this.commuteEditInfo.CommuteId);
                // The stored commute supplies the start or end coordinates, according to the
                // current edit state.
                var geoCoordinates = this.commuteEditInfo.CurrentEditState == CommuteEditInfo.EditState.StartPoint ? commute.Start.Coordinates : commute.End.Coordinates;
                candidateCoordinate = GeoHelper.ToSystemCoordinates(geoCoordinates);
            }
            else
            {
                candidateCoordinate = GeoHelper.CloneGeoCoordinate(this.currentPostion);
            }

            var closeFavorites = FavoritesHelper.GetFavoriteInRange(this.favoritesService, candidateCoordinate, searchRadiusMeters);
            // Excludes the favorite the destination already is, so the result counts only other
            // favorites.
            var filteredFavorites = closeFavorites.Where(x => x.FavoriteId != this.currentDestination.FavoriteId).ToList();
            this.hasFavoritesAround = filteredFavorites != null && filteredFavorites.Count > 0;
        }

        private void StopReverseGeoCoding()
        {
            reverseGeoCoder.CancelAll();
        }

        private async void StartReverseGeoCoding()
        {
            // Clears the shown location while the lookup runs.
            this.commuteEditLocationPage.UpdateItems(null, this.isStartPoint, true);

            var result = await this.reverseGeoCoder.ReverseGeoCode(this.commuteEditInfo.SavedPosition,
                                ReverseGeocodingMode.OnlineOffline, REVERSE_GEOCODING_TIMEOUT_MS);

            // A cancelled request, which StopReverseGeoCoding causes when the page is left,
            // changes nothing. Any other outcome sets the destination, falling back to an
            // undefined location at the position when no destination was found.
            if (result.Error != Nokia.CALTATO.FinderError.RequestCanceled)
            {
                this.currentDestination = result.Destination ?? FavoritesHelper.GetUndefinedLocation(this.favoritesService, this.currentPostion);
                this.commuteEditLocationPage.UpdateItems(this.currentDestination, this.isStartPoint, true);
            }
        }  
    }
}
