/*
 * Lets the user clear three kinds of stored data: recent destinations, search history and
 * commutes. Each time the page is navigated to, every entry is enabled or disabled from the
 * presenter's emptiness flags, and an empty entry gets a notice subtitle. Tapping an entry opens a
 * yes/no dialog, and only the first button runs the presenter's clear call and then refreshes that
 * entry. Commute clearing is asynchronous and always goes through ClearCommutesAsync, which shows
 * a progress bar and blocks input while it waits. The three Show*Dialog methods reuse that same
 * wrapper for whatever action they are handed.
 */
using Microsoft.Devices;
using System;
using System.Data.Linq;
using System.Threading.Tasks;
using Drive.Common.Assets.i18n;
using Drive.Controls;
using Drive.FrameworkExtensions;
using Drive.Infrastructure;
using Drive.Infrastructure.Common.Interfaces;
using Drive.Infrastructure.PhoneStorage.Interfaces;
using Drive.Model;
using Drive.Pages.Interfaces;
using Drive.Presenters.Pages;
using Drive.Presenters.Pages.Interfaces;
using Drive.ViewModels;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Drive.Controls.Toolkit;

namespace Drive.Pages
{
    public partial class ClearHistoryPage : ApplicationPage, IClearHistoryPage
    {
        /// <summary>
        /// Exposes the element named ScrollableContainer in the XAML through a property.
        /// </summary>
        public ScrollableContainer PageScrollableContainer
        {
            get { return ScrollableContainer; }
        }

        /// <summary>
        /// Created once per page instance, with a reference back to this page as its view.
        /// </summary>
        private readonly IClearHistoryPagePresenter presenter;
        
        public ClearHistoryPage()
        {
            InitializeComponent();
            
            // The presenter gets this page so that it can reach the Show*Dialog methods and the
            // scroll container through IClearHistoryPage.
            presenter = new ClearHistoryPagePresenter(this);
        }

        /// <summary>
        /// The dialog has only one button, so any other way of closing it drops the action. The
        /// action runs inside ClearCommutesAsync, so the progress bar and input lock apply to it.
        /// </summary>
        public void ShowGoOnlineDialog(Func<Task> action)
        {
            var dialog = new Dialog
            {
                FirstButtonText = StringResources.wp_drive_button_1,
                Message = StringResources.WP_Drive_Clear_Online_1,
                CloseCallback = async closeReason =>
                {
                    if (closeReason != CloseReason.FirstButton)
                        return;

                    await ClearCommutesAsync(action);
                }
            };
            dialog.Show(this);
        }

        /// <summary>
        /// Offers a retry of the given action with the same flow as ShowGoOnlineDialog.
        /// </summary>
        public void ShowNoConnectionDialog(Func<Task> action)
        {
            var dialog = new Dialog
            {
                FirstButtonText = StringResources.wp7_drive_mycommute_serverdown_err_tryagain_btn,
                Message = StringResources.WP_Drive_Clear_Online_2,
                CloseCallback = async closeReason =>
                {
                    if (closeReason != CloseReason.FirstButton)
                        return;

                    await ClearCommutesAsync(action);
                }   
            };
            dialog.Show(this);
        }

        /// <summary>
        /// A generic error dialog whose retry button reruns the action through ClearCommutesAsync.
        /// </summary>
        public void ShowCleanCommuteErrorDialog(Func<Task> action)
        {
            var dialog = new Dialog
            {
                FirstButtonText = StringResources.wp7_drive_mycommute_serverdown_err_tryagain_btn,
                Message = StringResources.WP_Drive_SomethingWrong,
                CloseCallback = async closeReason =>
                {
                    if (closeReason != CloseReason.FirstButton)
                        return;

                    await ClearCommutesAsync(action);
                }
            };
            dialog.Show(this);
        }

        /// <summary>
        /// Runs on every navigation to the page, including a return to it, so the enabled states
        /// match the current data.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            LoadDeleteRecentDestinationsState();
            LoadDeleteSearchHistoryState();
            LoadDeleteCommutesState();
        }

        /// <summary>
        /// For example, if the presenter reports no recent destinations, the item becomes disabled
        /// and its subtitle shows the empty notice. Otherwise the subtitle is cleared to "".
        /// </summary>
        private void LoadDeleteRecentDestinationsState()
        {
            var containsItems = !presenter.IsRecentDestinationsEmpty;

            DeleteDestinationsItem.IsEnabled = containsItems;
            DeleteDestinationsItem.SubTitle = containsItems
                ? ""
                : StringResources.wp7_drive_empty_subitem;
        }

