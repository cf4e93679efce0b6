/*
 * Drives the forgot-password page. Edits to the email field re-evaluate whether the reset command
 * can run. The reset command sends the trimmed email to the account service, and the support
 * command opens the contact URI. A successful request navigates to the reset confirmation page,
 * while each failure maps to an Errors value or a network page state. Dispose cancels a pending
 * request.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using HERE.Account.Common;
using HERE.Account.Exceptions;
using HERE.Account.Implementation;
using HERE.Common;
using HERE.Analytics;

namespace HERE.Account.ViewModels
{
	public class ForgotPasswordViewModel : AccountViewModel
	{
		/// <summary>
		/// Bound error kinds; None is restored at the start of every request.
		/// </summary>
		public enum Errors
		{
			None,
			InternalError,
			AccountDoesNotExistError,
			InvalidEmailError,
			UserLockedError
		}
		
		private readonly IAccountService _accountService;
		private readonly LatestWinsTaskExecutor _requestResetTaskExecutor;

        private Errors _error;
		private bool _isRequestingReset;

        public ValidatedProperty<string> Email { get; }

        public Errors Error
        {
            get => _error;
            private set
            {
                if (_error != value)
                {
                    _error = value;
                    RaisePropertyChanged(nameof(Error));
                }
            }
        }

        public bool IsRequestingReset
        {
            get => _isRequestingReset;
            set
            {
                if (_isRequestingReset != value)
                {
                    _isRequestingReset = value;
                    RaisePropertyChanged(nameof(IsRequestingReset));
                }
            }
        }
        
        /// <summary>
        /// An empty or whitespace-only email disables the reset command; for example, "   " gives
        /// false.
        /// </summary>
        private bool CanReset => !string.IsNullOrWhiteSpace(Email.Value);

        public DelegateCommand RequestPasswordResetCommand { get; }

        public ICommand ContactSupportCommand { get; }

        public ForgotPasswordViewModel(IAccountService accountService, IAnalyticsService analyticsService, IFtuService ftuService, TextService textService, IPageNameResolver pageNameResolver) : base(analyticsService, ftuService, textService, pageNameResolver)
		{
			_accountService = accountService;
			_requestResetTaskExecutor = new LatestWinsTaskExecutor();
			RequestPasswordResetCommand = new LastUsedAwaitableDelegateCommand(this, _ => RequestPasswordResetAsync(), _ => CanReset);
			ContactSupportCommand = new DelegateCommand(_ =>
			{
				Navigator.Navigate(Configuration.HEREContactUri.ToUri());
			}, null);
			// Created after the command because its callback calls NotifyCanExecuteChanged on it,
			// making the command re-query CanReset.
			Email = new ValidatedProperty<string>(_ =>
			{
				RequestPasswordResetCommand.NotifyCanExecuteChanged();
			});
		}

		public override void Dispose()
		{
			base.Dispose();
			// Cancels the token passed to RequestPasswordResetAsync so a pending request does not
			// outlive the page.
			_requestResetTaskExecutor.CancelOwnedTask();
		}

		private async Task RequestPasswordResetAsync()
		{
			try
			{
				// Clears the previous attempt's error and network state before the new request
				// starts.
				Error = Errors.None;
				State = PageState.Normal;
				IsRequestingReset = true;
				// Null becomes empty and surrounding spaces are removed; for example, " x " is
				// sent as "x".
				string email = Email.Value?.Trim() ?? string.Empty;
				await _requestResetTaskExecutor.ExecuteAsync(
					token => _accountService.RequestPasswordResetAsync(email, token)
				);

				// Reached only when the service call completes without throwing.
				Navigate(AccountPages.HerePasswordResetConfirmationPage);
			}
			catch (InvalidValueException exception)
			{
				// Marks the field invalid as well as setting the error; the nonexistent-account
				// case does the same, but a locked account leaves the field valid.
				Email.Invalidate();
				Error = Errors.InvalidEmailError;
			}
			catch (AccountDoesNotExistException)
			{
				Email.Invalidate();
				Error = Errors.AccountDoesNotExistError;
			}
			catch (AccountLockedException)
			{
				Error = Errors.UserLockedError;
			}
			catch (NetworkException)
			{
				// A network failure changes the page state rather than Error.
				State = PageState.NetworkError;
			}
			catch (EmbargoedCountryException)
			{
				// Embargo and every unlisted exception map to InternalError, and nothing is
				// rethrown from this method.
				Error = Errors.InternalError;
			}
			catch (Exception exception)
			{
				Error = Errors.InternalError;
			}
			finally
			{
				IsRequestingReset = false;
			}
		}
	}
}
