/*
 * Presenter for the favorites list. Setup pulls services from the application context, subscribes
 * to the page's navigation and item events and to account changes, and sets the first UI state
 * from whether any favorites exist. A sync starts from the sync button, from an account change to
 * a non-null account, or when leaving the page by Back or toward the route planner. Each finished
 * sync resets the UI state and reports failures. Tapping a favorite's description either opens it
 * or, in commute edit mode, stores it as the commute start or end point.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Drive.FrameworkExtensions;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Utils;
using Drive.Entities;
using Drive.Presenters.CommonActions;
using Drive.Services.Interfaces;
using HERE.Account;
using Microsoft.Phone.Shell;
using Drive.Common.Assets.i18n;
using Drive.Controls.Toolkit;
using HERE.Account.Phone;

namespace Drive.Presenters.Pages
{
    /// <summary>
    /// Setup must run before any handler fires, since every field is assigned there. The page
    /// reference comes from an as-cast.
    /// </summary>
    public class FavoritesPagePresenter : ApplicationPagePresenter
    {
        private IFavoritesPage favoritesPage;
        private IFavoritesService favoritesService;
        private IAppSettingsService appSettings;
        private IAccountService accountService;
        private IAnalyticsService analytics;
        /// <summary>
        /// This holds the last state passed to SetUIState. OnNavigatedTo reads it so that returning
        /// during a sync does not overwrite the Sync state.
        /// </summary>
        private FavoritesPageUIState currentUIState;
        private IFtuService ftuService;
        /// <summary>
        /// Captured once in Setup. The description tap writes the chosen favorite into this object,
        /// while the edit-mode checks read the model's current instance.
        /// </summary>
        private CommuteEditInfo commuteEditInfo;

        public override void Setup(IPage page)
        {
            favoritesPage = page as IFavoritesPage;
            favoritesService = ApplicationContext.Services.FavoritesService;
            appSettings = ApplicationContext.Services.AppSettings;
            accountService = ApplicationContext.Services.HereAccount;
            analytics = ApplicationContext.Services.Analytics;
            ftuService = ApplicationContext.Services.Ftu;

            favoritesPage.NavigatedTo += OnNavigatedTo;
            favoritesPage.NavigatedFrom += OnNavigatedFrom;
            favoritesPage.BackKeyPress += OnBackKeyPress;
            favoritesPage.RemovedFromJournal += OnRemovedFromJournal;

            favoritesPage.SyncButtonClicked += OnSyncButtonClicked;
            favoritesPage.FavoriteIconTap += OnFavoriteIconTap;
            favoritesPage.FavoriteDescriptionTap += OnFavoriteDescriptionTap;
            favoritesPage.RenameClicked += OnRenameClicked;
            favoritesPage.DeleteClicked += OnDeleteClicked;
            favoritesPage.PinToStartClicked += OnPinToStartClicked;
            favoritesPage.MenuOpened += OnMenuOpened;
            accountService.AccountChanged += OnSignInSucceeded;

            // An empty list gives NoFavorites and any item gives Normal. The same rule is applied
            // again in OnNavigatedTo.
            FavoritesPageUIState uiState = favoritesService.Favorites.Any() ?
                FavoritesPageUIState.Normal : FavoritesPageUIState.NoFavorites;

            favoritesPage.ItemsSource = favoritesService.Favorites;

            SetUIState(uiState);

            // The sync button is hidden when the account service reports an unsupported region.
            favoritesPage.SetSyncButtonVisibility(AccountManager.AccountService.IsUnsupportedRegion ? Visibility.Collapsed : Visibility.Visible);

            commuteEditInfo = ApplicationModel.Instance.CommuteEditInfo;
        }

        /// <summary>
        /// The page gets the count along with the state, for example Normal with 3. The count is
        /// taken fresh on each call, so it reflects a removal made just before.
        /// </summary>
        private void SetUIState(FavoritesPageUIState uiState)
        {
            int favoritesCount = favoritesService.Favorites.Count();
            favoritesPage.SetUIState(uiState, favoritesCount);
            currentUIState = uiState;
        }

        private void ShowSyncErrorDialog()
        {
            var dialog = new Dialog() {
                Message = StringResources.wp7_drive_go_error_in_synching_favs_err
            };

            favoritesPage.ShowDialog(dialog, 5000);
        }

        private void ShowNoConnectionDialog()
        {
            var dialog = new Dialog() {
                Message = StringResources.wp7_drive_search_no_connection_err,
                FirstButtonText = StringResources.wp7_drive_ok_btn_short
            };

            favoritesPage.ShowDialog(dialog);
        }

        private void ShowApplicationOfflineDialog()
        {
            var dialog = new Dialog()
            {
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                Message = StringResources.wp7_drive_go_online_to_synch_favs_dlg,
                CloseCallback = closeReason =>
                {
                    if (closeReason == CloseReason.FirstButton)
                    {
                        SyncronizeFavorites();
                    }
                }
            };

            favoritesPage.ShowDialog(dialog);
        }

        /// <summary>
        /// As an async void method, it returns to its caller at the first await, before the sync
        /// completes.
        /// </summary>
        private async void SyncronizeFavorites()
        {
            // Without a valid token, sign-in is shown instead of syncing. A later account change
            // to a non-null account reaches this method again through OnSignInSucceeded.
            if (!accountService.IsSignedInWithValidToken)
            {
                try
                {
                    // The first argument is true when an account exists but its token is not
                    // valid.
                    AccountManager.ShowSignIn(accountService.SignedInAccount != null, NavigationHelper.NavigationService);
                }
                catch (Exception)
                {
                    // If sign-in cannot be shown, the failure is swallowed and the UI state is
                    // left as it was.
                    return;
                }
            }
            else
            {
                // Setting Sync first lets OnNavigatedTo skip its own reset while the request is
                // outstanding; OnFavoritesSyncronized replaces the state when the response
                // arrives.
                SetUIState(FavoritesPageUIState.Sync);

                FavoriteSyncronizedResponse response = await favoritesService.Syncronize();
                OnFavoritesSyncronized(response);
            }
        }

        /// <summary>
        /// This is subscribed in Setup and detached only when the page leaves the journal, so
        /// account changes can start a sync while another page is on top.
        /// </summary>
        private void OnSignInSucceeded(object sender, IAccount account)
        {
            if (account != null)
            {
                SyncronizeFavorites();
            }
        }

        /// <summary>
        /// Saved page state is restored only after tombstoning, and a back navigation adds the dark
        /// theme again.
        /// </summary>
        private void OnNavigatedTo(object sender, NavigationEventArgs e)
        {
            if (favoritesPage.ComingBackFromTombstoning)
            {
                favoritesPage.LoadStateFrom(favoritesPage.PageState);
            }

            if (e.NavigationMode == NavigationMode.Back)
            {
                FwUtils.AddDarkTheme();
            }

            favoritesPage.UpdateScrollButtons();

            // Outside a sync, the state is recomputed from the current list, since favorites may
            // have changed while the page was away.
            if (currentUIState != FavoritesPageUIState.Sync)
            {
                var uiState = favoritesService.Favorites.Any() ?
                    FavoritesPageUIState.Normal : FavoritesPageUIState.NoFavorites;

                SetUIState(uiState);
            }
        }

        /// <summary>
        /// State is saved on every exit. Unlike the button path, this sync checks neither the token
        /// nor the network and never shows sign-in; it only needs the app online and some account
        /// present.
        /// </summary>
        private async void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            favoritesPage.SaveStateTo(favoritesPage.PageState);

            // For example, going back syncs, and so does a forward navigation whose URI contains
            // RoutePlannerPage.xaml, while navigating to the rename page does not.
            if ((e.NavigationMode == NavigationMode.Back || e.Uri.OriginalString.Contains("RoutePlannerPage.xaml"))
                && appSettings.Online && accountService.SignedInAccount != null)
            {
                FavoriteSyncronizedResponse response = await favoritesService.Syncronize();
                OnFavoritesSyncronized(response);
            }
        }

        private void OnBackKeyPress(object sender, CancelEventArgs e)
        {
            // need when user performed back key click in Favorites state
            ApplicationModel.Instance.SelectedDestinationIndex = 0;
            ApplicationModel.Instance.CurrentDestinations = null;
        }

        private void OnRemovedFromJournal(object sender, JournalEntryRemovedEventArgs e)
        {
            // The account subscription outlives navigation, so it is removed only here. Without
            // this, the service would keep calling this presenter after the page is gone.
            accountService.AccountChanged -= OnSignInSucceeded;
        }

        /// <summary>
        /// The checks run in order. With no network, an info dialog is shown. With a network but
        /// the app offline, the user is asked, and Yes syncs without changing the Online setting.
        /// Otherwise the sync starts at once.
        /// </summary>
        private void OnSyncButtonClicked(object sender, EventArgs e)
        {
            if (!ApplicationContext.Services.NetworkInfo.IsConnectionAvaliable())
            {
                ShowNoConnectionDialog();
            }
            else if (!appSettings.Online)
            {
                ShowApplicationOfflineDialog();
            }
            else
            {
                SyncronizeFavorites();
            }
        }

        /// <summary>
        /// The new state comes from FavoritesHelper.IsEmpty and is set even when the sync fails, so
        /// a failure never leaves the page in Sync.
        /// </summary>
        private void OnFavoritesSyncronized(FavoriteSyncronizedResponse e)
        {
            var newUIState = FavoritesHelper.IsEmpty(favoritesService)
                ? FavoritesPageUIState.NoFavorites
                : FavoritesPageUIState.Normal;

            SetUIState(newUIState);

            // A cancelled sync is treated as neither success nor error: only a response that is
            // neither succeeded nor cancelled shows the error dialog.
            if (!e.Succeeded && !e.Cancelled)
            {
                ShowSyncErrorDialog();
            }
        }

        private void OnFavoriteIconTap(object sender, GestureEventArgs e)
        {
            var destination = GetDestination(sender);
            OpenDestinationAction.OpenDestination(destination, false, favoritesService.Favorites);

            // The icon opens the destination even in commute edit mode, with false as the second
            // argument, while the description tap passes true. Analytics are logged only outside
            // edit mode.
            if (!ApplicationModel.Instance.CommuteEditInfo.IsCommuteEditMode)
            {
                analytics.LogEvent("destination_select_favorites", 0); 
            }
        }

        private void OnFavoriteDescriptionTap(object sender, GestureEventArgs e)
        {
            var destination = GetDestination(sender);

            if (!ApplicationModel.Instance.CommuteEditInfo.IsCommuteEditMode)
            {
                OpenDestinationAction.OpenDestination(destination, true, favoritesService.Favorites);
                analytics.LogEvent("destination_select_favorites", 0);
            }
            else
            {
                // The favorite becomes the start or end point according to the point being edited.
                // Only the start point also clears the current-position flag.
                if (commuteEditInfo.CurrentEditState == CommuteEditInfo.EditState.StartPoint)
                {
                    commuteEditInfo.StartPoint = destination;
                    commuteEditInfo.IsStartPointCurrentPosition = false;
                }
                else
                {
                    commuteEditInfo.EndPoint = destination;
                }
                NavigationHelper.PopToPage("/Pages/CommuteEditPage.xaml");
            }
        }

        private void OnRenameClicked(object sender, RoutedEventArgs e)
        {
            var destination = GetDestination(sender);
            if (destination != null)
            {
                // The title and id are passed through the application-wide state dictionary under
                // these two keys, not in the navigation URI.
                PhoneApplicationService.Current.State["RenameFavorite.FavoriteTitle"] = destination.CustomTitle;
                PhoneApplicationService.Current.State["RenameFavorite.FavoriteId"] = destination.FavoriteId;

                NavigationHelper.Navigate("/Pages/RenameFavoritePage.xaml");
            }
        }

        private void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            var destination = GetDestination(sender);
            if (destination != null)
            {
                var dialog = new Dialog() {
                    FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                    SecondButtonText = StringResources.wp7_drive_no_btn_short,
                    Message = StringResources.wp7_drive_delete_this_favourite_dlg,
                    CloseCallback = closeReason =>
                    {
                        if (closeReason == CloseReason.FirstButton)
                        {
                            // After removal the scroll buttons are refreshed, and an empty list
                            // switches to NoFavorites. A non-empty list keeps its current state.
                            favoritesService.Remove(destination);
                            favoritesPage.UpdateScrollButtons();
                            if (favoritesService.Favorites.Count() == 0)
                            {
                                SetUIState(FavoritesPageUIState.NoFavorites);
                            }
                            // This runs after every confirmed delete, whether or not the list
                            // became empty.
                            favoritesService.CheckAndHandleAccountSynchronizationPossible();
                        }
                    }
                };

                favoritesPage.ShowDialog(dialog);
            }
        }

        private void OnPinToStartClicked(object sender, RoutedEventArgs e)
        {
            // The parent context menu's background resize animation is finalized before the
            // destination is pinned.
            MenuItem selectedMenuItem = sender as MenuItem;
            var cm = selectedMenuItem.Parent as ContextMenu;
            cm.FinalizeBackgroundResizeStoryboard();

            var destination = GetDestination(sender);
            DestinationPinner.PinDestination(destination);
            ApplicationContext.Services.Analytics.LogEvent("PinToStart", 1,
                    "Description", "Favorite_pinned");
        }

        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            // The pin command is taken to be the menu's third item, at index 2. It is disabled
            // when its destination is already pinned, so pinning is offered only for unpinned
            // favorites.
            var pinToStartMenue = (sender as ContextMenu).Items[2] as MenuItem;
            if (pinToStartMenue != null)
            {
                var destination = pinToStartMenue.DataContext as Destination;
                if (destination != null)
                {
                    pinToStartMenue.IsEnabled = !DestinationPinner.IsDestinationPinned(destination);
                }
            }
        }

        /// <summary>
        /// Every tap and menu handler finds its favorite through the sender's DataContext. A
        /// context that is not a Destination gives null, and rename and delete check for that.
        /// </summary>
        private static Destination GetDestination(object sender)
        {
            var element = sender as FrameworkElement;
            return element.DataContext as Destination;
        }
    }
}
