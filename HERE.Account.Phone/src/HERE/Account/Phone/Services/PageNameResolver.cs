/*
 * Maps each AccountPages value to the navigation URI of its XAML page, after a filter supplied by
 * the caller decides whether that navigation is allowed. The only configurable target,
 * ApplicationEntryPage, starts as the main page and can be changed by the host. Suspend saves it
 * into a state dictionary and Resume restores it, so the entry page survives the app being
 * suspended. A null result means no navigation should happen.
 */
namespace HERE.Account.Phone.Services
{
    using System;
    using System.Collections.Generic;
    using HERE.Account.Common;

    internal class PageNameResolver : IPageNameResolver
    {
        private const string ApplicationMainPage = "/Main";
        /// <summary>
        /// Dictionary key under which Suspend and Resume store the entry page; both must use the
        /// same key for the value to round-trip.
        /// </summary>
        private const string SuspendKeyApplicationEntryPage = "PageNameResolver_ApplicationEntryPage";

        /// <summary>
        /// Checked before any mapping, so a blocked page returns null, even a value that would
        /// otherwise throw.
        /// </summary>
        private readonly PageNavigationFilter _navigationFilter;

        public string ApplicationEntryPage { get; set; }

        internal PageNameResolver(PageNavigationFilter navigationFilter)
        {
            this.ApplicationEntryPage = ApplicationMainPage;
            this._navigationFilter = navigationFilter;
        }

        public string GetAccountPageName(AccountPages accountPage)
        {
            // We can just return nothing when the filter blocks this navigation for whatever reason.
            if (!this._navigationFilter(accountPage))
            {
                return null;
            }

            // Switch should be optimized into something like a hash table, so this should be quite efficient.
            switch (accountPage)
            {
                case AccountPages.Welcome:
                    return "/HERE.Account.Phone;component/Pages/HereAccountWelcomePage.xaml";
                case AccountPages.EndOfLife:
                    return "/HERE.Account.Phone;component/Pages/EndOfLifePage.xaml";
                case AccountPages.FacebookLogin:
                    return "/HERE.Account.Phone;component/Pages/HereFacebookSignupPage.xaml";
                case AccountPages.AlmostDone:
                    return "/HERE.Account.Phone;component/Pages/HereAlmostDonePage.xaml";
                case AccountPages.ChooseLoginMethod:
                    return "/HERE.Account.Phone;component/Pages/HereLoginChoicePage.xaml";
                case AccountPages.NoticesAndSafety:
                    return "/HERE.Account.Phone;component/Pages/HereNoticesAndSafetyPage.xaml";
                // SettingsPage falls through to Login, so both resolve to the sign-in page.
                case AccountPages.SettingsPage:
                case AccountPages.Login:
                    return "/HERE.Account.Phone;component/Pages/HereSignInPage.xaml";
                case AccountPages.Signup:
                    return "/HERE.Account.Phone;component/Pages/HereSignupPage.xaml";
                case AccountPages.ForgotPassword:
                    return "/HERE.Account.Phone;component/Pages/HereForgotPasswordPage.xaml";
                case AccountPages.PasswordReset:
                    return "/HERE.Account.Phone;component/Pages/HerePasswordResetConfirmationPage.xaml";
                case AccountPages.TermsAndConditions:
                    return "/HERE.Account.Phone;component/Pages/HereTermsAndConditionsChangePage.xaml";
                case AccountPages.FinishSignup:
                    return "/HERE.Account.Phone;component/Pages/HereFinishFtuPage.xaml";
                case AccountPages.WhatsNew:
                    return "/HERE.Account.Phone;component/Pages/HereWhatsNewPage.xaml";
                // Read at call time, so a change to ApplicationEntryPage, whether by the host or
                // by Resume, takes effect on the next lookup.
                case AccountPages.ApplicationEntry:
                    return this.ApplicationEntryPage;
                case AccountPages.None:
                    return null;
                // Any value not listed, such as an integer cast to AccountPages, throws here
                // unless the filter has already rejected it.
                default:
                    throw new ArgumentOutOfRangeException("accountPage", "Not a valid account page name: " + accountPage);
            }
        }

        public virtual void Suspend(IDictionary<string, object> state)
        {
            // Overwrites any earlier value under the same key, so only the latest entry page is
            // kept.
            state[SuspendKeyApplicationEntryPage] = this.ApplicationEntryPage;
        }

        public virtual void Resume(IDictionary<string, object> state)
        {
            object entryPage;
            if (state.TryGetValue(SuspendKeyApplicationEntryPage, out entryPage))
            {
                // A missing key or a non-string value leaves the current entry page unchanged, so
                // after construction Resume with an empty dictionary keeps /Main.
                var typedEntry = entryPage as string;
                if (typedEntry != null)
                {
                    this.ApplicationEntryPage = typedEntry;
                }
            }
        }
    }
}
