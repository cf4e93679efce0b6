/*
 * Drives the search screen: it sends place searches, tracks which search view is shown, and
 * manages the map and list ad teasers around search results and LiveSight (AR) mode. A search
 * starts in SearchForTerm, which tags the request with a fresh ticket; OnSearchRequestReceived
 * drops any response whose ticket doesn't match, then shows the results on the map, or hands off
 * to the AR path. Once the map stops moving after non-offline results, OnViewChangedRequestAd
 * unhooks itself and calls RequestAd, which shows an ad. Entering LiveSight stores the current ad
 * in previousAd, and leaving it shows that ad again, so these two handlers must run in pairs.
 */
using System;
using System.Device.Location;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Maps.Controls;
using Microsoft.Phone.Shell;
using CydeNo.i18n;
using CydeNo.Navigation.Mapper;
using CydeNo.OneWorld;
using CydeNo.Services;
using CydeNo.Services.Ads;
using CydeNo.Services.Analytics;
using CydeNo.Services.Entities;
using CydeNo.Services.Entities.Ads;
using CydeNo.Services.Entities.Location;
using CydeNo.Services.Entities.Place;
using CydeNo.Services.Search;
using CydeNo.Services.Service;
using CydeNo.UIComponents;
using CydeNo.UIComponents.Ads;
using CydeNo.UIComponents.Components;
using CydeNo.UIComponents.Helper;
using CydeNo.UIComponents.ResourceDictionaries;
using CydeNo.UIProcess.Commands;
using CydeNo.UIProcess.PageViewModels;
using CydeNo.UIProcess.Providers;
using CydeNo.Utils;
using NokiaMobileBroadband;

namespace CydeNo.UIProcess.ViewModels
{
    internal class SearchViewModel : SearchViewModelBase
    {
        #region Constants
        /// <summary>
        /// Radius handed to GetArBoundingBox when RequestLiveSightPlaces limits an AR search.
        /// </summary>
        public const uint SearchArRadius = 1000;
        #endregion

        #region Enubs

        public enum SearchView
        {
            SuggestionView,
            ResultsView,
            NoResultsView,
            NoArResultsView,
        }

        #endregion

        #region fields

        /// <summary>
        /// Starts at SuggestionView; the setter raises change events only when the value actually
        /// changes.
        /// </summary>
        private SearchView currentSearchView = SearchView.SuggestionView;
        private GeoCoordinate searchLocation;
        private readonly AdService adService;
        /// <summary>
        /// Results from the last non-AR search, saved by HandleNoResultsView when an AR search
        /// finds nothing, so RestorePreviousNonArResults can bring them back; HandleNoResults
        /// clears them.
        /// </summary>
        private SearchResult[] nonArResultsKeep;
        private string nonArResultsKeepSearchTerm;
        /// <summary>
        /// Ad stored while LiveSight is shown or while RestoreAd runs in AR mode; RequestAd clears
        /// it and OnLiveSightIsVisibleChanged clears it after showing it again.
        /// </summary>
        private CydeNo.Services.Dto.Ads.TeaserOfferResponse previousAd;
        /// <summary>
        /// True when the stored ad's impression was already tracked; it is passed on negated as the
        /// "tracking still to send" flag when the ad is shown again.
        /// </summary>
        private bool previousAdImpressionSent;
        #endregion
        #region properties

        public SearchView CurrentSearchView
        {
            get
            {
                return this.currentSearchView;
            }
            set
            {
                if (this.currentSearchView == value)
                {
                    return;
                }

                this.currentSearchView = value;

                // IsMapDimmed depends on CurrentSearchView, so it is raised as well.
                OnPropertyChanged(IsMapDimmedPropertyName);

                OnPropertyChanged("CurrentSearchView");
            }
        }

        public override bool IsMapDimmed
        {
            get
            {
                // The map is dimmed whenever the results view isn't showing place results; in AR
                // mode the base dimming also applies. Example: ResultsView with HasPlacesResults
                // true and not in AR gives false; NoResultsView gives true whatever the other
                // values are.
                return (InArMapMode && base.IsMapDimmed) || (CurrentSearchView != SearchView.ResultsView || !HasPlacesResults);
            }
        }

