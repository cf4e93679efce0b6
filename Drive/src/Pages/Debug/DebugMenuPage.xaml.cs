/*
 * Debug menu page that shows developer settings held by a presenter and lets the user change them.
 * On each arrival, LoadValues copies the presenter's stored flags into the checkbox items, and
 * SubscribeToEvents then attaches handlers that write every later toggle back to the presenter.
 * Leaving the page runs UnsubscribeToEvents. Most toggles also show a notice asking the user to
 * restart the application. Button and tap handlers forward to presenter navigation and maintenance
 * actions, while the commute sync calls the storage service directly. The presenter reports back
 * through IsSignedIn and SavedMcc, which relabel list items.
 */
#region Imports

using System;
using System.Windows;
using System.Windows.Navigation;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Services;
using Microsoft.Phone.Controls;
using Drive.Pages.Debug.Interfaces;
using Drive.Presenters.Pages;
using Drive.Presenters.Pages.Interfaces;

#endregion

namespace Drive.Pages.Debug
{
    public partial class DebugMenuPage : ApplicationPage, IDebugMenuPage
    {
        #region Fields

        /// <summary>
        /// Created in the constructor with this page as its view. Every setting shown on the page
        /// is read from and written to it.
        /// </summary>
        private IDebugMenuPagePresenter presenter;

        #endregion

        #region Constructors

        public DebugMenuPage()
        {
            this.InitializeComponent();

            // These are attached in the constructor, so both handlers run on every navigation to
            // and from this instance, not only the first.
            this.NavigatedTo += this.OnNavigatedTo;
            this.NavigatedFrom += this.OnNavigatedFrom;

            // The presenter receives this page as IDebugMenuPage, which is how it can push
            // IsSignedIn and SavedMcc values back into the page.
            this.presenter = new DebugMenuPagePresenter(this);
        }

        #endregion

        #region Properties

        public ScrollableContainer PageScrollableContainer
        {
            get { return this.ScrollableContainer; }
        }

        public bool IsSignedIn
        {
            set
            {
                // BeginInvoke queues the title change on the page's UI dispatcher, so the
                // presenter may set this from a background thread. The label then updates
                // asynchronously rather than before the setter returns.
                this.Dispatcher.BeginInvoke(() =>
                {
                    this.SignInListItem.Title = value
                                                    ? "Sign out from Nokia account"
                                                    : "Sign into Nokia account";
                });
            }
        }

        public int? SavedMcc
        {
            set
            {
                // Unlike IsSignedIn, this setter touches the controls directly, so it must be
                // called on the UI thread. With value 262 the item is enabled and titled "Delete
                // saved MCC: 262"; with null it is disabled and titled "Mcc was deleted".
                this.DeleteSavedMccListItem.IsEnabled = value.HasValue;
                this.DeleteSavedMccListItem.Title = value.HasValue ? String.Format("Delete saved MCC: {0}", value) : String.Format("Mcc was deleted");
            }
        }

        #endregion

        #region Event Handlers

