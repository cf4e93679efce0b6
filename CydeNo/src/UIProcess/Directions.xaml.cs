/*
 * Shows a route between a start and an end place on a Windows Phone map page, and lets the user
 * switch into a place-picker search to replace either end. Navigation messages drive it:
 * OnNavigatedTo waits until the page is loaded, HandleNavigation restores the info bubble and
 * binds the map dimmer, and HandleNavigationMessage resolves the places, applies the route options
 * and either reuses cached routes or requests new ones. The DirectionsViewModel holds the shared
 * state (start, end, transport mode, visual state, picker results), and its PropertyChanged,
 * RouteCalculated and ResultsReceived events feed changes back into the route layer, the visual
 * states and the back stack. The state-message and tombstone overrides save the visual state, the
 * expandable component and the places so the page can be rebuilt after suspension.
 */
using System;
using System.Device.Location;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using CydeNo.Extensions;
using CydeNo.i18n;
using CydeNo.Navigation;
using CydeNo.Navigation.Mapper;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.MapEngines.Layers;
using CydeNo.UIComponents.MapEngines.NMAA;
using CydeNo.UIComponents.Routes;
using CydeNo.UIComponents.Routes.RouteEngines;
using CydeNo.UIProcess.ViewModels;
using MapControl = CydeNo.UIComponents.MapControl;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;


namespace CydeNo.UIProcess
{
  /// <summary>
  ///     DirectionsPage lets the user decide if he wants to edit his route, or
  ///     go to 3D Maps mode.
  /// </summary>
  public partial class Directions : MapListPage
  {
    #region Public Properties

    /// <summary>
    /// Pack URI of this page. OnModelRouteCalculated also matches it against back-stack entries to
    /// find an earlier instance of this page.
    /// </summary>
    public const string PageUrl = "/CydeNo;component/UIProcess/DirectionsPage.xaml";

    /// <summary>
    /// Prefix of tile deep-link URIs. A back-stack entry starting with it, or with PageUrl, makes a
    /// new route count as replacing an earlier one when HasNewRouteCalculated is set.
    /// </summary>
    public const string DirectionsTileUrlBase = "/Directions/";

    #endregion

    #region Private Properties

    /// <summary>
    /// Tombstone key for whether the directions expandable component was open. Its mere presence
    /// also makes RequestRouteAsync leave the component alone after a failed route request.
    /// </summary>
    private const string ExpCompOpenTombstoneKey = "ExpCompOpenTombstoneKey";

    /// <summary>
    /// Tombstone key for the model's VisualState. RestoreTombstone reads it back with Route as the
    /// fallback value.
    /// </summary>
    private const string VisualStateTombstoneKey = "VisualStateTombstoneKey";

    /// <summary>
    /// Limit in metres (GeoCoordinate.GetDistanceTo returns metres) used by UpdateMyPositionResult.
    /// Example: a saved My Position 80 m from the current fix gives 80 &gt; 50, so it is replaced
    /// by a fixed point.
    /// </summary>
    private const int MyPositionDistance = 50;

    /// <summary>
    /// When true, GetRoute requests fresh routes instead of reading the RouteProvider cache. It is
    /// set by HandlePageNavigationChanging and HandleDirectionsNavigationMessage, cleared in
    /// OnNavigatedFrom, and saved into the state message.
    /// </summary>
    private bool recalculateRoute;

    /// <summary>
    /// One view model for the page's lifetime. It is the DataContext and the source of the
    /// code-made bindings, and Cleanup disposes it.
    /// </summary>
    private readonly DirectionsViewModel model = new DirectionsViewModel();

    /// <summary>
    /// Assigned from AppLayers.RouteLayer on every OnNavigatedTo, so it stays null until the first
    /// navigation to this page.
    /// </summary>
    private RouteLayer routeLayer;

    /// <summary>
    /// Mirrors the Loaded/Unloaded events. It decides whether navigation handling and route
    /// fetching run at once or wait for the next Loaded event.
    /// </summary>
    private bool isLoaded;

    /// <summary>
    /// Message seen by the last HandleNavigation call. OnPositioningEnabledChanged replays it once
    /// positioning is switched on.
    /// </summary>
    private MapNavigationMessage originalMessage;

    #endregion

    #region Constructor

    public Directions()
      : base(PageType.Context)
    {
      InitializeComponent();

      // The base page and the members here both use ExpandableComponent, so it has to point at the
      // same control as DirectionsExpComp.
      this.ExpandableComponent = this.DirectionsExpComp;

      this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;

      // XAML bindings resolve against the model; the bindings made in code name the model as their
      // Source explicitly.
      this.DataContext = this.model;

      // Binding loaded and unloaded events.
      this.Loaded += this.OnLoaded;
      this.Unloaded += this.OnUnloaded;
    }

    #endregion

    /// <summary>
    /// Read-only pass-through of the model's transport mode for outside callers.
    /// </summary>
    public RouteProvider.TransportMode CurrentTransportMode
    {
      get
      {
        return this.model.CurrentMode;
      }
    }

    /// <summary>
    /// Read-only pass-through of the model's smart-routing flag.
    /// </summary>
    public bool UseSmartRouting
    {
      get
      {
        return this.model.UseSmartRouting;
      }
    }

    /// <summary>
    /// Identifier the base page uses for this page's tombstone data.
    /// </summary>
    protected override string PageTombStoneId
    {
      get
      {
        return "/Directions";
      }
    }

    protected override string PageUri
    {
      get
      {
        return PageUrl;
      }
    }

    #region Private Methods
    /// <summary>
    /// Updates and sets the current state of the directions page and then calls the methods for showing the items on map, 
    /// if there is a message, gets the route.
    /// </summary>
    public async void HandleNavigationMessage(MapNavigationMessage message, bool getRoute = true, bool isBackNavigation = false)
    {
      // Does nothing when the message is null. Because this is async void, callers continue as
      // soon as HandleDirectionsNavigationMessage first awaits, and everything below runs only
      // after both places have been resolved.
      if (message != null && this.model != null)
      {
        // Clearing the flag stops ShowLocationErrorAsync from prompting about disabled positioning
        // later.
        if (message.IsLocationDisabledHandled)
        {
          this.model.ShouldHandleLocationError = false;
        }

        var showRefreshButton = true;
        var directionsMessage = message as DirectionsNavigationMessage;

        // On back navigation with an existing route, old My Position coordinates are kept while
        // the location source is disabled. RestoreMyPosition is then skipped, and CanUseAsWaypoint
        // receives the same flag.
        if (isBackNavigation && this.model.HasRouteManeuvers)
        {
          this.model.PreserveOldMyPosition = MapService.Current.MapControl.LocationSource.Status == LocationStatus.Disabled;
        }

        if (directionsMessage != null)
        {
          await this.HandleDirectionsNavigationMessage(directionsMessage, this.model.PreserveOldMyPosition);

          // A null Options object means the refresh button is shown.
          showRefreshButton = directionsMessage.Options == null || directionsMessage.Options.ShowRefreshButton;
        }
        else
        {
          // If we go here, it means this page is being switched to because user has changed its start or end by selecting from suggestion list.
          if (!this.model.PreserveOldMyPosition)
          {
            this.model.RestoreMyPosition();
          }
        }

        // A ViewMap message collapses the expandable component so that the map is visible.
        if (message.MessageType == NavigationMessageType.ViewMap)
        {
          this.DirectionsExpComp.SetOpen(false, true, false, false, false, true, -1);
        }

        if (getRoute)
        {
          if (message.MessageType != NavigationMessageType.RoutePickerResults)
          {
            // We stop getting routes when showing picker results array as a route point.
            if (this.model.PlacesResults == null)
            {
              // Removing the handler before adding it keeps a single subscription when several
              // messages arrive before Loaded.
              if (!this.isLoaded)
              {
                // IF page is not loaded, we need wait until page get loaded and then fetch route.
                this.Loaded -= this.OnLoadedGetRoute;
                this.Loaded += this.OnLoadedGetRoute;
              }
              else
              {
                this.GetRoute();
              }
            }
          }         
        }

        // Passing false keeps the default-state rule in UpdateVisualState from reopening or
        // closing the expandable component, which the steps above have already set.
        this.UpdateVisualState(false);
        if (this.model.VisualState == DirectionsViewModel.DirectionsState.PickerSearch || this.model.VisualState == DirectionsViewModel.DirectionsState.NoResults)
        {
          if (this.SearchTextBox != null)
          {
            this.SearchTextBox.ShowInput();
          }
        }

        // Buttons are added only when no bindable icon button is present yet. The loop stops at
        // the first one it finds, so repeated messages do not duplicate the app bar icons.
        if (this.DirectionsExpComp.ApplicationBar is BindableApplicationBar)
        {
          var hasAppBarButton = false;

          for (int i = 0; !hasAppBarButton && this.DirectionsExpComp.ApplicationBar.Buttons != null && i < this.DirectionsExpComp.ApplicationBar.Buttons.Count; i++)
          {
            hasAppBarButton = this.DirectionsExpComp.ApplicationBar.Buttons[i] is BindableApplicationBarIconButton;
          }

          if (!hasAppBarButton)
          {
            this.AddAppBarIcons(showRefreshButton);
          }
        }
      }
    }

