/*
 * Lists the pages of the account flow, numbered 0 to 18 in declaration order, then adds alias
 * names that reuse those values instead of defining new pages.
 */
using HERE.Account.Common;

namespace HERE.Account
{
    /// <summary>
    /// Pages of the account flow, mapped to real page names by IPageNameResolver.
    /// </summary>
    public enum AccountPages
    {
        WelcomePage,
        FacebookSignupPage,
        HereAlmostDonePage,
        HereLoginChoicePage,
        HereNoticesAndSafetyPage,
        HereSignInPage,
        HereSignupPage,
        HereForgotPasswordPage,
        HerePasswordResetConfirmationPage,
        HereTermsAndConditionsChangePage,
        FinishFtuPage,
        HereWhatsNewPage,
        ApplicationMainPage,
        EOFPage,
        /// <summary>
        /// None has the value 14, not zero, so an AccountPages field that was never set defaults to
        /// WelcomePage rather than None.
        /// </summary>
        None,
        AccountMyAccount,
        SettingsPage,
        Authentication,
        Account,

        // Names other callers use for the pages above.
        Welcome = WelcomePage,
        /// <summary>
        /// An alias has the same value as its target, so FacebookLogin == FacebookSignupPage is
        /// true, one switch cannot have both as case labels, and ToString may return either name.
        /// </summary>
        FacebookLogin = FacebookSignupPage,
        FacebookFtu = FacebookSignupPage,
        AlmostDone = HereAlmostDonePage,
        ChooseLoginMethod = HereLoginChoicePage,
        ChooseSignInOption = HereLoginChoicePage,
        NoticesAndSafety = HereNoticesAndSafetyPage,
        Login = HereSignInPage,
        SignIn = HereSignInPage,
        FtuSignIn = HereSignInPage,
        AccountsSignInPopUp = HereSignInPage,
        Signup = HereSignupPage,
        ForgotPassword = HereForgotPasswordPage,
        PasswordReset = HerePasswordResetConfirmationPage,
        TermsAndConditions = HereTermsAndConditionsChangePage,
        FinishSignup = FinishFtuPage,
        WhatsNew = HereWhatsNewPage,
        ApplicationEntry = ApplicationMainPage,
        EndOfLife = EOFPage,
        MapsAndNavEndOfLifeMessage = EOFPage
    }
}
