using System.Windows.Input;
using HERE.Account.Common;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;

namespace HERE.Account.ViewModels
{
    /// <summary>
    ///     Provides view model for PasswordResetConfirmation page.
    /// </summary>
    public class PasswordResetConfirmationViewModel : AccountViewModel
    {
        /// <summary>
        /// Keeps its own reference because the base class is given the resolver but exposes none
        /// here.
        /// </summary>
        private IPageNameResolver _pageNameResolver;

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="PasswordResetConfirmationViewModel" />
        ///     class.
        /// </summary>
        public PasswordResetConfirmationViewModel(
            IAnalyticsService analyticsService,
            IFtuService ftuService,
            TextService textService,
            IPageNameResolver pageNameResolver)
            : base(analyticsService, ftuService, textService, pageNameResolver)
        {
            _pageNameResolver = pageNameResolver;
            NextCommand = new DelegateCommand(_ => GoBackToSignIn());
        }

        /// <summary>
        ///     Gets a command to navigate to sign in page.
        /// </summary>
        public ICommand NextCommand { get; }

        private void GoBackToSignIn()
        {
            // Falls back to the entry page when no sign-in page name is resolved, so navigation
            // always gets a target.
            var signInPage = _pageNameResolver.GetAccountPageName(AccountPages.HereSignInPage)
                             ?? _pageNameResolver.ApplicationEntryPage;
            Navigator.GoBackToPage(signInPage);
        }

        /// <inheritdoc />
        public override bool CanGoBack()
        {
            // The back key is disabled; NextCommand is the only way out of this page.
            return false;
        }
    }
}