    /// <summary>
    /// CleanupMap returns early while the current page is still a Directions page, so the route
    /// stays on the map in that case.
    /// </summary>
    protected override void HandlePageNavigationChanged(bool backStackWillBeCleared)
    {
      base.HandlePageNavigationChanged(backStackWillBeCleared);
      
      this.CleanupMap();
    }

    protected override void HandlePageNavigationChanging(bool backStackWillBeCleared)
    {
      base.HandlePageNavigationChanging(backStackWillBeCleared);

      // A route is marked for recalculation on return unless the back stack is about to be
      // cleared. The flag also travels in GetStateMessage.
      this.recalculateRoute = !backStackWillBeCleared;

      // Enabling the update of the LiveSight active pin on this page
      LiveSightHelper.SetLivesightEnabled(true, AppLayers.PinLayer);
    }

    /// <summary>
    /// LiveSight pin updates are switched off while this page is shown and switched back on in
    /// OnNavigatedFrom and HandlePageNavigationChanging. The route layer is captured before
    /// base.OnNavigatedTo runs.
    /// </summary>
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      // Setting up LiveSight pin and route layer
      LiveSightHelper.SetLivesightEnabled(false, AppLayers.PinLayer);
      this.routeLayer = AppLayers.RouteLayer;

      base.OnNavigatedTo(e);

      bool restoreBubble = false;

      // The first of Start and End that is marked as My Position, or null. Only the
      // back-navigation branch uses it.
      var myPositionResult = this.model.Start != null && this.model.Start.IsMyPosition ? this.model.Start : (this.model.End != null && this.model.End.IsMyPosition ? this.model.End : null);

      if (e.NavigationMode == NavigationMode.New)
      {
        // STEP 1. If new, setting the head-up to false and restore the bubble, if allowed
        MapService.Current.MapControl.IsHeadsUp = false;
        Microsoft.Phone.Controls.PhoneApplicationFrame rootFrame = ApplicationExtensions.GetRootFrame(Application.Current);
        // Restoring the bubble is allowed when this app did not start the navigation, or when the
        // back stack is empty.
        bool restoreBubbleAllowed = !e.IsNavigationInitiator || (rootFrame != null && !rootFrame.BackStack.Any());

        if (restoreBubbleAllowed && Application.Current is App)
        {
          // The delayed location-error prompt is armed only when positioning is currently off.
          this.model.ShouldHandleLocationError = !LocationHelper.IsPositioningEnabled;
          restoreBubble = true;
        }
      }
      else if (e.NavigationMode == NavigationMode.Back)
      {
        // STEP 2. If there is a My Position result, we either should alert a location error or restore a suitable message stored in tombstone/state.
        this.model.ShouldHandleLocationError = !e.IsNavigationInitiator && myPositionResult != null && !LocationHelper.IsPositioningEnabled;

        // Saved My Position places that are now far from the current fix become fixed coordinates;
        // see UpdateMyPositionResult.
        this.model.Start = UpdateMyPositionResult(this.model.Start);
        this.model.End = UpdateMyPositionResult(this.model.End);

        // Refreshes the favorite information attached to both ends; null ends are passed through
        // as they are.
        PlacesHelper.UpdateFavoriteInfoToResult(this.model.Start, null, -1);
        PlacesHelper.UpdateFavoriteInfoToResult(this.model.End, null, -1);
        
        restoreBubble = true;
      }

      // STEP 3. Handle the navigation.
      if (this.isLoaded)
      {
        this.HandleNavigation(e, restoreBubble);
      }
      else
      {
        // A self-removing handler makes HandleNavigation run exactly once, on the first Loaded
        // event, with the captured navigation args and restore flag.
        RoutedEventHandler loadedHandler = null;
        loadedHandler = (s, args) =>
        {
          // If not Loaded, wait for its being loaded.
          this.Loaded -= loadedHandler;
          this.HandleNavigation(e, restoreBubble);
        };

        this.Loaded += loadedHandler;
      }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
      // LiveSight pin updates are re-enabled on leaving, except when the destination is the map
      // options page.
      if (!e.Uri.ToString().Contains("/CydeNo.OneWorld;component/Pages/MapOptionsPage.xaml"))
      {
        LiveSightHelper.SetLivesightEnabled(true, AppLayers.PinLayer);
      }

      if (this.model != null)
      {
        // Cancels any pending place search so its results do not reach the page after it has left.
        this.model.CancelPlacesRequest();
      }

      DimmerOverlay dimmer = MapService.Current.MapControl.Dimmer;
      // ClearValue removes the binding made in HandleNavigation, so the shared dimmer no longer
      // follows this model.
      dimmer.ClearValue(DimmerOverlay.IsDimmedProperty);

      this.recalculateRoute = false;

      if (e.NavigationMode == NavigationMode.Back)
      {
        // The info bubble is closed only when leaving by back navigation.
        MapService.Current.CloseInfoBubble(false);
      }

      base.OnNavigatedFrom(e);
    }

    /// <summary>
    /// The subscriptions made here are removed again one by one in UnbindEvents.
    /// </summary>
    protected override void BindEvents()
    {
      base.BindEvents();

      this.model.PropertyChanged += this.OnModelPropertyChanged;
      this.model.RouteCalculated += this.OnModelRouteCalculated;
      this.model.ResultsReceived += this.OnModelResultsReceived;

      this.SearchTextBox.SearchRequested += this.OnPickerSearchRequested;
      this.SearchTextBox.ForcedSuggestionRequested += this.OnForcedSuggestionRequested;
      this.SearchTextBox.Canceled += this.OnPickerSearchCanceled;

      SettingsService.Current.SdkSettings.IsPositioningEnabledChanged += this.OnPositioningEnabledChanged;
    }