        #region Overrides of ApplicationPage

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);
            // The base handling runs first, then the presenter receives the same event args.
            this.presenter.OnOrientationChanged(e);
        }

        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            // Values are loaded before SubscribeToEvents adds its handlers, so the IsChecked
            // assignments in LoadValues are not reported back to the presenter as user toggles by
            // those handlers, and they do not pop the restart notice.
            this.LoadValues();
            this.SubscribeToEvents();
        }

        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            this.UnsubscribeToEvents();
        }

        #endregion

        private void UnsubscribeToEvents()
        {
            this.ReferencePositionIconCheckboxItem.Checked -= this.OnReferencePositionIconCheckboxItemChecked;
            this.ReferencePositionIconCheckboxItem.Unchecked -= this.OnReferencePositionIconCheckboxItemUnchecked;
            this.ReroutingEventsCheckBoxItem.Checked -= this.OnShowReroutingItemChecked;
            this.ReroutingEventsCheckBoxItem.Unchecked -= this.OnShowReroutingItemUnchecked;
            this.NMAALoggingCheckboxItem.Checked -= this.OnNMAALoggingCheckboxItemChecked;
            this.NMAALoggingCheckboxItem.Unchecked -= this.OnNMAALoggingCheckboxItemUnchecked;
            this.MapMatcherLoggingCheckboxItem.Checked -= this.OnMapMatcherLoggingCheckboxItemChecked;
            this.MapMatcherLoggingCheckboxItem.Unchecked -= this.OnMapMatcherLoggingCheckboxItemUnchecked;
            this.SimulateRemainingChargePercentCheckboxItem.Click -= this.OnSimulateRemainingChargePercentCheckboxItemClicked;
            this.MyRouteForceBackupCatalog.Checked -= this.OnMyRouteForceBackupCatalogChecked;
            this.MyRouteForceBackupCatalog.Unchecked -= this.OnMyRouteForceBackupcatalogUnchecked;
        }

        private void SubscribeToEvents()
        {
            this.ReferencePositionIconCheckboxItem.Checked += this.OnReferencePositionIconCheckboxItemChecked;
            this.ReferencePositionIconCheckboxItem.Unchecked += this.OnReferencePositionIconCheckboxItemUnchecked;
            this.RunBackgroundAgentContinuouslyItem.Checked += RunBackgroundAgentContinuouslyItemChecked;
            this.RunBackgroundAgentContinuouslyItem.Unchecked += RunBackgroundAgentContinuouslyItemUnchecked;
            this.ReroutingEventsCheckBoxItem.Checked += this.OnShowReroutingItemChecked;
            this.ReroutingEventsCheckBoxItem.Unchecked += this.OnShowReroutingItemUnchecked;
            this.NMAALoggingCheckboxItem.Checked += this.OnNMAALoggingCheckboxItemChecked;
            this.NMAALoggingCheckboxItem.Unchecked += this.OnNMAALoggingCheckboxItemUnchecked;
            this.MapMatcherLoggingCheckboxItem.Checked += this.OnMapMatcherLoggingCheckboxItemChecked;
            this.MapMatcherLoggingCheckboxItem.Unchecked += this.OnMapMatcherLoggingCheckboxItemUnchecked;
            // This item is tracked through Click rather than Checked/Unchecked, and its handler
            // reads the resulting IsChecked state itself.
            this.SimulateRemainingChargePercentCheckboxItem.Click += this.OnSimulateRemainingChargePercentCheckboxItemClicked;
            this.PageCounterCheckboxItem.Checked += this.OnPageCounterCheckboxItemChecked;
            this.PageCounterCheckboxItem.Unchecked += this.OnPageCounterCheckboxItemUnchecked;
            this.MyRouteForceBackupCatalog.Checked += this.OnMyRouteForceBackupCatalogChecked;
            this.MyRouteForceBackupCatalog.Unchecked += this.OnMyRouteForceBackupcatalogUnchecked;
        }

        /// <summary>
        /// Copies the presenter's current value for each of the eight checkbox items into the UI.
        /// It must run before SubscribeToEvents for the reason given in OnNavigatedTo.
        /// </summary>
        private void LoadValues()
        {
            this.ReferencePositionIconCheckboxItem.IsChecked = this.presenter.ShowReferencePositionIcon;
            this.NMAALoggingCheckboxItem.IsChecked = this.presenter.NMAALoggingEnabled;
            this.RunBackgroundAgentContinuouslyItem.IsChecked = this.presenter.RunBackgroundAgentContinuously;
            this.ReroutingEventsCheckBoxItem.IsChecked = this.presenter.ShowReroutingDebugInfo;
            this.MapMatcherLoggingCheckboxItem.IsChecked = this.presenter.MapMatcherLogging;
            this.SimulateRemainingChargePercentCheckboxItem.IsChecked = this.presenter.SimulateRemainingChargePercent;
            this.PageCounterCheckboxItem.IsChecked = this.presenter.PageCounterEnabled;
            this.MyRouteForceBackupCatalog.IsChecked = this.presenter.MyRouteForceBackupCatalogEnabled;
        }

        /// <summary>
        /// Each Checked/Unchecked pair writes true or false to one presenter setting. The pairs
        /// that also call ShowRestartWarningMessage are the settings for which the page asks the
        /// user to restart.
        /// </summary>
        private void OnReferencePositionIconCheckboxItemChecked(object sender, RoutedEventArgs e)
        {
            this.presenter.ShowReferencePositionIcon = true;
            this.ShowRestartWarningMessage();
        }

        private void OnReferencePositionIconCheckboxItemUnchecked(object sender, RoutedEventArgs e)
        {
            this.presenter.ShowReferencePositionIcon = false;
            this.ShowRestartWarningMessage();
        }

        /// <summary>
        /// This toggle and the page counter and backup catalog toggles change the presenter setting
        /// without showing the restart notice.
        /// </summary>
        private void RunBackgroundAgentContinuouslyItemChecked(object sender, RoutedEventArgs e)
        {
            this.presenter.RunBackgroundAgentContinuously = true;
        }

        private void RunBackgroundAgentContinuouslyItemUnchecked(object sender, RoutedEventArgs e)
        {
            this.presenter.RunBackgroundAgentContinuously = false;
        }

        private void OnShowReroutingItemChecked(object sender, RoutedEventArgs e)
        {
            this.presenter.ShowReroutingDebugInfo = true;
            this.ShowRestartWarningMessage();
        }

        private void OnShowReroutingItemUnchecked(object sender, RoutedEventArgs e)
        {
            this.presenter.ShowReroutingDebugInfo = false;
            this.ShowRestartWarningMessage();
        }

        private void OnNMAALoggingCheckboxItemUnchecked(object sender, RoutedEventArgs e)
        {
            this.presenter.NMAALoggingEnabled = false;
            this.ShowRestartWarningMessage();
        }

        private void OnNMAALoggingCheckboxItemChecked(object sender, RoutedEventArgs e)
        {
            this.presenter.NMAALoggingEnabled = true;
            this.ShowRestartWarningMessage();
        }

        private void OnMapMatcherLoggingCheckboxItemUnchecked(object sender, RoutedEventArgs e)
        {
            this.presenter.MapMatcherLogging = false;
            this.ShowRestartWarningMessage();
        }

        private void OnMapMatcherLoggingCheckboxItemChecked(object sender, RoutedEventArgs e)
        {
            this.presenter.MapMatcherLogging = true;
            this.ShowRestartWarningMessage();
        }

        private void OnPageCounterCheckboxItemChecked(object sender, RoutedEventArgs e)
        {
            this.presenter.PageCounterEnabled = true;
        }

        private void OnPageCounterCheckboxItemUnchecked(object sender, RoutedEventArgs e)
        {
            this.presenter.PageCounterEnabled = false;
        }

        private void OnMyRouteForceBackupcatalogUnchecked(object sender, RoutedEventArgs e)
        {
            this.presenter.MyRouteForceBackupCatalogEnabled = false;
        }

        private void OnMyRouteForceBackupCatalogChecked(object sender, RoutedEventArgs e)
        {
            this.presenter.MyRouteForceBackupCatalogEnabled = true;
        }

        private void OnSimulateRemainingChargePercentCheckboxItemClicked(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and .Value requires it to hold true or false. A null,
            // indeterminate state would throw InvalidOperationException here.
            var checkboxIsChecked = this.SimulateRemainingChargePercentCheckboxItem.IsChecked;

            bool isChecked = checkboxIsChecked.Value;
            this.presenter.SimulateRemainingChargePercent = isChecked;
            this.ShowRestartWarningMessage();
        }

        private void OnAssemblyInfoClicked(object sender, RoutedEventArgs e)
        {
            this.presenter.NavigateToAssemblyInfoPage();
        }

        private void OnDaylightInfoClicked(object sender, RoutedEventArgs e)
        {
            this.presenter.NavigateToDaylightInfoPage();
        }

        private void OnGpsSilmulatorClicked(object sender, RoutedEventArgs e)
        {
            this.presenter.NavigateToGPSSimulatorPage();
        }

        private void ShowRestartWarningMessage()
        {
            // A new Dialog is built for each change, so toggling several settings in a row shows
            // one notice per toggle.
            var message = new Dialog { Message = "Please restart the application to apply changes." };
            message.Show(this, 3000);
        }

        private void OnIsoStorageBrowserClicked(object sender, RoutedEventArgs e)
        {
            this.presenter.NavigateToIsolatedStorageBrowserPage();
        }

        private void OnDumpRouteItemClicked(object sender, RoutedEventArgs e)
        {
            this.presenter.DumpGuidanceRouteData();
        }

        private void OnSigninTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // The item's label is not changed here; it changes only when the presenter sets
            // IsSignedIn.
            this.presenter.SingInOut();
        }

        private void OnDeleteSavedMccClicked(object sender, RoutedEventArgs e)
        {
            // Likewise, the item's text and enabled state update only when the presenter sets
            // SavedMcc.
            this.presenter.DeleteSavedMcc();
        }

        private void OnDrawerMenuOptionsClicked(object sender, RoutedEventArgs e)
        {
            this.presenter.NavigateToDrawerMenuAnimationOptionsPage();
        }

        private async void OnSyncCommutesClicked(object sender, RoutedEventArgs e)
        {
            // The item is disabled while the sync is awaited, which keeps a second tap from
            // starting an overlapping sync. The continuation after await resumes on the UI
            // context, so the controls can be touched directly.
            SyncCommutes.IsEnabled = false;
            var syncError = await ApplicationContext.Services.MyRouteStorage.SynchronizeAsync();
            SyncCommutes.IsEnabled = true;
            // Whatever SynchronizeAsync returns is formatted into the subtitle. A null result is
            // rendered by String.Format as empty text, giving "Last sync error: ".
            SyncCommutes.SubTitle = string.Format("Last sync error: {0}", syncError);
        }

        private void OnDeleteAllFavoritesItemTapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // This forwards straight to the presenter; the page itself asks for no confirmation.
            this.presenter.DeleteAllFavorites();
        }

        #endregion
    }
}
