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
        EOFPage
    }
}