    /// <summary>
    /// Besides the events bound in BindEvents, this also removes the dimmer Tap handler added in
    /// HandleNavigation and the StatusChanged handler that GetRoute may have added. Null checks
    /// guard against a missing map control or location source.
    /// </summary>
    protected override void UnbindEvents()
    {
      base.UnbindEvents();

      this.model.PropertyChanged -= this.OnModelPropertyChanged;
      this.model.RouteCalculated -= this.OnModelRouteCalculated;
      this.model.ResultsReceived -= this.OnModelResultsReceived;

      this.SearchTextBox.SearchRequested -= this.OnPickerSearchRequested;
      this.SearchTextBox.ForcedSuggestionRequested -= this.OnForcedSuggestionRequested;
      this.SearchTextBox.Canceled -= this.OnPickerSearchCanceled;
      var mapControl = MapService.Current.MapControl;
      if (mapControl != null && mapControl.Dimmer != null)
      {
        mapControl.Dimmer.Tap -= this.OnMapDimmerTapped;
      }

      SettingsService.Current.SdkSettings.IsPositioningEnabledChanged -= this.OnPositioningEnabledChanged;

      var locationSource = MapService.Current.MapControl;

      if (locationSource != null && locationSource.LocationSource != null)
      {
        locationSource.LocationSource.StatusChanged -= this.OnStatusChanged;
      }
    }

    /// <summary>
    /// The message type is DirectionsPicker while picker results are shown and Directions
    /// otherwise. It carries both places, the mode and smart-routing options, the recalculation
    /// flag, the expandable component state (null when the component is missing) and the header.
    /// </summary>
    protected override NavigationMessage GetStateMessage()
    {
      var message = this.model.VisualState == DirectionsViewModel.DirectionsState.PickerResults ? NavigationMessageType.DirectionsPicker : NavigationMessageType.Directions;

      var endPlace = this.model.End;
      var options = new RouteOptions()
      {
        Mode = this.model.CurrentMode,
        TransportToggleVisibility = this.model.ShowTransportToggle,
        IsSmartRoutingUsed = this.model.UseSmartRouting
      };

      return new DirectionsNavigationMessage(message, endPlace, options, this.recalculateRoute, this.model.Start, this.DirectionsExpComp == null ? null : this.DirectionsExpComp.SaveState(), this.model.HeaderState, this.model.HeaderText);
    }

    protected override bool IsStateStorable(NavigationEventArgs e)
    {
      // If page was going back to other pages (regardless of the popup) we need to hide the info bubbles.
      if (!e.IsNavigationInitiator && this.model.VisualState != DirectionsViewModel.DirectionsState.Route && this.model.VisualState != DirectionsViewModel.DirectionsState.PickerResults)
      {
        MapService.Current.CloseInfoBubble(false);
      }

      // Both parts must hold. Example: smart routing on and no maneuvers yet gives false; smart
      // routing off with positioning disabled and End as My Position also gives false.
      return (this.model.HasRouteManeuvers || !this.model.UseSmartRouting)
            && (LocationHelper.IsPositioningEnabled || ((this.model.Start == null || !this.model.Start.IsMyPosition) && (this.model.End == null || !this.model.End.IsMyPosition)));
    }

    /// <summary>
    /// True only when the stored state is a DirectionsNavigationMessage. SaveTombstone and
    /// RestoreTombstone skip their own keys in that case.
    /// </summary>
    protected override bool IsStateRestorable()
    {
      return Storage.GetState() is DirectionsNavigationMessage;
    }
    
    protected override void RestoreState()
    {
      base.RestoreState();

      DirectionsNavigationMessage msg = this.NavigationMessage as DirectionsNavigationMessage;
      // Nothing is marked when the restored message is not a directions message.
      if (msg == null)
      {
        return;
      }

      // if there is my position place and its location is valid:
      // flag it, which will be checked by UpdateMyPositionResult
      // to make sure its location doesn't move
      if (msg.StartPlace != null && msg.StartPlace.IsMyPosition && msg.StartPlace.Location != null)
      {
        msg.StartPlace.IsPreserved = true;
      }

      if (msg.EndPlace != null && msg.EndPlace.IsMyPosition && msg.EndPlace.Location != null)
      {
        msg.EndPlace.IsPreserved = true;
      }
    }

    protected override void ClearState()
    {
      // With picker results showing, the stored state is replaced by a default map message without
      // bubble data instead of being cleared.
      if (this.model.VisualState == DirectionsViewModel.DirectionsState.PickerResults)
      {
        var msg = new DefaultMapNavigationMessage(MapService.Current.IsDefaultPosition);
        msg.InfoBubbleData = null;
        Storage.SetState(msg);
      }
      else
      {
        base.ClearState();
      }
    }

    protected override void Cleanup()
    {
      // The model is disposed after the map cleanup, so nothing on this page may use it after
      // Cleanup.
      this.CleanupMap();

			this.model.Dispose();

      base.Cleanup();
    }

    protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
    {
      // With the expandable component closed, back first steps through the page's inner states,
      // and the page navigation is cancelled when one of those steps took place.
      if (e != null && !e.Cancel && !this.ExpandableComponent.IsOpen)
      {
        e.Cancel = this.HandleInnerPageNavigation();
      }

			// if we end up at the pageroot after the user navigated from a tile
			// we need to jump back to the application homescreen
			if (!NokiaUriMapper.StartupUriHandled && NokiaUriMapper.EntryPoint == AppEntrypoint.Tile && this.model.HasNewRouteCalculated && !this.ExpandableComponent.IsOpen)
			{
				// GoBack is called with true, and the back press is then cancelled so that the
				// default back handling does not also run.
				ApplicationExtensions.GoBack(Application.Current, true);
				if (e != null)
				{
					e.Cancel = true;
				}
			}

      base.OnBackKeyPress(e);
    }

    /// <summary>
    /// The applyBubbleData argument is ignored; only the list state is applied.
    /// </summary>
    protected override void ApplyStateData(bool applyBubbleData = true)
    {
      this.ApplyListState();
    }

    protected override void OnInfoBubbleTapped(object sender, InfoBubbleTapEventArgs args)
    {
     // Bubble markers without valid data are ignored, as are null args and null bubble data.
     if (args == null || args.InfoBubbleData == null || (args.InfoBubbleData is BubbleMarker && !(args.InfoBubbleData as BubbleMarker).ContainsValidData))
      {
        return;
      }

      // Route flags give a result only for start and end flags. Other flag types, and bubble types
      // not handled here, fall through to a result built from the bubble's title and location.
      SearchResult selectedResult = null;
      if (args.InfoBubbleData is RouteFlagData)
      {
        RouteFlagData routeFlagData = args.InfoBubbleData as RouteFlagData;
        // Take result from route flag result - this is only available for route points
        selectedResult = routeFlagData.Type == RouteFlagData.FlagType.Start || routeFlagData.Type == RouteFlagData.FlagType.End
          ? routeFlagData.SearchResult
          : null;
      }
      else if (args.InfoBubbleData is PlaceInfoBubbleData)
      {
        selectedResult = (args.InfoBubbleData as PlaceInfoBubbleData).SearchResult;

      }

      if (selectedResult == null)
      {
        selectedResult = new SearchResult()
        {
          Title = args.InfoBubbleData.Title,
          Location = args.InfoBubbleData.Location,
          IsMyPosition = args.InfoBubbleData is MyPositionInfoBubbleData
        };
      }

      // In picker results the tap chooses the result; in every other state it goes to the
      // directions info-bubble command.
      ICommand fullCommand = this.model.VisualState == DirectionsViewModel.DirectionsState.PickerResults ? this.model.ChooseSearchResultMapCommand : this.model.DirectionsInfoBubbleCommand;
      fullCommand.Execute(selectedResult);
    }

