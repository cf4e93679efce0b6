using Drive.Common.Assets.i18n;
using HERE.Account.Phone;

namespace Drive.Utils
{
    /// <summary>
    /// This class wrapps the localized string resources to be used for binding to the view
    /// </summary>
    public class LocalizedStrings
    {
        private static StringResources localizedStringResources = new StringResources();
        public static StringResources LocalizedStringResources { get { return localizedStringResources; } }

        public static void SetAccountEndOfLifeStrings()
        {
            // Must run before AccountManager.TextService is shown, since it sets the text it
            // displays.
            var textService = AccountManager.TextService;

            // Overwrites the account text with this app's resource strings.
            textService.ApplicationNameText = StringResources.AppTitle_NokiaDrivePlus;
            textService.EofPreliminaryMessage = StringResources.ms1;
            textService.EofFinalMessage = StringResources.ms2;
            textService.ReadMoreText = StringResources.ms3;
        }
    }
}
