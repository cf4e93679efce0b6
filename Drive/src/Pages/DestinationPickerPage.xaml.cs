/*
 * Re-raises taps on the search, favorites, recents and from-map items as the page's own events,
 * with the page as sender. Unlike pages that forward add and remove to a control, these are
 * field-like events raised from private tap handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Drive.Controls;
using Drive.Pages.Interfaces;

namespace Drive.Pages
{
    public partial class DestinationPickerPage : IDestinationPickerPage
    {
        public event EventHandler<EventArgs> SearchItemTapped;
        public event EventHandler<EventArgs> FavoritesItemTapped;
        public event EventHandler<EventArgs> RecentsItemTapped;
        public event EventHandler<EventArgs> FromMapItemTapped;

        public ScrollableContainer PageScrollableContainer
        {
            get
            {
                return this.ScrollableContainer;
            }
        }
        
        public DestinationPickerPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Nothing here re-enables the item, so once disabled it stays disabled for the life of the
        /// page instance.
        /// </summary>
        public void DisableRecentsItem()
        {
            this.RecentsItem.IsEnabled = false;
        }

        /// <summary>
        /// The event is copied to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation. The GestureEventArgs is passed on
        /// unchanged as EventArgs, and the sender is replaced by the page. The other three handlers
        /// work the same way.
        /// </summary>
        private void OnSearchItemTapped(object sender, GestureEventArgs e)
        {
            var searchItemTapHandler = this.SearchItemTapped;
            if (searchItemTapHandler != null)
                searchItemTapHandler(this, e);
        }

        private void OnFavoritesItemTapped(object sender, GestureEventArgs e)
        {
            var favoritesItemTapHandler = this.FavoritesItemTapped;
            if (favoritesItemTapHandler != null)
                favoritesItemTapHandler(this, e);
        }

        private void OnRecentsItemTapped(object sender, GestureEventArgs e)
        {
            var recentsItemTapHandler = this.RecentsItemTapped;
            if (recentsItemTapHandler != null)
                recentsItemTapHandler(this, e);
        }

        private void OnFromMapItemTapped(object sender, GestureEventArgs e)
        {
            var fromMapItemTapped = this.FromMapItemTapped;
            if (fromMapItemTapped != null)
                fromMapItemTapped(this, e);
        }
    }
}