    protected override void SaveTombstone()
    {
      base.SaveTombstone();
      // When a restorable state message exists, the page's own keys are cleared and nothing more
      // is saved.
      if (this.IsStateRestorable())
      {
        this.ClearTombstone();
        return;
      }

      Storage.SetTombstoneKey(VisualStateTombstoneKey, this.model.VisualState);

      if (this.DirectionsExpComp != null)
      {
        Storage.SetTombstoneKey(ExpCompOpenTombstoneKey, this.DirectionsExpComp.IsOpen);
      }
    }

    /// <summary>
    /// Unlike RestoreState, My Position places are marked as preserved here even when they have no
    /// location.
    /// </summary>
    protected override void RestoreTombstone()
    {
      base.RestoreTombstone();

      DirectionsNavigationMessage msg = this.NavigationMessage as DirectionsNavigationMessage;
      if (msg != null)
      {
        // if there is my position place:
        // flag it, which will be checked by UpdateMyPositionResult
        // to make sure its location doesn't move
        if (msg.StartPlace != null && msg.StartPlace.IsMyPosition)
        {
          msg.StartPlace.IsPreserved = true;
        }
        if (msg.EndPlace != null && msg.EndPlace.IsMyPosition)
        {
          msg.EndPlace.IsPreserved = true;
        }
      }
      

      // Check if there are any params to restore the directions mode.
      if (this.IsStateRestorable())
      {
        return;
      }

      if (Storage.ContainsKey(ExpCompOpenTombstoneKey))
      {
        // The component is treated as open when the stored value cannot be read.
        this.DirectionsExpComp.SetOpen(Storage.GetTombstoneValue(ExpCompOpenTombstoneKey, true), true, false, false, false, false, -1);
      }

      if (Storage.ContainsKey(VisualStateTombstoneKey))
      {
        this.model.VisualState = Storage.GetTombstoneValue(VisualStateTombstoneKey, DirectionsViewModel.DirectionsState.Route);
      }
    }

    protected override void ClearTombstone()
    {
      base.ClearTombstone();

      Storage.ClearTombstoneKey(ExpCompOpenTombstoneKey);
      Storage.ClearTombstoneKey(VisualStateTombstoneKey);
    }

    /// <summary>
    /// Returns the same instance unless it is a My Position place with a known location while the
    /// location source is Ready. Example: when the saved point is 120 m from the current fix, a new
    /// result with the same coordinates, no title and IsMyPosition false is returned, so that end
    /// stops following the user.
    /// </summary>
    private static SearchResult UpdateMyPositionResult(SearchResult result)
    {
      if (result == null || result.Location == null || result.Location == GeoCoordinate.Unknown || !result.IsMyPosition || MapService.Current.MapControl.LocationSource.Status != LocationStatus.Ready)
      {
        return result;
      }

      double distance = result.Location.GetDistanceTo(MapService.Current.MapControl.LocationSource.Location);
      if (distance > MyPositionDistance)
      {
        result = new SearchResult() { Location = result.Location, IsMyPosition = false };
      }

      return result;
    }

    /// <summary>
    /// The bubble is restored unless it is a directions-picker bubble. The route is fetched only
    /// when the visual state is Route. Afterwards the dimmer's IsDimmed is bound to IsMapDimmed and
    /// the component's IsExpandable to IsExpandable on the model.
    /// </summary>
    private void HandleNavigation(NavigationEventArgs e, bool restoreBubble)
    {
      var msg = this.NavigationMessage as MapNavigationMessage;
      if (restoreBubble && msg != null && !(msg.InfoBubbleData is DirectionsPickerInfoBubbleData))
      {
        MapService.Current.ApplyInfoBubbleState(msg.InfoBubbleData);
        this.HandleFavoriteInfoBubble();
      }

      this.originalMessage = this.NavigationMessage as MapNavigationMessage;
      this.HandleNavigationMessage(this.NavigationMessage as MapNavigationMessage, this.model.VisualState == DirectionsViewModel.DirectionsState.Route, e != null && e.NavigationMode == NavigationMode.Back);

      DimmerOverlay dimmer = MapService.Current.MapControl.Dimmer;
      // The Tap handler is removed again in UnbindEvents.
      dimmer.Tap += OnMapDimmerTapped;
      // Clearing before SetBinding replaces any binding left by another page on the shared dimmer.
      dimmer.ClearValue(DimmerOverlay.IsDimmedProperty);
      dimmer.SetBinding(DimmerOverlay.IsDimmedProperty, new Binding("IsMapDimmed") { Source = this.model });

      this.ExpandableComponent.ClearValue(ExpandableComponent.IsExpandableProperty);
      this.ExpandableComponent.SetBinding(ExpandableComponent.IsExpandableProperty,
                                 new Binding("IsExpandable") { Source = this.model });
    }

    private void GetRoute()
    {
      var mapControl = MapService.Current.MapControl;
      var locationSource = mapControl != null ? mapControl.LocationSource : null;
      if (locationSource != null)
      {
        // Unsubscribing first keeps at most one StatusChanged subscription across repeated calls.
        locationSource.StatusChanged -= this.OnStatusChanged;

        if ((this.model.Start != null && this.model.Start.IsMyPosition) || (this.model.End != null && this.model.End.IsMyPosition))
        {
          // When an end depends on My Position and the location source is still initializing, the
          // route is fetched later from OnStatusChanged.
          if (locationSource.Status == LocationStatus.Initializing)
          {
            locationSource.StatusChanged += this.OnStatusChanged;
            return;
          }
        }
      }

      // A fresh request is made when the recalculation flag is set, the cache is empty or the
      // provider asks for its cache to be cleared. Otherwise the cached route for the current mode
      // is shown.
      if (this.recalculateRoute || this.model.RouteProvider.CacheEmpty || this.model.RouteProvider.ClearCacheFlag)
      {
        this.model.UpdateProperties(true);
        this.RequestRouteAsync();
      }
      else
      {
        if (this.routeLayer != null && this.model != null)
        {
          this.routeLayer.Route = this.model.RouteProvider.GetRoute(this.model.CurrentMode) as ManagedRoute;
          if (!this.model.HasPreviousRoute)
          {
            // Zooms to the route only when the model has no previous route, queued on the
            // dispatcher rather than run inline.
            this.Dispatcher.BeginInvoke(() => this.routeLayer.ZoomToRoute());
          }
        }

        // Marks all modes as calculated, since the cache served them.
        this.model.SetAllModesCalculated(true);

        this.ShowLocationErrorAsync();
      }
    }

    private void OnLoadedGetRoute(object sender, RoutedEventArgs e)
    {
      this.Loaded -= this.OnLoadedGetRoute;

      this.GetRoute();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      this.isLoaded = true;
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      this.isLoaded = false;
    }

    private void OnPositioningEnabledChanged(object sender, EventArgs eventArgs)
    {
      if (eventArgs == null || !SettingsService.Current.SdkSettings.IsPositioningEnabled)
      {
        return;
      }

      if (NokiaUriMapper.EntryPoint == AppEntrypoint.Tile &&
          !NokiaUriMapper.StartupUriHandled && !this.model.HasPreviousRoute)
      {
        this.model.UseSmartRouting = true;
        this.model.HeaderState = ExpCompHeaderControl.HeaderState.Loading;
        this.DirectionsExpComp.SetOpen(false, true, false, false, false, true, -1);
        this.HandleNavigationMessage(this.NavigationMessage as MapNavigationMessage, true);
      }
      else
      {
        this.HandleNavigationMessage(this.originalMessage ?? this.GetStateMessage() as MapNavigationMessage);
      }
    }

