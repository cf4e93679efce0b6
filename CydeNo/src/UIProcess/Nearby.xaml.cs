using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using CydeNo.i18n;
using CydeNo.Navigation;
using CydeNo.Navigation.Mapper;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities.Place;
using CydeNo.UIComponents;
using CydeNo.UIComponents.ExpCompHeaders;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.InfoBubble.Data;
using CydeNo.UIComponents.LiveSight;
using CydeNo.UIComponents.Navigation;
using CydeNo.UIProcess.ViewModels;
using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

namespace CydeNo.UIProcess
{
	public partial class Nearby : ArPage
	{
		public const string PageUrl = "/CydeNo;component/UIProcess/NearbyPage.xaml";

		/// <summary>
		/// Time to wait for a valid gps signal before refreshing the screen
		/// </summary>
		private const double GpsLookupTimeout = 15;

		/// <summary>
		/// The scroll viewer inside the expandable component
		/// </summary>
		private readonly ScrollViewer scrollViewer;

		/// <summary>
		/// Indicates whether the current or previous page should be shown
		/// </summary>
		private bool navigateBack;

		/// <summary>
		/// The view model for the nearby list
		/// </summary>
		private NearbyViewModel model;

		/// <summary>
		/// If there are no valid gps signals causing an endless loading
		/// and the user stays on the page for 15 seconds we should finish it
		/// </summary>
		private DispatcherTimer gpsLookupTimer;

		/// <summary>
		/// The button that pins the current category or search results to the start page
		/// </summary>
		private BindableApplicationBarIconButton pinCategoryButton;

		/// <summary>
		/// The button that refreshes the nearby content
		/// </summary>
		private BindableApplicationBarIconButton refreshButton;

		/// <summary>
		/// Initializes a new instance of the Nearby class
		/// </summary>
		public Nearby()
			: base(AppBasePage.PageType.Context)
		{
			this.InitializeComponent();

			this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection;

			// local field initialization
			this.scrollViewer = UIHelpers.FindScrollViewer(this.ExpandableComponent.BodyContent);
			// The model is never assigned in this constructor; it must already exist here, created
			// lazily by GetViewModel during base construction, or this subscription throws.
			this.model.PropertyChanged += this.OnViewModelPropertyChanged;
			this.LayoutRoot.DataContext = this.model;
		}

		#region reimplementation of ArPage

		/// <summary>
		/// Gets the page tombstone id
		/// </summary>
		protected override string PageTombStoneId
		{
			get { return "/Nearby"; }
		}

		protected override string PageUri
		{
			get
			{
				return PageUrl;
			}
		}

		/// <summary>
		/// Gets called when app is either jumbd to directly or we are navigating from this page to another
		/// and then later come back
		/// </summary>
		/// <param name="backStackWillBeCleared">Flag to indicate whether the applications backstack will be cleared</param>
		protected override void HandlePageNavigationChanged(bool backStackWillBeCleared)
		{
			base.HandlePageNavigationChanged(backStackWillBeCleared);
			this.ClearContent();
		}

		/// <summary>
		/// Retrieves the AR view model
		/// </summary>
		/// <returns>The AR specific view model</returns>
		protected override IArViewModel GetViewModel()
		{
			// Creates the model on first request so the base page and the constructor share one
			// instance for the page's lifetime.
			return this.model ?? (this.model = new NearbyViewModel());
		}

		#endregion

