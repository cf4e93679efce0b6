/*
 * Builds a WelcomeViewModel for the welcome page from AccountManager's services and tells that
 * view model through Loaded once the page has loaded. The view model is looked up through
 * DataContext, so Loaded only runs when DataContext holds a WelcomeViewModel.
 */
using HERE.Account.Core.Services;
using HERE.Account.Phone.Controls;
using HERE.Account.Phone.Infrastructure;
using HERE.Account.Phone.Services;
using HERE.Account.ViewModels;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace HERE.Account.Phone.Pages
{
    public partial class HereAccountWelcomePage : AccountBasePage
    {

        public HereAccountWelcomePage()
        {
            InitializeComponent();
        }

        protected override void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Base loading runs first, so the view model's Loaded call always comes after it.
            base.OnLoaded(sender, args);

            WelcomeViewModel viewModel = DataContext as WelcomeViewModel;
            if (viewModel != null)
            {
                viewModel.Loaded();
            }

        }

        protected override AccountViewModel CreateViewModel()
        {
            return new WelcomeViewModel(AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.AccountService, AccountManager.TextService, AccountManager.PageNameResolver, AccountManager.OsVersion, AccountManager.EndOfLifeDatePassed);

        }
    }
}
