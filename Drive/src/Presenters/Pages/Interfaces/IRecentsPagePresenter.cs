/*
 * Contract through which a page passes its back key, navigation and orientation events to a
 * presenter, with no journal removal hook.
 */
using Microsoft.Phone.Controls;
using System.ComponentModel;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages.Interfaces
{
    public interface IRecentsPagePresenter
    {
        void OnBackKeyPress(CancelEventArgs e);
        void OnNavigatedTo(NavigationEventArgs e);
        void OnOrientationChanged(OrientationChangedEventArgs e);
    }
}
