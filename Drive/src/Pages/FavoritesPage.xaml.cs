/*
 * Code-behind for the favorites page view. It raises UI events to whoever holds the page through
 * IFavoritesPage, and takes back items, UI states, dialogs and saved scroll state. Setting
 * ItemsSource fills the list box and then attaches or refreshes the scroll buttons. SetUIState
 * queues its work on the dispatcher, stops the rotation animation, then toggles panel visibility
 * for the chosen state. Orientation changes move the scroll buttons around the grid. Navigating
 * away closes any context menu recorded by OnMenuOpened.
 */
using Drive.Controls.Toolkit;
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Controls;
using Drive.Pages.Interfaces;
using Drive.Entities;
using Drive.Common.Assets.i18n;
using Drive.FrameworkExtensions;
using Drive.Common;
using ContextMenu = Drive.Controls.Toolkit.ContextMenu;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace Drive.Pages
{
    public partial class FavoritesPage : ApplicationPage, IFavoritesPage
    {
        /// <summary>
        /// Raised with the page as sender and null args. The other events pass on the original
        /// control's sender and args instead.
        /// </summary>
        public event EventHandler SyncButtonClicked;

        public event EventHandler<GestureEventArgs> FavoriteIconTap;
        public event EventHandler<GestureEventArgs> FavoriteDescriptionTap;
        public event EventHandler<RoutedEventArgs> RenameClicked;
        public event EventHandler<RoutedEventArgs> DeleteClicked;
        public event EventHandler<RoutedEventArgs> PinToStartClicked;
        public event EventHandler<RoutedEventArgs> MenuOpened;

        /// <summary>
        /// Only OnMenuOpened assigns this, and nothing resets it. It can therefore point at a menu
        /// that has since closed, which is why OnNavigatedFrom checks IsOpen.
        /// </summary>
        private ContextMenu openMenu = null;

        /// <summary>
        /// Write-only. Each assignment also calls UpdateScrollButtons, so the first list attaches
        /// the scroll buttons and later lists recompute their offsets.
        /// </summary>
        public IEnumerable<Destination> ItemsSource
        {
            set
            {
                FavoritesItemsListBox.ItemsSource = value;
                UpdateScrollButtons();
            }
        }

        public FavoritesPage()
        {
            InitializeComponent();

            // Both handlers are wired here rather than in XAML, so they apply for the page's whole
            // lifetime.
            OrientationChanged += OnOrientationChanged;
            NavigatedFrom += OnNavigatedFrom;
        }

        /// <summary>
        /// Only the scroll buttons' state is written into the caller's dictionary. LoadStateFrom
        /// reads it back from the same dictionary.
        /// </summary>
        public void SaveStateTo(IDictionary<string, object> state)
        {
            this.FavoritesItemsScrollButtons.SaveStateTo(state);
        }

        public void LoadStateFrom(IDictionary<string, object> state)
        {
            this.FavoritesItemsScrollButtons.LoadStateFrom(state);
        }

        /// <summary>
        /// The switch runs through Dispatcher.BeginInvoke, so this returns before the UI changes
        /// and can be called off the UI thread. favoritesCount is read only for Sync. An unlisted
        /// state value just stops the animation.
        /// </summary>
        public void SetUIState(FavoritesPageUIState uiState, int favoritesCount = 0)
        {
            Dispatcher.BeginInvoke(() =>
                {
                    // The animation is stopped for every state because SetSyncState is the only
                    // one that restarts it.
                    this.RotationStoryboard.Stop();
                    switch (uiState)
                    {
                        case FavoritesPageUIState.LoadingService:
                            SetLoadingServiceState();
                            break;
                        case FavoritesPageUIState.FavoritesShown:
                            SetFavoritesShownState();
                            break;
                        case FavoritesPageUIState.NoFavorites:
                            SetNoFavoritesState();
                            break;
                        case FavoritesPageUIState.Sync:
                            SetSyncState(favoritesCount);
                            break;
                        case FavoritesPageUIState.SyncEmpty:
                            SetSyncEmptyState();
                            break;
                    }
                });
        }

        /// <summary>
        /// The list box and scroll buttons are left alone, so they keep whatever visibility the
        /// previous state gave them.
        /// </summary>
        private void SetLoadingServiceState()
        {
            LoadingPanel.Visibility = Visibility.Visible;
            SyncProgressBar.Visibility = Visibility.Collapsed;
            SyncronizingText.Visibility = Visibility.Collapsed;
            NoFavoritesText.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Scroll button visibility is not set here, only their offsets. After NoFavorites they
        /// stay collapsed.
        /// </summary>
        private void SetFavoritesShownState()
        {
            LoadingPanel.Visibility = Visibility.Collapsed;
            NoFavoritesText.Visibility = Visibility.Collapsed;
            FavoritesItemsListBox.Visibility = Visibility.Visible;
            FavoritesItemsScrollButtons.UpdateOffsets();

            SyncProgressBar.Visibility = Visibility.Collapsed;
            SyncronizingText.Visibility = Visibility.Collapsed;
        }

        private void SetNoFavoritesState()
        {
            LoadingPanel.Visibility = Visibility.Collapsed;
            NoFavoritesText.Visibility = Visibility.Visible;

            SyncProgressBar.Visibility = Visibility.Collapsed;
            SyncronizingText.Visibility = Visibility.Collapsed;
            FavoritesItemsListBox.Visibility = Visibility.Collapsed;
            FavoritesItemsScrollButtons.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// With favoritesCount 0, the list is hidden and the progress bar and syncing text fill the
        /// page. With, say, 3, the list stays visible and only the progress bar shows at the top.
        /// </summary>
        private void SetSyncState(int favoritesCount)
        {
            this.LoadingPanel.Visibility = Visibility.Collapsed;
            this.NoFavoritesText.Visibility = Visibility.Collapsed;

            // Started after SetUIState stopped it, so the rotation runs only while in this state.
            this.RotationStoryboard.Begin();

            if (favoritesCount == 0)
            {
                this.FavoritesItemsListBox.Visibility = Visibility.Collapsed;
                this.FavoritesItemsScrollButtons.Visibility = Visibility.Collapsed;
                this.SyncProgressBar.Visibility = Visibility.Visible;
                this.SyncProgressBar.VerticalAlignment = VerticalAlignment.Top;
                this.SyncronizingText.Visibility = Visibility.Visible;
                // Localized text shown only when there is nothing yet to list.
                this.SyncronizingText.Text = StringResources.wp_drive_fav_2;
            }
            else
            {
                this.FavoritesItemsListBox.Visibility = Visibility.Visible;
                this.FavoritesItemsScrollButtons.UpdateOffsets();
                this.SyncronizingText.Visibility = Visibility.Collapsed;
                this.SyncProgressBar.Visibility = Visibility.Visible;
                this.SyncProgressBar.VerticalAlignment = VerticalAlignment.Top;
            }
        }

        /// <summary>
        /// Ends with the same visibilities as SetNoFavoritesState.
        /// </summary>
        private void SetSyncEmptyState()
        {
            this.LoadingPanel.Visibility = Visibility.Collapsed;
            this.FavoritesItemsListBox.Visibility = Visibility.Collapsed;
            this.FavoritesItemsScrollButtons.Visibility = Visibility.Collapsed;
            this.SyncProgressBar.Visibility = Visibility.Collapsed;
            this.SyncronizingText.Visibility = Visibility.Collapsed;
            this.NoFavoritesText.Visibility = Visibility.Visible;
        }

        public void ShowDialog(Dialog dialog, int autoCloseTimeMS = 0)
        {
            // Showing is handed to Deferred.Execute instead of running inline. The default
            // autoCloseTimeMS of 0 is passed straight to Dialog.Show.
            Deferred.Execute(() => dialog.Show(this, autoCloseTimeMS));
        }

        public void SetSyncButtonVisibility(Visibility visibility)
        {
            SyncButton.Visibility = visibility;
        }

        /// <summary>
        /// The first call connects the scroll buttons to the list box. Later calls, once
        /// IsConnected is true, only refresh offsets.
        /// </summary>
        public void UpdateScrollButtons()
        {
            if (this.FavoritesItemsScrollButtons.IsConnected)
            {
                this.FavoritesItemsScrollButtons.UpdateOffsets();
            }
            else
            {
                this.FavoritesItemsScrollButtons.ConnectTo(this.FavoritesItemsListBox);
            }
        }

        /// <summary>
        /// Closes a context menu left open so it does not remain over the page after navigation.
        /// </summary>
        private void OnNavigatedFrom(object sender, NavigationEventArgs e)
        {
            if (openMenu != null && openMenu.IsOpen)
            {
                openMenu.IsOpen = false;
            }
        }

        private void OnSyncButtonClicked(object sender, RoutedEventArgs e)
        {
            if (SyncButtonClicked != null)
            {
                // Subscribers must not rely on the event args, since they are null here.
                SyncButtonClicked(this, null);
            }
        }

        private void OnRenameClicked(object sender, RoutedEventArgs e)
        {
            if (RenameClicked != null)
            {
                RenameClicked(sender, e);
            }
        }

        private void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            if (DeleteClicked != null)
            {
                DeleteClicked(sender, e);
            }
        }

        private void OnPinToStartClicked(object sender, RoutedEventArgs e)
        {
            if (PinToStartClicked != null)
            {
                PinToStartClicked(sender, e);
            }
        }

        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            // The `as` cast yields null for a non-ContextMenu sender, and the null check in
            // OnNavigatedFrom tolerates that.
            this.openMenu = sender as ContextMenu;

            if (this.MenuOpened != null)
            {
                this.MenuOpened(sender, e);
            }
        }

        private void OnFavoriteIconTap(object sender, GestureEventArgs e)
        {
            if (FavoriteIconTap != null)
            {
                FavoriteIconTap(sender, e);
            }
        }

        private void OnFavoriteDescriptionTap(object sender, GestureEventArgs e)
        {
            if (FavoriteDescriptionTap != null)
            {
                FavoriteDescriptionTap(sender, e);
            }
        }

        /// <summary>
        /// In landscape, the scroll buttons sit in column 1 beside the list, and both span two
        /// rows. In portrait, they move to row 2 below the list, and both span two columns. Row and
        /// column spans are reset in each branch so that earlier values do not carry over.
        /// </summary>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (FwUtils.IsLandscape(e.Orientation))
            {
                Grid.SetColumn(this.FavoritesItemsScrollButtons, 1);
                Grid.SetRow(this.FavoritesItemsScrollButtons, 1);
                Grid.SetColumnSpan(this.FavoritesItemsListBoxContainer, 1);
                Grid.SetColumnSpan(this.FavoritesItemsScrollButtons, 1);
                Grid.SetRowSpan(this.FavoritesItemsListBoxContainer, 2);
                Grid.SetRowSpan(this.FavoritesItemsScrollButtons, 2);
            }
            else
            {
                Grid.SetColumn(this.FavoritesItemsScrollButtons, 0);
                Grid.SetRow(this.FavoritesItemsScrollButtons, 2);
                Grid.SetColumnSpan(this.FavoritesItemsListBoxContainer, 2);
                Grid.SetColumnSpan(this.FavoritesItemsScrollButtons, 2);
                Grid.SetRowSpan(this.FavoritesItemsListBoxContainer, 1);
                Grid.SetRowSpan(this.FavoritesItemsScrollButtons, 1);
            }

            // The control also gets the new orientation, so it can lay out its own buttons to
            // match the grid placement set above.
            this.FavoritesItemsScrollButtons.Orientation = e.Orientation;
        }

    }
}