		#region Events

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{

			// Ads messages are handled before anything else because a failed ad flow must fall
			// back to the tombstoned places state.
			var mes = NavigationMessage.Current as AdsNavigationMessage;
			if (mes != null)
			{
				//we need to clear this because this is a static variable
				NavigationMessage.Current = null;
				if (mes.IsFailed)
				{
					//RestoreTombstone will return EmptyNavigationMessage (non-Ad) restoring the data from tombstone
					RestoreTombstone();
					// This reads the instance message that RestoreTombstone just set, not the
					// static current one.
					var placesMessage = NavigationMessage as PlacesNavigationMessage;
					if (placesMessage != null)
					{
						placesMessage.AdvertisementData = null;
						if (placesMessage.InfoBubbleData is AdsInfoBubbleData)
						{
							placesMessage.InfoBubbleData.Close(false);
							placesMessage.InfoBubbleData = null;
						}
						// The cleaned message is stored back so a later restore does not bring the
						// failed ad or its bubble back.
						Storage.SetState(placesMessage);
					}
					this.model.RemoveAd();
				}
			}

			// Check if we should navigate back
			if (this.navigateBack)
			{
				GoBack();
			}
			var initGps = false;
			// Clear loaded
			Loaded -= OnNearbyPageLoaded;
			// Removing first keeps the handler attached once even when the page is navigated to
			// repeatedly.
			Loaded += OnNearbyPageLoaded;

			// Create a default navigation message if required
			// The message will be null if the page was not opened from another page
			// in that situation we need to switch on the GPS
			if (e.NavigationMode == NavigationMode.New)
			{
				var arMessage = NavigationMessage.Current as ArNavigationMessage;
				if (arMessage != null && arMessage.ArData != null)
				{
					// Pages opened into AR mode skip the list and GPS logic entirely and only
					// carry over origin, category and results.
					if (arMessage.ArData.InArMapMode || arMessage.ArData.StartInArMapMode)
					{
						PlacesHelper.ClearSearchResults(true);
						this.model.IsArStartedImmediately = arMessage.ArData.StartInArMapMode;

						base.OnNavigatedTo(e);
						var message = arMessage as PlacesNavigationMessage;
						if (message != null)
						{
							this.model.Origin = message.Origin ?? this.model.Origin;
							this.model.ExploreCategory = message.ExploreCategory ?? this.model.ExploreCategory;
							this.model.ExploreResults = message.ExploreResults;
						}
						arMessage.InfoBubbleData = null;
						return;
					}
				}

				var phoneApplicationFrame = ApplicationExtensions.GetRootFrame(Application.Current);
				// True when the page was reached from outside the app or is the first entry in the
				// frame's back stack.
				bool frameNavigationInitiator = !e.IsNavigationInitiator ||
												(phoneApplicationFrame != null && !phoneApplicationFrame.BackStack.Any());

				// GPS is only started when the app was not launched from its main entry and this
				// page is the start of the flow.
				initGps = NokiaUriMapper.EntryPoint != AppEntrypoint.Main && frameNavigationInitiator;

				if (initGps)
				{
					Loaded += OnNearbyPageLoadedWithoutGps;
				}
			}

			// Bind the pin category button
			this.SetEnabledPropertyBinding(this.pinCategoryButton, "CanPinCategory");
			this.SetEnabledPropertyBinding(this.refreshButton, "CanRefresh");

			if (this.model.FinishedLoading)
			{
				this.model.UpdateContent();
			}

			// Content and bindings are set up before the base call so restored state is applied to
			// an up-to-date model.
			base.OnNavigatedTo(e);

			if (e.NavigationMode == NavigationMode.New && !e.IsNavigationInitiator)
			{
				var mapNavigationMessage = NavigationMessage as MapNavigationMessage;
				// Map tracking follows the incoming message only on external new navigation;
				// otherwise the current tracking state is kept.
				MapService.Current.IsMapTracking = mapNavigationMessage != null && mapNavigationMessage.Tracking;
			}

			var placesNavigationMessage = NavigationMessage as PlacesNavigationMessage;
			// Returning into AR map mode only restores the ad; reloading would discard the AR
			// results.
			if (e.NavigationMode == NavigationMode.Back && !e.IsNavigationInitiator && this.InArMapMode)
			{
				// coming back from CategoryResultsPage
				if (placesNavigationMessage != null && placesNavigationMessage.AdvertisementData != null)
				{
					this.model.RestoreAd(placesNavigationMessage.AdvertisementData, placesNavigationMessage.MapTeaserState, placesNavigationMessage.ImpressionTrackingToSend);
				}
				return;
			}

			if (!this.model.FinishedLoading)
			{
				// try to load cached resources
				if (placesNavigationMessage != null)
				{
					if (placesNavigationMessage.Origin != null)
					{
						this.model.Origin = placesNavigationMessage.Origin;
					}

					this.model.ExploreCategory = placesNavigationMessage.ExploreCategory ?? this.model.ExploreCategory;
					this.model.ExploreResults = placesNavigationMessage.ExploreResults;
					this.model.HeaderText = placesNavigationMessage.HeaderText;
					this.model.SelectedResultIndex = placesNavigationMessage.SelectedResultIndex;

					if (placesNavigationMessage.PlacesResults != null && placesNavigationMessage.PlacesResults != this.model.PlacesResults)
					{
						this.model.PlacesResults = placesNavigationMessage.PlacesResults;
					}

					// A non-empty cached result list counts as loaded, so no new nearby request is
					// made.
					if (this.model.PlacesResults != null && this.model.PlacesResults.Length > 0)
					{
						this.model.FinishedLoading = true;
						// look if this page was opened via new navigation; if so
						// this requests the data every time and this may find the wrong item to
						// which the map is centered
						this.model.AddNearbySearchResults(false, true, (e.NavigationMode != NavigationMode.Back));
					}
					
					// sometimes we are in an incomplete state: the page has states, elected state and coming back from Main currently
					// does not have sufficient information; in such a case we will revert back to complete page state and do full update
					if (this.model.FinishedLoading && e.NavigationMode == NavigationMode.Back)
					{
						if (placesNavigationMessage.AdvertisementData != null)
						{
							this.model.RestoreAd(placesNavigationMessage.AdvertisementData, placesNavigationMessage.MapTeaserState, placesNavigationMessage.ImpressionTrackingToSend);
						}
						placesNavigationMessage.ApplyMapState(true);

						return;
					}

					MapService.Current.ApplyInfoBubbleState(placesNavigationMessage.InfoBubbleData);
				}

				// show gps or request nearby areas
				if (initGps)
				{
					var location = MapService.Current.MapControl.LocationSource;
					// While positioning is still searching or calibrating, the list waits for a
					// fix; otherwise the layout handler drives the first load.
					if (location != null && (location.Status == LocationStatus.Searching || location.Status == LocationStatus.Calibrating))
					{
						this.WaitForValidPosition();
					}
				}
				else
				{
					this.RefreshContent(false);
				}
			}

			// After back is pressed in DirectionsOverviewPage
			else if (e.NavigationMode != NavigationMode.New && this.model.PlacesResults != null &&
					this.model.PlacesResults.Length > 0 && this.model.SelectedResultIndex >= 0)
			{
				// The selected index is assumed to be inside PlacesResults; an index at or past
				// the length throws.
				PlacesHelper.ShowInfoBubbleForSearchResult(this.model.PlacesResults[this.model.SelectedResultIndex], false);
			}

			// restore adData to non-Ads flows since in non-Ads flow, we come back to state which is stored independent of adData
			// so without this no ad would get re-shown when user navigates back after opening non-geo sticky teaser on teaser or bubble
			if (placesNavigationMessage != null && placesNavigationMessage.AdvertisementData != null)
			{
				this.model.RestoreAd(placesNavigationMessage.AdvertisementData, placesNavigationMessage.MapTeaserState, placesNavigationMessage.ImpressionTrackingToSend);
			}
        }

