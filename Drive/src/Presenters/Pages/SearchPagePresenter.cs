/*
 * Drives a search screen as a presenter that owns no UI and acts only through the ISearchPage it
 * is given in Setup, reacting to that page's events. Typing schedules a deferred suggestion
 * request (online) or filters the stored search history (offline); Enter, a history tap or a
 * suggestion tap runs a full search through the search service. Results, the search term and the
 * selected index are written to the shared application model, and a successful query is pushed to
 * the top of the persisted history. Page state is saved to the page's state dictionary on leaving
 * and read back, key by key, after tombstoning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Device.Location;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Model.Interfaces;
using Drive.Presenters.CommonActions;
using Drive.Presenters.Pages.Interfaces;
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Drive.Presenters.Pages
{
    public class SearchPagePresenter : ApplicationPagePresenter, ISearchPagePresenter
    {
        /// <summary>
        /// Keys into the page state dictionary; each is written by SaveStateTo and consumed by
        /// GetValueFromState, which removes the entry once read.
        /// </summary>
        private const string SEARCH_FIELD_HASFOCUS_KEY = "SearchField.HasFocus";
        private const string SUGGESTION_ITEMS_KEY = "SearchPage.SuggestionItems";
        private const string SEARCH_RESULTS_KEY = "SearchPage.SearchResults";
        private const string SEARCH_FIELD_TEXT_KEY = "SearchField.Text";

        private const string PAGE_STATE_KEY = "SearchPage.StateName";
        private const string SUGGESTION_REQUEST_ID_KEY = "SearchPage.SuggestionRequestId";
        private const string SEARCH_REQUEST_ID_KEY = "SearchPage.SearchRequestId";

        /// <summary>
        /// Trimmed length the field must reach before online suggestions are requested, so "pa"
        /// asks for nothing and "par" does.
        /// </summary>
        private const int MIN_CHARS_FOR_ONLINE_SUGGESTIONS = 3;
        private enum SearchConnectionMode { UserSetting, ForceOnline, ForceOffline };

        private IPositioningService positioning;
        private ISearchPage searchPage;
        private ISearchService search;
        private IAppSettingsService appSettings;
        private IAnalyticsService analytics;
        private IApplicationModel applicationModel;
        private IFavoritesService favorites;

        private Deferred suggestionTimer;

        /// <summary>
        /// Mode of the most recent search, set by TriggerSearchRequest and read later by
        /// ProcessSearchResults to choose which no-results dialog to show.
        /// </summary>
        private SearchConnectionMode searchConnectionMode;

        /// <summary>
        /// Replaced wholesale by InitializeSuggestionListBoxContent and stays null until that runs,
        /// which is why HasSuggestions checks for null.
        /// </summary>
        private ObservableCollection<string> SuggestionItems;

        private ObservableCollection<SearchHistoryItem> SearchHistoryItems;

        /// <summary>
        /// Request id returned by the last search; it tags analytics events, is passed to the route
        /// planner page and survives tombstoning through page state.
        /// </summary>
        private string lastSearchRequestId = null;
        private string lastSuggestionRequestId = null;

        public SearchPagePresenter()
        {
        }

        /// <summary>
        /// Resolves the services from the application context and subscribes to every page event,
        /// so all later behaviour flows through the handlers below.
        /// </summary>
        public override void Setup(IPage page)
        {
            this.positioning = ApplicationContext.Services.Positioning;
            this.search = ApplicationContext.Services.Search;
            this.appSettings = ApplicationContext.Services.AppSettings;
            this.analytics = ApplicationContext.Services.Analytics;
            this.favorites = ApplicationContext.Services.FavoritesService;
            this.SearchHistoryItems = new ObservableCollection<SearchHistoryItem>();
            this.searchPage = (ISearchPage)page;
            this.searchConnectionMode = SearchConnectionMode.UserSetting;

            this.applicationModel = ApplicationModel.Instance;

            this.searchPage.NavigatedTo += this.OnNavigatedTo;
            this.searchPage.NavigatedFrom += this.OnNavigatedFrom;
            this.searchPage.OrientationChanged += this.OnOrientationChanged;
            this.searchPage.BackKeyPress += this.OnBackKeyPress;
            this.searchPage.SearchFieldTextChanged += this.OnSearchFieldTextChanged;
            
            this.searchPage.SearchHistoryListSelectionChanged += this.OnSearchHistoryListSelectionChanged;
            this.searchPage.SearchResultTap += this.OnSearchResultTap;
            this.searchPage.SuggestionListSelectionChanged += this.OnSuggestionListSelectionChanged;
            this.searchPage.SearchFieldKeyUp += this.OnSearchFieldKeyUp;
        }

        /// <summary>
        /// Selections are cleared first so a list item left selected from an earlier visit does not
        /// look chosen again.
        /// </summary>
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            this.ClearListBoxSelectedItems();

            IDictionary<string, object> state = this.searchPage.PageState;

            // On back navigation the earlier result list is rebuilt only when the model still
            // holds destinations and its search term equals the saved field text, e.g. term "cafe"
            // with two destinations brings back the Results state.
            if (e.NavigationMode == NavigationMode.Back)
            {
                Destination[] currentDestinations = this.applicationModel.CurrentDestinations;
                bool hasCurrentDestinations = currentDestinations != null && currentDestinations.Length > 0;

                // Read with the indexer rather than GetValueFromState, so the text entry stays in
                // the dictionary for LoadStateFrom further down.
                this.searchPage.SearchFieldText = (string)state[SEARCH_FIELD_TEXT_KEY];

                if (hasCurrentDestinations && this.applicationModel.SearchTerm != null && this.applicationModel.SearchTerm == this.searchPage.SearchFieldText)
                {
                    this.searchPage.UpdateSearchFieldUI();

                    this.ShowSearchResults(currentDestinations.ToArray());
                    this.searchPage.SetVisualState(SearchPageStates.Results);
                    // Queued through Deferred with a zero delay instead of being called inline, so
                    // it runs after this handler has finished.
                    Deferred.Execute(this.searchPage.RefreshScrollingButtons, 0);
                }
            }

            // Started on every arrival; the city label is filled in asynchronously once the
            // reverse geocode returns.
            this.RequestSearchCenterCity();

            // A new page instance needs its history loaded; after tombstoning the saved state is
            // replayed, otherwise an empty suggestion list is bound and the field gets focus.
            if (this.searchPage.IsNewPageInstance)
            {
                LoadSearchHistory();

                if (this.searchPage.ComingBackFromTombstoning)
                {
                    LoadStateFrom(state);
                }
                else
                {
                    InitializeSuggestionListBoxContent();

                    this.FocusTextField();
                }
            }
            else
            {
                // A reused page instance keeps its content, so only the focus flag needs
                // restoring.
                if (state.ContainsKey(SEARCH_FIELD_HASFOCUS_KEY))
                {
                    bool searchBoxHasFocus = GetValueFromState<bool>(state, SEARCH_FIELD_HASFOCUS_KEY);
                    if (searchBoxHasFocus)
                    {
                        this.FocusTextField();
                    }
                }
            }
        }

        /// <summary>
        /// Pending suggestion and search work is stopped before saving so no late result changes
        /// the page after it is left.
        /// </summary>
        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            StopSuggestionRequest();
            this.search.CancelSearch();
            // Initial is turned into History before saving, so a restored page never comes back in
            // Initial, where suggestions are suppressed.
            if (this.searchPage.CurrentVisualState == SearchPageStates.Initial)
            {
                searchPage.SetVisualState(SearchPageStates.History);
            }
            IDictionary<string, object> state = this.searchPage.PageState;
            this.SaveStateTo(state);
        }

        /// <summary>
        /// In Results or Initial the back press is cancelled and the page drops back to its history
        /// view instead of leaving; offline that view is the history filtered by the current field
        /// text.
        /// </summary>
        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            SearchPageStates currentVisualState = this.searchPage.CurrentVisualState;

            if (currentVisualState == SearchPageStates.Results ||
                currentVisualState == SearchPageStates.Initial)
            {
                this.search.CancelSearch();
                this.applicationModel.CurrentDestinations = null;

                // Setting Cancel keeps the user on this page.
                e.Cancel = true;
                if (this.appSettings.Online)
                {
                    this.searchPage.SetVisualState(SearchPageStates.History);
                    searchPage.RefreshScrollingButtons();
                }
                else
                {
                    this.ShowFilteredHistory();
                }
            }
            else
            {
                this.applicationModel.CurrentDestinations = null;
                this.applicationModel.SearchTerm = null;
            }
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            this.searchPage.SetOrientation(e.Orientation);
        }

        /// <summary>
        /// Tapping a history entry copies it into the field and searches it right away.
        /// </summary>
        private void OnSearchHistoryListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                string historyItem = e.AddedItems[0].ToString();
                this.searchPage.SearchFieldText = historyItem;

                TriggerSearchRequest(historyItem);
            }

            // Clearing the selection lets the same entry raise SelectionChanged again the next
            // time it is tapped.
            this.searchPage.UnSelectSearchHistoryListBox();
        }

        private void OnSuggestionListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            StopSuggestionRequest();

            if (e.AddedItems.Count > 0)
            {
                // The text is taken from SuggestionItems at the list's selected index rather than
                // from AddedItems.
                string originalSuggestion = this.SuggestionItems.ElementAt(this.searchPage.SuggestionListBoxSelectedIndex);
                // Referer id combines the last suggestion request id, the chosen index and a fixed
                // tag, e.g. request "r7" and index 2 give "r7:2:suggestion".
                string suggestionRequestId = string.Format("{0}:{1}:{2}", this.lastSuggestionRequestId, this.searchPage.SuggestionListBoxSelectedIndex, "suggestion");

                this.searchPage.SearchFieldText = originalSuggestion;

                TriggerSearchRequest(originalSuggestion, SearchConnectionMode.UserSetting, suggestionRequestId);
            }

            this.searchPage.UnSelectSuggestionListBox();
        }

        /// <summary>
        /// A description tap forces route calculation on the next page, except in commute edit
        /// mode, where it picks the location for the commute instead.
        /// </summary>
        private void OnSearchResultTap(object sender, SearchResultTapEventArgs e)
        {
            bool isNaviatingToDescriptionPage = e.TapType == PlaceListItemTapType.Description;

            // Set before the analytics block because SelectedDestination below is read through
            // this index.
            this.applicationModel.SelectedDestinationIndex = e.TappedResultIndex;

            // The selection event is logged only when a search request id exists, with the tapped
            // rank and, when present, the place id.
            if (this.lastSearchRequestId != null)
            {
                var attrs = new Dictionary<string, string>{
                    {"X-NoSE-Client-RequestID", this.lastSearchRequestId},
                    {"Rank", e.TappedResultIndex.ToString()},
                    {"Context", "Result_list"}
                };

                if (this.applicationModel.SelectedDestination.PlaceId != null)
                {
                    attrs["PlaceId"] = this.applicationModel.SelectedDestination.PlaceId;
                }

                this.analytics.LogEvent("DestinationSelected", 1, attrs);
            }
            
            if (this.applicationModel.CommuteEditInfo.IsCommuteEditMode)
            {
                if (isNaviatingToDescriptionPage)
                {
                    SelectCommuteLocationAction.SelectLocationAndNavigateNext(this.applicationModel.SelectedDestination);
                }
                else
                {
                    this.NavigateToNextPage();
                }
            }
            else
            {
                this.NavigateToNextPage(isNaviatingToDescriptionPage);
            }
        }

        /// <summary>
        /// Escape is ignored; Enter runs a search with the field text and closes the keyboard; Back
        /// on an empty field returns to the full history; Back otherwise restarts the suggestion
        /// wait.
        /// </summary>
        private void OnSearchFieldKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                return;
            }

            string searchTerm = this.searchPage.SearchFieldText;
            if (e.Key == Key.Enter)
            {
                this.StopSuggestionRequest();
                this.TriggerSearchRequest(searchTerm);
                this.searchPage.CloseSoftwareKeyboard();
            }
            else if (e.Key == Key.Back && searchTerm == "")
            {
                this.StopSuggestionRequest();
                
                // Reset is called on every history item before the full list is shown again, since
                // ShowFilteredHistory leaves highlight fields set on them.
                foreach (SearchHistoryItem searchHistoryItem in this.SearchHistoryItems)
                {  
                    searchHistoryItem.Reset();
                }

                this.searchPage.SetSearchHistoryListBoxContent(this.SearchHistoryItems);

                this.searchPage.SetVisualState(SearchPageStates.History);

                Deferred.Execute(this.searchPage.RefreshScrollingButtons, 0);
            }
            else if (e.Key == Key.Back)
            {
                this.StopSuggestionRequest();
                this.TriggerSuggestionsRequestTimer();
            }
        }

        /// <summary>
        /// The field UI is always updated, but suggestions are scheduled only for real change
        /// events and never while the page is still in Initial.
        /// </summary>
        private void OnSearchFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            this.searchPage.UpdateSearchFieldUI();

            if (e != null && this.searchPage.CurrentVisualState != SearchPageStates.Initial)
            {
                this.StopSuggestionRequest();
                this.TriggerSuggestionsRequestTimer();
            }
        }

        /// <summary>
        /// The suggestion list is cleared even when the field has since been emptied, so stale
        /// suggestions are not left behind.
        /// </summary>
        private void OnSuggestionsCompleted(SearchResult<string> e)
        {
            string trimmedSearchTerm = this.searchPage.SearchFieldText.Trim();

            this.SuggestionItems.Clear();

            if (trimmedSearchTerm != "" && this.searchPage.CurrentVisualState != SearchPageStates.Initial)
            {
                // An empty answer falls back to the History state rather than showing an empty
                // suggestions list.
                if (e.SearchResults.Length > 0)
                {
                    foreach (string suggestion in e.SearchResults)
                    {
                        this.SuggestionItems.Add(suggestion);
                    }

                    this.searchPage.SetVisualState(SearchPageStates.Suggestions);
                    this.searchPage.RefreshScrollingButtons(); 
                }
                else
                {
                    this.searchPage.SetVisualState(SearchPageStates.History);
                    this.searchPage.RefreshScrollingButtons(); 
                }
            }
        }

        /// <summary>
        /// Unwraps the service result and hands results, error and query to ProcessSearchResults.
        /// </summary>
        private void OnSearchCompleted(SearchResult<Entities.Destination> e)
        {
            this.ProcessSearchResults(e.SearchResults, e.Error, e.Query);
        }

        /// <summary>
        /// Fills the shared history collection from storage, binds it to the list and switches the
        /// page to History.
        /// </summary>
        private void LoadSearchHistory()
        {
            SearchHistoryDB.Read(this.SearchHistoryItems);

            this.searchPage.SetSearchHistoryListBoxContent(this.SearchHistoryItems);
            this.searchPage.SetVisualState(SearchPageStates.History);
            this.searchPage.UpdateScrollHistoryButtons();
        }

        /// <summary>
        /// Saves either the visible suggestions or the model's current destinations, never both;
        /// suggestions win only in the Suggestions state with at least one item.
        /// </summary>
        private void SaveStateTo(IDictionary<string, object> state)
        {
            state[SEARCH_FIELD_HASFOCUS_KEY] = this.searchPage.IsSearchFieldFocused;
            state[SEARCH_FIELD_TEXT_KEY] = this.searchPage.SearchFieldText;
            state[PAGE_STATE_KEY] = this.searchPage.CurrentVisualState;

            if (this.searchPage.CurrentVisualState == SearchPageStates.Suggestions && this.SuggestionItems.Count > 0)
            {
                state[SUGGESTION_ITEMS_KEY] = this.SuggestionItems.ToArray();
            }
            else if (this.applicationModel.CurrentDestinations != null)
            {
                state[SEARCH_RESULTS_KEY] = this.applicationModel.CurrentDestinations;
            }

            ScrollButtonsBar scrollButtons = searchPage.ScrollButtons;
            if(scrollButtons != null)
            {
                scrollButtons.SaveStateTo(state);
            }

            // The request ids are stored even when null so a restore reproduces that value too.
            state[SUGGESTION_REQUEST_ID_KEY] = this.lastSuggestionRequestId;
            state[SEARCH_REQUEST_ID_KEY] = this.lastSearchRequestId;
        }

        /// <summary>
        /// Order matters: the lists are filled before the visual state is set, and the scroll
        /// buttons are restored in a deferred step after their refresh, only when the restored
        /// state is not Initial.
        /// </summary>
        private void LoadStateFrom(IDictionary<string, object> state)
        {
            // Absent keys yield default values, so a missing suggestion list becomes null and
            // InitializeSuggestionListBoxContent binds an empty collection.
            IEnumerable<string> suggestionItems = GetValueFromState<IEnumerable<string>>(state, SUGGESTION_ITEMS_KEY);
            this.InitializeSuggestionListBoxContent(suggestionItems);

            Destination[] searchResults = GetValueFromState<Destination[]>(state, SEARCH_RESULTS_KEY);
            if (searchResults != null)
            {
                ShowSearchResults(searchResults);
            }

            this.searchPage.SearchFieldText = GetValueFromState<string>(state, SEARCH_FIELD_TEXT_KEY);
            this.searchPage.UpdateSearchFieldUI();

            SearchPageStates pageState = GetValueFromState<SearchPageStates>(state, PAGE_STATE_KEY);
            this.searchPage.SetVisualState(pageState);

            Deferred.Execute(this.searchPage.RefreshScrollingButtons, 0);

            bool searchBoxHasFocus = GetValueFromState<bool>(state, SEARCH_FIELD_HASFOCUS_KEY);
            if (searchBoxHasFocus)
            {
                this.FocusTextField();
            }

            // To call restore Scroller buttons location 
            if (pageState != SearchPageStates.Initial)
            {
                Deferred.Execute(() =>
                {
                    this.searchPage.RefreshScrollingButtons();
                    ScrollButtonsBar scrollButtons = searchPage.ScrollButtons;
                    if (scrollButtons != null)
                    {
                        scrollButtons.LoadStateFrom(state);
                    }
                }, 0);
            }

            this.lastSuggestionRequestId = GetValueFromState<string>(state, SUGGESTION_REQUEST_ID_KEY);
            this.lastSearchRequestId = GetValueFromState<string>(state, SEARCH_REQUEST_ID_KEY);
        }

        /// <summary>
        /// Always creates a new collection and rebinds it, so the list box and SuggestionItems
        /// refer to the same instance afterwards.
        /// </summary>
        private void InitializeSuggestionListBoxContent(IEnumerable<string> suggetionItems = null)
        {
            if (suggetionItems == null)
            {
                this.SuggestionItems = new ObservableCollection<string>();
            }
            else
            {
                this.SuggestionItems = new ObservableCollection<string>(suggetionItems);
            }

            this.searchPage.SetSuggestionListBoxContent(this.SuggestionItems);
        }

        /// <summary>
        /// Reads and then removes the entry, so each saved value is applied only once; a missing
        /// key returns default(T), e.g. false for the focus flag or null for a string.
        /// </summary>
        private T GetValueFromState<T>(IDictionary<string, object> state, string key)
        {
            T value = default(T);

            if (state.ContainsKey(key))
            {
                value = (T)state[key];
                state.Remove(key);
            }

            return value;
        }

        private void FocusTextField()
        {
            this.searchPage.FocusTextField();
        }

        /// <summary>
        /// A new deferred tick is scheduled only when none is pending or running, so overlapping
        /// edits do not queue several ticks; callers stop the previous one first.
        /// </summary>
        private void TriggerSuggestionsRequestTimer()
        {
            if (this.suggestionTimer == null || !this.suggestionTimer.IsRunning)
            {
                // OnSuggestionTimerTick runs after a delay of 200 through Deferred.
                this.suggestionTimer = Deferred.Execute(this.OnSuggestionTimerTick, 200);
            }
        }

        /// <summary>
        /// Stops both an in-flight suggestion request and the pending timer, so no suggestion
        /// result can arrive after a search has started.
        /// </summary>
        private void StopSuggestionRequest()
        {
            this.search.StopSuggestions();
            if (this.suggestionTimer != null)
            {
                this.suggestionTimer.Cancel();
            }
        }

        private void ShowSearchResults(Destination[] searchResults)
        {
            this.searchPage.SetSearchResultsListBoxContent(searchResults);
        }

        /// <summary>
        /// Outcomes: one result selects index 0 and navigates straight on; several show the list;
        /// none with no error shows a dialog chosen by the last connection mode; a cancel returns
        /// to History; a connection error offers an offline retry when that feature is enabled.
        /// </summary>
        private void ProcessSearchResults(Destination[] searchResults, SearchDoneError error, string query)
        {
            // The model is updated on every outcome, including null results, so a back navigation
            // only restores results from the latest search.
            this.applicationModel.CurrentDestinations = searchResults;
            this.applicationModel.SearchTerm = this.searchPage.SearchFieldText;

            if (searchResults != null && searchResults.Length > 0)
            {
                // The service's query is URL-decoded for the history entry; without one the
                // trimmed field text is used.
                AddSearchHistoryItem(query == null ? this.searchPage.SearchFieldText.Trim() : HttpUtility.UrlDecode(query));

                if (searchResults.Length == 1)
                {
                    this.applicationModel.SelectedDestinationIndex = 0;
                    this.searchPage.SetVisualState(SearchPageStates.Results);
                    this.searchPage.RefreshScrollingButtons();
                    this.NavigateToNextPage();
                }
                else
                {
                    ShowSearchResults(searchResults);
                    this.searchPage.SetVisualState(SearchPageStates.Results);
                    this.searchPage.RefreshScrollingButtons();
                }
            }
            else if (searchResults != null && error == SearchDoneError.NoError)
            {
                // Online applies when the search was forced online or followed the user setting
                // while it was online; otherwise the offline dialog offers a one-off online retry.
                if (this.searchConnectionMode == SearchConnectionMode.ForceOnline ||
                    (this.searchConnectionMode == SearchConnectionMode.UserSetting && this.appSettings.Online))
                {
                    this.searchPage.ShowNoResultsFoundDialog(this.HasSuggestions());
                }
                else
                {
                    // The retry callback searches again forced online and logs that a temporary
                    // online search was allowed.
                    this.searchPage.ShowNoOfflineResultsFoundDialog(query, () =>
                    {
                        TriggerSearchRequest(this.searchPage.SearchFieldText.Trim(), SearchConnectionMode.ForceOnline);
                        this.analytics.LogEvent("Offline_mode_Temporary_Online_Allowed", 0, "param", "search");
                    });
                }

                this.searchPage.SetVisualState(SearchPageStates.History);
                this.searchPage.RefreshScrollingButtons();
            }
            else if (error == SearchDoneError.UserCancelled)
            {
                this.searchPage.SetVisualState(SearchPageStates.History);
                this.searchPage.RefreshScrollingButtons();
            }
            else if (error == SearchDoneError.ConnectionError)
            {
                bool offlineMode = FeatureSwitcher.IsEnabled(FeatureSwitcher.Feature.OfflineMode);
                if (offlineMode)
                {
                    // The retry callback searches the trimmed field text forced offline.
                    this.searchPage.ShowSearchErrorDialog(
                            () => TriggerSearchRequest(
                                    this.searchPage.SearchFieldText.Trim(),
                                    SearchConnectionMode.ForceOffline),
                            HasSuggestions());
                }
                else
                {
                    this.searchPage.ShowNoResultsFoundDialog(HasSuggestions());
                }
            }
        }

        /// <summary>
        /// Looks up the city around the search center in offline mode within a 10000 meter limit
        /// and shows it only when a non-empty city name comes back.
        /// </summary>
        private async void RequestSearchCenterCity()
        {
            GeoCoordinate centerLocation = GetSearchCenter();
            IReverseGeoCoder reverseGeoCoder = ApplicationContext.Services.CreateReverseGeoCoder();
            ReverseGeoCodeResult result = await reverseGeoCoder.ReverseGeoCode(centerLocation, ReverseGeocodingMode.Offline, regionLimitInMeters: 10000);
            if (result.Destination != null && !String.IsNullOrEmpty(result.Destination.Address.City))
            {
                this.searchPage.SearchCenterText = result.Destination.Address.City;
            }
        }

        /// <summary>
        /// Falls back from the current position to the model's last known map center, then to
        /// coordinate (0, 0), so callers always get a non-null center.
        /// </summary>
        private GeoCoordinate GetSearchCenter()
        {
            GeoCoordinate centerLocation = this.positioning.Position;
            var currentState = PhoneApplicationService.Current.State;

            if (centerLocation == null)
            {
                centerLocation = this.applicationModel.LastKnownMapCenter ?? new GeoCoordinate(0, 0);
            }

            return centerLocation;
        }

        /// <summary>
        /// Whitespace-only terms start nothing; otherwise the connection mode is stored, mapped to
        /// an online flag, the Searching state is shown and the search awaited.
        /// </summary>
        private async void TriggerSearchRequest(string searchTerm,
                                          SearchConnectionMode connectionMode = SearchConnectionMode.UserSetting,
                                          string suggestionRequestId = null)
        {
            if (searchTerm.Trim() != "")
            {
                this.searchConnectionMode = connectionMode;

                bool onlineSearch;
                switch (connectionMode)
                {
                    case SearchConnectionMode.ForceOffline:
                        onlineSearch = false;
                        break;
                    case SearchConnectionMode.ForceOnline:
                        onlineSearch = true;
                        break;
                    case SearchConnectionMode.UserSetting:
                    default:
                        // UserSetting and any other value follow the app's Online setting at the
                        // moment the search starts.
                        onlineSearch = this.appSettings.Online;
                        break;
                }

                this.searchPage.SearchingText = onlineSearch ? StringResources.wp7_drive_searching_online_not : StringResources.wp7_drive_searching_offline_not;
                this.searchPage.SetVisualState(SearchPageStates.Searching);

                this.searchPage.CollapseScrollButtons();

                GeoCoordinate center = GetSearchCenter();

                SearchResult<Destination> results = await this.search.Search(
                                                            searchTerm: searchTerm,
                                                            searchCenter: center,
                                                            online: onlineSearch,
                                                            refererRequestId: suggestionRequestId);
                
                // Stored before processing so navigation and analytics triggered by the results
                // already see this request's id.
                this.lastSearchRequestId = results.RequestId;

                this.OnSearchCompleted(results);
            }
        }

        /// <summary>
        /// Online, suggestions are requested only for a trimmed term of at least
        /// MIN_CHARS_FOR_ONLINE_SUGGESTIONS characters; offline, the stored history filtered by the
        /// term is shown instead.
        /// </summary>
        private async void OnSuggestionTimerTick()
        {
            SearchPageStates currentState = this.searchPage.CurrentVisualState;
            if (currentState != SearchPageStates.Initial)
            {
                if (this.appSettings.Online)
                {
                    string searchTerm = this.searchPage.SearchFieldText.Trim();
                    if (!string.IsNullOrEmpty(searchTerm) && searchTerm.Length >= MIN_CHARS_FOR_ONLINE_SUGGESTIONS)
                    {
                        GeoCoordinate center = GetSearchCenter();

                        SearchResult<string> results = await this.search.GetSuggestions(
                                                          searchTerm, 
                                                          center);

                        // The id is kept so a later suggestion tap can reference this request.
                        this.lastSuggestionRequestId = results.RequestId;
                        this.OnSuggestionsCompleted(results);
                        this.searchPage.ShowSuggestionsProgressBar();

                    }
                }
                else
                {
                    this.ShowFilteredHistory();
                }
            }
        }

        /// <summary>
        /// Matching ignores case, so searching "Paris" after "paris" removes the old entry and puts
        /// the new spelling first.
        /// </summary>
        private void AddSearchHistoryItem(string searchTerm)
        {
            searchTerm = searchTerm.Trim();

            SearchHistoryItem duplicate = this.SearchHistoryItems.FirstOrDefault(p => p.ToString().ToLower() == searchTerm.ToLower());
            if (duplicate != null)
            {
                this.SearchHistoryItems.Remove(duplicate);
            }

            this.SearchHistoryItems.Insert(0, new SearchHistoryItem(searchTerm));

            // The whole collection is written to storage on a separate thread after the insert.
            new Thread(() => SearchHistoryDB.Save(this.SearchHistoryItems)).Start();
        }

        /// <summary>
        /// Always opens the route planner page, adding the last search request id when known and a
        /// forceRouteCalculation flag when asked, e.g. a description tap passes
        /// forceRouteCalculation=true.
        /// </summary>
        private void NavigateToNextPage(bool forceRouteCalculation = false)
        {
            string page = "/Pages/RoutePlannerPage.xaml";

            Dictionary<string, string> pageParameters = new Dictionary<string, string>();
            if (this.lastSearchRequestId != null)
            {
                pageParameters.Add("search.requestId", this.lastSearchRequestId);
            }

            if (forceRouteCalculation)
            {
                pageParameters.Add("forceRouteCalculation", "true");
            }

            NavigationHelper.Navigate(page, pageParameters);
        }

        private void ClearListBoxSelectedItems()
        {
            this.searchPage.UnSelectSuggestionListBox();
            this.searchPage.UnSelectSearchHistoryListBox();
        }

        /// <summary>
        /// Keeps the history items that contain the trimmed term in any case and splits each into
        /// text before, matching and after the first match for highlighting.
        /// </summary>
        private void ShowFilteredHistory()
        {
            string trimmedSearchTerm = this.searchPage.SearchFieldText.Trim();
            IEnumerable<SearchHistoryItem> suggestedSearchHistoryItems =
                this.SearchHistoryItems.Where(
                    s => s.ToString().IndexOf(trimmedSearchTerm, StringComparison.OrdinalIgnoreCase) >= 0);

            // The Where query is lazy, so it is evaluated again here, in the loop and when bound.
            if (suggestedSearchHistoryItems.Count() > 0)
            {

                // The match keeps the item's own casing: term "par" in "Paris" gives an empty
                // prefix, "Par" highlighted and "is" after it.
                int highlightLength = trimmedSearchTerm.Length;
                foreach (SearchHistoryItem item in suggestedSearchHistoryItems)
                {
                    string itemValue = item.ToString();
                    int highlightStartIndex = itemValue.IndexOf(trimmedSearchTerm, StringComparison.OrdinalIgnoreCase);

                    item.PreHighlight = itemValue.Substring(0, highlightStartIndex);
                    item.Highlight = itemValue.Substring(highlightStartIndex, highlightLength);
                    item.PostHighlight = itemValue.Substring(highlightStartIndex + highlightLength);
                }

                this.searchPage.SetSearchHistoryListBoxContent(suggestedSearchHistoryItems);
            }
            else
            {
                // Empty content is set to avoid showing highlight in suggestedSearchHistoryItems.
                List<SearchHistoryItem> emptySearchHistoryItems = new List<SearchHistoryItem>();
                this.searchPage.SetSearchHistoryListBoxContent(emptySearchHistoryItems);
            }

            // Selection is cleared and History shown whether or not anything matched.
            this.searchPage.UnSelectSearchHistoryListBox();
            this.searchPage.SetVisualState(SearchPageStates.History);
            Deferred.Execute(this.searchPage.RefreshScrollingButtons, 0);
        }

        /// <summary>
        /// Used by the no-results and error dialogs to know whether suggestions are on hand.
        /// </summary>
        private bool HasSuggestions()
        {
            return (this.SuggestionItems != null && this.SuggestionItems.Any());
        }
    }
}