    /// <summary>
    /// Fires on any status change, not only Ready. GetRoute checks again and subscribes anew if the
    /// source is still initializing.
    /// </summary>
    private void OnStatusChanged(object sender, LocationStatus e)
    {
      // We don't want ask for GPS updates anymore
      MapService.Current.MapControl.LocationSource.StatusChanged -= this.OnStatusChanged;
      this.GetRoute();
    }

    private void OnModelResultsReceived(object sender, Services.CommunicationResultArgs e)
    {
      // An empty array also passes this check, and ShowPickerResultsOnMap then does nothing.
      // Failed, null or non-array results send the page one inner step back.
      if (e != null && !e.Failed && e.Result is SearchResult[])
      {
        this.ShowPickerResultsOnMap(e.Result as SearchResult[], PlacesHelper.GetFirstRelevantResult(e.Result as SearchResult[]));
      }
      else
      {
        // When a location search returns empty results, we go back to the previous page.
        this.HandleInnerPageNavigation();
      }
    }

    /// <summary>
    /// Acts like a back step inside the page and returns true when it changed the page state.
    /// Route, PickerSearch and NoResults go to picker results if there are results to show,
    /// otherwise to the route view. PickerResults goes to Route, PickerResultsLoading goes to
    /// PickerSearch, and any other state returns false.
    /// </summary>
    private bool HandleInnerPageNavigation()
    {
      // Remember the return value determines whether there is a navigation in current page.
      bool ret = false;
      switch (this.model.VisualState)
      {
        case DirectionsViewModel.DirectionsState.Route:
        case DirectionsViewModel.DirectionsState.PickerSearch:
        case DirectionsViewModel.DirectionsState.NoResults:
          bool backToPicker = true;
          if (this.model.VisualState == DirectionsViewModel.DirectionsState.PickerSearch)
          {
            // We only restore picker result from search term
            backToPicker = this.model.PlacesResults != null && this.model.PlacesResults.Length > 0;
            this.model.PreviousResults = null;
            this.model.PreviousSearchTerm = null;
          }
          else
          {
            // Try to restore the lastest search results.
            backToPicker = this.model.LoadPreviousResults();
          }

          if (backToPicker)
          {
            this.model.VisualState = DirectionsViewModel.DirectionsState.PickerResults;
            // The pin opened is the start when the origin is being picked, otherwise the end.
            this.ShowPickerResultsOnMap(this.model.PlacesResults, this.model.PickerAction == ActionType.DirectionsOrigin ? this.model.Start : this.model.End);
            this.model.HeaderSubText = this.model.PickerAction == ActionType.DirectionsOrigin ? LocalizedResourceStrings.DIRECTIONS_SEARCH_SELECT_AS_FROM_LOWERCASE : LocalizedResourceStrings.DIRECTIONS_SEARCH_SELECT_AS_TO_LOWERCASE;
            this.model.HeaderText = this.model.FormatSearchTerm(this.model.SearchTerm, true);

            this.model.CancelRouteCalculation(false);

            // When no previous route data can be restored, the start resets to My Position and the
            // end is cleared.
            var restoredRouteData = this.model.ResorePreviousRouteData();
            // Route data is null or when previous route data is null, the user can directly restore the middle position to my position.
            if (!restoredRouteData)
            {
              this.model.Start = MapsLocationWatcher.GetMyPositionResult();
              this.model.End = null;
            }

            ret = true;
          }
          else
          {
            // True when both ends are set and the back stack has at least one entry; it is passed
            // on to CancelRouteCalculation.
            bool endRequestedPrior = this.model.Start != null && this.model.End != null 
                                    && this.NavigationService.BackStack != null && this.NavigationService.BackStack.ToObservable().Count > 0;

            bool pickerSearch = this.model.VisualState == DirectionsViewModel.DirectionsState.PickerSearch;
            bool noResults = this.model.VisualState == DirectionsViewModel.DirectionsState.NoResults;

            // When we go back from the route picker, we keep the directions expandable component closed. 
            ret = pickerSearch || noResults || this.model.CancelRouteCalculation(endRequestedPrior);
            
            this.model.VisualState = DirectionsViewModel.DirectionsState.Route;
            if(this.model.Start != null && this.model.End != null)
            {
              if (pickerSearch || noResults)
              {
                // A route is requested only when nothing is cached for the current mode.
                if(this.model.RouteProvider.GetRoute(this.model.CurrentMode) == null)
                {
                  this.model.RequestRoute(this.model.Start, this.model.End, this.model.CurrentMode, false);
                }
              }
            }           
            
            // The component is opened only when coming from PickerSearch.
            this.DirectionsExpComp.SetOpen(pickerSearch, true, false, false, false, true, -1);
          }
          
          break;

        case DirectionsViewModel.DirectionsState.PickerResults:
          this.model.VisualState = DirectionsViewModel.DirectionsState.Route;
          // Leaving picker results clears the search pins and the model's results, cancels route
          // calculation, opens the component and shows the transport toggle again.
          PlacesHelper.ClearSearchResults(true);
          this.model.ClearAllResults();

          this.model.CancelRouteCalculation(true);

          this.DirectionsExpComp.SetOpen(true, true, false, false, false, true, -1);
          this.model.ShowTransportToggle = true;

          ret = true;
          break;

        case DirectionsViewModel.DirectionsState.PickerResultsLoading:
          this.model.VisualState = DirectionsViewModel.DirectionsState.PickerSearch;
          // The pending places request is cancelled so no results arrive for the abandoned search.
          this.model.CancelPlacesRequest();

          ret = true;
          break;
      }

      return ret;
    }

    private void ShowPickerResultsOnMap(SearchResult[] results, SearchResult pinToOpen = null)
    {
      // Null or empty results leave the pin layer untouched.
      if (results != null && results.Length > 0)
      {
        // Create a Layer as holder of pin results
        Layer pinLayer = AppLayers.PinLayer;
        pinLayer.MapObjects.Clear();

        // The pin to open is kept only if the results contain it (compared with ==); otherwise no
        // pin is opened.
        pinToOpen = pinToOpen != null && results.Any(result => result == pinToOpen) ? pinToOpen : null;

        // Favorite information is merged into the results first, and the pins are drawn from the
        // callback.
        PlacesHelper.UpdateFavoriteInfoToResults(results, (searchResults) =>
        {
          PlacesHelper.ShowSearchResultsOnMap(searchResults, pinToOpen, true, true, true, model.PickerAction);
        });
      }
    }

    private void UpdateMenuItems()
    {
      // The menu is enabled first and stays enabled when there are no menu items; only the
      // PickerResults state disables it.
      var appBar = this.ExpandableComponent.ApplicationBar;
      var menuItems = appBar.MenuItems;
      this.DirectionsExpComp.ApplicationBar.IsMenuEnabled = true;
      if (menuItems == null)
      {
        return;
      }

      if (this.model.VisualState == DirectionsViewModel.DirectionsState.PickerResults)
      {
        this.DirectionsExpComp.ApplicationBar.IsMenuEnabled = false;
      }
    }

