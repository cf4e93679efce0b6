/*
 * Connects a destination picker page to navigation. Setup casts the page and subscribes six
 * handlers. Four item taps each open a fixed page, and orientation changes are passed to the
 * scrollable container. Each time the page is navigated to, the Recents item is disabled if
 * recents storage is empty.
 */
using Drive.Pages.Interfaces;
using Drive.Services;
using Drive.FrameworkExtensions;
using Microsoft.Phone.Controls;
using System;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages
{
    public class DestinationPickerPagePresenter : ApplicationPagePresenter
    {
        private IDestinationPickerPage destinationPickerPage;

        #region IScbePagePresenter implementation

        public override void Setup(IPage page)
        {
            // An InvalidCastException is thrown if the page is not an IDestinationPickerPage.
            destinationPickerPage = (IDestinationPickerPage)page;

            destinationPickerPage.NavigatedTo += OnNavigatedTo;
            destinationPickerPage.OrientationChanged += OnOrientationChanged;
            destinationPickerPage.SearchItemTapped += OnSearchItemTapped;
            destinationPickerPage.FavoritesItemTapped += OnFavoritesItemTapped;
            destinationPickerPage.RecentsItemTapped += OnRecentsItemTapped;
            destinationPickerPage.FromMapItemTapped += OnFromMapItemTapped;
        }
        #endregion

        private void OnNavigatedTo(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // This is checked on every navigation to the page, but this presenter only disables
            // the item and never enables it again.
            if (ApplicationContext.Services.RecentsStorage.IsEmpty())
            {
                destinationPickerPage.DisableRecentsItem();
            }
        }

        private void OnOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            destinationPickerPage.PageScrollableContainer.Orientation = e.Orientation;
        }

        private void OnSearchItemTapped(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/SearchPage.xaml");
        }

        private void OnFavoritesItemTapped(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/FavoritesPage.xaml");
        }

        private void OnRecentsItemTapped(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/RecentsPage.xaml");
        }

        private void OnFromMapItemTapped(object sender, EventArgs e)
        {
            NavigationHelper.Navigate("/Pages/PickFromMapPage.xaml");
        }  
    }
}
