/*
 * Drives the Eof page. It picks the message by eofDatePassed and the OS major version, which also
 * decides whether the Next button shows. NextCommand chooses the next account page from the
 * account service state and then clears the stack, and EofCommand opens a configured link; both
 * are LastUsedDelegateCommand instances bound to this view model.
 */
using System;
using System.Windows.Input;
using HERE.Account.Common;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;


namespace HERE.Account.ViewModels
{
    public class EofViewModel : AccountViewModel
    {
        public string EofText { get; set; }
        public string ReadMoreText { get; set; }
        public bool NextButtonVisibility { get; set; }

        public ICommand EofCommand { get; private set; }
        public ICommand NextCommand { get; private set; }

        public EofViewModel(IAnalyticsService analyticsService, IFtuService ftuService, IAccountService accountService, TextService textService, IPageNameResolver pageNameResolver, Version osVersion, bool eofDatePassed)
            : base(analyticsService, ftuService, textService, pageNameResolver)
        {
            EofText = SetApplicationEofScreen(textService, osVersion, eofDatePassed);
            ReadMoreText = textService.ReadMoreText;

            // Checks run in order: an unsupported region wins over a signed-in account, and
            // anything else goes to the login choice page; ClearStack runs after Navigate in every
            // branch.
            NextCommand = new LastUsedDelegateCommand(this, _ =>
                {
                    if (accountService.IsUnsupportedRegion)
                    {
                        Navigate(AccountPages.HereWhatsNewPage);
                    }
                    else if (accountService.SignedInAccount != null)
                    {
                        Navigate(AccountPages.FinishFtuPage);
                    }
                    else
                    {
                        Navigate(AccountPages.HereLoginChoicePage);
                    }

                    AccountNavigator.ClearStack();
                });

            EofCommand = new LastUsedDelegateCommand(this, _ => Navigator.Navigate(Configuration.EOFBlogPostUrl.ToUri()));
        }

        /// <summary>
        /// Returns the text and sets NextButtonVisibility as a side effect. Before the date, Next
        /// is always shown; after it, Next is hidden only for OS major version 10, so 10.0 gives
        /// false and 8.1 gives true. Both messages get a trailing "{0}" placeholder that this code
        /// does not fill.
        /// </summary>
        private string SetApplicationEofScreen(TextService textService, Version osVersion, bool eofDatePassed)
        {
            if (eofDatePassed)
            {
                NextButtonVisibility = !(osVersion.Major == 10);

                return textService.EofFinalMessage + " {0}";
            }

            NextButtonVisibility = true;

            return textService.EofPreliminaryMessage + " {0}";
        }
    }
}
