/*
 * Acts as the view for place search: it forwards events from its XAML controls to outside
 * subscribers through its own events, and exposes methods that a controller calls to fill the
 * lists, switch views and show dialogs. SetVisualState decides which of the history, suggestion
 * and result lists is shown, and records the choice in currentVisualState. The parameterless
 * RefreshScrollingButtons reads that recorded state to pick which list the scroll buttons drive.
 * Dialog close callbacks call SetVisualState themselves, then reconnect the scroll buttons and
 * refocus the search field, so a closed dialog leaves the page ready to edit the query.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.Controls.Toolkit;
using Drive.Entities;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;
using Drive.Services.Interfaces;
using Drive.Utils;
using Microsoft.Phone.Controls;
using ISearchPage = Drive.Pages.Interfaces.ISearchPage;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Drive.Pages
{
    /// <summary>
    /// The page for searching places.
    /// </summary>
    public partial class SearchPage : ApplicationPage, ISearchPage
    {
        /// <summary>
        /// Each event is re-raised by a private handler with the page, not the control, as sender,
        /// and only when it has subscribers.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> SearchFieldTextChanged;
        public event EventHandler<SelectionChangedEventArgs> SearchHistoryListSelectionChanged;
        public event EventHandler<SelectionChangedEventArgs> SuggestionListSelectionChanged;
        public event EventHandler<KeyEventArgs> SearchFieldKeyUp;
        public event EventHandler<SearchResultTapEventArgs> SearchResultTap;

        /// <summary>
        /// A ListBox SelectedIndex of -1 means no item is selected.
        /// </summary>
        private const Int32 LISTBOX_UNSELECTED_INDEX = -1;

        /// <summary>
        /// Written only by SetVisualState; before its first call it holds the enum's default value.
        /// </summary>
        private SearchPageStates currentVisualState;
        private IFavoritesService favorites;

        public SearchPageStates CurrentVisualState
        {
            get { return currentVisualState; }
        }

        public String SearchFieldText
        {
            get { return SearchField.Text; }
            set { SearchField.Text = value; }
        }

        /// <summary>
        /// Write-only; the page never reads this text back.
        /// </summary>
        public String SearchCenterText
        {
            set { LocationText.Text = value; }
        }

        public String SearchingText
        {
            set { SearchingTitle.Text = value; }
        }

        public Int32 SuggestionListBoxSelectedIndex
        {
            get { return SuggestionListBox.SelectedIndex; }
        }

        public Visibility LoadingPanelVisibility
        {
            get { return LoadingPanel.Visibility; }
            set { LoadingPanel.Visibility = value; }
        }

        public ScrollButtonsBar ScrollButtons
        {
            get { return ScrollButtonControl; }
        }

        /// <summary>
        /// Kept in step by the GotFocus and LostFocus handlers of the search field.
        /// </summary>
        public Boolean IsSearchFieldFocused { get; private set; }

        public SearchPage()
        {
            InitializeComponent();
            favorites = ApplicationContext.Services.FavoritesService;
        }

        public void UnSelectSearchHistoryListBox()
        {
            // Clearing the selection lets the same entry be picked again later, because a ListBox
            // raises SelectionChanged only when the index actually changes.
            if (SearchHistoryListBox.SelectedIndex != LISTBOX_UNSELECTED_INDEX)
            {
                SearchHistoryListBox.SelectedIndex = LISTBOX_UNSELECTED_INDEX;
            }
        }

        public void UnSelectSuggestionListBox()
        {
            if (SuggestionListBox.SelectedIndex != LISTBOX_UNSELECTED_INDEX)
            {
                SuggestionListBox.SelectedIndex = LISTBOX_UNSELECTED_INDEX;
            }
        }

        public void SetSearchHistoryListBoxContent(IEnumerable<SearchHistoryItem> searchHistory)
        {
            SearchHistoryListBox.DataContext = searchHistory;
            SearchHistoryListBox.ItemsSource = searchHistory;
        }

        public void SetSuggestionListBoxContent(IEnumerable<String> suggestions)
        {
            SuggestionListBox.DataContext = suggestions;
            SuggestionListBox.ItemsSource = suggestions;
        }

        public void SetSearchResultsListBoxContent(Destination[] searchResults)
        {
            SearchResultsListBox.ItemsSource = searchResults;
        }

        public void UpdateSearchFieldUI()
        {
            // An empty field shows the watermark and also hides the suggestions progress bar. A
            // non-empty field only hides the watermark and leaves the progress bar as it was.
            if (SearchField.Text == String.Empty)
            {
                SearchWatermark.Visibility = Visibility.Visible;
                SuggestionsProgressBar.Visibility = Visibility.Collapsed;
            }
            else
            {
                SearchWatermark.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// History, Results and Suggestions each show exactly one of the three lists, while
        /// Searching shows none and shows the searching panel instead. LocationText is hidden only
        /// for Results, and the progress bar is shown only for Suggestions. A value matching no
        /// case changes no visibility, but it is still recorded as the current state.
        /// </summary>
        public void SetVisualState(SearchPageStates newState)
        {
            switch (newState)
            {
                case SearchPageStates.History:
                    SearchHistoryListBox.Visibility = Visibility.Visible;
                    SearchResultsListBox.Visibility = Visibility.Collapsed;
                    SuggestionListBox.Visibility = Visibility.Collapsed;

                    SuggestionsProgressBar.Visibility = Visibility.Collapsed;
                    SearchingPanel.Visibility = Visibility.Collapsed;
                    LocationText.Visibility = Visibility.Visible;
                    break;
                case SearchPageStates.Results:
                    SearchHistoryListBox.Visibility = Visibility.Collapsed;
                    SearchResultsListBox.Visibility = Visibility.Visible;
                    SuggestionListBox.Visibility = Visibility.Collapsed;

                    SuggestionsProgressBar.Visibility = Visibility.Collapsed;
                    SearchingPanel.Visibility = Visibility.Collapsed;
                    LocationText.Visibility = Visibility.Collapsed;
                    break;
                case SearchPageStates.Suggestions:
                    SearchHistoryListBox.Visibility = Visibility.Collapsed;
                    SearchResultsListBox.Visibility = Visibility.Collapsed;
                    SuggestionListBox.Visibility = Visibility.Visible;

                    SuggestionsProgressBar.Visibility = Visibility.Visible;
                    SearchingPanel.Visibility = Visibility.Collapsed;
                    LocationText.Visibility = Visibility.Visible;
                    break;
                case SearchPageStates.Searching:
                    SearchHistoryListBox.Visibility = Visibility.Collapsed;
                    SearchResultsListBox.Visibility = Visibility.Collapsed;
                    SuggestionListBox.Visibility = Visibility.Collapsed;

                    SuggestionsProgressBar.Visibility = Visibility.Collapsed;
                    SearchingPanel.Visibility = Visibility.Visible;
                    LocationText.Visibility = Visibility.Visible;
                    break;
            }

            currentVisualState = newState;
        }

        public void RefreshScrollingButtons()
        {
            // GetListBox returns null for Searching, so in that state the scroll buttons keep
            // whatever list they were connected to before.
            var listBox = GetListBox(CurrentVisualState);
            if (listBox != null)
            {
                RefreshScrollingButtons(listBox);
            }
        }

        public void FocusTextField()
        {
            Deferred.Execute(() =>
            {
                SearchField.Focus();
                // Puts the caret after the last character with nothing selected; with the text
                // "Pizza" the caret goes to position 5, so typing appends to the query.
                SearchField.Select(SearchField.Text.Length, 0);
            });
        }

        public void ShowNoResultsFoundDialog(Boolean hasSuggestions)
        {
            // The close reason is ignored, so every way of closing this dialog goes back to
            // Suggestions when hasSuggestions is true and to History otherwise. It then reconnects
            // the scroll buttons to that list and puts the caret at the end of the query.
            new Dialog
            {
                Message = StringResources.wp7_drive_no_search_results_online_err,
                FirstButtonText = StringResources.wp7_drive_edit_search_btn,
                CloseCallback = closeReason =>
                {
                    if (hasSuggestions)
                    {
                        SetVisualState(SearchPageStates.Suggestions);
                        RefreshScrollingButtons(SuggestionListBox);
                    }
                    else
                    {
                        SetVisualState(SearchPageStates.History);
                        RefreshScrollingButtons(SearchHistoryListBox);
                    }

                    FocusTextField();
                }
            }.Show(this);
        }

        public void ShowNoOfflineResultsFoundDialog(String query, Action okAction)
        {
            // With the query "cafe", the message becomes "cafe", two line breaks, then the offline
            // error text; a null or empty query gives the error text alone.
            var formattedQuery = !String.IsNullOrEmpty(query) ? String.Format("{0}\n\n", query) : String.Empty;
            var message = formattedQuery + StringResources.wp7_drive_no_search_results_offline_err;
            // Passed as the dialog's cancel handler: it returns to the history view and focuses
            // the field, whereas okAction goes to the helper unchanged.
            Action cancelAction = () =>
            {
                SetVisualState(SearchPageStates.History);
                RefreshScrollingButtons(SearchHistoryListBox);
                SearchField.Focus();
            };

            CommonDialogHelper.ShowGoOnlineDialog(message, okAction, this, closeCallbackAfterAnimation: false,
                                                  cancelAction: cancelAction);

            // The keyboard is closed only after the dialog has been asked to show.
            CloseSoftwareKeyboard();
        }

        public void ShowSearchErrorDialog(Action okAction, Boolean hasSuggestions)
        {
            new Dialog
            {
                Message = StringResources.wp7_drive_search_no_connection_err,
                FirstButtonText = StringResources.wp7_drive_search_offline_btn,
                SecondButtonText = StringResources.wp7_drive_cancel_btn_short,
                ButtonsLayout = ButtonLayout.Vertical,
                CloseCallback = closeReason =>
                {
                    // Only the first (offline) button runs okAction. Any other close reason,
                    // including the cancel button, returns to Suggestions or History. Here the
                    // field is focused directly rather than through FocusTextField, so the caret
                    // is not moved to the end.
                    if (closeReason == CloseReason.FirstButton)
                    {
                        okAction();
                    }
                    else
                    {
                        if (hasSuggestions)
                        {
                            SetVisualState(SearchPageStates.Suggestions);
                            RefreshScrollingButtons(SuggestionListBox);
                            SearchField.Focus();
                        }
                        else
                        {
                            SetVisualState(SearchPageStates.History);
                            RefreshScrollingButtons(SearchHistoryListBox);
                            SearchField.Focus();
                        }
                    }
                }
            }.Show(this);
        }

        public void CollapseScrollButtons()
        {
            ScrollButtonControl.Visibility = Visibility.Collapsed;
        }

        public void CloseSoftwareKeyboard()
        {
            //toggling to close the software keyboard!
            SearchField.IsEnabled = false;
            SearchField.IsEnabled = true;
        }

        public void SetOrientation(PageOrientation orientation)
        {
            // In landscape the scroll buttons fill column 1 across every row of LayoutRoot, beside
            // the content. Taking the span from RowDefinitions.Count keeps it right if rows are
            // added. In portrait they sit in row 5, column 0, below the lists.
            if (FwUtils.IsLandscape(orientation))
            {
                Grid.SetRow(ScrollButtonControl, 0);
                Grid.SetRowSpan(ScrollButtonControl, LayoutRoot.RowDefinitions.Count);
                Grid.SetColumn(ScrollButtonControl, 1);
            }
            else
            {
                Grid.SetRow(ScrollButtonControl, 5);
                Grid.SetRowSpan(ScrollButtonControl, 1);
                Grid.SetColumn(ScrollButtonControl , 0);
            }

            // The control gets the new orientation after it has been placed, so its own layout can
            // match the position chosen above.
            ScrollButtonControl.Orientation = orientation;
        }

        public void UpdateScrollHistoryButtons()
        {
            if (SearchHistoryListBox.Visibility == Visibility.Visible)
            {
                Action action = () => RefreshScrollingButtons(SearchHistoryListBox);

                // The ComingBackFromTombstoning flag from the base page decides whether the
                // refresh is handed to Deferred.Execute or runs at once. Nothing happens unless
                // the history list is visible.
                if (ComingBackFromTombstoning)
                {
                    Deferred.Execute(action);
                }
                else
                {
                    action();
                }
            }
        }

        public void ShowSuggestionsProgressBar()
        {
            // The check only avoids setting a value that is already in place.
            if (SuggestionsProgressBar.Visibility != Visibility.Visible)
            {
                SuggestionsProgressBar.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Maps a state to the list it shows; Searching, or any value not listed, gives null.
        /// </summary>
        private ListBox GetListBox(SearchPageStates state)
        {
            ListBox listBox = null;

            switch (state)
            {
                case SearchPageStates.Results:
                    listBox = SearchResultsListBox;
                    break;
                case SearchPageStates.History:
                    listBox = SearchHistoryListBox;
                    break;
                case SearchPageStates.Suggestions:
                    listBox = SuggestionListBox;
                    break;
                case SearchPageStates.Searching:
                    break;
            }

            return listBox;
        }

        /// <summary>
        /// Starting to drag the results closes the keyboard only when the search field has focus;
        /// otherwise the drag goes on untouched.
        /// </summary>
        private void OnSearchResultsListBoxManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (FocusManager.GetFocusedElement() == SearchField)
            {
                CloseSoftwareKeyboard();
            }
        }

        /// <summary>
        /// Works the same way for the history list, so scrolling either list is not hidden behind
        /// the keyboard.
        /// </summary>
        private void OnSearchHistoryListBoxManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (FocusManager.GetFocusedElement() == SearchField)
            {
                CloseSoftwareKeyboard();
            }
        }

        private void OnSearchFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            if (SearchFieldTextChanged != null)
            {
                SearchFieldTextChanged(this, e);
            }
        }

        private void OnSearchHistoryListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SearchHistoryListSelectionChanged != null)
            {
                SearchHistoryListSelectionChanged(this, e);
            }
        }

        private void OnSuggestionListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SuggestionListSelectionChanged != null)
            {
                SuggestionListSelectionChanged(this, e);
            }
        }

        private void OnSearchFieldKeyUp(object sender, KeyEventArgs e)
        {
            if (SearchFieldKeyUp != null)
            {
                SearchFieldKeyUp(this, e);
            }
        }

        /// <summary>
        /// Focus hides the watermark only for non-empty text, and losing focus shows it only for
        /// empty text. An empty field therefore keeps its watermark while focused.
        /// </summary>
        private void OnSearchFieldGotFocus(object sender, RoutedEventArgs e)
        {
            if (SearchField.Text != String.Empty)
            {
                SearchWatermark.Visibility = Visibility.Collapsed;
            }

            IsSearchFieldFocused = true;
        }

        private void OnSearchFieldLostFocus(object sender, RoutedEventArgs e)
        {
            if (SearchField.Text == String.Empty)
            {
                SearchWatermark.Visibility = Visibility.Visible;
            }

            IsSearchFieldFocused = false;
        }

        /// <summary>
        /// Connects the scroll buttons to the given list and copies the page's current Orientation
        /// to them, matching what SetOrientation sets.
        /// </summary>
        private void RefreshScrollingButtons(ListBox listBox)
        {
            ScrollButtonControl.ConnectTo(listBox);
            ScrollButtonControl.Orientation = Orientation;
        }

        private void OnSearchIconTap(object sender, GestureEventArgs e)
        {
            OnTap(sender, PlaceListItemTapType.Icon);
        }

        private void OnSearchDescriptionTap(object sender, GestureEventArgs e)
        {
            OnTap(sender, PlaceListItemTapType.Description);
        }

        /// <summary>
        /// The event arguments are built only when SearchResultTap has subscribers.
        /// </summary>
        private void OnTap(object sender, PlaceListItemTapType tapType)
        {
            if (SearchResultTap != null)
            {
                // The tapped element's DataContext is the result item bound to its row. IndexOf
                // finds that item's position among the list's items, so tapping the third result
                // gives index 2. An item that is not found gives -1.
                var element = sender as FrameworkElement;
                var args = new SearchResultTapEventArgs
                {
                    TappedResultIndex = SearchResultsListBox.Items.IndexOf(element.DataContext),
                    TapType = tapType
                };

                SearchResultTap(this, args);
            }
        }
    }
}
