/*
 * Runs the place-search page over the shared map. On arrival it reads a SearchNavigationMessage
 * and does one of three things: shows the results the message carries, starts a search for its
 * term through SearchViewModel, or shows the suggestion input. The page's visual state follows the
 * model's CurrentSearchView through SetVisualState, which maps each view to a named page state.
 * For a failed search, SetVisualState instead routes through CancelGoBack. Saved state is a
 * SearchNavigationMessage built from the current or previous results, plus a tombstone key holding
 * the current view. Dimmer taps, the back key and text-box cancel all pass through CancelGoBack,
 * which reshows results where it can instead of leaving the page. Map and text-box handlers are
 * often removed before being added, so each stays attached at most once.
 */
#pragma warning disable 1591

namespace CydeNo.UIProcess
{
    using System;using System.Runtime.CompilerServices;using System.Linq;using System.Windows.Controls;using System.Collections.Generic;using CydeNo.Navigation;using CydeNo.OneWorld;using CydeNo.Services.Entities.Place;using CydeNo.UIComponents;using CydeNo.UIComponents.Helper;using UIProcess.ViewModels;using CydeNo.UIComponents.MapEngines.NMAA;using Microsoft.Phone.Controls;using System.ComponentModel;using Microsoft.Phone.Maps.Controls;using ListType = UIComponents.ListType;using System.Diagnostics;
    using System.Windows;
    using System.Windows.Input;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using CydeNo.Services.Analytics;
    using CydeNo.Services;
    using CydeNo.UIComponents.Ads;
    using Microsoft.Phone.Shell;
    using System.Windows.Navigation;
    using CydeNo.Services.Common;
    using CydeNo.UIComponents.InfoBubble.Data;
    using CydeNo.UIComponents.LiveSight;
    using CydeNo.i18n;
    using PlaceInfoBubbleData = CydeNo.UIComponents.InfoBubble.Data.PlaceInfoBubbleData;

    public partial class Search : ArPage
    {
        /// <summary>
        /// Storage key under which SaveTombstone stores CurrentSearchView; RestoreTombstone reads
        /// it back and falls back to SuggestionView when the key is absent.
        /// </summary>
        private const string SearchStateTombstoneKey = "SearchStateTombstoneKey";

        /// <summary>
        /// Created on the first GetViewModel call and reused after that; most members here use it
        /// without a null check, Cleanup being the exception.
        /// </summary>
        private SearchViewModel model;

        /// <summary>
        /// App bar button built once in OnSearchComponentLoaded. Its command collapses the list to
        /// its header, reserves that header height at the bottom of the map, and switches to the
        /// suggestion view. Its enabled state is bound to CanSearch.
        /// </summary>
        private BindableApplicationBarIconButton searchButton;

        /// <summary>
        /// Pack URI of this page's XAML, also returned by PageUri.
        /// </summary>
        public const string PageUrl = "/CydeNo;component/UIProcess/SearchPage.xaml";

        public Search()
            : base(PageType.Context)
        {
            this.InitializeComponent();

            // Set the data context of the LayoutRoot
            this.LayoutRoot.FlowDirection = ScreenHelper.FlowDirection; 
            this.LayoutRoot.DataContext = this.model;
        }

        protected override string PageTombStoneId
        {
            get
            {
                // Prefix joined with NavigationMessageTombStoneId in RestoreTombstone to find the
                // tombstoned navigation message.
                return "/Search";
            }
        }

        protected override string PageUri
        {
            get
            {
                return PageUrl;
            }
        }

        /// <summary>
        /// After the base handling, clears the shown search results only when the model holds at
        /// least one result; the flag is only forwarded to the base.
        /// </summary>
        protected override void HandlePageNavigationChanged(bool backStackWillBeCleared)
        {
            base.HandlePageNavigationChanged(backStackWillBeCleared);

            if (this.model.PlacesResults != null && this.model.PlacesResults.Length > 0)
            {
                PlacesHelper.ClearSearchResults(true);
            }
        }

