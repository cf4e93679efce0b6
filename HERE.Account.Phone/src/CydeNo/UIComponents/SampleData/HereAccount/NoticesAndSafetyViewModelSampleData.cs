/*
 * Supplies constant state for a notices-and-safety screen: six settable command properties that
 * start null, five flags that always read true, and two properties that return the same fixed text
 * on every read. No member keeps state beyond the auto-property backing fields, so reads can
 * happen in any order and repeat without change.
 */
using System.Windows.Input;
using HERE.Account.Phone;

namespace CydeNo.UIComponents.SampleData.HereAccount
{
    internal class NoticesAndSafetyViewModelSampleData
    {
        public ICommand LearnMoreCommand { get; set; }

        public ICommand LearnMoreOnlineImprovementCommand { get; set; }

        public ICommand LearnMoreOnlineTrafficCommand { get; set; }

        public ICommand NextCommand { get; set; }

        public ICommand PrivacyCommand { get; set; }

        public ICommand TermsCommand { get; set; }

        /// <summary>
        /// Every flag here is hard-coded true, so both setting sections and the notices block read
        /// as visible and enabled.
        /// </summary>
        public bool IsDataCollectionNoticesVisible
        {
            get
            {
                return true;
            }
        }

        public bool IsAnalyticsEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsAnalyticsSettingVisible
        {
            get
            {
                return true;
            }
        }

        public bool IsProbeEnabled
        {
            get
            {
                return true;
            }
        }

        public bool IsProbeSettingVisible
        {
            get
            {
                return true;
            }
        }

        public string ProbeSettingsTitle
        {
            get
            {
                return "Probe settings title";
            }
        }

        public string ProbeSettingsDescription
        {
            get
            {
                return "Probe settings description";
            }
        }
    }
}