		protected override void OnRemovedFromJournal(JournalEntryRemovedEventArgs e)
		{
			base.OnRemovedFromJournal(e);
			// Resets reference count, so that any resources used in DataTemplate are released. 
			// This will ensure DataTemplate is unloaded from memory when navigated away from this page
			this.ExploreList.ItemTemplate = null;
			this.model.PropertyChanged -= this.OnViewModelPropertyChanged;
		}

		/// <summary>
		/// Gets called when the page is navigated from
		/// </summary>
		/// <param name="e">The associated navigation event args</param>
		protected override void OnNavigatedFrom(NavigationEventArgs e)
		{
			// If an outstanding request exists cancel it
			this.model.CancelAllRequests();

			// Remember that there is nothing to show, so the next OnNavigatedTo leaves the page
			// instead of showing an empty list.
			this.navigateBack = !this.model.HasPreviousResults && !this.model.HasPlacesResults;
			if (!this.model.HasPlacesResults)
			{
				// Restore the result of pre-AR category
				this.model.RestorePreviousResults();
			}
			this.model.RemoveMapDimmerBinding();

			base.OnNavigatedFrom(e);

			if (this.pinCategoryButton != null)
			{
				this.pinCategoryButton.IsEnabled = true;
			}
		}

		protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
		{
			// While loading, back cancels the load instead of leaving the page.
			if (this.LoadingGrid.Visibility == Visibility.Visible)
			{
				e.Cancel = true;
				this.model.LoadingGridTapCommand.Execute(null);
				return;
			}
			else if (this.CategoryFilter.Visibility == Visibility.Visible)
			{
				// Back closes the category filter first; the base handler still runs and can see
				// the cancel.
				e.Cancel = true;
				this.model.CurrentNearbyView = NearbyViewModel.NearbyView.NormalView;
			}

			base.OnBackKeyPress(e);
			// Reset the header strings if in AR mode
			if (this.InArMapMode)
			{
				this.model.SetHeaderStrings(-1, null);
			}

			// Bubble and ad are only dropped when the page is really being left.
			if (!e.Cancel)
			{
				// Close the info bubble
				MapService.Current.CloseInfoBubble(false);
				this.model.RemoveAd();
			}
		}

