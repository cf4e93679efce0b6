using HERE.Account.Phone.Controls;
using HERE.Account.Phone.Pages.Helpers;
using HERE.Account.ViewModels;
using Microsoft.Phone.Controls;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace HERE.Account.Phone.Pages
{
    /// <summary>
    /// Represents the Account Email Sign Up page.
    /// </summary>
    public partial class HereSignupPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HereSignupPage"/> class.
        /// </summary>
        public HereSignupPage()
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
            return new EmailSignUpViewModel(AccountManager.AccountService, AccountManager.AnalyticsService, AccountManager.FtuService, AccountManager.TextService, AccountManager.PageNameResolver);
        }

        /// <summary>
        /// Performs the action when the <see cref="E:System.Windows.Navigation.PhoneApplicationPage.NavigatedTo"/> event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The picker value is read before the base call. A date already chosen, for example
            // when returning from the picker's own page, can then be copied into the view model
            // afterwards.
            DateTime? oldValue = this.BirthDatePicker.Value;

            base.OnNavigatedTo(e);
            // The handler is attached on every arrival and removed in OnNavigatedFrom, so it is
            // attached at most once while the page is shown.
            this.BirthDatePicker.ValueChanged += this.OnValueChanged;

            EmailSignUpViewModel vm = this.ViewModel as EmailSignUpViewModel;
            if (oldValue.HasValue && vm != null)
            {
                // Only the date part is kept: a picked 14 May 1990 15:30 is stored as 14 May 1990
                // 00:00.
                vm.DateOfBirth.Value = oldValue.Value.Date;
            }
        }

        /// <summary>
        /// Performs the action when the <see cref="E:System.Windows.Navigation.PhoneApplicationPage.NavigatedFrom"/> event occurs.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            this.BirthDatePicker.ValueChanged -= this.OnValueChanged;
        }

        /// <summary>
        /// Handles the <see cref="E:ValueChanged" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">
        /// The <see cref="DateTimeValueChangedEventArgs" /> instance
        /// containing the event data.
        /// </param>
        private void OnValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            // Once the user picks a value, the picker text turns black. Nothing on this page
            // switches it back.
            this.BirthDatePicker.Foreground = new SolidColorBrush(Colors.Black);
        }

        /// <summary>
        /// Handles the key up press of FirstNameTextBox.
        /// </summary>
        /// <param name="sender">
        /// The event caller.
        /// </param>
        /// <param name="e">
        /// The passed arguments.
        /// </param>
        private void FirstNameTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!KeyHandlingHelper.IsEnterKey(e))
            {
                return;
            }

            // Enter walks the form in order: first name, last name, email, password, then the Next
            // button. Each step marks the key handled.
            this.LastNameTextBox.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Handles the key up press of LastNameTextBox.
        /// </summary>
        /// <param name="sender">
        /// The event caller.
        /// </param>
        /// <param name="e">
        /// The passed arguments.
        /// </param>
        private void LastNameTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!KeyHandlingHelper.IsEnterKey(e))
            {
                return;
            }

            this.EmailTextBox.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Handles the key up press of EmailTextBox.
        /// </summary>
        /// <param name="sender">
        /// The event caller.
        /// </param>
        /// <param name="e">
        /// The passed arguments.
        /// </param>
        private void EmailTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!KeyHandlingHelper.IsEnterKey(e))
            {
                return;
            }

            this.PasswordTextBox.Focus();
            e.Handled = true;
        }

        /// <summary>
        /// Handles the key up press of PasswordTextBox.
        /// </summary>
        /// <param name="sender">
        /// The event caller.
        /// </param>
        /// <param name="e">
        /// The passed arguments.
        /// </param>
        private void PasswordTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!KeyHandlingHelper.IsEnterKey(e))
            {
                return;
            }

            // The chain ends by focusing the Next button. It does not press it, so submitting
            // still needs a tap.
            this.NextButton.Focus();
            e.Handled = true;
        }

        private void OnLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Microsoft.Phone.Controls.PhoneTextBox textBox = sender as Microsoft.Phone.Controls.PhoneTextBox;
            if (textBox != null)
            {
                // Surrounding whitespace is removed when any bound PhoneTextBox is left. Other
                // senders are ignored.
                textBox.Text = textBox.Text.Trim();
            }
        }
    }
}
