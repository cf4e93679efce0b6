namespace CydeNo.UIComponents
{
    using System.Windows.Input;
    using global::System;
    using global::System.Linq;
    using global::System.Windows;
    using global::System.Windows.Controls;
    using CydeNo;
    using CydeNo.Services;
    using Analytics = Services.Analytics;
    using CydeNo.Services.Analytics;
    using ComponentModel = global::System.ComponentModel;
    using Diagnostics = global::System.Diagnostics;
    using Generic = global::System.Collections.Generic;
    using LINQ = global::System.Linq;
    using Microsoft.Phone.Maps.Controls;
    using Resources = CydeNo.i18n.LocalizedResourceStrings;
    using Text = global::System.Text;
    using Threading = global::System.Threading;
    using Windows = global::System.Windows;
    using Media = global::System.Windows.Media;
    using Animation = global::System.Windows.Media.Animation;
    /// <summary>
    /// Search suggestion text boxes UI component.
    /// </summary>
    public partial class SearchSuggestionTextBox : UserControl, ComponentModel.INotifyPropertyChanged
    {
        #region Fields.

        /// <summary>
        /// Identifies the VisibleSuggestionCount dependency property.
        /// </summary>
        public static readonly DependencyProperty VisibleSuggestionCountProperty =
            DependencyProperty.Register("VisibleSuggestionCount", typeof(int), typeof(SearchSuggestionTextBox), new PropertyMetadata(5, null));

        /// <summary>
        /// Identifies the PrefilledTerm dependency property.
        /// </summary>
        public static readonly DependencyProperty PrefilledTermProperty =
            DependencyProperty.Register("PrefilledTerm", typeof(string), typeof(SearchSuggestionTextBox), new PropertyMetadata(OnPrefilledTermChanged));

        /// <summary>
        /// Identifies the ForcedSuggestions dependency property.
        /// </summary>
        public static readonly DependencyProperty ForcedSuggestionsProperty =
            DependencyProperty.Register("ForcedSuggestions", typeof(string[]), typeof(SearchSuggestionTextBox), new PropertyMetadata(OnForcedSuggestionsChanged));

        /// <summary>
        /// Identifies the AnimateTransitions dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimateTransitionsProperty =
            DependencyProperty.Register("AnimateTransitions", typeof(bool), typeof(SearchSuggestionTextBox), new PropertyMetadata(true, null));

        /// <summary>
        /// Identifies the IsActive dependency property.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(SearchSuggestionTextBox), new PropertyMetadata(true, OnIsActiveChanged));

        /// <summary>
        /// Identifies the ShowNoResultText dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowNoResultTextProperty =
            DependencyProperty.Register("ShowNoResultText", typeof(bool), typeof(SearchSuggestionTextBox), new PropertyMetadata(false, OnShowNoResultTextChanged));

        /// <summary>
        /// Identifies the ShowNoArResultText dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowNoArResultTextProperty =
            DependencyProperty.Register("ShowNoArResultText", typeof(bool), typeof(SearchSuggestionTextBox), new PropertyMetadata(false, OnShowNoArResultTextChanged));

        /// <summary>
        /// When a search string has these many chars, it get resolved.
        /// </summary>
        private const int MinimumTextSearchLength = 3;

        /// <summary>
        /// Number of history suggestions to show when one or more online
        /// suggestions are present.
        /// </summary>
        private const int HistorySuggestionsMinSlots = 2;

        /// <summary>
        /// Number of history suggestion visible when no online suggestions
        /// are present.
        /// </summary>
        private const int HistorySuggestionsMaxSlots = 20;

        /// <summary>
        /// Timer used between text changes and suggestion request.
        /// </summary>
        private readonly Windows.Threading.DispatcherTimer suggestionsDelayTimer;

        /// <summary>
        /// The old search term.
        /// </summary>
        private string previousText;

        /// <summary>
        /// The request ticket of current places search.
        /// </summary>
        private Guid searchRequestHandle;

        /// <summary>
        /// The request ticket of current suggestion request.
        /// </summary>
        private Guid suggestionHandle;

        /// <summary>
        /// Flag that will shortcut LostFocus behavior when activated.
        /// </summary>
        private bool suppressFocusLost;

        /// <summary>
        /// The text used for the pending suggestion request.
        /// </summary>
        private string suggestionsQueryText = string.Empty;

        #endregion

        #region Constructors.

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchSuggestionTextBox"/> class.
        /// </summary>
        public SearchSuggestionTextBox()
        {
            // Debounce interval between the last text change and the online suggestion request.
            this.suggestionsDelayTimer = new Windows.Threading.DispatcherTimer
                                         {
                                             Interval = TimeSpan.FromMilliseconds(150)
                                         };
            this.suggestionsDelayTimer.Stop();
            this.InitializeComponent();
            // XAML bindings such as NoResultText resolve against this control, and the
            // UserControl's own DataContext is left untouched.
            this.LayoutRoot.DataContext = this;
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.Unloaded += new RoutedEventHandler(this.OnUnloaded);
            this.suggestionsDelayTimer.Tick += new EventHandler(this.OnSuggestionsDelayTimerTick);
        }

        #endregion

        #region Events.

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Occurs when a search is requested.
        /// </summary>
        public event EventHandler<GeneralEventArgs> SearchRequested = delegate { };

        /// <summary>
        /// Occurs when a forced suggestion item is chosen.
        /// </summary>
        public event EventHandler<GeneralEventArgs> ForcedSuggestionRequested = delegate { };

        /// <summary>
        /// Occurs when text is changed.
        /// </summary>
        public event EventHandler TextChanged = delegate { };

        /// <summary>
        /// Occurs when the search textbox loses focus.
        /// </summary>
        public event EventHandler Canceled = delegate { };

        #endregion

        #region Properties.

        /// <summary>
        /// Gets or sets the number of visible suggestions.
        /// </summary>
        /// <value>The visible suggestion count.</value>
        public int VisibleSuggestionCount
        {
            get
            {
                return (int)this.GetValue(VisibleSuggestionCountProperty);
            }

            set
            {
                this.SetValue(VisibleSuggestionCountProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the prefilled search textbox with term.
        /// </summary>
        /// <value>The prefilled term.</value>
        public string PrefilledTerm
        {
            get
            {
                return (string)this.GetValue(PrefilledTermProperty);
            }

            set
            {
                this.SetValue(PrefilledTermProperty, value);
            }
        }

        /// <summary>
        /// Gets the search term.
        /// </summary>
        /// <value>The search term.</value>
        public string SearchTerm
        {
            get
            {
                // Empty until the text box exists.
                return this.SearchInputTextBox == null ? string.Empty : this.SearchInputTextBox.Text;
            }
        }

        /// <summary>
        /// Gets or sets the terms forced in suggestions. This terms would appear on top of the suggestion list
        /// and a custom behavior would be generated if this terms are picked, trough <see cref="ForcedSuggestionRequested"/> event.
        /// </summary>
        /// <value>The forced suggestions.</value>
        public string[] ForcedSuggestions
        {
            get
            {
                return (string[])this.GetValue(ForcedSuggestionsProperty);
            }

            set
            {
                this.SetValue(ForcedSuggestionsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to animate transitions.
        /// </summary>
        /// <value>A value indicating whether to animate transitions.</value>
        public bool AnimateTransitions
        {
            get
            {
                return (bool)this.GetValue(AnimateTransitionsProperty);
            }

            set
            {
                this.SetValue(AnimateTransitionsProperty, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether to show suggestions searching spinner or not.
        /// </summary>
        /// <value>A value indicating that search suggestions are being fetched.</value>
        public bool SuggestionsSearching
        {
            // True from the timer tick until the first batch arrives or the request is cancelled.
            // The progress bar binds to it.
            get { return this.SuggestionRequestHandle != Guid.Empty; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>A value indicating whether this instance is active.</value>
        public bool IsActive
        {
            get
            {
                return (bool)this.GetValue(IsActiveProperty);
            }

            set
            {
                this.SetValue(IsActiveProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the no results text should be shown.
        /// </summary>
        /// <value>A value indicating whether the no results text should be shown.</value>
        public bool ShowNoResultText
        {
            get
            {
                return (bool)this.GetValue(ShowNoResultTextProperty);
            }

            set
            {
                this.SetValue(ShowNoResultTextProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the no ar results text should be shown.
        /// </summary>
        /// <value>A value indicating whether the no ar results text should be shown.</value>
        public bool ShowNoArResultText
        {
            get
            {
                return (bool)this.GetValue(ShowNoArResultTextProperty);
            }

            set
            {
                this.SetValue(ShowNoArResultTextProperty, value);
            }
        }

        /// <summary>
        /// Gets the place search no results message.
        /// </summary>
        /// <value>The no results message.</value>
        public string NoResultText
        {
            get
            {
                // Chosen by network mode each time the getter runs.
                if (CydeNo.OneWorld.NetworkConnectivityService.Current.CurrentNetworkMode == OneWorld.NetworkConnectivityService.NetworkMode.Online)
                {
                    return CydeNo.i18n.LocalizedResourceStrings.PLACE_SEARCH_NO_RESULTS_MESSAGE;
                }
                else
                {
                    return CydeNo.i18n.LocalizedResourceStrings.PLACE_SEARCH_NO_RESULTS_MESSAGE_OFFLINE;
                }
            }
        }

        /// <summary>
        /// Gets the ar no results message.
        /// </summary>
        /// <value>The no results message.</value>
        public string NoArResultText
        {
            get
            {
                return CydeNo.i18n.LocalizedResourceStrings.LIVESIGHT_SEARCH_NO_RESULTS_MESSAGE;
            }
        }

        /// <summary>
        /// Gets the show places on the map option.
        /// </summary>
        /// <value>The show places button title.</value>
        public string ShowOnMapLabel
        {
            get
            {
                return CydeNo.i18n.LocalizedResourceStrings.LIVESIGHT_SEARCH_NO_RESULTS_BUTTON;
            }
        }

        /// <summary>
        /// Gets or sets the suggestion request handle.
        /// </summary>
        /// <value>The suggestion request handle.</value>
        protected Guid SuggestionRequestHandle
        {
            get
            {
                return this.suggestionHandle;
            }

            set
            {
                this.suggestionHandle = value;
                // SuggestionsSearching has no setter, so its change notice is raised here on every
                // set.
                this.PropertyChanged(this, new ComponentModel.PropertyChangedEventArgs("SuggestionsSearching"));
            }
        }
        #endregion
        #region Methods.

        /// <summary>
        /// Shows the input textbox for user. Use this method instead of directly setting <see cref="IsActive"/> if
        /// there is a intention to suppress the force suggestion request generated by the
        /// text box gaining focus.
        /// </summary>
        public void ShowInput()
        {
            // A dependency property callback runs only when the value changes. If IsActive is
            // already true, activation has to be applied directly.
            if (this.IsActive)
            {
                this.HandleActiveChange(true);
            }

            this.IsActive = true;
        }

        /// <summary>
        /// Cancel the ongoing suggestion request.
        /// </summary>
        public void CancelSuggestionRequest()
        {
            this.suggestionsDelayTimer.Stop();
            // Dropping the remembered ticket stops further batches of the cancelled query from
            // being shown.
            this.previousSuggestionHandle = Guid.Empty;
            if (this.SuggestionRequestHandle != Guid.Empty)
            {
                PlaceService.Current.CancelRequest(this.SuggestionRequestHandle);
                this.SuggestionRequestHandle = Guid.Empty;
            }
        }

        /// <summary>
        /// Invoked when an unhandled Hold event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The event data for the event.</param>
        protected override void OnHold(GestureEventArgs e)
        {
            base.OnHold(e);
            // Consumed by the next real LostFocus, which refocuses the text box instead of raising
            // Canceled.
            this.suppressFocusLost = true;
        }

        /// <summary>
        /// Called when the IsActive property has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs instance containing the event data.</param>
        private static void OnIsActiveChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SearchSuggestionTextBox suggestionTextBox = sender as SearchSuggestionTextBox;
            if (suggestionTextBox != null)
            {
                suggestionTextBox.HandleActiveChange((bool)e.NewValue);
            }
        }

        /// <summary>
        /// Called when the ForcedSuggestions property has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs instance containing the event data.</param>
        private static void OnForcedSuggestionsChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SearchSuggestionTextBox suggestionTextBox = sender as SearchSuggestionTextBox;
            // Only a non-null array repopulates the list.
            if (suggestionTextBox != null && suggestionTextBox.SearchInputTextBox != null && e.NewValue as string[] != null)
            {
                suggestionTextBox.PopulateSuggestionList(suggestionTextBox.SearchInputTextBox.Text);
            }
        }

        /// <summary>
        /// Called when the PrefilledTerm property has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs instance containing the event data.</param>
        private static void OnPrefilledTermChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SearchSuggestionTextBox suggestionTextBox = sender as SearchSuggestionTextBox;
            // A null or empty term leaves the current text unchanged. Before Loaded binds
            // TextChanged, setting Text does not trigger suggestions.
            if (suggestionTextBox != null && suggestionTextBox.SearchInputTextBox != null
                && e.NewValue as string != null && !string.IsNullOrEmpty(e.NewValue as string))
            {
                suggestionTextBox.SearchInputTextBox.Text = e.NewValue as string;
            }
        }

        /// <summary>
        /// Called when the ShowNoResultText property has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs instance containing the event data.</param>
        private static void OnShowNoResultTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as SearchSuggestionTextBox;
            if (control != null)
            {
                // NoResults wins while the flag is true. Otherwise the state follows IsActive,
                // applied without animation.
                VisualStateManager.GoToState(
                    control,
                    (e.NewValue is bool) && (bool)e.NewValue
                            ? "NoResults"
                            : (control.IsActive ? "OpenSearch" : "CloseSearch"),
                    false);
            }
        }

        /// <summary>
        /// Called when the ShowNoArResultText property has been changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The DependencyPropertyChangedEventArgs instance containing the event data.</param>
        private static void OnShowNoArResultTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var control = sender as SearchSuggestionTextBox;
            if (control != null)
            {
                VisualStateManager.GoToState(
                    control,
                    (e.NewValue is bool) && (bool)e.NewValue
                            ? "NoArResults"
                            : (control.IsActive ? "OpenSearch" : "CloseSearch"),
                    false);
            }
        }

        private Guid previousSuggestionHandle = Guid.Empty;

        /// <summary>
        /// Called when the view is loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Handlers are bound before activation, so the text box focus and selection below
            // happen with them in place. The default IsActive value never runs OnIsActiveChanged,
            // so the initial state is applied here.
            this.BindEvents();
            this.HandleActiveChange(this.IsActive);
        }

        /// <summary>
        /// Called when the view is unloaded
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.UnbindEvents();

            if (this.SuggestionList != null)
            {
                this.SuggestionList.Dispose();
            }

            this.SuggestionProgressBar.IsIndeterminate = false;
            // Paired with GetMultiPlaceSuggestions in the timer tick.
            PlaceService.Current.DoneWithMultiPlaceSuggestions();
        }

        /// <summary>
        /// Called when the search textbox looses focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSearchTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // LostFocus can arrive while focus is still on the text box. Return without consuming
            // the suppress flag.
            if (FocusManager.GetFocusedElement() == this.SearchInputTextBox)
            {
                return;
            }

            if (this.suppressFocusLost)
            {
                this.SearchInputTextBox.Focus();
                this.suppressFocusLost = false;
                return;
            }

            this.Canceled(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the textbox key is released.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Enter, or an Unknown key with platform code 10, starts the search.
            if (e.Key == Key.Enter || (e.Key == Key.Unknown && e.PlatformKeyCode == 10))
            {
                this.StartSearch(textBox.Text);
            }

            // Every key is marked handled, not only Enter, so KeyUp stops here.
            e.Handled = true;
        }

        /// <summary>
        /// Called when an item from suggestions list is selected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSuggestionListItemSelected(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires on deselection with nothing added; that case and empty
            // strings are ignored.
            var pickedItem = (e.AddedItems == null || e.AddedItems.Count == 0) ? null : e.AddedItems[0] as string;
            if (string.IsNullOrEmpty(pickedItem))
            {
                return;
            }

            if (Analytics.AnalyticsService.Current != null)
            {
                var analyticsContent = new Generic.Dictionary<object, object>
                                       {
                                           { Analytics.AnalyticsService.HACObjectKeys.Activity, Analytics.AnalyticsService.HACActivity.Suggestion },
                                           { Analytics.AnalyticsService.HACObjectKeys.Context, pickedItem }
                                       };
                Analytics.AnalyticsService.Current.FireAnalyticsEvent(this, new CydeNo.Services.Events.AnalyticsEventArgs(analyticsContent));
            }

            if (this.ForcedSuggestions != null)
            {
                // Only the first match raises the event. A forced pick skips history, the text box
                // and the place search.
                foreach (var forcedSuggest in this.ForcedSuggestions.Where(forcedSuggest => pickedItem.Equals(forcedSuggest)))
                {
                    this.ForcedSuggestionRequested(this, new GeneralEventArgs(forcedSuggest));
                    return;
                }
            }

            // Setting Text raises TextChanged, which repopulates the list and arms the suggestion
            // timer. StartSearch then cancels that timer, so no suggestion request follows a
            // picked item.
            this.SearchInputTextBox.Text = pickedItem;
            this.StartSearch(pickedItem);
        }

        /// <summary>
        /// Called when search suggestions are received.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        private void OnSearchSuggestionsReceived(CommunicationResultArgs e)
        {
            // Accept results for the live ticket and also for the ticket that already delivered
            // once. Multi-place suggestions can arrive in more than one batch, and
            // SuggestionRequestHandle is cleared after the first batch. Any other ticket belongs
            // to a query that has since been replaced, so its results are dropped.
            if (e.RequestTicket != this.SuggestionRequestHandle && e.RequestTicket != this.previousSuggestionHandle)
            {
                return;
            }

            // The rest updates the handles, the spinner binding and the list, so it is queued on
            // the UI dispatcher.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                      {
                                                          // The first batch remembers its ticket so later
                                                          // batches still pass the filter above. The
                                                          // text-changed handler, the timer tick and
                                                          // CancelSuggestionRequest reset it to empty.
                                                          if (this.previousSuggestionHandle == Guid.Empty)
                                                          {
                                                              this.previousSuggestionHandle = this.SuggestionRequestHandle;
                                                          }
                                                          // Clearing the handle raises PropertyChanged for
                                                          // SuggestionsSearching, which stops the bound
                                                          // progress bar after the first batch.
                                                          this.SuggestionRequestHandle = Guid.Empty;
                                                          if (e.Result as string[] != null)
                                                          {
                                                              this.PopulateSuggestionList(e.Query, e.Result as string[]);
                                                          }
                                                      });
        }

        /// <summary>
        /// Called when search textbox text is changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSearchTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            var control = sender as TextBox;
            // Skips repeats of the same text, for example setting Text to the value it already
            // holds.
            if (control == null || (this.previousText != null && this.previousText.Equals(control.Text)))
            {
                return;
            }

            // Resetting this makes any late batch from the old query fail the ticket filter.
            this.previousSuggestionHandle = Guid.Empty;
            // Local history is shown at once, and the online request follows after the debounce.
            this.PopulateSuggestionList(control.Text);
            this.GetSuggestions(control.Text);
            this.previousText = control.Text;


            if (this.ShowNoResultText)
            {
                // Clearing the flag runs OnShowNoResultTextChanged, which returns the visual state
                // to OpenSearch or CloseSearch.
                this.ShowNoResultText = false;
            }
            this.TextChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the suggestions delay timer is ticked.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnSuggestionsDelayTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per debounce. Each request gets a fresh
            // ticket, so results for older tickets fail the filter in OnSearchSuggestionsReceived.
            this.suggestionsDelayTimer.Stop();
            this.previousSuggestionHandle = Guid.Empty;
            this.SuggestionRequestHandle = Guid.NewGuid();
            PlaceService.Current.GetMultiPlaceSuggestions(
                this.SuggestionRequestHandle,
                this.suggestionsQueryText,
                MapService.Current.MapControl.Center,
                MapService.Current.MapControl.GetViewGeoBounds(),
                this.VisibleSuggestionCount,
                Analytics.AnalyticsService.Current == null ? null : Analytics.AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetPlaceSuggestions));
        }

        /// <summary>
        /// Called when search screen closing animation is completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void CloseSearchAnimationCompleted(object sender, EventArgs e)
        {
            // The list is cleared only after the slide-out finishes, so rows stay visible while
            // the grid moves away.
            this.IsEnabled = false;
            this.SuggestionList.Clear();
        }

        /// <summary>
        /// Binds the events
        /// </summary>
        private void BindEvents()
        {
            // Loaded can fire more than once. Unbinding first prevents double subscriptions, and
            // removing a handler that was never added has no effect.
            this.UnbindEvents();
            this.SearchInputTextBox.TextChanged += this.OnSearchTextBoxTextChanged;
            this.SearchInputTextBox.LostFocus += this.OnSearchTextBoxLostFocus;
            // PlaceService.Current is shared. Subscribing on load and unsubscribing on unload
            // stops results reaching an unloaded control.
            PlaceService.Current.ResultReceived += this.OnPlacesResultReceived;
            if (this.SuggestionList != null && this.SuggestionList.Items != null)
            {
                this.SuggestionList.ItemList.SelectionChanged += this.OnSuggestionListItemSelected;
            }

            // Setting IsIndeterminate directly, as UnbindEvents and OnUnloaded do, replaces this
            // binding, so it is rebuilt on every load.
            this.SuggestionProgressBar.SetBinding(
                ProgressBar.IsIndeterminateProperty,
                new Windows.Data.Binding("SuggestionsSearching") { Source = this });

            this.SearchInputTextBox.AddHandler(KeyUpEvent, new KeyEventHandler(this.OnTextBoxKeyUp), false);
            // The text box follows the control's own Visibility.
            this.SearchInputTextBox.SetBinding(UIElement.VisibilityProperty, new Windows.Data.Binding("Visibility") { Source = this });
        }

        /// <summary>
        /// Unbinds the events
        /// </summary>
        private void UnbindEvents()
        {
            this.SuggestionProgressBar.IsIndeterminate = false;
            this.SearchInputTextBox.TextChanged -= this.OnSearchTextBoxTextChanged;
            this.SearchInputTextBox.LostFocus -= this.OnSearchTextBoxLostFocus;
            PlaceService.Current.ResultReceived -= this.OnPlacesResultReceived;
            if (this.SuggestionList != null && this.SuggestionList.Items != null)
            {
                this.SuggestionList.ItemList.SelectionChanged -= this.OnSuggestionListItemSelected;
            }
        }

        /// <summary>
        /// Called when places result is received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnPlacesResultReceived(object sender, CommunicationResultArgs e)
        {
            // Suggestion results take their own path. The completion of any place search clears
            // the search handle, whatever its ticket, and that re-enables suggestions.
            if (e.RequestType == CommunicationRequestType.GetPlaceSuggestions)
            {
                this.OnSearchSuggestionsReceived(e);
                return;
            }

            if (e.RequestType == CommunicationRequestType.GetSearchPlaces)
            {
                this.searchRequestHandle = Guid.Empty;
            }
        }

        /// <summary>
        /// Handles the active change.
        /// </summary>
        /// <param name="active">if set to <c>true</c> [active].</param>
        private void HandleActiveChange(bool active)
        {
            // When not animating, component should be always visible.
            this.IsEnabled = active || !this.AnimateTransitions;

            if (active)
            {
                // Activation focuses the box and requests online suggestions for the current text.
                // Populating with an empty query shows up to 20 history items, and SelectAll lets
                // typing replace the old term.
                this.SearchInputTextBox.Focus();
                this.GetSuggestions(this.SearchInputTextBox.Text);
                this.PopulateSuggestionList(string.Empty);

                this.SearchInputTextBox.SelectAll();
            }

            // NoResults takes priority over NoArResults, which takes priority over OpenSearch.
            // Transitions animate only when AnimateTransitions is set.
            VisualStateManager.GoToState(this, active ? (this.ShowNoResultText ? "NoResults" : (this.ShowNoArResultText ? "NoArResults" : "OpenSearch")) : "CloseSearch", this.AnimateTransitions);
        }

        /// <summary>
        /// Starts the search.
        /// </summary>
        /// <param name="term">The term.</param>
        private void StartSearch(string term)
        {
            // Cancel before the empty-term check, so Enter on an empty box still stops pending
            // work. Cancelling the suggestion first stops a late batch from refilling the list
            // after the search starts.
            this.CancelSuggestionRequest();
            this.CancelSearch();
            if (string.IsNullOrEmpty(term))
            {
                return;
            }

            if (PlaceService.SearchHistory != null)
            {
                PlaceService.SearchHistory.AddStringToHistory(term);
            }
            MapControl mapControl = MapService.Current.MapControl;
            LocationRectangle visibleRegion;
            // In LiveSight the search area is a fixed 2000 by 2000 box around the device location
            // instead of the map view.
            if (mapControl.LiveSight != null && mapControl.LiveSight.IsVisible)
            {
                visibleRegion = Services.Helper.CreateBoundingRectangle(mapControl.LocationSource.Location, 2000, 2000);
            }
            else
            {
                visibleRegion = mapControl.GetViewGeoBounds();
            }
            // While this handle is set, GetSuggestions does nothing. It is cleared when any place
            // search result arrives or when the search is cancelled. SearchRequested carries the
            // same handle so listeners can match results.
            this.searchRequestHandle = Guid.NewGuid();
            PlaceService.Current.GetSearchPlaces(
                this.searchRequestHandle,
                term,
                mapControl.Center,
                visibleRegion,
                Analytics.AnalyticsService.Current == null ? null : Analytics.AnalyticsService.Current.GetCurrentAnalyticsContent(CommunicationRequestType.GetSearchPlaces));

            this.SearchRequested(this, new GeneralEventArgs(this.searchRequestHandle));
        }

        /// <summary>
        /// Gets the suggestions.
        /// </summary>
        /// <param name="text">The text.</param>
        private void GetSuggestions(string text)
        {
            // No suggestions while a place search is pending.
            if (text == null || this.searchRequestHandle != Guid.Empty)
            {
                return;
            }

            // Cancelling and restarting the timer makes it a debounce. Typing "caf" and then "e"
            // within 150 ms sends one request, for "cafe".
            this.CancelSuggestionRequest();
            this.suggestionsQueryText = text;
            // Under 3 characters the pending request is still cancelled, but no new one is
            // scheduled.
            if (this.suggestionsQueryText.Length >= MinimumTextSearchLength)
            {
                this.suggestionsDelayTimer.Start();
            }
        }

        /// <summary>
        /// Cancels the ongoing places search.
        /// </summary>
        private void CancelSearch()
        {
            if (this.searchRequestHandle != Guid.Empty)
            {
                PlaceService.Current.CancelRequest(this.searchRequestHandle);
                this.searchRequestHandle = Guid.Empty;
            }
        }

        /// <summary>
        /// Populates the suggestion list.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="suggestionResults">The suggestion results.</param>
        private void PopulateSuggestionList(string query, Generic::IEnumerable<string> suggestionResults = null)
        {
            // The old query is kept so the history entries it matched can be removed below.
            var previousQuery = this.SuggestionList.Query;
            this.SuggestionList.Query = query;

            var currentSuggestionResults = suggestionResults as string[];
            var itemsToInsert = new Generic::List<string>();
            var itemsToRemove = new Generic::List<string>();
            var appendOnlineResults = currentSuggestionResults != null && currentSuggestionResults.Length > 0;

            // Queries under 3 characters clear the whole list, forced items included. They are
            // re-added at the end, and any online results passed in are ignored.
            if (string.IsNullOrEmpty(query) || query.Length < MinimumTextSearchLength)
            {
                // empty the list if there is no query.
                itemsToRemove.AddRange(
                    this.SuggestionList.Items.Except(itemsToInsert));
            }
            else if (appendOnlineResults)
            {
                // remove items that are not among the new results.
                itemsToRemove.AddRange(
                    this.SuggestionList.Items.Except(currentSuggestionResults).ToList<string>());

                // add new results to the list.
                itemsToInsert.AddRange(
                    currentSuggestionResults.Except(this.SuggestionList.Items).ToList<string>());
            }

            var previousHistorySuggestions =
                PlaceService.SearchHistory.FilterHistoryByString(previousQuery);
            var currentHistorySuggestions =
                PlaceService.SearchHistory.FilterHistoryByString(query);

            if (currentHistorySuggestions != null && previousHistorySuggestions != null)
            {
                /* If number of history suggestions that will
                 * exist in the result are more than the standard slots,
                 * restrict to a minimum number of online suggestions list can have.
                 */
                var historySlotCount = string.IsNullOrEmpty(query) ?
                    HistorySuggestionsMaxSlots :
                    HistorySuggestionsMinSlots;

                // With no online results and a list made only of the previous history matches,
                // history may fill up to 20 slots instead of 2.
                if(!appendOnlineResults && !this.SuggestionList.Items.Except(previousHistorySuggestions).Any())
                {
                    historySlotCount = HistorySuggestionsMaxSlots;
                }

                // current ∩ (current ∪ previous) is the current history matches with duplicates
                // dropped and their order kept. They go at index 0 so history sits above online
                // results.
                itemsToInsert.InsertRange(
                    0,
                    currentHistorySuggestions
                        .Intersect(
                            currentHistorySuggestions.Union(previousHistorySuggestions)).Take(historySlotCount));

                // previous ∪ (previous ∩ current) is just the previous history set. Every history
                // item that matched the old query is removed, and the ones still matching come
                // back through itemsToInsert.
                itemsToRemove.AddRange(
                    previousHistorySuggestions.Union(
                        previousHistorySuggestions.Intersect(currentHistorySuggestions)));
            }

            // Removals run before inserts, so a history item in both lists ends up at the top
            // rather than wherever it was.
            foreach (var item in itemsToRemove)
            {
                this.SuggestionList.Items.Remove(item);
            }

            // Inserting at i keeps itemsToInsert order at the head: history first, then new online
            // results.
            for (int i = 0; i < itemsToInsert.Count; i++)
            {
                this.SuggestionList.Items.Insert(i, itemsToInsert[i]);
            }

            // If any forced suggestion is already listed, none are added. This keeps repeated
            // populates from stacking duplicates. Otherwise they go above everything else.
            if (this.ForcedSuggestions == null || this.SuggestionList.Items.Intersect(this.ForcedSuggestions).Any())
            {
                return;
            }

            for (int i = 0; i < this.ForcedSuggestions.Length; i++)
            {
                this.SuggestionList.Items.Insert(i, this.ForcedSuggestions[i]);
            }
        }
        #endregion
    }
}
