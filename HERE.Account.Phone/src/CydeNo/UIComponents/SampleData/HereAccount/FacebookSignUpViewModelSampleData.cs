/*
 * Holds fixed state for a Facebook sign-up screen: both command properties stay null until
 * assigned, and the two status flags always read false.
 */
using System.Windows.Input;

namespace CydeNo.UIComponents.SampleData.HereAccount
{
    internal class FacebookSignUpViewModelSampleData
    {
        public ICommand FacebookSignUpCommand { get; set; }

        public ICommand SignUpUsingEmailCommand { get; set; }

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

    }
}
