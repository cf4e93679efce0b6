/*
 * Creates the AlmostDoneViewModel for the almost-done page and forwards a photo-loaded signal to
 * it.
 */
using System.Windows;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using HERE.Account.Phone.Controls;
using HERE.Account.ViewModels;

namespace HERE.Account.Phone.Pages
{
    public partial class HereAlmostDonePage : AccountBasePage
    {
        public HereAlmostDonePage()
        {
            InitializeComponent();
        }

        protected override AccountViewModel CreateViewModel()
        {
            return new AlmostDoneViewModel(AccountManager.AccountService, AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.TextService, AccountManager.PageNameResolver);
        }

        /// <summary>
        /// Has the signature of a routed event handler. It passes the signal on to the view model
        /// and does nothing if ViewModel is null or of another type.
        /// </summary>
        private void PhotoLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel as AlmostDoneViewModel;
            if (viewModel != null)
            {
                viewModel.PhotoLoaded();
            }
        }

    }
}