        private void LoadDeleteSearchHistoryState()
        {
            var containsItems = !presenter.IsSearchHistoryEmpty;

            DeleteSearchHistoryItem.IsEnabled = containsItems;
            DeleteSearchHistoryItem.SubTitle = containsItems
                ? ""
                : StringResources.wp7_drive_empty_subitem;
        }

        private void LoadDeleteCommutesState()
        {
            // When MyRoute is unsupported, the item is only collapsed, and its IsEnabled and
            // SubTitle are left as they are.
            if (ApplicationContext.Services.MyRouteAvailability.IsSupported)
            {
                var containsItems = !presenter.IsCommutesDataEmpty;

                DeleteCommuteItem.IsEnabled = containsItems;
                DeleteCommuteItem.SubTitle = containsItems
                    ? ""
                    : StringResources.wp7_drive_empty_subitem;
            }
            else
            {
                DeleteCommuteItem.Visibility = Visibility.Collapsed;
            }
        }

        private void OnDeleteRecentDestinationsClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Disables taps on the whole panel while the dialog is open, so a second entry can't
            // be started. The callback turns taps back on for any close reason.
            ItemsPanel.IsHitTestVisible = false;

            var dialog = new Dialog
            {
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                Message = StringResources.wp7_drive_confirm_delete_destinations_dlg,
                CloseCallback = closeReason =>
                {
                    if (closeReason == CloseReason.FirstButton)
                    {
                        // State is reloaded only after a confirmed clear, because a declined
                        // dialog leaves the data unchanged.
                        presenter.ClearRecentDestinations();
                        LoadDeleteRecentDestinationsState();
                    }
                    ItemsPanel.IsHitTestVisible = true;
                }
            };
            dialog.Show(this);
        }

        private void OnDeleteSearchHistoryItemClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            ItemsPanel.IsHitTestVisible = false;

            var dialog = new Dialog
            {
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                Message = StringResources.wp7_drive_confirm_delete_search_dlg,
                CloseCallback = closeReason =>
                {
                    // Same flow as recent destinations: clear and reload only on the first button.
                    if (closeReason == CloseReason.FirstButton)
                    {
                        presenter.ClearSearchHistory();
                        LoadDeleteSearchHistoryState();
                    }

                    ItemsPanel.IsHitTestVisible = true;
                }
            };
            dialog.Show(this);
        }

        /// <summary>
        /// Unlike the other two handlers, the panel isn't locked here. Locking starts inside
        /// ClearCommutesAsync and only after the user confirms.
        /// </summary>
        private void OnDeleteCommuteClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new Dialog
            {
                FirstButtonText = StringResources.wp7_drive_yes_btn_short,
                SecondButtonText = StringResources.wp7_drive_no_btn_short,
                Message = StringResources.ID_WP_Drive_Conf_Delete,
                CloseCallback = async (closeReason) =>
                {
                    if (closeReason != CloseReason.FirstButton)
                        return;

                    // Passes the presenter's method as a delegate, so the wrapper can await it
                    // between its UI steps.
                    await ClearCommutesAsync(presenter.ClearCommutesAsync);
                }
            };
            dialog.Show(this);
        }

        /// <summary>
        /// Locks the UI and shows progress, awaits the delete, then hides the progress and restores
        /// the UI. The order matters because the reload at the end recomputes the item's state from
        /// the data left after the delete.
        /// </summary>
        private async Task ClearCommutesAsync(Func<Task> deleteAction)
        {
            ItemsPanel.IsHitTestVisible = false;
            // Turned off explicitly so the item appears inactive during the wait.
            // LoadDeleteCommutesState sets it again afterwards.
            DeleteCommuteItem.IsEnabled = false;
            CommuteDeleteProgressBar.Visibility = Visibility.Visible;

            await deleteAction();

            CommuteDeleteProgressBar.Visibility = Visibility.Collapsed;
            // IsEnabled is recomputed from the presenter rather than restored. If the delete
            // emptied the commutes data, the item stays disabled and shows the empty notice.
            LoadDeleteCommutesState();
            ItemsPanel.IsHitTestVisible = true;
        }
    }
}
