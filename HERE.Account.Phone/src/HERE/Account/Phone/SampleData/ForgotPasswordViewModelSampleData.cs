/*
 * Gives constant state for a forgot-password screen: a valid email, the not-a-registered-user
 * error, normal page state and no reset in progress.
 */
using HERE.Account.ViewModels;

namespace HERE.Account.Phone.SampleData 
{
    internal class ForgotPasswordViewModelSampleData 
    {
        public object Email
        {
            get
            {
                // IsValid is a literal true here, not derived from Error.
                return new { Value = "a@example.com", IsValid = true };
            }
        }
        public ForgotPasswordViewModel.Errors Error
        {
            get
            {
                return ForgotPasswordViewModel.Errors.EMAILNOTAREGISTEREDUSER;
            }
        }
        public AccountViewModel.PageState State
        {
            get
            {
                return AccountViewModel.PageState.NORMAL;
            }
        }
        public bool IsRequestingReset
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Has no setter and always returns null, so no command object is ever supplied here.
        /// </summary>
        public System.Windows.Input.ICommand RequestPasswordResetCommand
        {
            get
            {
                return null;
            }
        }
    }
}
