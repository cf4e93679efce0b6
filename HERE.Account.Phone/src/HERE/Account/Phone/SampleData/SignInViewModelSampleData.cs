/*
 * Returns fixed state for a sign-in screen. The Email and Password objects compute IsValid from
 * Error, which always reads FacebookCancelled, so both come out true. InitialError stays NoError,
 * the progress and failure flags are false, IsFirstTimeUse is true, and the five commands are
 * auto-properties that remain null until assigned.
 */
using HERE.Account.ViewModels;
using HERE.Common;
using System.Windows.Input;

namespace HERE.Account.Phone.SampleData
{
    internal class SignInViewModelSampleData
    {
        public object Email
        {
            get
            {
                // Trace: FacebookCancelled is neither EmailEmptyOrInvalid nor FirstTimeUse, so
                // IsValid is true; either of those two errors would make it false.
                return new { Value = "mail@com.com", IsValid = Error != SignInViewModel.SignInErrors.EmailEmptyOrInvalid && Error != SignInViewModel.SignInErrors.FirstTimeUse };
            }
        }

        public bool IsSigningUp
        {
            get
            {
                return false;
            }
        }

        public object Password
        {
            get
            {
                // Only FirstTimeUse marks the password invalid here.
                return new { Value = "", IsValid = Error != SignInViewModel.SignInErrors.FirstTimeUse };
            }
        }

        public bool IsFacebookSignInInProgress
        {
            get
            {
                return false;
            }
        }

        public bool FacebookSignInFailed
        {
            get
            {
                return false;
            }
        }
        
        public SignInViewModel.SignInErrors Error
        {
            get
            {
                return SignInViewModel.SignInErrors.FacebookCancelled;
            }
        }

        public SignInViewModel.SignInErrors InitialError
        {
            get
            {
                return SignInViewModel.SignInErrors.NoError;
            }
        }
        
        public bool IsFirstTimeUse
        {
            get
            {
                return true;
            }
        }

        public ICommand CancelCommand
        {
            get;
            set;
        }

        public ICommand CreateAccountCommand
        {
            get;
            set;
        }

        public ICommand ForgotPasswordCommand
        {
            get;
            set;
        }
        
        /// <summary>
        /// Unlike the other commands, this is typed as AwaitableDelegateCommand, so assigning a
        /// plain ICommand will not compile.
        /// </summary>
        public AwaitableDelegateCommand SignInCommand { get; set; }

        public ICommand SignInUsingFacebookCommand
        {
            get;
            set;
        }
    }
}