        public bool CanSearch
        {
            get
            {
                // Outside AR mode a search is always possible; in AR mode it needs an available
                // location source, unless AR is in playback mode.
                return !InArMapMode || MapService.Current.MapControl.LocationSource.Status == LocationStatus.Available || IsArInPlaybackMode;
            }
        }

        internal AdService AdService
        {
            get { return adService; }
        }

        internal CydeNo.Services.Dto.Ads.TeaserOfferResponse AdvertisementData
        {
            get
            {
                // A stored previous ad takes priority over the service's current ad; the result is
                // null when neither exists.
                return previousAd ?? (adService != null ? adService.CurrentAd : null);
            }
        }

        #endregion

        #region constructors
        public SearchViewModel()
        {
            // The ad service is built on the map control's teaser; the LiveSight handler hooked
            // here is unhooked in Dispose.
            this.adService = new AdService(MapControl.MapTeaser, MapControl);
            this.ListTeaserContext = new ListTeaserContext();
            this.LiveSight.IsVisibleChanged += OnLiveSightIsVisibleChanged;

            this.BindEvents();
        }
        #endregion

        #region methods implementation

        public override bool LoadPreviousResults()
        {
            // A pending request is cancelled first, so a late response can't overwrite the
            // restored results.
            CancelPlacesRequest();

            bool resultsRestored = base.LoadPreviousResults();
            if (resultsRestored)
            {
                this.CurrentSearchView = SearchView.ResultsView;
            }

            return resultsRestored;
        }

        /// <summary>
        /// Starts a new search, requesting places around the current location. If a bounding box, or search position are provided, they will be used instead of searching around the current location.
        /// </summary>
        /// <param name="term">The search term.</param>
        /// <param name="useQuotes">Indicates if the search term has been submited with quotes, indicating an exact match</param>
        /// <param name="bbox">The bounding box limitting the search.</param>
        /// <param name="searchPosition">An optional position to use as the search location, instead of the current location. </param>
        public void SearchForTerm(string term, bool useQuotes, LocationRectangle bbox, GeoCoordinate searchPosition = null)
        {
            // An empty or null term sends no request and only switches to the matching no-results
            // view, which is the LiveSight view in AR mode.
            if (string.IsNullOrEmpty(term))
            {
                if (this.InArMapMode)
                {
                    this.CurrentLiveSightView = ArView.NoResultsView;
                }
                else
                {
                    this.CurrentSearchView = SearchView.NoResultsView;
                }
                return;
            }

            CancelPlacesRequest();

            // Each search gets a new ticket, so OnSearchRequestReceived ignores responses to any
            // earlier request.
            this.PlacesRequestHandle = Guid.NewGuid();
            this.searchLocation = searchPosition;
            // An explicit position takes priority over the AR location; the analytics content is
            // null when no analytics service exists.
            PlaceService.Current.GetSearchPlaces(this.PlacesRequestHandle, term, searchLocation ?? ArLocation, bbox,
                                                 AnalyticsService.Current != null ? AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetSearchPlaces, null) : null);
            this.SetSearchStarted(term, useQuotes, this.PlacesRequestHandle);
        }

        public override void SetSearchStarted(string term, bool useQuotes, Guid guid)
        {
            base.SetSearchStarted(term, useQuotes, guid);
            this.CurrentSearchView = SearchView.ResultsView;
            this.IsExpandableComponentOpen = false;
        }

        public override void RequestLiveSightPlaces()
        {
            // Repeats the current term as an exact-match search inside the AR bounding box.
            this.SearchForTerm(this.SearchTerm, true, GetArBoundingBox(SearchArRadius));
        }

        public override void RestoreNormalMap()
        {
            // Results are re-announced before the base class restores the map, so bindings refresh
            // for the normal map.
            this.OnPropertyChanged("PlacesResults");
            base.RestoreNormalMap();
        }

        public void UpdateRefreshButtonState()
        {
            this.OnPropertyChanged("CanSearch");
        }

        #endregion

        #region methods

