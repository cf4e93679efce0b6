namespace HERE.Account.Common
{
    /// <summary>
    /// Provides customisations for page flow controller and lists.
    /// </summary>
    public class PageFilters
    {
        /// <summary>
        /// Returns <c>true</c> for all pages.
        /// </summary>
        /// <returns><c>true</c></returns>
        /// <param name="page">Page to filter</param>
        public static bool AcceptAllNavigationFilter(AccountPages page)
        {
            return true;
        }

        /// <summary>
        /// Filters pages for China/Baidu variant
        /// </summary>
        /// <returns><c>false</c> for sign-in and sign-up pages, <c>true</c> for all other pages.</returns>
        /// <param name="page">Page to filter</param>
        public static bool ChinaVariantNavigationFilter(AccountPages page)
        {
            // Every page that signs in, signs up, or resets a password is hidden for this variant;
            // anything else, including pages added to AccountPages later, is shown.
            switch (page)
            {
                case AccountPages.FacebookSignupPage:
                case AccountPages.HereAlmostDonePage:
                case AccountPages.HereLoginChoicePage:
                case AccountPages.HereSignInPage:
                case AccountPages.HereSignupPage:
                case AccountPages.HereForgotPasswordPage:
                case AccountPages.HerePasswordResetConfirmationPage:
                    return false;

                // Listed only to make the choice explicit; it behaves the same as default.
                case AccountPages.HereNoticesAndSafetyPage:
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns <c>false</c> for all pages.
        /// </summary>
        /// <returns><c>false</c></returns>
        /// <param name="page">Page to filter</param>
        public static bool DisableAllNavigationFilter(AccountPages page)
        {
            // Used to hide every account page; pass AcceptAllNavigationFilter to show them all
            // instead.
            return false;
        }
    }
}
