using HERE.Account.Phone.Controls;
using HERE.Account.ViewModels;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows;
using System.Diagnostics.CodeAnalysis;

namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// Represents the Forgot Password page.
    /// </summary>
    public partial class HereForgotPasswordPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HereForgotPasswordPage"/> class.
        /// </summary>
        public HereForgotPasswordPage()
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
            return new ForgotPasswordViewModel(AccountManager.AccountService, AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.TextService, AccountManager.PageNameResolver);
        }

        /// <summary>
        /// Pushes the typed text into the view model on every key, so the reset command's
        /// CanExecute sees the current value. A TextBox binding otherwise updates its source only
        /// when focus is lost.
        /// </summary>
        private void OnTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                BindingExpression binding = textBox.GetBindingExpression(TextBox.TextProperty);
                binding.UpdateSource();
            }

            // Enter submits only when the command allows it. Any other key just refreshes the
            // bound value.
            ForgotPasswordViewModel vm = this.ViewModel as ForgotPasswordViewModel;
            if (e.Key == Key.Enter && vm != null && vm.RequestPasswordResetCommand.CanExecute(null))
            {
                vm.RequestPasswordResetCommand.Execute(null);
            }
        }

        /// <summary>
        /// Triggers whenever the text box loses its focus.
        /// </summary>
        /// <param name="sender">
        /// The input text box.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            // Leading and trailing whitespace is dropped once the field is left. Null or empty
            // text is not touched.
            TextBox textBox = sender as TextBox;
            if (textBox != null && !string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = textBox.Text.Trim();
            }
        }
    }
}
