using HERE.Account.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// Represents the Password Reset Confirmation page.
    /// </summary>
    public partial class HerePasswordResetConfirmationPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HerePasswordResetConfirmationPage"/> class.
        /// </summary>
        public HerePasswordResetConfirmationPage()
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
            // This view model receives no AccountService. Each of the four services is read from
            // the shared AccountManager when the view model is created.
            return new PasswordResetConfirmationViewModel(
                AccountManager.AnalyticsService,
                AccountManager.FtuService,
                AccountManager.TextService,
                AccountManager.PageNameResolver);
        }
    }
}
