/*
 * Sets up the Facebook sign-up page with a FacebookSignUpViewModel. When navigation arrives with a
 * protocol Uri, it hands that Uri to the view model to sign in with Facebook.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using HERE.Account.Phone.Controls;
using HERE.Account.ViewModels;
using HERE.Account.Core.Services;

namespace HERE.Account.Phone.Pages
{
    public partial class HereFacebookSignupPage : AccountBasePage
    {

        public HereFacebookSignupPage()
        {
            InitializeComponent();
        }

        protected override AccountViewModel CreateViewModel()
        {
            return new FacebookSignUpViewModel(AccountManager.AccountService, AccountManager.FacebookAuthenticationService, AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.TextService, AccountManager.PageNameResolver);
        }

        protected override async void OnNavigatedTo(NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            FacebookAuthenticationViewModel model = ViewModel as FacebookAuthenticationViewModel;

            // All three checks must pass. A Uri whose text starts with "/Protocol" qualifies and
            // one starting with "/Pages" does not, and if the view model is not a
            // FacebookAuthenticationViewModel the sign-in is skipped.
            if (args.Uri != null && args.Uri.ToString().StartsWith("/Protocol") && model != null)
            {
                await model.SignInWithFacebookProtocolAsync(args.Uri);
            }
        }
    }
}
