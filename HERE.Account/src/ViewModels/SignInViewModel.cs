/*
 * Drives the sign-in page: it holds the email and password fields, runs an email/password sign-in
 * or a Facebook sign-in, and handles the terms re-acceptance step, with commands for page
 * navigation. Every sign-in attempt runs through the single _signInTaskExecutor, and Dispose
 * cancels its task. Attempts also pass through SignInWithErrorHandlingAsync, which raises
 * IsSigningIn for the duration and turns failures into Error or State values. A
 * TermsAcceptanceRequiredException from email sign-in stores a ReacceptanceToken, which
 * AgreeCommand later uses to accept the terms and repeat the sign-in.
 */
using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using HERE.Account.Analytics;
using HERE.Account.Common;
using HERE.Account.Exceptions;
using HERE.Account.Implementation;
using HERE.Analytics;
using HERE.Common;

namespace HERE.Account.ViewModels
{
    public class SignInViewModel : FacebookAuthenticationViewModel
    {
        /// <summary>
        ///     The reason that sign-in did not succeed.
        /// </summary>
        public enum SignInErrors
        {
            None = 0,

            // HERE account sign-in failed due to wrong email/password combination, these need to be shown in view
            InvalidCredentials = 1,

            UserNotFound = 2,
            UserNotFoundAndNoaDetected = 3,
            UserLocked = 4,
            InvalidEmail = 5,

            InternalError = 6,

            // Set by the sign-in page: the account's state needs a new sign-in, or no error.
            DisplayAccountStateError = 7,
            /// <summary>
            /// Reset has the same underlying value as None, so assigning either one produces the
            /// same state.
            /// </summary>
            Reset = None
        }

        private readonly IAccountService _accountService;
        private readonly IFacebookAuthenticationService _loginBroker;
        /// <summary>
        /// Shared by the email, Facebook and terms-acceptance paths, so all sign-in work belongs to
        /// one executor that Dispose can cancel.
        /// </summary>
        private readonly LatestWinsTaskExecutor _signInTaskExecutor = new LatestWinsTaskExecutor();

        private SignInErrors _initialError;
        private SignInErrors _error;
        private bool _isSigningIn;

        public ValidatedProperty<string> Email { get; private set; }
        public ValidatedProperty<string> Password { get; private set; }

        public SignInErrors InitialError
        {
            get { return _initialError; }
            set
            {
                // The equality guard means that assigning the current value raises no
                // PropertyChanged.
                if (_initialError == value) return;
                _initialError = value;
                RaisePropertyChanged(() => InitialError);
            }
        }

        public SignInErrors Error
        {
            get { return _error; }
            set
            {
                if (_error == value) return;
                _error = value;
                RaisePropertyChanged(() => Error);
            }
        }

        public bool IsSigningIn
        {
            get { return _isSigningIn; }
            private set
            {
                if (_isSigningIn == value) return;
                _isSigningIn = value;
                RaisePropertyChanged(() => IsSigningIn);
            }
        }

        /// <summary>
        /// This is computed and raises no notification of its own, so EmailSignInAsync raises it
        /// after each attempt. It is true only for a valid email with an invalid password.
        /// </summary>
        public bool IsFieldSpecificError
        {
            get { return (Email.IsValid && !Password.IsValid); }
        }

        private bool CanSignIn
        {
            // Email is rejected when it is whitespace only, but Password is rejected only when it
            // is empty. For example, a password of three spaces still enables sign-in.
            get { return !string.IsNullOrWhiteSpace(Email.Value) && !string.IsNullOrEmpty(Password.Value) && !IsSigningIn; }
        }

        public AwaitableDelegateCommand SignInCommand { get; private set; }
        public ICommand CreateAccountCommand { get; private set; }
        public ICommand SignInUsingFacebookCommand { get; private set; }
        public ICommand ForgotPasswordCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand AgreeCommand { get; private set; }
        public ICommand TermsCommand { get; private set; }
        public ICommand PrivacyCommand { get; private set; }
        public ICommand DisagreeCommand { get; private set; }
        public ICommand ContactSupportCommand { get; private set; }

