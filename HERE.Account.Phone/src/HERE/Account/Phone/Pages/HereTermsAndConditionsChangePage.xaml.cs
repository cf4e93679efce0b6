using System.Diagnostics.CodeAnalysis;
using HERE.Account.ViewModels;

namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// Represents the Terms And Conditions Changed page.
    /// </summary>
    public partial class HereTermsAndConditionsChangePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HereTermsAndConditionsChangePage"/> class.
        /// </summary>
        public HereTermsAndConditionsChangePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Creates the corresponding view model.
        /// </summary>
        /// <returns>
        /// The <see cref="AccountViewModel"/>.
        /// </returns>
        protected override AccountViewModel CreateViewModel()
        {
            // This view model takes AccountService first, like the sign-up and forgot-password
            // pages, so it has account operations available. The other four services are the
            // shared set every page uses.
            return new TermsConditionsChangedViewModel(AccountManager.AccountService, AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.TextService, AccountManager.PageNameResolver);
        }
    }
}
