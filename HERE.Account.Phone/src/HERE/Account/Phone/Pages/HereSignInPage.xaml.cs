using HERE.Account.Phone.Controls;
using HERE.Account.Phone.Pages.Helpers;
using HERE.Account.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// Represents the SignIn page.
    /// </summary>
    public partial class HereSignInPage
    {
        /// <summary>
        /// Parameter name used for displaying error from account state.
        /// </summary>
        public const string ParameterDisplayAccountStateError = "display_account_state_error";

        /// <summary>
        /// Initializes a new instance of the <see cref="HereSignInPage"/> class.
        /// </summary>
        public HereSignInPage()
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
            return new SignInViewModel(
                AccountManager.AccountService,
                AccountManager.FacebookAuthenticationService,
                AccountManager.AnalyticsService,
                AccountManager.FtuService,
                AccountManager.TextService, 
                AccountManager.PageNameResolver);
        }

        /// <summary>
        /// Performs the action when the <see cref="E:System.Windows.Navigation.PhoneApplicationPage.NavigatedTo"/> event occurs.
        /// </summary>
        /// <param name="args">Event data for the event.</param>
        protected async override void OnNavigatedTo(NavigationEventArgs args)
        {
            base.OnNavigatedTo(args);

            // Reset SignIn vm state
            SignInViewModel vm = this.ViewModel as SignInViewModel;
            if (vm != null)
            {
                // Every arrival clears any earlier error, so a stale one is not shown again. Only
                // the query parameter below can set it back.
                vm.InitialError = SignInViewModel.SignInErrors.Reset;
            }

            // Check if display account state error
            if (this.NavigationContext != null && this.NavigationContext.QueryString != null &&
                this.NavigationContext.QueryString.TryGetValue(ParameterDisplayAccountStateError, out string displayAccountStateErrorStr))
            {
                // Only a value bool.TryParse accepts, such as "true" or "True", turns the error
                // on. A value like "1" or a malformed one leaves the reset state.
                if (displayAccountStateErrorStr != null && bool.TryParse(displayAccountStateErrorStr, out bool displayAccountStateError))
                {
                    if (displayAccountStateError && vm != null)
                    {
                        vm.InitialError = SignInViewModel.SignInErrors.DisplayAccountStateError;
                    }
                }
            }

            // Facebook sign-in returns to this page through a URI starting with /Protocol, and the
            // full URI is handed on to complete it. If the view model is not a
            // FacebookAuthenticationViewModel, the callback is ignored.
            if (args.Uri != null && args.Uri.ToString().StartsWith("/Protocol"))
            {
                FacebookAuthenticationViewModel authVM = this.ViewModel as FacebookAuthenticationViewModel;
                if (authVM != null)
                {
                    await authVM.SignInWithFacebookProtocolAsync(args.Uri);
                }
            }
        }

        /// <summary>
        /// Handles the key up press of EmailPhoneTextBox.
        /// </summary>
        /// <param name="sender">
        /// The event caller.
        /// </param>
        /// <param name="e">
        /// The passed arguments.
        /// </param>
        private void EmailPhoneTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!KeyHandlingHelper.IsEnterKey(e))
            {
                return;
            }

            // Enter moves from the email or phone field to the password box instead of submitting.
            // Marking the key handled stops further processing of it.
            this.HintPasswordBox.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Handles the key up press of HintPasswordBox.
        /// </summary>
        /// <param name="sender">
        /// The event caller.
        /// </param>
        /// <param name="e">
        /// The passed arguments.
        /// </param>
        private void HintPasswordBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!KeyHandlingHelper.IsEnterKey(e))
            {
                return;
            }

            // Enter in the password box focuses the sign-in button without pressing it. Signing in
            // still needs a tap.
            this.SignInButton.Focus();
            e.Handled = true;
        }

        private void OnLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Phone.Controls.PhoneTextBox textBox = sender as Microsoft.Phone.Controls.PhoneTextBox;
            if (textBox != null)
            {
                // Surrounding whitespace is removed when the field is left. Senders other than
                // PhoneTextBox are ignored.
                textBox.Text = textBox.Text.Trim();
            }
        }
    }
}
