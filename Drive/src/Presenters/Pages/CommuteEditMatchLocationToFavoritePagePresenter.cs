/*
 * Lets the user replace the start or end point of a commute being edited with a nearby favorite.
 * Setup reads the shared CommuteEditInfo from the application model, decides which end is being
 * edited, and takes a position either from the saved device position or from the existing
 * destination. For the saved position it starts a reverse geocode that fills in the destination
 * later. Favorites within 100 meters of a reference position are listed. Tapping a description
 * writes that favorite into CommuteEditInfo and pops back, tapping an icon opens the route
 * planner, and "no thanks" keeps the current destination. Route storage sync is paused while the
 * page is shown.
 */
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model.Interfaces;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Nokia.CALTATO;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages
{
    public class CommuteEditMatchLocationToFavoritePagePresenter : ApplicationPagePresenter
    {
        /// <summary>
        /// Search radius in meters, passed to FavoritesHelper.GetFavoriteInRange by
        /// SetupFavoritesAround.
        /// </summary>
        private const double AROUND_FAVORITES_RANGE_METERS = 100;
        /// <summary>
        /// Timeout given to the reverse geocoder: 5000 ms is 5 seconds.
        /// </summary>
        private const int REVERSE_GEOCODING_TIMEOUT_MS = 5000;

        private ICommuteEditMatchLocationToFavoritePage matchLocationToFavoritePage;
        private IFavoritesService favoritesService;
        private IMyRouteStorageService myRouteStorage;
        private IServiceFactory serviceFactory;
        private IApplicationModel applicationModel;
        private CommuteEditInfo commuteEditInfo;
        /// <summary>
        /// The same list instance is the page's ItemsSource and the source of the index in
        /// OnFavoriteIconTap, so the selected index matches the array copied to
        /// CurrentDestinations.
        /// </summary>
        private List<Destination> favorites;

        /// <summary>
        /// May be null when Setup starts from the saved position, until StartReverseGeoCoding
        /// completes.
        /// </summary>
        private Destination currentDestination;
        private GeoCoordinate currentPostion;
        private bool isStartPoint;


        public override void Setup(FrameworkExtensions.IPage page)
        {
            this.favoritesService = ApplicationContext.Services.FavoritesService;
            this.myRouteStorage = ApplicationContext.Services.MyRouteStorage;
            this.applicationModel = Drive.Model.ApplicationModel.Instance;
            this.serviceFactory = ApplicationContext.Services;
            this.matchLocationToFavoritePage = (ICommuteEditMatchLocationToFavoritePage)page;

            this.matchLocationToFavoritePage.NoThanksButtonClick += OnNoThanksButtonClicked;
            this.matchLocationToFavoritePage.FavoriteDescriptionTap += OnFavoriteDescriptionTap;
            this.matchLocationToFavoritePage.FavoriteIconTap += OnFavoriteIconTap;
            this.matchLocationToFavoritePage.NavigatedFrom += OnNavigatedFrom;
            this.matchLocationToFavoritePage.NavigatedTo += OnNavigatedTo;

            this.commuteEditInfo = this.applicationModel.CommuteEditInfo;
            // Any edit state other than StartPoint is treated as editing the end point.
            this.isStartPoint = this.commuteEditInfo.CurrentEditState == CommuteEditInfo.EditState.StartPoint;
            this.currentDestination = this.isStartPoint ? this.commuteEditInfo.StartPoint : this.commuteEditInfo.EndPoint;

            // The saved position is used when no destination exists yet or the flag asks for it;
            // UpdateItems then gets true, and the geocode later replaces currentDestination and
            // calls UpdateItems again.
            bool useCurrentPosition = this.currentDestination == null || this.commuteEditInfo.UseCurrentPosition;
            if (useCurrentPosition)
            {
                this.currentPostion = this.commuteEditInfo.SavedPosition;
                // The method is async void, so Setup goes on without waiting; the UpdateItems call
                // below can receive a null destination in this branch.
                StartReverseGeoCoding();
            }
            else
            {
                this.currentPostion = this.currentDestination.Position;
            }
            SetupFavoritesAround();
            matchLocationToFavoritePage.UpdateItems(currentDestination, isStartPoint, useCurrentPosition);
        }

        private async void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Sync is disallowed before the running sync is cancelled, and OnNavigatedFrom allows
            // it again when the page is left.
            this.myRouteStorage.IsSyncAllowed = false;
            await this.myRouteStorage.CancelSynchronizeAsync();
            // coming back
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                if (this.matchLocationToFavoritePage.PageState.ContainsKey("currentDestination"))
                {
                    this.currentDestination = this.matchLocationToFavoritePage.PageState["currentDestination"] as Destination;
                }
            }
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            this.myRouteStorage.IsSyncAllowed = true;
            // The destination is stored only when leaving forward, for example to the route
            // planner, so that coming back can restore it.
            if (e.NavigationMode != System.Windows.Navigation.NavigationMode.Back)
            {
                this.matchLocationToFavoritePage.PageState["currentDestination"] = this.currentDestination;
            }
        }

        private void OnFavoriteIconTap(object sender, GestureEventArgs e)
        {
            // The route planner is given the full favorites array plus the tapped favorite's index
            // in it; IndexOf returns -1 if the destination is not in the list.
            this.applicationModel.CurrentDestinations = favorites.ToArray();

            Destination destination = GetDestination(sender);
            this.applicationModel.SelectedDestinationIndex = favorites.IndexOf(destination);
            NavigationHelper.Navigate("/Pages/RoutePlannerPage.xaml");
        }

        private void OnFavoriteDescriptionTap(object sender, GestureEventArgs e)
        {
            // The tapped element's DataContext is the favorite bound to that row.
            Destination destination = GetDestination(sender);
            if (this.isStartPoint)
            {
                this.commuteEditInfo.StartPoint = destination;
                // Choosing a favorite clears the start point's current-position flag; the end
                // point has no such flag.
                this.commuteEditInfo.IsStartPointCurrentPosition = false;
            }
            else
            {
                this.commuteEditInfo.EndPoint = destination;
            }
            // A manually created commute pops back to the edit page, and an existing one pops back
            // to the location page.
            if (this.commuteEditInfo.IsManualCreation)
            {
                NavigationHelper.PopToPage("/Pages/CommuteEditPage.xaml");
            }
            else
            {
                NavigationHelper.PopToPage("/Pages/CommuteEditLocationPage.xaml");
            }
        }

        private void OnNoThanksButtonClicked(object sender, EventArgs e)
        {
            if (this.isStartPoint)
            {
                this.commuteEditInfo.StartPoint = this.currentDestination;
                // Whether the start point came from the current position is recorded before the
                // flag is reset below.
                this.commuteEditInfo.IsStartPointCurrentPosition = this.commuteEditInfo.UseCurrentPosition;
            }
            else
            {
                this.commuteEditInfo.EndPoint = this.currentDestination;
            }
            // The flag is reset so that the next edit does not start from the saved position
            // again.
            this.commuteEditInfo.UseCurrentPosition = false;
            // Manual creation moves forward to the location page, while an existing commute pops
            // back to it.
            if (this.commuteEditInfo.IsManualCreation)
            {
                NavigationHelper.Navigate("/Pages/CommuteEditLocationPage.xaml");
            }
            else
            {
                NavigationHelper.PopToPage("/Pages/CommuteEditLocationPage.xaml");
            }
        }

        private void SetupFavoritesAround()
        {
            GeoCoordinate workingPosition;
            double r = AROUND_FAVORITES_RANGE_METERS;
            // An existing commute searches around its stored start or end coordinates from route
            // storage; manual creation searches around a copy of currentPostion.
            if (!this.commuteEditInfo.IsManualCreation)
            {
                ICommute currentCommuteInfo = this.myRouteStorage.GetCommuteById(this.commuteEditInfo.CommuteId);
                IGeoCoordinates commuteCoordinates = this.commuteEditInfo.CurrentEditState == CommuteEditInfo.EditState.StartPoint ? currentCommuteInfo.Start.Coordinates : currentCommuteInfo.End.Coordinates;
                workingPosition = GeoHelper.ToSystemCoordinates(commuteCoordinates);
            }
            else
            {
                workingPosition = GeoHelper.CloneGeoCoordinate(this.currentPostion);
            }
            this.favorites = FavoritesHelper.GetFavoriteInRange(this.favoritesService, workingPosition, r).ToList();
            this.matchLocationToFavoritePage.ItemsSource = this.favorites;
        }

        private async void StartReverseGeoCoding()
        {
            IReverseGeoCoder reverseGeoCoder = serviceFactory.CreateReverseGeoCoder();
            ReverseGeoCodeResult result = await reverseGeoCoder.ReverseGeoCode(this.commuteEditInfo.SavedPosition, ReverseGeocodingMode.OnlineOffline, REVERSE_GEOCODING_TIMEOUT_MS);
            // If the geocoder returns no destination, an undefined location is built from
            // currentPostion, which equals SavedPosition in this path.
            this.currentDestination = result.Destination ?? FavoritesHelper.GetUndefinedLocation(this.favoritesService, this.currentPostion);
            matchLocationToFavoritePage.UpdateItems(currentDestination, isStartPoint, true);
        }

        private Destination GetDestination(object sender)
        {
            // The result is null when the sender's DataContext is not a Destination.
            FrameworkElement favoriteElement = sender as FrameworkElement;
            return favoriteElement.DataContext as Destination;

        }
    }
}