		/// <summary>
		/// Gets called when the map dimmer is tapped
		/// </summary>
		/// <param name="sender">The sender of the tap event</param>
		/// <param name="e">The associated gesture event args</param>
		protected override void OnMapDimmerTapped(object sender, System.Windows.Input.GestureEventArgs e)
		{
			// If an outstanding request exists cancel it
			this.model.CancelAllRequests();

			// Taps on the dimmer are ignored while the live camera view is showing.
			if (this.model.CurrentLiveSightView == ArView.LiveSightView)
			{
				return;
			}

			// if map mode then exit 
			base.OnMapDimmerTapped(sender, e);
			if (this.InArMapMode)
			{
				this.model.SetHeaderStrings(-1, null);
			}
			else
			{
				// if suggestion list is already shown, return
				if (this.model.HasPlacesResults)
				{
					return;
				}
				// no AR map mode, close ExpCompponent, and naviate back with places result
				this.ExpandableComponent.Visibility = Visibility.Collapsed;
				// The closing message is only posted when there is a page to receive it.
				if (this.NavigationService.CanGoBack)
				{
					MapListNavigationMessage message = new MapListNavigationMessage(
						NavigationMessageType.Out, null, new ExpandableComponentData { IsOpen = false });
					NavigationMessage.Current = message;
				}
				GoBack();
			}
		}

		/// <summary>
		/// Gets called when the page is closed
		/// </summary>
		protected override void Cleanup()
		{
			// If an outstanding request exists cancel it
			this.model.CancelAllRequests();
			base.Cleanup();
			// Both GPS start handlers are detached so a page being closed does not begin
			// positioning.
			this.Loaded -= OnNearbyPageLoadedWithoutGps;
			this.LayoutUpdated -= OnNearbyPageLayoutUpdated;

			this.ClearContent();
		}

		#endregion

		#region Binding and event handling

		/// <summary>
		/// Binds any used events with event handlers
		/// </summary>
		protected override void BindEvents()
		{
			base.BindEvents();

			PlaceService.Current.ResultReceived += this.OnPlacesServiceResult;

			if (MapService.Current.MapControl != null)
			{
				MapService.Current.MapControl.InfoBubbleOpenStateChanged += this.OnInfoBubbleOpened;
			}

			this.model.PlacesResultsReceived += this.OnPlacesResultsReceived;

			this.ExpandableComponent.StopGesturesBubbling();
			this.ExpandableComponent.Loaded += this.OnExpCompLoaded;

			// Bind to nearby ViewModels event triggering navigation action to starting place page
			this.model.StartingNearbyPlacesRequest += this.OnViewModelStartNearbyPlaceRequest;
		}

		/// <summary>
		/// Unbinds any used events from the event handlers
		/// </summary>
		protected override void UnbindEvents()
		{
			base.UnbindEvents();

			PlaceService.Current.ResultReceived -= this.OnPlacesServiceResult;

			if (MapService.Current.MapControl != null)
			{
				MapService.Current.MapControl.InfoBubbleOpenStateChanged -= this.OnInfoBubbleOpened;
			}

			this.model.PlacesResultsReceived -= this.OnPlacesResultsReceived;

			this.ExpandableComponent.ClearStopGesturesBubbling();
			this.ExpandableComponent.Loaded -= this.OnExpCompLoaded;

			this.model.StartingNearbyPlacesRequest -= this.OnViewModelStartNearbyPlaceRequest;
		}

		#endregion

		#region State handling

		protected override NavigationMessage GetStateMessage()
		{
			var liveSightMessage = NavigationMessage as ArNavigationMessage;

			var stateMessage = new PlacesNavigationMessage(
				this.model.PlacesResults,
				this.model.ExploreResults,
				this.model.ExploreCategory,
				this.model.Origin,
				this.model.HeaderText,
				this.ExpandableComponent != null ?
				this.ExpandableComponent.SaveState() : null,
				new ArData
				{
					InArMapMode = this.InArMapMode,
					StartInArMapMode = (liveSightMessage != null && liveSightMessage.ArData != null) &&
					                   liveSightMessage.ArData.StartInArMapMode
				},
				this.scrollViewer != null ? this.scrollViewer.VerticalOffset : 0)
				{
					SelectedResultIndex = this.model.SelectedResultIndex,
					MapTeaserState = this.model.MapTeaserState,
					AdvertisementData = this.model.AdvertisementData,
					ImpressionTrackingToSend = this.model.AdService != null && this.model.AdService.ImpressionTrackingToSend
				};
			// Bubble data is kept only when no result is selected; with a selection the bubble is
			// rebuilt from the selected result on return instead.
			stateMessage.InfoBubbleData = stateMessage.SelectedResultIndex == -1 ? stateMessage.InfoBubbleData : null;
			return stateMessage;
		}

