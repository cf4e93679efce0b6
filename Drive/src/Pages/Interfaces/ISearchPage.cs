/*
 * Search page view contract. The caller reads the search text, focus, selected suggestion index
 * and visual state, fills the history, suggestion and result lists, and moves the page between
 * SearchPageStates. The page reports typing, key-up, list selections and result taps through
 * events. It also offers dialogs for no results, no offline results and search errors, and the
 * last two take a callback for OK.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Drive.FrameworkExtensions;
using Drive.Controls;
using Drive.Entities;
using Microsoft.Phone.Controls;

namespace Drive.Pages.Interfaces
{
    public interface ISearchPage : IPage
    {
        /// <summary>
        /// Read-only here; the state changes only through SetVisualState.
        /// </summary>
        SearchPageStates CurrentVisualState { get; }
        ScrollButtonsBar ScrollButtons { get; }

        string SearchFieldText { get; set; }
        string SearchCenterText { set; }
        string SearchingText { set; }
        /// <summary>
        /// Read-only; clearing the selection goes through UnSelectSuggestionListBox instead of
        /// setting an index.
        /// </summary>
        int SuggestionListBoxSelectedIndex { get; }

        Visibility LoadingPanelVisibility { get; set; }
        /// <summary>
        /// Read-only; focus is requested through FocusTextField.
        /// </summary>
        bool IsSearchFieldFocused { get; }

        event EventHandler<TextChangedEventArgs> SearchFieldTextChanged;
        event EventHandler<SelectionChangedEventArgs> SearchHistoryListSelectionChanged;
        event EventHandler<SelectionChangedEventArgs> SuggestionListSelectionChanged;
        event EventHandler<KeyEventArgs> SearchFieldKeyUp;
        event EventHandler<SearchResultTapEventArgs> SearchResultTap;

        void UnSelectSearchHistoryListBox();
        void UnSelectSuggestionListBox();
        /// <summary>
        /// History and suggestions accept any IEnumerable, while search results must be passed as a
        /// Destination array.
        /// </summary>
        void SetSearchHistoryListBoxContent(IEnumerable<SearchHistoryItem> searchHistory);
        void SetSuggestionListBoxContent(IEnumerable<string> suggestions);
        void SetSearchResultsListBoxContent(Destination[] searchResults);
        void UpdateSearchFieldUI();
        void SetVisualState(SearchPageStates newState);
        void RefreshScrollingButtons();
        void FocusTextField();
        /// <summary>
        /// hasSuggestions is passed to both the no-results and the error dialog.
        /// </summary>
        void ShowNoResultsFoundDialog(bool hasSuggestions);
        /// <summary>
        /// The query and the OK callback both go to the dialog; the caller decides what OK runs.
        /// </summary>
        void ShowNoOfflineResultsFoundDialog(string query, Action okAction);
        void ShowSearchErrorDialog(Action okAction, bool hasSuggestions);
        void CollapseScrollButtons();
        void CloseSoftwareKeyboard();
        void SetOrientation(PageOrientation pageOrientation);
        void UpdateScrollHistoryButtons();
        void ShowSuggestionsProgressBar();
    }

    /// <summary>
    /// No explicit values, so Initial (the state before any is set) through Suggestions are 0 to 4 in this order.
    /// </summary>
    public enum SearchPageStates
    {
        Initial, Searching, Results, History, Suggestions
    }

    /// <summary>
    /// No explicit values, so Icon is 0 and Description is 1.
    /// </summary>
    public enum PlaceListItemTapType
    {
        Icon,
        Description
    }
}
