/*
 * Exposes one shared static AppResources instance, so every LocalizedStrings object returns the
 * same resources.
 */
using HERE.Account.Phone.i18n;

namespace HERE.Account.Phone
{
    public class LocalizedStrings
    {
        public AppResources AppResources { get { return _localizedStrings; } }

        public LocalizedStrings()
        {
        }

        private static readonly AppResources _localizedStrings = new AppResources();
    }
}