		/// <summary>
		/// Validates whether the back stack state should be saved or not depending on the results
		/// </summary>
		/// <param name="e">The associated navigation event args</param>
		/// <returns>True if the back stack state should be saved</returns>
		protected override bool IsStateStorable(NavigationEventArgs e)
		{
			// Empty or missing results are not saved, so returning never restores a blank list.
			return this.model.PlacesResults != null && this.model.PlacesResults.Length > 0;
		}

		/// <summary>
		/// Validates is back stack should be restored or not
		/// </summary>
		/// <returns>True if the back stack state should be restored</returns>
		protected override bool IsStateRestorable()
		{ 
			// Back stack state is only restored on a main-entry launch and when the stored state
			// is a places message.
			return (NokiaUriMapper.EntryPoint == AppEntrypoint.Main) && (Storage.GetState() is PlacesNavigationMessage);
		}

		/// <summary>
		/// Restores back stack state
		/// </summary>
		protected override void RestoreState()
		{
			base.RestoreState();

			// restore the places page state
			var msg = NavigationMessage as PlacesNavigationMessage;
			if (msg == null)
			{
				return;
			}

			// Without a stored origin the current map centre is used as the search origin.
			this.model.Origin = msg.Origin ?? new Place {Location = MapService.Current.MapControl.Center};
			this.model.ExploreCategory = msg.ExploreCategory;
			this.model.ExploreResults = msg.ExploreResults;
			this.model.PlacesResults = msg.PlacesResults;
			this.model.FinishedLoading = true;
			this.model.SetHeaderStrings(msg.ZoomLevel, msg.HeaderText);
			this.model.SelectedResultIndex = msg.SelectedResultIndex;

			PlacesHelper.SearchResultsReceived(string.Empty, this.model.PlacesResults);

			this.model.UpdateContent();

			// Only clear search result when we are at the bottom of the nav stack
			PhoneApplicationFrame phoneApplicationFrame = ApplicationExtensions.GetRootFrame(Application.Current);
			bool frameNavigationInitiator = phoneApplicationFrame != null &&
											!phoneApplicationFrame.BackStack.Any();
			// Reset SetCenter operation to prevent change view
			if (frameNavigationInitiator && msg.Origin != null && this.model != null)
			{
				// Only at the bottom of the stack with a stored origin: a pending reverse-geocode
				// would move the view away from the restored origin.
				this.model.CancelRevGeoRequest();
			}

			// restore vertical position
			if (this.ExpandableComponent != null && this.scrollViewer != null)
			{
				// The handler removes itself so the scroll position is restored once, after the
				// component has finished opening.
				EventHandler listener = null;
				listener = (s, e) =>
				{
					this.ExpandableComponent.OpenAnimationCompleted -= listener;
					this.scrollViewer.ScrollToVerticalOffset(msg.VerticalOffset);
				};

				this.ExpandableComponent.OpenAnimationCompleted += listener;
			}
		}

		protected override void RestoreTombstone()
		{
			MapListNavigationMessage modelNavMsg = NavigationMessage as MapListNavigationMessage;
			// The tombstone value replaces the current message; a MapListNavigationMessage
			// captured before this is copied into it below so its map state is not lost.
			this.NavigationMessage = Storage.GetTombstoneValue<object>(this.PageTombStoneId + NavigationMessageTombStoneId, null) as NavigationMessage;

			PlacesNavigationMessage navigationMesage = this.NavigationMessage as PlacesNavigationMessage;
			if (modelNavMsg != null && navigationMesage != null && !(modelNavMsg is PlacesNavigationMessage))
			{
				//map info restore in places search results page
				modelNavMsg.CopyTo(navigationMesage);
				// Only an exact MapListNavigationMessage that is still the global current message
				// is consumed here; subclasses and other messages are left in place, and ArData is
				// dropped so the restored page does not re-enter AR.
				if (modelNavMsg.GetType() == typeof(MapListNavigationMessage) && NavigationMessage.Current == modelNavMsg)
				{
					NavigationMessage.Current = null;
					navigationMesage.ArData = null;
				}
			}
		}
		#endregion

		private void OnPlacesServiceResult(object sender, CommunicationResultArgs e)
		{
			if (e != null && e.Failed && e.RequestType == CommunicationRequestType.GetPlacesNearby)
			{
				this.OnSearchNearbyFailed(e);
			}
		}

		/// <summary>
		/// Clears active content
		/// </summary>
		private void ClearContent()
		{
			// Clear the place cache to ensure that multiple requests are not being used
			if (PlaceService.SearchCache != null)
			{
				PlaceService.SearchCache.Clear();
			}

			// Notify the Map Item controls to ignore updates to free up system resources
			if (this.model.PlacesResults != null)
			{
				PlacesHelper.ClearSearchResults(true);
			}
		}