    private void OnMapDimmerTapped(object sender, System.Windows.Input.GestureEventArgs e)
    {            
      // A tap on the dimmed map first tries an inner step, and the component collapses if that
      // step landed in Route.
      if (this.HandleInnerPageNavigation())
      {
        if (this.model.VisualState == DirectionsViewModel.DirectionsState.Route)
        {
          this.DirectionsExpComp.SetOpen(false, true, false, false, false, true, -1);
        }
      }
      else
      {
        var phoneFrame = ApplicationExtensions.GetRootFrame(Application.Current);

        // If the page is a PlacePickerPage and PlaceDetailsPage is behind we need to remove that page.
        if (this.NavigationService.BackStack.Any(page => page.Source.OriginalString.Contains("/CydeNo;component/UIProcess/PlaceDetailsPage.xaml")))
        {
          phoneFrame.RemoveBackEntry();
        }

        // When going back fails, map interaction is flagged and the main page is opened instead.
        if (!CydeNo.OneWorld.Extensions.GoBack(Application.Current))
        {
          MapService.Current.MapInteractionDetected = true;

          phoneFrame.Navigate(new Uri("/CydeNo;component/UIProcess/Main.xaml", UriKind.Relative));
        }
      }
    }

    private void OnForcedSuggestionRequested(object sender, GeneralEventArgs e)
    {
      var result = e.Result as string;
      // Reacts only when the forced suggestion is the localized My Position string.
      if (result == null || !result.Equals(LocalizedResourceStrings.DIRECTIONS_MYPOSITION))
      {
        return;
      }

      // My Position goes into the end when the destination is being picked, otherwise into the
      // start; the other end is kept.
      bool setDestination = this.model.PickerAction == ActionType.DirectionsDestination;

      var comboRouteType = NavigationMessageType.GetDirections;
      var endPlace = setDestination ? MapsLocationWatcher.GetMyPositionResult() : this.model.End;
      var options = new RouteOptions()
      {
        Mode = this.model.CurrentMode,
        IsSmartRoutingUsed = this.model.UseSmartRouting
      };      

      var startPlace = setDestination ? this.model.Start : MapsLocationWatcher.GetMyPositionResult();

      this.HandleNavigationMessage(new DirectionsNavigationMessage(comboRouteType, endPlace, options, startPlace, (ExpandableComponentData)null), true);
      this.model.VisualState = DirectionsViewModel.DirectionsState.Route;
    }

    /// <summary>
    /// Has three branches. A result for another mode can switch smart routing off and return early.
    /// A failure of all routes in the current mode goes back to an earlier directions page. Success
    /// shows the route and resets the map.
    /// </summary>
    private void OnModelRouteCalculated(object sender, RouteProvider.TransportMode mode, bool failed = false)
    {
      if (mode != this.model.CurrentMode)
      {
        // As soon as there is no maneuver shown for smart route, need to set to false.
        var routeProvider = sender as RouteProvider;
        // When every mode is calculated, smart routing is on and the current mode has a route but
        // no maneuvers, smart routing is switched off and the current mode is requested again.
        if (this.model.AllRoutesCalculated && this.model.UseSmartRouting && routeProvider != null && routeProvider.GetRoute(this.model.CurrentMode) != null && !this.model.HasRouteManeuvers)
        {
          this.model.UseSmartRouting = false;
          this.model.RequestRoute(this.model.Start, this.model.End, this.model.CurrentMode);
        }

        return;
      }
      else if (failed && this.model.AllRoutesFailed)
      {
        int backEntryCount = 0;
        // Here, because current page has not be pushed to back stack yet, there should be one page less than retrieved page count. We need to remove it.
        foreach (var entry in this.NavigationService.BackStack)
        {
          backEntryCount++;
          if (entry.Source.OriginalString.Contains(PageUrl))
          {
            if (backEntryCount > 0)
            {
              PhoneApplicationFrame appFrame = ApplicationExtensions.GetRootFrame(Application.Current);
              for (int i = 0; i < backEntryCount - 1; i++)
              {
                appFrame.RemoveBackEntry();
              }

              CydeNo.OneWorld.Extensions.GoBack(Application.Current);
            }

            return;
          }
        }

        // Reached only when no earlier directions page exists; the failed route is removed from
        // the map.
        if (this.routeLayer != null)
        {
          this.routeLayer.MapObjects.Clear();
        }
      }
      else
      {
        // Retrieve if there is a new route calculated before coming to this point. This will be used by OnBackKeyPress to 
        // navigate back when we are using a route.
        this.model.HasNewRouteCalculated = this.NavigationService.BackStack
          .Any(elem =>
            elem.Source.OriginalString.StartsWith(DirectionsTileUrlBase) ||
            elem.Source.OriginalString.StartsWith(PageUrl)
        );

        var app = Application.Current as App;
        if (app != null)
        {
          app.ClearBackStack(true);
        }

        var routeProvider = sender as RouteProvider;
        if (routeProvider != null)
        {
          this.routeLayer.Route = routeProvider.GetRoute(mode) as ManagedRoute;
        }

        var mapService = MapService.Current;
        
        var msg = this.NavigationMessage as MapListNavigationMessage;
        // The map zooms to the route unless a reverse-geocode, favorite or place bubble from the
        // navigation message is open.
        bool saveZoomLevel = (msg == null) || (msg.InfoBubbleData == null) || !(mapService.MapControl.IsInfoBubbleOpen &&
          (msg.InfoBubbleData is RevGeoInfoBubbleData || msg.InfoBubbleData is FavoriteInfoBubbleData || msg.InfoBubbleData is PlaceInfoBubbleData)
        );

        if (saveZoomLevel)
        {
          this.routeLayer.ZoomToRoute();
        }

        //Reset head up and track to North
        mapService.IsMapTracking = false;
        // Heading is reset to north now and once more on the next ResolveCompleted, through a
        // handler that removes itself.
        CydeNo.Services.MapService.Current.MapControl.Heading = 0;
        EventHandler<MapResolveCompletedEventArgs> handler = null;
        handler = (s, a) =>
            {
                CydeNo.Services.MapService.Current.MapControl.ResolveCompleted -= handler;
                CydeNo.Services.MapService.Current.MapControl.Heading = 0;
            };
        CydeNo.Services.MapService.Current.MapControl.ResolveCompleted -= handler;
        CydeNo.Services.MapService.Current.MapControl.ResolveCompleted += handler;

        //Scroll Expandable header scrollviewer to top
        ScrollViewer sv = null;
        // The maneuver list's scroll viewer is looked for under the second child of the body grid.
        var maneuversGrid = this.DirectionsExpComp.BodyContent as Grid;
        if ((maneuversGrid != null) && (maneuversGrid.Children != null) && (maneuversGrid.Children.Count > 1))
        {
          sv = maneuversGrid.Children[1].FindScrollViewer();
        }

        if (sv != null)
        {
          sv.ScrollToVerticalOffset(0);
        }
      }

      // Reached after success and after an all-failed result with no earlier directions page.
      this.model.ClearAllResults(); 
    }

    private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "VisualState":
        case "AllRoutesFailed":
          this.UpdateVisualState();
          break;

        case "End":
        case "Start":
          // An end is drawn on the route layer only if CanUseAsWaypoint accepts it.
          this.routeLayer.Start = DirectionsHelper.CanUseAsWaypoint(this.model.Start, this.model.PreserveOldMyPosition) ? this.model.Start : null;
          this.routeLayer.End = DirectionsHelper.CanUseAsWaypoint(this.model.End, this.model.PreserveOldMyPosition) ? this.model.End : null;
          break;

        case "HeaderState":
          var headerState = this.model.HeaderState;
          // Only the Error and Empty header states cause a visual-state update.
          if (headerState == ExpCompHeaderControl.HeaderState.Error || headerState == ExpCompHeaderControl.HeaderState.Empty)
          {
            this.UpdateVisualState();
          }

