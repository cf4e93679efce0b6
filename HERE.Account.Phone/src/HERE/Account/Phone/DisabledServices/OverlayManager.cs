using System.Threading;
using System.Windows;
using HERE.Account.Phone.i18n;

namespace HERE.Account.Phone.DisabledServices
{
    /// <summary>
    /// Shows the popup that tells the user the privacy notice has changed.
    /// </summary>
    public static class OverlayManager
    {
        /// <summary>
        /// Asks on the UI thread; OK accepts the changed terms with the state the server sent.
        /// </summary>
        public static void ShowNpnPopupCore(IAccountService accountService, string state)
        {
            Deployment.Current.Dispatcher.BeginInvoke(async () =>
            {
                if (MessageBox.Show(AppResources.win_terms_text_condition_changed, AppResources.win_ftu_terms_and_conditions_changed, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    await accountService.AcceptTermsAsync(state, CancellationToken.None);
                }
            });
        }
    }
}
