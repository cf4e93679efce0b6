using HERE.Account.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// Represents the LoginChoice page.
    /// </summary>
    public partial class HereLoginChoicePage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HereLoginChoicePage"/> class.
        /// </summary>
        public HereLoginChoicePage()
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
            // Unlike the sign-in and sign-up pages, this view model takes no AccountService. It is
            // built only from analytics, FtuService, text and page name resolution.
            return new LoginChoiceViewModel(AccountManager.AnalyticsService, AccountManager.FtuService,AccountManager.TextService, AccountManager.PageNameResolver);
        }
    }
}