        public SignInViewModel(IAccountService accountService, IFacebookAuthenticationService loginBroker,
            IAnalyticsService analyticsService, IFtuService ftuService, TextService textService, IPageNameResolver pageNameResolver)
                : base(accountService, analyticsService, ftuService, textService, pageNameResolver)
        {
            _accountService = accountService;
            _loginBroker = loginBroker;

            SignInCommand = new LastUsedAwaitableDelegateCommand(this, _ => SignInAsync(), _ => CanSignIn);
            SignInUsingFacebookCommand = new LastUsedAwaitableDelegateCommand(this, _ => OnFacebookSignInAsync(), _ => !IsSigningIn);
            CreateAccountCommand = new LastUsedDelegateCommand(this, _ => Navigate(AccountPages.FacebookSignupPage));
            ForgotPasswordCommand = new LastUsedDelegateCommand(this, _ => Navigate(AccountPages.HereForgotPasswordPage));
            // Cancel is unavailable during first-time use, which leaves Agree or Disagree to
            // finish that flow.
            CancelCommand = new LastUsedDelegateCommand(this, _ => FinishFtu(), _ => !IsFirstTimeUse);
            AgreeCommand = new AwaitableDelegateCommand(_ => OnTermsAcceptedAsync());
            DisagreeCommand = new DelegateCommand(_ => FinishFtu());
            TermsCommand = new DelegateCommand(_ => Navigator.Navigate(Configuration.ServiceTermsUri.ToUri()));
            PrivacyCommand = new DelegateCommand(_ => Navigator.Navigate(Configuration.PrivacyPolicyUri.ToUri()));
            ContactSupportCommand = new DelegateCommand(_ => Navigator.Navigate(Configuration.HEREContactUri.ToUri()));

            // Each change to Email or Password makes SignInCommand re-query CanSignIn, so the
            // button follows the field contents.
            Email = new ValidatedProperty<string>(_ => SignInCommand.NotifyCanExecuteChanged());
            Password = new ValidatedProperty<string>(_ => SignInCommand.NotifyCanExecuteChanged());

            InitialError = SignInErrors.None;
        }

        public override void Dispose()
        {
            // Cancels any sign-in still owned by the executor when the view model is torn down.
            _signInTaskExecutor.CancelOwnedTask();
        }

        /// <summary>
        /// Here the error handling runs inside the executed task, while the email and Facebook
        /// commands wrap the executor call in the error handling instead.
        /// </summary>
        private Task OnTermsAcceptedAsync()
        {
            return _signInTaskExecutor.ExecuteAsync(token =>
                SignInWithErrorHandlingAsync(async () =>
                {
                    // Without a stored token, accepting does nothing; the token comes from a
                    // TermsAcceptanceRequiredException in EmailSignInAsync.
                    if (ReacceptanceToken != null)
                    {
                        await _accountService.AcceptTermsAsync(ReacceptanceToken, token);

                        // After the terms are accepted, the path that hit the terms error is
                        // repeated: email sign-in when the Facebook state is SignIn, otherwise the
                        // base class's stored Facebook token.
                        if (FacebookAuthenticationState == AuthenticationState.SignIn)
                        {
                            await EmailSignInAsync(token);
                        }
                        else
                        {
                            await SignInWithFacebookTokenAndStartAsync();
                        }
                    }
                })
            );
        }

        protected override void GoBack()
        {
            Analytics.LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsUserBackedFromUsingAccount, FtuService.IsFirstTimeUse);
            base.GoBack();
        }

        private Task OnFacebookSignInAsync()
        {
            return SignInWithErrorHandlingAsync(() => _signInTaskExecutor.ExecuteAsync(FacebookSignInAsync));
        }