        protected override IArViewModel GetViewModel()
        {
            // Null-coalescing assignment creates the SearchViewModel once, so every later call
            // returns the same instance.
            return this.model ?? (this.model = new SearchViewModel());
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // An AdsNavigationMessage in NavigationMessage.Current means the page is being
            // returned to from an ad; Current is cleared at once so the message is handled only on
            // this arrival.
            var adNavigationMessage = NavigationMessage.Current as AdsNavigationMessage;

            if (adNavigationMessage != null)
            {
                NavigationMessage.Current = null;

                if (adNavigationMessage.IsFailed)
                {
                    // On a failed ad, the page message is reloaded from the tombstone, stripped of
                    // ad data and of any ad info bubble, and written back to storage, so the
                    // restored state shows no ad.
                    RestoreTombstone();

                    var searchMessage = NavigationMessage as SearchNavigationMessage;

                    if (searchMessage != null)
                    {
                        searchMessage.AdvertisementData = null;

                        if (searchMessage.InfoBubbleData is AdsInfoBubbleData)
                        {
                            // The ad bubble is closed before its reference is dropped, so it does
                            // not stay open on the map.
                            searchMessage.InfoBubbleData.Close(false);
                            searchMessage.InfoBubbleData = null;
                        }

                        Services.Storage.SetState(searchMessage);
                    }

                    this.model.RemoveAd();
                }
            }

            CydeNo.UIComponents.MapControl mapControl;
            base.OnNavigatedTo(e);

            // If the map control already exists, the dimmer tap is wired now. Otherwise OnLoaded
            // waits for Loaded; it is removed before being added so repeated navigations leave one
            // subscription.
            mapControl = Services.MapService.Current.MapControl;

            if (mapControl != null)
            {
                this.OnLoaded(this, null);
            }
            else
            {
                this.Loaded -= this.OnLoaded;
                this.Loaded += this.OnLoaded;
            }

            var message = NavigationMessage as SearchNavigationMessage;

            // New navigation has three cases: results in the message are shown, a term alone is
            // searched once the page has loaded, and anything else shows the suggestion input.
            if (e.NavigationMode == NavigationMode.New)
            {
                if (message != null && message.PlacesResults != null)
                {
                    this.ShowResults(message);
                }
                else if (message != null && !string.IsNullOrEmpty(message.SearchTerm))
                {
                    // Self-removing Loaded handler, so the search fires only on the first Loaded
                    // after this navigation. mapControl is the value captured above, so when it
                    // was null an empty LocationRectangle is passed as the search bounds.
                    RoutedEventHandler handler = null;

                    // With ad data cleared, HandleNavigationAdvertismentContent returns early for
                    // this message, so the new search does not bring back the earlier ad.
                    message.AdvertisementData = null;

                    handler = (s, args) =>
                    {
                        Microsoft.Phone.Maps.Controls.LocationRectangle rect;

                        this.Loaded -= handler;

                        // Set the prefilled search term
                        this.model.PrefilledString = message.SearchTerm;

                        rect = mapControl != null ? mapControl.GetViewGeoBounds() : new Microsoft.Phone.Maps.Controls.LocationRectangle();

                        this.model.SearchForTerm(message.SearchTerm, true, rect, message.Center);
                    };
                    this.Loaded += handler;

                    // The results state is set immediately, before the deferred search runs on
                    // Loaded.
                    this.SetVisualState(SearchViewModel.SearchView.ResultsView);
                }
                else
                {
                    // Default state
                    this.SetVisualState(SearchViewModel.SearchView.SuggestionView);
                }
            }
            else if (message != null)
            {
                // For back or other navigation, stored results are shown again; otherwise the
                // message term, or failing that the model's current term, is searched right away.
                // Example: message term empty and model term "cafe" → "cafe" is searched.
                if (message.PlacesResults != null)
                {
                    this.ShowResults(message);
                }
                else
                {
                    string term;

                    message.AdvertisementData = null;
                    term = !string.IsNullOrEmpty(message.SearchTerm) ? message.SearchTerm : this.model.SearchTerm;

                    if (!string.IsNullOrEmpty(term))
                    {
                        LocationRectangle rect;

                        // Set the prefilled search term
                        this.model.PrefilledString = term;

                        rect = mapControl != null ? mapControl.GetViewGeoBounds() : new Microsoft.Phone.Maps.Controls.LocationRectangle();

                        this.model.SearchForTerm(term, true, rect, message.Center);
                    }
                    else
                    {
                        // Default state
                        this.SetVisualState(SearchViewModel.SearchView.SuggestionView);
                    }
                }
            }

            // The search button's enabled binding to CanSearch is reapplied on every arrival.
            SetEnabledPropertyBinding(this.searchButton, "CanSearch");
        }

        /// <summary>
        /// Leaving the page stops in-flight place and suggestion requests, removes the model's
        /// dimmer binding and gives input back to the map, so the next page gets an interactive
        /// map.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            model.CancelPlacesRequest();

            if (SearchTextBox != null)
            {
                SearchTextBox.CancelSuggestionRequest();
            }

            this.model.RemoveMapDimmerBinding();
            DisableMap(false);

