/*
 * Code-behind for the page where the user picks how to choose a commute location: search,
 * favorites, recents or current position. Each tap event adds and removes handlers directly on the
 * matching element's Tap event, so subscribers receive that element as sender. The page also
 * exposes its scroll container and lets callers switch the recents and position entries off or
 * back on.
 */
using Drive.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Drive.Pages
{
    public partial class CommuteEditLocationPickerPage : FrameworkExtensions.ApplicationPage, Interfaces.ICommuteEditLocationPickerPage
    {
        public event EventHandler<GestureEventArgs> SearchItemTapped
        {
            add { SearchItem.Tap += value; }
            remove { SearchItem.Tap -= value; }
        }

        public event EventHandler<GestureEventArgs> FavoritesItemTapped
        {
            add { FavoritesItem.Tap += value; }
            remove { FavoritesItem.Tap -= value; }
        }

        public event EventHandler<GestureEventArgs> RecentsItemTapped
        {
            add { RecentsItem.Tap += value; }
            remove { RecentsItem.Tap -= value; }
        }

        public event EventHandler<GestureEventArgs> MyPositionItemTapped
        {
            add { MyPositionItem.Tap += value; }
            remove { MyPositionItem.Tap -= value; }
        }

        /// <summary>
        /// Gives callers the named ScrollableContainer from the page markup.
        /// </summary>
        public Controls.ScrollableContainer PageScrollableContainer { get { return ScrollableContainer; } }

        public CommuteEditLocationPickerPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The shown code has no matching call to enable this entry again.
        /// </summary>
        public void DisableRecentsItem()
        {
            RecentsItem.IsEnabled = false;
        }

        /// <summary>
        /// Paired with EnableMyPositionItem so the position entry can be turned off and on
        /// repeatedly.
        /// </summary>
        public void DisableMyPositionItem()
        {
            MyPositionItem.IsEnabled = false;
        }

        public void EnableMyPositionItem()
        {
            MyPositionItem.IsEnabled = true;
        }
    }
}
