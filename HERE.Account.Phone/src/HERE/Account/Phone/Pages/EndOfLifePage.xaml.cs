/*
 * Shows the end-of-life page and builds its EofViewModel from the services AccountManager exposes,
 * also passing along AccountManager.EndOfLifeDatePassed.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using HERE.Account.Phone.Controls;
using HERE.Account.ViewModels;


namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// This page informs the user that the account service has reached its end of life.
    /// </summary>
    public partial class EndOfLifePage : AccountBasePage
    {

        public EndOfLifePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only defers to the base handler, so loading works as in AccountBasePage.
        /// </summary>
        protected override void OnLoaded(object sender, RoutedEventArgs args)
        {
            base.OnLoaded(sender, args);
        }

        /// <summary>
        /// Returns a new EofViewModel on each call, built from the services held on AccountManager.
        /// </summary>
        protected override AccountViewModel CreateViewModel()
        {
            return new EofViewModel(AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.AccountService, AccountManager.TextService, AccountManager.PageNameResolver, AccountManager.OsVersion, AccountManager.EndOfLifeDatePassed);

        }
    }

}