            // Info bubble data is dropped from stored state only when navigating to the map mapper
            // URI.
            if (e.Uri == Navigation.Mapper.MapUriMapper.Uri)
            {
                this.RemoveInfoBubbleDataFromStateData();
            }
        }

        protected async override void OnMapDimmerTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (this.SearchTextBox.IsActive)
            {
                // With the text box active and no current or previous results, a successful
                // restore of earlier non-AR results is handled like the AR no-results button, and
                // the tap goes no further.
                var hasResults = this.model.HasPlacesResults || this.model.HasPreviousResults;

                if (!hasResults && this.model.RestorePreviousNonArResults())
                {
                    this.OnArNoResultsButtonClick(null, null);
                    return;
                }
            }

            // A true result means the page stayed, because results were reshown or a delayed back
            // was started. Base handling still runs when needsHideArActivities is true, that is in
            // AR map mode with LiveSight not started.
            var cancelGoBack = await this.CancelGoBack(false, false);
            var needsHideArActivities = this.InArMapMode && !this.model.IsLiveSightStarted;

            if (cancelGoBack && !needsHideArActivities)
                return;

            base.OnMapDimmerTapped(sender, e);

            // Calls CancelGoBack again with applyCloseListNavigation true; with the dimmer as
            // sender, openList is false.
            await this.GoBackToShowMapState(sender, true);
        }

        protected async override void OnBackKeyPress(CancelEventArgs e)
        {
            Action callback = null;

            // Back is cancelled only while a search is running in the results view and the startup
            // URI has already been handled. The request is then cancelled, and the switch to
            // suggestions is queued on the dispatcher so it runs after this key event.
            e.Cancel = this.model.CurrentSearchView == SearchViewModel.SearchView.ResultsView && this.model.IsSearching && Navigation.Mapper.NokiaUriMapper.StartupUriHandled;
            if (e.Cancel)
            {
                this.model.CancelPlacesRequest();

                this.Dispatcher.BeginInvoke(callback = callback ?? new Action(() => this.model.CurrentSearchView = SearchViewModel.SearchView.SuggestionView));

                return;
            }
            // In AR map mode a no-results view is replaced by the previous results before the base
            // handles the key.
            if (this.InArMapMode && this.model.CurrentSearchView == SearchViewModel.SearchView.NoResultsView)
            {
                this.model.LoadPreviousResults();
            }

            // base.ClearState is called directly because this class overrides ClearState with an
            // empty body.
            base.ClearState();

            base.OnBackKeyPress(e);

            // The base may cancel the key; only when it does not is the info bubble removed from
            // stored state and closed on the map.
            if (e.Cancel)
                return;

            this.RemoveInfoBubbleDataFromStateData();

            await Services.MapService.Current.CloseInfoBubble(false);
        }

        /// <summary>
        /// Dimmer taps are not attached here but in OnLoaded and on IsMapDimmed changes;
        /// UnbindEvents still detaches them.
        /// </summary>
        protected override void BindEvents()
        {
            base.BindEvents();
            this.model.PropertyChanged += this.OnViewModelPropertyChanged;
            this.SearchTextBox.SearchRequested += this.OnSearchTextBoxSearchRequested;
            this.SearchTextBox.Canceled += this.OnSearchTextBoxCanceled;
            this.Loaded += this.OnSearchComponentLoaded;

            // The info bubble event is attached only if a map control exists at bind time.
            if (Services.MapService.Current.MapControl != null)
            {
                Services.MapService.Current.MapControl.InfoBubbleOpenStateChanged += this.OnInfoBubbleOpenStateChanged;
            }
        }

        protected override void UnbindEvents()
        {
            base.UnbindEvents();
            this.model.PropertyChanged -= this.OnViewModelPropertyChanged;
            this.SearchTextBox.Canceled -= this.OnSearchTextBoxCanceled;
            this.SearchTextBox.SearchRequested -= this.OnSearchTextBoxSearchRequested;

            if (Services.MapService.Current.MapControl != null)
            {
                Services.MapService.Current.MapControl.Dimmer.Tap -= this.OnMapDimmerTapped;
                Services.MapService.Current.MapControl.InfoBubbleOpenStateChanged -= this.OnInfoBubbleOpenStateChanged;
            }

            this.Loaded -= this.OnSearchComponentLoaded;
        }

        /// <summary>
        /// When current results exist, term, results and selected index come from them; otherwise
        /// from the previous-results set. The header is the formatted term when there is one, else
        /// HeaderText. Example: no current results and PreviousSearchTerm "pizza" → header =
        /// FormatSearchTerm("pizza", true), PlacesResults = PreviousResults, SelectedResultIndex =
        /// PreviousSelectedResultIndex.
        /// </summary>
        protected override CydeNo.Navigation.NavigationMessage GetStateMessage()
        {
            var hasResults = this.model.PlacesResults != null && this.model.PlacesResults.Length > 0;
            var term = hasResults ? this.model.SearchTerm : this.model.PreviousSearchTerm;
            var header = string.IsNullOrEmpty(term) ? this.model.HeaderText : this.model.FormatSearchTerm(term, true);

            return new SearchNavigationMessage(term, this.ExpandableComponent == null ? null : this.ExpandableComponent.SaveState())
            {
                PlacesResults = hasResults ? this.model.PlacesResults : this.model.PreviousResults,
                HeaderText = header,
                HeaderSubText = this.model.HeaderSubText,
                ArData = new ArData()
                {
                    InArMapMode = this.InArMapMode
                },
                SelectedResultIndex = hasResults ? this.model.SelectedResultIndex : this.model.PreviousSelectedResultIndex,
                MapTeaserState = this.model.AdService == null ? MapTeaserState.Closed : this.model.AdService.MapTeaserState,
                AdvertisementData = this.model.AdvertisementData,
                ImpressionTrackingToSend = this.model.AdService != null && this.model.AdService.ImpressionTrackingToSend
            };
        }

        protected override bool IsStateStorable(NavigationEventArgs e)
        {
            // State is stored only when current or previous results exist, so a search with no
            // results leaves nothing to restore.
            return (this.model.HasPlacesResults || this.model.HasPreviousResults);
        }

        protected override bool IsStateRestorable()
        {
            // Restorable only when storage currently holds a SearchNavigationMessage, not some
            // other page's message.
            return Services.Storage.GetState() is SearchNavigationMessage;
        }

        protected override void Cleanup()
        {
            // Same result clearing as HandlePageNavigationChanged, plus a null check because the
            // model may not exist yet.
            base.Cleanup();

            if (this.model != null &&
                this.model.PlacesResults != null && this.model.PlacesResults.Length > 0)
            {
                PlacesHelper.ClearSearchResults(true);
            }
        }

        protected override void SaveTombstone()
        {
            base.SaveTombstone();
            // Saves the current view next to the base tombstone so RestoreTombstone can reopen the
            // same view.
            Services.Storage.SetTombstoneKey(SearchStateTombstoneKey, this.model.CurrentSearchView);
        }

        protected override void RestoreTombstone()
        {
            // The incoming message is kept so its values can be copied onto the tombstoned one
            // below.
            var previousMessage = NavigationMessage as MapListNavigationMessage;

            // Replaces NavigationMessage with the tombstoned message; a missing or non-message
            // value leaves it null.
            NavigationMessage = Services.Storage.GetTombstoneValue<object>(PageTombStoneId + NavigationMessageTombStoneId, null) as CydeNo.Navigation.NavigationMessage;

            var restoredMessage = NavigationMessage as MapListNavigationMessage;

            // Only when both messages are MapListNavigationMessage are the incoming values copied
            // onto the restored one.
            if (restoredMessage != null && previousMessage != null)
            {
                previousMessage.CopyTo(restoredMessage);

                // When the incoming message is exactly a MapListNavigationMessage and is also
                // NavigationMessage.Current, the restored search is reset: no selected result
                // (-1), no AR data, and Current is consumed.
                if (NavigationMessage is SearchNavigationMessage &&
                    previousMessage.GetType() == typeof(MapListNavigationMessage) &&
                    NavigationMessage.Current == previousMessage)
                {
                    var searchMessage = (SearchNavigationMessage)restoredMessage;
                    searchMessage.SelectedResultIndex = -1;
                    NavigationMessage.Current = null;
                    searchMessage.ArData = null;
                }
            }

            this.model.CurrentSearchView = Services.Storage.GetTombstoneValue<SearchViewModel.SearchView>(SearchStateTombstoneKey, SearchViewModel.SearchView.SuggestionView);

            // Without the text box the view is set but no input is shown.
            if (this.SearchTextBox == null)
            {
                return;
            }

            // The input box is shown for the suggestion and both no-results views; the results
            // view leaves it closed.
            if (this.model.CurrentSearchView == SearchViewModel.SearchView.SuggestionView ||
                this.model.CurrentSearchView == SearchViewModel.SearchView.NoResultsView ||
                this.model.CurrentSearchView == SearchViewModel.SearchView.NoArResultsView)
            {
                this.SearchTextBox.ShowInput();
            }
        }

        /// <summary>
        /// Empty override, so the page itself does nothing here; OnBackKeyPress calls
        /// base.ClearState directly.
        /// </summary>
        protected override void ClearState()
        {
        }

        protected override void ClearTombstone()
        {
            base.ClearTombstone();
            Services.Storage.ClearTombstoneKey(SearchStateTombstoneKey);
        }

        /// <summary>
        /// Passing true stops hit testing on the map so it gets no input; with no map control
        /// nothing happens.
        /// </summary>
        private static void DisableMap(bool disable)
        {
            // Prevent map from getting input
            var mapControl = Services.MapService.Current.MapControl;

            if (mapControl == null)
            {
                return;
            }

            mapControl.IsHitTestVisible = !disable;
        }

        /// <summary>
        /// Stops LiveSight when in AR map mode, then draws the model's results on the map and
        /// stores the returned index as SelectedResultIndex.
        /// </summary>
        private async void ShowPreviousResultsAfterAr()
        {
            if (this.InArMapMode)
            {
                this.StopLiveSight(false);
            }

            var model = this.model;
            model.SelectedResultIndex = await PlacesHelper.ShowSearchResultsOnMap(this.model.PlacesResults, true, true, false, false, ActionType.OpenPlacePage);
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // One-shot handler that detaches itself and then wires the dimmer tap, removing it
            // first so it is attached at most once.
            this.Loaded -= this.OnLoaded;
            CydeNo.UIComponents.MapControl mapControl = Services.MapService.Current.MapControl;

            if (mapControl != null)
            {
                CydeNo.OneWorld.DimmerOverlay dimmerOverlay = mapControl.Dimmer;

                if (dimmerOverlay != null)
                {
                    // Ensure the handler is only referenced once.
                    dimmerOverlay.Tap -= this.OnMapDimmerTapped;

                    dimmerOverlay.Tap += this.OnMapDimmerTapped;
                }
            }
        }

        private void OnArNoResultsButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // The cancel and no-results handlers are detached before the list is closed, the
            // previous results are shown, the results view is set and HandleNoResults runs; this
            // method does not reattach them.
            this.SearchTextBox.Canceled -= this.OnSearchTextBoxCanceled;
            this.SearchTextBox.ArNoResultsButton.Click -= OnArNoResultsButtonClick;
            this.ExpandableComponent.SetOpen(false, false, false, false, false, true);

            this.ShowPreviousResultsAfterAr();
            this.SetVisualState(SearchViewModel.SearchView.ResultsView);
            this.model.HandleNoResults(null, null);
        }

        private void ShowResults(SearchNavigationMessage msg)
        {
            // A null message or null results removes any shown ad and stops.
            if (msg == null || msg.PlacesResults == null)
            {
                this.model.RemoveAd();

                return;
            }

            // The results match when the message holds the same array reference as the model. In
            // AR map mode with the NoArResults view, the results also match when the message holds
            // BaseResults. alreadyReady also needs the same term and subtext.
            var hasResults =
                msg.PlacesResults == this.model.PlacesResults ||
                this.model.InArMapMode && this.model.CurrentSearchView == SearchViewModel.SearchView.NoArResultsView &&
                msg.PlacesResults == this.model.BaseResults;
            var alreadyReady =
                msg.SearchTerm == this.model.SearchTerm &&
                msg.HeaderSubText == this.model.HeaderSubText && hasResults;

            // When nothing changed, only the pins are redrawn, and only if the pin layer is empty;
            // the ad is then reapplied.
            if (alreadyReady)
            {
                var pinLayer = AppLayers.PinLayer;

                if (!pinLayer.MapObjects.Any())
                {
                    PlacesHelper.ShowSearchResultsOnMap(this.model.PlacesResults, false, false, false, false, ActionType.OpenPlacePage);
                }

                this.HandleNavigationAdvertismentContent(msg);

                return;
            }

            // Update the model with the searchResult
            this.model.PlacesResults = msg.PlacesResults;

            // Update the model with the header data
            this.model.HeaderText = string.IsNullOrEmpty(msg.HeaderText) ? null : Uri.UnescapeDataString(msg.HeaderText);
            this.model.HeaderSubText = string.IsNullOrEmpty(msg.HeaderSubText) ? null : Uri.UnescapeDataString(msg.HeaderSubText);

            // Update search term
            this.model.SearchTerm = string.IsNullOrEmpty(msg.SearchTerm) ? null : Uri.UnescapeDataString(this.model.FormatSearchTerm(msg.SearchTerm, false));

            this.model.SelectedResultIndex = msg.SelectedResultIndex;
            // Runs after favorites are merged into the results: pins are drawn, then, outside AR
            // map mode, the bubble is restored. An index of -1 applies the stored InfoBubbleData;
            // any other index reopens that result's bubble.
            PlacesHelper.UpdateFavoriteInfoToResults(
                                    this.model.PlacesResults,
                                    (results) =>
                                    {
                                        // Display the results on the map
                                        PlacesHelper.ShowSearchResultsOnMap(results, false, false, false, false, ActionType.OpenPlacePage);

                                        if (this.InArMapMode)
                                        {
                                            return;
                                        }

                                        if (msg.SelectedResultIndex == -1)
                                        {
                                            // Apply the InfoBubbleData from state to show the user what they saw when they tombstoned
                                            Services.MapService.Current.ApplyInfoBubbleState(msg.InfoBubbleData);
                                        }
                                        else if (this.model != null && this.model.PlacesResults != null)
                                        {
                                            // Re-open the InfoBubble for the selected result
                                            PlacesHelper.ShowInfoBubbleForSearchResult(this.model.PlacesResults[msg.SelectedResultIndex], true);
                                        }
                                        
                                        // Cleared so the stored bubble is not applied again the
                                        // next time this message is shown.
                                        msg.InfoBubbleData = null;

                                        this.HandleNavigationAdvertismentContent(msg);
                                    });

            // The results view is set right away, independent of when the favorites callback runs.
            this.SetVisualState(SearchViewModel.SearchView.ResultsView);
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentSearchView")
            {
                // The page's visual state follows every change of the model's CurrentSearchView.
                this.SetVisualState(this.model.CurrentSearchView);
            }

            if (e.PropertyName == "CurrentLiveSightView")
            {
                switch(this.model.CurrentLiveSightView)
                {
                    case ArView.LiveSightView:
                    case ArView.PositioningCheckView:
                        this.model.UpdateRefreshButtonState();
                        break;
                    case ArView.NoResultsView:
                        // Removing before adding keeps one click handler; ClickMode.Press raises
                        // Click on press instead of on release.
                        this.SearchTextBox.ArNoResultsButton.Click  -= OnArNoResultsButtonClick;
                        this.SearchTextBox.ArNoResultsButton.ClickMode = ClickMode.Press;
                        this.SearchTextBox.ArNoResultsButton.Click += OnArNoResultsButtonClick;
                        break;
                }
            }

            if (e.PropertyName == "IsMapDimmed")
            {
                if (this.model.IsMapDimmed)
                {
                    // The dimmer tap is wired only when the model reports that it added its dimmer
                    // binding.
                    if (this.model.AddMapDimmerBinding())
                    {
                        var dimmerOverlay = Services.MapService.Current.MapControl.Dimmer;
                        dimmerOverlay.Tap -= this.OnMapDimmerTapped;
                        dimmerOverlay.Tap += this.OnMapDimmerTapped;
                    }
                }  
                // Map input is changed only when no LiveSight view is active. It is blocked while
                // dimmed outside the results view. Example: SuggestionView and dimmed →
                // DisableMap(true); ResultsView → DisableMap(false).
                var hasMapObject = this.model.CurrentLiveSightView != ArView.None;
                var hasSearchResults = this.model.CurrentSearchView != SearchViewModel.SearchView.ResultsView && this.model.IsMapDimmed;

                if (!hasMapObject)
                {
                    DisableMap(hasSearchResults);
                }
            }
        }

        private void OnSearchTextBoxSearchRequested(object sender, GeneralEventArgs e)
        {
            this.ExpandableComponent.SetOpen(false, false, false, false, false, true);
            // The list is collapsed before the search starts; a Guid in e.Result is passed along,
            // otherwise Guid.Empty.
            this.model.SetSearchStarted(this.SearchTextBox.SearchTerm, true, e.Result is Guid ? (Guid) e.Result : Guid.Empty);
            this.SetVisualState(SearchViewModel.SearchView.ResultsView);
        }

        private void OnSearchComponentLoaded(object sender, RoutedEventArgs e)
        {
            if (this.searchButton == null)
            {
                // Built only on the first Loaded; later Loaded events reuse the same button.
                this.searchButton = new BindableApplicationBarIconButton
                {
                    IconUri = new Uri("/Images/icons/appbar.feature.search.rest.png", UriKind.Relative),
                    Text = LocalizedResourceStrings.APP_BAR_SEARCH,
                    Command = new GenericCommand(() =>
                    {
                        this.ExpandableComponent.SetOpen(false, true, false, false, false, false);
                        var mapControl = Services.MapService.Current.MapControl;
                        if (mapControl != null)
                        {
                            mapControl.HiddenMapMarginBottom = (int)this.ExpandableComponent.HeaderHeight;
                        }
                        SetVisualState(UIProcess.ViewModels.SearchViewModel.SearchView.SuggestionView);
                    })
                };
            }

            var applicationBar = this.ExpandableComponent.MinimizedApplicationBar;
            // The Contains check adds the button only once; the minimized bar is hidden after the
            // add.
            if (!applicationBar.Buttons.Contains(this.searchButton))
            {
                applicationBar.Buttons.Add(this.searchButton);

                SetEnabledPropertyBinding(this.searchButton, "CanSearch");

                applicationBar.IsVisible = false;
            }

            this.ExpandableComponent.ShowApplicationBar = true;
        }

        private void OnSearchTextBoxCanceled(object sender, System.EventArgs e)
        {
            // Cancel is ignored in the results view.
            if (this.model.CurrentSearchView == SearchViewModel.SearchView.ResultsView)
            {
                return;
            }

            // A restore of earlier non-AR results is handled like the AR no-results button.
            if (this.model.RestorePreviousNonArResults())
            {
                this.OnArNoResultsButtonClick(null, null);
                return;
            }

            // LiveSight is stopped only in AR map mode when it has not started.
            if (this.InArMapMode && !this.model.IsLiveSightStarted)
            {
                this.StopLiveSight(false);
            }

            // Not awaited: the return to the map state runs on its own after this handler returns.
            this.GoBackToShowMapState(sender);
        }

        /// <summary>
        /// Returns true when the page stays or a delayed back is scheduled, and false when an
        /// immediate GoBack did not happen. The branches are checked in order: results, AR
        /// no-results, active text box, then plain back.
        /// </summary>
        private async Task<bool> CancelGoBack(bool openList, bool applyCloseListNavigation = false)
        {
            // LoadPreviousResults is tried only when there are no current results, because of the
            // short-circuit.
            if (this.model.HasPlacesResults || this.model.LoadPreviousResults())
            {
                PlacesHelper.ShowSearchResultsOnMap(this.model.PlacesResults, false, false, false, false, ActionType.OpenPlacePage);
                await this.model.AdService.ShowAdAsync(this.model.AdService.CurrentAd, MapTeaserState.Closed, this.model.AdService.ImpressionTrackingToSend);

                // With a selected result, its bubble is closed and reopened, except in AR map
                // mode.
                if (this.model.SelectedResultIndex != -1)
                {
                    var selectedIndex = this.model.SelectedResultIndex;
                    await MapService.Current.CloseInfoBubble(false);

                    if (!this.InArMapMode && this.model.PlacesResults != null)
                    {
                        PlacesHelper.ShowInfoBubbleForSearchResult(this.model.PlacesResults[selectedIndex], false);
                    }
                }

                this.SetVisualState(SearchViewModel.SearchView.ResultsView);

                if (this.InArMapMode)
                {
                    this.model.ResumeLiveSight();
                }

                // The input shows the current term, or is empty when the term is null.
                this.SearchTextBox.SearchInputTextBox.Text = this.model.SearchTerm ?? string.Empty;
                this.ExpandableComponent.SetOpen(openList, true, false, false, false, false);
                ((IMapListViewModel)this.ArViewModel).IsExpandableComponentOpen = this.ExpandableComponent.IsOpen;

                return true;
            }

            // AR no-results: the timer is released and LiveSight stopped before the no-results
            // handling, and the page stays.
            if (this.InArMapMode && this.model.CurrentLiveSightView == ArView.NoResultsView)
            {
                this.model.ReleaseNoResultsTimer();
                this.StopLiveSight(true);
                this.model.HandleNoResults(null, null);
                return true;
            }

            // When back is possible, the next page receives a message asking for its expandable
            // component to be closed.
            if (applyCloseListNavigation && this.NavigationService.CanGoBack)
            {
                NavigationMessage.Current = new MapListNavigationMessage(
                    NavigationMessageType.Undefined,
                    null,
                    new ExpandableComponentData
                    {
                        IsOpen = false
                    });
            }

            // The text box is deactivated with the cancel handler detached, so this page gets no
            // Canceled callback. GoBack then runs 100 ms later from a one-shot DispatcherTimer
            // whose listener removes itself and stops the timer.
            if (this.SearchTextBox.IsActive)
            {
                this.SearchTextBox.Canceled -= this.OnSearchTextBoxCanceled;
                this.SearchTextBox.IsActive = false;

                var timer = new DispatcherTimer();
                EventHandler listener = null;
                listener = (s, e) =>
                {
                    timer.Tick -= listener;

                    if (timer.IsEnabled)
                    {
                        timer.Stop();
                    }

                    timer = null;

                    // The argument is true unless the application is an App and openList is true.
                    Application.Current.GoBack(!(Application.Current is App) || !openList);
                };
                timer.Tick += listener;
                timer.Interval = TimeSpan.FromMilliseconds(100);
                timer.Start();

                return true;
            }

            // Plain back; its result becomes the return value.
            return Application.Current.GoBack();
        }

        private async Task GoBackToShowMapState(object sender, bool applyCloseListNavigation = false)
        {        
            // The list opens only when the sender is neither the dimmer nor the suggestion text
            // box.
            var cancelGoBack = await this.CancelGoBack(!(sender is DimmerOverlay) && !(sender is SearchSuggestionTextBox), applyCloseListNavigation);

            if (cancelGoBack)
                return;

            var app = Application.Current as App;

            // When the page did not stay and the application is an App, the main page becomes the
            // root.
            if (app != null)
            {
                app.SetMainAsRoot();
            }
        }

        private async Task SetVisualState(SearchViewModel.SearchView view)
        {
            string state;

            // Maps each view to a page-state name; any other view, ResultsView included, falls to
            // ResultsState.
            switch (view)
            {
                case SearchViewModel.SearchView.SuggestionView:
                    state = "SuggestionsView";
                    break;
                case SearchViewModel.SearchView.NoArResultsView:
                    state = "NoArResultsState";
                    break;
                case SearchViewModel.SearchView.NoResultsView:
                    state = "NoResultsState";

                    // With no communication failure, text changes are watched so that typing
                    // leaves the no-results state for suggestions. Remove-then-add keeps one
                    // handler.
                    if (this.model.CommunicationFailure == null && this.SearchTextBox != null)
                    {
                        this.SearchTextBox.TextChanged -= this.OnSearchTextChanged;
                        this.SearchTextBox.TextChanged += this.OnSearchTextChanged;
                        break;
                    }

                    // On a failure, the error is shown and CancelGoBack runs, opening the list if
                    // it is open. When that returns true the results view is set instead; either
                    // way this branch never sets NoResultsState.
                    ErrorHelper.ShowErrorMessage(this.model.CommunicationFailure);

                    var needsNavigateBack = await this.CancelGoBack(this.ExpandableComponent != null && this.ExpandableComponent.IsOpen);

                    if (needsNavigateBack)
                    {
                        await this.SetVisualState(SearchViewModel.SearchView.ResultsView);
                    }

                    return;
                default:
                    state = "ResultsState";
                    // Leaving for results stops watching text changes.
                    this.SearchTextBox.TextChanged -= this.OnSearchTextChanged;
                    break;
            }

            this.model.CurrentSearchView = view;

            // Show the correct state
            PageStateManager.TransitionToState(this, this.ArPageLayoutRoot, this.LayoutRoot, state, false);
        }

        private async void OnSearchTextChanged(object sender, System.EventArgs eventArgs)
        {
            // One-shot: detaches itself, so only the first edit after a no-results state switches
            // to suggestions.
            this.SearchTextBox.TextChanged -= this.OnSearchTextChanged;
            await this.SetVisualState(SearchViewModel.SearchView.SuggestionView);
        }

        private void OnInfoBubbleOpenStateChanged(object sender, InfoBubbleStatusEventArgs args)
        {
            // A closed bubble clears the selection; an opened place bubble selects its result, and
            // other bubble types leave the selection unchanged.
            if (args.Action == InfoBubbleStatusEventArgs.Status.Closed)
            {
                model.SelectResult(null);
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

        private void HandleNavigationAdvertismentContent(INavigationAdvertisementContent message)
        {
            // Ads are restored only when the message carries ad data, together with its teaser
            // state and pending impression tracking.
            if (message == null || message.AdvertisementData == null)
            {
                return;
            }

            this.model.RestoreAd(message.AdvertisementData, message.MapTeaserState, message.ImpressionTrackingToSend);
        }

        private void OnTeaserTap(object sender, EventArgs eventArgs)
        {
            // Teaser taps go to the ad service with ListTeaser as the entry point.
            this.model.AdService.HandleTeaserTap(AnalyticsService.EntryPoint.ListTeaser);
        }
    }
}
