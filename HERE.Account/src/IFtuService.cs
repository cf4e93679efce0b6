/*
 * First-use and terms-accepted flags, two settable notice display flags, and calls that accept
 * terms and end the account flow.
 */
namespace HERE.Account
{
    public interface IFtuService
    {
        bool IsFirstTimeUse { get; }
        bool IsTermsAccepted { get; }
        bool IsAnalyticsSettingShownInNotices { get; set; }
        bool IsProbeSettingShownInNotices { get; set; }

        void FinishAccountFlow();
        void AcceptTerms();
    }
}
