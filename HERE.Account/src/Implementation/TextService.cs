/*
 * Holds display strings as plain settable properties: the application name, two Eof messages, a
 * read-more label, and the probe settings title and descriptions.
 */
namespace HERE.Account.Implementation
{
    public class TextService
    {
        public string ApplicationNameText { get; set; }
        public string EofPreliminaryMessage { get; set; }
        public string EofFinalMessage { get; set; }
        public string ReadMoreText { get; set; }

        public string NoticesAndSafetyProbeSettingsTitle { get; set; }
        public string NoticesAndSafetyProbeSettingsEnabledDescription { get; set; }
        public string NoticesAndSafetyProbeSettingsDisabledDescription { get; set; }
    }
}
