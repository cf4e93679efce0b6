/*
 * Drives the welcome page. Its Next command records terms acceptance, picks the next account page
 * from the EOF date, OS version, region and sign-in state, then clears the navigation stack. The
 * other commands open the notices and safety page or the external terms, privacy and learn-more
 * links. Loaded runs Next straight away when terms were already accepted, so the page is passed
 * through.
 */
using System;
using System.Windows.Input;
using HERE.Account.Common;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;

namespace HERE.Account.ViewModels
{
    public class WelcomeViewModel : AccountViewModel
    {
        private readonly IAccountService _accountService;

        public WelcomeViewModel(IAnalyticsService analytics, IFtuService ftuService,
            IAccountService accountService, TextService textService, IPageNameResolver pageNameResolver, Version osVersion, bool eofDatePassed) :
                base(analytics, ftuService, textService, pageNameResolver)
        {
            _accountService = accountService;
            // osVersion is read only when eofDatePassed is true, because && short-circuits.
            NextCommand = new LastUsedDelegateCommand(this, _ =>
        {
            // Terms are recorded as accepted on every run, including the automatic one from
            // Loaded.
            FtuService.AcceptTerms();

            // The EOF page is shown unless the EOF date passed and the OS major version is not 10.
            if ((eofDatePassed) && (osVersion.Major != 10))
            {
                // An unsupported region wins over sign-in state; for example, with the EOF date
                // passed on OS major 6, no region block and nobody signed in, the next page is
                // HereLoginChoicePage.
                if (accountService.IsUnsupportedRegion)
                    Navigate(AccountPages.HereWhatsNewPage);
                else if (accountService.SignedInAccount != null)
                    Navigate(AccountPages.FinishFtuPage);
                else
                    Navigate(AccountPages.HereLoginChoicePage);
            }
            else
            {
                Navigate(AccountPages.EOFPage);
            }

            // Runs after the navigation of whichever branch was taken.
            AccountNavigator.ClearStack();
        });

            NoticesAndSafetyCommand = new LastUsedDelegateCommand(this, _ => Navigate(AccountPages.HereNoticesAndSafetyPage));
            TermsCommand = new LastUsedDelegateCommand(this, _ => Navigator.Navigate(Configuration.ServiceTermsUri.
                ToUri()));
            PrivacyCommand = new LastUsedDelegateCommand(this, _ => Navigator.Navigate(Configuration.PrivacyPolicyUri.
                ToUri()));
            LearnMoreCommand = new LastUsedDelegateCommand(this, _ => Navigator.Navigate(Configuration.WelcomeLearMoreUri.
                ToUri()));

        }

        public ICommand NextCommand { get; private set; }
        public ICommand NoticesAndSafetyCommand { get; private set; }
        public ICommand TermsCommand { get; private set; }
        public ICommand PrivacyCommand { get; private set; }
        public ICommand LearnMoreCommand { get; private set; }

        public bool IsUnsupportedRegion
        {
            // Read from the account service on each access, with no change notification raised by
            // this class.
            get { return _accountService.IsUnsupportedRegion; }
        }

        public void Loaded()
        {
            // Executes Next with no user input, so the page moves on at once.
            if (FtuService.IsTermsAccepted)
            {
                NextCommand.Execute(null);
            }
        }
    }
}
