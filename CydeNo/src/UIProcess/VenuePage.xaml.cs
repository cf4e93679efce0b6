namespace CydeNo.UIProcess
{
    using MapControl = CydeNo.UIComponents.MapControl;
    using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;
    using i18n;
    using Navigation;
    using Navigation.Commands;
    using Navigation.Controls;
    using Navigation.Controls.InfoBubble;
    using Navigation.Controls.UIPrimitives;
    using Navigation.Helpers;
    using OneWorld.Venue.Controls.InfoBubbles;
    using OneWorld.Venue.ViewModels;
    using Services;
    using Services.Analytics;
    using System;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Shell;
    using OneWorld;
    using OneWorld.Venue.Dto;
    using OneWorld.Venue.Controls;
    using System.Device.Location;
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Services.Entities.Place;
    using Commands;
    using UIComponents.LiveSight;
    using Services.Events;
    using System.Windows.Threading;
    using System.ComponentModel;
    using UIComponents;
    using UIComponents.Helper;
    using UIComponents.InfoBubble.Data;
    using UIComponents.Venue.Helpers;
    using ViewModels;

    /// <summary>
    /// Map page used for indoor venue display.
    /// </summary>
    public sealed partial class VenuePage : MapListPage
    {
        #region Constants
        internal const string PageUrl = "/CydeNo;component/UIProcess/VenuePage.xaml";
        #endregion

        #region Fields
        private readonly BuildingCollection layerModel;
        private readonly Pivot pivot;
        private BuildingViewModel buildingModel;
        private BindableApplicationBarIconButton filterButton;
        private bool backFromFilter;
        private Category categoryFilterTemp;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates new instance of <see cref="VenuePage"/>
        /// </summary>
        public VenuePage()
        {
            // Builds the page only; the selected building is read now, and again when the page
            // loads, because the venue layer may not have chosen a building yet when the page is
            // constructed.
            this.InitializeComponent();
            this.LayoutRoot.FlowDirection = OneWorld.ScreenHelper.FlowDirection;
            AddFilterButton();
            // The base page reads ExpandableComponent, so it has to be set before any base logic
            // that uses it runs.
            ExpandableComponent = this.ExpComp;
            // This can be null if BodyContent is ever something other than a Pivot;
            // GetStateMessage and RestoreTombstone both check for null before use.
            pivot = ExpComp.BodyContent as Pivot;
            Loaded += OnVenuePageLoaded;
            this.layerModel = MapService.Current.MapControl.Layers.VenueLayer.BuildingCollection;
            // buildingModel is kept only when the selected building already has its Building
            // loaded. If not, it stays null and is filled in by OnVenuePageLoaded or
            // OnVenueSelected.
            if (this.layerModel != null && this.layerModel.SelectedBuilding != null
                && this.layerModel.SelectedBuilding.Building != null)
            {
                buildingModel = this.layerModel.SelectedBuilding;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the margins to apply for the floor control so that it is placed over the selected building.
        /// </summary>
        public Thickness FloorControlMargin
        {
            get
            {
                // The floor control sits 50 px above the middle of the visible map. With a map 800
                // high and a hidden bottom margin of 200, the top margin is (800 - 200) / 2 - 50 =
                // 250.
                var parentHeight = MapService.Current.MapControl.ActualHeight;
                var hiddenMapMarginBottom = MapService.Current.MapControl.HiddenMapMarginBottom;
                return new Thickness(
                    0,
                    ((parentHeight - hiddenMapMarginBottom) / 2) - 50,
                    0,
                    0);
            }
        }

        /// <summary>
        /// Gets the id of the state of the page.
        /// </summary>
        protected override string PageTombStoneId
        {
            get
            {
                return "/Venue";
            }
        }

        /// <summary>
        /// Gets the address of the page.
        /// </summary>
        protected override string PageUri
        {
            get
            {
                return VenuePage.PageUrl;
            }
        }
        #endregion

        // Protected methods
        /// <summary>
        /// Executes logic for page navigation.
        /// </summary>
        /// <param name="args">
        /// The navigation event arguments.
        /// </param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs args)
        {
            // Search keeps its saved state only when there is no SearchPage in the back stack; if
            // there is one, the persisted search is cleared.
            var searchContextChangeCommand = this.ExpandableComponent.SearchAppBarMenuItem.Command as ContextChangeCommand;
            if (searchContextChangeCommand != null)
            {
                searchContextChangeCommand.ClearPersistedState =
                            Application.Current.IsPageInBackStack("/CydeNo;component/UIProcess/SearchPage.xaml");
            }

            var placesContextChangeCommand = this.ExpandableComponent.PlacesAppBarMenuItem.Command as ContextChangeCommand;
            if (placesContextChangeCommand != null)
            {
                placesContextChangeCommand.ClearBackStack = true;
            }
            // Neither the page nor the layer has a building. Unless a venue selection is still
            // pending, the page leaves as soon as it loads. GoBack cannot run from inside
            // OnNavigatedTo, so the exit waits for Loaded. The base OnNavigatedTo is skipped on
            // this path.
            if (buildingModel == null || this.layerModel.SelectedBuilding == null)
            {
                // A venue link names the building to select ("/Venue?buildingId=...").
                var venueMessage = NavigationMessage.Current as VenueNavigationMessage;
                if (venueMessage != null && this.layerModel.SelectedBuilding == null)
                {
                    MapService.Current.VenueWrapper.SelectBuilding(venueMessage.BuildingId);
                }

                if (!MapService.Current.VenueWrapper.IsWaitingForVenueSelection && this.layerModel.SelectedBuilding == null)
                {
                    // No building is selected: once the page is loaded,
                    // call 'ExitPage' to go back.
                    RoutedEventHandler loaded = null;
                    loaded = (s, e) =>
                             {
                                 // The handler unhooks itself so ExitPage runs only once, even if
                                 // Loaded fires again.
                                 Loaded -= loaded;
                                 this.ExitPage();
                             };

                    Loaded += loaded;
                    NavigationMessage.Current = null;
                    return;
                }
            }

            // Any bubble carried in the incoming message is dropped before the base page applies
            // map state, so no old bubble is shown again.
            VenuePage.RemoveInfoBubbleData(NavigationMessage.Current);

            base.OnNavigatedTo(args);

            if (args.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                MapService.Current.IsMapTracking = false;
            }

            if (buildingModel != null && buildingModel.SearchVisibility == Visibility.Visible)
            {
                // Deferred so the focus and open state set in ShowFilter are applied after the
                // page has finished navigating and laying out.
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(ShowFilter);
            }

            if (this.layerModel != null && this.layerModel.SelectedBuilding != null)
            {
                this.layerModel.FloorsVisibility = Visibility.Visible;

                VenueNavigationMessage message = NavigationMessage as VenueNavigationMessage;
                if (message != null && !string.IsNullOrEmpty(message.BuildingId))
                {
                    // The building bubble is shown only when no bubble is open, or the open one is
                    // already a building bubble, and only on the navigation that brought this page
                    // up. An open space or facility bubble is never replaced.
                    if (!MapService.Current.MapControl.IsInfoBubbleOpen
                        || MapService.Current.MapControl.InfoBubbleData is BuildingInfoBubbleData)
                    {
                        if (args.IsNavigationInitiator)
                        {
                            this.layerModel.SelectedBuilding.ShowInfoBubble();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Executes the logic for after page is exited.
        /// </summary>
        /// <param name="args">
        /// The navigation event arguments.
        /// </param>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs args)
        {
            // The bubble is closed only when going back. On forward navigation it stays, so the
            // next page or a later return can still use it.
            if (args.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                MapService.Current.CloseInfoBubble(false);
            }

            base.OnNavigatedFrom(args);

            // When the page navigates to another VenuePage, this instance is taken off the back
            // stack so venue pages do not pile up.
            if (args.Uri.OriginalString.StartsWith(VenuePage.PageUrl))
            {
                // Force remove the venue page from the stack.
                Application.Current.GetRootFrame().RemoveBackEntry();
            }
        }

        /// <summary>
        /// Handles back key press
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Back closes the open overlays one layer at a time: search, then the category list,
            // then the floor selector. Each of these cancels the navigation.
            if (buildingModel != null && buildingModel.SearchVisibility == Visibility.Visible)
            {
                // backFromFilter tells HideFilter, which the SearchVisibility change triggers, to
                // reopen the expandable component instead of collapsing it.
                backFromFilter = true;
                this.buildingModel.SearchVisibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else if (buildingModel != null && buildingModel.CategoriesListVisibility == Visibility.Visible)
            {
                backFromFilter = true;
                this.buildingModel.CategoriesListVisibility = Visibility.Collapsed;
                this.ExpComp.ApplicationBar.IsVisible = true;
                e.Cancel = true;
            }
            else if (FacilityFloorSelectorGrid.Visibility == Visibility.Visible)
            {
                // DataContext is cleared so OnFacilityFloorSelectorTap cannot act on a facility
                // chosen earlier.
                FacilityFloorSelectorGrid.DataContext = null;
                FacilityFloorSelectorGrid.Visibility = Visibility.Collapsed;
                e.Cancel = true;
            }
            else if (!this.NavigationService.BackStack.Any() && Application.Current is App)
            {
                Application.Current.SetMainAsRoot();
                e.Cancel = true;
            }

            base.OnBackKeyPress(e);
        }

        /// <summary>
        /// Registers event handlers.
        /// </summary>
        protected override void BindEvents()
        {
            base.BindEvents();

            MapControl mapControl = MapService.Current.MapControl;
            // layerModel is dereferenced here without a null check, so BindEvents assumes the
            // venue layer has a BuildingCollection.
            this.layerModel.PropertyChanged += this.OnBuildingsViewModelPropertyChanged;
            mapControl.LiveSight.IsVisibleChanging += this.OnIsLiveSightIsVisibleChanging;

            // The building subscription is made only if a building was known at bind time. A
            // building found later through OnVenueSelected is not subscribed here.
            if (buildingModel != null)
            {
                this.buildingModel.PropertyChanged += this.OnSelectedBuildingPropertyChanged;
            }

            mapControl.ZoomLevelChanged += this.OnMapZoomChanged;
            mapControl.CenterChanged += this.OnMapCenterChanged;
            this.ExpandableComponent.OpenAnimationStarted += this.OnExpCompIsOpenAnimationStarted;
        }

        /// <summary>
        /// Unregisters event handlers.
        /// </summary>
        protected override void UnbindEvents()
        {
            base.UnbindEvents();

            MapControl mapControl = MapService.Current.MapControl;

            // This must stay the mirror of BindEvents. It can run twice, from the SelectedBuilding
            // change and from Cleanup; removing a handler that is not attached does nothing.
            this.layerModel.PropertyChanged -= this.OnBuildingsViewModelPropertyChanged;
            mapControl.LiveSight.IsVisibleChanging -= this.OnIsLiveSightIsVisibleChanging;

            if (buildingModel != null)
            {
                this.buildingModel.PropertyChanged -= this.OnSelectedBuildingPropertyChanged;
            }

            mapControl.ZoomLevelChanged -= this.OnMapZoomChanged;
            mapControl.CenterChanged -= this.OnMapCenterChanged;
            this.ExpandableComponent.OpenAnimationStarted -= OnExpCompIsOpenAnimationStarted;
        }

        /// <summary>
        /// Sets the map state to the requested settings.
        /// </summary>
        /// <param name="applyBubbleData">
        /// true if the information bubble data has to be applied, otherwise false.
        /// </param>
        protected override void ApplyMapState(bool applyBubbleData = true)
        {
            base.ApplyMapState(applyBubbleData);

            // The type is matched by exact name, so subclasses such as VenueNavigationMessage do
            // not reset the filter. This path assumes buildingModel is not null.
            if (NavigationMessage != null && NavigationMessage.GetType().Name == "MapListNavigationMessage")
            {
                //collapse filter from list if filter view is open when navigating from SearchPageViewModel
                buildingModel.SearchVisibility = Visibility.Collapsed;
                HideFilter();

                //reset current navigation messege to default 
                NavigationMessage = null;
            }
        }

        /// <summary>
        /// Returns the navigation message that is needed to restore the current state of the page.
        /// </summary>
        /// <returns>
        /// The navigation message.
        /// </returns>
        protected override NavigationMessage GetStateMessage()
        {
            // Without a loaded building there is nothing to restore, and no state message is
            // saved.
            if (buildingModel == null || buildingModel.Building == null)
            {
                return null;
            }

            return new VenueNavigationMessage(
                                buildingModel.Building.Id,
                                buildingModel.SelectedSpace,
                                buildingModel.SelectedSpace != null ? buildingModel.SelectedSpace.Center : null,
                                CategoriesHelper.Current.GetCategory(buildingModel.CategoryFilter),
                                pivot != null ? pivot.SelectedIndex : 0,
                                ExpComp != null ? ExpComp.SaveState() : null);
        }

        protected override void ClearState()
        {
            // The stored default map state is reused when it exists, so any fields CopyTo leaves
            // alone are kept. Whichever message results always has its bubble removed.
            var defaultStateMswg = Storage.GetState() as MapNavigationMessage;
            var nmsg = new DefaultMapNavigationMessage(MapService.Current.IsDefaultPosition);

            if (defaultStateMswg != null)
            {
                nmsg.CopyTo(defaultStateMswg, false);
            }
            else
            {
                defaultStateMswg = nmsg;
            }

            defaultStateMswg.InfoBubbleData = null;
            Storage.SetState(defaultStateMswg);
        }

        /// <summary>
        /// Restores the selected building, the category filter and the selected space to the values encoded in the tombstone file.
        /// </summary>
        protected override void RestoreTombstone()
        {
            // The incoming message is captured before it is replaced by the tombstoned one. A
            // plain map-list message coming in wins over the saved venue state and closes the
            // search.
            MapListNavigationMessage msg = NavigationMessage as MapListNavigationMessage;
            this.NavigationMessage = Storage.GetTombstoneValue<object>(this.PageTombStoneId + NavigationMessageTombStoneId, null) as NavigationMessage;
            var venueMsg = this.NavigationMessage as VenueNavigationMessage;

            if (venueMsg == null)
            {
                return;
            }

            if (msg != null && !(msg is VenueNavigationMessage))
            {
                msg.CopyTo(venueMsg);
                if (buildingModel != null)
                {
                    buildingModel.SearchVisibility = Visibility.Collapsed;
                    HideFilter();
                }
            }

            if (this.pivot != null)
            {
                this.pivot.SelectedIndex = venueMsg.SelectedPivotIndex;
            }

            if (buildingModel != null)
            {
                categoryFilterTemp = null;
                if (buildingModel.CategoryFilter == null)
                {
                    // Assumes the tombstoned message has a SelectedCategory. A filter already set
                    // on the building is never overwritten.
                    buildingModel.CategoryFilter = venueMsg.SelectedCategory.Id;
                }
            }
            else
            {
                // There is no building yet, so the category waits in categoryFilterTemp until
                // OnVenueSelected applies it.
                categoryFilterTemp = venueMsg.SelectedCategory;
            }
        }

        /// <summary>
        /// Handles information bubble tap events.
        /// </summary>
        /// <param name="sender">
        /// Sender of the event.
        /// </param>
        /// <param name="args">
        /// The event arguments.
        /// </param>
        protected async override void OnInfoBubbleTapped(object sender, InfoBubbleTapEventArgs args)
        {
            if (args != null)
            {
                // A tap on a facility bubble only closes it. Building and space bubbles are turned
                // into place bubbles, so the base handler opens the normal place details.
                if (args.InfoBubbleData is FacilityInfoBubbleData)
                {
                    await MapService.Current.CloseInfoBubble(false);
                }
                else
                {
                    if (args.InfoBubbleData is BuildingInfoBubbleData)
                    {
                        // Building bubbles are keyed by the building id, with no marker image.
                        args.InfoBubbleData = this.GetPlaceInfoBubbleData(args.InfoBubbleData as BuildingInfoBubbleData);
                    }

                    if (args.InfoBubbleData is SpaceInfoBubbleData)
                    {
                        args.InfoBubbleData = this.GetPlaceInfoBubbleData(args.InfoBubbleData as SpaceInfoBubbleData);
                    }

                    base.OnInfoBubbleTapped(sender, args);
                }
            }
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        protected override void Cleanup()
        {
            base.Cleanup();

            this.UnbindEvents();

            // The building is unselected only if this page still owns the current selection, so a
            // building chosen elsewhere in the meantime is left alone.
            if (this.buildingModel == MapService.Current.MapControl.Layers.VenueLayer.BuildingCollection.SelectedBuilding)
            {
                MapService.Current.MapControl.Layers.VenueLayer.UnselectBuilding(true);
            }

            if (this.buildingModel != null)
            {
                this.buildingModel.ReleaseLoadingStateTimer();
            }

            MapService.Current.CloseInfoBubble(false);
        }

        // Private methods

        /// <summary>
        /// Removes the information bubble data.
        /// </summary>
        /// <param name="navigationMessage">
        /// The navigation message.
        /// </param>
        private static void RemoveInfoBubbleData(NavigationMessage navigationMessage)
        {
            MapNavigationMessage mapNavigationMessage = navigationMessage as MapNavigationMessage;
            if (mapNavigationMessage != null)
            {
                mapNavigationMessage.InfoBubbleData = null;
            }
        }

        /// <summary>
        /// Gets the place info bubble data.
        /// </summary>
        /// <param name="infoBubble">Information bubble data.</param>
        /// <returns>PlaceInfoBubbleData structure.</returns>
        private PlaceInfoBubbleData GetPlaceInfoBubbleData(BuildingInfoBubbleData infoBubble)
        {
            SearchResult place = DataHelper.ToSearchResult(infoBubble.Building);
            var settings = MapService.Current.MapControl.Settings;
            var placeInfoBubbleData = new PlaceInfoBubbleData(infoBubble.Building.Id, place, null, settings);
            placeInfoBubbleData.Location = infoBubble.Location;
            placeInfoBubbleData.Title = infoBubble.Title;
            placeInfoBubbleData.MarkerImage = null;
            return placeInfoBubbleData;
        }

        /// <summary>
        /// Gets the place info bubble data.
        /// </summary>
        /// <param name="infoBubble">Space bubble shown.</param>
        /// <returns>Info bubble of place.</returns>
        private PlaceInfoBubbleData GetPlaceInfoBubbleData(SpaceInfoBubbleData infoBubble)
        {
            Building building = this.layerModel.SelectedBuilding.Building;
            // The space is turned into a place under the selected building's id and bounding box.
            // This assumes a building is still selected.
            SearchResult place = DataHelper.ToSearchResult(infoBubble.Space, building.Id, building.BoundingBox);
            var settings = MapService.Current.MapControl.Settings;
            var placeInfoBubbleData = new PlaceInfoBubbleData(place.Id, place, null, settings);
            placeInfoBubbleData.Location = infoBubble.Location;
            placeInfoBubbleData.Title = infoBubble.Title;
            placeInfoBubbleData.MarkerImage = null;
            return placeInfoBubbleData;
        }

        /// <summary>
        /// Invokes after map center is changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void OnMapCenterChanged(object sender, CydeNo.OneWorld.MapCenterChangedEventArgs e)
        {
            if (this.buildingModel != null)
            {
                // The loading state depends on what part of the map is in view, so it is checked
                // again on every pan and zoom.
                this.buildingModel.UpdateLoadingState();
            }
        }

        /// <summary>
        /// Invokes after map zoom is changed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void OnMapZoomChanged(object sender, MapZoomLevelChangedEventArgs e)
        {
            if (this.buildingModel != null)
            {
                this.buildingModel.UpdateLoadingState();
            }
        }

        /// <summary>
        /// Adds filter button to application bar if it doesn't exist yet.
        /// </summary>
        private void AddFilterButton()
        {
            // The filter button is added only inside the full app host. When it is not added,
            // filterButton stays null, and OnPivotSelectionChanged dereferences it.
            if (Application.Current is App)
            {
                this.filterButton = new BindableApplicationBarIconButton()
                                    {
                                        IconUri = new Uri("/Images/icons/appbar.filter.png", UriKind.Relative),
                                        Text = AppResources.MENU_ITEM_FILTER,
                                        Command = new GenericCommand(this.OnFilterButtonClicked)
                                    };

                this.ExpComp.ApplicationBar.Buttons.Add(this.filterButton);
            }
        }

        /// <summary>
        /// Hides the search interface and performs some cleanup.
        /// </summary>
        private void HideFilter()
        {
            // Clearing the filter resets FilteredSpaces before the directory is shown again.
            buildingModel.Filter = string.Empty;

            if (this.backFromFilter)
            {
                this.backFromFilter = false;
                this.ExpComp.SetOpen(true, true, false, false, false, true);
            }
            else
            {
                this.ExpComp.SetOpen(false, true, false, false, false, false);
            }

            this.ExpCompGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the search interface and sets some states.
        /// </summary>
        private void ShowFilter()
        {
            this.SearchText.Focus();
            this.ExpComp.SetOpen(false, true, false, false, false, true);
            this.ExpCompGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the page load event in a few specific cases.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event arguments.</param>
        private void OnVenuePageLoaded(object sender, RoutedEventArgs e)
        {
            // This runs only on the first load, so returning to the page does not re-run the
            // setup.
            this.Loaded -= this.OnVenuePageLoaded;

            this.buildingModel = this.layerModel.SelectedBuilding;
            if (this.buildingModel != null)
            {
                this.InitializeDataContext();
            }
            else
            {
                if (MapService.Current.VenueWrapper.IsWaitingForVenueSelection)
                {
                    // The handler is removed before it is added, so it is never attached twice.
                    this.layerModel.VenueSelected -= this.OnVenueSelected;
                    this.layerModel.VenueSelected += this.OnVenueSelected;
                }
            }
        }

        /// <summary>
        /// Handles the venue selection event.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The venue selected event arguments.</param>
        private void OnVenueSelected(object sender, CydeNo.OneWorld.Venue.Controls.VenueSelectedEventArgs e)
        {
            this.layerModel.VenueSelected -= this.OnVenueSelected;
            this.buildingModel = this.layerModel.SelectedBuilding;
            if (this.buildingModel != null)
            {
                this.InitializeDataContext();
                this.layerModel.FloorsVisibility = Visibility.Visible;
                if (categoryFilterTemp != null)
                {
                    // Deferred until the data context is bound. The value is checked again because
                    // a restore may have cleared it in the meantime.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (categoryFilterTemp != null)
                        {
                            buildingModel.CategoryFilter = categoryFilterTemp.Id;
                        }
                        categoryFilterTemp = null;
                    });
                }
            }
            else
            {
                // The venue selection ended with no building, so the page leaves and carries no
                // message with it.
                NavigationMessage.Current = null;
                Application.Current.GoBack();
            }
        }

        /// <summary>
        /// Handles the event when live sight visibility is changing.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event args.</param>
        private void OnIsLiveSightIsVisibleChanging(object sender, LiveSightIsVisibleEventArgs e)
        {
            // Only requests to show LiveSight are handled. Every show is cancelled on this page
            // and goes to NearbyPage instead.
            if (e != null && !e.IsVisible)
            {
                return;
            }

            if (e != null)
            {
                e.Cancel = true;
            }

            // check if request is coming from NearbyPage and restore previous state
            if (NavigationService.BackStack.Any(elem => elem.Source.OriginalString.Contains("/CydeNo;component/UIProcess/NearbyPage.xaml")))
            {
                var app = Application.Current;
                if (app != null)
                {
                    app.GoBack();
                }
                return;
            }
            //for opening look around i.e for opening nearby page from FAC/Venue page
            else
            {
                NavigationMessage.Current = new PlacesNavigationMessage(
                                            exploreCategory: null,
                                            origin: null)
                {
                    ArData = new UIComponents.LiveSight.ArData()
                    {
                        StartInArMapMode = true,
                        UseAroundMeRequest = true,
                    }
                };
                NavigationService.Navigate(new Uri("/CydeNo;component/UIProcess/NearbyPage.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// Sets the data context.
        /// </summary>
        private void InitializeDataContext()
        {
            // The bindings use SelectedBuilding.* paths, so the whole collection is bound.
            // AdditionalGrid stays invisible until this point.
            this.DataContext = this.layerModel;
            this.AdditionalGrid.Opacity = 1;

            if (this.buildingModel != null && this.buildingModel.SpacesNotInitialized)
            {
                this.buildingModel.InitializeSpaces();
            }
        }

        /// <summary>
        /// Applies search text over the filtered search results.
        /// </summary>
        /// <param name="sender">The input text box object.</param>
        /// <param name="e">The event arguments object.</param>
        private void OnSearchTextKeyUp(object sender, KeyEventArgs e)
        {
            TextBox searchText = sender as TextBox;
            if (searchText != null)
            {
                // KeyUp and TextChanged both apply the filter and scroll to the first result.
                // These assume a building is selected.
                this.layerModel.SelectedBuilding.Filter = searchText.Text;
                // Enter, or platform key code 10 reported as Unknown, moves focus off the box so
                // the keyboard closes.
                if (e.Key == Key.Enter ||
                    (e.Key == Key.Unknown && e.PlatformKeyCode == 10))
                {
                    this.SpacesLongList.Focus();
                }

                if (this.SpacesLongList.ItemsSource != null && this.SpacesLongList.ItemsSource.Count > 0)
                {
                    this.SpacesLongList.ScrollTo(this.SpacesLongList.ItemsSource[0]);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Applies the search parameters over the filtered search results.
        /// Scrolls to first item of searched results
        /// </summary>
        /// <param name="sender">The input text box object.</param>
        /// <param name="e">The event arguments object.</param>
        private void OnSearchTextTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox searchText = sender as TextBox;
            if (searchText != null)
            {
                this.layerModel.SelectedBuilding.Filter = searchText.Text;
                if (this.SpacesLongList.ItemsSource != null && this.SpacesLongList.ItemsSource.Count > 0)
                {
                    this.SpacesLongList.ScrollTo(this.SpacesLongList.ItemsSource[0]);
                }
            }
        }

        /// <summary>
        /// Handles click event of the filter button.
        /// </summary>
        private void OnFilterButtonClicked()
        {
            // The SearchVisibility change is what shows the filter, through
            // OnSelectedBuildingPropertyChanged.
            this.layerModel.SelectedBuilding.SearchVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles tap event for a space.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSpaceTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                Space space = grid.DataContext as Space;

                if (space != null)
                {
                    MapService.Current.MapControl.Layers.VenueLayer.SelectSpace(space);

                    var navigateToPlace = new NavigateToPlaceCommand(AnalyticsService.ActionContext.list, null, true, true);
                    navigateToPlace.Execute(space.ToSearchResult(this.buildingModel.Building.Id, buildingModel.Building.BoundingBox));
                }
            }
        }

        /// <summary>
        /// Handles tap event for a facility.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnFacilityTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Grid grid = sender as Grid;
            if (grid != null)
            {
                Facility facility = grid.DataContext as Facility;

                if (facility != null)
                {
                    // When the building has floors, the user picks a floor first and selection
                    // waits for OnFacilityFloorSelectorTap. Otherwise the facility is selected
                    // straight away.
                    if (layerModel.FloorsSource != null)
                    {
                        this.FacilityFloorSelectorGrid.DataContext = facility;
                        this.FacilityFloorSelectorGrid.Visibility = Visibility.Visible;
                        return;
                    }

                    MapService.Current.MapControl.Layers.VenueLayer.SelectSpace(facility);

                    this.ExpComp.SetOpen(false, true, false, false, false, true);
                }
            }
        }

        /// <summary>
        /// Handles the touch event in the facility floor selector.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnFacilityFloorSelectorTap(object sender, System.Windows.Input.GestureEventArgs e)
        {

            if (sender is Grid && ((Grid)sender).DataContext is FloorViewModel)
            {
                // The floor is chosen on the facility before SelectSpace is called, so the
                // selection lands on that floor.
                var floorIndex = ((FloorViewModel)((Grid)sender).DataContext).FloorIndex;
                var facility = (Facility)this.FacilityFloorSelectorGrid.DataContext;
                if (facility != null)
                {
                    this.FacilityFloorSelectorGrid.Visibility = Visibility.Collapsed;
                    facility.TrySelectFloor(floorIndex);
                    MapService.Current.MapControl.Layers.VenueLayer.SelectSpace(facility);
                    this.ExpComp.SetOpen(false, true, false, false, false, true);
                }
            }
        }

        /// <summary>
        /// Filter category tap event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The GestureEventArgs event data.</param>
        private void OnFilterCategoryTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.buildingModel.CategoriesListVisibility = Visibility.Visible;
            this.ExpComp.ApplicationBar.IsVisible = false;
        }

        /// <summary>
        /// Handles click event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnCategoryTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            this.buildingModel.CategoriesListVisibility = Visibility.Collapsed;
            this.ExpComp.ApplicationBar.IsVisible = true;
        }

        /// <summary>
        /// Pivot selection change event handler
        /// </summary>
        private void OnPivotSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only DirectoryPivot has the filter, so the Facilities tab hides it and shrinks the
            // bar space to the minimized size times ScreenRatio times 2.7.
            if (e.AddedItems.Count > 0 && e.AddedItems[0] is PivotItem)
            {
                PivotItem pi = (PivotItem)e.AddedItems[0];

                if (pi.Name == "DirectoryPivot")
                {
                    filterButton.IsVisible = true;
                    this.ExpComp.ApplicationBar.Mode = ApplicationBarMode.Default;
                    this.ExpandableComponent.AppBarGrid.Height = this.ExpandableComponent.ApplicationBarMarginHeight;
                }
                else if (pi.Name == "FacilitiesPivot")
                {
                    filterButton.IsVisible = false;
                    this.ExpComp.ApplicationBar.Mode = ApplicationBarMode.Minimized;
                    this.ExpandableComponent.AppBarGrid.Height =
                        this.ExpComp.ApplicationBar.MiniSize * OneWorld.ScreenHelper.ScreenRatio * 2.7;
                }
            }
        }

        /// <summary>
        /// Trigger the input when the transparent grid is pressed.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The event args.</param>
        private void OnFilterLongListMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SpacesLongList.Focus();
        }

        /// <summary>
        /// Handles the event when a property is changed on venue building collection
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnBuildingsViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedBuilding")
            {
                // When the layer loses its building, the page stops listening and leaves, but only
                // if it is the page on screen.
                if (MapService.Current.MapControl.Layers.VenueLayer.BuildingCollection.SelectedBuilding == null)
                {
                    this.AdditionalGrid.Opacity = 0;
                    this.UnbindEvents();

                    if (Application.Current.GetCurrentPage() == this)
                    {
                        this.ExitPage();
                    }
                }
            }
        }

        /// <summary>
        /// Handles the event for when the expandable component is open.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The general event args containing the value if the component is open or not.</param>
        private void OnExpCompIsOpenAnimationStarted(object sender, GeneralEventArgs e)
        {
            // Directory-open analytics fire only when opening starts, never when closing, and only
            // if a building is selected.
            var isOpen = (bool)e.Result;
            var venueLayer = MapService.Current.MapControl.Layers.VenueLayer;
            var building = venueLayer.BuildingCollection.SelectedBuilding != null ? venueLayer.BuildingCollection.SelectedBuilding.Building : null;
            if (building == null || !isOpen)
            {
                return;
            }

            var interiorViewModel = building.ToVenueObject();

            Dictionary<object, object> environment = new Dictionary<object, object>
                        {
                            { AnalyticsService.HACObjectKeys.Activity, AnalyticsService.HACActivity.VenueOpenDirectory },
                            { AnalyticsService.HACLogParameters.VenueId, interiorViewModel.Id },
                            { AnalyticsService.HACLogParameters.VenueName, interiorViewModel.Title },
                            { AnalyticsService.HACLogParameters.VenueCityCountry, interiorViewModel.Address.City + ", " + interiorViewModel.Address.CountryCode }
                        };
            AnalyticsService.Current.FireAnalyticsEvent(this, new AnalyticsEventArgs(environment));
        }

        /// <summary>
        /// Exits the page.
        /// </summary>
        private void ExitPage()
        {
            Application.Current.GoBack(true);
        }

        /// <summary>
        /// Handles the event when a property is changed on selected building view model.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSelectedBuildingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SearchVisibility")
            {
                // Read through layerModel, so it follows whichever building is currently selected.
                if (this.layerModel.SelectedBuilding.SearchVisibility == Visibility.Collapsed)
                {
                    this.HideFilter();
                }
                else
                {
                    this.ShowFilter();
                }
            }
        }
    }
}
