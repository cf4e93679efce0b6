/*
 * Contract through which a page hands its back key, navigation, orientation change and journal
 * removal events to a presenter.
 */
using Microsoft.Phone.Controls;
using System.ComponentModel;
using System.Windows.Navigation;

namespace Drive.Presenters.Pages.Interfaces
{
    public interface IFavoritesPagePresenter
    {
        /// <summary>
        /// The presenter can cancel the back navigation by setting Cancel on the CancelEventArgs.
        /// </summary>
        void OnBackKeyPress(CancelEventArgs e);
        void OnNavigatedTo(NavigationEventArgs e);
        void OnOrientationChanged(OrientationChangedEventArgs e);
        void OnRemovedFromJournal(System.Windows.Navigation.JournalEntryRemovedEventArgs e);
    }
}
