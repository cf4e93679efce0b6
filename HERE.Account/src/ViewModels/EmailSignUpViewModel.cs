/*
 * Backs an email sign-up form. Five ValidatedProperty fields feed CanSignUp, and each change asks
 * SignUpCommand to re-check whether it can run. Running the command clears every error property
 * and sets IsSigningUp. It then hands the work to a LatestWinsTaskExecutor, which creates the
 * account, signs in (reaccepting terms if needed), logs an analytics event and navigates on.
 * Failures become per-field error properties, a page-level Errors value or a network-error page
 * state. Suspend and Resume copy the five field values to and from a state dictionary, and Dispose
 * cancels any sign-up still running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using HERE.Account.Analytics;
using HERE.Analytics;
using HERE.Account.Exceptions;
using HERE.Account.Implementation;
using HERE.Common;
using HERE.Account.Common;

namespace HERE.Account.ViewModels
{
    public class EmailSignUpViewModel : AccountViewModel
    {
        private readonly IAccountService _accountService;
        private readonly IFtuService _ftuService;

        /// <summary>
        /// Holds the server-reported error for DateOfBirth; like the other error properties, its
        /// setter raises PropertyChanged only when the value really changes, so setting the same
        /// error twice notifies once.
        /// </summary>
        private InvalidValueField.ErrorType _dateError;
        public ValidatedProperty<string> FirstName { get; private set; }
        public ValidatedProperty<string> LastName { get; private set; }
        public ValidatedProperty<DateTimeOffset> DateOfBirth { get; private set; }
        public ValidatedProperty<string> Email { get; private set; }
        public ValidatedProperty<string> Password { get; private set; }
        public InvalidValueField.ErrorType DateError
        {
            get { return _dateError; }
            private set
            {
                if (_dateError != value)
                {
                    _dateError = value;
                    RaisePropertyChanged();
                }
            }
        }

        private InvalidValueField.ErrorType _firstNameError;
        public InvalidValueField.ErrorType FirstNameError
        {
            get { return _firstNameError; }
            private set
            {
                if (_firstNameError != value)
                {
                    _firstNameError = value;
                    RaisePropertyChanged();
                }
            }
        }

        private InvalidValueField.ErrorType _lastNameError;
        public InvalidValueField.ErrorType LastNameError
        {
            get { return _lastNameError; }
            private set
            {
                if (_lastNameError != value)
                {
                    _lastNameError = value;
                    RaisePropertyChanged();
                }
            }
        }

        private InvalidValueField.ErrorType _passwordError;
        public InvalidValueField.ErrorType PasswordError
        {
            get { return _passwordError; }
            private set
            {
                if (_passwordError != value)
                {
                    _passwordError = value;
                    RaisePropertyChanged();
                }
            }
        }

        private InvalidValueField.ErrorType _emailError;
        public InvalidValueField.ErrorType EmailError
        {
            get { return _emailError; }
            private set
            {
                if (_emailError != value)
                {
                    _emailError = value;
                    RaisePropertyChanged();
                }
            }
        }

        private Errors _error;
        public Errors Error
        {
            get { return _error; }
            private set
            {
                if (_error != value)
                {
                    _error = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// True from just before the executor runs until the finally block in SignUpAsync(),
        /// whether the attempt succeeds, fails or throws.
        /// </summary>
        private bool _isSigningUp;
        public bool IsSigningUp
        {
            get { return _isSigningUp; }
            private set
            {
                if (_isSigningUp != value)
                {
                    _isSigningUp = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Read from the FTU service on every get; nothing in this class raises PropertyChanged for
        /// it, so a binding only sees a change when it reads again.
        /// </summary>
        public bool IsAcceptTermsTextVisible
        {
            get { return !_ftuService.IsFirstTimeUse; }
        }

        /// <summary>
        /// Names and email must contain a non-whitespace character, but the password only has to be
        /// non-empty, so "   " passes as a password and fails as a first name. DateOfBirth is not
        /// checked because it always holds a value.
        /// </summary>
        private bool CanSignUp
        {
            get
            {
                return !string.IsNullOrWhiteSpace(FirstName.Value) &&
                    !string.IsNullOrWhiteSpace(LastName.Value) &&
                    !string.IsNullOrWhiteSpace(Email.Value) &&
                    !string.IsNullOrEmpty(Password.Value);
            }
        }

        /// <summary>
        /// Runs the sign-up flow and hands it a CancellationToken; Dispose uses it to cancel the
        /// task it owns.
        /// </summary>
        private readonly LatestWinsTaskExecutor _createAccountTaskExecutor = new LatestWinsTaskExecutor();

        public DelegateCommand SignUpCommand { get; private set; }

        public ICommand SignInCommand { get; private set; }

        public ICommand TermsCommand { get; private set; }

        public ICommand PrivacyCommand { get; private set; }

        public ICommand LearnMoreCommand { get; private set; }

        public EmailSignUpViewModel(IAccountService accountService,
            IAnalyticsService analyticsService,
            IFtuService ftuService,
            TextService textService,
            IPageNameResolver pageNameResolver)
            : base(analyticsService, ftuService, textService, pageNameResolver)
        {
            _accountService = accountService;
            _ftuService = ftuService;

            // SignUpCommand is assigned before the ValidatedProperty fields, so their change
            // callbacks, which call SignUpCommand.NotifyCanExecuteChanged, find it set. That
            // includes any callback fired when DateOfBirth.Value is set below.
            SignUpCommand = new LastUsedAwaitableDelegateCommand(this,
                _ => SignUpAsync(),
                _ => CanSignUp);
            SignInCommand = new LastUsedDelegateCommand(this,
                _ => Navigate(AccountPages.HereSignInPage));
            TermsCommand = new LastUsedDelegateCommand(this,
                _ => Navigator.Navigate(Configuration.ServiceTermsUri.ToUri()));
            PrivacyCommand = new LastUsedDelegateCommand(this,
                _ => Navigator.Navigate(Configuration.PrivacyPolicyUri.ToUri()));
            LearnMoreCommand = new LastUsedDelegateCommand(this,
                _ => Navigator.Navigate(Configuration.WelcomeLearMoreUri.ToUri()));
            FirstName = new ValidatedProperty<string>(
                _ => SignUpCommand.NotifyCanExecuteChanged());
            LastName = new ValidatedProperty<string>(
                _ => SignUpCommand.NotifyCanExecuteChanged());
            DateOfBirth = new ValidatedProperty<DateTimeOffset>(
                _ => SignUpCommand.NotifyCanExecuteChanged());
            // Gives the date picker a fixed starting value, so DateOfBirth is never left at
            // default(DateTimeOffset).
            DateOfBirth.Value = new DateTimeOffset(new DateTime(1970, 1, 1, 1, 1, 1));
            Email = new ValidatedProperty<string>(
                _ => SignUpCommand.NotifyCanExecuteChanged());
            Password = new ValidatedProperty<string>(
                _ => SignUpCommand.NotifyCanExecuteChanged());
        }

        public override void Dispose()
        {
            base.Dispose();
            // The base class is disposed first, then any sign-up started through the executor is
            // cancelled via its token.
            _createAccountTaskExecutor.CancelOwnedTask();
        }

        #region State processing

        private const string FirstNameKey = "firstName";
        private const string LastNameKey = "lastName";
        private const string EmailKey = "email";
        private const string DateOfBirthKey = "dateOfBirth";
        private const string PasswordKey = "password";

        /// <summary>
        /// Writes all five field values, including nulls, under fixed keys before the base class
        /// saves its own state.
        /// </summary>
        public override void Suspend(IDictionary<string, object> state)
        {
            state[FirstNameKey] = FirstName.Value;
            state[LastNameKey] = LastName.Value;
            state[EmailKey] = Email.Value;
            state[DateOfBirthKey] = DateOfBirth.Value;
            state[PasswordKey] = Password.Value;
            base.Suspend(state);
        }

        /// <summary>
        /// The base state is restored first. Each field is then restored only if its key exists, so
        /// a missing key keeps the current value. A stored value of the wrong type makes the cast
        /// throw.
        /// </summary>
        public override void Resume(IDictionary<string, object> state)
        {
            base.Resume(state);
            if (state.ContainsKey(FirstNameKey))
            {
                FirstName.Value = (string)state[FirstNameKey];
            }
            if (state.ContainsKey(LastNameKey))
            {
                LastName.Value = (string)state[LastNameKey];
            }
            if (state.ContainsKey(EmailKey))
            {
                Email.Value = (string)state[EmailKey];
            }
            if (state.ContainsKey(DateOfBirthKey))
            {
                DateOfBirth.Value = (DateTimeOffset)state[DateOfBirthKey];
            }
            if (state.ContainsKey(PasswordKey))
            {
                Password.Value = (string)state[PasswordKey];
            }
        }

        #endregion
        #region Signing up

        public enum Errors
        {
            None,
            InternalError,
            EmbargoedCountryError,
        }

        /// <summary>
        /// Email and password are copied into locals so the sign-in after account creation uses
        /// exactly the credentials the account was created with.
        /// </summary>
        private async Task SignUpAsync(CancellationToken token)
        {
            var email = Email.Value;
            var password = Password.Value;

            // LocalDateTime turns the picker's offset value into a local DateTime for the service
            // call.
            await _accountService.CreateAccountAsync(email,
                FirstName.Value, LastName.Value, DateOfBirth.Value.LocalDateTime,
                password,
                token).ConfigureAwait(false);

            // The sign-in call is passed as a delegate, so ReacceptTermsIfNeededAsync decides when
            // to run it, using the same token.
            await SignUpUtilities.ReacceptTermsIfNeededAsync(
                () => _accountService.SignInFromHereAsync(email, password, token),
                _accountService,
                token).ConfigureAwait(false);
        }

        /// <summary>
        /// Analytics, navigation and back-stack clearing run only once SignUpAsync completes
        /// without throwing. Any exception skips them and reaches the catch blocks in
        /// SignUpAsync().
        /// </summary>
        private async Task SignUpAndNavigateAsync(CancellationToken token)
        {
            await SignUpAsync(token);
            Analytics.LogEvent(AnalyticsEventConstants.AnalyticsLoggerEvent.HEREMapsEmailSignUp);
            Navigate(AccountPages.HereAlmostDonePage);
            // Runs after the navigation, so the account pages are removed from the stack once the
            // new page has been requested.
            AccountNavigator.ClearAccountFromStack();
        }

        /// <summary>
        /// Command handler. Errors from a previous attempt are cleared first, so a repeated failure
        /// with the same error still shows up as a change (None then the error).
        /// </summary>
        private async Task SignUpAsync()
        {
            // cleanup
            ClearErrors();

            try
            {
                IsSigningUp = true;
                await _createAccountTaskExecutor.ExecuteAsync(SignUpAndNavigateAsync);
            }
            catch (InvalidValueException exception)
            {
                foreach (var field in exception.InvalidValueFields)
                {
                    // A single InvalidValueException can flag several fields; each flagged field
                    // is invalidated and gets its own error, and field types not listed here are
                    // ignored.
                    switch (field.Type)
                    {
                        case InvalidValueField.FieldType.FirstName:
                            FirstName.Invalidate();
                            FirstNameError = field.Error;
                            break;

                        case InvalidValueField.FieldType.LastName:
                            LastName.Invalidate();
                            LastNameError = field.Error;
                            break;

                        case InvalidValueField.FieldType.DateOfBirth:
                            DateOfBirth.Invalidate();
                            DateError = field.Error;
                            break;

                        case InvalidValueField.FieldType.Email:
                            Email.Invalidate();
                            EmailError = field.Error;
                            break;

                        case InvalidValueField.FieldType.Password:
                            Password.Invalidate();
                            PasswordError = field.Error;
                            break;
                    }
                }
            }
            catch (AccountAlreadyExistsException)
            {
                Email.Invalidate();
                EmailError = InvalidValueField.ErrorType.UserAlreadyExists;
            }
            catch (EmbargoedCountryException)
            {
                Error = Errors.EmbargoedCountryError;
            }
            catch (NetworkException)
            {
                State = PageState.NetworkError;
            }
            catch (Exception)
            {
                Error = Errors.InternalError;
            }
            finally
            {
                IsSigningUp = false;
            }
        }

        #endregion

        #region Error processing

        /// <summary>
        /// Resets every per-field error and the page-level Error to None.
        /// </summary>
        private void ClearErrors()
        {
            DateError = InvalidValueField.ErrorType.None;
            FirstNameError = InvalidValueField.ErrorType.None;
            LastNameError = InvalidValueField.ErrorType.None;
            EmailError = InvalidValueField.ErrorType.None;
            PasswordError = InvalidValueField.ErrorType.None;
            Error = Errors.None;
        }

        #endregion
    }
}
