/*
 * Shows the list of recent destinations, with scroll buttons attached to the list and a message
 * when the list is empty. Taps on items and clicks in their context menus pass unchanged through
 * the page's public events, so a controller holding IRecentsPage decides what each one does. The
 * page remembers the last opened context menu so it can close it when navigating away. It also
 * rearranges its grid when orientation changes. Scroll state is saved and restored only when a
 * caller invokes SaveStateTo and LoadStateFrom.
 */
namespace Drive.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Controls.Toolkit;
    using Entities;
    using FrameworkExtensions;
    using Interfaces;
    using Microsoft.Phone.Controls;
    using View;
    using GestureEventArgs = System.Windows.Input.GestureEventArgs;

    public partial class RecentsPage : ApplicationPage, IRecentsPage
    {
        /// <summary>
        /// Last context menu reported through OnMenuOpened. It stays set after the menu closes and
        /// is used only to close the menu when leaving the page.
        /// </summary>
        private Controls.Toolkit.ContextMenu openMenu;

        public event EventHandler<GestureEventArgs> ListItemDescriptionTap;
        public event EventHandler<GestureEventArgs> ListItemIconTap;
        public event EventHandler<RoutedEventArgs> MenuOpened;
        public event EventHandler<RoutedEventArgs> AddRemoveClicked;
        public event EventHandler<RoutedEventArgs> DeleteClicked;
        public event EventHandler<RoutedEventArgs> PinToStartClicked;

        public RecentsPage()
        {
            this.InitializeComponent();
            this.OrientationChanged += this.OnOrientationChanged;
            this.NavigatedFrom += this.OnNavigatedFrom;
        }

        /// <summary>
        /// Write-only. Every assignment, including null, re-runs UpdateScrollButtons so the buttons
        /// and the empty-list message match the new items.
        /// </summary>
        public IEnumerable<Destination> ItemsSource
        {
            set
            {
                this.RecentItemsListBox.ItemsSource = value;
                this.UpdateScrollButtons();
            }
        }

        public void SaveStateTo(IDictionary<string, object> state)
        {
            this.RecentItemsScrollButtons.SaveStateTo(state);
        }

        public void LoadStateFrom(IDictionary<string, object> state)
        {
            this.RecentItemsScrollButtons.LoadStateFrom(state);
        }

        /// <summary>
        /// The first call connects the buttons to the list box, and later calls only recompute
        /// offsets. Either way, the empty-list message is then shown when ItemsSource is null or
        /// yields nothing. For example, an empty array shows the message, while a single
        /// destination collapses it.
        /// </summary>
        public void UpdateScrollButtons()
        {
            if (this.RecentItemsScrollButtons.IsConnected)
            {
                this.RecentItemsScrollButtons.UpdateOffsets();
            }
            else
            {
                this.RecentItemsScrollButtons.ConnectTo(this.RecentItemsListBox);
            }

            bool hasItems = this.RecentItemsListBox.ItemsSource != null && (this.RecentItemsListBox.ItemsSource as IEnumerable<Destination>).Any();
            this.NoRecentsTextBlock.Visibility = hasItems
                                                     ? Visibility.Collapsed
                                                     : Visibility.Visible;
        }

        /// <summary>
        /// Closes the remembered context menu if it is still open when the page is left; a menu
        /// that is already closed is left alone.
        /// </summary>
        private void OnNavigatedFrom(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (this.openMenu != null && this.openMenu.IsOpen)
            {
                this.openMenu.IsOpen = false;
            }
        }

        /// <summary>
        /// Passes the show call to Deferred.Execute instead of calling dialog.Show here, with this
        /// page as the owner.
        /// </summary>
        public void ShowDialog(Dialog dialog)
        {
            Deferred.Execute(() => dialog.Show(this));
        }

        /// <summary>
        /// Each of these handlers forwards sender and arguments untouched to the matching public
        /// event and does nothing when that event has no subscribers.
        /// </summary>
        private void OnListItemDescriptionTap(object sender, GestureEventArgs e)
        {
            if (this.ListItemDescriptionTap != null)
            {
                this.ListItemDescriptionTap(sender, e);
            }
        }

        private void OnListItemIconTap(object sender, GestureEventArgs e)
        {
            if (this.ListItemIconTap != null)
            {
                this.ListItemIconTap(sender, e);
            }
        }

        /// <summary>
        /// Records the sender before raising MenuOpened; a sender that is not a toolkit ContextMenu
        /// leaves openMenu null.
        /// </summary>
        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            this.openMenu = sender as Controls.Toolkit.ContextMenu;

            if (this.MenuOpened != null)
            {
                this.MenuOpened(sender, e);
            }
        }

        private void OnAddRemoveClicked(object sender, RoutedEventArgs e)
        {
            if (this.AddRemoveClicked != null)
            {
                this.AddRemoveClicked(sender, e);
            }
        }
        
        private void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            if (this.DeleteClicked != null)
            {
                this.DeleteClicked(sender, e);
            }
        }

        private void OnPinToStartClicked(object sender, RoutedEventArgs e)
        {
            if (this.PinToStartClicked != null)
            {
                this.PinToStartClicked(sender, e);
            }
        }

        /// <summary>
        /// Landscape puts the scroll buttons in column 1 beside the list, both spanning two rows.
        /// Portrait moves the buttons to row 2 under the list, both spanning two columns and one
        /// row. The buttons are then told the new orientation.
        /// </summary>
        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (e.Orientation.IsLandscape())
            {
                Grid.SetColumn(this.RecentItemsScrollButtons, 1);
                Grid.SetRow(this.RecentItemsScrollButtons, 1);

                Grid.SetColumnSpan(this.RecentItemsListBox, 1);
                Grid.SetColumnSpan(this.RecentItemsScrollButtons, 1);

                Grid.SetRowSpan(this.RecentItemsListBox, 2);
                Grid.SetRowSpan(this.RecentItemsScrollButtons, 2);
            }
            else
            {
                Grid.SetColumn(this.RecentItemsScrollButtons, 0);
                Grid.SetRow(this.RecentItemsScrollButtons, 2);

                Grid.SetColumnSpan(this.RecentItemsListBox, 2);
                Grid.SetColumnSpan(this.RecentItemsScrollButtons, 2);

                Grid.SetRowSpan(this.RecentItemsListBox, 1);
                Grid.SetRowSpan(this.RecentItemsScrollButtons, 1);
            }

            this.RecentItemsScrollButtons.Orientation = e.Orientation;
        }
    }
}