          break;
      }
    }
    private void CleanupMap()
    {
      // Search pins are cleared only when the model holds picker results.
      if (this.model != null && this.model.PlacesResults != null && this.model.PlacesResults.Length > 0)
      {
        PlacesHelper.ClearSearchResults(true);
      }

      if (Application.Current.GetCurrentPage() is Directions)
      {
        // No need to close the InfoBubble because the Route will still be shown and it's useful to see the Route's Name
        return;
      }

      MapService.Current.CloseInfoBubble(false);
      this.routeLayer.Clear();
    }

    private void OnPickerSearchRequested(object sender, GeneralEventArgs e)
    {
      this.DirectionsExpComp.SetOpen(false, false, false, false, false, true, -1);

      // Guid.Empty is used when the event carries no request handle.
      Guid requestHandle = e.Result is Guid ? (Guid)e.Result : Guid.Empty;
      this.model.SetSearchStarted(this.SearchTextBox.SearchTerm, true, requestHandle);
      this.model.VisualState = DirectionsViewModel.DirectionsState.PickerResultsLoading;
    }

    private void OnPickerSearchCanceled(object sender, EventArgs e)
    {
      // A cancel is handled only in PickerSearch or NoResults.
      if (this.model.VisualState == DirectionsViewModel.DirectionsState.PickerSearch || this.model.VisualState == DirectionsViewModel.DirectionsState.NoResults)
      {
        this.HandleInnerPageNavigation();
      }
    }

    private void UpdateVisualState(bool handleExpComp = true)
    {
      // The five bubble templates are first reset to their normal versions; the picker states then
      // override all five with the directions reverse-geocode template.
      this.UpdateMenuItems();

      if (MapService.Current.MapControl != null)
      {
        MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(RevGeoInfoBubbleData), typeof(RevGeoBubble));
        MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(MyPositionInfoBubbleData), typeof(MyPositionBubble));
        MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(PtInfoBubbleData), typeof(PtBubble));
        MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(FavoriteInfoBubbleData), typeof(PlaceBubble));
        MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(RouteFlagData), typeof(RouteFlagBubble));
      }

      string state;
      switch (this.model.VisualState)
      {
        case DirectionsViewModel.DirectionsState.PickerResults:
        case DirectionsViewModel.DirectionsState.PickerResultsLoading:
          state = "PickerResults";

          // Only the end that is not being picked is shown. Picking the origin hides the start and
          // shows the end if it is usable; otherwise the start is shown and the end hidden.
          this.routeLayer.Start = this.model.PickerAction == ActionType.DirectionsOrigin ? null : DirectionsHelper.CanUseAsWaypoint(this.model.Start, this.model.PreserveOldMyPosition) ? this.model.Start : null;
          this.routeLayer.End = this.model.PickerAction != ActionType.DirectionsOrigin ? null : DirectionsHelper.CanUseAsWaypoint(this.model.End, this.model.PreserveOldMyPosition) ? this.model.End : null;

          if (MapService.Current.MapControl != null)
          {
            MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(RevGeoInfoBubbleData), typeof(DirectionsRevGeoBubbleTemplate));
            MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(MyPositionInfoBubbleData), typeof(DirectionsRevGeoBubbleTemplate));
            MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(PtInfoBubbleData), typeof(DirectionsRevGeoBubbleTemplate));
            MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(FavoriteInfoBubbleData), typeof(DirectionsRevGeoBubbleTemplate));
            MapService.Current.MapControl.InfoBubbleTemplateResolver.OverrideContentTemplate(typeof(RouteFlagData), typeof(DirectionsRevGeoBubbleTemplate));
          }

          break;

        case DirectionsViewModel.DirectionsState.PickerSearch:
          state = "PickerSearch";
          this.DirectionsExpComp.SetOpen(false, true, false, true, false, true, -1);
          break;

        case DirectionsViewModel.DirectionsState.NoResults:
          state = "PickerNoResults";
          break;

        default:
          // The default covers Route and any unlisted state. It clears search pins and shows the
          // cached route with both ends.
          state = "DirectionsView";
          PlacesHelper.ClearSearchResults(false);
          if (this.model.RouteProvider.GetRoute(this.model.CurrentMode) != null)
          {
            this.routeLayer.Route = this.model.RouteProvider.GetRoute(this.model.CurrentMode) as ManagedRoute;
            this.routeLayer.Start = this.model.Start;
            this.routeLayer.End = this.model.End;
          }

          if (handleExpComp)
          {
            // The component opens when every route was calculated and all failed, or when either
            // end cannot be used as a waypoint.
            this.DirectionsExpComp.SetOpen(this.model.AllRoutesCalculated && this.model.AllRoutesFailed 
                                            || !DirectionsHelper.CanUseAsWaypoint(this.model.Start, this.model.PreserveOldMyPosition)
                                            || !DirectionsHelper.CanUseAsWaypoint(this.model.End, this.model.PreserveOldMyPosition),
                                            true, false, false, false, true, -1);
          }

          break;
      }

      // The state names must match the visual states defined in the page's XAML.
      VisualStateManager.GoToState(this, state, true);
    }

    /// <summary>
    /// Clears the bar, then adds pin and share (share only when allowed) when the application is an
    /// App, refresh when requested, and search always. Visibility and enabled state follow model
    /// bindings.
    /// </summary>
    private void AddAppBarIcons(bool showRefreshButton = true)
    {
      var expandableApplicationBar = (this.DirectionsExpComp.ApplicationBar as BindableApplicationBar);
      if (expandableApplicationBar != null)
      {
        expandableApplicationBar.ClearButtons();
      }

      if (Application.Current is App)
      {
        // Pins to start
        var button = new BindableApplicationBarIconButton()
        {
          IconUri = new Uri("/Images/icons/appbar.pin.png", UriKind.Relative),
          Text = LocalizedResourceStrings.MENU_ITEM_PIN_TO_START,
          Command = this.model.PinRouteCommand
        };
        button.SetBinding(BindableApplicationBarIconButton.IsEnabledProperty, new Binding("CanPinRoute") { Source = this.model });
        button.SetBinding(BindableApplicationBarIconButton.IsVisibleProperty, new Binding("ShowRouteContent") { Source = this.model });

        this.DirectionsExpComp.ApplicationBar.Buttons.Add(button);

        // Share button
        if (ChinaConfiguration.IsShareRouteAllowed)
        {
          BindableApplicationBarIconButton shareButton = null;

          shareButton = new BindableApplicationBarIconButton()
          {
            IconUri = new Uri("/Images/icons/appbar.share.png", UriKind.Relative),
            Text = LocalizedResourceStrings.MENU_ITEM_SHARE,
            Command = this.model.ShareRouteCommand,
          };
          shareButton.SetBinding(BindableApplicationBarIconButton.IsEnabledProperty, new Binding("CanShareRoute") { Source = this.model });
          shareButton.SetBinding(BindableApplicationBarIconButton.IsVisibleProperty, new Binding("ShowRouteContent") { Source = this.model });

          this.DirectionsExpComp.ApplicationBar.Buttons.Add(shareButton);
        }
      }

      if (showRefreshButton)
      {
        var refreshButton = new BindableApplicationBarIconButton()
        {
          IconUri = new Uri("/Images/icons/appbar.refresh.png", UriKind.Relative),
          Text = LocalizedResourceStrings.MENU_ITEM_REFRESH,
          Command = this.model.RefreshRouteCommand,
        };
        refreshButton.SetBinding(BindableApplicationBarIconButton.IsEnabledProperty, new Binding("CanRefreshRoute") { Source = this.model });
        refreshButton.SetBinding(BindableApplicationBarIconButton.IsVisibleProperty, new Binding("ShowRouteContent") { Source = this.model });

        this.DirectionsExpComp.ApplicationBar.Buttons.Add(refreshButton);
      }

      // Search button
      var searchButton = new BindableApplicationBarIconButton()
      {
        IconUri = new Uri("/Images/icons/appbar.feature.search.rest.png", UriKind.Relative),
        Text = LocalizedResourceStrings.APP_BAR_SEARCH,
        Command = new GenericCommand(() => { this.model.HeaderSubText = null; this.model.HeaderText = null; this.DirectionsExpComp.SetOpen(false, true, false, false, false, false, -1); this.model.VisualState = DirectionsViewModel.DirectionsState.PickerSearch; })
      };
      searchButton.SetBinding(BindableApplicationBarIconButton.IsVisibleProperty, new Binding("ShowSearchResultContent") { Source = this.model });

      this.DirectionsExpComp.ApplicationBar.Buttons.Add(searchButton);
    }

    /// <summary>
    /// Used for both ends. Only a place with an id and no location is looked up; any failure
    /// returns the place unchanged, and null comes back as null.
    /// </summary>
    private async Task<SearchResult> GetStartPlaceAsync(SearchResult parsedPlace)
    {
      if ((parsedPlace != null) && (parsedPlace.Id != null) && (parsedPlace.Location == null))
      {
        try
        {
          return await PlaceService.Current.GetPlaceDetailsAsync(parsedPlace.Id);
        }
        catch (Exception) { }
      }

      return parsedPlace;
    }

    /// <summary>
    /// Centers the map when the message has a known center, resolves both places, fills missing My
    /// Position locations with the last fix (GeoCoordinate.Unknown when there is none), and then
    /// applies the options and the recalculation decision.
    /// </summary>
    private async Task HandleDirectionsNavigationMessage(DirectionsNavigationMessage msg, bool preserveOldMyPosition = false)
    {
      if (msg == null)
      {
        return;
      }

      MapControl mapControl = MapService.Current.MapControl;
      if (msg.Center != null && !msg.Center.IsUnknown)
      {
        MapService.Current.IsMapTracking = msg.Tracking;
        mapControl.Center = msg.Center;
      }

      var last = mapControl.LocationSource != null && mapControl.LocationSource.Location != null ? mapControl.LocationSource.Location : GeoCoordinate.Unknown;

      var newEnd = await this.GetStartPlaceAsync(msg.EndPlace);
      if (newEnd != null && newEnd.IsMyPosition)
      {
        if (newEnd.Location == null || newEnd.Location.IsUnknown)
        {
          newEnd.Location = last;
        }
      }

      var newStart = await this.GetStartPlaceAsync(msg.StartPlace);
      if (newStart != null && newStart.IsMyPosition)
      {
        if (newStart.Location == null || newStart.Location.IsUnknown)
        {
          newStart.Location = last;
        }
      }

      this.recalculateRoute = true;
      this.model.End = newEnd ?? this.model.End;
      // Start falls back to the current start, then to a new My Position result when the end is
      // not My Position and a fix is known. Example: end set to a place, no start, fix known gives
      // a start at My Position.
      this.model.Start = newStart ?? this.model.Start ?? ((this.model.End == null || !this.model.End.IsMyPosition) && !last.IsUnknown ? MapsLocationWatcher.GetMyPositionResult() : null);
      if (!preserveOldMyPosition)
      {
        this.model.RestoreMyPosition();
      }

      if (msg.Options != null)
      {
        this.model.UseSmartRouting = msg.Options.IsSmartRoutingUsed;
        this.model.CurrentMode = msg.Options.Mode;

        var isInitializedView = this.model.VisualState == DirectionsViewModel.DirectionsState.Route || this.model.VisualState == DirectionsViewModel.DirectionsState.PickerSearch;

        // The toggle is forced visible while the page is already in Route or PickerSearch.
        this.model.ShowTransportToggle = isInitializedView || msg.Options.TransportToggleVisibility;
      }
      else
      {
        this.model.UseSmartRouting = true;
        // Without options, smart routing is turned on and the mode comes from GetSmartMode.
        this.model.CurrentMode = DirectionsHelper.GetSmartMode(this.model.Start, this.model.End, true, true);
      }

      if (msg.HeaderState == ExpCompHeaderControl.HeaderState.Error)
      {
        this.model.HeaderState = msg.HeaderState;
        this.model.HeaderText = msg.HeaderText;
      }

      if (msg.RecalculateRoute || this.model.RouteProvider.CacheEmpty)
      {
        var startMyPosition = this.model.Start != null && this.model.Start.IsMyPosition;
        var endMyPosition = this.model.End != null && this.model.End.IsMyPosition;

        // If both are my location, keep only one of them depending on the picker action.
        if (endMyPosition && startMyPosition)
        {
          // When both ends are My Position, destination-type picker actions keep the end and every
          // other action keeps the start.
          var isDestination = this.model.PickerAction == ActionType.DirectionsDestination
                              || this.model.PickerAction == ActionType.DirectionsDestinationFromMyPosition
                              || this.model.PickerAction == ActionType.OpenPlacePage;

          this.model.Start = isDestination ? null : this.model.Start;
          this.model.End = isDestination ? this.model.End : null;
        }

        if (this.model.Start == null || this.model.End == null)
        {
          // Cleanup the maneuver list.
          this.model.ClearManeuverList();
        }
      }
      else
      {
        // Without a recalculation request and with a filled cache, GetRoute reuses the cached
        // routes.
        this.recalculateRoute = false;
      }
    }

    private async void RequestRouteAsync()
    {
      // On failure the results and the drawn route are cleared, but the visual state, the back
      // stack and the prompt are touched only while this page is current.
      if (!await this.model.RequestRoute(this.model.Start, this.model.End, this.model.CurrentMode))
      {
        this.model.ClearAllResults();
        if (this.routeLayer != null)
        {
          this.routeLayer.Route = null;
        }

        if (Application.Current.GetCurrentPage() is Directions)
        {
          // When the open-state tombstone key exists, the restored component state is left as it
          // is.
          this.UpdateVisualState(!Storage.ContainsKey(ExpCompOpenTombstoneKey));

          var app = Application.Current as App;
          if (app != null)
          {
            app.ClearBackStack(true);
          }

          this.ShowLocationErrorAsync();
        }
      }
    }

    private async void ShowLocationErrorAsync()
    {
      // Waits about one second on a worker thread before checking whether a prompt is still
      // needed.
      await Task.Factory.StartNew(() => Thread.Sleep(1000));
      if (this.model.ShouldHandleLocationError)
      {
        var pickedLocationService = LocationHelper.CheckPositioningEnabled(true, NokiaUriMapper.EntryPoint != AppEntrypoint.Main);
        // The flag is cleared before acting, so the prompt appears at most once per arming.
        this.model.ShouldHandleLocationError = false;

        if (pickedLocationService)
        {
          // After the user picks a location service, empty or My Position ends are refreshed with
          // a new My Position result and the route is fetched again.
          if (this.model.Start == null || this.model.Start.IsMyPosition)
          {
            this.model.Start = MapsLocationWatcher.GetMyPositionResult();
          }

          if (this.model.End == null || this.model.End.IsMyPosition)
          {
            this.model.End = MapsLocationWatcher.GetMyPositionResult();
          }

          this.ExpandableComponent.SetOpen(false, true, false, false, false, true, -1);
          this.GetRoute();
        }
      }
    }

    #endregion
  }  
}