		/// <summary>
		/// Refreshes the UI
		/// </summary>
		private void RefreshContent(bool handleInitialPositioning)
		{
			var map = MapService.Current.MapControl;

			if (handleInitialPositioning)
			{
				// get the zoomlevel based on current halfSpanSquare value
				// and call searchforplaces method to get the NearBy places information
				// and update the UI
				var message = NavigationMessage as PlacesNavigationMessage;
				LocationRectangle validBounds;
				GeoCoordinate target;
				MapAnimationKind animation;
				double zoom;
				// Target priority: stored origin, then a live GPS fix, then stored map centre,
				// then the last source location.
				if (message != null && message.Origin != null &&
					message.Origin.Location != null && !message.Origin.Location.IsUnknown)
				{
					target = message.Origin.Location;
					zoom = map.ZoomLevel;
					animation = MapAnimationKind.None;
				}
				else if (MapService.Current.MapControl.LocationSource.Status == LocationStatus.Tracking)
				{
					target = MapService.Current.MapControl.LocationSource.Location;
					zoom = CydeNo.OneWorld.Map.DefaultZoom;
					animation = MapAnimationKind.Linear;
				}
				else if (message != null && message.Center != null && !message.Center.IsUnknown)
				{
					target = message.Center;
					zoom = map.ZoomLevel;
					animation = MapAnimationKind.None;
				}
				else
				{
					target = MapService.Current.MapControl.LocationSource.Location;
					zoom = CydeNo.OneWorld.Map.DefaultZoom;
					animation = MapAnimationKind.None;
				}

				// Bounds are computed for the target view before the map moves, so the request
				// matches the view set below.
				validBounds = MapMathHelper.GetLocationRectangle(target, zoom,
					MapService.Current.MapControl.TransformCenter, MapService.Current.MapControl.GetViewPixelBounds());

				// request location list
				this.model.LoadNearby(validBounds);

				EventHandler<CydeNo.OneWorld.MapResolveCompletedEventArgs> handler = null;
				handler = (sender, args) =>
				{
					MapService.Current.MapControl.ResolveCompleted -= handler;
					MapService.Current.MapControl.SetView(animation, target, zoom);
				};

				// If the map is still animating, setting the view now would be overridden; it is
				// applied when the resolve completes.
				if (map.IsViewChanging)
				{
					map.ResolveCompleted += handler;
				}
				else
				{
					handler(this, null);
				}
			}
			else
			{
				// LiveSight mode refresh
				if (this.InArMapMode)
				{
					this.model.RequestLiveSightPlaces();
				}
				else
				{
					// request actual location list
					if (map != null)
					{
						// A zero height means the map has not been laid out and its geo bounds are
						// not usable yet.
						if (map.ActualHeight > 0.0)
						{
							// map is properly sized
							this.model.LoadNearby(map.GetViewGeoBounds());
						}
						else
						{
							// map not yet sized, wait for it to load
							RoutedEventHandler handler = null;
							handler = (s, e) =>
								{
									map.Loaded -= handler;
									model.LoadNearby(map.GetViewGeoBounds());
								};
							map.Loaded += handler;
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when location position is invalid
		/// Displays invalid position header and a timeout 
		/// to refresh the screen
		/// </summary>
		private void WaitForValidPosition()
		{
			this.model.HeaderState = ExpCompHeaderControl.HeaderState.Loading;
			this.model.LoadingText = LocalizedResourceStrings.DIRECTIONS_HEADER_GPS_LOADING_TEXT;

			// Any running timer is stopped before a new one replaces it, so only one timeout can
			// fire.
			if (this.gpsLookupTimer != null && this.gpsLookupTimer.IsEnabled)
			{
				this.gpsLookupTimer.Stop();
			}
			// Example: GpsLookupTimeout of 15 gives a 15 second wait before loading continues
			// without a fix.
			this.gpsLookupTimer = new DispatcherTimer
		
			{
				 Interval = TimeSpan.FromSeconds(GpsLookupTimeout)
			};
			this.gpsLookupTimer.Tick += this.OnGpsLookupTimeout;
			this.gpsLookupTimer.Start();
			
			var location = MapService.Current.MapControl.LocationSource;
			if (location != null)
			{
				// Removing first keeps a single subscription when this method is called again.
				location.LocationChanged -= this.OnLocationChanged;
				location.LocationChanged += this.OnLocationChanged;
			}
		}

		/// <summary>
		/// Called when there was no valid location within the gps lookup timeout
		/// A message box is show and the navigation header is updated showing the last
		/// known position in the navigation header
		/// </summary>
		/// <param name="sender">The sender of the timeout event</param>
		/// <param name="e">The associated event args</param>
		private void OnGpsLookupTimeout(object sender, EventArgs e)
		{
			// This handler also runs from OnLocationChanged with null arguments, when a fix
			// arrives before the timeout.
			this.model.LoadingText = null;
			if (MapService.Current.MapControl.LocationSource != null)
			{
				// Location source is null in some rare cases
				MapService.Current.MapControl.LocationSource.LocationChanged -= this.OnLocationChanged;
			}
			// Timer teardown and the refresh are deferred to the dispatcher so they run on the UI
			// thread after the current event finishes.
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				if (this.gpsLookupTimer != null)
				{
					this.gpsLookupTimer.Tick -= this.OnGpsLookupTimeout;
					if (this.gpsLookupTimer.IsEnabled)
					{
						this.gpsLookupTimer.Stop();
					}
					this.gpsLookupTimer = null;
				}

				// The failure message is only shown when no fix was obtained; a successful fix
				// continues silently.
				if (MapService.Current.MapControl.LocationSource.Status != LocationStatus.Tracking)
				{
					// show message box
					MessageBox.Show(
						LocalizedResourceStrings.POSITIONING_GPS_FAILED_MESSAGE,
						LocalizedResourceStrings.COMMUNICATION_CONNECTION_TIMEOUT_CAPTION,
						MessageBoxButton.OK);
				}

				// continue request
				this.RefreshContent(true);
			});
		}

		/// <summary>
		/// Called when the location is changed
		/// </summary>
		/// <param name="sender">The location sender</param>
		/// <param name="coord">The current location coordinates</param>
		private void OnLocationChanged(object sender, GeoCoordinate coord)
		{
			var location = MapService.Current.MapControl.LocationSource;
			if (location != null && location.Status == LocationStatus.Tracking) // Location source is null some times
			{
				this.OnGpsLookupTimeout(null, null);
			}
		}

		private void OnPlacesResultsReceived(object sender, CommunicationResultArgs e)
		{
			var results = e != null ? e.Result as SearchResult[] : null;
			// With results the older back stack is cleared; with none and no earlier results the
			// page has nothing to show and goes back.
			if (results != null && results.Length > 0)
			{
				var app = Application.Current as App;
				if (app != null)
				{
					// Clear any old navigation destinations of the navigation stack since here we have
					// successfully recieved some places to navigate too.
					app.ClearBackStack(true);
				}
			}
			else if (this.model != null && !this.model.HasPreviousResults)
			{
				this.Dispatcher.EnsureSync(GoBack);
			}
		}

		/// <summary>
		/// Gets called when the page has been loaded
		/// </summary>
		/// <param name="sender">The sender of loaded event</param>
		/// <param name="args">The associated event args</param>
		private void OnNearbyPageLoaded(object sender, RoutedEventArgs args)
		{
			Loaded -= this.OnNearbyPageLoaded;

			var map = MapService.Current.MapControl;
			if (map == null)
			{
				return;
			}

			var dimmer = map.Dimmer;
			if (dimmer == null)
			{
				return;
			}

			dimmer.Tap -= OnMapDimmerTapped;
			dimmer.Tap += OnMapDimmerTapped;
		}

		/// <summary>
		/// Gets called when the page has been loaded
		/// This initialize the gps
		/// </summary>
		/// <param name="sender">The sender of loaded event</param>
		/// <param name="routedEventArgs">The associated event args</param>
		private void OnNearbyPageLoadedWithoutGps(object sender, RoutedEventArgs routedEventArgs)
		{
			Loaded -= this.OnNearbyPageLoadedWithoutGps;
			this.LayoutUpdated += OnNearbyPageLayoutUpdated;
		}

		/// <summary>
		/// Gets called when the page first time layout had been updated
		/// This check if gps enabled or not
		/// </summary>
		/// <param name="sender">The sender of loaded event</param>
		/// <param name="eventArgs">The associated event args</param>
		private void OnNearbyPageLayoutUpdated(object sender, EventArgs eventArgs)
		{
			LayoutUpdated -= this.OnNearbyPageLayoutUpdated;
			// Runs once on the first layout pass so the positioning check happens after the page
			// is visible.
			LocationHelper.CheckPositioningEnabled(true, true);

			// A running timer means a wait is in progress and its timeout will issue the load.
			if ((this.gpsLookupTimer != null) && this.gpsLookupTimer.IsEnabled)
			{
				//as previous invalid gps run is not completed
				//so new request for load nearby items will be sent in OnGpsLookupTimeout
				return;
			}

			var location = MapService.Current.MapControl.LocationSource;
			// With positioning off the current map view is searched instead of waiting for a fix.
			if (location.Status == LocationStatus.Disabled)
			{
				this.RefreshContent(false);
			}
			else if (location.Status != LocationStatus.Tracking)
			{
				this.WaitForValidPosition();
			}
			else
			{
				// A protocol launch that started on another page keeps the current map view rather
				// than centring on the target.
				bool noInitialPositioning = NokiaUriMapper.EntryPoint == AppEntrypoint.Protocol && 
											NokiaUriMapper.StartupUri.OriginalString != PageUrl;
				this.RefreshContent(!noInitialPositioning);
			}
		}

		/// <summary>
		/// Handles when the search nearby service fails to send some nearby data
		/// </summary>
		/// <param name="e">The associated communication result event args</param>
		private void OnSearchNearbyFailed(CommunicationResultArgs e)
		{
			Deployment.Current.Dispatcher.BeginInvoke(() =>
			{
				// Release the Map Item controls to free up system resources
				PlacesHelper.ClearSearchResults(true);
				PlacesHelper.ShowNetworkFailedMessage(e, false);
				GoBack();
			});
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a switch into the live camera view is handled; other property changes are
			// ignored.
			if (e.PropertyName != "CurrentLiveSightView")
			{
				return;
			}
			var liveSightView = this.model.CurrentLiveSightView;
			if (liveSightView != ArView.LiveSightView)
			{
				return;
			}
			var arMessage = NavigationMessage as ArNavigationMessage;
			var root = Application.Current.RootVisual as PhoneApplicationFrame;
			var pageRoot = root != null ? root.Content as PhoneApplicationPage : null;
			// When AR was started directly and a page is showing, the back stack is cleared so
			// back leaves that flow.
			if (arMessage != null && arMessage.ArData != null &&
				arMessage.ArData.StartInArMapMode &&
				pageRoot != null)
			{
				var app = Application.Current as App;
				if (app != null)
				{
					app.ClearBackStack(true);
				}
			}
			this.model.UpdateRefreshButtonState();
		}

		private void OnViewModelStartNearbyPlaceRequest(object sender, EventArgs e)
		{
			if (this.scrollViewer != null)
			{
				this.scrollViewer.ScrollToVerticalOffset(0);
			}
			PlacesHelper.ClearSearchResults(true);
		}

		private void OnExpCompLoaded(object sender, RoutedEventArgs e)
		{
			var expander = this.ExpandableComponent;
			// This is not part of settings page since the
			// application bar only gets loaded when the expandable component is in min state
			if (expander == null)
			{
				return;
			}

			expander.Loaded -= this.OnExpCompLoaded;

			var applicationBar = expander.MinimizedApplicationBar;
			// Buttons are created once and reused; the contains checks stop them being added twice
			// to the minimized bar.
			if (this.pinCategoryButton == null)
			{
				this.pinCategoryButton = new BindableApplicationBarIconButton
				{
					IconUri = new Uri("/Images/icons/appbar.pin.png", UriKind.Relative),
					Text = LocalizedResourceStrings.MENU_ITEM_PIN_TO_START,
					Command = this.model.PinToStartCommand
				};
			}
			if (!applicationBar.Buttons.Contains(this.pinCategoryButton))
			{
				applicationBar.Buttons.Add(this.pinCategoryButton);
				SetEnabledPropertyBinding(this.pinCategoryButton, "CanPinCategory");
			}

			if (this.refreshButton == null)
			{
				this.refreshButton = new BindableApplicationBarIconButton
				{
					IconUri = new Uri("/Images/icons/appbar.refresh.png", UriKind.Relative),
					Text = AppResources.MENU_ITEM_REFRESH,
					Command = this.model.RefreshNearbyContent
				};
			}
			if (!applicationBar.Buttons.Contains(this.refreshButton))
			{
				applicationBar.Buttons.Add(this.refreshButton);
				SetEnabledPropertyBinding(this.refreshButton, "CanRefresh");
			}
		}

		private void OnInfoBubbleOpened(object sender, InfoBubbleStatusEventArgs args)
		{
			if (args.Action == InfoBubbleStatusEventArgs.Status.Close)
			{
				// Reset the selection of the map list
				this.model.SelectResult(null);
			}
			else
			{
				var bubbleData = args.MapObject as PlaceInfoBubbleData;
				if (bubbleData != null)
				{
					this.model.SelectResult(bubbleData.SearchResult);
				}
			}
		}

		private void OnListTeaserTap(object sender, EventArgs e)
		{
			this.model.AdService.HandleTeaserTap(AnalyticsService.EntryPoint.ListTeaser);
		}
	}
}