        private Task SignInAsync()
        {
            return SignInWithErrorHandlingAsync(() => _signInTaskExecutor.ExecuteAsync(EmailSignInAsync));
        }

        private async Task FacebookSignInAsync(CancellationToken token)
        {
            var result = await _loginBroker.SignInAsync(AuthenticationState.SignIn, token);

            // A null or empty token from the broker ends the attempt with no sign-in, no
            // navigation and no analytics event.
            if (!string.IsNullOrEmpty(result))
            {
                await SignInWithFacebookTokenAndStartAsync(result, AuthenticationState.SignIn);
                Analytics.LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsSignInWithFacebook);
            }
        }

        private async Task EmailSignInAsync(CancellationToken token)
        {
            // Validation marks from the previous attempt are cleared before the new request, so
            // only this attempt's errors stay visible.
            Email.ResetValidation();
            Password.ResetValidation();

            try
            {
                await _accountService.SignInFromHereAsync(Email.Value, Password.Value, token);
                // On success, the page navigates to the completed page before the account pages
                // are removed from the navigation stack.
                NavigateToCompletedPage(GetSignInCompletedPage());
                AccountNavigator.ClearAccountFromStack();
                Analytics.LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsSignInWithHERE);
            }
            catch (InvalidValueException e)
            {
                // When several fields are reported, Error keeps the last one handled. For example,
                // Email then Password leaves InvalidCredentials, with both fields invalidated.
                foreach (var field in e.InvalidValueFields)
                {
                    switch (field.Type)
                    {
                        case InvalidValueField.FieldType.Email:
                            Email.Invalidate();
                            Error = SignInErrors.InvalidEmail;
                            break;
                        case InvalidValueField.FieldType.Password:
                            Password.Invalidate();
                            Error = SignInErrors.InvalidCredentials;
                            break;
                    }
                }
            }
            catch (InvalidCredentialsException)
            {
                Email.Invalidate();
                Password.Invalidate();
                Error = SignInErrors.InvalidCredentials;
            }
            catch (TermsAcceptanceRequiredException e)
            {
                // The token is kept for OnTermsAcceptedAsync, and the page shows the terms state.
                State = PageState.TermsAndConditionsError;
                ReacceptanceToken = e.Token;
            }
            catch (NetworkException)
            {
                // Exceptions not caught here, such as AccountDoesNotExistException or
                // AccountLockedException, propagate to SignInWithErrorHandlingAsync.
                State = PageState.NetworkError;
            }
            catch (EmbargoedCountryException) // do nothing, just stay on the same page
            {
            }

            // This line needed only because of databindings that use model properties
            this.RaisePropertyChanged(() => IsFieldSpecificError);
        }

        /// <summary>
        /// Error is cleared and IsSigningIn raised before the task starts, and the finally block
        /// lowers IsSigningIn on success, failure or any exception.
        /// </summary>
        private async Task SignInWithErrorHandlingAsync(Func<Task> signinTask)
        {
            try
            {
                Error = SignInErrors.None;
                IsSigningIn = true;

                await signinTask();
            }
            catch (AccountDoesNotExistException)
            {
                Error = SignInErrors.UserNotFound;
            }
            catch (AccountLockedException)
            {
                Error = SignInErrors.UserLocked;
            }
            catch (NetworkException)
            {
                // A network failure changes the page State rather than Error, so Error stays None.
                State = PageState.NetworkError;
            }
            catch (EmbargoedCountryException)
            {
                // On the email path this exception is already caught inside EmailSignInAsync, so
                // it reaches here only from the other paths.
                Error = SignInErrors.InternalError;
            }
            catch (Exception)
            {
                // Any other exception, including a cancellation surfaced by the awaited task, is
                // shown as InternalError.
                Error = SignInErrors.InternalError;
            }
            finally
            {
                IsSigningIn = false;
            }
        }
    }
}
