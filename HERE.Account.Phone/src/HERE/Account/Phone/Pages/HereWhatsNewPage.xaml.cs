using HERE.Account.ViewModels;
using System.Diagnostics.CodeAnalysis;

namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// Represents the What's new page.
    /// </summary>
    public partial class HereWhatsNewPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HereWhatsNewPage"/> class.
        /// </summary>
        public HereWhatsNewPage()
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
            // Like the login choice page, this view model is built without AccountService. The
            // same four shared services are read from AccountManager at each creation.
            return new WhatsNewViewModel(AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.TextService, AccountManager.PageNameResolver);
        }
    }
}
