/*
 * Holds constant state for a welcome screen: five settable commands that start null, a region flag
 * that always reads false, and an application-name string returned unchanged on every read.
 */
using System.Windows.Input;
using HERE.Account.Phone;

namespace HERE.Account.Phone.SampleData
{
    internal class WelcomeViewModelSampleData
    {

        public ICommand LearnMoreCommand { get; set; }

        public ICommand NextCommand { get; set; }

        public ICommand NoticesAndSafetyCommand { get; set; }

        public ICommand PrivacyCommand { get; set; }

        public ICommand TermsCommand { get; set; }

        public bool IsUnsupportedRegion
        {
            get
            {
                return false;
            }
        }

        public string ApplicationName
        {
            get
            {
                return "Application Name";
            }
        }
    }
}
