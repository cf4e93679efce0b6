using HERE.Account.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// Represents the Notices And Safety page.
    /// </summary>
    public partial class HereNoticesAndSafetyPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HereNoticesAndSafetyPage"/> class.
        /// </summary>
        public HereNoticesAndSafetyPage()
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
            // Here FtuService comes before AccountService, unlike the other pages. The order must
            // follow the NoticesAndSafetyViewModel constructor.
            return new NoticesAndSafetyViewModel(AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.AccountService, AccountManager.TextService, AccountManager.PageNameResolver);
        }
    }
}
