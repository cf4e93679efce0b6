namespace HERE.Account.Phone.DisabledServices
{
    /// <summary>
    /// First-time-use service used when the account component is turned off: the account flow
    /// counts as done and the terms as accepted, so no account page is shown.
    /// </summary>
    public class DisabledFtuService : IFtuService
    {
        public bool IsFirstTimeUse { get { return false; } }
        public bool IsTermsAccepted { get { return true; } }
        public bool IsAnalyticsSettingShownInNotices { get; set; }
        public bool IsProbeSettingShownInNotices { get; set; }

        public void FinishAccountFlow()
        {
        }

        public void AcceptTerms()
        {
        }
    }
}