        public override void Dispose()
        {
            // Results are cleared and every handler this class hooked is unhooked before the ad is
            // removed, so a late event can't show the ad again.
            base.Dispose();
            PlacesResults = null;
            this.UnbindEvents();
            this.LiveSight.IsVisibleChanged -= OnLiveSightIsVisibleChanged;
            if (this.MapControl != null)
            {
                this.MapControl.ViewChanged -= OnViewChangedRequestAd;
            }
            this.RemoveAd();
        }

        public void RemoveAd()
        {
            // Does nothing without an ad service; otherwise it hides the map teaser, the list
            // teaser and its context together.
            if (this.adService == null)
            {
                return;
            }

            this.adService.RemoveAd();
            this.AdListTeaserVisibility = Visibility.Collapsed;
            this.ListTeaserContext.Clear();
        }

        public async void RestoreAd(CydeNo.Services.Dto.Ads.TeaserOfferResponse ad, MapTeaserState teaserState, bool impressionTrackingToSend)
        {
            // Restoring is skipped without a service or an ad, or when the network check reports a
            // failure.
            if (this.adService == null || ad == null || CommunicationHelper.CheckNetworkAvailability(true) != CommunicationFailReason.None)
            {
                return;
            }

            // In AR mode the ad is only stored, and the LiveSight hide handler shows it later.
            if (InArMapMode)
            {
                this.previousAd = ad;
                this.previousAdImpressionSent = !impressionTrackingToSend;
            }
            else
            {
                // A hidden teaser is shown opened unless the expandable component is open; any
                // other state is reused as given.
                await this.adService.ShowAdAsync(ad, teaserState == MapTeaserState.Hidden && !IsExpandableComponentOpen ? MapTeaserState.Opened : teaserState, impressionTrackingToSend);
                await ShowListTeaser(ad, this.adService, true);
                UpdateDistances();
            }
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Brings back the non-AR results saved during an AR search, but only when no current and
        /// no previous results exist; returns true only when saved results were restored.
        /// </summary>
        internal bool RestorePreviousNonArResults()
        {
            if (!HasPlacesResults && !HasPreviousResults)
            {
                if (this.nonArResultsKeep != null && this.nonArResultsKeep.Any())
                {
                    if (this.nonArResultsKeep != null && this.nonArResultsKeep.Length > 0)
                    {
                        this.PlacesResults = this.nonArResultsKeep;
                        SearchTerm = this.nonArResultsKeepSearchTerm;
                    }
                    else
                    {
                        this.PlacesResults = this.BaseResults;
                    }
                    this.PreviousResults = null;
                    this.PreviousSelectedResultIndex = -1;

                    this.SetHeaderToSearchTerm();
                    return true;
                }
            }
            else
            {
                // With results present, only the header is refreshed and false is returned.
                SetHeaderToSearchTerm();
            }
            return false;
        }

        #endregion

        #region protected methods

        internal override void HandleNoResults(object sender = null, EventArgs e = null)
        {
            // A completed search replaces any saved non-AR results.
            this.nonArResultsKeep = null;
            if (!string.IsNullOrEmpty(this.SearchTerm))
            {
                this.SetHeaderToSearchTerm();
            }
            else if (this.HasPlacesResults)
            {
                // Without a term but with results, the header falls back to the localized
                // nearby-places title in upper case.
                this.HeaderText = LocalizedResourceStrings.SEARCH_NEARBY_PLACES.ToUpper();
                this.HeaderSubText = string.Empty;
            }

            this.CurrentSearchView = SearchView.ResultsView;
            base.HandleNoResults(sender, e);
        }

        /// <summary>
        /// In AR mode without previous results the base handling applies. With previous results and
        /// non-AR results, the no-AR-results view is shown and the base results and term are saved.
        /// With previous results but no non-AR results, nothing changes.
        /// </summary>
        protected override void HandleNoResultsView()
        {
            if (this.InArMapMode)
            {
                if (!HasPreviousResults)
                {
                    base.HandleNoResultsView();
                }
                else if (this.HasNonArResults)
                {
                    this.CurrentSearchView = SearchView.NoArResultsView;
                    this.nonArResultsKeep = this.BaseResults;
                    this.nonArResultsKeepSearchTerm = this.SearchTerm;
                }
            }
            else
            {
                this.CurrentSearchView = SearchView.NoResultsView;
            }
        }

        protected override async void OnSearchRequestReceived(object sender, CommunicationResultArgs e)
        {
            // Responses without args or for a superseded ticket are ignored.
            if (e == null || this.PlacesRequestHandle != e.RequestTicket)
            {
                return;
            }

            base.OnSearchRequestReceived(sender, e);
            IsExpandableComponentOpen = false;

            // A result that isn't a SearchResult array is treated like an empty one.
            var placesResults = (e.Result as SearchResult[]);

            if (placesResults == null || placesResults.Length == 0)
            {
                this.CurrentSearchView = SearchView.NoResultsView;
                return;
            }

            // Clear navigation stack when handling search results
            var app = Application.Current as App;
            if (app != null)
            {
                // Successful results clear the back stack, so Back doesn't return through earlier
                // search pages.
                app.ClearBackStack(true);
            }

            if (NokiaUriMapper.EntryPoint == AppEntrypoint.AppConnect
                && this.searchLocation != null)
            {
                // When opened through AppConnect with an explicit position, results inside a box
                // 0.001 degrees wide and high around that position are counted.
                var searchPosition = new LocationRectangle(this.searchLocation, 0.001, 0.001);
                var searchResultsWithinRange = placesResults.Where(sr => MapMathHelper.WithinGeoBounds(searchPosition, sr.Location))
                                                            .ToArray();
                // Exactly one match opens that place's page directly, and the search page is
                // removed after the navigation; the results are still processed below.
                if (searchResultsWithinRange.Count() == 1)
                {
                    if (app != null)
                    {
                        app.RemoveCurrentPageAfterNavigation();
                    }
                    new NavigateToPlaceCommand(AnalyticsService.ActionContext.none).Execute(searchResultsWithinRange.ElementAt(0));
                }
            }

            if (InArMapMode)
            {
                this.HandlePlacesLoadingFinished();
            }
            else
            {
                // Outside AR the old ad is removed before new results are drawn; a new ad is
                // requested only after the map stops moving.
                RemoveAd();
                this.SelectedResultIndex = await PlacesHelper.ShowSearchResultsOnMap(placesResults, true, true, true, true, ActionType.OpenPlacePage);
            }

            PlacesHelper.UpdateFavoriteInfoToResults(placesResults);

            // First() can't fail here because empty results returned earlier. Offline results get
            // no ad, and if the map isn't moving at this point no ad is requested here.
            if (!placesResults.First().IsOffline && this.MapControl != null && this.MapControl.IsViewChanging)
            {
                this.MapControl.ViewChanged += this.OnViewChangedRequestAd;
            }
        }

        /// <summary>
        /// Occurs when the expandable control open state has changed.
        /// </summary>
        /// <param name="newState">The new state.</param>
        /// <param name="oldState">The old state.</param>
        protected override void OnOpenStateChanged(OpenState newState, OpenState oldState)
        {
            base.OnOpenStateChanged(newState, oldState);

            if (this.AdService == null)
            {
                return;
            }

            // The teaser is dismissed only when the component really changes to Closed, not when
            // Closed is reported again.
            var oldStateChanged = newState != oldState;
            if (newState == OpenState.Closed && oldStateChanged)
            {
                this.AdService.DismissMapTeaser();
            }

            // When the list teaser is visible at closing, its impression tracking is attempted.
            if (newState == OpenState.Closed && oldStateChanged && this.AdListTeaserVisibility == Visibility.Visible)
            {
                this.AdService.TryToSendImpressionTracking();
            }
        }

        private void OnViewChangedRequestAd(object sender, OneWorld.MapViewChangedEventArgs args)
        {
            // Runs on each view change but acts only after the map has stopped moving.
            if (this.MapControl.IsViewChanging)
            {
                return;
            }

            // Unhooked before requesting, so one settled view change produces one ad request.
            this.MapControl.ViewChanged -= this.OnViewChangedRequestAd;
            this.RequestAd();
        }

        private async void OnLiveSightIsVisibleChanged(object sender, LiveSightIsVisibleEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (e.IsVisible)
            {
                // The current ad and its tracking state are stored before removal, so hiding
                // LiveSight can show the same ad again.
                this.previousAd = this.adService.CurrentAd;
                this.previousAdImpressionSent = !this.adService.ImpressionTrackingToSend;
                this.RemoveAd();
            }
            else
            {
                // Shown with the map teaser closed; the stored ad is cleared afterwards so
                // AdvertisementData returns to the service's current ad.
                await this.adService.ShowAdAsync(this.previousAd, MapTeaserState.Closed, !previousAdImpressionSent);
                await ShowListTeaser(this.previousAd, this.AdService, true);
                this.previousAd = null;
            }
        }

        private void RequestAd()
        {
            // A new request replaces any stored ad; in AR mode the current ad is removed instead
            // of showing one.
            this.previousAd = null;

            if (!this.InArMapMode)
            {
                this.ShowAd();
            }
            else
            {
                this.RemoveAd();
            }
        }

        private async void ShowAd()
        {
            if (this.adService == null)
            {
                return;
            }

            try
            {
                // The ad query uses the current location, the visible map area with 120 pixels
                // kept clear at the top and the controls margin at the bottom, and the search
                // term.
                AdContext context = new AdContext
                    {
                        Position = MapService.Current.MapControl.LocationSource.Location,
                        BoundingBox = CydeNo.Services.MapService.Current.MapControl.GetViewportWithMargin(new Thickness(0, 120, 0, CydeNo.Services.MapService.Current.MapControl.ControlsMargin.Bottom)),
                        Query = this.SearchTerm,
                        SearchType = SearchType.TextSearch,
                    };

                // The first category of the first result, if any, narrows the ad to that place
                // category.
                SearchResult firstResult = this.PlacesResults.FirstOrDefault();

                if (firstResult != null && firstResult.Categories != null && firstResult.Categories.Any())
                {
                    Category category = firstResult.Categories.First();
                    context.PlaceCategory = category.Id;
                }

                await this.AdService.ShowAdAsync(context);

                // Recentring happens after the teaser is shown, because it uses the teaser's state
                // and height.
                this.UpdateViewportForTeaser();

                if (this.adService == null || this.adService.CurrentAd == null)
                {
                    return;
                }

                bool hasListTeaser = await this.ShowListTeaser(this.adService.CurrentAd, this.AdService);

                // When no list teaser is shown, its slot is collapsed.
                if (!hasListTeaser)
                {
                    this.AdListTeaserVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                // Any failure while showing the ad is only logged as a teaser error, and the
                // search screen continues without an ad.
                this.adService.LogError(AnalyticsService.AdErrorType.Teaser,
                                        ex.Message);
            }
        }

        private void UpdateViewportForTeaser()
        {
            var map = MapService.Current.MapControl;

            // Recentring applies only when the map teaser is opened and an info bubble is showing.
            if (this.adService == null ||
                this.adService.MapTeaserState != MapTeaserState.Opened ||
                map.IsInfoBubbleOpen == false)
            {
                return;
            }

            var infoBubble = map.Layers.BubbleLayer.InfoBubble;
            if (infoBubble == null)
            {
                return;
            }

            // The top margin keeps the bubble clear of the teaser, which counts as at least 70
            // pixels high. Example: a 50-pixel teaser gives 20 + 70 = 90, and a 100-pixel teaser
            // gives 120.
            var marginForAd = 20 + Math.Max(map.MapTeaser.ActualHeight, 70);

            Point p = MapMathHelper.GetPointToFitObject(map.ConvertGeoCoordinateToViewportPoint(infoBubble.Location),
                                                        map.ConvertGeoCoordinateToViewportPoint(map.Center),
                                                        map.GetViewPixelBounds(),
                                                        infoBubble,
                                                        new Thickness(20, marginForAd, 20, map.ControlsMargin.Bottom));

            // The map moves only when the bubble doesn't already fit, and the zoom level stays the
            // same.
            if (p != map.ConvertGeoCoordinateToViewportPoint(map.Center))
            {
                map.SetView(MapAnimationKind.Linear, map.ConvertViewportPointToGeoCoordinate(p), map.ZoomLevel);
            }
        }

        #endregion
    }
}
