/*
 * Offers three settable command properties, each null until a caller assigns one, and nothing
 * else.
 */
using System.Windows.Input;
using HERE.Account.Phone;

namespace CydeNo.UIComponents.SampleData.HereAccount
{
    internal class LoginChoiceViewModelSampleData
    {

        public ICommand SignInCommand { get; set; }

        public ICommand SignUpCommand { get; set; }

        public ICommand StartNowCommand { get; set; }
    }
}
